using System.Windows;
using ZwUpdateHost.Model;

namespace ZwUpdateHost {
    /// <summary>
    /// Starts the update program: MainWindow decides from the command line whether it is shown, so it is
    /// created but not shown here. It ends when the window closes; config mode ends with its dialog.
    /// </summary>
    public partial class App : Application {
        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
            new MainWindow();
            if(LocalConfig.Instance.Mode == LocalConfig.ModeType.Config) {
                Shutdown();
            }
        }
    }
}
