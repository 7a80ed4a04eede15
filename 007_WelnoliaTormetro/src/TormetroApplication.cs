using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using EvnoTec.ZaldeLix.Runtime;
using EvnoTec.ZaldeLix.Windows;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.PlottingServices;
using Welnolia.Tormetro.Core.App;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Plotter;
using Welnolia.Tormetro.Core.Install;
using Welnolia.Tormetro.Core.Login;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.License;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Proxy;
using Welnolia.Tormetro.Views.Properties;
using Application = EvnoTec.ZaldeLix.ApplicationServices.Application;
using Exception = System.Exception;

namespace Welnolia.Tormetro
{
    /// <summary>
    /// The host calls into this class through IExtensionApplication. All setup happens in
    /// Initialize, and Terminate does nothing.
    /// </summary>
    public class TormetroApplication : IExtensionApplication
    {
        /// <summary>
        /// Passed to PathHelper.SetProductName and also used as the folder name under the temp path
        /// that holds the update lock file.
        /// </summary>
        public const string ProductName = "Tormetro";

        #region IExtensionApplication 成员

        public TormetroApplication()
        {
        }

        /// <summary>
        /// Order matters here. The resolver and the exception handlers are bound first, so later
        /// steps that need embedded assemblies or that throw are covered. The workspace is set
        /// before Logger.Configure reads log.config from it. ConfigPlugins creates the UI invoker
        /// before the license thread queues CreatePluginMenu.
        /// </summary>
        void IExtensionApplication.Initialize()
        {
            //避免偶然第三方DLL的Exception带来词应用程序崩溃，遂添加异常捕获，直接提示异常，不至于闪退。
            try
            {
                BindAssembly();
                BindExceptionHandler();

                PlotterConfigPath.SetOtherCad(PlotterConfigPath.CNS_ZW);

                PathHelper.SetProductName(ProductName);

                // The workspace is the folder that holds this plugin assembly; for example,
                // D:\p\a.dll gives D:\p.
                string workspace = Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(GetType()).Location);
                PathHelper.SetWorkspace(workspace);
                AppHelper.PlugFileName = System.Reflection.Assembly.GetAssembly(GetType()).Location;
                Logger.Configure(Path.Combine(PathHelper.Workspace, "log.config"));

                // The inner finally logs the plugin and host versions even when a step below
                // throws, before the outer catch blocks handle that exception.
                try
                {
                    try
                    {
                        // A ProductVersion of "22.0.1" parses to Major 22 and sets IsZW2022Up,
                        // while "21.5" leaves it unchanged. A string that fails to parse is
                        // ignored by the empty catch.
                        System.Version ver = new System.Version(System.Windows.Forms.Application.ProductVersion);
                        if (ver.Major >= 22)
                            AppHelper.IsZW2022Up = true;
                    }
                    catch {}

                    LicenseManager.Instance.start();
                    ProxyManager.Instance.Start();

                    // CreateAcadInfo catches its own exceptions and returns whatever fields it
                    // managed to fill, so the version logging in the finally below can still read
                    // it.
                    AppHelper.AcadInfo = CreateAcadInfo();
                    // AutoUpdate and UpdateConfig both swallow their own errors, so neither can
                    // stop the plugin from loading.
                    AutoUpdate();
                    UpdateConfig();
                    ConfigPlugins();

                    // This work runs off the UI thread, so every UI action it takes is queued with
                    // CyvovelHelper.BeginInvoke. Exceptions thrown here never reach the catch
                    // blocks of Initialize; they are logged and shown in an alert instead.
                    Thread licenseThread = new Thread(() =>
                    {
                        // Becomes true only once CheckCopyright returns without throwing. The
                        // frame collection is therefore still read and saved even if BeginLogin or
                        // the menu queuing fails afterwards.
                        bool initSecc = false;
                        try
                        {
                            LicenseHelper.CheckCopyright(workspace);
                            initSecc = true;

                            LoginHelper.Instance.BeginLogin();
                            CyvovelHelper.BeginInvoke(new System.Action(CreatePluginMenu));//CreatePluginMenu需要在CreateUiInvoker(具体在ConfigPlugins里)之后
                        }
                        catch (Exception ex)
                        {
                            if (Logger.Default != null)
                                Logger.Default.Error("易出图加载失败", ex);
                            string alertMessage = string.Format("{0}加载失败，错误原因：\r\n{1}", Resources.main_menu_name, ex.Message);
                            CyvovelHelper.BeginInvoke(new System.Action(() => Application.ShowAlertDialog(alertMessage)));
                        }
                        if (initSecc)//在此处添加，是因为需要等License验证通过LicensedFeatures才能赋值 
                        {
                            FrameCollection.Instance.ReadFromFile();
                            FrameCollection.Instance.Save();//主要是向工作空间中同步Frame文件
                        }
                    });
                    // Marked as background so this thread does not keep the process alive when the
                    // host exits.
                    licenseThread.IsBackground = true;
                    licenseThread.Start();
                }
                finally
                {
                    try
                    {
                        // The empty catch keeps a failure while logging from replacing an
                        // exception already propagating from the try above.
                        Logger.Default.InfoFormat("Version:{0}", AppHelper.AppVersion);
                        Logger.Default.InfoFormat("{0}:{1}", AppHelper.AcadInfo.ProductName, AppHelper.AcadInfo.AcadVersion);
                    }
                    catch {}
                }
            }
            catch (LicenseHelper.License.CopyrightException ex_copyright)
            {
                if (Logger.Default != null)
                    Logger.Default.Error("易出图加载失败", ex_copyright);
                Application.ShowAlertDialog(string.Format("{0}加载失败，错误原因：\r\n{1}", Resources.main_menu_name, ex_copyright.Message));
                throw new Exception(ex_copyright.Message);
            }
            catch (Exception ex)
            {
                // Any other exception is logged, reported asynchronously and then swallowed, so
                // the host continues with the plugin only partly set up.
                if (Logger.Default != null)
                    Logger.Default.Error("易出图加载失败", ex);
                //异常分析,加载失败
                new ExceptionAnalyticsItem(ex, "易出图加载", true).UploadAsync();
            }
            finally
            {
                AnalyticsHeartbeat.Instance.Start();
            }
        }

