/*
 * Tests of Db and MailDb against fresh Firebird databases. A company and matter 10 are set up for
 * every document added. The tests cover listing documents without a version, adding and rolling
 * back versions, the mail settings, and extracting one zipped mail.
 */
using System;
using System.IO;
using System.Linq;
using ELDETEC.KP.DmsImport.KpDb;
using Ionic.Zip;
using Xunit;

namespace KP.Tests
{
    public class KpDbTests
    {
        private readonly string folder = Firebird.NewFolder();
        private readonly string dbFile;
        private readonly Db db = new Db();

        public KpDbTests()
        {
            dbFile = Firebird.Create(Path.Combine(folder, "kp.fdb"), "KP.sql");
            Firebird.Execute(dbFile, "insert into FIRMY values (1, 'Firma Łódź')");
            Firebird.Execute(dbFile, "insert into SPRAWY values (10, 'Sprawa o zapłatę', 1)");
            db.Initialize(Firebird.Server, dbFile, Firebird.User, Firebird.Password);
        }

        private void AddDocument(int id, string name, int type)
        {
            // Columns are id, matter, location, name, type and user, with location fixed to
            // /kp/dok.
            Firebird.Execute(dbFile, "insert into DOKUMENTY values (@p0, 10, '/kp/dok', @p1, @p2, 'JAN')", id, name, type);
        }

        [Fact]
        public void GetDocumentsListsOnlyDocumentsWithoutVersion()
        {
            AddDocument(100, "umowa.doc", 0);
            AddDocument(101, "pozew.doc", 0);
            // Document 101 already has a version, so it is left out of the list.
            Firebird.Execute(dbFile, "insert into DOKUMENTY_WERSJE (ID, ID_DOKUMENTU) values (1, 101)");

            var doc = Assert.Single(db.GetDocuments());

            Assert.Equal(100, doc.Id);
            // FullPath joins location and name with a slash.
            Assert.Equal("/kp/dok/umowa.doc", doc.FullPath);
            Assert.Equal("Sprawa o zapłatę", doc.MatterName);
            Assert.Equal("Firma Łódź", doc.CompanyName);
            Assert.Equal("JAN", doc.User);
        }

        [Fact]
        public void SetDmsDocumentAddsVersionAndRollBackUndoesIt()
        {
            // Type 2 holds a link in place of a file name, which SetDmsDocument copies into the
            // version's LINK column.
            AddDocument(100, "http://kp/akta", 2);
            AddDocument(101, "Re: umowa?", 3);
            // With the generator at 41, the next two version ids are 42 and 43. The documents are
            // ordered by Id, so 100 gets 42 and 101 gets 43.
            Firebird.Execute(dbFile, "set generator GEN_DOKUMENTY_WERSJE to 41");
            var docs = db.GetDocuments().OrderBy(d => d.Id).ToList();

            docs.ForEach(db.SetDmsDocument);

            Assert.Equal(new[] { 42, 43 }, docs.Select(d => d.VersionId));
            Assert.Equal("http://kp/akta", Firebird.Execute(dbFile, "select LINK from DOKUMENTY_WERSJE where ID = 42 and ID_DOKUMENTU = 100"));
            // For a mail, each character not allowed in a file name becomes an underscore and .msg
            // is appended: "Re: umowa?" becomes "Re_ umowa_.msg".
            Assert.Equal("Re_ umowa_.msg", Firebird.Execute(dbFile, "select NAZWA from DOKUMENTY_WERSJE where ID = 43 and ID_DOKUMENTU = 101"));
            // The document row itself is rewritten, with both the name and the location set to the
            // mail file name.
            Assert.Equal("Re_ umowa_.msg|Re_ umowa_.msg", Firebird.Execute(dbFile, "select NAZWA || '|' || LOKALIZACJA from DOKUMENTY where ID = 101"));

            docs.ForEach(db.SetDmsDocumentRollBack);

            Assert.Equal(0, Convert.ToInt32(Firebird.Execute(dbFile, "select count(*) from DOKUMENTY_WERSJE")));
            // Rollback deletes the versions and restores the original name and location.
            Assert.Equal("Re: umowa?|/kp/dok", Firebird.Execute(dbFile, "select NAZWA || '|' || LOKALIZACJA from DOKUMENTY where ID = 101"));
            // After rollback, both documents are listed again.
            Assert.Equal(2, db.GetDocuments().Count);
        }

        [Fact]
        public void HasMailsAndMailsDbFileName()
        {
            AddDocument(100, "umowa.doc", 0);
            // With no mail document and no settings row, HasMails is false and the file name is
            // empty.
            Assert.False(db.HasMails());
            Assert.Equal("", db.GetMailsDbFileName());

            AddDocument(101, "Re: umowa", 3);
            // The trailing space shows that GetMailsDbFileName trims the stored name.
            Firebird.Execute(dbFile, "insert into FAKTURY_USTAWIENIA values ('KPMails.fdb ')");

            Assert.True(db.HasMails());
            Assert.Equal("KPMails.fdb", db.GetMailsDbFileName());
        }

        [Fact]
        public void SaveMailToFileWritesOutOneMailOfTheDocument()
        {
            string mailsFile = Firebird.Create(Path.Combine(folder, "KPMails.fdb"), "KPMails.sql");
            // 1000 bytes of varied content, so a truncated or shifted copy would not compare
            // equal.
            byte[] mail = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
            Firebird.Execute(mailsFile, "insert into OUTLOOK_MAILS values (5, 'E1', @p0)", Zip(mail));
            Firebird.Execute(mailsFile, "insert into OUTLOOK_MAILS values (6, 'E2', @p0)", Zip(mail));
            // Mail id 6 has two rows, which makes SaveMailToFile refuse it.
            Firebird.Execute(mailsFile, "insert into OUTLOOK_MAILS values (6, 'E3', @p0)", Zip(mail));
            var mailDb = new MailDb();
            mailDb.Initialize(Firebird.Server, mailsFile, Firebird.User, Firebird.Password);
            string path = Path.Combine(folder, "mail.msg");
            // The target is pre-filled with 2000 bytes. Equality with the 1000-byte mail then
            // shows the file is overwritten rather than left longer.
            File.WriteAllBytes(path, new byte[2000]);

            mailDb.SaveMailToFile(5, path);

            Assert.Equal(mail, File.ReadAllBytes(path));
            // An id with no row and an id with two rows each throw an Exception with their own
            // message.
            Assert.Contains("Brak maila", Assert.Throws<Exception>(() => mailDb.SaveMailToFile(7, path)).Message);
            Assert.Contains("Więcej niż 1 mail", Assert.Throws<Exception>(() => mailDb.SaveMailToFile(6, path)).Message);
        }

        // Mail spakowany tak, jak zapisuje go Kancelaria Prawna: zip z hasłem MailPeer.
        internal static byte[] Zip(byte[] mail)
        {
            using (var zip = new ZipFile())
            using (var stream = new MemoryStream())
            {
                zip.Password = "<ZIP_PASSWORD>";
                // The archive holds a single entry named Mail.msg, and the whole archive is
                // returned as the bytes stored in OUTLOOK_MAILS.
                zip.AddEntry("Mail.msg", mail);
                zip.Save(stream);
                return stream.ToArray();
            }
        }
    }
}
