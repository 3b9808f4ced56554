/*
 * Loads the DMS client library at runtime from the program's install directory and binds its four
 * exported functions to delegates. It then calls them with a session token. Initialize has to load
 * the library and resolve every export before any other method can work, and a missing export
 * throws at once. Login fills the token through an out parameter, and Logout, CheckSave and
 * DmsSaveFile each pass that same token back. Each native function returns an int status, which is
 * cast to DmsReturnType. Only DmsSaveFile turns a non-OK status into an exception, and the other
 * methods return the status to the caller.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using NLog;
using ELDETEC.KP.DmsImport.ExceptionProvider;
using ELDETEC.KP.DmsImport.KpFs;

namespace ELDETEC.KP.DmsImport.KpDms.DmsProvider
{
    internal class DmsProvider
    {
        /// <summary>
        /// Combined with Fs.KPInstallDir by DmsDllLocation to give the full load path.
        /// </summary>
        const string DLL_NAME = "KPDMSClient.dll";
        
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Module handle; IntPtr.Zero until loadDmsDll succeeds, which UnInitialize checks before
        /// freeing.
        /// </summary>
        IntPtr _dmsDll;

        DmsLogin _dmsLogin;
        DmsLogout _dmsLogout;
        DmsCheckSave _dmsCheckSave;
        DmsWrite _dmsWrite;
        /// <summary>
        /// Zero until Login assigns it through the native out parameter; every later native call
        /// sends it back.
        /// </summary>
        int _token;


        #region Definicje funkcji DMS

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr LoadLibraryEx(string dllFilePath, IntPtr hFile, uint dwFlags);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr dllPointer);
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr dllPointer, string functionName);

        /// <summary>
        /// Each string is marshalled as an ANSI char pointer and followed by its length, which the
        /// callers take from string.Length.
        /// </summary>
        private delegate int DmsLogin([MarshalAs(UnmanagedType.LPStr)] string login, int loginLength, [MarshalAs(UnmanagedType.LPStr)] string password, int passwordLength, [MarshalAs(UnmanagedType.LPStr)] string kpDbPath, int kpDbPathLength, out int token);
        private delegate int DmsLogout(int token);
        private delegate int DmsWrite(int token, int versionId, [MarshalAs(UnmanagedType.LPStr)] string filePath, int filePathLength);
        private delegate int DmsCheckSave(int token);

        #endregion

        #region init

        public void Initialize()
        {
            logger.Trace("Attempt to load client dms dll");
            _dmsDll = this.loadDmsDll();
            logger.Trace("Client dms dll loaded");
            _dmsLogin = GetMethodDelegate<DmsLogin>("DllDmsLogin");
            _dmsLogout = GetMethodDelegate<DmsLogout>("DllDmsLogout");
            _dmsCheckSave = GetMethodDelegate<DmsCheckSave>("DllDmsCheckSave");
            _dmsWrite = GetMethodDelegate<DmsWrite>("DllDmsWrite");
        }


        public void UnInitialize()
        {
            if (_dmsDll != IntPtr.Zero)
            {
                try
                {
                    FreeLibrary(_dmsDll);
                }
                catch (Exception ex)
                {
                    ServiceException.ProcessException(new Exception("Zapis pliku do DMS nie powiódł się"));
                }
            }
        }

        private IntPtr loadDmsDll()
        {
            IntPtr result = LoadLibraryEx(DmsDllLocation, IntPtr.Zero, 0x00000008);

            if (result == IntPtr.Zero)
            {
                // Meaningful only because the import is declared with SetLastError = true.
                int lastError = Marshal.GetLastWin32Error();

                // The handle shown in this message is always zero at this point, so the error
                // number is what identifies the cause.
                throw ServiceException.ProcessException(new Exception(string.Format("Błąd podczas wczytywania biblioteki DMS : {0}, nr błędu - {1}",
                    result,
                    lastError)));
            }

            return result;
        }

        private T GetMethodDelegate<T>(string name) where T : class
        {
            IntPtr procedure = GetProcAddress(_dmsDll, name);

            if (procedure == IntPtr.Zero)
            {
                int lastError = Marshal.GetLastWin32Error();
                throw ServiceException.ProcessException(new Exception(
                    string.Format("Błąd podczas wczytywania metody: \"{0}\" w bibliotece DMS : {1}, nr błędu - {2}",
                    name,
                    _dmsDll,
                    lastError)));
            }

            // Wraps the raw export address in a delegate of type T, so the native function can be
            // called like a managed method.
            return Marshal.GetDelegateForFunctionPointer(procedure, typeof(T)) as T;
        }
        #endregion

        internal string DmsDllLocation
        {
            get
            {
                // The property rebuilds and logs the path on every read.
                logger.Trace("Attempt to get clinet dms dll location.");

                string result = Path.Combine(Fs.KPInstallDir, DLL_NAME);
                logger.Trace("Clinet dms dll location: " + result);

                return result;
            }
        }

        #region methods 
        internal DmsReturnType Login(string login, string password, string kpDbPath)
        {
            // The lengths come from the managed strings, so a null login, password or path throws
            // before the native call is made.
            return (DmsReturnType)this._dmsLogin(login, login.Length, password, password.Length, kpDbPath, kpDbPath.Length, out _token);
        }

        internal DmsReturnType Logout()
        {
            return (DmsReturnType)this._dmsLogout(_token);
        }

        internal DmsReturnType CheckSave()
        {
            return (DmsReturnType)this._dmsCheckSave(_token);
        }

        internal void DmsSaveFile(int versionId, string filePath)
        {
            // Checked outside the try block, so this message is the one that reaches the caller,
            // not the general save message below.
            if (string.IsNullOrEmpty(filePath))
            {
                throw ServiceException.ProcessException(new Exception("Brak ścieżki pliku do zapisania w DMS"));
            }
            try
            {
                
                logger.Trace("Wysłanie do DMS");
                DmsReturnType result = (DmsReturnType)this._dmsWrite(_token, versionId, filePath, filePath.Length);
                if (result != DmsReturnType.DMS_OK)
                {
                    // The status name goes into the text, for example a status of 5 gives
                    // DMS_FILE_ALREADY_EXISTS, and a value not defined in the enum is printed as
                    // its number.
                    throw ServiceException.ProcessException(new Exception(string.Format("System DMS zwrócił błąd zapisu pliku: {0}.", result)));
                }
            }
            catch (Exception ex)
            {
                // This catch also catches the exception thrown for a non-OK status just above, so
                // callers receive only this general save message.
                throw ServiceException.ProcessException(new Exception("Zapis pliku do DMS nie powiódł się"));
            }
        }
        #endregion
    }

    /// <summary>
    /// Mirrors the client library's int status codes: DMS_OK is 0 and the rest count up by one to
    /// DMS_INVALID_DATABASE at 10, so the order must match the native side.
    /// </summary>
    enum DmsReturnType
    {
        DMS_OK = 0,
        DMS_GENERIC_ERROR,
        DMS_FILE_ALREADY_LOCKED,
        DMS_INVALID_ID,
        DMS_NET_ERROR,
        DMS_FILE_ALREADY_EXISTS,
        DMS_UNKNOWN_FILE_OPERATION,
        DMS_FILE_OPERATION_FAILED,
        DMS_FILE_OPERATION_FAILED_NO_PERMISSION,
        DMS_INVALID_TOKEN, /* Nieprawidlowy token przekazany w wywolaniu (nieprawidlowe wywolanie funkcji DMS) */
        DMS_INVALID_DATABASE, /* Plik mdb do ktorego prowaddzi wskazana sciezka nie istnieje  */
    };
}
