/*
 * Lets the user switch automatic checks on or off and set the number of days between checks, and
 * saves both to the registry on OK.
 */
using System.Windows;
using ZwUpdateHost.Model;

namespace ZwUpdateHost.View {
    public partial class SettingDialog : Window {
        public SettingDialog() {
            InitializeComponent();
            AutoUpdate.IsChecked = SettingRegreditCfg.Instance.AutoUpdate;
            CheckDays.Text = SettingRegreditCfg.Instance.CheckDays.ToString();
        }

        private void OK_Click(object sender, RoutedEventArgs e) {
            SettingRegreditCfg setting = SettingRegreditCfg.Instance;
            setting.AutoUpdate = AutoUpdate.IsChecked == true;
            // Text that is not a number keeps the previous CheckDays, while the AutoUpdate choice
            // is still saved.
            if(int.TryParse(CheckDays.Text, out int days)) {
                setting.CheckDays = days;
            }
            setting.Save();
            DialogResult = true;
        }
    }
}
