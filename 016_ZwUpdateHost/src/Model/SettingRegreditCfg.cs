/*
 * Holds the user's update settings in memory and writes them to the current user's registry key
 * named by LocalConfig.RegistryPath. The instance loads itself on first use, and Save writes all
 * five values back at once as strings. Dates are stored in round-trip form, and a missing or
 * unreadable value falls back to a default.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace ZwUpdateHost.Model {
    /// <summary>
    /// The user's update settings, kept in the registry under LocalConfig.RegistryPath.
    /// </summary>
    public class SettingRegreditCfg {
        private static SettingRegreditCfg instance;

        public static SettingRegreditCfg Instance {
            get {
                if(instance == null) {
                    instance = new SettingRegreditCfg();
                    // The first access reads the registry, so LocalConfig must already hold the
                    // product, year or plug-in that the key path is built from.
                    instance.LoadSettingRegreditCfg();
                }
                return instance;
            }
        }

        public bool AutoUpdate { get; set; }
        /// <summary>Days between two automatic checks.</summary>
        public int CheckDays { get; set; }
        public DateTime LastCheckDate { get; set; }
        /// <summary>The user asked to be reminded later: no automatic check before this date.</summary>
        public DateTime LazyDate { get; set; }
        public string IgnoreVersion { get; set; }

        public void LoadSettingRegreditCfg() {
            using(RegistryKey key = Registry.CurrentUser.OpenSubKey(LocalConfig.Instance.RegistryPath)) {
                // A missing key or value gives null, which is not "0", so automatic checks are on
                // by default.
                AutoUpdate = (string)key?.GetValue("AutoUpdate") != "0";
                // The value falls back to 7 days when it is missing or not a number.
                CheckDays = int.TryParse((string)key?.GetValue("CheckDays"), out int days) ? days : 7;
                LastCheckDate = ReadDate(key, "LastCheckDate");
                LazyDate = ReadDate(key, "LazyDate");
                IgnoreVersion = (string)key?.GetValue("IgnoreVersion") ?? string.Empty;
            }
        }

        /// <summary>
        /// This reloads from the registry and always returns true.
        /// </summary>
        public bool Deserialize() {
            LoadSettingRegreditCfg();
            return true;
        }

        public void Save() {
            using(RegistryKey key = Registry.CurrentUser.CreateSubKey(LocalConfig.Instance.RegistryPath)) {
                key.SetValue("AutoUpdate", AutoUpdate ? "1" : "0");
                key.SetValue("CheckDays", CheckDays.ToString(CultureInfo.InvariantCulture));
                // The "o" format keeps the kind and the full precision, which ReadDate parses back
                // with RoundtripKind.
                key.SetValue("LastCheckDate", LastCheckDate.ToString("o"));
                key.SetValue("LazyDate", LazyDate.ToString("o"));
                key.SetValue("IgnoreVersion", IgnoreVersion);
            }
        }

        /// <summary>
        /// A missing key, a missing value or unparsable text gives MinValue, which reads as "never"
        /// for both date checks in Service.
        /// </summary>
        private static DateTime ReadDate(RegistryKey key, string name) {
            return DateTime.TryParse((string)key?.GetValue(name), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime date)
                ? date : DateTime.MinValue;
        }
    }
}