        /// <summary>
        /// Nothing is released here; the resolver and exception handlers stay attached for the life
        /// of the AppDomain.
        /// </summary>
        void IExtensionApplication.Terminate()
        {
        }
        #endregion

        #region bind exception and assembly
        
        /// <summary>
        /// AssemblyResolve must be hooked before any code touches types from the embedded interop
        /// assemblies. A failure here is logged and reported but does not stop Initialize.
        /// </summary>
        private void BindAssembly()
        {
            try
            {
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                AsyncManager.Instance.OnAppStarted();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("BindAssembly Error", ex);
                //异常分析,
                new ExceptionAnalyticsItem(ex, "BindAssembly", false).UploadAsync();
            }
        }

        /// <summary>
        /// Each handler is bound in its own try block, so a failure to attach one still lets the
        /// other attach.
        /// </summary>
        private void BindExceptionHandler()
        {
            try
            {
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;//UnhandledExceptionEventHandler
            }
            catch (Exception ex)
            {
                Logger.Default.Error("BindUnhandledException Error", ex);
                //异常分析
                new ExceptionAnalyticsItem(ex, "BindUnhandledException", false).UploadAsync();
            }
            try
            {
                System.Windows.Forms.Application.ThreadException += Application_ThreadException;//ThreadExceptionEventHandler
            }
            catch (Exception ex)
            {
                Logger.Default.Error("BindThreadException Error", ex);
                //异常分析
                new ExceptionAnalyticsItem(ex, "BindThreadException", false).UploadAsync();
            }
        }

