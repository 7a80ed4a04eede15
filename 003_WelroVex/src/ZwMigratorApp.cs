/*
 * Acts as the single application object for a tool that backs up, restores and migrates a CAD
 * product's custom settings, either through dialogs or silently on behalf of another window. The
 * caller sets the product, version, language, operation and optional paths and handle, then calls
 * AppInitialize or AppInitializeSilently, then Run or RunSilently, and finally AppFinalize.
 * Initialization loads localized resources, builds the shared migrate context and profiles object,
 * and checks registry switches and running processes. The interactive path shows a form per
 * operation and records the outcome in the AutoMigrate registry value. The silent path reports
 * each outcome as a result code posted to FeedbackHandle.
 */
using System;
using ZwBase;
using ZwWinBase;
using System.Text;
using System.Windows;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using Microsoft.Win32;
using WelroVex.ManifestHandlers;
using System.Collections.Generic;
using System.IO.Compression;

namespace WelroVex
{
    /// <summary>
    /// 备份恢复和迁移工具的应用程序类
    /// </summary>
    public class ZwMigratorApp : IDisposable
    {
        /// <summary>
        /// File names of the two extra CUIX files that SilentMigrate merges after ZWCAD.CUIX, used
        /// for both the temporary and the target paths.
        /// </summary>
        private const string CUIX_STD = "ZWCADSTD.CUIX";
        private const string CUIX_365 = "ZWCAD365.CUIX";

        /// <summary>
        /// Protected, so instances come from GetMigApp, which creates one shared instance on first
        /// use.
        /// </summary>
        protected ZwMigratorApp()
        {
        }

        #region Startup and finalize
        #region AppInitialize
        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        public bool AppInitialize()
        {
            // Rejects the run before any work when the product is empty, the version is Unkown,
            // the language is unknow or the operation is Invalid, so these properties must be set
            // before this call.
            if (string.IsNullOrEmpty(CurrentProduct) || ZaldeLixVer.Unkown.value() == CurrentVersion.value() || AppLanguage.unknow == CurrentLanguage || AppOperation.Invalid == Operation) return false;
            // Resources must load before anything below, because the exception and message-box
            // texts that follow are read through MigResourceUtil.
            if (!InitialResource(CurrentLanguage)) return false;
            m_migCtx = new ZaldeLixMigrateContext(new ZwMigrateReporter(), CurrentVersion, CurrentLanguage, CurrentProduct);
            // When launched by kZwcad, kNoNeedMigrated is recorded at once; WirteRegForMigrate
            // still keeps a stored kMigrated value.
            if (WhoStartup.kZwcad == m_startupFrom) WirteRegForMigrate(MigrateState.kNoNeedMigrated);
            ZaldeLixMigrateContext.BasicProductInfo bpi = m_migCtx.CurBasicProductInfo;
            // Unlike the checks above, a missing install record throws, with the message formatted
            // from the version value and the language name.
            if (null == bpi) throw new ApplicationConfigException(string.Format(MigResourceUtil.GetString("ProductNotInstalled"), CurrentVersion.value(), CurrentLanguage.ToString()));
            m_regProfiles = new ZwProfiles(m_migCtx);
            // The process scan runs only for other launchers and reports a match by throwing
            // ApplicationIsRunningException rather than by returning false.
            if (m_startupFrom != WhoStartup.kZwcad) CheckIfProcessIsRunning(bpi);
            // For Migrate, CheckFinshedMigrated may ask the user to confirm overwriting earlier
            // settings; Cancel or a registry failure makes initialization fail.
            if (AppOperation.Migrate == Operation && !CheckFinshedMigrated()) return false;
            return true;
        }

