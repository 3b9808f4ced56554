/*
 * Command-line import that backs up the database file, reads the documents that have no version
 * yet, marks those that cannot be imported, sends the rest to the DMS one at a time and writes a
 * log of the ones left out. Db supplies and updates the document rows, Fs backs up the file and
 * checks paths on disk, MailDb writes stored mails out to a temporary file, and Dms stores each
 * file. Document objects carry ErrorType between these steps, where zero means the document is
 * still importable. A failure on one document is undone and recorded without stopping the others,
 * while a failure outside that loop ends the run with exit code 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NLog;
using ELDETEC.KP.DmsImport.ExceptionProvider;
using ELDETEC.KP.DmsImport.KpDb;
using ELDETEC.KP.DmsImport.KpDb.DbObjects;
using ELDETEC.KP.DmsImport.KpDb.DbPeers;
using ELDETEC.KP.DmsImport.KpDms;
using ELDETEC.KP.DmsImport.KpFs;

namespace ELDETEC.KP.DmsImport
{
    /// <summary>
    /// Import dokumentów programu Kancelaria Prawna, które nie mają jeszcze wersji, do systemu DMS.
    /// </summary>
    class Program
    {
        // Błąd zapisu w DMS: ErrorTypeText zgłasza go jako nieznany błąd.
        private const int ERROR_TYPE_DMS = 3;

        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static int Main(string[] args)
        {
            // The four arguments are positional, and any other count prints the usage line and
            // returns 1 before anything is touched.
            if (args.Length != 4)
            {
                Console.WriteLine("Użycie: ELDETEC.KP.DmsImport.exe dbSource dbFile user password");
                return 1;
            }
            string dbSource = args[0], dbFile = args[1], user = args[2], password = args[3];

            try
            {
                logger.Trace("Rozpoczęto import dokumentów do DMS.");
                Fs fs = new Fs();
                // The backup runs before any database connection is opened, so a missing database
                // file stops the run here with exit code 2 and nothing is changed.
                fs.BackupFile(dbFile);

                Db db = new Db();
                db.Initialize(dbSource, dbFile, user, password);
                Dms dms = new Dms();
                dms.Initialize(dbSource, dbFile, user, password);

                List<Document> docs = db.GetDocuments();
                // Mail documents are read from the mail database rather than from disk, so only
                // the other documents get a file check. Any document flagged here keeps a non-zero
                // ErrorType and is skipped below.
                fs.CheckFiles(docs.FindAll(doc => !doc.IsMailType));

                MailDb mailDb = null;
                if (db.HasMails())
                {
                    mailDb = new MailDb();
                    // The mail database is looked for in the same folder as the main database
                    // file, under the name stored in the main database.
                    mailDb.Initialize(dbSource, Path.Combine(Path.GetDirectoryName(dbFile), db.GetMailsDbFileName()), user, password);
                }

                int imported = 0;
                // Only documents that passed the checks are imported. Flagged ones are not retried
                // but still appear in the error list built after the loop.
                foreach (Document doc in docs.FindAll(doc => doc.ErrorType == 0))
                {
                    try
                    {
                        // SetDmsDocument runs before the DMS insert because it creates the version
                        // row and assigns doc.VersionId, which decides where Dms stores the file.
                        // The catch below undoes it if any later step fails.
                        db.SetDmsDocument(doc);
                        if (doc.IsMailType)
                        {
                            string path = Path.Combine(Fs.KPTempDir, doc.MailFileName);
                            // A mail is written to a file in the temporary folder first, and that
                            // path is passed to Dms instead of the document's own location.
                            mailDb.SaveMailToFile(doc.Id, path);
                            dms.InsertDocument(doc, path);
                        }
                        else
                        {
                            dms.InsertDocument(doc);
                        }
                        imported++;
                    }
                    catch (Exception)
                    {
                        logger.Warn("Wycofanie dokumentu: {0}.", doc.FullPath);
                        // The version row is rolled back before the document is marked, so a
                        // failed document is left without a version and GetDocuments lists it
                        // again on the next run.
                        db.SetDmsDocumentRollBack(doc);
                        doc.ErrorType = ERROR_TYPE_DMS;
                    }
                }

                // This list holds both the documents flagged by the file check and those that
                // failed in the loop. The exit code stays 0 however many of them there are.
                List<Document> errors = docs.FindAll(doc => doc.ErrorType != 0);
                string logFile = Path.Combine(Fs.KPTempDir, "DmsImport" + Fs.GetFileTimeStamp() + ".log");
                Fs.SaveLogFile(logFile, DocumentPeer.GetDocumentsErrorList(errors));
                Console.WriteLine("Zaimportowano dokumentów: {0}", imported);
                Console.WriteLine("Nie zaimportowano dokumentów: {0}", errors.Count);
                Console.WriteLine("Log importu: {0}", logFile);

                dms.Logout();
                dms.UnInitialize();
                logger.Trace("Zakończono import dokumentów do DMS.");
                return 0;
            }
            catch (Exception ex)
            {
                // Any exception outside the per-document loop, including one during setup, is
                // handed to ServiceException. Its message is printed, and the process returns 2.
                ServiceException.ProcessException(ex, "Import dokumentów do DMS nie powiódł się.");
                Console.WriteLine(ex.Message);
                return 2;
            }
        }
    }
}
