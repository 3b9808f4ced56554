/*
 * Tests of Dms against a temporary install directory, which is registered in the test registry as
 * the installer's install location and holds a copy of the DMS client library. They cover storing
 * a file under its version id, the error for a missing source file, logout twice, a failed login
 * and a missing installer entry.
 */
using System;
using System.IO;
using System.Reflection;
using ELDETEC.KP.DmsImport.KpDb.DbObjects;
using ELDETEC.KP.DmsImport.KpDms;
using ELDETEC.KP.DmsImport.KpFs;
using Microsoft.Win32;
using Xunit;

namespace KP.Tests
{
    public class DmsTests
    {
        private const string InstallerKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8929CEC5-C294-4B87-8A83-553EF056D554}";
        private readonly string installDir = Firebird.NewFolder();
        private readonly string dbFile;

        public DmsTests()
        {
            // Both private static fields of Fs are reset. Each test then gets the install and temp
            // directories from the registry entry it sets, not values left by an earlier test.
            foreach (string name in new[] { "_kpInstallDir", "_kpTempDir" })
            {
                typeof(Fs).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            TestRegistry.Key(InstallerKey).SetValue("InstallLocation", installDir);
            // The client library must be present in the install directory for Initialize to
            // succeed. The second test deletes it to make login fail.
            File.Copy("KPDMSClient.dll", Path.Combine(installDir, "KPDMSClient.dll"));
            dbFile = Path.Combine(installDir, "kp.fdb");
            File.WriteAllText(dbFile, "");
        }

        private Document NewDocument(string fileName, int versionId)
        {
            return new Document { Localization = installDir, FileName = fileName, Type = 0, VersionId = versionId };
        }

        [Fact]
        public void InsertDocumentPutsFileIntoStoreUnderVersionId()
        {
            File.WriteAllText(Path.Combine(installDir, "umowa.doc"), "treść umowy");
            var dms = new Dms();
            dms.Initialize(Firebird.Server, dbFile, "JAN", "haslo");

            dms.InsertDocument(NewDocument("umowa.doc", 7));

            // The stored file is named after the document's VersionId, 7, inside DmsStore under
            // the install directory.
            Assert.Equal("treść umowy", File.ReadAllText(Path.Combine(installDir, "DmsStore", "7")));
            Assert.Equal("Zapis pliku do DMS nie powiódł się",
                Assert.Throws<Exception>(() => dms.InsertDocument(NewDocument("brak.doc", 8))).Message);
            // The first Logout returns true and a second one returns false.
            Assert.True(dms.Logout());
            Assert.False(dms.Logout());
            dms.UnInitialize();
        }

        [Fact]
        public void InitializeFailsWithoutDmsClient()
        {
            File.Delete(Path.Combine(installDir, "KPDMSClient.dll"));

            var error = Assert.Throws<Exception>(() => new Dms().Initialize(Firebird.Server, dbFile, "JAN", "haslo"));

            Assert.StartsWith("Zalogowanie w systemie DMS nie powiodło się.", error.Message);
        }

        [Fact]
        public void KPInstallDirFailsWithoutInstallerEntry()
        {
            Registry.LocalMachine.DeleteSubKeyTree(InstallerKey);

            // Fs.KPInstallDir throws when the installer key is gone.
            Assert.Equal("Błąd instalacji KP", Assert.Throws<Exception>(() => Fs.KPInstallDir).Message);
        }
    }
}
