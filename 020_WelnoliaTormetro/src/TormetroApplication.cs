using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.App;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Common.Setup;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Install;
using Welnolia.Tormetro.Core.License;
using Welnolia.Tormetro.Core.Login;
using Welnolia.Tormetro.Core.Plotter;
using Welnolia.Tormetro.Core.Proxy;
using Welnolia.Tormetro.DotNetPart;
using Welnolia.Tormetro.DotNetPart.Delegates;
using Welnolia.Tormetro.Operation;
using Welnolia.Tormetro.Views;
using Welnolia.Tormetro.Views.Properties;
using Exception = System.Exception;

namespace Welnolia.Tormetro
{
    /// <summary>
    /// 易出图
    /// </summary>
    public class TormetroApplication : IExtensionApplication
    {
        /// <summary>
        /// Passed to PathHelper and also used as the folder name under the system temp path for the
        /// update lock file.
        /// </summary>
        public const string ProductName = "Tormetro";

        /// <summary>
        /// Collects host details into an AcadInfo. The three printer folder entries are lambdas, so
        /// the Preferences paths are read each time they are called, not once here. If any
        /// assignment throws, the error is logged and uploaded and the partly filled object is
        /// still returned, so later fields may be left unset.
        /// </summary>
        private Core.App.AcadInfo CreateAcadInfo()
        {
            AcadInfo info = new AcadInfo();
            try
            {
                info.ProductName = "AutoCAD";
                info.Company = CadCompany.Autodesk;
                info.AcadVersion = Autodesk.AutoCAD.ApplicationServices.Core.Application.Version.ToString();
                // Pointer size gives the process bitness: 8 bytes means a 64-bit process.
                info.AcadBit = IntPtr.Size == 8 ? "x64" : "x86";
                info.Screens = Screen.AllScreens;
                info.SystemVersion = Environment.OSVersion.ToString();
                info.PrinterConfigDir = () => { return ACadHelper.GetPrinterConfigPath(Autodesk.AutoCAD.ApplicationServices.Application.Preferences); };
                info.PrinterDescDir = () => { return ACadHelper.GetPrinterDescPath(Autodesk.AutoCAD.ApplicationServices.Application.Preferences); };
                info.PrinterStyleSheetDir = () => { return ACadHelper.GetPrinterStyleSheetPath(Autodesk.AutoCAD.ApplicationServices.Application.Preferences); };
                // Refreshes the system device list first and then everything. Each call has its
                // own try, so a failure in the first still lets the second run; both errors are
                // swallowed.
                info.RefreshPlotterConfig = () =>
                {
                    try { PlotConfigManager.RefreshList(RefreshCode.RefreshSystemDevicesList); } catch { }
                    try { PlotConfigManager.RefreshList(RefreshCode.All); } catch { }
                };
                info.CadSetupPath = System.Windows.Forms.Application.StartupPath;
                info.RVersion = System.Windows.Forms.Application.ProductVersion;
            }
            catch (Exception ex)
            {
                Logger.Default.Error("CreateAcadInfo Error", ex);
                new ExceptionAnalyticsItem(ex, "CreateAcadInfo").UploadAsync();
            }
            return info;
        }
        void IExtensionApplication.Initialize()
        {
            string workspace;
            try
            {
                BindAssembly();
                BindExceptionHandler();
                PathHelper.SetProductName(ProductName);

                // The workspace is the folder holding this plugin's DLL. PathHelper.Workspace is
                // read right after for log.config, so SetWorkspace must come before
                // Logger.Configure.
                workspace = Path.GetDirectoryName(Assembly.GetAssembly(this.GetType()).Location);
                PathHelper.SetWorkspace(workspace);
                AppHelper.PlugFileName = Assembly.GetAssembly(this.GetType()).Location;

                Logger.Configure(Path.Combine(PathHelper.Workspace, "log.config"));
                try
                {
                    // AcadInfo must be set before the printer and update steps and before the
                    // finally block below, which logs its ProductName and AcadVersion.
                    AppHelper.AcadInfo = CreateAcadInfo();
                    LicenseManager.Instance.start();
                    ProxyManager.Instance.Start();

                    LoadPrintConfig();
                    AutoUpdate();
                    UpdateConfig();
                    // ConfigPlugins sets AppHelper.AppVersion, which the finally block logs once
                    // this try has run through.
                    ConfigPlugins();
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        bool isCheckCopyrightSuccess = false;
                        try
                        {
                            // If CheckCopyright throws, login and menu creation are skipped and
                            // isCheckCopyrightSuccess stays false, which also skips the frame load
                            // below. That failure shows an alert but never reaches Initialize's
                            // catch blocks, because it happens on this thread.
                            LicenseHelper.CheckCopyright(workspace);
                            isCheckCopyrightSuccess = true;
                            LoginHelper.Instance.BeginLogin();
                            // Menu creation is queued through ACadHelper.BeginInvoke instead of
                            // running on this worker thread.
                            ACadHelper.BeginInvoke(CreatePluginMenu);//加载菜单
                        }
                        catch (Exception ex)
                        {
                            if (Logger.Default != null)
                                Logger.Default.Error("易出图加载失败", ex);
                            Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog(string.Format("{0}加载失败，错误原因：\r\n{1}", Resources.main_menu_name, ex.Message));
                        }
                        //确认加载图框配置数据;
                        try
                        {
                            if (isCheckCopyrightSuccess)
                            {
                                FrameCollection.Instance.ReadFromFile();
                                FrameCollection.Instance.Save();
                            }
                        }
                        catch (Exception ex)
                        {
                            if (Logger.Default != null)
                                Logger.Default.Error("易出图加载出错", ex);
                        }
                    }));

