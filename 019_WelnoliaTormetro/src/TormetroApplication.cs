using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GrxCAD.ApplicationServices;
using GrxCAD.Runtime;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.App;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.License;
using Welnolia.Tormetro.Core.Login;
using Welnolia.Tormetro.Core.Proxy;
using Welnolia.Tormetro.Core.Plotter;
using Welnolia.Tormetro.DotNetPart.Delegates;
using Welnolia.Tormetro.Views.Properties;
using System.Windows.Forms;
using GrxCAD.PlottingServices;
using Welnolia.Tormetro.Core.Install;
using Welnolia.Tormetro.Views;
using Application = GrxCAD.ApplicationServices.Application;

namespace Welnolia.Tormetro
{
    /// <summary>
    /// Entry point that the host drives through IExtensionApplication; all real work is in
    /// Initialize, and Terminate does nothing.
    /// </summary>
    public class TormetroApplication : IExtensionApplication
    {
        /// <summary>
        /// Used for PathHelper's product name and as the folder name under the temp directory that
        /// holds the auto-update lock file.
        /// </summary>
        public const string ProductName = "Tormetro";
        public TormetroApplication()
        {
        }

        void IExtensionApplication.Initialize()
        {
            try
            {
                // Runs first so the AssemblyResolve handler is already registered before any later
                // step needs GrxCAD.Interop and fails to find it.
                BindAssembly();
                BindExceptionHandler();

                PlotterConfigPath.SetOtherCad(PlotterConfigPath.CNS_GSTAR);
                PathHelper.SetProductName(ProductName);
                string workspace = Path.GetDirectoryName(Assembly.GetAssembly(GetType()).Location);
                PathHelper.SetWorkspace(workspace);

                AppHelper.PlugFileName = Assembly.GetAssembly(GetType()).Location;

                Logger.Configure(Path.Combine(PathHelper.Workspace, "log.config"));

                // The finally below logs the version and host info even when a startup step
                // throws; if ConfigPlugins never ran, AppVersion or AcadInfo may be unset, and
                // that logging's own empty catch absorbs the error.
                try
                {
                    LicenseManager.Instance.start();
                    ProxyManager.Instance.Start();
                    AutoUpdate();
                    UpdateConfig();
                    ConfigPlugins();
                    // The thread is a background thread, so it does not keep the process alive.
                    // Exceptions thrown on it are caught inside the lambda and never reach the
                    // catch blocks of Initialize.
                    new Thread(() =>
                    {
                        Boolean isCheckSuccess = false;
                        try
                        {
                            LicenseHelper.CheckCopyright(workspace);
                            isCheckSuccess = true;
                            LoginHelper.Instance.BeginLogin();
                            // Menu creation is handed back through GcadHelper. Its UI invoker was
                            // created in ConfigPlugins, which runs before this thread starts.
                            GcadHelper.BeginInvoke(CreatePluginMenu);
                        }
                        catch (Exception ex)
                        {
                            Logger.Default?.Error("易出图加载失败", ex);
                            Application.ShowAlertDialog($"{Resources.main_menu_name}加载失败，错误原因：\r\n{ex.Message}");
                        }

                        if (isCheckSuccess)
                        {
                            FrameCollection.Instance.ReadFromFile();
                            FrameCollection.Instance.Save();
                        }
                    }) { IsBackground = true }.Start();
                }
                finally
                {
                    try
                    {
                        Logger.Default.InfoFormat("Version:{0}", AppHelper.AppVersion);
                        Logger.Default.InfoFormat("{0}:{1}", AppHelper.AcadInfo.ProductName, AppHelper.AcadInfo.AcadVersion);
                    }
                    catch
                    {

                    }
                }
            }
            catch (AppHelper.License.CopyrightException ex)
            {
                Logger.Default?.Error("易出图加载失败", ex);
                Application.ShowAlertDialog($"{Resources.main_menu_name}加载失败，错误原因：\r\n{ex.Message}");
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Default?.Error("易出图加载失败", ex);
                new ExceptionAnalyticsItem(ex, "易出图加载", true).UploadAsync();
            }
            finally
            {
                // Runs whether Initialize succeeded or failed.
                AnalyticsHeartbeat.Instance.Start();
            }
        }

        void IExtensionApplication.Terminate()
        {
        }

        #region 绑定事件

        void BindAssembly()
        {
            try
            {
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                AsyncManager.Instance.OnAppStarted();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("BindAssembly Error", ex);
                new ExceptionAnalyticsItem(ex, "BindAssembly", false).UploadAsync();
            }
        }

