using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Welnolia.Tormetro.DotNetPart.Delegates;
using Welnolia.Tormetro.Core.Common;
using Action = Welnolia.Tormetro.DotNetPart.Delegates.Action;

namespace Welnolia.Tormetro.Views
{
    /// <summary>
    /// 简单提示窗口，目前只能提示一条通知，提示完当前通知之后才会提示下一条通知
    /// </summary>
    internal class NotifyForm : Form
    {
        /// <summary>
        /// All three fields are shared by every notice. One background thread shows one form at a
        /// time, and a message that arrives while a form is open overwrites any earlier message
        /// that has not been shown yet.
        /// </summary>
        private static ManualResetEvent mre;
        private static string s_message;
        private static Thread s_thread;

        private TextBox lblMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyForm"/> class.
        /// </summary>

        public NotifyForm()
        {
            InitializeComponent();

            // This puts the form in the bottom-right corner of the primary screen's working area,
            // so the taskbar does not cover it. The size comes from InitializeComponent, so that
            // call has to come first.
            var rect = new Rectangle(0, 0, this.Width, this.Height);
            rect.X = Screen.PrimaryScreen.WorkingArea.Right - rect.Width;
            rect.Y = Screen.PrimaryScreen.WorkingArea.Bottom - rect.Height;

            Location = rect.Location;
            Icon = Properties.Resources.logo;
            TopMost = true;

            lblMessage.Click += (s, e) => { Close(); };
            Text = Properties.Resources.main_menu_name;
            // The fade runs on a pool thread and reaches the form only through SafeBeginInvoke,
            // because it must not block the form's own message loop.
            ThreadPool.QueueUserWorkItem(o => Animate());
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Form.Click"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            Close();
        }

        /// <summary>
        /// 显示的消息文本
        /// </summary>
        public string Message { set { lblMessage.Text = value; } }

        /// <summary>
        /// Returning false keeps the designer from writing Message into generated code.
        /// </summary>
        public bool ShouldSerializeMessage()
        {
            return false;
        }

        /// <summary>
        /// 发送提示
        /// </summary>
        /// <param name="message">消息内容</param>
        public static void Notify(string message)
        {
            // The worker thread is created on the first call only and then loops forever. This
            // check is not locked, so two first calls made at the same moment could each start a
            // thread.
            if (s_thread == null)
            {
                mre = new ManualResetEvent(true);
                s_thread = new Thread(Start);
                s_thread.IsBackground = true;
                s_thread.Start();
            }

            // The message must be stored before Set, so that the woken worker reads the new text
            // and not an empty string.
            s_message = message;
            mre.Set();
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Form.Load"/> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Resetting the selection stops the read-only text box from showing its text fully
            // selected when it first gets focus.
            lblMessage.SelectionLength = 0;
            lblMessage.SelectionStart = 0;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control"/> and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private static void Start()
        {
            while (true)
            {
                // Reset comes right after the wait so the event behaves like an auto-reset event.
                // A Notify call made while a form is showing sets the event again, and the next
                // form appears after the current one closes.
                mre.WaitOne();
                mre.Reset();

                if (!string.IsNullOrEmpty(s_message))
                {
                    NotifyForm form = new NotifyForm();
                    form.Message = s_message;
                    s_message = string.Empty;
                    // Application.Run blocks until the form closes, which is why notices never
                    // overlap.
                    Application.Run(form);
                }
            }
        }

        /// <summary>
        /// The fade-in takes 10 steps of 0.1 every 100 ms, so about 1 s to full opacity. The form
        /// then holds for 3 s and fades out the same way before it closes itself. The whole cycle
        /// is about 5 s unless the user clicks to close it early.
        /// </summary>
        private void Animate()
        {
            double opacity = 0;
            for (int i = 0; i < 10; i++)
            {
                opacity += 0.1;
                Thread.Sleep(100);

                UtilityHelper.SafeBeginInvoke(this, (Action)delegate
                {
                    this.Opacity = opacity;
                });
            }
            // These checks stop the timing once a click has closed and disposed the form.
            if (IsDisposed)
                return;

            Thread.Sleep(3 * 1000);

            if (IsDisposed)
                return;

            for (int i = 0; i < 10; i++)
            {
                opacity -= 0.1;
                Thread.Sleep(100);

                UtilityHelper.SafeBeginInvoke(this, (Action)delegate
                {
                    Opacity = opacity;
                });
            }

            if (IsDisposed)
                return;

            UtilityHelper.SafeBeginInvoke(this, (Action)Close);
        }

        #region Windows Forms Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotifyForm));
            this.lblMessage = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.BackColor = System.Drawing.Color.White;
            this.lblMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.lblMessage, "lblMessage");
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.ReadOnly = true;
            // 
            // NotifyForm
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NotifyForm";
            this.Opacity = 0d;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
