/*
 * Wraps the native DMS client behind one object that logs in and checks that files can be saved,
 * then stores documents under their version ids. Initialize must run first, because it creates the
 * provider that every other method calls into and performs the login whose session the provider
 * keeps for later calls. Initialize works in two phases, login and then save check, and each phase
 * turns any failure into its own user-facing message through ServiceException. UnInitialize
 * releases the native library when work is done.
 */
using System;
using NLog;
using ELDETEC.KP.DmsImport.ExceptionProvider;
using ELDETEC.KP.DmsImport.KpDb.DbObjects;
using ELDETEC.KP.DmsImport.KpDms.DmsProvider;

namespace ELDETEC.KP.DmsImport.KpDms
{
    public class Dms
    {
        /// <summary>
        /// Shared by all instances, since it is static.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null until Initialize runs, so calling UnInitialize, Logout or InsertDocument before
        /// Initialize throws a NullReferenceException.
        /// </summary>
        private DmsProvider.DmsProvider _dmsProvider;

        /// <summary>
        /// Inicjalizacja DMS.
        /// </summary>
        public void Initialize(string dbSource, string dbFile, string user, string password)
        {
            try
            {
                logger.Trace("Rozpoczęto inicjalizację systemu DMS.");
                _dmsProvider = new DmsProvider.DmsProvider();
                _dmsProvider.Initialize();
                // The dbFile argument is passed to the provider as the database path, while
                // dbSource is not used here.
                if (!this.Login(user, password, dbFile))
                {
                    // Routes a rejected login into the catch below, so it is reported the same way
                    // as a failed library load or a missing entry point.
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                // Every failure in this first phase reaches the caller as this single login
                // message, and the original exception is not attached to it.
                throw ServiceException.ProcessException(new Exception("Zalogowanie w systemie DMS nie powiodło się. Sprawdź ustawienia DMS w parametrach programu Kacelaria Prawna oraz czy serwer DMS jest uruchomiony."));
            }

            try
            {
                logger.Trace("Sprawdzanie zapisu na serwerze DMS.");
                // Runs only after a successful login, because CheckSave uses the session token
                // that Login stored in the provider.
                if (_dmsProvider.CheckSave() != DmsReturnType.DMS_OK)
                {
                    throw new Exception();
                }
                logger.Trace("Zakończono inicjalizację systemu DMS.");
            }
            catch (Exception ex)
            {
                throw ServiceException.ProcessException(new Exception("Błąd zapisu na serwerze DMS"));
            }
        }

        public void UnInitialize()
        {
            _dmsProvider.UnInitialize();
        }

        /// <summary>
        /// Logowanie na server DMS.
        /// </summary>
        /// <returns>Zwraca true jeżeli operacja się powiodła, false w przypadku niepowodzenia.</returns>
        public bool Login(string user, string password, string kpDbPath)
        {
            DmsReturnType result = _dmsProvider.Login(user, password, kpDbPath);
            // A DMS_INVALID_DATABASE status, which means the database file path does not exist,
            // still counts as a successful login here, so Initialize goes on to the save check.
            if (result == DmsReturnType.DMS_OK || result == DmsReturnType.DMS_INVALID_DATABASE)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Wylogowanie z serwera DMS.
        /// </summary>
        /// <returns>Zwraca false jeżeli operacja się nie udała, lub true.</returns>
        public bool Logout()
        {
            if (_dmsProvider.Logout() == DmsReturnType.DMS_OK)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Metoda wstawia dokument do DMS
        /// </summary>
        /// <param name="document">Wstawiany dokument</param>    
        public void InsertDocument(Document document)
        {
            // Saves the file found at the document's FullPath; if that path is null or empty, the
            // provider throws before calling the DMS.
            _dmsProvider.DmsSaveFile(document.VersionId, document.FullPath);
        }

        /// <summary>
        /// Metoda wstawia dokument do DMS
        /// </summary>
        /// <param name="document">Wstawiany dokument</param>    
        /// <param name="fullPath">ścieżka do pliku</param>
        public void InsertDocument(Document document, string fullPath)
        {
            // Uses the given path in place of the document's own path, but still takes the version
            // id from the document.
            _dmsProvider.DmsSaveFile(document.VersionId, fullPath);
        }

    }
}