        void BindExceptionHandler()
        {
            try
            {
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            }
            catch (Exception ex)
            {
                Logger.Default.Error("BindUnhandledException Error", ex);
                new ExceptionAnalyticsItem(ex, "BindUnhandledException", false).UploadAsync();
            }
            try
            {
                System.Windows.Forms.Application.ThreadException += Application_ThreadException;
            }
            catch (Exception ex)
            {
                Logger.Default.Error("BindThreadException Error", ex);
                new ExceptionAnalyticsItem(ex, "BindThreadException", false).UploadAsync();
            }
        }

        /// <summary>
        /// Handles exceptions reported through the Windows Forms ThreadException event: it logs
        /// them and shows a message box, with no rethrow.
        /// </summary>
        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Logger.Default.Error("Application_ThreadException Error", e.Exception);
            MessageBox.Show("Thread Exception: " + e.Exception.Message, Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// An empty string stands in when ExceptionObject is null. When the runtime reports
        /// IsTerminating, two dialogs warn the user to save before the process ends. Otherwise one
        /// error dialog is shown.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            String message = e.ExceptionObject == null ? "" : e.ExceptionObject.ToString();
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

        #endregion

        /// <summary>
        /// Opens the lock file with FileShare.None. If another process already holds it, File.Open
        /// throws, the empty catch swallows it, and no update runs. The stream stays open until
        /// AppHelper.AutoUpdate invokes the callback that closes it.
        /// </summary>
        static void AutoUpdate()
        {
            try
            {
                string path = Path.Combine(Path.GetTempPath(), ProductName);
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                string fileName = Path.Combine(path, "autoupdate.lock");
                FileStream fs = File.Open(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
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
        /// Runs only while app.json exists in the per-user data path. It copies frame and setting
        /// files from each subfolder of the all-users path into that path's root, then deletes
        /// app.json.
        /// </summary>
        static void UpdateConfig()
        {
            try
            {
                string userConfigFile = Path.Combine(PathHelper.AppDataPath, "app.json");
                if (!File.Exists(userConfigFile))
                    return;

                try
                {
                    // Folders are visited oldest LastWriteTime first, and File.Copy overwrites. If
                    // folders A (older) and B (newer) both hold a frame file, B's copy is the one
                    // left in the root.
                    foreach (DirectoryInfo di in new DirectoryInfo(PathHelper.AllUsersDataPath).GetDirectories().OrderBy(p => p.LastWriteTime).ToArray())
                    {
                        string frameFile = Path.Combine(di.FullName, "frame");
                        if (File.Exists(frameFile))
                            File.Copy(frameFile, Path.Combine(PathHelper.AllUsersDataPath, "frame"), true);

                        string settingFile = Path.Combine(di.FullName, "setting");
                        if (File.Exists(settingFile))
                            File.Copy(settingFile, Path.Combine(PathHelper.AllUsersDataPath, "setting"), true);
                    }
                }
                finally
                {
                    // In a finally, so app.json is deleted even if a copy fails, and the migration
                    // is not retried on the next load. If the delete itself throws, the outer
                    // catch uploads it.
                    File.Delete(userConfigFile);
                }
            }
            catch (Exception ex)
            {
                new ExceptionAnalyticsItem(ex, "升级配置", false).UploadAsync();
            }
        }

        /// <summary>
        /// Must run on the host thread before the background thread starts, since it creates the UI
        /// invoker and fills the AppHelper values that logging and later code read.
        /// </summary>
        void ConfigPlugins()
        {
            GcadHelper.CreateUiInvoker();
            AppHelper.AcadInfo = CreateAcadInfo();
            AppHelper.AppVersion = Assembly.GetAssembly(GetType()).GetName().Version;
            AppHelper.ComputerName = SystemInformation.ComputerName;
            AppHelper.Mac = UtilityHelper.GetMacByNetworkInterface();

            var common = CommonParameters.Instance;
        }

        /// <summary>
        /// Returns the AcadInfo even if a step throws, with only the fields set before the failure
        /// filled in.
        /// </summary>
        AcadInfo CreateAcadInfo()
        {
            AcadInfo info = new AcadInfo();
            try
            {
                info.ProductName = GetProductName();
                info.Company = CadCompany.Gstar;
                info.AcadVersion = Application.Version.ToString();
                // IntPtr.Size is 8 in a 64-bit process, giving "x64", and 4 otherwise, giving
                // "x86".
                info.AcadBit = IntPtr.Size == 8 ? "x64" : "x86";
                info.Screens = Screen.AllScreens;
                info.SystemVersion = Environment.OSVersion.ToString();

                // These are delegates, so the printer paths are read from the host's current
                // Preferences on each call, not fixed at startup.
                info.PrinterConfigDir = () =>
                {
                    return GcadHelper.GetPrinterConfigPath(Application.Preferences);
                };

                info.PrinterDescDir = () =>
                {
                    return GcadHelper.GetPrinterDescPath(Application.Preferences);
                };

                info.PrinterStyleSheetDir = () =>
                {
                    return GcadHelper.GetPrinterStyleSheetPath(Application.Preferences);
                };

                info.RefreshPlotterConfig = () =>
                {
                    PlotConfigManager.RefreshList(RefreshCode.All);
                };

                info.CadSetupPath = System.Windows.Forms.Application.StartupPath;
                info.RVersion = System.Windows.Forms.Application.ProductVersion;
            }
            catch (Exception ex)
            {
                Logger.Default.Error("CreateAcadInfo Error", ex);
                new ExceptionAnalyticsItem(ex, "CreateAcadInfo", false).UploadAsync();
            }
            return info;
        }

        /// <summary>
        /// Looks for a product name in glm.conf in the host's startup folder. If that file does not
        /// exist, it tries load.rul in the parent folder instead. A glm.conf that exists but yields
        /// no name does not fall back to load.rul. Any read or parse error is swallowed, and the
        /// result falls through to "GstarCAD".
        /// </summary>
        String GetProductName()
        {
            string glmconfFile = Path.Combine(System.Windows.Forms.Application.StartupPath, "glm.conf");

            if (File.Exists(glmconfFile))
            {
                try
                {
                    var gc = File.ReadAllText(glmconfFile).DeserializeObject<GlmConf>();
                    // A blank or whitespace SoftwareName is treated as absent.
                    if (gc != null && !string.IsNullOrWhiteSpace(gc.ProductSettings.SoftwareName))
                    {
                        return gc.ProductSettings.SoftwareName;
                    }
                }
                catch
                {

                }
            }
            else
            {
                try
                {
                    glmconfFile = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.StartupPath), "load.rul");

                    if (File.Exists(glmconfFile))
                    {
                        String txt = File.ReadAllText(glmconfFile);
                        int i = txt.IndexOf("<Reg Platform=\"");
                        if (i >= 0)
                        {
                            // 15 is the length of the searched prefix, so start points just past
                            // its closing quote. For text containing <Reg Platform="ABC\x, start
                            // lands on 'A', j on the backslash, and "ABC" is returned.
                            int start = i + 15;
                            int j = txt.IndexOf("\\", start);
                            // Requiring j > start rejects an empty name, where the backslash comes
                            // right after the quote.
                            if (j > start)
                            {
                                return txt.Substring(start, j - start);
                            }
                        }
                    }
                }
                catch
                {

                }
            }
            return "GstarCAD";
        }

        /// <summary>
        /// Failures are logged and uploaded, not rethrown, so a missing menu does not stop frame
        /// loading on the background thread.
        /// </summary>
        static void CreatePluginMenu()
        {
            try
            {
                MainMenuController.Instance.ComMenu.Create();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("COM菜单创建失败", ex);
                new ExceptionAnalyticsItem(ex, "COM菜单创建", false).UploadAsync();
            }
        }

        /// <summary>
        /// Shared by all resolve calls. Once set, later requests for GrxCAD.Interop return this
        /// instance without reading the resource again.
        /// </summary>
        private static Assembly _interopAssembly;

        /// <summary>
        /// Handles only names starting with "GrxCAD.Interop, ". It returns null for all other
        /// names, so the runtime's normal resolution failure applies to them.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                if (args.Name.StartsWith("GrxCAD.Interop, ", StringComparison.OrdinalIgnoreCase))
                {
                    if (_interopAssembly != null)
                        return _interopAssembly;
                    Logger.Default.InfoFormat("加载自带GrxCAD.Interop.dll");
                    // If the manifest resource is absent, GetManifestResourceStream returns null
                    // and the BinaryReader constructor throws. The catch then logs it, and the
                    // method returns null.
                    using (BinaryReader reader = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Welnolia.Tormetro.COM.GrxCAD.Interop.dll")))
                    {
                        // When two threads race here, each may load the bytes, but CompareExchange
                        // stores only the first result. Both return that same stored assembly.
                        Interlocked.CompareExchange(ref _interopAssembly, Assembly.Load(reader.ReadBytes((int)reader.BaseStream.Length)), null);
                        return _interopAssembly;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("CurrentDomain_AssemblyResolve Error", ex);
                new ExceptionAnalyticsItem(ex, "CurrentDomain_AssemblyResolve", false).UploadAsync();
            }
            return null;
        }
    }
}