        /// <summary>
        /// Silent counterpart of AppInitialize: every failure it catches is reported through
        /// SilentFeedback with a specific code and ends in false instead of an exception. The
        /// stages are split into separate try blocks so each stage maps to its own code: parameter
        /// errors give sParamError, a disabled sync switch gives sSwitchIsOff, a running product
        /// gives sProcessRunning, and anything else gives sException.
        /// </summary>
        public bool AppInitializeSilently()
        {
            ZaldeLixMigrateContext.BasicProductInfo bpi = null;
            try
            {
                if (ZaldeLixVer.Unkown.value() == CurrentVersion.value() || AppLanguage.unknow == CurrentLanguage || string.IsNullOrEmpty(CurrentProduct))
                {
                    SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sParamError);
                    return false;
                }
                InitialResource(CurrentLanguage);
                if (AppOperation.Invalid == Operation)
                {
                    SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sParamError);
                    return false;
                }
                // The silent reporter is handed this object, and the profiles object is also
                // attached to the context, which the interactive path does not do.
                m_migCtx = new ZaldeLixMigrateContext(new SilentReporter(this), CurrentVersion, CurrentLanguage, CurrentProduct);
                m_regProfiles = new ZwProfiles(m_migCtx);
                m_migCtx.Profiles = m_regProfiles;
                bpi = m_migCtx.CurBasicProductInfo;
                // Missing install information is fatal only for the default product name; other
                // products continue with a null bpi, which CheckIfProcessIsRunning treats as
                // nothing to check.
                if (null == bpi && CurrentProduct.Equals(ZaldeLixMigrateContext.sZwcad, StringComparison.CurrentCultureIgnoreCase))
                {
                    SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
                    return false;
                }
            }
            catch (Exception)
            {
                SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
                return false;
            }
            try
            {
                // SilentMigrate skips both the sync-switch check and the process check; every
                // other silent operation needs both switches on and no matching process.
                if (Operation != AppOperation.SilentMigrate)
                {
                    CheckRegistrySwitch();
                }
            }
            catch (LORVATECSyncSwitchIsOffException)
            {
                SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sSwitchIsOff);
                return false;
            }
            catch (Exception)
            {
                SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
                return false;
            }
            try
            {
                if (Operation != AppOperation.SilentMigrate)
                {
                    CheckIfProcessIsRunning(bpi);
                }
            }
            catch (ApplicationIsRunningException)
            {
                SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sProcessRunning);
                return false;
            }
            catch (Exception)
            {
                SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 终止
        /// </summary>
        public void AppFinalize()
        {
            // Finalizing only disposes, which releases the profiles object.
            Dispose();
        }
        #endregion

        #region CheckAppRunning
        /// <summary>
        /// 检查指定的应用程序是否在运行
        /// </summary>
        /// <param name="bpi"></param>
        protected void CheckIfProcessIsRunning(ZaldeLixMigrateContext.BasicProductInfo bpi)
        {
            // Without product info or an install path there is nothing to compare a running
            // executable against, so the scan is skipped.
            if (bpi == null) return;
            if (string.IsNullOrEmpty(bpi.installPath)) return;
            Process[] allProcess = Process.GetProcesses();
            if (null == allProcess) return;        // 居然连自己都找不到，逗我呢？
            // The message has two placeholders, both filled with the same name below; the English
            // text is used when the resource is missing.
            string SZWCADCloseMessage = MigResourceUtil.GetString("CloseZwCAD");
            if (string.IsNullOrEmpty(SZWCADCloseMessage))
                SZWCADCloseMessage = "{0} is running, please close {1} and try again.";
            foreach (Process p in allProcess)
            {
                if (null == p) continue;
                string name;
                try
                {
                    name = p.ProcessName;
                }
                catch (InvalidOperationException)
                {
                    // A process that ended after GetProcesses took its snapshot throws here and is
                    // skipped.
                    continue;   // it has exited since the list was taken
                }
                if (string.IsNullOrEmpty(name)) continue;
                // A process matches when its name equals either the default product name or
                // CurrentProduct, ignoring case.
                if (name.Equals(ZaldeLixMigrateContext.sZwcad, StringComparison.CurrentCultureIgnoreCase) ||
                    name.Equals(CurrentProduct, StringComparison.CurrentCultureIgnoreCase))
                {
                    ProcessModule pm = null;
                    try
                    {
                        // Reading MainModule can throw for processes this one may not inspect, and
                        // such processes are skipped; a null module stops the whole scan instead.
                        pm = p.MainModule;
                        if (null == pm) break;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    // An empty module file name or directory ends the check without reporting
                    // anything.
                    if (string.IsNullOrEmpty(pm.FileName)) return;
                    string runningAppPath = Path.GetDirectoryName(pm.FileName);
                    if (string.IsNullOrEmpty(runningAppPath)) return;
                    // Backslashes are trimmed from both ends so the install path compares equal to
                    // GetDirectoryName output, which has no trailing separator; for example an
                    // install path ending in "\Product\" becomes one ending in "\Product".
                    string refAppPath = bpi.installPath.Trim('\\');
                    // Both branches throw, so the first process whose name matches ends the scan:
                    // a copy running from this install folder is reported under its display name,
                    // and one running elsewhere under the default product name.
                    if (runningAppPath.Equals(refAppPath, StringComparison.CurrentCultureIgnoreCase))
                        throw new ApplicationIsRunningException(bpi.displayName, string.Format(SZWCADCloseMessage, bpi.displayName, bpi.displayName));
                    else
                        throw new ApplicationIsRunningException(ZaldeLixMigrateContext.sZwcad, string.Format(SZWCADCloseMessage, ZaldeLixMigrateContext.sZwcad, ZaldeLixMigrateContext.sZwcad));
                }
            }
        }
        #endregion

        #region CheckRegistrySwitch
        /// <summary>
        /// Requires both SybleEnabled and CustomSettingSyncEnabled to exist under the user Config
        /// key and be non-zero; a missing key, a missing value or a zero throws
        /// LORVATECSyncSwitchIsOffException. The values are unboxed as int, so a value stored with
        /// another registry type raises InvalidCastException, which AppInitializeSilently reports
        /// as sException.
        /// </summary>
        protected void CheckRegistrySwitch()
        {
            // A plain Exception is enough here because the silent caller maps every exception
            // other than the switch-off one to sException.
            if (m_migCtx == null)
            {
                throw new Exception("error");
            }
            string profileEntry = m_migCtx.ZaldeLixProductSettingUserConfigRegistryEntry(CurrentVersion, CurrentLanguage);
            if (string.IsNullOrEmpty(profileEntry))
            {
                throw new Exception("error");
            }
            string profilePath = profileEntry + "\\Config";
            using (RegistryKey key = SystemRegistry.OpenRegistry(profilePath, true, false))
            {
                if (key == null)
                {
                    throw new LORVATECSyncSwitchIsOffException();
                }
                object obj = key.GetValue("SybleEnabled");
                if (obj == null)
                {
                    throw new LORVATECSyncSwitchIsOffException();
                }
                if (((int)obj) == 0)
                {
                    throw new LORVATECSyncSwitchIsOffException();
                }

                obj = key.GetValue("CustomSettingSyncEnabled");
                if (obj == null)
                {
                    throw new LORVATECSyncSwitchIsOffException();
                }
                if (((int)obj) == 0)
                {
                    throw new LORVATECSyncSwitchIsOffException();
                }
            }
        }

        #endregion

        #region InitialResource
        /// <summary>
        /// 初始化资源
        /// </summary>
        /// <param name="lan"></param>
        /// <returns></returns>
        protected bool InitialResource(AppLanguage lan)
        {
            // The enum name becomes a culture name by turning underscores into hyphens; for
            // example a member named xx_YY becomes "xx-YY".
            string localStr = lan.ToString();
            localStr = localStr.Replace('_', '-');
            if (string.IsNullOrEmpty(localStr)) return false;
            CultureInfo value = null;
            try
            {
                // Creating the CultureInfo rejects names the runtime does not know, which makes
                // initialization fail before any resource is loaded.
                value = new CultureInfo(localStr);
            }
            catch (Exception)
            {
                return false;
            }
            try
            {
                // The localized string table is built for the culture name, then the product GUID
                // and version tables are loaded; an exception from any of them makes
                // initialization fail.
                MigResourceUtil lr = new MigResourceUtil(localStr);
                ProductGUIDManager.LoadResource();
                ProductVerMgr.LoadResource();
            }
            catch (Exception)
            {
                return false;
            }
            return true; // 默认 
        }
        #endregion

        #region SilentFeedback
        /// <summary>
        /// Posts the result to the waiting window without waiting for it to be handled, and does
        /// nothing while the handle is 0. Callers pass sUnused as the first value and the result
        /// code as the second. Exceptions are swallowed so that reporting a result can never raise
        /// a new failure.
        /// </summary>
        public void SilentFeedback(int wResult, int lResult)
        {
            if (FeedbackHandle != 0)
            {
                try
                {
                     PostMessage(FeedbackHandle, 4097, new IntPtr(wResult), new IntPtr(lResult));
                }
                catch (Exception)
                {
                }
            }
        } 
        #endregion
        #endregion

        #region PostMessage
        /// <summary>
        /// Win32 PostMessage imported with the window handle taken as an int, matching the
        /// FeedbackHandle property.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern IntPtr PostMessage(int hWnd, int msg, IntPtr wParam, IntPtr lParam);
        #endregion

        #region BatchMode
        /// <summary>
        /// Packs with every file type and with ExportSilently set, then puts back the
        /// MigrationConfig that RunSilently read from the registry.
        /// </summary>
        protected void SilentExport()
        {
            FileType curMigrateFlag = MigrateContext.MigrationConfig;
            MigrateContext.MigrationConfig = FileType.All;
            MigrateContext.ExportSilently = true;
            // PackPath must already be set: for silent operations its getter gets null from
            // GetPackFilePathFromUser instead of showing a dialog.
            new SilentOperation(PackPath, LocalEvidenceXMLFilePath).PackSilently();
            MigrateContext.MigrationConfig = curMigrateFlag;
        }

        protected void SilentImport()
        {
            // Unpacks the package at PackPath into this product, using the same local evidence
            // file path as export and compare.
            new SilentOperation(PackPath, LocalEvidenceXMLFilePath).DistributeSilently();
        }

        protected void SilentCompare()
        {
            try
            {
                // Two policies feed the verdict: whether the package file exists, and a comparison
                // of the local evidence file and the profile registry entry against the package
                // for the configured file types.
                List<ILCCPolicy> policies = new List<ILCCPolicy>()
                {
                    new LORVATECFileExistsPolicy(PackPath),
                    new LocalEvidencePolicy(LocalEvidenceXMLFilePath, PackPath, 
                            MigrateContext.ZaldeLixProductProfileRegistryEntry(CurrentVersion, CurrentLanguage), 
                            MigrateContext.MigrationConfig)
                };
                eLCCResult result = new Justice(policies).Adjudge();
                int dwResult = SilentCallResult.sUnused;
                // Maps the verdict to a result code; any verdict not listed, including an equal
                // one, is reported as sEqual.
                switch (result)
                {
                    case eLCCResult.LocalWin:
                        dwResult = SilentCallResult.sLocalIsNewer;
                        break;
                    case eLCCResult.CloudWin:
                        dwResult = SilentCallResult.sCloudIsNewer;
                        break;
                    case eLCCResult.CloudBroken:
                        dwResult = SilentCallResult.sCloudFileBroken;
                        break;
                    case eLCCResult.NotSure:
                        dwResult = SilentCallResult.sNotSure;
                        break;
                    default:
                        dwResult = SilentCallResult.sEqual;
                        break;
                }
                SilentFeedback(SilentCallResult.sUnused, dwResult);
            }
            catch (Exception)
            {
                SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
            }
        }

        /// <summary>
        /// Merges up to three CUIX files in turn, each through a temporary file under the temp
        /// folder named "&lt;version value&gt;_&lt;language&gt;\Support\", then copies the merged
        /// file over the user's file. A missing current file returns at once and skips the later
        /// files, so without ZWCADSTD.CUIX the 365 file is never merged. The finally block deletes
        /// all three temporary files whether the method returns early, completes or fails.
        /// </summary>
        protected void SilentMigrate()
        {
            // Path.GetTempPath ends with a separator, so the folder name is appended directly.
            string tempMergeCui = Path.GetTempPath() + MigrateContext.CurrentVersion.value() + "_" + MigrateContext.CurrentLanguage.ToString() + @"\Support\ZWCAD.CUIX";
            string tempMergeCui1 = Path.GetTempPath() + MigrateContext.CurrentVersion.value() + "_" + MigrateContext.CurrentLanguage.ToString() + @"\Support\" + CUIX_STD;
            string tempMergeCui2 = Path.GetTempPath() + MigrateContext.CurrentVersion.value() + "_" + MigrateContext.CurrentLanguage.ToString() + @"\Support\" + CUIX_365;
            try
            {
                #region 合并ZWCAD.CUIX
                // The configuration root is expected to end with a separator, since "Support\..."
                // is appended to it directly.
                string curCuiPath = MigrateContext.ZaldeLixConfigFilesRoot(MigrateContext.CurrentVersion, MigrateContext.CurrentLanguage, true) + @"Support\ZWCAD.CUIX";
                if(!File.Exists(curCuiPath))
                {
                    return;
                }
                // FromVersion must be set before a silent migrate, because each handler is built
                // from it.
                ZWCADProfilesMigrateHandlers zwprofile = new ZWCADProfilesMigrateHandlers(FromVersion, MigrateContext);
                // 将合并完的ZWCAD.CUIX文件重新命名ZWCAD.CUIX文件放到相应的目录下
                zwprofile.CUIXPathHandler(MigrateContext, curCuiPath, tempMergeCui, "ZWCAD.CUIX");

                // 合并之后拷贝到AppData/Roming
                CopyTempCuixToAppdata(tempMergeCui, curCuiPath);

                #endregion

                #region 合并ZWCADSTD.CUIX
                // Same merge for the standard CUIX file, only reached when ZWCAD.CUIX existed.
                string curCuiStdPath = MigrateContext.ZaldeLixConfigFilesRoot(MigrateContext.CurrentVersion, MigrateContext.CurrentLanguage, true) + @"Support\ZWCADSTD.CUIX";
                if (!File.Exists(curCuiStdPath))
                {
                    return;
                }
                ZWCADProfilesMigrateHandlers zwprofileStd = new ZWCADProfilesMigrateHandlers(FromVersion, MigrateContext);
                // 将合并完的ZWCADSTD.CUIX文件重新命名ZWCADSTD.CUIX文件放到相应的目录下
                zwprofileStd.CUIXPathHandler(MigrateContext, curCuiStdPath, tempMergeCui1, CUIX_STD);

                // 合并之后拷贝到AppData/Roming
                CopyTempCuixToAppdata(tempMergeCui1, curCuiStdPath);
                #endregion

                // Same merge for the 365 CUIX file, only reached when both earlier files existed.
                string curCui365Path = MigrateContext.ZaldeLixConfigFilesRoot(MigrateContext.CurrentVersion, MigrateContext.CurrentLanguage, true) + @"Support\ZWCAD365.CUIX";
                if (!File.Exists(curCui365Path))
                {
                    return;
                }
                ZWCADProfilesMigrateHandlers zwprofile365 = new ZWCADProfilesMigrateHandlers(FromVersion, MigrateContext);
                // 将合并完的ZWCAD365.CUIX文件重新命名ZWCAD365.CUIX文件放到相应的目录下
                zwprofile365.CUIXPathHandler(MigrateContext, curCui365Path, tempMergeCui2, CUIX_365);

                // 合并之后拷贝到AppData/Roming
                CopyTempCuixToAppdata(tempMergeCui2, curCui365Path);
            }
            catch (Exception)
            {
                // A failure posts sException; a successful merge posts nothing from this method.
                SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
            }
            finally
            {
                if (File.Exists(tempMergeCui))
                {
                    File.Delete(tempMergeCui);
                }
                if (File.Exists(tempMergeCui1))
                {
                    File.Delete(tempMergeCui1);
                }
                if (File.Exists(tempMergeCui2))
                {
                    File.Delete(tempMergeCui2);
                }
            }
        }

        /// <summary>
        /// Needs the UpdateUserFile key under the user registry root to exist and be writable; when
        /// it is absent, nothing is copied and no flag is set. The merged file replaces the user's
        /// file only when the temporary file exists, but ZwCuixMerge is set to 1 in either case.
        /// </summary>
        public void CopyTempCuixToAppdata(string sTempCuiFilePath, string sCuiFilePath)
        {
            string sValueName = "ZwCuixMerge";
            string sRegistryPath = MigrateContext.GetUserRegistryRootKey() + "UpdateUserFile";
            RegistryKey Key = Registry.CurrentUser?.OpenSubKey(sRegistryPath, true);
            if (null == Key)
            {
                return;
            }
            if (File.Exists(sTempCuiFilePath))
            { 
                File.Copy(sTempCuiFilePath, sCuiFilePath, true);
            }
            Key.SetValue(sValueName, 1); //1表示合并CUIX
            Key.Close();
        }
        #endregion

        #region Members
        /// <summary>
        /// Shared instance behind GetMigApp; Run also reaches BackUpPath through it.
        /// </summary>
        private static ZwMigratorApp sMigApp = null;
        public static ZwMigratorApp GetMigApp()
        {
            if (null == sMigApp)
                sMigApp = new ZwMigratorApp();
            return sMigApp;
        }

        /// <summary>
        /// The migrator context
        /// </summary>
        public ZaldeLixMigrateContext MigrateContext
        {
            get
            {
                return m_migCtx;
            }
        }
        /// <summary>
        /// Checked at the start of LoadMigMgr to decide whether loading can be skipped.
        /// </summary>
        private IMigratorManager m_migMgr = null;
        /// <summary>
        /// Set by LoadMigMgr from the loaded assembly and exposed through Factory.
        /// </summary>
        private IMigratorFactory m_migFactory = null;
        private Assembly m_migMgrAssembly = null;
        /// <summary>
        /// Created by either initialize method and read by almost every other member, so no
        /// operation may run before initialization.
        /// </summary>
        private ZaldeLixMigrateContext m_migCtx = null;

        /// <summary>
        /// 旧版本
        /// </summary>
        public ZaldeLixVer FromVersion
        {
            get { return m_fromVer; }
            set { m_fromVer = value; }
        }
        /// <summary>
        /// Version the settings come from; SilentMigrate passes it to each CUIX handler.
        /// </summary>
        private ZaldeLixVer m_fromVer = ZaldeLixVer.Unkown;

        /// <summary>
        /// 当前版本
        /// </summary>
        public ZaldeLixVer CurrentVersion
        {
            get { return m_curVer; }
            set { m_curVer = value; }
        }
        private ZaldeLixVer m_curVer = ZaldeLixVer.Unkown;

        /// <summary>
        /// 当前语言
        /// </summary>
        public AppLanguage CurrentLanguage
        {
            get { return m_curLan; }
            set { m_curLan = value; }
        }
        private AppLanguage m_curLan = AppLanguage.unknow;

        /// <summary>
        /// 标示是谁启动的这个程序
        /// </summary>
        public WhoStartup StartupFrom
        {
            get { return m_startupFrom; }
            set { m_startupFrom = value; }
        }
        /// <summary>
        /// Launcher of this run; kZwcad changes how AppInitialize writes the registry and whether
        /// it scans processes.
        /// </summary>
        private WhoStartup m_startupFrom = WhoStartup.kClickNativeExe;

        /// <summary>
        /// 当前的产品
        /// </summary>
        public string CurrentProduct
        {
            get { return m_curProduct; }
            set { m_curProduct = value; }
        }
        /// <summary>
        /// Defaults to the default product name, which is also the name several checks compare
        /// against.
        /// </summary>
        private string m_curProduct = ZaldeLixMigrateContext.sZwcad;

        /// <summary>
        /// Owned by this object and released in Dispose.
        /// </summary>
        private ZwProfiles m_regProfiles = null;

        /// <summary>
        /// 用户界面程序
        /// </summary>
        public IMigratorFactory Factory
        {
            get { return m_migFactory; }
        }
        /// <summary>
        /// Form built by Run; Run only creates one while this is still null.
        /// </summary>
        private IMigratorGUI m_userInterface = null;

        #region 这些东西之前没有
        /// <summary>
        /// Set directly by the caller or filled on first read of PackPath through a file dialog.
        /// </summary>
        private string m_packPath = null;
        private string m_BackUpPath = null;

        /// <summary>
        /// 程序结束
        /// </summary>
        public bool IsQuit { get; set; } = false;

        private AppOperation m_appOpr = AppOperation.Invalid;
        public AppOperation Operation
        {
            get { return m_appOpr; }
            set { m_appOpr = value; }
        }


        public string ProductFullDisplayName
        {
            get
            {
                if (null != MigrateContext)
                    return MigrateContext.CurrentDisplayName;
                return string.Empty;
            }
        }

        /// <summary>
        /// Window handle as an int; 0 turns silent feedback off.
        /// </summary>
        private int m_feedbackHandle = 0;
        public int FeedbackHandle
        {
            get { return m_feedbackHandle; }
            set { m_feedbackHandle = value; }
        }
        public bool IsSilentMode
        {
            // Relies on the enum's declared order: every operation from SilentExport through
            // Compare counts as silent.
            get { return Operation >= AppOperation.SilentExport && Operation <= AppOperation.Compare; }
        }
        /// <summary>
        /// Default file names for the save dialog; {0} is the product display name, so a product
        /// named "Foo" gives "Foo_Custom_Config_Package.zip".
        /// </summary>
        public static readonly string sDefaultExportFileName = "{0}_Custom_Config_Package.zip";
        public static readonly string sDefaultBackupFileName = "{0}_Custom_Settings.zip";
        private static readonly string sLocalEvidenceXMLName = "zcsstatexml.evd";
        protected string LocalEvidenceXMLFilePath
        {
            get
            {
                // The support path is expected to end with a separator; when it is empty the
                // evidence path is empty too.
                string additionalMig = MigrateContext.SupportPath(MigrateContext.CurrentVersion, MigrateContext.CurrentLanguage, true);
                if(string.IsNullOrEmpty(additionalMig))
                {
                    return string.Empty;
                }
                string localEvidenceFilePath = additionalMig + sLocalEvidenceXMLName;
                return localEvidenceFilePath;
            }
        }
        /// <summary>
        /// 开始
        /// </summary>
        public void Run()
        {
            // Each branch except Migrate first loads the migrator factory before showing its form.
            if (null == m_userInterface)
            {
                switch (Operation)
                {
                    case AppOperation.Import:
                        {
                            LoadMigMgr();
                            m_userInterface = new frmIEDialog();
                            m_userInterface.Purpose = Operation;
                            System.Windows.Forms.Form oWindow = m_userInterface as System.Windows.Forms.Form;
                            if (null == oWindow) throw new ApplicationRuntimeError("unexpected GUI object");
                            // Runs a Windows Forms message loop on this form until it closes.
                            System.Windows.Forms.Application.Run(oWindow);
                            break;
                        }
                    case AppOperation.Export:
                        {
                            LoadMigMgr();
                            // When IsQuit is set or a pack path was already supplied, the export
                            // progress dialog opens directly; otherwise frmExport is shown first
                            // and the progress dialog opens only if it ends with a true result.
                            if (IsQuit || !string.IsNullOrEmpty(GetPackPath()))
                            {
                                m_userInterface = new frmIEDialog();
                                m_userInterface.Purpose = Operation;
                                System.Windows.Forms.Form oWindow = m_userInterface as System.Windows.Forms.Form;
                                if (null == oWindow) throw new ApplicationRuntimeError("unexpected GUI object");
                                System.Windows.Forms.Application.Run(oWindow);
                            }
                            else
                            {
                                m_userInterface = new frmExport(m_migCtx);
                                m_userInterface.Purpose = Operation;
                                frmExport oWindow = m_userInterface as frmExport;
                                if (null == oWindow) throw new ApplicationRuntimeError("unexpected GUI object");
                                oWindow.ShowDialog();
                                if (oWindow.DialogResult.Value)
                                {
                                    //弹出IE对话框
                                    frmIEDialog dialog = new frmIEDialog();
                                    dialog.Purpose = AppOperation.Export;
                                    dialog.ShowDialog();
                                }
                            }
                            break;
                        }
                    case AppOperation.Migrate:
                        {
                            m_userInterface = new frmMigrate(m_migCtx);
                            frmMigrate oWindow = m_userInterface as frmMigrate;
                            if (null == oWindow) throw new ApplicationRuntimeError("unexpected GUI object");
                            oWindow.ShowDialog();
                            // Accepting records kMigrated and closing without accepting records
                            // kNoNeedMigrated, though a stored kMigrated is kept either way.
                            if (oWindow.DialogResult.Value)
                                WirteRegForMigrate(MigrateState.kMigrated);
                            else
                                WirteRegForMigrate(MigrateState.kNoNeedMigrated);
                            break;
                        }
                    case AppOperation.Reset:
                        {
                            LoadMigMgr();
                            // The backup form receives the preset backup path; it is shown only
                            // when no path was given, and its result is then read either way.
                            m_userInterface = new frmBackup(m_migCtx, GetMigApp().BackUpPath);
                            frmBackup oWindow = m_userInterface as frmBackup;
                            if (null == oWindow) throw new ApplicationRuntimeError("unexpected GUI object");
                            if (GetMigApp().BackUpPath == null)
                            {
                                oWindow.ShowDialog();
                            }
                            // kNeedMigrated is written on success, but WirteRegForMigrate turns it
                            // into kMigrated when kMigrated is already stored.
                            if (oWindow.OprationResult())
                                WirteRegForMigrate(MigrateState.kNeedMigrated);
                            break;
                        }
                    default: throw new System.InvalidOperationException("unrecognized operation");

                }
            }
            // Reached when a form already existed before Run started.
            if (null == m_userInterface) throw new ApplicationRuntimeError("please run ZwMigrator.exe with \"/operation \"Migrate\"\", \"/operation \"Export\"\" or \"/operation \"Import\"\" parameter.");

        }

        /// <summary>
        /// The file types to sync are read from the registry first; SilentMigrate then narrows them
        /// to CUIX only. Compare and SilentMigrate do not load the migrator factory, other
        /// operations post nothing, and any exception posts sException.
        /// </summary>
        public void RunSilently()
        {
            try
            {
                MigrateContext.MigrationConfig = GetSyncCustomSttingItemsFlag();
                switch (Operation)
                {
                    case AppOperation.SilentExport:
                        LoadMigMgr();
                        SilentExport();
                        break;
                    case AppOperation.SilentImport:
                        LoadMigMgr();
                        SilentImport();
                        break;
                    case AppOperation.Compare:
                        SilentCompare();
                        break;
                    case AppOperation.SilentMigrate:
                        MigrateContext.MigrationConfig = FileType.CUIX;
                        SilentMigrate();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
            }
        }

        protected string GetMigratorMgrFactoryNameOfCurrentVersion()
        {
            // Only versions strictly between Earlier and Later are supported, and all of them use
            // the same factory type; any other version throws.
            if (m_curVer.key() > ZaldeLixVer.Earlier.key() && m_curVer.key() < ZaldeLixVer.Later.key())
            {
                return "EvviBex.ZwcadMigratorManagerFactory";
            }
            else
            {
                throw new ApplicationConfigException("unsupported version");
            }
        }

        /// <summary>
        /// Loads EvviBex.dll from the folder of the executing assembly, creates the factory type
        /// named for the current version and keeps it as an IMigratorFactory. Each failed step
        /// throws with a localized message naming the DLL.
        /// </summary>
        public void LoadMigMgr()
        {
            if (null != m_migMgr) return;
            string curAssemblyPath = Assembly.GetExecutingAssembly().Location;
            if (string.IsNullOrEmpty(curAssemblyPath)) throw new FileNotExistsException(GetType().FullName, "LoadMigMgr", string.Format(MigResourceUtil.GetString("MissingFileX"), "EvviBex.dll"));
            string curAssemblyDirectory = Path.GetDirectoryName(curAssemblyPath);
            if (string.IsNullOrEmpty(curAssemblyDirectory)) throw new FileNotExistsException(GetType().FullName, "LoadMigMgr", string.Format(MigResourceUtil.GetString("MissingFileX"), "EvviBex.dll"));
            // TrimEnd avoids a doubled separator before the file name.
            string migMgrFilePath = curAssemblyDirectory.TrimEnd('\\') + @"\EvviBex.dll";
            if (!File.Exists(migMgrFilePath)) throw new FileNotExistsException(GetType().FullName, "LoadMigMgr", string.Format(MigResourceUtil.GetString("MissingFileX"), "EvviBex.dll"));
            // LoadFile loads the DLL from exactly this path.
            m_migMgrAssembly = Assembly.LoadFile(migMgrFilePath);
            if (null == m_migMgrAssembly) throw new AssemblyException(GetType().FullName, "LoadMigMgr", string.Format(MigResourceUtil.GetString("FailToLoadFileX"), "EvviBex.dll"));
            string migMgrFactoryName = GetMigratorMgrFactoryNameOfCurrentVersion();
            object oMigMgrFactory = m_migMgrAssembly.CreateInstance(migMgrFactoryName);
            if (null == oMigMgrFactory) throw new AssemblyException(GetType().FullName, "LoadMigMgr", string.Format(MigResourceUtil.GetString("FailToLoadFileX"), "EvviBex.dll"));
            m_migFactory = oMigMgrFactory as IMigratorFactory;
            if (null == m_migFactory) throw new AssemblyException(GetType().FullName, "LoadMigMgr", string.Format(MigResourceUtil.GetString("FailToLoadFileX"), "EvviBex.dll"));
        }

        #endregion
        #endregion

        #region Members of App
        public string PackPath
        {
            get
            {
                // An empty path triggers GetPackFilePathFromUser; if the user cancels, the field
                // stays null and the next read asks again.
                if (string.IsNullOrEmpty(m_packPath)) m_packPath = GetPackFilePathFromUser();
                return m_packPath;
            }
            set
            {
                m_packPath = value;
            }
        }

        public string BackUpPath
        {
            get
            {
                return m_BackUpPath;
            }
            set
            {
                m_BackUpPath = value;
            }
        }
        private string m_CompanyName = null;
        public string CompanyName
        {
            get
            {
                // A null, empty or whitespace company name falls back to the default company name.
                if (string.IsNullOrWhiteSpace(m_CompanyName))
                {
                    return ZaldeLixMigrateContext.sZwCompanyName;
                }
                else
                    return m_CompanyName;
            }
            set
            {
                m_CompanyName = value;
            }
        }
        private string m_ConfigProduct = null;
        public string ConfigProduct
        {
            get
            {
                return m_ConfigProduct;
            }
            set
            {
                m_ConfigProduct = value;
            }
        }
        private string m_VerSuffix = null;
        public string VerSuffix
        {
            get
            {
                return m_VerSuffix;
            }
            set
            {
                m_VerSuffix = value;
            }
        }
        private bool m_IsPlugin = false;
        public bool IsPlugin
        {
            get
            {
                return m_IsPlugin;
            }
            set
            {
                m_IsPlugin = value;
            }
        }

        /// <summary>
        /// Import asks for an existing file, Export and Reset ask for a file to save, and every
        /// other operation gets null without a dialog.
        /// </summary>
        public string GetPackFilePathFromUser()
        {
            switch (Operation)
            {
                case AppOperation.Import:
                    return GetSourcePackFileName();
                case AppOperation.Export:
                case AppOperation.Reset:
                    return GetPackFileName();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Succeeds only for Import, and only when the pack path is non-blank, exists and ends in
        /// ".zip" in any letter case; result stays null otherwise.
        /// </summary>
        public bool ValidateImportPackFile(out string result)
        {
            result = null;
            if (Operation != AppOperation.Import) return false;
            if (string.IsNullOrWhiteSpace(m_packPath) || !File.Exists(m_packPath) || !string.Equals(Path.GetExtension(m_packPath), ".zip", StringComparison.CurrentCultureIgnoreCase)) return false;
            result = m_packPath;
            return true;
        }

        /// <summary>
        /// Succeeds only for Export with a ".zip" path, after creating the target's folder; a null
        /// path fails the extension test, and any exception from creating the folder also gives
        /// false.
        /// </summary>
        public bool ValidateExportPath(out string result)
        {
            result = null;
            if (Operation != AppOperation.Export) return false;
            try
            {
                if (!string.Equals(Path.GetExtension(m_packPath), ".zip", StringComparison.CurrentCultureIgnoreCase)) return false;
                Directory.CreateDirectory(ZwWinBase.FileSystem.Path.GetFilePath(m_packPath));
            }
            catch (Exception)
            {
                return false;
            }


            result = m_packPath;
            return true;
        }

        /// <summary>
        /// Returns the stored field without triggering the dialog that reading PackPath can show,
        /// which lets Run test whether a path was supplied.
        /// </summary>
        public string GetPackPath()
        {
            return m_packPath;
        }

        public CompressionLevel m_CompressionLevel = CompressionLevel.Optimal;
        public CompressionLevel GetCompressionLevel()
        {
            return m_CompressionLevel;
        }

        /// <summary>
        /// 0 maps to NoCompression, 1 to 3 to Fastest, and anything else, including negatives and 4
        /// or more, to Optimal; for example 2 gives Fastest and -1 gives Optimal.
        /// </summary>
        public void SetCompressionLevel(int compressLevel)
        {
            if (compressLevel == 0)
            {
                m_CompressionLevel = CompressionLevel.NoCompression;
            }
            else if(compressLevel > 0 && compressLevel < 4)
            {
                m_CompressionLevel = CompressionLevel.Fastest;
            }
            else
            {
                m_CompressionLevel = CompressionLevel.Optimal;
            }
        }
        private string GetPackFileName()
        {
            ZaldeLixMigrateContext.BasicProductInfo bpi = m_migCtx.CurBasicProductInfo;
            // Missing install information throws only for the default product; other products use
            // CurrentProduct for the suggested file name.
            if (bpi == null && CurrentProduct.Equals(ZaldeLixMigrateContext.sZwcad, StringComparison.CurrentCultureIgnoreCase)) throw new ApplicationConfigException(string.Format(MigResourceUtil.GetString("ProductNotInstalled"), m_curVer.value(), m_curLan.ToString()));
            string pn = bpi==null? CurrentProduct:bpi.displayName;
            Microsoft.Win32.SaveFileDialog saveDlg = new Microsoft.Win32.SaveFileDialog();
            saveDlg.FileName = "";
            saveDlg.OverwritePrompt = true;
            saveDlg.RestoreDirectory = true;
            saveDlg.DefaultExt = ".zip";
            saveDlg.Filter = "ZIP files (.zip)|*.zip";
            // Title and suggested name depend on the operation: Export suggests the package name,
            // Reset the backup name, and other operations keep an empty name.
            if (Operation == AppOperation.Export)
            {
                saveDlg.Title = MigResourceUtil.GetString("ZWMigrator") + " - " + MigResourceUtil.GetString("Exporting");
                saveDlg.FileName = string.Format(sDefaultExportFileName, pn);
            }
            else if (Operation == AppOperation.Reset)
            {
                saveDlg.Title = MigResourceUtil.GetString("ZWMigrator") + " - " + MigResourceUtil.GetString("RSDLGResetTitle");
                saveDlg.FileName = string.Format(sDefaultBackupFileName, pn);
            }
            // ShowDialog returns a nullable bool; cancelling gives null as the path.
            if (saveDlg.ShowDialog().Value)
                return saveDlg.FileName;
            else
                return null;
        }

        private string GetSourcePackFileName()
        {

            // Offers a single .zip file, and cancelling returns null.
            Microsoft.Win32.OpenFileDialog openDlg = new Microsoft.Win32.OpenFileDialog();
            openDlg.FileName = "";
            openDlg.RestoreDirectory = true;
            openDlg.Title = MigResourceUtil.GetString("ZWMigrator") + " - " + MigResourceUtil.GetString("Importing");
            openDlg.DefaultExt = ".zip";
            openDlg.Filter = "ZIP files (.zip)|*.zip";
            openDlg.Multiselect = false;
            if (openDlg.ShowDialog().Value)
                return openDlg.FileName;
            else
                return null;
        }

        /// <summary>
        /// 读取自定义设置中要同步的项
        /// </summary>
        /// <returns></returns>
        protected FileType GetSyncCustomSttingItemsFlag()
        {
            // Reads SyncCustomSettingItems under the user Config key as an int and casts it to
            // FileType; a missing entry, key or value, or any exception including a non-int value,
            // yields FileType.Unkown.
            string customizedSettingPath = MigrateContext.ZaldeLixProductSettingUserConfigRegistryEntry(CurrentVersion, CurrentLanguage);
            if (!string.IsNullOrEmpty(customizedSettingPath))
            {
                customizedSettingPath += @"\Config";
                try
                {
                    using (RegistryKey key = SystemRegistry.OpenRegistry(customizedSettingPath, true, false))
                    {
                        if (key == null)
                        {
                            return FileType.Unkown;
                        }
                        object obj = key.GetValue(@"SyncCustomSettingItems");
                        if (obj == null)
                        {
                            return FileType.Unkown;
                        }
                        int flag = (int)obj;
                        return (FileType)flag;
                    }
                }
                catch (Exception)
                {
                }
            }
            return FileType.Unkown;
        }
        #endregion

        #region IDisposable 成员

        /// <summary>
        /// Dispose(true) releases the profiles object, and SuppressFinalize tells the runtime that
        /// no finalizer work remains.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The field is set to null after disposal, so a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (null != m_regProfiles)
                {
                    m_regProfiles.Dispose();
                    m_regProfiles = null;
                }
            }
        }

        #region WirteRegForMigrate
        /// <summary>
        /// Writes AutoMigrate as a DWORD under the product's registry root, but a stored kMigrated
        /// always wins: for example a stored kMigrated with state kNeedMigrated still writes
        /// kMigrated. If the key cannot be opened nothing is written, and errors go to the
        /// context's exception handler instead of the caller.
        /// </summary>
        protected void WirteRegForMigrate(MigrateState state)
        {
            try
            {
                string profile_entry = m_migCtx.ZaldeLixProductRegistryRootEntry(CurrentVersion, CurrentLanguage);
                RegistryKey profile_key = SystemRegistry.OpenRegistry(profile_entry, false, true);
                if (null != profile_key)
                {
                    object obj_mstate = profile_key.GetValue("AutoMigrate");
                    if (null != obj_mstate)
                    {
                        MigrateState eState = (MigrateState)obj_mstate;
                        if (eState == MigrateState.kMigrated)                                        //ZWCADPP-9591
                            state = MigrateState.kMigrated;
                    }
                    profile_key.SetValue("AutoMigrate", (int)state, RegistryValueKind.DWord);
                    profile_key.Close();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerUtility.HandleSysException(m_migCtx, ex);
            }
        }
        #endregion

        #region CheckFinshedMigrated
        /// <summary>
        /// Decides whether an interactive migration may go ahead from AutoMigrate: with no value it
        /// writes 1 and allows it, with kMigrated it asks the user to confirm overwriting, and with
        /// any other state it allows it. A missing key, Cancel or an exception gives false.
        /// </summary>
        protected bool CheckFinshedMigrated()
        {
            try
            {
                string profile_entry = m_migCtx.ZaldeLixProductRegistryRootEntry(CurrentVersion, CurrentLanguage);
                RegistryKey profile_key = SystemRegistry.OpenRegistry(profile_entry, true, false);
                if (null == profile_key) return false;
                object obj_mstate = profile_key.GetValue("AutoMigrate");
                if (null == obj_mstate)
                {
                    profile_key.SetValue("AutoMigrate", 1);
                    profile_key.Close();
                    return true;
                }
                profile_key.Close();
                // bpi is read without a null check; AppInitialize has already thrown if it was
                // null before calling this.
                ZaldeLixMigrateContext.BasicProductInfo bpi = m_migCtx.CurBasicProductInfo;
                if ((MigrateState)obj_mstate == MigrateState.kMigrated)
                {
                    MessageBoxResult ret = MessageBoxUtility.MsgBox(string.Format(MigResourceUtil.GetString("OverrideSettingsWranning"), bpi.displayName),
                                        MigResourceUtil.GetString("MigrateCustomSettings"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (ret != MessageBoxResult.OK)
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandlerUtility.HandleSysException(m_migCtx, ex);
                return false;
            }
        }
        #endregion

        #endregion
    }
}
