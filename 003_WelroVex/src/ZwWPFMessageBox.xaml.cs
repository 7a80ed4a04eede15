/*
 * Builds a message window from a text, caption, sign and button set, adding the buttons left to
 * right. A click on any button stores that button's result and closes the window. Result is set
 * before the buttons exist, to the value kept when the window is closed without a click.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelroVex
{
    /// <summary>
    /// The program's message box: the text, a sign for the kind of message and the buttons asked
    /// for; Result holds the button pressed (closing the box means Cancel, or No / OK where
    /// there is no Cancel).
    /// </summary>
    public partial class ZwWPFMessageBox : Window
    {
        public MessageBoxResult Result { get; private set; }

        /// <summary>
        /// Shows the text with an OK button, no sign, and the program's name as caption.
        /// </summary>
        public ZwWPFMessageBox(string text)
            : this(text, MigResourceUtil.GetString("ZWMigrator"), MessageBoxButton.OK, MessageBoxImage.None)
        {
        }

        public ZwWPFMessageBox(string text, string caption, MessageBoxButton buttons, MessageBoxImage icon)
        {
            InitializeComponent();
            Title = caption;
            tbMessage.Text = text;
            switch (icon)
            {
                case MessageBoxImage.Error: tbIcon.Text = "\u2716"; break;
                case MessageBoxImage.Warning: tbIcon.Text = "!"; break;
                case MessageBoxImage.Question: tbIcon.Text = "?"; break;
                case MessageBoxImage.Information: tbIcon.Text = "i"; break;
                // None, or any value not matched above, hides the sign.
                default: tbIcon.Visibility = Visibility.Collapsed; break;
            }
            switch (buttons)
            {
                case MessageBoxButton.OK:
                    Result = MessageBoxResult.OK;
                    AddButton(MigResourceUtil.GetString("OKButton"), MessageBoxResult.OK, true, true);
                    break;
                case MessageBoxButton.OKCancel:
                    // Closing without a click gives Cancel, the same as pressing Escape.
                    Result = MessageBoxResult.Cancel;
                    AddButton(MigResourceUtil.GetString("OKButton"), MessageBoxResult.OK, true, false);
                    AddButton(MigResourceUtil.GetString("CancelButton"), MessageBoxResult.Cancel, false, true);
                    break;
                case MessageBoxButton.YesNo:
                    // With no Cancel button, closing without a click or pressing Escape counts as
                    // No.
                    Result = MessageBoxResult.No;
                    AddButton(MigResourceUtil.GetString("YesButton"), MessageBoxResult.Yes, true, false);
                    AddButton(MigResourceUtil.GetString("NoButton"), MessageBoxResult.No, false, true);
                    break;
                // Reached for YesNoCancel and any other value, which all get Yes, No and Cancel
                // buttons.
                default:
                    Result = MessageBoxResult.Cancel;
                    AddButton(MigResourceUtil.GetString("YesButton"), MessageBoxResult.Yes, true, false);
                    AddButton(MigResourceUtil.GetString("NoButton"), MessageBoxResult.No, false, false);
                    AddButton(MigResourceUtil.GetString("CancelButton"), MessageBoxResult.Cancel, false, true);
                    break;
            }
        }

        private void AddButton(string text, MessageBoxResult result, bool isDefault, bool isCancel)
        {
            // IsDefault lets Enter click this button, and IsCancel lets Escape click it, so each
            // key also sets Result through the handler below.
            Button button = new Button { Content = text, MinWidth = 75, Margin = new Thickness(6, 0, 0, 0), IsDefault = isDefault, IsCancel = isCancel };
            // The lambda keeps this button's own result, so each button reports its own choice.
            button.Click += (s, e) => { Result = result; Close(); };
            spButtons.Children.Add(button);
        }
    }
}
