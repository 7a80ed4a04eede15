/*
 * Shows a scan-to-login dialog. On load it fetches a login QR descriptor on a background worker
 * and either draws the QR locally or falls back to a web page. It then polls for login completion
 * on a timer until the login succeeds, fails or the form closes. LoadQrcode and PollLogin only
 * change controls through SafeBeginInvoke, so every UI change happens on the UI thread. The
 * `_closed` flag, set in OnClosed, keeps late poll results from restarting the timer. In offline
 * mode a typed verify code replaces polling.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Login;
using QRCoder;

namespace Welnolia.Tormetro.Views.Window
{
    /// <summary>
    /// 微信登录窗口。
    /// 这里依赖 <see cref="LoginHelper"/> 返回的 <see cref="QrcodeVo"/> 和 <see cref="LoginVo"/>。
    /// 首先取一个微信扫码登录二维码链接。
    /// 然后在本地用 QRCoder 把这个 URL 渲染成图片显示到 PictureBox。
    /// 接着启动后台轮询，不断调用登录接口检查是否已经完成登录。
    /// 一旦确认成功，就关闭当前窗口。
    /// </summary>
    internal partial class WxLoginForm : ToolFormBase
    {
        /// <summary>
        /// 最大验证码重试次数
        /// </summary>
        private const int CNS_MaxVerifyCodeTimes = 10;

        /// <summary>
        /// Counts verify-code submissions. It is reset to 0 whenever an offline QR is shown and is
        /// compared against CNS_MaxVerifyCodeTimes before each attempt.
        /// </summary>
        private int _verifyCodeTimes;

        /// <summary>
        /// Set in OnClosed and checked by loginTimer_Tick and ShowLoginResult, so a poll that
        /// finishes after close neither restarts the timer nor changes controls.
        /// </summary>
        private bool _closed;

        public WxLoginForm()
        {
            InitializeComponent();
            // Init runs after InitializeComponent, so the StartPosition it sets wins over any
            // value applied from resources.
            Init();
        }

        private void Init()
        {
            StartPosition = FormStartPosition.CenterScreen;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            new ScreenAnalyticsItem(Properties.Resources.login).UploadAsync();
            new EventAnalyticsItem(Properties.Resources.login, Properties.Resources.tip, null, 0).UploadAsync();
            ShowTip(Properties.Resources.qrcodeLoading, false);
            // The IsRunning guard stops a second load from being queued while one is still in
            // flight.
            if (!AsyncManager.Instance.IsRunning(LoadQrcode))
            {
                AsyncManager.Instance.BeginInvoke(LoadQrcode);
            }
        }

        private void ShowTip(string tip, bool btnShow)
        {
            // Because the timer stops here, any switch to a tip also halts polling. Polling
            // resumes only when a QR is shown again.
            loginTimer.Stop();
            labNoQrcodeTip.Text = tip;
            btnRefreshQrcode.Visible = btnShow;
            picQrcode.Visible = false;
            pnlVerifyCode.Visible = false;
            panNoQrcodePanel.Dock = DockStyle.Fill;
            panNoQrcodePanel.Visible = true;
        }

        private void ShowQrcode(Image qrcode, bool isOnline)
        {
            // Captures the image about to be replaced so it can be disposed after the swap. The
            // check further down skips disposal when the same instance is passed again.
            Image oldImage = (isOnline ? picQrcode : picOfflineQrcode).Image;
            panNoQrcodePanel.Visible = false;
            wbQrcodeload.Visible = false;
            if (isOnline)
            {
                pnlVerifyCode.Visible = false;
                picQrcode.Dock = DockStyle.Fill;
                picQrcode.Image = qrcode;
                picQrcode.Visible = true;
                StartWaitScanQrcode();
            }
            else
            {
                picQrcode.Visible = false;
                pnlVerifyCode.Visible = true;
                pnlVerifyCode.Dock = DockStyle.Fill;
                picOfflineQrcode.Image = qrcode;
                // Each new offline QR resets the attempt counter, so refreshing the QR grants a
                // fresh set of tries.
                _verifyCodeTimes = 0;
            }
            if (oldImage != null
                && oldImage != qrcode)
            {
                oldImage.Dispose();
            }
        }

        private void ShowQrcode(string qrcodeUrl, bool isOnline)
        {
            panNoQrcodePanel.Visible = false;
            wbQrcodeload.Visible = false;
            picQrcode.Visible = false;
            pnlVerifyCode.Visible = false;
            wbQrcodeload.Dock = DockStyle.Fill;
            // In online mode polling starts only once the page has navigated, and the handler detaches itself
            // after the first Navigated event so later navigations do not restart the timer.
            if (isOnline)
            {
                wbQrcodeload.Navigated += StartWaitScanQrcode;
            }
            else
            {
                pnlVerifyCode.Visible = true;
                pnlVerifyCode.Dock = DockStyle.Fill;
                _verifyCodeTimes = 0;
            }
            // In online mode, the Navigated handler attached above is what starts polling once
            // this navigation completes.
            wbQrcodeload.Navigate(qrcodeUrl);
            wbQrcodeload.Visible = true;
        }

        private void StartWaitScanQrcode(object sender, EventArgs args)
        {
            StartWaitScanQrcode();
            wbQrcodeload.Navigated -= StartWaitScanQrcode;
        }

        private void StartWaitScanQrcode()
        {
            // Converts the server's ticks from seconds to milliseconds, with a floor of 2000. For
            // example, ticks 5 gives 5000 ms, while ticks 1 or 0 both give 2000 ms.
            loginTimer.Interval = Math.Max(2000, LoginHelper.Instance.QrcodeVo.ticks * 1000);
            loginTimer.Start();
        }

        /// <summary>
        /// Runs on a background worker. It falls back in this order: a local image built from url,
        /// then a browser page from showUrl, then an error tip with a refresh button. Each branch
        /// returns after posting, so exactly one UI update is queued.
        /// </summary>
        private void LoadQrcode(AsyncContext context)
        {
            LoginHelper.Instance.GetLoginQrcode();
            if (LoginHelper.Instance.QrcodeVo == null)
            {
                SafeBeginInvoke((MethodInvoker)delegate ()
                {
                    ShowTip(Properties.Resources.getQrcodeFial, true);
                });
                return;
            }
            Image image = BuildLoginQrCode(LoginHelper.Instance.QrcodeVo.url);
            if (image != null)
            {
                SafeBeginInvoke((MethodInvoker)delegate ()
                {
                    ShowQrcode(image, LoginHelper.Instance.IsOnline);
                });
                return;
            }
            if (!string.IsNullOrEmpty(LoginHelper.Instance.QrcodeVo.showUrl))
            {
                SafeBeginInvoke((MethodInvoker)delegate ()
                {
                    ShowQrcode(LoginHelper.Instance.QrcodeVo.showUrl, LoginHelper.Instance.IsOnline);
                });
                return;
            }
            SafeBeginInvoke((MethodInvoker)delegate ()
            {
                ShowTip(Properties.Resources.buildQrcodeError, true);
            });
        }

        private Image BuildLoginQrCode(string url)
        {
            Image image = null;
            try
            {
                // Rendering errors are logged and turned into null, which lets LoadQrcode fall
                // back to showUrl.
                image = QRCodeHelper.GetQRCode(url, 8, Color.Black, Color.White,
                    QRCodeGenerator.ECCLevel.H, false, false, QRCodeGenerator.EciMode.Default, -1, null, 15, 6, true);
            }
            catch (Exception error)
            {
                Logger.Default.Error("生成二维码失败:" + url, error);
            }
            return image;
        }

        private void loginTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each tick one-shot. ShowLoginResult restarts the timer only for
            // status 0, so a new poll is never queued while one is pending.
            loginTimer.Stop();
            if (!_closed
                && !AsyncManager.Instance.IsRunning(PollLogin))
            {
                AsyncManager.Instance.BeginInvoke(PollLogin);
            }
        }

        private void PollLogin(AsyncContext context)
        {
            LoginHelper.Instance.TryLogin();
            // The outcome of TryLogin is not passed along; ShowLoginResult reads it from LoginVo
            // on the UI thread.
            SafeBeginInvoke((MethodInvoker)ShowLoginResult);
        }

        private void ShowLoginResult()
        {
            if (_closed)
            {
                return;
            }
            // Status 0 keeps waiting, 1 closes the form, and 2 shows the failure tip with a
            // refresh button. Any other value leaves the timer stopped.
            switch (LoginHelper.Instance.LoginVo.status)
            {
                case 0:
                    loginTimer.Start(); //继续
                    break;
                case 1:
                    Close(); //成功
                    break;
                case 2:
                    ShowTip(Properties.Resources.LoginFail, true); //失败
                    break;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Set before anything else so that results posted after this point are ignored.
            _closed = true;
            loginTimer.Stop();
            base.OnClosed(e);
            try
            {
                // Images are detached from the picture boxes before disposal so the controls never
                // hold a disposed image. Each disposal has its own catch, so one failure does not
                // skip the other.
                Image qrcode = picQrcode.Image;
                Image offlineQrcode = picOfflineQrcode.Image;
                picQrcode.Image = null;
                picOfflineQrcode.Image = null;
                if (qrcode != null)
                {
                    try { qrcode.Dispose(); } catch { }
                }
                if (offlineQrcode != null)
                {
                    try { offlineQrcode.Dispose(); } catch { }
                }
            }
            catch { }
        }

        private void btnRefreshQrcode_Click(object sender, EventArgs e)
        {
            // Ignored while a load is running. Otherwise ShowTip returns the UI to the loading
            // state and stops polling before a new QR is requested.
            if (!AsyncManager.Instance.IsRunning(LoadQrcode))
            {
                ShowTip(Properties.Resources.qrcodeLoading, false);
                AsyncManager.Instance.BeginInvoke(LoadQrcode);
            }
        }

        private void btnVerifyCode_Click(object sender, EventArgs e)
        {
            labVerifyCodeError.Visible = false;
            // The limit is checked before the input, so once ten codes have been submitted even an
            // empty field reports the max-times message.
            if (_verifyCodeTimes >= CNS_MaxVerifyCodeTimes)
            {
                labVerifyCodeError.Text = Properties.Resources.verifyCodeMaxTimes;
                labVerifyCodeError.Visible = true;
                return;
            }
            // Trim makes a whitespace-only entry count as empty, so it is rejected without using
            // up an attempt.
            string verifyCode = txtVerifyCode.Text.Trim();
            if (string.IsNullOrEmpty(verifyCode))
            {
                labVerifyCodeError.Text = Properties.Resources.mustInputVerifyCode;
                labVerifyCodeError.Visible = true;
                return;
            }
            // The counter rises before the call, so a failed attempt still uses up one try.
            _verifyCodeTimes++;
            // OfflineLogin runs on the UI thread, and its outcome is read from LoginVo.status,
            // where 1 means success as in ShowLoginResult.
            LoginHelper.Instance.OfflineLogin(verifyCode);
            if (LoginHelper.Instance.LoginVo.status == 1)
            {
                Close();
            }
            else
            {
                labVerifyCodeError.Text = Properties.Resources.verifyCodeError;
                labVerifyCodeError.Visible = true;
            }
        }
    }
}
