/*
 * End-to-end tests of the import executable, run as a separate Mono process against real Firebird
 * databases and a private Mono registry. They check the exit code and console text, the version
 * rows, the files in the DMS store, the database backup and the error log.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace KP.Tests
{
    public class DmsImportTests
    {
        [Fact]
        public void ImportsDocumentsAndLogsTheOnesLeftOut()
        {
            string folder = Firebird.NewFolder();
            string dbFile = Firebird.Create(Path.Combine(folder, "KP.fdb"), "KP.sql");
            string mailsFile = Firebird.Create(Path.Combine(folder, "KPMails.fdb"), "KPMails.sql");
            string install = Path.Combine(folder, "kp"), store = Path.Combine(install, "DmsStore"), registry = Path.Combine(folder, "rejestr");
            // The installer script runs with the test's MONO_REGISTRY_PATH, so the registry
            // entries it writes are the ones the importer reads later.
            Processes.Run("sh", "kp-install.sh " + install, out _, "MONO_REGISTRY_PATH", registry);
            Directory.CreateDirectory(store);
            // A file already named 3 in the store makes the DMS write fail for whichever document
            // gets version 3. Here that is pozew.doc, after umowa.doc gets 1 and the mail gets 2.
            File.WriteAllText(Path.Combine(store, "3"), "stara wersja");
            File.WriteAllText(Path.Combine(folder, "umowa.doc"), "umowa najmu");
            File.WriteAllText(Path.Combine(folder, "pozew.doc"), "pozew");
            Firebird.Execute(dbFile, "insert into FIRMY values (1, 'Kowalski i Wspólnicy')");
            Firebird.Execute(dbFile, "insert into SPRAWY values (1, 'Sprawa o zapłatę', 1)");
            Firebird.Execute(dbFile, "insert into FAKTURY_USTAWIENIA values ('KPMails.fdb')");
            string[] names = { "umowa.doc", "brak.doc", "Re: pozew", "pozew.doc" };
            for (int id = 1; id <= 4; id++)
            {
                // The fifth value is the document type, and 3 marks the third document as a mail.
                // The others are files in the test folder, of which brak.doc is never created.
                Firebird.Execute(dbFile, "insert into DOKUMENTY values (@p0, 1, @p1, @p2, @p3, 'JAN')", id, folder, names[id - 1], id == 3 ? 3 : 0);
            }
            byte[] mail = Encoding.UTF8.GetBytes("Temat: pozew");
            // The mail content is stored zipped under document id 3, matching the mail document
            // above.
            Firebird.Execute(mailsFile, "insert into OUTLOOK_MAILS values (3, 'E3', @p0)", KpDbTests.Zip(mail));

            int exitCode = Processes.Run("mono", "ELDETEC.KP.DmsImport.exe " + string.Join(" ", Firebird.Server, dbFile, Firebird.User, Firebird.Password),
                out string output, "MONO_REGISTRY_PATH", registry);

            Assert.Equal(0, exitCode);
            Assert.Contains("Zaimportowano dokumentów: 2", output);
            Assert.Contains("Nie zaimportowano dokumentów: 2", output);
            // The result lists version id:document id pairs. Only documents 1 and 3 keep versions,
            // because pozew.doc's version 3 was rolled back after the DMS failure.
            Assert.Equal("1:1 2:3", Firebird.Execute(dbFile, "select list(ID || ':' || ID_DOKUMENTU, ' ') from (select * from DOKUMENTY_WERSJE order by ID)"));
            // The mail document is renamed: the colon becomes an underscore and .msg is appended,
            // so "Re: pozew" becomes "Re_ pozew.msg".
            Assert.Equal("Re_ pozew.msg", Firebird.Execute(dbFile, "select NAZWA from DOKUMENTY where ID = 3"));
            Assert.Equal("umowa najmu", File.ReadAllText(Path.Combine(store, "1")));
            Assert.Equal(mail, File.ReadAllBytes(Path.Combine(store, "2")));
            // The failed write leaves the existing store file unchanged.
            Assert.Equal("stara wersja", File.ReadAllText(Path.Combine(store, "3")));
            Assert.Single(Directory.GetFiles(folder, "KP_*.fdb"));
            string log = Directory.GetFiles(Path.Combine(install, "Temp"), "DmsImport_*.log").Single();
            // The log is read in code page 1250 and has one line per left-out document, one with
            // the missing-file error and one with the DMS error.
            Assert.Equal(new[]
            {
                "Firma:[Kowalski i Wspólnicy]; Sprawa:[Sprawa o zapłatę]; Wprowadzający:[JAN] Plik:[" + Path.Combine(folder, "brak.doc") + "]; Błąd:[Brak pliku w podanej lokalizacji.]",
                "Firma:[Kowalski i Wspólnicy]; Sprawa:[Sprawa o zapłatę]; Wprowadzający:[JAN] Plik:[" + Path.Combine(folder, "pozew.doc") + "]; Błąd:[Nieznany błąd.]"
            }, File.ReadAllLines(log, Encoding.GetEncoding(1250)));
            Assert.Contains(log, output);
        }

        [Fact]
        public void PrintsUsageOrErrorAndFails()
        {
            Assert.Equal(1, Processes.Run("mono", "ELDETEC.KP.DmsImport.exe 127.0.0.1", out string output));
            Assert.StartsWith("Użycie:", output);
            // A nonexistent database path fails at the backup step, before any connection is
            // attempted, so the backup error message comes first and the exit code is 2.
            Assert.Equal(2, Processes.Run("mono", "ELDETEC.KP.DmsImport.exe 127.0.0.1 /brak/KP.fdb SYSDBA haslo", out output));
            Assert.StartsWith("Błąd tworzenia kopii zapasowej. Brak pliku: /brak/KP.fdb", output);
        }
    }
}
