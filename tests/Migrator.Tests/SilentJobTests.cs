/*
 * Runs the migrator's silent jobs end to end against the fixture's sandbox: export a pack, change
 * or delete settings, import the pack back, and check the files and registry values. xUnit builds
 * a new instance for each test, and the constructor reseeds the sandbox, so every test starts from
 * the same settings. Each run must pass StartSilently before RunSilently is called on the same app
 * object. Because packs carry a trailer after the zip, reading one means cutting off its last 16
 * bytes, and rewriting one means stamping the zip again.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using WelroVex;
using Xunit;

namespace Migrator.Tests
{
    [Collection("migrator")]
    public class SilentJobTests
    {
        /// <summary>
        /// The collection-wide fixture, shared by every test class in the migrator collection.
        /// </summary>
        private readonly MigratorFixture m_fx;

        public SilentJobTests(MigratorFixture fx)
        {
            m_fx = fx;
            m_fx.Seed();
        }

        /// <summary>
        /// Every job in a test reads and writes this one path, so an import picks up the export
        /// that ran before it.
        /// </summary>
        private string Pack { get { return Path.Combine(m_fx.Work, "settings.zip"); } }

        private void Run(AppOperation operation)
        {
            // A refused start, such as one with the sync switch off, fails here before RunSilently
            // can run.
            Assert.True(m_fx.StartSilently(operation, Pack));
            ZwMigratorApp.GetMigApp().RunSilently();
        }

        private XElement Manifest()
        {
            // The package carries a 16-byte timestamp trailer after the zip.
            byte[] bytes = File.ReadAllBytes(Pack);
            using (var zip = new ZipArchive(new MemoryStream(bytes, 0, bytes.Length - 16)))
            using (Stream s = zip.GetEntry(MigrateConstant.sDirectoryInfoXMLEntry).Open())
                return XElement.Load(s);
        }

        [Fact]
        public void SilentExportPacksAZipThatSilentImportDistributesBack()
        {
            Run(AppOperation.SilentExport);

            XElement manifest = Manifest();
            // The version name comes from the Version the fixture hands to the app.
            Assert.Equal("ZWCAD_2024", (string)manifest.Attribute(MigrateConstant.sAppVerName));
            var types = manifest.Elements(MigrateConstant.sDirItemTag).Select(e => (string)e.Attribute(MigrateConstant.sSourceDataTypeName)).ToList();
            Assert.Contains(FileType.ProfileRegistry.ToString(), types);
            Assert.Contains(FileType.CmdAlias.ToString(), types);

            // Deleting both files and changing MYSETTING makes any restore done by the import
            // visible.
            File.Delete(Path.Combine(m_fx.Roaming, "Support", "zwcad.pgp"));
            File.Delete(Path.Combine(m_fx.Roaming, "Plotters", "MyPlotter.pc5"));
            using (RegistryKey config = m_fx.ProfileConfig())
                config.SetValue("MYSETTING", "changed");

            Run(AppOperation.SilentImport);

            // The import must recreate the deleted files with their contents and reset the
            // registry value from the pack.
            Assert.True(File.Exists(Path.Combine(m_fx.Roaming, "Support", "zwcad.pgp")));
            Assert.Equal("plotter", File.ReadAllText(Path.Combine(m_fx.Roaming, "Plotters", "MyPlotter.pc5")));
            using (RegistryKey config = m_fx.ProfileConfig())
                Assert.Equal("original", config.GetValue("MYSETTING"));
        }

        [Fact]
        public void SilentExportPacksTheFontsOfTheSearchPathAndTakesABareFileName()
        {
            // The font folder is reachable only through the search path set next, and the export
            // is expected to pack its file.
            Directory.CreateDirectory(Path.Combine(m_fx.Roaming, "Fonts"));
            File.WriteAllText(Path.Combine(m_fx.Roaming, "Fonts", "Mine.shx"), "shape");
            using (RegistryKey config = m_fx.ProfileConfig())
                config.SetValue("ZWCADSEARCHPATH", @"%roamablerootfolder%\Fonts");
            string cwd = Directory.GetCurrentDirectory();
            // The pack path is a bare file name, so it resolves against the current folder,
            // switched here to Work. The finally block restores the folder even if the start
            // throws.
            Directory.SetCurrentDirectory(m_fx.Work);
            try
            {
                Assert.True(m_fx.StartSilently(AppOperation.SilentExport, "settings.zip"));
                ZwMigratorApp.GetMigApp().RunSilently();
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }

            byte[] bytes = File.ReadAllBytes(Pack);
            // Entry names are matched only by their ending, so the test does not depend on the
            // folder part of the name.
            using (var zip = new ZipArchive(new MemoryStream(bytes, 0, bytes.Length - 16)))
                Assert.Contains(zip.Entries, e => e.FullName.EndsWith("Mine.shx"));
        }

        [Fact]
        public void SilentImportRefusesAPackOfAnotherLanguage()
        {
            Run(AppOperation.SilentExport);
            // The same pack, stamped anew, but saying it was made for another language.
            byte[] bytes = File.ReadAllBytes(Pack);
            var zipBytes = new MemoryStream();
            zipBytes.Write(bytes, 0, bytes.Length - 16);
            // Update mode works on a copy holding only the zip, and leaveOpen keeps zipBytes
            // readable after the archive writes its changes.
            using (var zip = new ZipArchive(zipBytes, ZipArchiveMode.Update, true))
            {
                ZipArchiveEntry entry = zip.GetEntry(MigrateConstant.sDirectoryInfoXMLEntry);
                string xml;
                using (var r = new StreamReader(entry.Open()))
                    xml = r.ReadToEnd();
                // The entry is deleted and recreated so it holds exactly the new text, written as
                // UTF-16.
                entry.Delete();
                using (var w = new StreamWriter(zip.CreateEntry(MigrateConstant.sDirectoryInfoXMLEntry).Open(), System.Text.Encoding.Unicode))
                    w.Write(xml.Replace("AppLang=\"en_US\"", "AppLang=\"zh_CN\""));
            }
            // Rewound so the stamp helper reads the updated zip from its start.
            zipBytes.Position = 0;
            using (var stamped = File.Create(Pack))
                LORVATECTimeStampHelper.AddTimeStampAndWriteTo(zipBytes, System.DateTime.UtcNow, stamped);
            // MYSETTING is changed so that an import which did run would show by bringing back
            // "original".
            using (RegistryKey config = m_fx.ProfileConfig())
                config.SetValue("MYSETTING", "changed");

            Run(AppOperation.SilentImport);

            using (RegistryKey config = m_fx.ProfileConfig())
                Assert.Equal("changed", config.GetValue("MYSETTING"));
        }

        [Fact]
        public void CompareSaysEqualAfterAnExportAndAfterImportingItsPackThenLocalNewerAfterAChange()
        {
            // Compare posts its verdict to the /feedback window (the User32 stand-in's file for it).
            int handle = System.Diagnostics.Process.GetCurrentProcess().Id;
            // The file name carries the handle, here the process id, and compare deletes the file
            // first so a stale verdict is never read.
            string window = Path.Combine(Path.GetTempPath(), "window-" + handle);
            System.Func<int> compare = () =>
            {
                File.Delete(window);
                Run(AppOperation.Compare);
                // Takes the third space-separated word of the file as the verdict number, compared
                // with the SilentCallResult values.
                return int.Parse(File.ReadAllText(window).Split(' ')[2]);
            };
            // Set on the shared app before any run and put back to 0 at the end, because the app
            // outlives this test.
            ZwMigratorApp.GetMigApp().FeedbackHandle = handle;

            Run(AppOperation.SilentExport);
            Assert.Equal(SilentCallResult.sEqual, compare());
            using (RegistryKey config = m_fx.ProfileConfig())
                config.SetValue("MYSETTING", "changed");
            Run(AppOperation.SilentImport);
            // The pack's value is back.
            using (RegistryKey config = m_fx.ProfileConfig())
                Assert.Equal("original", config.GetValue("MYSETTING"));
            Assert.Equal(SilentCallResult.sEqual, compare());
            using (RegistryKey config = m_fx.ProfileConfig())
                config.SetValue("MYSETTING", "changed");
            // A local change made after the import is expected to make the local settings newer
            // than the pack.
            Assert.Equal(SilentCallResult.sLocalIsNewer, compare());

            ZwMigratorApp.GetMigApp().FeedbackHandle = 0;
            File.Delete(window);
        }

        /// <summary>
        /// Builds a zip at path with one entry per part, each holding an empty element named after
        /// it; for example, Mine.xml holds &lt;Mine/&gt;.
        /// </summary>
        private static void WriteCuix(string path, params string[] parts)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
                foreach (string part in parts)
                    using (var w = new StreamWriter(zip.CreateEntry(part).Open()))
                        w.Write("<" + Path.GetFileNameWithoutExtension(part) + "/>");
        }

        [Fact]
        public void SilentMigrateMergesTheNewVersionsCustomizationIntoTheUsers()
        {
            string userCuix = Path.Combine(m_fx.Roaming, "Support", "ZWCAD.CUIX");
            WriteCuix(userCuix, "Mine.xml");
            // The install's copy holds the user's part plus NewRibbon.xml, which the merge should
            // add to the user's file.
            WriteCuix(Path.Combine(m_fx.InstallFolder, "UserDataCache", "en-US", "Support", "ZWCAD.CUIX"), "Mine.xml", "NewRibbon.xml");
            // The product asks for the merge through this key.
            Registry.CurrentUser.CreateSubKey(m_fx.RegRoot + @"\UpdateUserFile").Close();

            Run(AppOperation.SilentMigrate);

            using (ZipArchive zip = ZipFile.OpenRead(userCuix))
                Assert.Equal(new[] { "Mine.xml", "NewRibbon.xml" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(m_fx.RegRoot + @"\UpdateUserFile"))
                Assert.Equal(1, key.GetValue("ZwCuixMerge"));
        }

        [Fact]
        public void SilentJobsDoNotStartWhileTheSyncSwitchIsOff()
        {
            m_fx.SetSyncSwitch(0);

            // With SybleEnabled at 0, the start is refused and nothing runs.
            Assert.False(m_fx.StartSilently(AppOperation.SilentExport, Pack));
        }
    }
}
