/*
 * Builds and tears down a sandbox install for the migrator tests. It consists of a machine-wide
 * uninstall entry pointing at the test folder, per-user registry keys for profiles, settings and
 * sync switches, and setting files in a roaming folder. xUnit creates one instance for the whole
 * collection, so the constructor runs once. It adds the uninstall entry and an empty host program
 * file only if they are missing, and remembers whether it added the entry. Seed wipes and rebuilds
 * the per-user data before each test, StartSilently configures the app from GetMigApp the way the
 * command line would, and Dispose cleans up at the end. The assembly attribute runs every test one
 * at a time, because they share registry keys, folders and that app object.
 */
using System;
using System.IO;
using Microsoft.Win32;
using WelroVex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Migrator.Tests
{
    /// <summary>
    /// An installed product for the migrator to work on: its uninstall entry (pointing at this
    /// folder, which holds the migrator, the sample ZwProduct.xml/ZwMigrator.xml and the host
    /// program's file), its profile, settings and sync switches in the registry, and a few
    /// setting files in its roaming folder. A test company name keeps it apart from real data.
    /// </summary>
    public sealed class MigratorFixture : IDisposable
    {
        public const string Company = "MigratorTests";
        public const string Product = "ZALDELIXTEST";
        public static readonly ZaldeLixVer Version = new ZaldeLixVer(2024, "ZWCAD_2024");
        private const string Guid = "{5E0C2F6B-7B4A-4C1E-9D36-202400000409}";

        /// <summary>
        /// Work holds the packs that tests write; Clean deletes it whole.
        /// </summary>
        public readonly string Work = Path.Combine(Path.GetTempPath(), "MigratorTests");
        /// <summary>
        /// Clean deletes the folder two levels above this one (ApplicationData\EvnoTec\Product), so
        /// every version and language folder under it goes too.
        /// </summary>
        public readonly string Roaming = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EvnoTec", Product, "2024", "en-US");
        /// <summary>
        /// RegRoot is relative to HKEY_CURRENT_USER and sits under the test company key, which
        /// Clean deletes as one tree.
        /// </summary>
        public readonly string RegRoot = @"Software\" + Company + @"\" + Product + @"\2024\en-US";
        /// <summary>
        /// On a 64-bit system the entry goes under Wow6432Node, the machine uninstall list that
        /// 32-bit programs see.
        /// </summary>
        private readonly string m_uninstall = @"SOFTWARE\" + (Environment.Is64BitOperatingSystem ? @"Wow6432Node\" : "") + @"Microsoft\Windows\CurrentVersion\Uninstall\" + Guid;
        /// <summary>
        /// True when the constructor created the uninstall entry. Only then does Dispose delete it,
        /// so an entry that already existed is left in place.
        /// </summary>
        private readonly bool m_ownsUninstall;
        private readonly string m_hostFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zwcad.exe");

        /// <summary>The current version is installed where the migrator is.</summary>
        public string InstallFolder { get { return AppDomain.CurrentDomain.BaseDirectory; } }

        public MigratorFixture()
        {
            using (RegistryKey existing = Registry.LocalMachine.OpenSubKey(m_uninstall))
                m_ownsUninstall = existing == null;
            if (m_ownsUninstall)
                using (RegistryKey k = Registry.LocalMachine.CreateSubKey(m_uninstall))
                {
                    k.SetValue("DisplayName", "ZWCAD 2024 (tests)");
                    k.SetValue("DisplayVersion", "2024.0.1");
                    // InstallLocation is the test output folder, the same folder InstallFolder
                    // returns.
                    k.SetValue("InstallLocation", AppDomain.CurrentDomain.BaseDirectory);
                }
            if (!File.Exists(m_hostFile))
                File.WriteAllText(m_hostFile, string.Empty);
        }

        /// <summary>Fresh settings for one test.</summary>
        public void Seed()
        {
            // Clean runs first, so each test starts from the same files and values no matter what
            // the previous test changed.
            Clean();
            Directory.CreateDirectory(Work);
            Directory.CreateDirectory(Path.Combine(Roaming, "Support"));
            Directory.CreateDirectory(Path.Combine(Roaming, "Plotters"));
            // A command alias file with two entries and a plotter file give the export some
            // file-based settings to pack.
            File.WriteAllText(Path.Combine(Roaming, "Support", "zwcad.pgp"), "L, *LINE\r\nC, *CIRCLE\r\n");
            File.WriteAllText(Path.Combine(Roaming, "Plotters", "MyPlotter.pc5"), "plotter");
            using (RegistryKey profiles = Registry.CurrentUser.CreateSubKey(RegRoot + @"\Profiles"))
                profiles.SetValue("", "Default");
            using (RegistryKey config = Registry.CurrentUser.CreateSubKey(RegRoot + @"\Profiles\Default\Config"))
            {
                // The path is stored with the %roamablerootfolder% placeholder instead of a real
                // folder.
                config.SetValue("PLOTCONFIGPATH", @"%roamablerootfolder%\Plotters");
                // MYSETTING is the value tests change and then expect an import to restore to
                // "original".
                config.SetValue("MYSETTING", "original");
            }
            using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(RegRoot + @"\Settings"))
                settings.SetValue("ShowMenuBar", 1, RegistryValueKind.DWord);
            // The switch is on after every Seed; a test can call SetSyncSwitch(0) afterwards to
            // see silent starts refused.
            SetSyncSwitch(1);
        }

        /// <summary>
        /// Only SybleEnabled follows the argument. The custom-setting sync flag is always 1, and
        /// the item mask always covers FileType.All.
        /// </summary>
        public void SetSyncSwitch(int on)
        {
            using (RegistryKey config = Registry.CurrentUser.CreateSubKey(RegRoot + @"\Settings\UserConfig\Config"))
            {
                config.SetValue("SybleEnabled", on, RegistryValueKind.DWord);
                config.SetValue("CustomSettingSyncEnabled", 1, RegistryValueKind.DWord);
                config.SetValue("SyncCustomSettingItems", (int)FileType.All, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Opens the Default profile's Config key for writing, and the caller disposes it. Before
        /// Seed has created the key, OpenSubKey returns null.
        /// </summary>
        public RegistryKey ProfileConfig()
        {
            return Registry.CurrentUser.OpenSubKey(RegRoot + @"\Profiles\Default\Config", true);
        }

        /// <summary>Sets up the app as the command line would, and starts it silently.</summary>
        public bool StartSilently(AppOperation operation, string packPath)
        {
            // Every property is set on the app object before AppInitializeSilently runs, and the
            // tests assert the bool that call returns.
            ZwMigratorApp app = ZwMigratorApp.GetMigApp();
            app.Operation = operation;
            app.CurrentLanguage = AppLanguage.en_US;
            app.CurrentVersion = Version;
            app.CurrentProduct = Product;
            app.CompanyName = Company;
            app.PackPath = packPath;
            return app.AppInitializeSilently();
        }

        private void Clean()
        {
            // Passing false means a missing key tree is not an error, so this also works on the
            // first run.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + Company, false);
            if (Directory.Exists(Path.GetDirectoryName(Path.GetDirectoryName(Roaming))))
                Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(Roaming)), true);
            if (Directory.Exists(Work))
                Directory.Delete(Work, true);
            // The customization merge's work folder.
            if (Directory.Exists(Path.Combine(Path.GetTempPath(), "ZWCAD_2024_en_US")))
                Directory.Delete(Path.Combine(Path.GetTempPath(), "ZWCAD_2024_en_US"), true);
            // UserDataCache under the install folder holds the files the merge test writes as the
            // new version's copy.
            if (Directory.Exists(Path.Combine(InstallFolder, "UserDataCache")))
                Directory.Delete(Path.Combine(InstallFolder, "UserDataCache"), true);
        }

        public void Dispose()
        {
            // Per-user data is always cleaned. The uninstall entry is removed only if this fixture
            // created it, while the host file is deleted whenever it exists.
            Clean();
            if (m_ownsUninstall)
                Registry.LocalMachine.DeleteSubKeyTree(m_uninstall, false);
            if (File.Exists(m_hostFile))
                File.Delete(m_hostFile);
        }
    }

    /// <summary>
    /// Test classes marked [Collection("migrator")] share one fixture instance, created before the
    /// first of them runs and disposed after the last.
    /// </summary>
    [CollectionDefinition("migrator")]
    public class MigratorCollection : ICollectionFixture<MigratorFixture> { }
}
