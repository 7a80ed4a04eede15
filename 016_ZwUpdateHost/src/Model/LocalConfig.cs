using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZwUpdateHost.Model {
    /// <summary>
    /// What the update program was started for, from its command line ("/company ZWSOFT /product ZWCAD
    /// /language zh-CN /year 2025 /platform x64 /version 2025.0.1 /hand 1"; one "/&lt;mode&gt; 1" flag:
    /// auto, hand, install, restart or config; "/plugin A;B" for plug-ins; "/newSelf 1" for the relaunched
    /// copy), and where it works, from LocalConfig.ini next to the program (ServerUrl=..., WorkFolder=...).
    /// </summary>
    public class LocalConfig {
        public enum ModeType { None, Auto, Hand, Install, Restart, Config }

        public static LocalConfig Instance { get; } = new LocalConfig(Environment.GetCommandLineArgs().Skip(1).ToArray());

        public string[] Arguments { get; private set; }
        public string Company { get; private set; }
        public string Product { get; private set; }
        public string Language { get; private set; }
        public string Year { get; private set; }
        public string Platform { get; private set; }
        public string Version { get; private set; }
        public string PlugIn { get; private set; }
        public ModeType Mode { get; private set; }
        public bool IsInstall => Mode == ModeType.Install;
        public bool IsRestart => Mode == ModeType.Restart;
        public bool IsNewSelf { get; private set; }

        /// <summary>The update server's list of updates (an http or file address).</summary>
        public string ServerUrl { get; set; } = string.Empty;
        /// <summary>Downloads and the state kept for a restart.</summary>
        public string WorkFolder { get; set; } = Path.Combine(Path.GetTempPath(), "ZwUpdHost");

        public int CurProductIndex { get; set; }
        public int ProductListCount => ProductList.Length;
        public string CurProduct => ProductList[CurProductIndex];
        private string[] ProductList => string.IsNullOrEmpty(PlugIn) ? new[] { Product } : PlugIn.Split(';');

        /// <summary>HKCU key of this product's (or plug-in's) update settings.</summary>
        public string RegistryPath => @"Software\ZwUpdateHost\" + (string.IsNullOrEmpty(PlugIn) ? Product + "\\" + Year : PlugIn);

        private string StateFile => Path.Combine(WorkFolder, "LocalConfig.txt");

        public LocalConfig(string[] args) {
            Parse(args);
            string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LocalConfig.ini");
            if(File.Exists(configFile)) {
                Read(configFile);
            }
        }

        public void Parse(string[] args) {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for(int i = 0; i + 1 < args.Length; i++) {
                if(args[i].StartsWith("/")) {
                    values[args[i].Substring(1)] = args[++i];
                }
            }
            string Get(string name) => values.TryGetValue(name, out string value) ? value : string.Empty;

            Arguments = args;
            Company = Get("company");
            Product = Get("product");
            Language = Get("language");
            Year = Get("year");
            Platform = Get("platform");
            Version = Get("version");
            PlugIn = Get("plugin");
            IsNewSelf = Get("newSelf") == "1";
            Mode = ModeType.None;
            foreach(ModeType mode in Enum.GetValues(typeof(ModeType))) {
                if(Get(mode.ToString()) == "1") {
                    Mode = mode;
                }
            }
        }

        public void Read(string configFile) {
            foreach(string line in File.ReadAllLines(configFile)) {
                int split = line.IndexOf('=');
                string name = split < 0 ? string.Empty : line.Substring(0, split).Trim();
                if(name.Equals("ServerUrl", StringComparison.OrdinalIgnoreCase)) {
                    ServerUrl = line.Substring(split + 1).Trim();
                }
                else if(name.Equals("WorkFolder", StringComparison.OrdinalIgnoreCase)) {
                    WorkFolder = line.Substring(split + 1).Trim();
                }
            }
        }

        public bool IsNORTAVELProduct() {
            return Product.ToUpperInvariant().Contains("NORTAVEL");
        }

        /// <summary>Keeps the command line of an update whose download starts, for a later "/restart 1".</summary>
        public void Serialize() {
            Directory.CreateDirectory(WorkFolder);
            File.WriteAllLines(StateFile, Arguments);
        }

        public bool Deserialize() {
            if(!File.Exists(StateFile)) {
                return false;
            }
            Parse(File.ReadAllLines(StateFile));
            Mode = ModeType.Restart;
            return true;
        }
    }
}
