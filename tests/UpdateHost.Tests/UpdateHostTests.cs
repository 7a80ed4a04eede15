/*
 * Exercises the update program's model against a temporary folder and the registry key at
 * LocalConfig's RegistryPath: command-line and file configuration, stored settings, version
 * comparison, the due checks, reading an update list, downloading, saving state for a restart and
 * the stored install information. The constructor parses a fixed hand-mode command line into the
 * shared LocalConfig, points its work folder and server address at the temporary folder and
 * reloads the shared settings. Dispose removes that folder and that registry key tree. The model
 * is reached through shared instances, so each test relies on the state the constructor sets, and
 * several tests overwrite that state.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;
using ZwUpdateHost.Model;
using static ZwUpdateHost.Model.Service;

namespace UpdateHost.Tests {
    // The update program's model works on singletons, so its tests run one after another in this class.
    public class UpdateHostTests : IDisposable {
        /// <summary>
        /// Switches come in name-value pairs, and "/hand 1" is what makes Parse choose
        /// ModeType.Hand. The restart test expects the "/version" value back, and the update list
        /// in the check test has entries on both sides of it.
        /// </summary>
        private static readonly string[] HandArgs = {
            "/company", "EvnoTec", "/product", "UpdateHostTest", "/language", "en-US", "/year", "2025",
            "/platform", "x64", "/version", "2025.1.0", "/hand", "1" };
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own uniquely
        /// named folder under the temp path.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "UpdateHostTests_" + Guid.NewGuid().ToString("N"));
        private LocalConfig Local => LocalConfig.Instance;

        public UpdateHostTests() {
            Directory.CreateDirectory(work);
            // Parse runs before the work folder and server address are set, so the two assignments
            // below are what the tests see, whatever Parse leaves in those properties.
            Local.Parse(HandArgs);
            Local.WorkFolder = work;
            // ServerUrl becomes a file URI of updates.xml in the work folder, so a check reads a
            // local file rather than a network server. Tests that don't write that file see the
            // check fail.
            Local.ServerUrl = new Uri(Path.Combine(work, "updates.xml")).AbsoluteUri;
            // Index 0 selects the only product that the hand command line names.
            Local.CurProductIndex = 0;
            // Reloads the shared settings from storage so each test starts from what storage
            // holds; the settings test expects these to be the defaults, with AutoUpdate on and
            // seven check days.
            SettingRegreditCfg.Instance.LoadSettingRegreditCfg();
        }

        public void Dispose() {
            // The second argument, false, means a missing key tree raises no error, so Dispose
            // also works for tests that never saved anything.
            Registry.CurrentUser.DeleteSubKeyTree(Local.RegistryPath, false);
            Directory.Delete(work, true);
        }

        [Fact]
        public void CommandLineGivesTheModeAndTheProducts() {
            Assert.Equal(LocalConfig.ModeType.Hand, Local.Mode);
            Assert.Equal("UpdateHostTest", Local.Product);
            Assert.Equal(1, Local.ProductListCount);

            // Parsing again replaces the earlier result. The added switches turn on install and
            // new-self, while restart stays off.
            Local.Parse(HandArgs.Concat(new[] { "/install", "1", "/newSelf", "1" }).ToArray());
            Assert.True(Local.IsInstall && Local.IsNewSelf && !Local.IsRestart);

            // The plugin value is split on the semicolon into two products, which the product list
            // takes when there is no "/product" switch. "/auto 1" gives ModeType.Auto.
            Local.Parse(new[] { "/plugin", "Tormetro;BelbeRio", "/language", "en-US", "/platform", "x64", "/auto", "1" });
            Assert.Equal(LocalConfig.ModeType.Auto, Local.Mode);
            Assert.Equal(2, Local.ProductListCount);
            Local.CurProductIndex = 1;
            // CurProduct follows CurProductIndex, so index 1 gives the second name in the list.
            Assert.Equal("BelbeRio", Local.CurProduct);

            // With no mode switch the mode falls back to None instead of keeping Auto from the
            // previous parse.
            Local.Parse(new[] { "/product", "UpdateHostTest" });
            Assert.Equal(LocalConfig.ModeType.None, Local.Mode);
        }

        [Fact]
        public void LocalConfigFileGivesTheServerAddress() {
            string ini = Path.Combine(work, "LocalConfig.ini");
            // One line has spaces around '=' and the other has none; the assertions expect both
            // keys read with the spaces gone. The second folder name is only compared as text and
            // is never created.
            File.WriteAllLines(ini, new[] { "ServerUrl = http://127.0.0.1:8080/updates.xml", "WorkFolder=" + work + "2" });
            Local.Read(ini);
            Assert.Equal("http://127.0.0.1:8080/updates.xml", Local.ServerUrl);
            Assert.Equal(work + "2", Local.WorkFolder);
        }

        [Fact]
        public void SettingsAreSavedAndReadBack() {
            SettingRegreditCfg setting = SettingRegreditCfg.Instance;
            Assert.True(setting.AutoUpdate);
            Assert.Equal(7, setting.CheckDays);
            DateTime lazy = new DateTime(2026, 3, 1, 8, 30, 0);
            setting.AutoUpdate = false;
            setting.CheckDays = 30;
            setting.LazyDate = lazy;
            setting.IgnoreVersion = "2025.2";
            setting.Save();

            // A new instance rather than Instance, so the values checked below can only come from
            // what Save stored.
            SettingRegreditCfg read = new SettingRegreditCfg();
            read.LoadSettingRegreditCfg();
            Assert.False(read.AutoUpdate);
            Assert.Equal(30, read.CheckDays);
            // The assertion needs LazyDate back to the minute, so the time of day must be stored
            // along with the date.
            Assert.Equal(lazy, read.LazyDate);
            Assert.Equal("2025.2", read.IgnoreVersion);
        }

        [Fact]
        public void VersionsCompareByNumber() {
            // Parts compare as numbers: in the third part 10 beats 9, although "10" sorts before
            // "9" as text.
            Assert.True(CompareVersion("2025.1.10", "2025.1.9") > 0);
            // Likewise, in the second part 2 is less than 10.
            Assert.True(CompareVersion("1.2", "1.10") < 0);
            // A missing trailing part is expected to count the same as 0.
            Assert.Equal(0, CompareVersion("2025.1", "2025.1.0"));
            // Any version is expected to be greater than an empty one.
            Assert.True(CompareVersion("1.0", "") > 0);
        }

        [Fact]
        public void DateChecksFollowTheSettings() {
            SettingRegreditCfg setting = SettingRegreditCfg.Instance;
            // CheckDays is 7 from the constructor's reload, so a last check 8 days ago is due and
            // one 1 day ago is not.
            setting.LastCheckDate = DateTime.Now.AddDays(-8);
            Assert.True(Service.Instance.CheckAutoUpdate());
            setting.LastCheckDate = DateTime.Now.AddDays(-1);
            Assert.False(Service.Instance.CheckAutoUpdate());
            // Even with no check ever made, AutoUpdate off keeps the automatic check from being
            // due.
            setting.LastCheckDate = DateTime.MinValue;
            setting.AutoUpdate = false;
            Assert.False(Service.Instance.CheckAutoUpdate());

            // The lazy check is expected true with the LazyDate that the constructor loaded, and
            // false once LazyDate lies a day ahead.
            Assert.True(Service.Instance.CheckLazyUpdate());
            setting.LazyDate = DateTime.Now.AddDays(1);
            Assert.False(Service.Instance.CheckLazyUpdate());

            // CheckIgnoreVersion is expected false while IgnoreVersion differs from
            // DisplayVersion, and true once the two are equal.
            UpdateConfig.Instance.DisplayVersion = "2025.2";
            Assert.False(Service.Instance.CheckIgnoreVersion());
            setting.IgnoreVersion = "2025.2";
            Assert.True(Service.Instance.CheckIgnoreVersion());
        }

        [Fact]
        public void CheckKeepsTheNewerPackagesOfTheProduct() {
            // Of the four entries the test expects two kept: the product's 2025.1.2, which is
            // newer than the 2025.1.0 on the command line, and the UpdHost entry. 2024.5.0 is
            // older, and 'Other' is another product.
            File.WriteAllText(Path.Combine(work, "updates.xml"),
                "<Updates UpLoadInfoUrl='http://127.0.0.1:9/upload'>" +
                "<Update Product='UpdateHostTest' Version='2025.1.2' Url='http://127.0.0.1:9/sp2.exe'>^fixes</Update>" +
                "<Update Product='UpdateHostTest' Version='2024.5.0' Url='http://127.0.0.1:9/old.exe'/>" +
                "<Update Product='Other' Version='2026.0' Url='http://127.0.0.1:9/other.exe'/>" +
                "<Update Product='UpdateHostTest' Version='99.0' Url='http://127.0.0.1:9/host.exe' UpdHost='true'/>" +
                "</Updates>");

            Assert.Equal(CheckState.HasUpdate, Service.Instance.CheckConnection());
            UpdateConfig config = UpdateConfig.Instance;
            // Entries are keyed by the file name at the end of their Url.
            Assert.Equal(new[] { "host.exe", "sp2.exe" }, config.UpdataInfoDictionary.Keys.OrderBy(k => k));
            // DisplayVersion is 2025.1.2, not the UpdHost entry's 99.0, so that entry does not set
            // the version shown.
            Assert.Equal("2025.1.2", config.DisplayVersion);
            Assert.Equal("http://127.0.0.1:9/upload", config.UpLoadInfoUrl);
            // Each package's destination is the work folder joined with its file name.
            Assert.Equal(Path.Combine(work, "sp2.exe"), config.UpdataInfoDictionary["sp2.exe"].DestinationPath);
            Assert.True(Service.Instance.UpdateConfigInited);
            // After a successful check the automatic check is no longer due.
            Assert.False(Service.Instance.CheckAutoUpdate());
        }

        [Fact]
        public void CheckWithoutServerIsAnInternetError() {
            // No updates.xml was written, so reading the file URI fails, and the test expects that
            // failure to be reported as InternetError.
            Assert.Equal(CheckState.InternetError, Service.Instance.CheckConnection());
        }

        [Fact]
        public void DownloadCopiesThePackage() {
            string source = Path.Combine(work, "source.bin");
            // The cast keeps only the low byte, so the 200000 bytes cycle through 0 to 255.
            File.WriteAllBytes(source, Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray());
            // The 'down' folder does not exist yet, so the test can only pass if DownloadFile
            // creates it.
            string target = Path.Combine(work, "down", "setup.bin");
            int last = -1;

            Assert.True(Download.DownloadFile(new Uri(source).AbsoluteUri, target, p => last = p));
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(target));
            Assert.Equal(100, last);
            // A missing source file gives false rather than an exception.
            Assert.False(Download.DownloadFile(new Uri(Path.Combine(work, "none.bin")).AbsoluteUri, target, p => { }));
        }

        [Fact]
        public void RestartTakesUpTheSavedUpdate() {
            UpdateConfig config = UpdateConfig.Instance;
            // Cleared first because UpdateConfig.Instance keeps entries from earlier tests.
            config.UpdataInfoDictionary.Clear();
            config.Add(new UpdateInfo { Product = "UpdateHostTest", Version = "2025.1.2", Url = "http://127.0.0.1:9/sp2.exe",
                Content = "fixes", DestinationPath = Path.Combine(work, "sp2.exe") });
            config.DisplayVersion = "2025.1.2";
            // Both objects are serialized before the restart parse below overwrites LocalConfig.
            Local.Serialize();
            config.Serialize();

            // Acts as the restarted process, whose command line carries only "/restart 1". The
            // dictionary is then emptied, so the entry checked later can only come from
            // Deserialize.
            Local.Parse(new[] { "/restart", "1" });
            config.UpdataInfoDictionary.Clear();
            Assert.True(Local.Deserialize());
            Assert.True(config.Deserialize());
            // IsRestart comes from the restart parse, while product and version come back from the
            // saved hand command line.
            Assert.True(Local.IsRestart);
            Assert.Equal("UpdateHostTest", Local.Product);
            Assert.Equal("2025.1.0", Local.Version);
            Assert.Equal("fixes", config.UpdataInfoDictionary["sp2.exe"].Content);
            Assert.Equal("2025.1.2", config.DisplayVersion);
        }

        [Fact]
        public void InstallInfoNeedsTheDownloadedFilesAndIsCleared() {
            string setup = Path.Combine(work, "sp2.exe");
            UpdateConfig config = UpdateConfig.Instance;
            config.UpdataInfoDictionary.Clear();
            config.Add(new UpdateInfo { Product = "UpdateHostTest", Version = "2025.1.2", Url = "http://127.0.0.1:9/sp2.exe",
                Content = string.Empty, DestinationPath = setup });
            // SaveInstallInfo records the pending packages. GetInstallInfo reads them back and is
            // expected false while the destination file is missing.
            config.SaveInstallInfo();

            Assert.False(config.GetInstallInfo());
            File.WriteAllText(setup, "installer");
            Assert.True(config.GetInstallInfo());
            // After clearAutoInstallReg the record is gone, so GetInstallInfo is false even though
            // the file now exists.
            config.clearAutoInstallReg();
            Assert.False(config.GetInstallInfo());
        }

        [Fact]
        public void RemoveZaldelixDropsOnlyItsPackages() {
            UpdateConfig config = UpdateConfig.Instance;
            config.UpdataInfoDictionary.Clear();
            // Keys again come from the URL file names. The package whose file name carries the
            // word in removeZALDELIX's name is dropped even though its letters are in another
            // case, and the other package stays.
            config.Add(new UpdateInfo { Url = "http://127.0.0.1:9/ZaldeLix_2025_sp2.exe" });
            config.Add(new UpdateInfo { Url = "http://127.0.0.1:9/Nortavel_sp1.exe" });
            config.removeZALDELIX();
            Assert.Equal(new[] { "Nortavel_sp1.exe" }, config.UpdataInfoDictionary.Keys);
        }
    }
}
