/*
 * Runs the updater's main window and, from the parsed launch settings, picks one flow: a settings
 * dialog, an automatic or manual update check, an install, or a restart that rebuilds saved state.
 * The constructor runs InitWindow first. InitWindow restores or loads state, may relaunch the
 * program elevated with "/newSelf 1" and close itself, checks the parameters and wires the panels'
 * events; only after that does Init or the settings dialog run. Named mutexes, built from the
 * plug-in name or the year, stop a second instance of the same flow from going on. CheckConnection
 * queries every product index, trims the result and switches the checking, update and download
 * panels on the UI thread, retrying in the background while the server is not found.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Text;
using ZwUpdateHost.Model;
using static ZwUpdateHost.Model.Service;
using ZwUpdateHost.View;

using Microsoft.Win32;

namespace ZwUpdateHost {
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window {
        /// <summary>
        /// Each mutex is created already owned and stored in a field, so the window keeps a
        /// reference to its named mutex for as long as the window lives; the update mutex is never
        /// set on the restart path.
        /// </summary>
        Mutex updateMutex = null;
        Mutex configMutex = null;
        /// <summary>
        /// Maps a year string taken from LocalConfig.Year to an uninstall subkey name; only
        /// InNortaVelEnv reads it.
        /// </summary>
        public Dictionary<string, string> NORTAVELGuid = new Dictionary<string, string> {
            { "2024", "{48395E65-A012-0000-A001-E52B17487B00}" }, // nortavel 2024
            { "2025", "{82434F95-A012-0000-A001-7E20F67BFF3C}" },
            { "2026", "{CBC94276-A012-0000-A001-255782FFDEE0}" },
            { "2027", "{D7163CDC-A012-0000-A001-2B6CF6F68D09}" },
            { "2028", "{ED2E3E37-A012-0000-A001-D41FDDB09373}" },
        };

        /// <summary>
        /// Counts background re-checks after ServerNotFound; CheckConnection stops retrying once
        /// this passes 10.
        /// </summary>
        private int RedetectCount = 0;

        /// <summary>
        /// InitWindow has already called Close before it returns false, so the constructor only
        /// logs and stops; any exception from either step also closes the window.
        /// </summary>
        public MainWindow() {
            try {
                Logger.Log("ZwUpdHost.exe start");
                if(!InitWindow()) {
                    Logger.Log("InitWindow error");
                    return;
                }

                // Config mode shows only the settings dialog, modally, and never reaches Init. A
                // false result from CheckConfigAlreadyExist means another process already holds
                // the "<year>_config" mutex, so this instance closes.
                if(LocalConfig.Instance.Mode == LocalConfig.ModeType.Config) {
                    if(!CheckConfigAlreadyExist()) {
                        base.Close();
                    }
                    else {
                        SettingDialog s = new SettingDialog();
                        s.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        s.Topmost = true;
                        s.ShowDialog();
                    }
                }
                else {
                    Init();
                }
            }
            catch(Exception ex) {
                Logger.Log(ex.ToString());
                base.Close();
                return;
            }
        }

        /// <summary>
        /// Runs once: it clears the Topmost set in the Loaded handler and unsubscribes itself, so
        /// the window opens on top and then behaves like a normal window after the user first
        /// switches away.
        /// </summary>
        private void OnFirstDeactivated(object sender, EventArgs e) {
            Topmost = false;
            Deactivated -= OnFirstDeactivated;
        }

        /// <summary>
        /// Returns true only when the window is built and wired; each false path calls Close before
        /// returning, and the constructor relies on that.
        /// </summary>
        private bool InitWindow() {
            Logger.Log("InitWindow begin");
            LocalConfig LocalCfg = LocalConfig.Instance;

            // restart
            if(LocalCfg.IsRestart) {
                Logger.Log("InitWindow Deserialize");
                if(!Deserialize()) {
                    Logger.Log("InitWindow Deserialize error");
                    base.Close();
                    return false;
                }

                Logger.Log("InitWindow init pipe");
                // The local is never used; reading the singleton's Instance property is the whole
                // step.
                ServerPipeManager serverPip = ServerPipeManager.Instance;
            }
            // install
            else if(LocalCfg.IsInstall) {
                Logger.Log("InitWindow GetInstallInfo");
                // On failure the automatic-install registry entry is cleared as well, before
                // closing.
                if(!GetInstallInfo()) {
                    Logger.Log("InitWindow GetInstallInfo error");
                    UpdateConfig.Instance.clearAutoInstallReg();
                    base.Close();
                    return false;
                }

                // The first, non-elevated launch relaunches an executable with "runas" and exits.
                // The relaunch carries "/newSelf 1", so the second instance skips this block.
                if(!LocalCfg.IsNewSelf) {
                    ProcessStartInfo pinfo = new ProcessStartInfo();
                    string cmdPar = string.Empty;

                    // Prefers an updated copy of the host: an entry flagged BUpdHost whose
                    // DestinationPath exists is launched in place of this executable.
                    foreach(KeyValuePair<string, UpdateInfo> kvp in UpdateConfig.Instance.UpdataInfoDictionary) {
                        if(kvp.Value.BUpdHost) {
                            // 命令行 new selef
                            Logger.Log("InitWindow should start new ZwUpdHost");

                            if(File.Exists(kvp.Value.DestinationPath)) {
                                // Element 0 of the command-line args is the program itself, so
                                // only the real arguments are forwarded. For example args "/a x"
                                // become "/a x /newSelf 1".
                                string[] cmdPars = Environment.GetCommandLineArgs();
                                string[] ps2 = cmdPars.Skip(1).ToArray();
                                cmdPar = string.Join(" ", ps2);
                                cmdPar += " /newSelf 1";

                                Logger.Log($"InitWindow new ZwUpdHost cmdPar: {cmdPar}");

                                pinfo.FileName = kvp.Value.DestinationPath;
                                pinfo.UseShellExecute = true;
                                pinfo.Arguments = cmdPar;
                                pinfo.Verb = "runas";

                                try {
                                    Logger.Log("InitWindow begin start " + pinfo.FileName);
                                    // A successful start hands the flow to the new process, so
                                    // this window closes and InitWindow returns false.
                                    if(Process.Start(pinfo) != null) {
                                        Logger.Log("InitWindow start " + pinfo.FileName + " success");
                                        base.Close();
                                        return false;
                                    }
                                }
                                catch(System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223) {
                                    Logger.Log("InitWindow start " + pinfo.FileName + " exception: " + ex.Message);
                                    base.Close();
                                    return false;
                                }
                                catch(Exception ex) {
                                    // cmdPar has already been set at this point, so after this
                                    // failure the fallback below that relaunches this executable
                                    // is skipped and execution goes on to the parameter check.
                                    Logger.Log("InitWindow start " + pinfo.FileName + " exception: " + ex.Message);
                                }
                            }
                        }
                    }

                    // An empty cmdPar means no flagged entry with an existing file was found, so
                    // the running assembly's own path is relaunched elevated with the same
                    // arguments.
                    if(string.IsNullOrEmpty(cmdPar)) {
                        string[] cmdPars = Environment.GetCommandLineArgs();
                        string[] ps2 = cmdPars.Skip(1).ToArray();
                        cmdPar = string.Join(" ", ps2);
                        cmdPar += " /newSelf 1";

                        Logger.Log($"InitWindow new ZwUpdHost cmdPar: {cmdPar}");

                        string partPath = Assembly.GetExecutingAssembly().Location;
                        pinfo.FileName = partPath;
                        pinfo.UseShellExecute = true;
                        pinfo.Arguments = cmdPar;
                        pinfo.Verb = "runas";

                        try {
                            Logger.Log("InitWindow begin start " + pinfo.FileName);
                            if(Process.Start(pinfo) != null) {
                                Logger.Log("InitWindow start " + pinfo.FileName + " success");
                                base.Close();
                                return false;
                            }
                        }
                        catch(System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223) {
                            Logger.Log("InitWindow start " + pinfo.FileName + " exception: " + ex.Message);
                            base.Close();
                            return false;
                        }
                        catch(Exception ex) {
                            Logger.Log("InitWindow start " + pinfo.FileName + " exception: " + ex.Message);
                        }
                    }
                }
            }
            else {
                Logger.Log("InitWindow init pipe");
                ServerPipeManager serverPip = ServerPipeManager.Instance;
            }

            // Every branch that did not close or relaunch reaches this check, so the restart and
            // install paths are validated here too.
            if(!CheckCommandLineParam()) {
                Logger.Log("InitWindow CheckCommandLineParam error");
                base.Close();
                return false;
            }

            // The language dictionary is moved into place before InitializeComponent, so the
            // controls look up the requested language's resources when they are built.
            Updatelanguage(LocalCfg.Language);
            InitializeComponent();
            Loaded += (s, e) => {
                Topmost = true;
                Deactivated += OnFirstDeactivated;
            };

            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The window starts hidden; Init, Restart or the settings flow decide later whether to
            // show it.
            Visibility = Visibility.Hidden;

            // Each handler is removed before it is added, so calling this setup more than once
            // still leaves a single subscription. StartUpdate then reaches both this window's
            // handler and the download view model's handler.
            UpdateControl.StartUpdate -= StartUpdateEventHandler;
            UpdateControl.StartUpdate += StartUpdateEventHandler;

            DownloadControlViewModel downloadControlViewModel = (DownloadControlViewModel)DownloadControl.DataContext;
            UpdateControl.StartUpdate -= downloadControlViewModel.StartUpdateEventHandler;
            UpdateControl.StartUpdate += downloadControlViewModel.StartUpdateEventHandler;
            downloadControlViewModel.DownloadFailedEvent -= DownloadFailedEventHandler;
            downloadControlViewModel.DownloadFailedEvent += DownloadFailedEventHandler;

            // 160 is the height of the checking state; Init raises it to 211 for an install and
            // CheckConnection to 260 when an update is found.
            Height = 160;
            CheckingControl.Width = Width;
            Logger.Log("InitWindow end");
            return true;
        }

        // vertify command line param
        private bool CheckCommandLineParam() {
            LocalConfig LocalCfg = LocalConfig.Instance;
            if(LocalCfg == null) {
                return false;
            }

            if(!string.IsNullOrEmpty(LocalCfg.PlugIn)) {
                if(string.IsNullOrEmpty(LocalCfg.Language) || string.IsNullOrEmpty(LocalCfg.Platform)) {
                    return false;
                }

                if(LocalCfg.Mode == LocalConfig.ModeType.None) {
                    return false;
                }
            }

            if(string.IsNullOrEmpty(LocalCfg.PlugIn)) {
                if(string.IsNullOrEmpty(LocalCfg.Company) ||
                   string.IsNullOrEmpty(LocalCfg.Product) ||
                   string.IsNullOrEmpty(LocalCfg.Language) ||
                   string.IsNullOrEmpty(LocalCfg.Year) ||
                   string.IsNullOrEmpty(LocalCfg.Platform) ||
                   string.IsNullOrEmpty(LocalCfg.Version)) {
                    return false;
                }

                if(LocalCfg.Mode == LocalConfig.ModeType.None) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Swaps the update panel for the download panel when the update starts; the download view
        /// model's own handler does the download work.
        /// </summary>
        private void StartUpdateEventHandler(object obj) {
            UpdateControl.Visibility = Visibility.Hidden;
            DownloadControl.Visibility = Visibility.Visible;
        }

        private void DownloadFailedEventHandler(object obj) {
            // Dispatcher.Invoke runs the swap on the window's thread, so this handler works from
            // whichever thread raises the event. It returns to the checking panel and shows the
            // download-error text in place of the progress indicator.
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(
               delegate {
                DownloadControl.Visibility = Visibility.Hidden;
                CheckingControl.Visibility = Visibility.Visible;

                CheckingControlViewModel checking = (CheckingControlViewModel)CheckingControl.DataContext;
                checking.SwitchcheckInfo(CheckState.DownLoadError);
                checking.CheckVisible = System.Windows.Visibility.Hidden;
                checking.CheckInfoVisible = System.Windows.Visibility.Visible;
            }));
        }

        /// <summary>
        /// Finds the merged dictionary whose Source is "Resource/&lt;lang&gt;.xaml", for example
        /// "Resource/xx.xaml" for "xx", then removes it and adds it again so it becomes the last
        /// merged dictionary. In WPF the last merged dictionary wins when keys clash.
        /// </summary>
        private void Updatelanguage(string lang) {
            // The dictionaries are first copied into a list, so the collection is not searched
            // while it is being changed.
            List<ResourceDictionary> dictList = new List<ResourceDictionary>();
            foreach(ResourceDictionary dictionary in Application.Current.Resources.MergedDictionaries) {
                dictList.Add(dictionary);
            }

            string requestedCulture = "Resource/" + lang + ".xaml";
            ResourceDictionary resourceDictionary = dictList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));

            Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
        }

        private void Init() {
            Logger.Log("Init begin");
            LocalConfig.ModeType mode = LocalConfig.Instance.Mode;
            // False means another process holds the "_update" mutex for this plug-in or year.
            // Automatic mode then closes silently; other modes first show a message.
            if(!CheckUpdateAlreadyExist()) {
                Logger.Log("Init CAD Already Exist");
                if(LocalConfig.ModeType.Auto != mode) {
                    string info = ZwUpdateResourceManager.GetLanguageResource("ID_Info_UpdateRunning");
                    string title = ZwUpdateResourceManager.GetLanguageResource("ID_Title_OnlineUpdate");

                    CustomMessageBox custom = new CustomMessageBox();
                    custom.ShowCustomMessageBox(Application.Current.MainWindow, info);
                }

                base.Close();
                return;
            }

            switch(mode) {
                case LocalConfig.ModeType.None:
                base.Close();
                break;
                case LocalConfig.ModeType.Auto:
                Logger.Log("Init Auto");
                // Automatic mode goes on only when both the auto-update check and the lazy-update
                // check pass.
                if(!Service.Instance.CheckAutoUpdate() || !Service.Instance.CheckLazyUpdate()) {
                    Logger.Log("Init Not within the detection period.");
                    base.Close();
                    break;
                }

                // The check runs synchronously here, so the ignore-version check below sees the
                // state it produced; the window is shown only for HasUpdate.
                CheckState updateState = CheckConnection();

                if(Service.Instance.CheckIgnoreVersion()) {
                    Logger.Log("Init In IgnoreVersion");
                    base.Close();
                    break;
                }

                if(CheckState.HasUpdate != updateState) {
                    base.Close();
                    break;
                }

                Visibility = Visibility.Visible;
                break;

                case LocalConfig.ModeType.Hand:
                Logger.Log("Init Hand");
                // Manual mode shows the window at once and runs the check on a thread-pool task,
                // so the checking panel can paint while the server is queried.
                Visibility = Visibility.Visible;

                InitPlugInWindow();

                Task.Run(() => {
                    CheckConnection();
                });
                break;

                case LocalConfig.ModeType.Install:
                Logger.Log("Init Install");

                DownloadControlViewModel downloadControlViewModel = DownloadControl.DataContext as DownloadControlViewModel;
                if(downloadControlViewModel == null) {
                    base.Close();
                    break;
                }

                // A true result here means the ZALDELIX process could not be closed. The install is
                // abandoned rather than run while it is still open.
                if(downloadControlViewModel.CheckWhetherTheZALDELIXExistsAndCloseIt()) {
                    Logger.Log("close the zaldelix error");
                    base.Close();
                    break;
                }

                // Only for the product compared here, one more named process must close before the
                // install goes on; if it cannot, the window closes.
                if(LocalConfig.Instance.Product.ToUpper().Equals("ZWCADM")) {
                    if(!downloadControlViewModel.CloseTheProcessSuccess("ZwcadmStart")) {
                        Logger.Log("close the ZwcadmStart error");
                        base.Close();
                        break;
                    }
                }

                // 211 is the height of the download panel used by Restart.
                Height = 211;
                Restart();
                break;

                case LocalConfig.ModeType.Restart:
                Logger.Log("Init Restart");
                // Restart mode starts the update directly through the download view model's
                // handler, passing null, without a new check.
                DownloadControlViewModel donwloadModel = (DownloadControlViewModel)DownloadControl.DataContext;
                donwloadModel.StartUpdateEventHandler(null);
                break;
            }
        }

        /// <summary>
        /// Shows the download panel and runs StartInstall on a thread-pool task so the UI thread
        /// stays free; nothing happens if the panel's DataContext is not a
        /// DownloadControlViewModel.
        /// </summary>
        private void Restart() {
            CheckingControl.Visibility = Visibility.Hidden;
            DownloadControl.Visibility = Visibility.Visible;
            Visibility = Visibility.Visible;

            DownloadControlViewModel downloadControlViewModel = DownloadControl.DataContext as DownloadControlViewModel;
            if(downloadControlViewModel == null)
                return;

            Task.Run(() => {
                downloadControlViewModel.StartInstall();
            });
        }

        /// <summary>
        /// A year is treated as a NORTAVEL environment only if it has a GUID in the table and the
        /// matching HKLM Uninstall subkey exists. Years missing from the table return false.
        /// </summary>
        private bool InNortaVelEnv() {
            const string Uninstall = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";
            string updateGuid = NORTAVELGuid.ContainsKey(LocalConfig.Instance.Year) ? NORTAVELGuid[LocalConfig.Instance.Year] : string.Empty;
            if(string.IsNullOrEmpty(updateGuid)) {
                return false;
            }
            string pathkey = Uninstall + updateGuid;
            RegistryKey uninstallNode = Registry.LocalMachine.OpenSubKey(pathkey);
            if(uninstallNode != null) {
                return true;
            }
            return false;
        }

        // check connection
        private CheckState CheckConnection() {
            CheckState eUpdateState = CheckState.NoUpdate;
            // CurProductIndex is shared state read by Service.CheckConnection, so it is set before
            // each call. The last result that is not NoUpdate wins: results HasUpdate, NoUpdate,
            // InternetError give InternetError.
            for(int i = 0; i < LocalConfig.Instance.ProductListCount; ++i) {
                LocalConfig.Instance.CurProductIndex = i;
                CheckState CheckResult = Service.Instance.CheckConnection();
                if(CheckState.NoUpdate != CheckResult) {
                    eUpdateState = CheckResult;
                }
            }

            // The ZALDELIX entries are dropped only when the NORTAVEL uninstall key for this year
            // exists and the current product is not itself a NORTAVEL product. This happens before
            // the empty-dictionary check below, so removing them can turn HasUpdate into NoUpdate.
            if(InNortaVelEnv() && !LocalConfig.Instance.IsNORTAVELProduct()) {
                Logger.Log("InNortaVelEnv");
                UpdateConfig.Instance.removeZALDELIX();
            }

            // An update that leaves no entries is reported as none. So is one whose only entry is
            // the BUpdHost entry, because that entry alone offers the user nothing to install.
            if((UpdateConfig.Instance.UpdataInfoDictionary.Count == 0) && (eUpdateState == CheckState.HasUpdate)) {
                eUpdateState = CheckState.NoUpdate;
            }
            else if((UpdateConfig.Instance.UpdataInfoDictionary.Count == 1) &&
                (System.Linq.Enumerable.LastOrDefault(UpdateConfig.Instance.UpdataInfoDictionary).Value.BUpdHost) &&
                 (eUpdateState == CheckState.HasUpdate)) {
                eUpdateState = CheckState.NoUpdate;
            }

            // The Close button appears only for these two final states; ServerNotFound leaves it
            // hidden until the retries run out.
            if(CheckState.NoUpdate == eUpdateState || CheckState.InternetError == eUpdateState) {
                Application.Current.Dispatcher.Invoke((Action)(() => {
                    Close.Visibility = Visibility.Visible;
                }));
            }

            // Runs on the calling thread before the UI switch, after the product checks have run.
            PostUploadInfo();

            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(
            delegate {
                switch(eUpdateState) {
                    case CheckState.HasUpdate:
                    Height = 260;
                    CheckingControl.Visibility = Visibility.Hidden;
                    UpdateControl.Visibility = Visibility.Visible;

                    UpdateControlViewModel updateControlViewModel = (UpdateControlViewModel)UpdateControl.DataContext;
                    string updRes = ZwUpdateResourceManager.GetLanguageResource("ID_Label_FindNewVersion");
                    // VersionInfo is appended to with += and never cleared here, so each HasUpdate
                    // pass adds to the text already present.
                    updateControlViewModel.VersionNumber = updRes + UpdateConfig.Instance.DisplayVersion;

                    int vCount = 0;
                    foreach(KeyValuePair<string, UpdateInfo> kvp in UpdateConfig.Instance.UpdataInfoDictionary) {
                        vCount++;

                        // Content uses '^' as its line separator. For "^Fix A^\U+2022 Fix B" the
                        // leading '^' is dropped, real CRLFs are removed, each remaining '^'
                        // becomes CRLF and the literal text \U+2022 becomes a bullet, giving "Fix
                        // A", CRLF, "• Fix B".
                        StringBuilder vInfo = new StringBuilder(kvp.Value.Content);
                        if(vInfo.Length != 0) {
                            // first
                            if(vInfo[0] == '^') {
                                vInfo.Remove(0, 1);
                            }

                            vInfo.Replace("\r\n", "");
                            vInfo.Replace("^", "\r\n");
                            vInfo.Replace("\\U+2022", "•");
                        }

                        updateControlViewModel.VersionInfo += vInfo.ToString();

                        // The divider goes between entries only: with three entries it is added
                        // after the first and the second.
                        if(vCount < UpdateConfig.Instance.UpdataInfoDictionary.Count) {
                            updateControlViewModel.VersionInfo +=
                                "\n\n-------------------------------------------------------------------\n\n";
                        }
                    }

                    break;

                    case CheckState.ServerNotFound:
                    // With the count starting at 0, retries run while it is 0 through 10, so 11
                    // background retries follow the first check before the error text and the
                    // Close button show. Each retry is a new task, and the caller of this call
                    // still receives ServerNotFound.
                    if(RedetectCount > 10) {
                        CheckingControlViewModel checkingControlViewModel = (CheckingControlViewModel)CheckingControl.DataContext;
                        checkingControlViewModel.SwitchcheckInfo(eUpdateState);
                        checkingControlViewModel.CheckVisible = System.Windows.Visibility.Hidden;
                        checkingControlViewModel.CheckInfoVisible = System.Windows.Visibility.Visible;
                        Application.Current.Dispatcher.Invoke((Action)(() => {
                            Close.Visibility = Visibility.Visible;
                        }));
                    }
                    else {
                        RedetectCount++;
                        Task.Run(() => {
                            CheckConnection();
                        });
                    }
                    break;
                    case CheckState.NoUpdate:
                    case CheckState.InternetError:
                    case CheckState.DownLoadError: {
                        CheckingControlViewModel checkingControlViewModel = (CheckingControlViewModel)CheckingControl.DataContext;
                        checkingControlViewModel.SwitchcheckInfo(eUpdateState);
                        checkingControlViewModel.CheckVisible = System.Windows.Visibility.Hidden;
                        checkingControlViewModel.CheckInfoVisible = System.Windows.Visibility.Visible;
                    }
                    break;
                }
            }));

            return eUpdateState;
        }

        // data deserialize
        private bool Deserialize() {
            // The three configs are restored in this order, and the first failure stops the rest
            // and is logged by name.
            if(!LocalConfig.Instance.Deserialize()) {
                Logger.Log("Deserialize LocalConfig error");
                return false;
            }

            if(!SettingRegreditCfg.Instance.Deserialize()) {
                Logger.Log("Deserialize SettingRegreditCfg error");
                return false;
            }
            if(!UpdateConfig.Instance.Deserialize()) {
                Logger.Log("Deserialize UpdateConfig error");
                return false;
            }

            return true;
        }

        private bool GetInstallInfo() {
            return UpdateConfig.Instance.GetInstallInfo();
        }

        // check product already exist
        private bool CheckUpdateAlreadyExist() {
            // A restarted instance does not take the update mutex and always goes on.
            if(LocalConfig.Instance.IsRestart) {
                return true;
            }

            string thisMutexName = string.Empty;
            // The mutex name comes from the plug-in name when one is given, otherwise from the
            // year, for example "2026_update". So different years or plug-ins can update at the
            // same time, but two runs for the same one cannot.
            if(!string.IsNullOrEmpty(LocalConfig.Instance.PlugIn)) {
                string productName = LocalConfig.Instance.PlugIn;
                thisMutexName = productName + "_update";
            }
            else {
                string productYear = LocalConfig.Instance.Year;
                thisMutexName = productYear + "_update";
            }

            bool isCreateNew;
            // Passing true asks to own the mutex at once; isCreateNew is false when a mutex of
            // that name already exists, and then this returns false.
            updateMutex = new Mutex(true, thisMutexName, out isCreateNew);
            if(!isCreateNew) {
                return isCreateNew;
            }

            return true;
        }

        private bool CheckConfigAlreadyExist() {
            string year = LocalConfig.Instance.Year;
            // Built only from the year, so one settings dialog per year can be open across
            // processes.
            string thisMutexName = year + "_config";

            bool isCreateNew;
            configMutex = new Mutex(true, thisMutexName, out isCreateNew);
            if(!isCreateNew) {
                return isCreateNew;
            }

            return true;
        }

        /// <summary>
        /// For plug-in updates the ignore-update button is hidden; without a plug-in name nothing
        /// changes.
        /// </summary>
        private void InitPlugInWindow() {
            if(string.IsNullOrEmpty(LocalConfig.Instance.PlugIn)) {
                return;
            }

            UpdateControlViewModel updateControlViewModel = (UpdateControlViewModel)UpdateControl.DataContext;
            if(updateControlViewModel != null) {
                updateControlViewModel.IgnoreUpdateButtonVisibility = System.Windows.Visibility.Hidden;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e) {
            base.Close();
        }

        private void Setting_Click(object sender, RoutedEventArgs e) {
            // The settings are reloaded before each dialog, so it shows the current stored values.
            SettingRegreditCfg.Instance.LoadSettingRegreditCfg();
            SettingDialog SettingDlg = new SettingDialog();
            SettingDlg.Owner = this;
            SettingDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SettingDlg.ShowDialog();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e) {
            // WPF's DragMove is valid only while the left button is down, so other buttons are
            // ignored.
            if(e.LeftButton == MouseButtonState.Pressed) {
                DragMove();
            }
        }

        private void PostUploadInfo() {
            // Nothing is sent until the service reports its update config ready, or when no upload
            // info with a date is stored.
            if(Service.Instance.UpdateConfigInited == false) {
                return;
            }

            UploadInfo tempInfo = UploadInfoOperator.Instance.UpLoadInfo;
            if(tempInfo == null || tempInfo.date == null) {
                return;
            }

            DateTime nowTime = DateTime.Now;
            // Days counts whole days, so info 30 days and 23 hours old is still sent, while info
            // 31 days old is cleared without sending.
            TimeSpan ts = nowTime.Subtract(tempInfo.date);
            if(ts.Days > 30) {
                UploadInfoOperator.Instance.SetUpLoadInfo(string.Empty);
                return;
            }

            // The info is serialised to JSON and encrypted with the fixed key and IV before it is
            // sent or stored.
            string infoStr = tempInfo.ToJson();
            const string pwd = "<UPLOAD_INFO_KEY>";
            const string varIv = "UPLOADUPDATEINFO";
            string upLoadData = UploadInfo.Encrypt(infoStr, pwd, varIv);

            string webUrl = UpdateConfig.Instance.UpLoadInfoUrl;
            // The encrypted payload is kept for a later call only when a URL is set and sending
            // fails; a successful send and an empty URL both clear the stored info.
            if(webUrl != string.Empty && !Download.SendUpdateInfo(webUrl, upLoadData)) {
                UploadInfoOperator.Instance.SetUpLoadInfo(upLoadData);
            }
            else {
                UploadInfoOperator.Instance.SetUpLoadInfo(string.Empty);
            }
        }

        private void windowGrid_SizeChanged(object sender, SizeChangedEventArgs e) {
            // The clip follows the grid's actual size, so the rounded 10-pixel corners stay
            // correct whenever the window is resized.
            ClipRectangleGeometry.Rect = new Rect(0, 0, windowGrid.ActualWidth, windowGrid.ActualHeight);
            ClipRectangleGeometry.RadiusX = 10;
            ClipRectangleGeometry.RadiusY = 10;
        }
    }
}
