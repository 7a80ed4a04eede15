/*
 * Gathers the packages a check found, keyed by file name, along with the version shown to the user
 * and the report upload address. The same state can be written as XML to the work folder for a
 * restart run, or to the registry value AutoInstall for the install run, and read back from
 * either. Both readers replace the whole in-memory state, and the registry copy is deleted after
 * installing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;

namespace ZwUpdateHost.Model {
    /// <summary>
    /// The updates found by the check. The same list is kept in the work folder for a restart and, once
    /// downloaded, in the registry value AutoInstall for the install run.
    /// </summary>
    public class UpdateConfig {
        public static UpdateConfig Instance { get; } = new UpdateConfig();

        /// <summary>
        /// The key is UpdateInfo.FileName, so two packages whose URLs end in the same file name
        /// keep only the one added last.
        /// </summary>
        public Dictionary<string, UpdateInfo> UpdataInfoDictionary { get; } = new Dictionary<string, UpdateInfo>();
        public string DisplayVersion { get; set; } = string.Empty;
        public string UpLoadInfoUrl { get; set; } = string.Empty;

        private string StateFile => Path.Combine(LocalConfig.Instance.WorkFolder, "UpdateConfig.xml");

        public void Add(UpdateInfo info) {
            UpdataInfoDictionary[info.FileName] = info;
        }

        public void removeZALDELIX() {
            // The keys are copied with ToList before removing, because a dictionary cannot change
            // while it is being enumerated.
            foreach(string key in UpdataInfoDictionary.Keys.Where(k => k.ToUpperInvariant().Contains("ZALDELIX")).ToList()) {
                UpdataInfoDictionary.Remove(key);
            }
        }

        public string ToXml() {
            // The root attributes and each Update element are the format that FromXml reads back;
            // DestinationPath is included so the install run finds the downloaded files.
            return new XElement("Updates", new XAttribute("DisplayVersion", DisplayVersion), new XAttribute("UpLoadInfoUrl", UpLoadInfoUrl),
                UpdataInfoDictionary.Values.Select(info => info.ToXml())).ToString();
        }

        /// <summary>
        /// Empty or null text returns false and leaves the current state as it is; otherwise all
        /// state is replaced, and malformed XML throws from Parse.
        /// </summary>
        private bool FromXml(string xml) {
            if(string.IsNullOrEmpty(xml)) {
                return false;
            }
            XElement root = XElement.Parse(xml);
            DisplayVersion = (string)root.Attribute("DisplayVersion") ?? string.Empty;
            UpLoadInfoUrl = (string)root.Attribute("UpLoadInfoUrl") ?? string.Empty;
            UpdataInfoDictionary.Clear();
            foreach(XElement element in root.Elements("Update")) {
                Add(UpdateInfo.FromXml(element));
            }
            return true;
        }

        public void Serialize() {
            Directory.CreateDirectory(LocalConfig.Instance.WorkFolder);
            File.WriteAllText(StateFile, ToXml());
        }

        public bool Deserialize() {
            // This is false when no state file exists, or when the file is empty.
            return File.Exists(StateFile) && FromXml(File.ReadAllText(StateFile));
        }

        public void SaveInstallInfo() {
            using(RegistryKey key = Registry.CurrentUser.CreateSubKey(LocalConfig.Instance.RegistryPath)) {
                key.SetValue("AutoInstall", ToXml());
            }
        }

        /// <summary>Reads the downloaded updates to install; false when there are none or a file is gone.</summary>
        public bool GetInstallInfo() {
            using(RegistryKey key = Registry.CurrentUser.OpenSubKey(LocalConfig.Instance.RegistryPath)) {
                // One deleted download is enough to make this false; for example, two packages
                // with only one file still present give false.
                return FromXml((string)key?.GetValue("AutoInstall"))
                    && UpdataInfoDictionary.Count > 0
                    && UpdataInfoDictionary.Values.All(info => File.Exists(info.DestinationPath));
            }
        }

        public void clearAutoInstallReg() {
            using(RegistryKey key = Registry.CurrentUser.OpenSubKey(LocalConfig.Instance.RegistryPath, true)) {
                // The key is opened writable so that the value can be deleted; a missing key or
                // value is ignored.
                key?.DeleteValue("AutoInstall", false);
            }
        }
    }
}
