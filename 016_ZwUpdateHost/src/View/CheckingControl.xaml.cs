/*
 * Shows the progress of an update check and then one message chosen by the check's result.
 */
using System.Windows;
using System.Windows.Controls;
using static ZwUpdateHost.Model.Service;

namespace ZwUpdateHost.View {
    public partial class CheckingControl : UserControl {
        public CheckingControl() {
            InitializeComponent();
        }
    }

    public class CheckingControlViewModel : ViewModelBase {
        private string checkInfo;
        private Visibility checkVisible = Visibility.Visible;
        private Visibility checkInfoVisible = Visibility.Hidden;

        public string CheckInfo { get => checkInfo; set => Set(ref checkInfo, value); }
        public Visibility CheckVisible { get => checkVisible; set => Set(ref checkVisible, value); }
        public Visibility CheckInfoVisible { get => checkInfoVisible; set => Set(ref checkInfoVisible, value); }

        /// <summary>
        /// Example: NoUpdate looks up "ID_Info_NoUpdate"; when the key is missing, the key text
        /// itself is shown.
        /// </summary>
        public void SwitchcheckInfo(CheckState state) {
            CheckInfo = ZwUpdateResourceManager.GetLanguageResource("ID_Info_" + state);
        }
    }
}
