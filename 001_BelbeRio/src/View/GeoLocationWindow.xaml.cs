/*
 * Code-behind for a modal dialog that closes with a true result from the OK button or a "closeOk"
 * string message, and with false from Cancel or the Escape key. It listens to the default
 * messenger only between Loaded and Unloaded.
 */
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;

namespace BelbeRio.View
{
    /// <summary>
    /// Dialog for placing the drawing at a geographic location.
    /// </summary>
    public partial class GeoLocationWindow : Window
    {
        public GeoLocationWindow()
        {
            InitializeComponent();
            this.KeyDown += new KeyEventHandler(keyDown);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any string message other than "closeOk" is ignored. Unregistering in Window_Unloaded
            // stops a closed dialog from still reacting to messages.
            Messenger.Default.Register<string>(this, mess =>
            {
                if (mess == "closeOk")
                {
                    // Setting DialogResult closes a window opened with ShowDialog and hands the
                    // value back to the caller.
                    DialogResult = true;
                }
            }, false);
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister(this);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void keyDown(object sender, KeyEventArgs e)
        {
            // Escape works the same as the Cancel button.
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
            }
        }
    }
}
