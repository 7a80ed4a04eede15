/*
 * Offers the three answers to a found update: update now, remind later or ignore this version. The
 * later and ignore answers record a registry setting and close the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZwUpdateHost.Model;

namespace ZwUpdateHost.View {
    public partial class UpdateControl : UserControl {
        /// <summary>
        /// This is raised with null; its signature matches
        /// DownloadControlViewModel.StartUpdateEventHandler.
        /// </summary>
        public event Action<object> StartUpdate;

        public UpdateControl() {
            InitializeComponent();
        }

        private void Update_Click(object sender, RoutedEventArgs e) {
            StartUpdate?.Invoke(null);
        }

        // No automatic check until tomorrow.
        private void Later_Click(object sender, RoutedEventArgs e) {
            // CheckLazyUpdate stays false until the same time tomorrow.
            SettingRegreditCfg.Instance.LazyDate = DateTime.Now.AddDays(1);
            SettingRegreditCfg.Instance.Save();
            Window.GetWindow(this).Close();
        }

        private void Ignore_Click(object sender, RoutedEventArgs e) {
            // CheckIgnoreVersion compares against this exact string, so a later, higher
            // DisplayVersion is offered again.
            SettingRegreditCfg.Instance.IgnoreVersion = UpdateConfig.Instance.DisplayVersion;
            SettingRegreditCfg.Instance.Save();
            Window.GetWindow(this).Close();
        }
    }

    /// <summary>
    /// These are bindable texts and button visibility only; each change raises PropertyChanged.
    /// </summary>
    public class UpdateControlViewModel : ViewModelBase {
        private string versionNumber;
        private string versionInfo;
        private Visibility ignoreUpdateButtonVisibility = Visibility.Visible;

        public string VersionNumber { get => versionNumber; set => Set(ref versionNumber, value); }
        public string VersionInfo { get => versionInfo; set => Set(ref versionInfo, value); }
        public Visibility IgnoreUpdateButtonVisibility { get => ignoreUpdateButtonVisibility; set => Set(ref ignoreUpdateButtonVisibility, value); }
    }
}
