/*
 * Opens a connection to the separate mail database and hands it to a MailPeer, to which saving a
 * mail file is delegated. Initialize must run before SaveMailToFile, because mailPeer stays null
 * until then.
 */
using System;
using NLog;
using System.Windows.Forms;
using FirebirdSql.Data.FirebirdClient;
using ELDETEC.KP.DmsImport.KpDb.DbProvider;
using ELDETEC.KP.DmsImport.KpDb.DbPeers;

namespace ELDETEC.KP.DmsImport.KpDb
{
    public class MailDb:DbProvider.DbProvider
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private MailPeer mailPeer;

        public void Initialize(string dbSource, string dbFile, string user, string password)
        {
            logger.Trace("Początek łączenia z bazą danych.");
            try
            {                
                Connect(dbSource, dbFile, user, password);
            }
            catch (Exception)
            {
                // Any failure in Connect is replaced by a new exception naming only the data
                // source and file; the original exception is not passed on.
                throw ExceptionProvider.ServiceException.ProcessException(
                    new Exception(String.Format("Połączenie z bazą danych: {0}:{1} nie powiodło się.", dbSource, dbFile)));                
            }
            logger.Trace("Połączono z bazą danych.");
            mailPeer = new MailPeer(_fbCon, user);
        }

        public void SaveMailToFile(int documentId, string filePath)
        {
            mailPeer.SaveMailToFile(documentId, filePath);
        }
    }
}