                    // As a background thread it does not keep the process alive if AutoCAD exits
                    // while it is still running.
                    thread.IsBackground = true;
                    thread.Start();
                }
                finally
                {

                    // Version logging has its own try, so a null AcadInfo here cannot raise a new
                    // exception that would replace one already leaving the outer try.
                    try
                    {
                        Logger.Default.InfoFormat("Version:{0}", AppHelper.AppVersion);
                        Logger.Default.InfoFormat("{0}:{1}", AppHelper.AcadInfo.ProductName, AppHelper.AcadInfo.AcadVersion);
                    }
                    catch { }
                }
            }
            catch (AppHelper.License.CopyrightException ex)
            {
                if (Logger.Default != null)
                    Logger.Default.Error("易出图加载失败", ex);
                Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog(string.Format("{0}加载失败，错误原因：\r\n{1}", Resources.main_menu_name, ex.Message));
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                if (Logger.Default != null)
                    Logger.Default.Error("易出图加载失败", ex);
                new ExceptionAnalyticsItem(ex, $"易出图加载", true).UploadAsync();
            }
            finally
            {
                // Runs whether loading succeeded or not; with the rethrow above, the heartbeat
                // still starts before the exception leaves Initialize.
                AnalyticsHeartbeat.Instance.Start();
            }
        }
        void IExtensionApplication.Terminate()
        {
        }
        /// <summary>
        /// Resets the PDF pc3 file once on hosts whose version string starts with 17.1. The
        /// Update2008Pc3FileV1 flag is set and saved only after the reset, so later loads skip it.
        /// If the reset throws, the flag stays false and the reset is tried again on the next load.
        /// </summary>
        static void UpdatePdfPc3()
        {
            try
            {
                if (AppHelper.AcadInfo.AcadVersion.StartsWith("17.1"))
                {
                    if (!YCTSettings.Instance.Update2008Pc3FileV1)//更新cad2008pdf打印机配置文件
                    {
                        PlotterConfigHelper.ResetPlotterConfig(Devices.PDF + ".pc3");
                        YCTSettings.Instance.Update2008Pc3FileV1 = true;
                        YCTSettings.Instance.Save();
                        Logger.Default.Info("CAD2008PDF打印配置升级成功");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("CAD2008PDF打印配置升级失败", ex);
            }
        }
        /// <summary>
        /// RepairCad2008PdfHdi is called only on 17.1 hosts, because &amp;&amp; stops evaluating
        /// otherwise. A false result shows an alert with the app version; an exception is only
        /// logged.
        /// </summary>
        static void UpdatePdfHdi()
        {
            try
            {
                if (AppHelper.AcadInfo.AcadVersion.StartsWith("17.1") && !PlotterConfigHelper.RepairCad2008PdfHdi())
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog(string.Format(Resources.RepairCad2008PdfHdiFial, AppHelper.AppVersion));
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("CAD2008PDF打印驱动修复失败", ex);
            }
        }
        /// <summary>
        /// Prunes the printer search paths first, then logs the plot devices listed through a
        /// DwgDatabase, or logs an error when the list is empty. A null result from
        /// GetYctPlotDevices makes the List constructor throw, which ends up in the catch.
        /// </summary>
        static void LoadPrintConfig()
        {
            try
            {
                RemoveOtherPrinterConfigDir();
                DwgDatabase db = new DwgDatabase();
                var tags = new List<string>(db.GetYctPlotDevices());
                if (tags == null || tags.Count < 1)
                    Logger.Default.Error("无法加载打印格式");
                else
                    Logger.Default.InfoFormat("加载打印格式:{0}", tags.ListToString(p => p));
            }
            catch (Exception ex)
            {
                Logger.Default.Error("打印配置加载失败", ex);
            }
        }
        /// <summary>
        /// 移除其他包含易出图打印机的配置目录
        /// </summary>
        public static void RemoveOtherPrinterConfigDir()
        {
            try
            {
                Logger.Default.Info("RemoveOtherPrinterConfigDir");
                // Each search-path entry is upper-cased and compared with the upper-cased work
                // folder. Any other entry that holds one of the plugin's device .pc3 files is
                // dropped, and every other entry is kept in upper case. Example: with work folder
                // C:\W and path 'c:\a;c:\w;c:\b', where C:\A holds the PDF pc3, the new path is
                // 'C:\W;C:\B'.
                string dir = PlotterConfigPath.PlottersWorkPath;
                List<string> arr = new List<string>(UtilityHelper.GetNotNullString(ACadHelper.GetPrinterConfigPath(Autodesk.AutoCAD.ApplicationServices.Application.Preferences)).ToUpper().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                string path = "";
                foreach (var v in arr)
                {
                    if (!v.Equals(dir.ToUpper()) && (
                        File.Exists(Path.Combine(v, Devices.DWF + ".pc3")) ||
                        File.Exists(Path.Combine(v, Devices.PDF + ".pc3")) ||
                        File.Exists(Path.Combine(v, Devices.PLT + ".pc3")) ||
                        File.Exists(Path.Combine(v, Devices.PNG + ".pc3")) ||
                        File.Exists(Path.Combine(v, Devices.PNG2 + ".pc3")) ||
                        File.Exists(Path.Combine(v, Devices.JPG + ".pc3"))))
                        continue;
                    // Entries are appended with a trailing semicolon. The Trim on the result
                    // removes the last one, and when nothing is kept an empty path is written.
                    path += v + ";";
                }
                ACadHelper.SetPrinterConfigPath(Autodesk.AutoCAD.ApplicationServices.Application.Preferences, path.Trim(new char[] { ';' }));

                // The same filter then runs over the printer description path, testing for .pmp
                // files instead of .pc3.
                arr = new List<string>(UtilityHelper.GetNotNullString(ACadHelper.GetPrinterDescPath(Autodesk.AutoCAD.ApplicationServices.Application.Preferences)).ToUpper().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                path = "";

                foreach (var v in arr)
                {
                    if (!v.Equals(dir.ToUpper()) && (
                        File.Exists(Path.Combine(v, Devices.DWF + ".pmp")) ||
                        File.Exists(Path.Combine(v, Devices.PDF + ".pmp")) ||
                        File.Exists(Path.Combine(v, Devices.PLT + ".pmp")) ||
                        File.Exists(Path.Combine(v, Devices.PNG + ".pmp")) ||
                        File.Exists(Path.Combine(v, Devices.PNG2 + ".pmp")) ||
                        File.Exists(Path.Combine(v, Devices.JPG + ".pmp"))))
                        continue;
                    path += v + ";";
                }
                ACadHelper.SetPrinterDescPath(Autodesk.AutoCAD.ApplicationServices.Application.Preferences, path.Trim(new char[] { ';' }));
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error("错误打印配置移除失败1", ex);
            }
        }
        /// <summary>
        /// Adds the work folder to the printer config and description search paths when either
        /// lacks it, comparing upper-cased entries, and then makes sure the device files are
        /// present.
        /// </summary>
        public static void AddPrinterConfigDir()
        {
            try
            {
                Logger.Default.Info("AddPrinterConfigDir");
                string dir = PlotterConfigPath.PlottersWorkPath;
                var path = ACadHelper.GetPrinterConfigPath(Autodesk.AutoCAD.ApplicationServices.Application.Preferences);
                var arr = new List<string>(UtilityHelper.GetNotNullString(path).ToUpper().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                if (!arr.Contains(dir.ToUpper()))
                {
                    // An empty path becomes just the folder. Otherwise the folder is added after
                    // the existing text with outer spaces and semicolons trimmed, so 'C:\A;'
                    // becomes 'C:\A;C:\W'.
                    if (string.IsNullOrEmpty(path))
                        ACadHelper.SetPrinterConfigPath(Autodesk.AutoCAD.ApplicationServices.Application.Preferences, dir);
                    else
                        ACadHelper.SetPrinterConfigPath(Autodesk.AutoCAD.ApplicationServices.Application.Preferences, string.Format("{0};{1}", path.Trim().Trim(new char[] { ';' }), dir));
                }
                path = ACadHelper.GetPrinterDescPath(Autodesk.AutoCAD.ApplicationServices.Application.Preferences);
                arr = new List<string>(UtilityHelper.GetNotNullString(path).ToUpper().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                if (!arr.Contains(dir.ToUpper()))
                {
                    if (string.IsNullOrEmpty(path))
                        ACadHelper.SetPrinterDescPath(Autodesk.AutoCAD.ApplicationServices.Application.Preferences, dir);
                    else
                        ACadHelper.SetPrinterDescPath(Autodesk.AutoCAD.ApplicationServices.Application.Preferences, string.Format("{0};{1}", path.Trim().Trim(new char[] { ';' }), dir));
                }
                CheckPlottersFile();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("打印配置加载失败1", ex);
                // On any failure above, it falls back to InstallManager.AddConfig on the workspace
                // and checks the device files again. A second failure is only logged.
                try
                {
                    InstallManager.AddConfig(PathHelper.Workspace);
                    CheckPlottersFile();
                }
                catch (Exception ex1)
                {
                    Logger.Default.Error("打印配置加载失败2", ex1);
                }
            }
        }
        /// <summary>
        /// Goes straight to the InstallManager route that AddPrinterConfigDir uses only as its
        /// fallback, then checks the device files.
        /// </summary>
        public static void AddPrinterConfigDirWithReg()
        {
            try
            {
                InstallManager.AddConfig(PathHelper.Workspace);
                CheckPlottersFile();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("打印配置加载失败2", ex);
            }
        }
        /// <summary>
        /// For each device, a missing .pmp or .pc3 in the work folder triggers a reset of that
        /// device's pc3 through PlotterConfigHelper. Devices with both files present are left as
        /// they are. There is no try here, so a reset failure propagates to the caller's catch.
        /// </summary>
        static void CheckPlottersFile()
        {
            string path = PlotterConfigPath.PlottersWorkPath;
            //DWF
            if (!File.Exists(Path.Combine(path, Devices.DWF + ".pmp")) ||
                !File.Exists(Path.Combine(path, Devices.DWF + ".pc3")))
            {
                PlotterConfigHelper.ResetPlotterConfig(Devices.DWF + ".pc3");
            }
            //PDF
            if (!File.Exists(Path.Combine(path, Devices.PDF + ".pmp")) ||
                !File.Exists(Path.Combine(path, Devices.PDF + ".pc3")))
            {
                PlotterConfigHelper.ResetPlotterConfig(Devices.PDF + ".pc3");
            }
            //PLT
            if (!File.Exists(Path.Combine(path, Devices.PLT + ".pmp")) ||
                !File.Exists(Path.Combine(path, Devices.PLT + ".pc3")))
            {
                PlotterConfigHelper.ResetPlotterConfig(Devices.PLT + ".pc3");
            }
            //PNG
            if (!File.Exists(Path.Combine(path, Devices.PNG + ".pmp")) ||
                !File.Exists(Path.Combine(path, Devices.PNG + ".pc3")))
            {
                PlotterConfigHelper.ResetPlotterConfig(Devices.PNG + ".pc3");
            }
            //JPG
            if (!File.Exists(Path.Combine(path, Devices.JPG + ".pmp")) ||
                !File.Exists(Path.Combine(path, Devices.JPG + ".pc3")))
            {
                PlotterConfigHelper.ResetPlotterConfig(Devices.JPG + ".pc3");
            }
            //PNG2
            if (System.IO.File.Exists(Path.Combine(PlotterConfigPath.PlottersSourcePath, Devices.PNG2 + ".pc3")))
            {
                if (!File.Exists(Path.Combine(path, Devices.PNG2 + ".pmp")) ||
                    !File.Exists(Path.Combine(path, Devices.PNG2 + ".pc3")))
                {
                    PlotterConfigHelper.ResetPlotterConfig(Devices.PNG2 + ".pc3");
                }
            }
        }
        private static void CheckResetPlotterConfig(string devicesName)
        {
            string path = PlotterConfigPath.PlottersWorkPath;
            string sourcePath = PlotterConfigPath.PlottersSourcePath;
        }
        /// <summary>
        /// Registers the resolver for the embedded interop assemblies and notifies AsyncManager.
        /// Both are in one try, so if adding the handler throws, OnAppStarted is skipped.
        /// </summary>
        void BindAssembly()
        {
            try
            {
                AppDomain.CurrentDomain.AssemblyResolve +=
                       new ResolveEventHandler(CurrentDomain_AssemblyResolve);

                AsyncManager.Instance.OnAppStarted();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("BindAssembly Error", ex);
                new ExceptionAnalyticsItem(ex, "BindAssembly").UploadAsync();
            }
        }
        /// <summary>
        /// Each handler is bound in its own try, so a failure binding one still lets the other be
        /// added.
        /// </summary>
        void BindExceptionHandler()
        {
            try { AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException); }
            catch (Exception ex) { Logger.Default.Error("BindUnhandledException Error", ex); new ExceptionAnalyticsItem(ex, "BindUnhandledException").UploadAsync(); }
            try { System.Windows.Forms.Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException); }
            catch (Exception ex) { Logger.Default.Error("BindThreadException Error", ex); new ExceptionAnalyticsItem(ex, "BindThreadException").UploadAsync(); }
        }
        /// <summary>
        /// Handles exceptions raised on Windows Forms UI threads by logging them and showing the
        /// message in a box. The exception is not rethrown.
        /// </summary>
        void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Logger.Default.Error($"Application_ThreadException Error", e.Exception);
            MessageBox.Show("Thread Exception: " + e.Exception.Message, Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        /// <summary>
        /// ExceptionObject may be null, which gives an empty message. When the runtime reports the
        /// exception as terminating, two boxes in a row tell the user to save, since the process
        /// ends after this handler; otherwise one box shows the message.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string message = e.ExceptionObject == null ? "" : e.ExceptionObject.ToString();
            if (e.IsTerminating)
            {
                Logger.Default.ErrorFormat("CurrentDomain_UnhandledException IsTerminating=true Error:{0}", message);
                MessageBox.Show("Unhandled Exception, Please save your workspace, This application program will exit.\r\n\r\n" + message, Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Error);
                MessageBox.Show("This application program will exit, Please confirm workspase all has been saved.", Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                Logger.Default.ErrorFormat("CurrentDomain_UnhandledException Error:{0}", e.ExceptionObject == null ? "" : e.ExceptionObject.ToString());
                MessageBox.Show("Unhandled Exception: " + message, Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Opens autoupdate.lock in a product folder under the system temp path with
        /// FileShare.None. A second process opening it at the same time gets an IOException and,
        /// through the empty catch, skips the update. The stream is closed only when
        /// AppHelper.AutoUpdate invokes the callback, and the lock is held until then.
        /// </summary>
        static void AutoUpdate()
        {
            try
            {
                var temp = Path.Combine(Path.GetTempPath(), ProductName);
                if (!Directory.Exists(temp))
                {
                    Directory.CreateDirectory(temp);
                }

                string file = Path.Combine(temp, "autoupdate.lock");

                var fs = File.Open(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                AppHelper.AutoUpdate(() =>
                {
                    fs.Close();
                });
            }
            catch
            {
            }
        }
        /// <summary>
        /// Runs only when app.json exists in the app data folder. It walks the subfolders of the
        /// all-users data folder oldest first by last write time and copies each one's frame and
        /// setting files up into the all-users folder with overwrite, so the newest subfolder
        /// holding a given file wins. app.json is deleted in the finally, so the migration is
        /// attempted once even if a copy fails. Failures are uploaded, not logged.
        /// </summary>
        static void UpdateConfig()
        {
            try
            {
                var frame = Path.Combine(PathHelper.AppDataPath, "app.json");
                if (!File.Exists(frame))
                {
                    return;
                }
                try
                {
                    foreach (var dir in new DirectoryInfo(PathHelper.AllUsersDataPath).GetDirectories().OrderBy(p => p.LastWriteTime).ToArray())
                    {
                        var path1 = Path.Combine(dir.FullName, "frame");
                        if (File.Exists(path1))
                        {
                            File.Copy(path1, Path.Combine(PathHelper.AllUsersDataPath, "frame"), true);
                        }

                        var path2 = Path.Combine(dir.FullName, "setting");
                        if (File.Exists(path2))
                        {
                            File.Copy(path2, Path.Combine(PathHelper.AllUsersDataPath, "setting"), true);
                        }
                    }
                }
                finally
                {
                    File.Delete(frame);
                }
            }
            catch (Exception ex)
            {
                new ExceptionAnalyticsItem(ex, "升级配置").UploadAsync();
            }
        }
        /// <summary>
        /// Fills the shared AppHelper fields used later, including AppVersion from this assembly's
        /// version. Reading CommonParameters.Instance touches that singleton during startup without
        /// using the value.
        /// </summary>
        void ConfigPlugins()
        {
            ACadHelper.CreateUiInvoker();
            AppHelper.AppVersion = Assembly.GetAssembly(this.GetType()).GetName().Version;
            AppHelper.ComputerName = SystemInformation.ComputerName;
            AppHelper.Mac = UtilityHelper.GetMacByNetworkInterface();
            var instance = Welnolia.Tormetro.CommonParameters.Instance;
        }
        /// <summary>
        /// Runs through BeginInvoke from the worker thread. The COM menu and the ribbon menu are
        /// built in separate try blocks, so either can fail alone. The login handler is attached
        /// just before the ribbon is built, after BeginLogin was already called on the worker
        /// thread.
        /// </summary>
        void CreatePluginMenu()
        {
            try
            {
                MainMenuController.Instance.ComMenu.Create();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("COM菜单创建失败", ex);
                new ExceptionAnalyticsItem(ex, "COM菜单创建").UploadAsync();
            }
            try
            {
                LoginHelper.Instance.OnLogin += Instance_OnLogin;
                MainMenuController.Instance.RobbinMenu.Create();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("RobbinMenu创建失败", ex);
                new ExceptionAnalyticsItem(ex, "RobbinMenu创建").UploadAsync();
            }
        }

        /// <summary>
        /// The theme update is queued through ACadHelper.BeginInvoke rather than run on whatever
        /// thread raises OnLogin.
        /// </summary>
        void Instance_OnLogin(object sender, EventArgs e)
        {
            ACadHelper.BeginInvoke(() =>
            {
                YCTThemeManager.Instance.update();
            });
        }

        /// <summary>
        /// Answers load requests for four assembly names by loading the DLL bytes from this
        /// assembly's embedded resources. Matching is a case-insensitive StartsWith on the name
        /// plus a comma, so any version, culture or key token of that name matches, but a longer
        /// name that only shares the prefix does not. Any other name, or an error, returns null,
        /// and the runtime continues with its normal load failure.
        /// </summary>
        Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                if (args.Name.StartsWith("Autodesk.AutoCAD.Interop, ", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Default.InfoFormat("加载自带Autodesk.AutoCAD.Interop.dll");
                    // A missing resource makes GetManifestResourceStream return null and the
                    // BinaryReader constructor throw. The catch logs that and returns null.
                    using (var r = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Welnolia.Tormetro.COM.Autodesk.AutoCAD.Interop.dll")))//使用内嵌coms
                    {
                        // The whole stream is read into a byte array and loaded from memory, so
                        // the loaded assembly has no file location.
                        return Assembly.Load(r.ReadBytes((int)r.BaseStream.Length));
                    }
                }
                else if (args.Name.StartsWith("Autodesk.AutoCAD.Interop.Common, ", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Default.InfoFormat("加载自带Autodesk.AutoCAD.Interop.Common.dll");
                    using (var r = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Welnolia.Tormetro.COM.Autodesk.AutoCAD.Interop.Common.dll")))//使用内嵌coms
                    {
                        return Assembly.Load(r.ReadBytes((int)r.BaseStream.Length));
                    }
                }
                else if (args.Name.StartsWith("AcAxDb23res, ", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Default.InfoFormat("加载自带AcAxDb23res.dll");
                    using (var r = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Welnolia.Tormetro.COM.AcAxDb23res.dll")))//使用内嵌coms
                    {
                        return Assembly.Load(r.ReadBytes((int)r.BaseStream.Length));
                    }
                }
                else if (args.Name.StartsWith("AcAxDb24res, ", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Default.InfoFormat("加载自带AcAxDb24res.dll");
                    using (var r = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Welnolia.Tormetro.COM.AcAxDb24res.dll")))//使用内嵌coms
                    {
                        return Assembly.Load(r.ReadBytes((int)r.BaseStream.Length));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("CurrentDomain_AssemblyResolve Error", ex);
                new ExceptionAnalyticsItem(ex, "CurrentDomain_AssemblyResolve").UploadAsync();
            }
            return null;
        }
    }
}
