/*
 * Reads and writes the document and document-version tables over the connection passed in by its
 * owner. GetDocuments selects documents that have no version row yet, together with their matter
 * and company names. SetDmsDocument gives one of them a first version and, for mails, a normalised
 * name. SetDmsDocumentRollBack undoes this for a single document, using the Localization and
 * FileName the object still holds, so those values must not change between the two calls. HasMails
 * and GetMailsDbFileName answer single-value questions, and GetDocumentsErrorList formats
 * documents for a report.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using ELDETEC.KP.DmsImport.KpDb.DbObjects;
using System.IO;
using ELDETEC.KP.DmsImport.ExceptionProvider;

namespace ELDETEC.KP.DmsImport.KpDb.DbPeers
{
    public class DocumentPeer:DbProvider.DbProvider
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public DocumentPeer(FbConnection fbCon, string loggedUser)
            : base(fbCon, loggedUser) {}

        public List<Document> GetDocuments() {            
            List<Document> docs = new List<Document>();
            // The joins drop documents whose matter or company row is missing. NOT IN excludes any
            // document that already has a version row, so a document handled by SetDmsDocument is
            // not returned again.
            String sql = "select d.ID, d.LOKALIZACJA, d.NAZWA, d.TYP, d.OS_WPROWADZAJACA, " +
            "s.id as MATTER_ID, s.nazwa as MATTER_NAME, f.id as COMPANY_ID, f.nazwa as COMPANY_NAME " +
            "from DOKUMENTY d, SPRAWY s, FIRMY f where d.id_sprawy = s.id and s.id_firmy = f.id and d.id NOT IN " +
            "(select distinct ID_DOKUMENTU from DOKUMENTY_WERSJE)";

            using (var reader = ExecuteQuery(sql))
            {
                while (reader.Read())
                {
                    Document doc = readDocument(reader);
                    docs.Add(doc);
                } 
            }            
            return docs;
        }

        /// <summary>
        /// Sprawdza czy w bazie istnieją dokumenty typu mail.
        /// </summary>
        /// <returns>
        /// Zwraca true gdy istnieje choć jeden dokument typu mail. W przeciwnym przypadku false.
        /// </returns>
        public bool HasMails() {
            // COUNT(*) yields one row, so the first Read returns the answer. The exception below
            // is reached only if the reader yields no row at all.
            using (var reader = ExecuteQuery("select COUNT(*) as MAILS_COUNT from DOKUMENTY where TYP = 3"))
            {
                while (reader.Read())
                {
                    return (Convert.ToInt32(reader["MAILS_COUNT"]) > 0);                    
                }
            }            
            throw ServiceException.ProcessException(new Exception("Nie udało się pobrać liczby maili z tabeli dokumenty."));
        }

        /// <summary>
        /// Pobiera nazwę pliku bazy danych, w której przechowywane są maile
        /// </summary>
        /// <returns>
        /// Zwraca nazwę pliku bazy danych z mailami
        /// </returns>
        public string GetMailsDbFileName() {
            // Only the first settings row is used. With no rows the result is an empty string.
            using (var reader = ExecuteQuery("select KPBAZAMAILSFILENAME from FAKTURY_USTAWIENIA"))
            {
                while (reader.Read())
                {
                    return ((string)reader["KPBAZAMAILSFILENAME"]).Trim();
                }
            }            
            return "";
        }

        /// <summary>
        /// Names and locations are trimmed and stripped of CR and LF characters because they are
        /// later joined into paths and file names. The direct casts need non-null column values of
        /// the expected types.
        /// </summary>
        private Document readDocument(FbDataReader reader)
        {
            Document doc = new Document();
            doc.Id = (int)reader["ID"];
            doc.FileName = ((string)reader["NAZWA"]).Trim();
            doc.Localization = ((string)reader["LOKALIZACJA"]).Trim();
            doc.FileName = doc.FileName.Replace("\r", "").Replace("\n", "");
            doc.Localization = doc.Localization.Replace("\r", "").Replace("\n", "");
            doc.Type = ((int)reader["TYP"]);
            doc.MatterId = (int)reader["MATTER_ID"];
            doc.MatterName = ((string)reader["MATTER_NAME"]).Trim();
            doc.CompanyId = (int)reader["COMPANY_ID"];
            doc.CompanyName = ((string)reader["COMPANY_NAME"]).Trim();
            doc.User = ((string)reader["OS_WPROWADZAJACA"]).Trim();
            return doc;
        }

        /// <summary>
        /// Ustawia dokument a bazie danych
        /// </summary>
        /// <param name="doc">
        /// obiekt reprezentujący dokument
        /// </param>
        public void SetDmsDocument(Document doc) {
            logger.Trace("Update tabeli dokumentów");
            // After this update LOKALIZACJA holds only the name: the normalised .msg name for
            // mails, the plain file name otherwise. The previous value survives only in
            // doc.Localization, which the rollback writes back.
            String sql = "update DOKUMENTY set LOKALIZACJA = @LOKALIZACJA where ID = @ID";
            ExecuteNonQuery(sql,
                new FbParameter("@LOKALIZACJA", doc.IsMailType ? doc.MailFileName : doc.FileName),
                new FbParameter("@ID", doc.Id));
            // Mails also get NAZWA rewritten to the same normalised name; for example, "a/b"
            // becomes "a_b.msg".
            if (doc.IsMailType)
            {
                logger.Trace("Normalizacja nazwy pliku maila");
                sql = "update DOKUMENTY set NAZWA = @NAZWA where ID = @ID";
                ExecuteNonQuery(sql,
                    new FbParameter("@NAZWA", doc.MailFileName),
                    new FbParameter("@ID", doc.Id));
            }


            logger.Trace("Pobieranie nowego ID dla DOKUMENTY_WERSJE");
            // RDB$DATABASE has exactly one row, so this returns a single new generator value. It
            // is read as 64-bit and narrowed to int for the insert and for VersionId.
            Int64 version_id = (long)ExecuteScalar("select GEN_ID(GEN_DOKUMENTY_WERSJE, 1) from RDB$DATABASE");            

            logger.Trace("Wstawienie nowej krotki do tabeli DOKUMENTY_WERSJE");
            // The new row is the head version, with state 0, version 1 and an empty description.
            // Its name equals what was written to DOKUMENTY, and its link comes from doc.Link,
            // which falls back to the file name for type 2.
            sql = @"INSERT INTO DOKUMENTY_WERSJE (id, id_dokumentu, head, stan, wersja, os_tworzaca, opis, nazwa, link) 
                VALUES(@ID, @ID_DOKUMENTU, 1, 0, 1, @OS_TWORZACA, '', @NAZWA, @LINK)";
            ExecuteNonQuery(sql,
                new FbParameter("@ID", (int)version_id),
                new FbParameter("@ID_DOKUMENTU", doc.Id),
                new FbParameter("@OS_TWORZACA", doc.User),
                new FbParameter("@NAZWA", doc.IsMailType ? doc.MailFileName : doc.FileName),
                new FbParameter("@LINK", doc.Link));
            // Set only after every statement above has succeeded; if any of them throws, VersionId
            // keeps its previous value.
            doc.VersionId = (int)version_id;
        }

        /// <summary>
        /// Odwołuje operację ustawiania dokumentu
        /// </summary>
        /// <param name="doc">
        /// Obiekt reprezentujący dokument
        /// </param>
        public void SetDmsDocumentRollBack(Document doc) {
            // SetDmsDocument never changes doc.Localization or doc.FileName, so they still hold
            // the pre-import values restored here. The delete below removes every version row of
            // the document, not only the one just inserted.
            logger.Trace("Przywrócenie zmian na tabeli DOKUMENTY dla tego dokumentu");
            String sql = "update DOKUMENTY set LOKALIZACJA = @LOKALIZACJA where ID = @ID";
            ExecuteNonQuery(sql,
                new FbParameter("@LOKALIZACJA", doc.Localization),
                new FbParameter("@ID", doc.Id));
            if (doc.IsMailType)
            {
                logger.Trace("Przywrócenie normalizacji nazwy pliku maila");
                sql = "update DOKUMENTY set NAZWA = @NAZWA where ID = @ID";
                ExecuteNonQuery(sql,
                    new FbParameter("@NAZWA", doc.FileName),
                    new FbParameter("@ID", doc.Id));
            }

            logger.Trace("Usunięcie wpisów w tabeli DOKUMENTY_WERSJE dla tego dokumentu");
            sql = String.Format("delete from DOKUMENTY_WERSJE where id_dokumentu = {0}", doc.Id);            
            ExecuteNonQuery(sql);           
        }

        /// <summary>
        /// Pobiera listę dokumentów w formie tekstowej
        /// </summary>
        /// <param name="docs">
        /// lista dokumentów
        /// </param>
        /// <returns>
        /// Zwraca reprezentację obiektu w formie tekstowej
        /// </returns>
        public static string GetDocumentsErrorList(List<Document> docs)
        {
            // One line per document; an empty list gives an empty string. The path always uses
            // Path.Combine, whatever the type, unlike FullPath.
            StringBuilder sb = new StringBuilder();

            foreach (Document doc in docs)
            {
                sb.AppendLine(String.Format("Firma:[{0}]; Sprawa:[{1}]; Wprowadzający:[{2}] Plik:[{3}]; Błąd:[{4}]",
                    doc.CompanyName, doc.MatterName, doc.User, Path.Combine(doc.Localization, doc.FileName), doc.ErrorTypeText));
            }

            return sb.ToString();
        }
    }
}
