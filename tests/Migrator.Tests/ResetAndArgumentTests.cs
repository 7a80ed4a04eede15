/*
 * Checks the migrator's reset steps and its command-line parsing against one shared fixture, with
 * the fixture seeded again for each test. The private WelroVex.Program methods are reached by
 * reflection. AnalyseParameter writes its results into the singleton returned by GetMigApp, which
 * later checks and AnalysePlugin then read. Because that singleton is shared, the add-on test
 * undoes its product and registry changes in a finally block.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using WelroVex;
using WelroVex.Domian;
using Xunit;

namespace Migrator.Tests
{
    [Collection("migrator")]
    public class ResetAndArgumentTests
    {
        private readonly MigratorFixture m_fx;

        public ResetAndArgumentTests(MigratorFixture fx)
        {
            m_fx = fx;
            m_fx.Seed();
        }

        /// <summary>
        /// Invokes the private static AnalyseParameter with the argument array and the singleton
        /// app, and returns its parse result.
        /// </summary>
        private static bool Analyse(params string[] args)
        {
            MethodInfo analyse = typeof(ZwMigratorApp).Assembly.GetType("WelroVex.Program")
                .GetMethod("AnalyseParameter", BindingFlags.NonPublic | BindingFlags.Static);
            return (bool)analyse.Invoke(null, new object[] { args, ZwMigratorApp.GetMigApp() });
        }

        [Fact]
        public void ResetBacksUpTheSettingsThenDeletesThem()
        {
            // The reset window's steps: a backup pack, then the language's registry tree goes.
            string backup = Path.Combine(m_fx.Work, "backup.zip");
            Assert.True(m_fx.StartSilently(AppOperation.Reset, backup));
            ZwMigratorApp app = ZwMigratorApp.GetMigApp();
            app.LoadMigMgr();
            IZwAppConfigPacker packer = app.Factory.CreatePacker(backup, app.MigrateContext, 5, new ProgressService(0, 100, 1, null, null));
            packer.UseMultithread = false;

            // A successful pack must contain the plotter config file, which proves the settings
            // were captured before the deletion below.
            Assert.Equal(MigResult.Succeed, packer.Packup());
            using (ZipArchive zip = ZipFile.OpenRead(backup))
                Assert.Contains(zip.Entries, e => e.FullName.EndsWith("MyPlotter.pc5"));

            MigrateRegistryUtility.DeleteRegistry(app.MigrateContext);
            // OpenSubKey returns null for a missing key, so null here means the whole tree was
            // removed.
            using (RegistryKey root = Registry.CurrentUser.OpenSubKey(m_fx.RegRoot))
                Assert.Null(root);
        }

        [Fact]
        public void TheCommandLineSetsTheJob()
        {
            // The product alias, language code and path here must come back below as the enum
            // values, the resolved version string and PackPath.
            Assert.True(Analyse("/operation", "SilentExport", "/product", "ZALDELIX", "/language", "en-US", "/filepath", "/tmp/x.zip", "/q"));

            ZwMigratorApp app = ZwMigratorApp.GetMigApp();
            Assert.Equal(AppOperation.SilentExport, app.Operation);
            Assert.Equal(AppLanguage.en_US, app.CurrentLanguage);
            Assert.Equal("ZWCAD_2024", app.CurrentVersion.value());
            Assert.Equal("/tmp/x.zip", app.PackPath);
            Assert.True(app.IsQuit && app.IsSilentMode);
        }

        [Fact]
        public void AnUnknownLanguageOrANameWithoutValueFailsTheParse()
        {
            Assert.False(Analyse("/language", "xx-XX"));
            // /filepath comes last with no value after it, so the parse fails even though the
            // operation is valid.
            Assert.False(Analyse("/operation", "SilentImport", "/filepath"));
        }

        [Fact]
        public void AnAddOnWhoseVersionIsNotInItsTableIsNoPlugin()
        {
            // A registered add-on whose product XML lists no version under its alias and this suffix.
            string dll = Path.Combine(m_fx.Work, OEMMigrate.assemblyName);
            string xml = Path.Combine(m_fx.Work, ZwProductXML.ZwProductXMLName);
            File.WriteAllText(dll, string.Empty);
            File.WriteAllText(xml, "<Migration><MigrationProduct><AliasName>ADDON</AliasName></MigrationProduct>"
                + "<SupportProductVersion><Version Name=\"ADDON_OTHER\" Order=\"2024\" /></SupportProductVersion></Migration>");
            Assert.True(Analyse("/product", "ZALDELIX", "/language", "en-US", "/CompanyName", MigratorFixture.Company, "/cp", "ADDON"));
            PluginHelper plugin = PluginHelper.GetMigPlugin();
            // Strips the hive name and its backslash. For example, "HKEY_LOCAL_MACHINE\Software\X"
            // becomes "Software\X", which CreateSubKey accepts as a relative path.
            string key = plugin.GetPluginPath().Substring(Registry.LocalMachine.Name.Length + 1);
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
            {
                k.SetValue("Plugin", dll);
                k.SetValue("ProductInfo", xml);
            }

            try
            {
                typeof(ZwMigratorApp).Assembly.GetType("WelroVex.Program")
                    .GetMethod("AnalysePlugin", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

                // The XML only lists ADDON_OTHER, so no version matches, the version stays Unkown
                // and IsPlugin stays false.
                Assert.Equal(ZaldeLixVer.Unkown, plugin.CurrentVersion);
                Assert.False(ZwMigratorApp.GetMigApp().IsPlugin);
            }
            finally
            {
                // Resets the shared singleton and removes the registry tree, with no error if it
                // is absent, so later tests in the collection see no add-on.
                ZwMigratorApp.GetMigApp().ConfigProduct = null;
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\" + MigratorFixture.Company, false);
            }
        }
    }
}
