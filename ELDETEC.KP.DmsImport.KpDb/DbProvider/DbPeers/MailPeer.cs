/*
 * Fetches the stored mail of one document from OUTLOOK_MAILS and writes it to a file.
 * SaveMailToFile needs exactly one matching row and throws when there are none or more than one.
 * The row's MSG_FILE data is copied into memory in chunks, read as a zip archive, and its first
 * entry is extracted to the target path.
 */
using System;
using System.Linq;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using ELDETEC.KP.DmsImport.ExceptionProvider;
using System.IO;
using System.Data.SqlTypes;
using NLog;
using Ionic.Zip;

namespace ELDETEC.KP.DmsImport.KpDb.DbPeers
{
    public class MailPeer : DbProvider.DbProvider
    {
        public MailPeer(FbConnection fbCon, string loggedUser)
            : base(fbCon, loggedUser){}

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public void SaveMailToFile(int documentId, string filePath)
        {
            logger.Trace("Zapisywanie maila z bazy danych do pliku.");
            int count = 0;
            using (FbDataReader reader = ExecuteQuery(
                String.Format("select ENTRY_ID, MSG_FILE from OUTLOOK_MAILS where ID_DOKUMENTU = {0}",
                documentId
            ))
            )
            {
                while (reader.Read())
                {
                    count++;
                    // The check runs before saving, so a second matching row throws only after the
                    // first row's mail has already been written to filePath.
                    if (count > 1)
                    {
                        throw ServiceException.ProcessException(
                            new Exception("Błąd podczas pobierania maila z bazy danych. Więcej niż 1 mail o podanym id dokumentu."));
                    }

                    SaveFromReaderToFile(reader, filePath);
                }
            }
            if (count == 0)
            {
                throw ServiceException.ProcessException(
                            new Exception("Błąd podczas pobierania maila z bazy danych. Brak maila o podanym id dokumentu."));
            }
        }

        /// <summary>
        /// Column index 1 is MSG_FILE in the query's select list.
        /// </summary>
        private void SaveFromReaderToFile(FbDataReader reader, string filePath)
        {
            int bufferSize = 100; // size of chunk to read at a time
            byte[] chunk = new byte[bufferSize];
            long bytesRead;
            long offset = 0;
            FileStream fs;
            BinaryWriter bw;
            MemoryStream ms = new MemoryStream();
            bw = new BinaryWriter(ms);            

            offset = 0;
            logger.Trace("Odczytywanie z bazy");
            bytesRead = reader.GetBytes(1, offset, chunk, 0, bufferSize);
            // GetBytes returns a full chunk until the data runs out. For 250 bytes, two reads of
            // 100 are written here, and the third read returns 50, which ends the loop and is
            // written below.
            while (bytesRead == bufferSize)
            {
                bw.Write(chunk);
                bw.Flush();
                offset += bufferSize;
                bytesRead = reader.GetBytes(1, offset, chunk, 0, bufferSize);
            }

            // The last buffer...
            if (bytesRead > 0)
                bw.Write(chunk, 0, (int)bytesRead);

            bw.Flush();            

            // Rewound so ZipFile.Read parses the archive from its first byte.
            ms.Position = 0;
            ZipFile zip = ZipFile.Read(ms);
            try
            {
                logger.Trace(String.Format("Dekompresja i zapisywanie maila z bazy danych do pliku: {0}.", filePath));
                zip.Password = "<ZIP_PASSWORD>";
                // Only the first entry is extracted; any other entries are ignored.
                ZipEntry entry = zip[0];            
                // FileMode.Create replaces any existing file at filePath.
                fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                entry.Extract(fs);
                fs.Close();
                logger.Trace("Zapisano maila z bazy danych do pliku.");
            }
            finally
            {
                if(zip != null)
                {
                    zip.Dispose();
                }
            }
            bw.Close();
        }
    }
}
