/*
 * Downloads every package found, with combined progress, on a worker thread. When all downloads
 * succeed, it hands the list to the registry and relaunches this program with "/install 1". The
 * install run closes the CAD program, runs each installer in turn, clears the registry list and
 * stores a report for upload.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ZwUpdateHost.Model;

namespace ZwUpdateHost.View {
    public partial class DownloadControl : UserControl {
        public DownloadControl() {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Downloads the updates found, then hands them to an install run ("/install 1"), which closes the
    /// CAD program and runs each installer.
    /// </summary>
    public class DownloadControlViewModel : ViewModelBase {
        private string info;
        private int progress;

        public string Info { get => info; set => Set(ref info, value); }
        public int Progress { get => progress; set => Set(ref progress, value); }

        public event Action<object> DownloadFailedEvent;

        /// <summary>
        /// The state is saved before any download, so an interrupted run can read it back from the
        /// work folder.
        /// </summary>
        public void StartUpdateEventHandler(object obj) {
            // Kept so that "/restart 1" can take the download up again.
            LocalConfig.Instance.Serialize();
            UpdateConfig.Instance.Serialize();
            Info = ZwUpdateResourceManager.GetLanguageResource("ID_Info_Downloading");

            Task.Run(() => {
                // The values are copied to an array, so the loop works on a fixed list.
                UpdateInfo[] updates = UpdateConfig.Instance.UpdataInfoDictionary.Values.ToArray();
                for(int i = 0; i < updates.Length; i++) {
                    // A copy of i is captured, so the progress callback reads the index of its own
                    // file.
                    int done = i;
                    // Each file is weighted equally: with 3 files, the second at 50% gives
                    // (100+50)/3 = 50.
                    if(!Download.DownloadFile(updates[i].Url, updates[i].DestinationPath, p => Progress = (done * 100 + p) / updates.Length)) {
                        // The first failure stops the loop; files after it are not tried, and
                        // nothing is handed on for installing.
                        DownloadFailedEvent?.Invoke(null);
                        return;
                    }
                }

                UpdateConfig.Instance.SaveInstallInfo();
                // Each earlier argument is quoted and "/install 1" is appended; Parse keeps the
                // last enum member set to 1, so Install wins over Auto and Hand.
                string arguments = string.Join(" ", LocalConfig.Instance.Arguments.Select(a => "\"" + a + "\"")) + " /install 1";
                Process.Start(Assembly.GetExecutingAssembly().Location, arguments);
                // Shutdown must run on the UI thread, so it is passed through the dispatcher.
                Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
            });
        }

        /// <summary>True when the CAD program runs and could not be closed.</summary>
        public bool CheckWhetherTheZALDELIXExistsAndCloseIt() {
            return !CloseTheProcessSuccess("ZALDELIX");
        }

        public bool CloseTheProcessSuccess(string processName) {
            foreach(Process process in Process.GetProcessesByName(processName)) {
                // Each process is asked to close its main window and given 30 seconds; the first
                // one still running returns false, and none running gives true.
                process.CloseMainWindow();
                if(!process.WaitForExit(30000)) {
                    return false;
                }
            }
            return true;
        }

        public void StartInstall() {
            Info = ZwUpdateResourceManager.GetLanguageResource("ID_Info_Installing");
            // Builds of this program are left out here; only product installers run.
            UpdateInfo[] installers = UpdateConfig.Instance.UpdataInfoDictionary.Values.Where(u => !u.BUpdHost).ToArray();
            for(int i = 0; i < installers.Length; i++) {
                using(Process process = Process.Start(installers[i].DestinationPath)) {
                    process.WaitForExit();
                }
                // Example: 4 installers give 25, 50, 75 and 100; with none, the loop body never
                // runs.
                Progress = (i + 1) * 100 / installers.Length;
            }

            // The registry list goes only after every installer has exited, so the install run is
            // not offered again.
            UpdateConfig.Instance.clearAutoInstallReg();
            UploadInfo report = new UploadInfo { date = DateTime.Now, product = LocalConfig.Instance.CurProduct, version = UpdateConfig.Instance.DisplayVersion };
            UploadInfoOperator.Instance.SetUpLoadInfo(report.ToJson());
            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
        }
    }
}
