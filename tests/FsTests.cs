/*
 * Tests of Fs: the per-document file check, and the timestamped backup copy placed next to the
 * original file, including its error for a missing file and its naming under a culture whose dates
 * contain slashes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ELDETEC.KP.DmsImport.KpDb.DbObjects;
using ELDETEC.KP.DmsImport.KpFs;
using Xunit;

namespace KP.Tests
{
    public class FsTests
    {
        private readonly string folder = Firebird.NewFolder();

        [Fact]
        public void CheckFilesSetsErrorTypeOfEachDocument()
        {
            File.WriteAllText(Path.Combine(folder, "jest.doc"), "");
            var docs = new List<Document>
            {
                new Document { Localization = folder, FileName = "jest.doc", Type = 0 },
                new Document { Localization = folder, FileName = "brak.doc", Type = 0 }
            };

            new Fs().CheckFiles(docs);

            // An existing file leaves ErrorType 0, and a missing one sets it to 1.
            Assert.Equal(new[] { 0, 1 }, docs.Select(d => d.ErrorType));
        }

        [Fact]
        public void BackupFileMakesTimeStampedCopyBesideFile()
        {
            string file = Path.Combine(folder, "KP.fdb");
            File.WriteAllText(file, "baza");

            new Fs().BackupFile(file);

            string copy = Assert.Single(Directory.GetFiles(folder, "KP_*.fdb"));
            // The copy keeps the base name and adds day.month.year_hourminutesecond, for example
            // KP_12.11.2026_093015.fdb.
            Assert.Matches(@"KP_\d\d\.\d\d\.\d{4}_\d{6}\.fdb$", copy);
            Assert.Equal("baza", File.ReadAllText(copy));
            // Backing up a missing file throws an Exception whose message contains the
            // missing-file text.
            Assert.Contains("Brak pliku", Assert.Throws<Exception>(() => new Fs().BackupFile(file + ".brak")).Message);

            // Data z ukośnikami (12/11/2026) nie może wskazywać folderu w nazwie kopii.
            string mails = Path.Combine(folder, "KPMails.fdb");
            File.WriteAllText(mails, "maile");
            // The current culture is saved and restored in finally, so the en-US culture set here
            // does not leak into other tests.
            CultureInfo polish = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try { new Fs().BackupFile(mails); } finally { CultureInfo.CurrentCulture = polish; }
            // Exactly one copy appears in the same folder, with its content intact.
            Assert.Equal("maile", File.ReadAllText(Assert.Single(Directory.GetFiles(folder, "KPMails_*.fdb"))));
        }
    }
}
