/*
 * Shows brief notices in the bottom-right corner of the primary screen on a dedicated background
 * UI thread. Notify stores the text and signals an event, and the loop in Start wakes, builds a
 * NotifyForm and runs it until it closes. Each form fades in, waits, fades out and closes itself
 * from a thread-pool worker, and a click closes it early.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Views.Properties;
using System.Threading;

namespace Welnolia.Tormetro.Views
{
    class NotifyForm : Form
    {
        /// <summary>
        /// Set by Notify and reset by Start. It is created signalled, so the first wait returns at
        /// once.
        /// </summary>
        private static ManualResetEvent mre;
        private static string s_message;
        private static Thread s_thread;
        private TextBox lblMessage;

        public NotifyForm()
        {
            InitializeComponent();

            Rectangle area = new Rectangle(0, 0, this.Width, this.Height);
            area.X = Screen.PrimaryScreen.WorkingArea.Right - area.Width;
            area.Y = Screen.PrimaryScreen.WorkingArea.Bottom - area.Height;
            Location = area.Location;

            this.Icon = Resources.logo;
            this.TopMost = true;

            this.lblMessage.Click += (s, e) =>
                                         {
                                             Close();
                                         };

            Text = Resources.main_menu_name;

            System.Threading.ThreadPool.QueueUserWorkItem(o =>Animate());
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            Close();
        }

        public string Message
        {
            set { lblMessage.Text = value; }
        }

        public bool ShouldSerializeMessage()
        {
            return false;
        }

        public static void Notify(string message)
        {
            // The first call starts the one display thread; later calls only replace the pending
            // text and wake that thread.
            if (s_thread == null)
            {
                mre = new ManualResetEvent(true);
                s_thread = new Thread(Start);
                s_thread.IsBackground = true;
                s_thread.Start();
            }
            // Text that arrives while a form is open overwrites any earlier pending text, so only
            // the latest message shows after that form closes.
            s_message = message;
            mre.Set();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            lblMessage.SelectionLength = 0;
            lblMessage.SelectionStart = 0;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private static void Start()
        {
            while (true)
            {
                mre.WaitOne();
                mre.Reset();
                if (!String.IsNullOrEmpty(s_message))
                {
                    NotifyForm form = new NotifyForm();
                    form.Message = s_message;
                    s_message = String.Empty;
                    // Application.Run blocks here until the form closes, so notices appear one at
                    // a time.
                    Application.Run(form);
                }
            }
        }

        private void Animate()
        {
            double opacity = 0;
            // Ten 100 ms steps of 0.1 bring Opacity from 0 to about 1 in roughly a second. The
            // form then stays for 3 s and fades down the same way before closing.
            for (int i = 0; i < 10; i++)
            {
                opacity += 0.1;
                Thread.Sleep(100);
                this.SafeBeginInvoke(() => { this.Opacity = opacity; });
            }
            if (this.IsDisposed)
                return;
            Thread.Sleep(3000);
            if (this.IsDisposed)
                return;
            for (int i = 0; i < 10; i++)
            {
                opacity -= 0.1;
                Thread.Sleep(100);
                this.SafeBeginInvoke(() => { this.Opacity = opacity; });
            }
            if (this.IsDisposed)
                return;
            this.SafeBeginInvoke(() => Close());
        }

        #region InitializeComponent

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NotifyForm));
            this.lblMessage = new TextBox();
            base.SuspendLayout();
            this.lblMessage.BackColor = Color.White;
            this.lblMessage.BorderStyle = BorderStyle.None;
            resources.ApplyResources(this.lblMessage, "lblMessage");
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.ReadOnly = true;
            resources.ApplyResources(this, "$this");
            this.BackColor = Color.White;
            base.Controls.Add(this.lblMessage);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            base.Name = "NotifyForm";
            base.Opacity = 0.0;
            this.ShowInTaskbar = false;
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        #endregion
    }
}
