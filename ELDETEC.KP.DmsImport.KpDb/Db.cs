using System;
using NLog;
using System.Windows.Forms;
using FirebirdSql.Data.FirebirdClient;
using ELDETEC.KP.DmsImport.KpDb.DbObjects;
using ELDETEC.KP.DmsImport.KpDb.DbProvider;
using ELDETEC.KP.DmsImport.KpDb.DbPeers;
using System.Collections.Generic;

namespace ELDETEC.KP.DmsImport.KpDb
{
    /// <summary>
    /// Facade over the main database. Initialize must succeed before any other method is called,
    /// because every call goes through documentPeer, which stays null until then.
    /// </summary>
    public class Db:DbProvider.DbProvider
    {        
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private DocumentPeer documentPeer;

        public void Initialize(string dbSource, string dbFile, string user, string password)
        {
            logger.Trace("Początek łączenia z bazą danych.");
            try
            {                
                Connect(dbSource, dbFile, user, password);
            }
            catch (Exception)
            {
                // Any connection failure is replaced by a new exception whose message names only
                // the data source and file, not the user or password.
                throw ExceptionProvider.ServiceException.ProcessException(
                    new Exception(String.Format("Połączenie z bazą danych: {0}:{1} nie powiodło się.", dbSource, dbFile)));                
            }
            logger.Trace("Połączono z bazą danych.");
            // The peer shares this open connection and user name. It is only created once Connect
            // has returned without throwing.
            documentPeer = new DocumentPeer(_fbCon, user);
        }

        /// <summary>
        /// Pobiera listę dokumentów które nie mają wersji do dodania.
        /// </summary>
        /// <returns>
        /// Zwraca listę dokumentów (bez wersji).
        /// </returns>
        public List<Document> GetDocuments()
        {
            return documentPeer.GetDocuments();
        }

        /// <summary>
        /// Sprawdza czy w bazie istnieją dokumenty typu mail.
        /// </summary>
        /// <returns>
        /// Zwraca true gdy istnieje choć jeden dokument typu mail. W przeciwnym przypadku false.
        /// </returns>
        public bool HasMails()
        {
            return documentPeer.HasMails();
        }

        /// <summary>
        /// Pobiera nazwę pliku bazy danych, w której przechowywane są maile
        /// </summary>
        /// <returns>
        /// Zwraca nazwę pliku bazy danych z mailami
        /// </returns>
        public string GetMailsDbFileName()
        {
            return documentPeer.GetMailsDbFileName();
        }

        /// <summary>
        /// Ustawia dokument a bazie danych
        /// </summary>
        /// <param name="doc">
        /// obiekt reprezentujący dokument
        /// </param>
        public void SetDmsDocument(Document doc)
        {
            documentPeer.SetDmsDocument(doc);
        }

        /// <summary>
        /// Odwołuje operację ustawiania dokumentu
        /// </summary>
        /// <param name="doc">
        /// Obiekt reprezentujący dokument
        /// </param>
        public void SetDmsDocumentRollBack(Document doc)
        {
            documentPeer.SetDmsDocumentRollBack(doc);
        }        
    }
}