        /// <summary>
        /// Reports Windows Forms thread exceptions with an error dialog; handling the event this
        /// way lets the host keep running instead of ending.
        /// </summary>
        void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Logger.Default.Error("Application_ThreadException Error", e.Exception);
            MessageBox.Show("Thread Exception: " + e.Exception.Message, Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// When IsTerminating is true the runtime ends the process after this handler returns, so
        /// two dialogs in a row warn the user to save. Otherwise a single dialog shows the error. A
        /// null ExceptionObject is shown as an empty string.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string error = e.ExceptionObject == null ? "" : e.ExceptionObject.ToString();
            if (e.IsTerminating)
            {
                Logger.Default.ErrorFormat("CurrentDomain_UnhandledException IsTerminating=true Error:{0}", error);
                MessageBox.Show("Unhandled Exception, Please save your workspace, This application program will exit.\r\n\r\n" + error, Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Error);
                MessageBox.Show("This application program will exit, Please confirm workspase all has been saved.", Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                Logger.Default.ErrorFormat("CurrentDomain_UnhandledException Error:{0}", e.ExceptionObject == null ? "" : e.ExceptionObject.ToString());
                MessageBox.Show("Unhandled Exception: " + error, Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region 升级Auto Update

        /// <summary>
        /// Opens autoupdate.lock in the temp product folder with FileShare.None, so only one
        /// process can hold it at a time. If another process already holds the file, File.Open
        /// throws and the update is skipped silently.
        /// </summary>
        private static void AutoUpdate()
        {
            try
            {
                //更新目录
                var updatetemp = Path.Combine(Path.GetTempPath(), ProductName);
                if (!Directory.Exists(updatetemp))
                {
                    Directory.CreateDirectory(updatetemp);
                }
                //检查是否已更新的目录
                string lockFile = Path.Combine(updatetemp, "autoupdate.lock");
                FileStream fs = File.Open(lockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);

                // The lock stream stays open until AppHelper.AutoUpdate invokes this callback,
                // which is the only place it is closed.
                AppHelper.AutoUpdate(new System.Action(() =>
                {
                    fs.Close();
                }));
            }
            catch
            {
                //更新出错多半是文件不存在，并不影响插件初始化，所以在此忽略掉
            }
        }

        /// <summary>
        /// app.json under AppDataPath acts as a marker. When it exists, the frame and setting files
        /// from each subfolder of AllUsersDataPath are copied into its root, and the marker is then
        /// deleted, so the merge runs once for each marker.
        /// </summary>
        private static void UpdateConfig()
        {
            try
            {
                //得到版本更新锁定文件
                string lockFile = Path.Combine(PathHelper.AppDataPath, @"app.json");

                //更新过就进行文件同步，否则就不用更新了
                if (!File.Exists(lockFile))
                {
                    return;
                }

                try
                {
                    //根据修改时间来确定同步所有用户文件的次序，因为不是必须从有两个新旧相同的文件得到数据的需求，所以按修改时间排序后，后面的文件会自动覆盖前面的，少一次判断和循环
                    DirectoryInfo[] dirs = new DirectoryInfo(PathHelper.AllUsersDataPath).GetDirectories().OrderBy(p => p.LastWriteTime).ToArray();

                    //在全用户相关的文件夹下进行配置文件同步
                    foreach (var dir in dirs)
                    {
                        //复制框架文件，最新的会覆盖旧的
                        var framefile = Path.Combine(dir.FullName, "frame");
                        if (File.Exists(framefile))
                        {
                            File.Copy(framefile, Path.Combine(PathHelper.AllUsersDataPath, "frame"), true);
                        }

                        var settin = Path.Combine(dir.FullName, "setting");
                        if (File.Exists(settin))
                        {
                            File.Copy(settin, Path.Combine(PathHelper.AllUsersDataPath, "setting"), true);
                        }
                    }

                }
                finally
                {
                    //文件拷贝操作遍历完后删除锁定文件
                    File.Delete(lockFile);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as AllUsersDataPath not existing, is reported and ignored; the
                // finally above has already removed the marker.
                new ExceptionAnalyticsItem(ex, "升级配置", false).UploadAsync();
            }
        }
        #endregion

        /// <summary>
        /// CreateUiInvoker runs before the license thread starts, and the queued CreatePluginMenu
        /// call depends on it. The AppHelper fields set here are filled on the calling thread
        /// during load.
        /// </summary>
        private void ConfigPlugins()
        {
            CyvovelHelper.CreateUiInvoker();

            AppHelper.AppVersion = System.Reflection.Assembly.GetAssembly(GetType()).GetName().Version;
            AppHelper.ComputerName = SystemInformation.ComputerName;
            AppHelper.Mac = UtilityHelper.GetMacByNetworkInterface();
            // The value is discarded; reading CommonParameters.Instance only makes any creation
            // work it does happen at load time.
            var init = CommonParameters.Instance;
        }

        /// <summary>
        /// Fills the fields in order inside one try block. If a step throws, the fields after it
        /// stay unset, and the partly filled object is still returned.
        /// </summary>
        private AcadInfo CreateAcadInfo()
        {
            AcadInfo acadInfo = new AcadInfo();

            try
            {
                acadInfo.Company = CadCompany.ZWCAD;
                acadInfo.AcadVersion = Application.Version.ToString();
                // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one.
                acadInfo.AcadBit = IntPtr.Size == 8 ? "x64" : "x86";
                acadInfo.Screens = Screen.AllScreens;
                acadInfo.SystemVersion = Environment.OSVersion.ToString();
                // 取CAD配置所在路径，因为命令行需要它
                acadInfo.PrinterConfigDir = () =>
                {
                    return CyvovelHelper.GetPrinterConfigPath(Application.Preferences);
                };
                acadInfo.PrinterDescDir = () =>
                {
                    return CyvovelHelper.GetPrinterDescPath(Application.Preferences);
                };
                acadInfo.PrinterStyleSheetDir = () =>
                {
                    return CyvovelHelper.GetPrinterStyleSheetPath(Application.Preferences);
                };
                acadInfo.RefreshPlotterConfig = () =>
                {
                    PlotConfigManager.RefreshList(RefreshCode.All);
                };
                acadInfo.CadSetupPath = System.Windows.Forms.Application.StartupPath;
                acadInfo.RVersion = System.Windows.Forms.Application.ProductVersion;//没有CAD R版本的获取方式
                #region Get Version RealName
                // The product name and language come from the ini file in the host's startup
                // folder, and each ReadIni call supplies a default for its key. The LocaleId value
                // is then used as the key looked up in the LocaleIdLangName section.
                string inixPath = Path.Combine(acadInfo.CadSetupPath, "ZWCAD.ini");
                acadInfo.ProductName = UtilityHelper.ReadIni("Product", "ProductName", "ZWCAD", inixPath);
                string lang = UtilityHelper.ReadIni("Product","LocaleId","2052", inixPath);
                acadInfo.Lang = UtilityHelper.ReadIni("LocaleIdLangName",lang, "zh-CN", inixPath);

                #endregion
            }
            catch (Exception ex)
            {
                Logger.Default.Error("CreateAcadInfo Error", ex);
                //异常分析
                new ExceptionAnalyticsItem(ex, "CreateAcadInfo", false).UploadAsync();
            }
            return acadInfo;
        }

        #region 生成ComManager的功能菜单
        /// <summary>
        /// comManager的工具栏菜单
        /// </summary>
        private static void CreatePluginMenu()
        {
            // The two menus are built in separate try blocks, so a failure creating the COM menu
            // still lets the ribbon menu be created.
            try
            {
                MainMenuController.Instance.ComMenu.Create();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("COM菜单创建失败", ex);
                //异常分析,
                new ExceptionAnalyticsItem(ex, "COM菜单创建", false).UploadAsync();
            }

            try
            {
                MainMenuController.Instance.RobbinMenu.Create();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("RobbinMenu创建失败", ex);
                //异常分析,
                new ExceptionAnalyticsItem(ex, "RobbinMenu创建", false).UploadAsync();
            }
        }
        #endregion

        #region 自动加载指定路径下组件
        /// <summary>
        /// These fields cache the three embedded assemblies. Interlocked.CompareExchange stores
        /// only the first instance loaded, so every later resolve of a name returns that same
        /// instance.
        /// </summary>
        private static System.Reflection.Assembly _interopZwcadAssembly, _zwcadInteropAssembly, _zwcadInteropCommonAssembly;

        /// <summary>
        /// 自动加载指定路径的组件
        /// 1：注入域事件AssemblyResolve
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Any name not matched below falls through to return null, which tells the runtime
            // this handler did not resolve it.
            try
            {
                // The trailing ", " matches only this exact simple name. Without it,
                // "EvnoTec.ZwCAD.Interop" would also catch "EvnoTec.ZwCAD.Interop.Common".
                if (args.Name.StartsWith("Interop.ZWCAD, ", StringComparison.OrdinalIgnoreCase))
                {
                    if (_interopZwcadAssembly != null)
                        return _interopZwcadAssembly;
                    Logger.Default.InfoFormat("加载自带Interop.ZWCAD.dll");
                    // The whole resource is read into a byte array and loaded from memory. If two
                    // threads race here, both may load a copy, but only the first one stored is
                    // returned. A missing resource makes BinaryReader throw, and the catch below
                    // turns that into a null result.
                    using(var sr = new BinaryReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Welnolia.Tormetro.COM.Interop.ZWCAD.dll")))
                        Interlocked.CompareExchange(ref _interopZwcadAssembly, System.Reflection.Assembly.Load(sr.ReadBytes((int)sr.BaseStream.Length)), null);
                    return _interopZwcadAssembly;
                }
                // Same pattern as above; the trailing ", " keeps this branch from matching the
                // Common assembly handled next.
                if (args.Name.StartsWith("EvnoTec.ZwCAD.Interop, ", StringComparison.OrdinalIgnoreCase))
                {
                    if (_zwcadInteropAssembly != null)
                        return _zwcadInteropAssembly;
                    Logger.Default.InfoFormat("加载自带ZwSoft.ZwCAD.Interop.dll");
                    using (var sr = new BinaryReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Welnolia.Tormetro.COM.EvnoTec.ZwCAD.Interop.dll")))
                        Interlocked.CompareExchange(ref _zwcadInteropAssembly, System.Reflection.Assembly.Load(sr.ReadBytes((int)sr.BaseStream.Length)), null);
                    return _zwcadInteropAssembly;
                }
                // Same pattern, served from its own resource and cached in its own field.
                if (args.Name.StartsWith("EvnoTec.ZwCAD.Interop.Common, ", StringComparison.OrdinalIgnoreCase))
                {
                    if (_zwcadInteropCommonAssembly != null)
                        return _zwcadInteropCommonAssembly;
                    Logger.Default.InfoFormat("加载自带ZwSoft.ZwCAD.Interop.Common.dll");
                    using (var sr = new BinaryReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Welnolia.Tormetro.COM.EvnoTec.ZwCAD.Interop.Common.dll")))
                        Interlocked.CompareExchange(ref _zwcadInteropCommonAssembly, System.Reflection.Assembly.Load(sr.ReadBytes((int)sr.BaseStream.Length)), null);
                    return _zwcadInteropCommonAssembly;
                }
            }
            catch (Exception ex)
            {
                // A failed load is logged and reported, and null is returned so the runtime
                // reports the assembly as not found.
                Logger.Default.Error("CurrentDomain_AssemblyResolve Error", ex);
                //异常分析
                new ExceptionAnalyticsItem(ex, "CurrentDomain_AssemblyResolve", false).UploadAsync();
            }

            return null;
        }
        #endregion
    }
}
