/*
 * Works out where one CAD product version and language keeps its installation, its registry
 * settings and its per-user configuration files, so that migration code can read and write them. A
 * ZaldeLixMigrateContext is built from a reporter, a version, a language and a product name. Its
 * product lookups read Windows uninstall keys, probing the 32-bit view before the 64-bit one, and
 * keep the results in instance fields. The path helpers build on one another: the roaming
 * configuration root feeds the Support, Plotters and Printstyle paths, which feed the single file
 * names, and the version range check runs before any of them is built. ZaldeLixVer pairs an
 * integer key with a name read from a version resource, MigrateVersioning turns it into a
 * four-digit folder name, and MigrateConstant holds the entry, tag and item names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using System.Reflection;

using Microsoft.Win32;

using System.Windows;
using ZwWinBase;
using ZwBase;

using WelroVex.Packers;
using WelroVex;


namespace WelroVex
{
    /// <summary>
    /// context to handle ZALDELIX environment
    /// </summary>
    /// <remarks> context must be unique before all classes leverage it, if not, initialize wrongly</remarks>
    public class ZaldeLixMigrateContext
    {
        //安装时的厂商目录
        public static readonly String sZwCompanyName = "EvnoTec";
        //basic migrate items for every version
        private static readonly FileType sMinMigrateConfiguration = FileType.Default;
        //for ZALDELIX2012's recommendation, rest items are not default checked
        private static readonly FileType sRecommandMigrateItem2012 = sMinMigrateConfiguration | FileType.UserProfiles
        | FileType.ToolPalette | FileType.Linetype
        | FileType.CmdAlias | FileType.DWGTemplate
        | FileType.FontReplaceMapping | FileType.PlotConfig
        | FileType.Pmp | FileType.PrintStyle
        | FileType.PlotStamp;
        //must not equals to analysis.exe's registry path
        //advice!!! The original code matches .StartWith(), which is impossible mismatched items
        //result in "ORCAD" matches  "OR" 和 "ZALDELIX" matches "ZW"
        private static readonly String sRegistryProductName = "ZALDELIX";
        //the base product: its registry product name, process name and the default current product
        public static readonly String sZwcad = sRegistryProductName;

        //the head path of CAD
        public static string sCurrentCompanyName = sZwCompanyName;

        /// <summary>
        /// create global context
        /// </summary>
        /// <param name="logMedia"></param>
        /// <param name="curVer"></param>
        /// <param name="curLan"></param>
        /// <param name="curProduct"></param>
        public ZaldeLixMigrateContext(IZwMigrateReporter logMedia, ZaldeLixVer curVer, AppLanguage curLan, String curProduct)
        {
            // Assigned through the property first, so a null reporter throws
            // InvalidOperationException before any other field is set.
            LogMedia = logMedia;

            m_curVer = curVer;
            m_curLan = curLan;
            m_curProduct = curProduct;

            // Starts from the minimum configuration. The field is written directly, so the
            // setter's merge is skipped, but sMinMigrateConfiguration is FileType.Default itself.
            m_config = sMinMigrateConfiguration;
            // sCurrentCompanyName is static, so a non-blank company name from the running migrator
            // app replaces it for every context, and the registry paths built later use it. Any
            // exception while reading the name is swallowed and the previous value stays.
            try
            {
                //配置程序初始时取软件预设的值，
                //因为migrator程序的签名和类存在于Core项目中，故没有做剥离，而且程序反射的类型部分需要把Core项目带过去，
                //这些针对不同产品还各自做程序，所以暂时对代码不作更改
                String companyName = ZwMigratorApp.GetMigApp().CompanyName;
                if (!String.IsNullOrWhiteSpace(companyName))
                {
                    sCurrentCompanyName = companyName;
                }
            }
            catch (Exception) { }
        }

        #region Properties

        // ZALDELIX 2012-CH program data entries
        // key : HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\
        // - ZaldeLix 2012-CH
        // -- DisplayName : ZaldeLix 2012 (32 位)
        // -- DisplayVersion : 2012
        // -- FullName : ZD10521-32-EN0102
        // -- InstallLocation : E:\ZALDELIX2012\ZALDELIX-32-CH\
        public BasicProductInfo[] InstalledProcucts
        {
            get
            {
                // Uses the cached scan: the first read walks the registry, and later reads return
                // a copy of the same list until ScanAllInstalledProduct(true) is called.
                return ScanAllInstalledProduct(false);
            }
        }

        //return the current program settings
        public BasicProductInfo CurBasicProductInfo
        {
            get
            {
                // Only a product that was found is cached; while the lookup keeps returning null,
                // every read repeats the registry probe.
                if (m_curBasicProductInfo == null)
                {
                    // The 32-bit uninstall view is probed first. On a 64-bit OS this is the
                    // Wow6432Node path, on a 32-bit OS the plain path, and the key name appended
                    // is the product ID for the constructor's version and language.
                    String regPath5 = ZaldeLixProductInfoRegistry32Entry();
                    if (!String.IsNullOrEmpty(regPath5))
                        m_curBasicProductInfo = CreateProductInfo(m_curVer, m_curLan, regPath5 +
                                                    ZwCADProductId.ProductID(m_curVer, m_curLan), Platform.Platform32);

                    if (m_curBasicProductInfo == null)
                    {
                        // On a 32-bit OS the 64-bit entry is empty, so this second probe is
                        // skipped and null is returned.
                        regPath5 = ZaldeLixProductInfoRegistry64Entry();
                        if (!String.IsNullOrEmpty(regPath5))
                            m_curBasicProductInfo = CreateProductInfo(m_curVer, m_curLan, regPath5 +
                                                    ZwCADProductId.ProductID(m_curVer, m_curLan), Platform.Platform64);
                    }
                }

                // Whichever view matched is recorded in the result's platform field, and
                // GetProductInfo later reuses that view for other versions.
                return m_curBasicProductInfo;
            }
        }

        //current display name
        public String CurrentProduct
        {
            get { return m_curProduct; }
        }
        public ZaldeLixVer CurrentVersion { get { return m_curVer; } }
        public AppLanguage CurrentLanguage { get { return m_curLan; } }

        public String CurrentDisplayName
        {
            get
            {
                // Reads the cached field without starting the lookup, so this throws unless
                // CurBasicProductInfo, directly or through GetProductInfo, has already been read
                // and found the product.
                if (m_curBasicProductInfo != null)
                    return m_curBasicProductInfo.displayName;
                else
                    throw new InvalidOperationException("unkown ZALDELIX version");
            }
        }

        //user configuration for migrating
        private FileType m_config = FileType.Default;
        public FileType MigrationConfig
        {
            get { return m_config; }
            set
            {
                // FileType.Default is always merged in, so a caller cannot deselect the basic
                // items; for example, setting FileType.Linetype stores Linetype | Default.
                value |= FileType.Default;
                m_config = value;
            }
        }

        /// <summary>
        /// Both replacement maps start as null; nothing in this class creates or fills them.
        /// </summary>
        public Dictionary<string, string> ReplaceRecord { get; set; }
        public Dictionary<string, string> UserReplaceRecord { get; set; }


        //Log media to recode behaviors
        public IZwMigrateReporter LogMedia
        {
            get { return m_logMedia; }
            set
            {
                // Because null is rejected here, m_logMedia is non-null once the constructor has
                // finished.
                if (value == null)
                    throw new InvalidOperationException("you must specify a none nulled log media"); 
                m_logMedia = value;
            }
        }
        #endregion

        //安装产品列表
        private List<BasicProductInfo> m_installedProducts = null;
        //当前操作的产品信息
        private BasicProductInfo m_curBasicProductInfo = null;

        //Log Media
        private IZwMigrateReporter m_logMedia = null;

        //当前windows用户
        private String m_curUserName = null;
        public String CurrentWindowUserName
        {
            get
            {
                // Read once from Environment.UserName and kept for the life of the context.
                if (m_curUserName == null)
                {
                    m_curUserName = Environment.UserName;
                }

                return m_curUserName;
            }
        }

        //Registry Profile
        private ZwProfiles m_regProf = null;
        public ZwProfiles Profiles
        {
            get { return m_regProf; }
            set { m_regProf = value; }
        }

        //current version & language & currentproduct to work
        private ZaldeLixVer m_curVer = ZaldeLixVer.Unkown;
        private AppLanguage m_curLan = AppLanguage.unknow;
        /// <summary>
        /// Defaults to the registry product name, but the constructor replaces it with curProduct.
        /// </summary>
        private String m_curProduct = sRegistryProductName;

        public bool IsExportNetPath = true;

        /// <summary>
        /// Cached roaming and local application data folders, with backslash separators and no
        /// trailing backslash, filled on first use by the two config root methods.
        /// </summary>
        private String m_appDataRoaming = null;
        private String m_appDataLocal = null;
        private bool m_bExportSilently = false;
        public bool ExportSilently
        {
            get { return m_bExportSilently; }
            set { m_bExportSilently = value; }
        }

        public void DefaultMigrateItem(ZaldeLixVer ver)
        {
            // Assigns FileType.All to the field directly, not through the MigrationConfig setter;
            // the result does not depend on ver.
            m_config = FileType.All;
        }

        public void FlushLogFile(String logFile)
        {
            if (m_logMedia != null)
                m_logMedia.Flush(logFile);
        }

        public void ResetLogRecord()
        {
            if (m_logMedia != null)
                m_logMedia.ResetRecord();
        }

        public FileType GetMigratableTypes(ZaldeLixVer ver, AppLanguage lan)
        {
            FileType type = FileType.All;
            // Any version whose key is above the Earlier bound can migrate every item, and Earlier
            // or older gives FileType.Unkown. Unlike CheckVersionSupported, the Later bound is not
            // tested here.
            if (ver.key() > ZaldeLixVer.Earlier.key())
                return type;
            else
                return FileType.Unkown;
        }

        public BasicProductInfo GetProductInfo(ZaldeLixVer ver, AppLanguage lan)
        {
            //ZALDELIX 2012-CH program data entries
            // key : HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\
            // - ZaldeLix 2012-CH
            // -- DisplayName : ZaldeLix 2012 (32 位)
            // -- DisplayVersion : 2012
            // -- FullName : ZD10521-32-EN0102
            // -- InstallLocation : E:\ZALDELIX2012\ZALDELIX-32-CH\
            String regPath6 = string.Empty;
            // The current product decides which uninstall key is probed; when it is not
            // registered, both the 32-bit and the 64-bit keys are tried in turn.
            BasicProductInfo curInfo = CurBasicProductInfo;
            // When the current product is not registered, the lookup falls back to
            // GetPluginBaseProductInfo, which tries both the 32-bit and the 64-bit views with the
            // product ID for ver and lan.
            if (curInfo == null)
                return GetPluginBaseProductInfo(ver, lan, ZwCADProductId.ProductID(ver, lan));
            // Otherwise the other version is looked for under the same registry view as the
            // current product, and the result carries the current product's platform.
            if (curInfo.platform == Platform.Platform32)
                regPath6 = ZaldeLixProductInfoRegistry32Entry();
            else
                regPath6 = ZaldeLixProductInfoRegistry64Entry();

            if (!String.IsNullOrEmpty(regPath6))
            {
                // The key name is the uninstall path plus the product ID for the requested version
                // and language; an unregistered product gives null from CreateProductInfo.
                BasicProductInfo info = CreateProductInfo(ver, lan, regPath6 + ZwCADProductId.ProductID(ver, lan), m_curBasicProductInfo.platform);
                return info;
            }
            else
                return null;
        }

        #region protected help functions

        /// <summary>
        /// 获取软件产品在64位平台注册模块注册表                                                              
        /// </summary>
        /// <returns></returns>
        public string ZaldeLixProductInfoRegistry64Entry()
        {
            // Registry.LocalMachine.Name yields HKEY_LOCAL_MACHINE, so the result is a full key
            // path ending in a backslash, ready for a product ID to be appended. On a 32-bit OS
            // there is no separate 64-bit view, and the empty string tells callers to skip it.
            if (Environment.Is64BitOperatingSystem)
                return Registry.LocalMachine.Name + @"\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            else
                return string.Empty;
        }

        /// <summary>
        /// 获取软件产品在32位平台注册模块注册表
        /// </summary>
        /// <returns></returns>
        public string ZaldeLixProductInfoRegistry32Entry()
        {
            // On a 64-bit OS, 32-bit programs register under Wow6432Node; on a 32-bit OS the
            // native uninstall key already is the 32-bit view.
            if (Environment.Is64BitOperatingSystem)
                return Registry.LocalMachine.Name + @"\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";
            else
                return Registry.LocalMachine.Name + @"\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        }

        public String ZaldeLixProductVerRegistryRootEntry(ZaldeLixVer ver)
        {
            // Throws FeaturesNotSupportedException for versions outside the supported range before
            // any path is built.
            CheckVersionSupported(ver);
            // Full HKEY_CURRENT_USER path built from the possibly overridden company name, the
            // current product and the four-digit version name, with no trailing backslash. If
            // VersionRegNames returns empty, the path ends in a backslash.
            return Registry.CurrentUser.Name + "\\Software\\" + sCurrentCompanyName +
                "\\" + CurrentProduct + "\\" + MigrateVersioning.VersionRegNames(ver);
        }

        public String GetUserRegistryRootKey()
        {
            // SOFTWARE\\EVNOTEC\\ZaldeLix\\2012\\CHS
            String[] versionStr = CurrentVersion.value().Split('_');
            // The version name must split on '_' into exactly two parts, as in ZALDELIX_2012
            // giving 2012; any other shape returns the empty string.
            if (versionStr.Length != 2)
            {
                return String.Empty;
            }
            // Unlike ZaldeLixProductVerRegistryRootEntry, this path has no hive prefix, ends with
            // a backslash, takes the version folder from the split name rather than
            // VersionRegNames, and uses the current version and language.
            return @"Software\" + sCurrentCompanyName + "\\" + CurrentProduct + "\\" +
                versionStr[1] + "\\" + RegistryNameOfAppLan(CurrentLanguage) + "\\";
        }

        public String ZaldeLixProductRegistryRootEntry(ZaldeLixVer ver, AppLanguage lan)
        {
            // The product match is a case-insensitive substring test, so any product name
            // containing "ZALDELIX" gets a root entry.
            if (CurrentProduct.ToUpper().Contains(sRegistryProductName))
            {
                //HKEY_CLURRENT_USER\Software\EVNOTEC\ZALDELIX\2012\zh-CN
                String lanName = RegistryNameOfAppLan(lan);
                // For example, the version root plus the language name gives
                // HKEY_CURRENT_USER\Software\<company>\<product>\2012\zh-CN.
                return ZaldeLixProductVerRegistryRootEntry(ver) + "\\" + lanName;
            }

            // Products whose name lacks ZALDELIX get null here. The Profiles, Settings and
            // ETransmit helpers below append their suffix to that null, which C# concatenation
            // treats as an empty string, so they return only the suffix.
            return null;
        }
        public String ZaldeLixProductProfileRegistryEntry(ZaldeLixVer ver, AppLanguage lan)
        {
            return ZaldeLixProductRegistryRootEntry(ver, lan) + "\\Profiles";
        }

        public String ZaldeLixProductSettingRegistryEntry(ZaldeLixVer ver, AppLanguage lan)
        {
            return ZaldeLixProductRegistryRootEntry(ver, lan) + "\\Settings";
        }

        // Etransmit注册表
        public String ZaldeLixProductETransmitRegistryEntry(ZaldeLixVer ver, AppLanguage lan)
        {
            return ZaldeLixProductRegistryRootEntry(ver, lan) + "\\ETransmit";
        }

        public String ZaldeLixProductSettingUserConfigRegistryEntry(ZaldeLixVer ver, AppLanguage lan)
        {
            // Nested under Settings, so the result is the root entry plus \Settings\UserConfig.
            return ZaldeLixProductSettingRegistryEntry(ver, lan) + "\\UserConfig";
        }

        public String ZaldeLixProductInstallPath(ZaldeLixVer ver, AppLanguage lan, bool bWithEndSlash)
        {
            String path = null;
            // For the version and language this context was built for, the path comes from the
            // running assembly's location, so the result is the folder of the executing program
            // rather than a registry value.
            if (ver.key() == CurrentVersion.key() && lan == CurrentLanguage)
                path = Assembly.GetExecutingAssembly().Location;
            else
            {
                BasicProductInfo info = GetProductInfo(ver, lan);
                // A missing registry entry or an empty InstallLocation yields null.
                if (info == null || String.IsNullOrEmpty(info.installPath))
                    return null;
                else
                    path = info.installPath;
            }
            // GetDirectoryName keeps only the folder part. An assembly path gives its folder, and
            // an install path stored with a trailing backslash, such as
            // E:\ZALDELIX2012\ZALDELIX-32-CH\, gives E:\ZALDELIX2012\ZALDELIX-32-CH; without that
            // trailing backslash the last folder would be dropped.
            path = Path.GetDirectoryName(path).TrimEnd('\\');
            if (String.IsNullOrEmpty(path))
                return null;
            else
                return bWithEndSlash ? path + "\\" : path;
        }

        public String ZaldeLixConfigFilesRoot(ZaldeLixVer ver, AppLanguage lan, bool bWithEndSlash = false)
        {
            // Checked before the cache is filled, so an unsupported version throws even when the
            // folder is already known.
            CheckVersionSupported(ver);

            // The roaming folder is resolved once and cached with the platform separator (forward slashes turned into
            // backslashes on Windows) and no trailing slash; an empty result is not cached and is retried next
            // call.
            if (String.IsNullOrEmpty(m_appDataRoaming))
            {
                m_appDataRoaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.None);
                if (String.IsNullOrEmpty(m_appDataRoaming))
                    return null;

                m_appDataRoaming = m_appDataRoaming.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).TrimEnd('\\');
            }

            //@"C:\ProgramData\Roaming"
            String path = m_appDataRoaming + "\\" + sZwCompanyName + "\\" + CurrentProduct + "\\" +
              MigrateVersioning.VersionRegNames(ver) + "\\" + RegistryNameOfAppLan(lan);
            // The path uses the fixed sZwCompanyName, not the sCurrentCompanyName used by the
            // registry paths, followed by the product, the four-digit version and the language
            // folder.
            if (bWithEndSlash)
                return path + "\\";
            else
                return path;
        }

        public String ZaldeLixLocalConfigFilesRoot(ZaldeLixVer ver, AppLanguage lan, bool bWithEndSlash = false)
        {
            CheckVersionSupported(ver);

            // Only null starts a lookup here. An empty folder result is stored before null is
            // returned, so later calls skip the lookup and build the path from the empty string.
            if (m_appDataLocal == null)
            {
                m_appDataLocal = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.None);
                if (String.IsNullOrEmpty(m_appDataLocal))
                    return null;

                m_appDataLocal = m_appDataLocal.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).TrimEnd('\\');
            }

            //@"C:\ProgramData\Local"
            String path = m_appDataLocal + "\\" + sZwCompanyName + "\\" + CurrentProduct + "\\" +
              MigrateVersioning.VersionRegNames(ver) + "\\" + RegistryNameOfAppLan(lan);
            if (bWithEndSlash)
                return path + "\\";
            else
                return path;
        }

        public String SupportPath(ZaldeLixVer ver, AppLanguage lan, bool bWithEndSlash = false)
        {
            // Both branches build on the roaming root; if that root is null, concatenation treats
            // it as empty and the result starts with \Support.
            CheckVersionSupported(ver);

            //@"C:\ProgramData\EVNOTEC\ZALDELIX\2012\zh-CN\Support
            return bWithEndSlash ? ZaldeLixConfigFilesRoot(ver, lan, false) + @"\Support\" :
                                ZaldeLixConfigFilesRoot(ver, lan, false) + @"\Support";
        }

        //@"C:\ProgramData\EVNOTEC\ZALDELIX\2012\zh-CN\Plotters\
        public String PlottersPath(ZaldeLixVer ver, AppLanguage lan, bool bWithEndSlash = false)
        {
            // Same pattern as SupportPath, under the Plotters folder of the roaming root.
            CheckVersionSupported(ver);

            //@"C:\ProgramData\EVNOTEC\ZALDELIX\2012\zh-CN\Plotters\
            return bWithEndSlash ? ZaldeLixConfigFilesRoot(ver, lan, false) + @"\Plotters\" :
                                 ZaldeLixConfigFilesRoot(ver, lan, false) + @"\Plotters";
        }

        //@"C:\ProgramData\EVNOTEC\ZALDELIX\2012\zh-CN\Plotters\PMP Files\
        public string PmpPath(ZaldeLixVer ver, AppLanguage lan, bool bWithEndSlash = false)
        {
            // There is no version check of its own here: PlottersPath performs it, and PMP Files
            // sits inside the Plotters folder.
            string pmpPath = PlottersPath(ver, lan, false) + @"\PMP Files";
            // A single char gives the optional trailing separator, e.g. ...\Plotters\PMP Files\.
            if (bWithEndSlash) pmpPath += '\\';
            return pmpPath;
        }

        public String PrintstylePath(ZaldeLixVer ver, AppLanguage lan, bool bWithEndSlash = false)
        {
            CheckVersionSupported(ver);

            //@"C:\ProgramData\EVNOTEC\ZALDELIX\2012\zh-CN\Printstyle\
            return bWithEndSlash ? ZaldeLixConfigFilesRoot(ver, lan, false) + @"\Printstyle\" :
                                ZaldeLixConfigFilesRoot(ver, lan, false) + @"\Printstyle";
        }

        /// <summary>
        /// Returns the command alias file, named zwcad.pgp, inside the Support folder of the
        /// roaming configuration root.
        /// </summary>
        public String CommandAliasFileName(ZaldeLixVer ver, AppLanguage lan)
        {
            CheckVersionSupported(ver);

            //@"C:\ProgramData\EVNOTEC\ZALDELIX\2012\zh-CN\Support\zaldelix.pgp
            return SupportPath(ver, lan, false) + @"\zwcad.pgp";
        }

        /// <summary>
        /// Mouse gesture settings file in the same Support folder.
        /// </summary>
        public String SmartMouseFileName(ZaldeLixVer ver, AppLanguage lan)
        {
            CheckVersionSupported(ver);

            //@"C:\ProgramData\EVNOTEC\ZALDELIX\2012\zh-CN\Support\MouseGesture.xml
            return SupportPath(ver, lan, false) + @"\MouseGesture.xml";
        }

        /// <summary>
        /// Style file style.zus in the same Support folder.
        /// </summary>
        public String ZusFileName(ZaldeLixVer ver, AppLanguage lan)
        {
            CheckVersionSupported(ver);

            //@"C:\ProgramData\EVNOTEC\ZALDELIX\2012\zh-CN\Support\style.zus
            return SupportPath(ver, lan, false) + @"\style.zus";
        }

        /// <summary>
        /// Xref layer filter file XrefLayerFilter.laf in the same Support folder.
        /// </summary>
        public String XrefDisplayName(ZaldeLixVer ver, AppLanguage lan)
        {
            CheckVersionSupported(ver);
            //@"C:\ProgramData\EVNOTEC\ZALDELIX\2012\zh-CN\Support\XrefLayerFilter.laf
            return SupportPath(ver, lan, false) + @"\XrefLayerFilter.laf";
        }

        protected void CheckVersionSupported(ZaldeLixVer ver)
        {
            // The supported range is exclusive at both ends: keys equal to the Earlier or Later
            // bound throw, as does anything outside them. Both bounds are reread from the version
            // resource on every call.
            if (ver.key() <= ZaldeLixVer.Earlier.key())
                throw new FeaturesNotSupportedException(GetType().FullName, "CheckVersionSupported", "Support to migrate from version later then ZALDELIX 2018");

            if (ver.key() >= ZaldeLixVer.Later.key())
                throw new FeaturesNotSupportedException(GetType().FullName, "CheckVersionSupported", "version later than latest Support version");
        }

        protected BasicProductInfo CreateProductInfo(ZaldeLixVer v, AppLanguage lan, String regPath, Platform platform)
        {
            // This check sits outside the try block, so an unsupported version throws to the
            // caller instead of returning null.
            CheckVersionSupported(v);

            try
            {
                //there are two key-opened with read authority "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\"
                using (RegistryKey rkFilter = SystemRegistry.GetProductRegistry(regPath, true, false))
                {
                    // A key that cannot be opened gives null; any exception while reading is
                    // swallowed below and also gives null.
                    if (rkFilter != null)
                    {
                        //display name
                        BasicProductInfo info = new BasicProductInfo(v, lan);
                        // The ZaldelixFullName value is preferred, and DisplayName is used only
                        // when it is missing or empty.
                        info.displayName = rkFilter.GetValue("ZaldelixFullName") as String;
                        if (string.IsNullOrEmpty(info.displayName))
                            info.displayName = rkFilter.GetValue("DisplayName") as String;
                        info.displayVersion = rkFilter.GetValue("DisplayVersion") as String;
                        info.installPath = rkFilter.GetValue("InstallLocation") as String;
                        info.edition = MigrateFileUtility.AcquireEditionFromVer(v);

                        //platform
                        info.platform = platform;

                        // When InstallLocation is missing, the folder of the running assembly is
                        // used instead; Trim('\\') strips backslashes from both ends of that
                        // folder.
                        if (String.IsNullOrEmpty(info.installPath))
                        {
                            //try to inquiry assembly location
                            Assembly asm = Assembly.GetExecutingAssembly();
                            if (null != asm)
                            {
                                String path = asm.Location;
                                if (!String.IsNullOrEmpty(path))
                                {
                                    info.installPath = Path.GetDirectoryName(path);
                                    info.installPath = info.installPath.Trim('\\');
                                }
                            }
                        }

                        return info;
                    }
                }
            }
            catch (Exception) { }

            return null;
        }

        public String ZaldeLixProductUserDataCacheSupportPath(ZaldeLixVer ver, AppLanguage lan, bool bWithEndSlash)
        {
            // Built under the install folder rather than the roaming root: install path,
            // UserDataCache, language name and Support. A null install path concatenates as empty.
            CheckVersionSupported(ver);

            //@"C:\Program Files\ZALDELIX 2012\UserDataCache\zh-CN\Support\
            return bWithEndSlash ? ZaldeLixProductInstallPath(ver, lan, false) + @"\UserDataCache\" + RegistryNameOfAppLan(lan) + @"\Support\" :
                                ZaldeLixProductInstallPath(ver, lan, false) + @"\UserDataCache\" + RegistryNameOfAppLan(lan) + @"\Support";
        }

        protected void ScanProduct(ZaldeLixVer v, AppLanguage lan, String regPath, Platform platform)
        {
            // The list is created on the first scan attempt even if no product is then added, so a
            // finished scan returns an empty array rather than null.
            if (m_installedProducts == null)
                m_installedProducts = new List<BasicProductInfo>();

            BasicProductInfo info = CreateProductInfo(v, lan, regPath, platform);
            if (info == null)
                return;

            // A product is listed only when its per-user registry root exists as well as its
            // uninstall entry, so installs with no settings for the current user are left out.
            String rootKey = ZaldeLixProductRegistryRootEntry(info.appVer, info.appLan);

            //check if root key existed
            RegistryKey rkType = SystemRegistry.OpenRegistry(rootKey, false, false);
            if (rkType == null)
                return;

            m_installedProducts.Add(info);
        }

        public BasicProductInfo[] ScanAllInstalledProduct(bool bRescan)
        {
            // Without bRescan an earlier result is reused; with it the cache is dropped and the
            // registry is walked again.
            if (bRescan)
                m_installedProducts = null;
            else if (m_installedProducts != null)
                return m_installedProducts.ToArray();

            Array languages = Enum.GetValues(typeof(AppLanguage));
            Dictionary<int, String> regPaths = new Dictionary<int, string>();

            //check whether the OS is 64-bit
            if (!Environment.Is64BitOperatingSystem)
                regPaths.Add(32, ZaldeLixProductInfoRegistry32Entry());
            else
            {
                // On a 64-bit OS both views are scanned, keyed 32 and 64 in regPaths.
                regPaths.Add(32, ZaldeLixProductInfoRegistry32Entry());
                regPaths.Add(64, ZaldeLixProductInfoRegistry64Entry());
            }
            // Product IDs already handled. A later version or language yielding the same ID is
            // skipped, so each uninstall key is read at most once per view.
            Dictionary<string, int> productHash = new Dictionary<string, int>();//防止重复

            //each product
            foreach (AppLanguage lan in languages)
            {
                if (lan == AppLanguage.unknow)
                    continue;

                // The version list is rebuilt for each language, and sorting makes the versions
                // scan in ascending key order.
                SortedDictionary<int, string> productlist = new SortedDictionary<int, string>();
                // In plugin mode the versions and product IDs come from the plugin; otherwise they
                // come from ProductVerMgr and ZwCADProductId.
                Dictionary<string, string> productVerList = ZwMigratorApp.GetMigApp().IsPlugin?WelroVex.Domian.PluginHelper.GetMigPlugin().GetResourceSet():ProductVerMgr.Instance().GetResourceSet();

                foreach (KeyValuePair<string, string> pv in productVerList)
                {
                    // Each entry maps a version name to a numeric key. Convert.ToInt32 throws on a
                    // non-numeric value, and SortedDictionary.Add throws on a repeated key.
                    productlist.Add(Convert.ToInt32(pv.Value), pv.Key.ToString());
                }
                foreach (KeyValuePair<int, string> keypair in productlist)
                {      
                    ZaldeLixVer ver = new ZaldeLixVer(keypair.Key, keypair.Value);
                    String postfix = ZwMigratorApp.GetMigApp().IsPlugin? WelroVex.Domian.PluginHelper.GetMigPlugin().ProductID(ver, lan):ZwCADProductId.ProductID(ver, lan);

                    //if this language is not supported by this version, continue
                    if (String.IsNullOrEmpty(postfix))
                        continue;
                    //prevent products registered repeatedly in Windows registry
                    if (productHash.ContainsKey(postfix))
                        continue;

                    productHash.Add(postfix, 0);
                    if (!Environment.Is64BitOperatingSystem)
                        ScanProduct(ver, lan, regPaths[32] + postfix, Platform.Platform32);
                    else
                    {
                        // Both views are tried with the same ID, so a product registered in each
                        // view appears twice, once per platform.
                        ScanProduct(ver, lan, regPaths[32] + postfix, Platform.Platform32);
                        ScanProduct(ver, lan, regPaths[64] + postfix, Platform.Platform64);
                    }
                }
            }

            productHash.Clear();
            productHash = null;

            // Null is returned only when no product ID was produced at all, since ScanProduct
            // creates the list on its first call.
            if (m_installedProducts != null)
                return m_installedProducts.ToArray();
            else
                return null;
        }

        public String[] SearchFiles(String path, String searchPattern, SearchOption so)
        {
            try
            {
                // Exceptions are mapped to the program's own types: access denied becomes
                // ZwDirectoryUnauthorizedAccessException, a missing directory or an overlong path
                // becomes ZwDirectoryNotExistsException, and anything else is wrapped with
                // FaultLevel.FeaturesUntrusted. The specific catches must stay ahead of the
                // general one.
                return Directory.GetFiles(path, searchPattern, so);
            }
            catch (UnauthorizedAccessException)
            {
                throw new ZwDirectoryUnauthorizedAccessException(path);
            }
            catch (DirectoryNotFoundException)
            {
                throw new ZwDirectoryNotExistsException(path);
            }
            catch (PathTooLongException)
            {
                throw new ZwDirectoryNotExistsException(path);
            }
            catch (Exception ex)
            {
                throw new SystemExceptionCarrier(this.GetType().FullName, "SearchFiles", FaultLevel.FeaturesUntrusted, ex);
            }
        }

        protected String RegistryNameOfAppLan(AppLanguage lan)
        {
            // The language folder is the enum member name with underscores turned into hyphens, so
            // a member named zh_CN would give zh-CN; the unknow member has no folder and throws
            // LogicalException.
            if (lan == AppLanguage.unknow)
                throw new LogicalException(this.GetType().FullName, "RegistryNameOfAppLan", "unknown language");
            String name = lan.ToString();
            return name.Replace('_', '-');
        }

        #region CUIX文件处理
        public string[] GetCustomCuixFile(string mainCuixFilePath)
        {
            List<string> customCuix = new List<string>();
            // Loads the main CUIX through the shared manager; each loaded database whose path
            // differs from the main one is a custom file it references.
            ManifestHandlers.ZwcadMigrate.Manager manager = ManifestHandlers.ZwcadMigrate.Manager.GetManager();
            ZcUd.FilerStatus nRet = manager.loadCuix(mainCuixFilePath);
            if (nRet == ZcUd.FilerStatus.kFileOk)
            {

                Dictionary<string, ZcUd.Database> set = manager.InternalNamedDatabaseSet.NamedDicts;
                foreach (ZcUd.Database db in set.Values)
                {
                    if (db.CuixFilePathName != manager.MainDatabase.CuixFilePathName)
                        customCuix.Add(db.CuixFilePathName);
                }
                // Unloading happens only after a successful load; when loading fails nothing is
                // unloaded and an empty array is returned.
                manager.unloadAllCuix();
            }

            return customCuix.ToArray();
        }
        #endregion

        /// <summary>
        /// 根据支持插件的底层软件版本号.获取安装信息
        /// </summary>
        /// <param name="pluginVer">插件支持的底层软件版本号</param>
        /// <param name="lan"></param>
        /// <param name="pluginProductID">插件支持的底层软件产品代码</param>
        /// <returns></returns>
        public BasicProductInfo GetPluginBaseProductInfo(ZaldeLixVer pluginVer, AppLanguage lan, string pluginProductID)
        {
            // A key of 0, as in default(ZaldeLixVer), or a blank product ID means there is nothing
            // to look up.
            if (pluginVer.key() == 0 || string.IsNullOrWhiteSpace(pluginProductID))
            { return null; }
            else
            {          
                BasicProductInfo info = null;
                // Same 32-bit-then-64-bit probe as CurBasicProductInfo, but with the caller's
                // version and product ID, and nothing is cached.
                String regPath5 = ZaldeLixProductInfoRegistry32Entry();
                if (!String.IsNullOrEmpty(regPath5))
                    info = CreateProductInfo(pluginVer, lan, regPath5 + pluginProductID, Platform.Platform32);

                if (info == null)
                {
                    regPath5 = ZaldeLixProductInfoRegistry64Entry();
                    if (!String.IsNullOrEmpty(regPath5))
                        info = CreateProductInfo(pluginVer, lan, regPath5 + pluginProductID, Platform.Platform64);
                }                      
                return info;
            }
        }
        #endregion

        /// <summary>
        /// Plain record of one installed product, filled field by field by CreateProductInfo from
        /// the uninstall key.
        /// </summary>
        public class BasicProductInfo
        {
            public ZaldeLixVer appVer = ZaldeLixVer.Unkown;
            public AppLanguage appLan = AppLanguage.unknow;

            //the source computer record
            public String installUser = null;
            public String installPath = null;
            public String displayName = String.Empty;
            public String displayVersion = null;
            /// <summary>
            /// Defaults to Platform64; CreateProductInfo always overwrites it with the view that
            /// was probed.
            /// </summary>
            public Platform platform = Platform.Platform64;
            public String edition = String.Empty;
            public BasicProductInfo(ZaldeLixVer ver, AppLanguage lan)
            {
                appVer = ver;
                appLan = lan;
            }
        }
    }

    /// <summary>
    /// Version identity made of an integer key, used for ordering and range checks, and a name,
    /// used for folder and registry names; default(ZaldeLixVer) has key 0 and a null name.
    /// </summary>
    public struct ZaldeLixVer
    {
        public ZaldeLixVer(int key, string value)
        {
            m_key = key;
            m_value = value;
        }
        private int m_key;
        private string m_value;
        public int key()
        {
            return m_key;
        }
        public string value()
        {
            return m_value;
        }

        public static ZaldeLixVer Earlier
        {
            get
            {
                // Each read looks up the bound in ProductVerMgr's resource and builds a new value;
                // Convert.ToInt32 gives 0 when the resource entry is null.
                return new ZaldeLixVer(Convert.ToInt32(ProductVerMgr.Instance().GetObject("Earlier")), "Earlier");
            }
        }
        public static ZaldeLixVer Later
        {
            get
            {
                return new ZaldeLixVer(Convert.ToInt32(ProductVerMgr.Instance().GetObject("Later")), "Later");
            }
        }
        public static ZaldeLixVer Unkown
        {
            get
            {
                return new ZaldeLixVer(Convert.ToInt32(ProductVerMgr.Instance().GetObject("Unknow")), "Unknow");
            }
        }
    }

    //support multiply compiling for both BriCAD V13、ZALDELIX 2012-2014
    public static class MigrateVersioning
    {
        /// <summary>
        /// Suppport multipy compiling for both BriCAD V13 and ZALDELIX 2012-2015
        /// </summary>
        /// <param name="ver"></param>
        /// <returns></returns>
        public static String VersionRegNames(ZaldeLixVer ver)
        {
            // Key 0 maps to an empty name; otherwise the first four-digit run in the value is
            // used, e.g. "ZALDELIX_2012" gives "2012", and no match gives empty.
            if (ver.key() == 0)
                return String.Empty;

            // A null name yields empty, as key 0 does. Only the first four-digit run is returned,
            // so a name with two such runs gives the first.
            String name = ver.value();
            if (name == null)
                return String.Empty;
            System.Text.RegularExpressions.Match match =
                        System.Text.RegularExpressions.Regex.Match(name, @"\d{4}");
            if (match.Success)
            {
                return match.Value;
            }
            return String.Empty;

        }
    }

    /// <summary>
    /// Fixed strings naming package entries, XML tags and item names. Entries ending in a backslash
    /// are folders, and the profile entries are XML files inside the Profiles folder.
    /// </summary>
    public static class MigrateConstant
    {
        //Entry names
        public static readonly String sDirectoryInfoXMLEntry = "DirInfo.xml";
        public static readonly String sDirInfoTag = "DirInfo";
        public static readonly String sDirInfoRootName = "DirInfoRoot";
        public static readonly String sDirItemTag = "DirItem";
        public static readonly String sDirInfoVerName = "DirInfoVer";
        public static readonly String sAppVerName = "AppVer";
        public static readonly String sAppLangName = "AppLang";
        public static readonly String sMigrateBetweenName = "MigBetween";
        public static readonly String sPackerRoamingName = "RoamingPath";
        public static readonly String sPackerLocalName = "LocalPath";
        public static readonly String sPackerTempName = "TempPath";
        public static readonly String sPackerDesktopName = "DesktopPath";
        public static readonly String sPackerMyDocuments = "MyDocumentsPath";
        public static readonly String sPackerZaldeLixInstallPath = "ProductInstallPath";
        public static readonly String sPackerUserName = "Packer";
        public static readonly String sMigrateMethodName = "MigMethod";
        public static readonly String sAssemblyName = "Assembly";
        public static readonly String sSerializerName = "SeriName";
        public static readonly String sDeserializerName = "DeseriName";
        public static readonly String sEntryName = "EntryName";
        public static readonly String sSourceDataLocationName = "SourceLocation";
        public static readonly String sSourceDataTypeName = "SourceType";
        public static readonly String sSourceDataEncodingName = "Encoding";
        public static readonly String sSourceDataEncodingNameName = "EncodingName";

        //staging profile
        public static readonly String sProfileName = "Profiles";
        /// <summary>
        /// Registry snapshots are kept as separate XML files for profiles, settings and ETransmit.
        /// </summary>
        public static readonly String sProfileEntry = "Profiles\\Registry.xml";
        public static readonly String sSettingEntry = "Profiles\\Setting.xml";
        public static readonly String sETansmitEntry = "Profiles\\ETansmit.xml";
        public static readonly String sProfileItemTag = "Registry";
        public static readonly String sProfileItemName = "ProfileRegistry";
        public static readonly String sSettingItemName = "SettingRegistry";
        public static readonly String sProfileXMLItemTag = "ProfileXMLItem";

        //loose file
        public static readonly String sLooseFileXMLEntry = "LooseFile.xml";
        public static readonly String sLooseFilesTag = "LooseFiles";
        public static readonly String sLooseFileTag = "LooseFile";

        //menu file
        public static readonly String sMnufileEntry = "MENU\\";
        public static readonly String sMnuName = "Menu";
        public static readonly String sMnufileItemTag = "MenuItem";
        public static readonly String sMnufileItemName = "MenuFile";

        //alias
        public static readonly String sCommandAliasName = "CmdAlias";
        public static readonly String sCommandAliasEntry = "CommandAlias\\";

        //tool pallette
        public static readonly String sToolPaletteName = "ToolPalette";
        public static readonly String sToolPaletteItemTag = "ToolPaletteItem";
        public static readonly String sToolPaletteEntry = "ToolPalette\\";
        public static readonly String sToolPaletteItemName = "ToolPaletteFile";

        //linetype
        public static readonly String sLinetypeName = "Linetype";
        public static readonly String sLinetypeItemTag = "LinetypeItem";
        public static readonly String sLinetypeEntry = "Linetype\\";
        public static readonly String sLinetypeItemName = "LinetypeFile";

        //hatch pattern
        public static readonly String sHatchPatternName = "HatchPattern";
        public static readonly String sHatchPatternItemTag = "HatchPatternItem";
        public static readonly String sHatchPatternEntry = "HatchPattern\\";
        public static readonly String sHatchPatternItemName = "HatchPatternFile";

        /// <summary>
        /// PC5是管理绘图仪的绘图仪设备文件，它包含了绘图仪的基本信息、特性信息、设置、绘图尺寸大小等
        /// </summary>
        //Plot configuration PC5
        public static readonly String sPC5Name = "PC5";
        public static readonly String sPC5ItemTag = "PC5Item";
        /// <summary>
        /// PC5 and PMP entries share the PlotConfig folder, in subfolders PC5 and PMP.
        /// </summary>
        public static readonly String sPC5Entry = "PlotConfig\\PC5\\";
        public static readonly String sPC5ItemName = "PC5File";

        /// <summary>
        /// PMP是管理绘图仪的绘图配置文件，它包含了绘图仪的基本信息、特性信息、设置、绘图尺寸大小等
        /// </summary>
        //Plot Manager PMP
        public static readonly String sPMPName = "PMP";
        public static readonly String sPMPItemTag = "PMPItem";
        public static readonly String sPMPEntry = "PlotConfig\\PMP\\";
        public static readonly String sPMPItemName = "PMPFile";

        //print style
        public static readonly String sPrintStyleName = "PrintStyle";
        public static readonly String sPrintStyleItemTag = "PrintStyleItem";
        public static readonly String sPrintStyleEntry = "PrintStyle\\";
        public static readonly String sPrintStyleItemName = "PrintStyleFile";

        //fonts and shape
        public static readonly String sFontAndShapeName = "FontAndShape";
        public static readonly String sFontAndShapeItemTag = "FontAndShapeItem";
        public static readonly String sFontAndShapeEntry = "FontAndShape\\";
        public static readonly String sFontAndShapeItemName = "FontAndShapeFile";

        //PlotStamp file
        public static readonly String sPlotStampName = "PlotStamp";
        public static readonly String sPlotStampItemTag = "PlotStampItem";
        public static readonly String sPlotStampEntry = "PlotStamp\\";
        public static readonly String sPlotStampItemName = "PlotStampFile";

        //font replace mapping
        public static readonly String sFontReplaceMappingName = "FontMapping";
        public static readonly String sFontReplaceMappingItemTag = "FontMappingItem";
        public static readonly String sFontReplaceMappingEntry = "FontMapping\\";
        public static readonly String sFontReplaceMappingItemName = "FontMappingFile";

        //multplyline files
        public static readonly String sMlineStyleName = "MlineStyle";
        public static readonly String sMlineStyleItemTag = "MlineStyleItem";
        public static readonly String sMlineStyleEntry = "MlineStyle\\";
        public static readonly String sMlineStyleItemName = "MlineStyleFile";

        //Unit
        public static readonly String sUnitName = "Unit";
        public static readonly String sUnitItemTag = "UnitItem";
        public static readonly String sUnitEntry = "Unit\\";
        public static readonly String sUnitItemName = "UnitFile";

        //Lisp
        public static readonly String sLispName = "Lisp";
        public static readonly String sLispItemTag = "LispItem";
        public static readonly String sLispEntry = "Lisp\\";
        public static readonly String sLispItemName = "LispFile";

        //Lisp,Arx,Dcl and Reg nodes :for 2013 and later version.
        public static readonly String sStarupSuiteName = "StarupSuite";
        public static readonly String sStarupSuiteItemTag = "StarupSuiteItem";
        public static readonly String sStarupSuiteEntry = "StarupSuite\\";
        public static readonly String sStarupSuiteItemName = "StarupSuiteFile";

        //DWG template locations
        public static readonly String sDWGTemplateName = "DWGTemplate";
        public static readonly String sDWGTemplateItemTag = "DWGTemplateItem";

        //Other node
        public static readonly String sOtherResName = "OtherRes";
        public static readonly String sOtherResItemTag = "OtherResItem";
        

    }
}
