/*
 * Modal dialog for creating a connection. It closes with true from the OK button or from a
 * "closeOk" string sent through the messenger, and with false from Cancel or Escape. The messenger
 * registration lives only between Loaded and Unloaded.
 */
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using EvnoTec.ZaldeLix.Windows;

namespace BelbeRio.View
{
    /// <summary>
    /// CreateConnectionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CreateConnectionWindow : Window
    {
        public CreateConnectionWindow()
        {
            InitializeComponent();
            this.KeyDown += keyDown;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any string message sent with no token reaches this handler; only "closeOk" closes
            // the dialog, with true.
            Messenger.Default.Register<string>(this,
                (mess) =>
                {
                    if (mess == "closeOk")
                    {
                        DialogResult = true;
                    }
                });
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            //当然Messenger.Default.Unregister不是必须的，但这样写可以
            //通过去注册，避免关闭页面后消息发送到页面中，
            //导致意外的情况。
            //一个页面中只应出现一次非默认（Tocken非Null）的Messenger.Default.Register
            Messenger.Default.Unregister(this);
        }
        /// <summary>
        /// 点击确认按钮，确认
        /// </summary>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return this value.
            DialogResult = true;
        }

        /// <summary>
        /// 点击取消按钮，取消
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Escape gives the same result as Cancel.
        /// </summary>
        private void keyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                DialogResult = false;
            }
        }
    }
}
