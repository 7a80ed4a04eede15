/*
 * Reads the update server's XML list and keeps, in the shared UpdateConfig, the entries that are
 * newer than what is installed for the current product. It also answers the timing questions asked
 * before an automatic check, using the registry values in SettingRegreditCfg. CheckConnection
 * takes the server address, work folder, current product and installed version from LocalConfig.
 * Index 0 resets UpdateConfig, so calls for later product indexes add to the entries found for
 * earlier ones. A reachable server also stamps LastCheckDate in the registry.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace ZwUpdateHost.Model {
    /// <summary>
    /// Asks the update server (LocalConfig.ServerUrl) for its list of updates and decides when to ask.
    /// </summary>
    public class Service {
        /// <summary>
        /// Each name also forms a text key: CheckingControlViewModel looks up "ID_Info_" plus the
        /// name, so renaming a member changes which message is shown.
        /// </summary>
        public enum CheckState { HasUpdate, NoUpdate, ServerNotFound, InternetError, DownLoadError }

        public static Service Instance { get; } = new Service();

        /// <summary>True once an update list was read; the upload address comes from it.</summary>
        public bool UpdateConfigInited { get; private set; }

        /// <summary>Automatic checks are on and the last one is at least CheckDays old.</summary>
        public bool CheckAutoUpdate() {
            SettingRegreditCfg setting = SettingRegreditCfg.Instance;
            // LastCheckDate is DateTime.MinValue when none was stored, so the first run passes the
            // day test; with CheckDays 7 and a check 6.5 days ago the result is false.
            return setting.AutoUpdate && (DateTime.Now - setting.LastCheckDate).TotalDays >= setting.CheckDays;
        }

        public bool CheckLazyUpdate() {
            // With no stored LazyDate it is MinValue and this is true; after the user picks
            // "later" it stays false for one day.
            return DateTime.Now >= SettingRegreditCfg.Instance.LazyDate;
        }

        public bool CheckIgnoreVersion() {
            string ignoreVersion = SettingRegreditCfg.Instance.IgnoreVersion;
            // The versions are compared as exact strings, so "2025.0.2" and "2025.0.02" differ;
            // DisplayVersion is empty until CheckConnection has found an installer.
            return !string.IsNullOrEmpty(ignoreVersion) && ignoreVersion == UpdateConfig.Instance.DisplayVersion;
        }

        /// <summary>Checks the product at LocalConfig.CurProductIndex; index 0 starts a new list.</summary>
        public CheckState CheckConnection() {
            LocalConfig local = LocalConfig.Instance;
            UpdateConfig config = UpdateConfig.Instance;
            XElement list;
            try {
                using(WebClient client = new WebClient()) {
                    client.Encoding = System.Text.Encoding.UTF8;
                    // The body is parsed whole as XML; text that is not XML throws here and ends
                    // in the general catch as InternetError.
                    list = XElement.Parse(client.DownloadString(local.ServerUrl));
                }
            }
            catch(WebException ex) when (ex.Status == WebExceptionStatus.ProtocolError) {
                Logger.Log("CheckConnection " + ex.Message);
                return CheckState.ServerNotFound;
            }
            catch(Exception ex) {
                Logger.Log("CheckConnection " + ex.Message);
                return CheckState.InternetError;
            }

            // Only the first product clears the shared lists; for "/plugin A;B" the entries found
            // for B are added to those of A.
            if(local.CurProductIndex == 0) {
                config.UpdataInfoDictionary.Clear();
                config.DisplayVersion = string.Empty;
            }
            config.UpLoadInfoUrl = (string)list.Attribute("UpLoadInfoUrl") ?? string.Empty;
            UpdateConfigInited = true;

            bool found = false;
            foreach(XElement element in list.Elements("Update")) {
                UpdateInfo info = UpdateInfo.FromXml(element);
                // An entry marked UpdHost is a build of this program, so it is measured against
                // this assembly's version; the others are measured against "/version".
                string localVersion = info.BUpdHost ? typeof(Service).Assembly.GetName().Version.ToString() : local.Version;
                // Example: installed 2025.0.1 and a list entry 2025.0.1 give 0 and the entry is
                // skipped; 2025.0.2 gives 1 and it is kept.
                if(!info.Product.Equals(local.CurProduct, StringComparison.OrdinalIgnoreCase) || CompareVersion(info.Version, localVersion) <= 0) {
                    continue;
                }
                // The package is stored in the work folder under its URL's file name, and entries
                // with the same file name replace each other in UpdateConfig.
                info.DestinationPath = System.IO.Path.Combine(local.WorkFolder, info.FileName);
                config.Add(info);
                found = true;
                // DisplayVersion starts empty and CompareVersion reads "" as 0, so the first
                // matching installer sets it and later ones raise it only when higher; builds of
                // this program never set it.
                if(!info.BUpdHost && CompareVersion(info.Version, config.DisplayVersion) > 0) {
                    config.DisplayVersion = info.Version;
                }
            }

            SettingRegreditCfg setting = SettingRegreditCfg.Instance;
            // Only a list that was read gets here, so a failed check leaves the old date and the
            // next automatic check is not put off.
            setting.LastCheckDate = DateTime.Now;
            setting.Save();
            return found ? CheckState.HasUpdate : CheckState.NoUpdate;
        }

        /// <summary>Compares dotted versions part by part as numbers ("2025.1.10" &gt; "2025.1.9"); a missing or non-numeric part counts 0.</summary>
        public static int CompareVersion(string a, string b) {
            // Null reads as an empty string. Example: "2025.1" and "2025.1.0" give 0, and "1.b"
            // against "1.0" gives 0 because "b" parses to 0.
            string[] left = (a ?? string.Empty).Split('.');
            string[] right = (b ?? string.Empty).Split('.');
            for(int i = 0; i < Math.Max(left.Length, right.Length); i++) {
                long.TryParse(i < left.Length ? left[i] : "0", out long x);
                long.TryParse(i < right.Length ? right[i] : "0", out long y);
                if(x != y) {
                    return x.CompareTo(y);
                }
            }
            return 0;
        }
    }
}
