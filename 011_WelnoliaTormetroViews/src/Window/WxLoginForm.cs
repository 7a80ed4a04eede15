/*
 * Login dialog that fetches a login QR code through AsyncManager, shows it, and then polls for the
 * scan result until login succeeds, fails or the form closes. LoadQrcode posts its UI updates back
 * with SafeBeginInvoke; it prefers a locally built QR image and falls back to loading showUrl in
 * the embedded browser. In online mode loginTimer drives PollLogin, and ShowLoginResult restarts
 * the timer while the status is Waiting. In offline mode the user types a verification code
 * instead, with at most CNS_MaxVerifyCodeTimes attempts per shown code. The _closed flag stops
 * timer ticks and late results from acting after closing.
 */
using QRCoder;
using System;
using System.Drawing;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Config;
using Welnolia.Tormetro.Core.Login;
using Welnolia.Tormetro.Views.Properties;

namespace Welnolia.Tormetro.Views.Window
{
    internal partial class WxLoginForm : ToolFormBase
    {
        const int CNS_MaxVerifyCodeTimes = 10;//最大验证码输入错误次数
        /// <summary>
        /// Counts submitted codes since the offline QR code was last shown; both ShowQrcode
        /// overloads reset it in offline mode.
        /// </summary>
        private int _verifyCodeTimes = 0;
        /// <summary>
        /// Set in OnClosed and checked by loginTimer_Tick and ShowLoginResult, so a poll finishing
        /// after close neither restarts the timer nor changes the form.
        /// </summary>
        private bool _closed = false;

        public WxLoginForm()
        {
            InitializeComponent();
            this.Init();
        }
        private void Init()
        {
            this.StartPosition = FormStartPosition.CenterParent;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            new Core.Analytics.ScreenAnalyticsItem(Resources.login).UploadAsync();
            new Core.Analytics.EventAnalyticsItem(Resources.login, Resources.tip).UploadAsync();

            ShowTip(Resources.qrcodeLoading, false);
            // The IsRunning check keeps a second LoadQrcode from starting while one is still in
            // flight.
            if (!AsyncManager.Instance.IsRunning(this.LoadQrcode))
            {
                AsyncManager.Instance.BeginInvoke(this.LoadQrcode);
            }
        }
        /// <summary>提示信息</summary>
        private void ShowTip(string tip, bool btnShow)
        {
            // Stopping the timer first ends polling whenever the tip panel replaces the QR code,
            // such as after a fetch failure or a failed login.
            loginTimer.Stop();

            this.labNoQrcodeTip.Text = (tip);
            this.btnRefreshQrcode.Visible = (btnShow);

            picQrcode.Visible = (false);
            pnlVerifyCode.Visible = (false);


            this.panNoQrcodePanel.Dock = DockStyle.Fill;
            this.panNoQrcodePanel.Visible = (true);
        }
        /// <summary>显示二维码图片</summary>
        private void ShowQrcode(Image qrcode, bool isOnline)
        {
            // Captured before the swap so the previous image can be disposed once it is no longer
            // displayed.
            Image oldQrcode = (isOnline ? picQrcode : picOfflineQrcode).Image;

            this.panNoQrcodePanel.Visible = (false);
            this.wbQrcodeload.Visible = (false);
            if (isOnline)
            {
                pnlVerifyCode.Visible = (false);

                picQrcode.Dock = DockStyle.Fill;
                picQrcode.Image = (qrcode);
                picQrcode.Visible = (true);

                // Polling starts only for online codes; offline login waits for btnVerifyCode
                // instead.
                this.StartWaitScanQrcode();
            }
            else
            {
                picQrcode.Visible = (false);

                pnlVerifyCode.Visible = (true);
                pnlVerifyCode.Dock = DockStyle.Fill;

                picOfflineQrcode.Image = qrcode;

                //刷新的时候清空验证码输入错误次数
                _verifyCodeTimes = 0;
            }

            // Skips disposal when the same Image is shown again, which would otherwise dispose the
            // image now on screen.
            if (oldQrcode != null && !ReferenceEquals(oldQrcode, qrcode))
            {
                oldQrcode.Dispose();
            }
        }

        private void ShowQrcode(string qrcodeUrl, bool isOnline)
        {
            //显示登录二维码
            this.panNoQrcodePanel.Visible = (false);
            this.wbQrcodeload.Visible = (false);
            this.picQrcode.Visible = (false);
            this.pnlVerifyCode.Visible = (false);

            wbQrcodeload.Dock = DockStyle.Fill;
            // Online, polling waits until the page has loaded; the handler unsubscribes itself after the
            // first Navigated.
            if (isOnline)
            {
                wbQrcodeload.Navigated += this.StartWaitScanQrcode;
            }
            else
            {
                pnlVerifyCode.Visible = (true);
                pnlVerifyCode.Dock = DockStyle.Fill;
                _verifyCodeTimes = 0;
            }
            wbQrcodeload.Navigate(qrcodeUrl);

            wbQrcodeload.Visible = (true);
        }

        private void StartWaitScanQrcode(object sender, EventArgs args)
        {
            this.StartWaitScanQrcode();
            wbQrcodeload.Navigated -= this.StartWaitScanQrcode;
        }
        private void StartWaitScanQrcode()
        {
            // The poll period is the server-given ticks in seconds with a 2 s floor: ticks 5 gives
            // 5000 ms, ticks 1 or 0 gives 2000 ms. This replaces the designer's 5000 ms.
            this.loginTimer.Interval = Math.Max(2000, LoginHelper.Instance.QrcodeVo.ticks * 1000);
            this.loginTimer.Start();
        }

        /// <summary>加载登录二维码</summary>
        /// <param name="context">载荷</param>
        private void LoadQrcode(AsyncContext context)
        {
            // GetLoginQrcode fills QrcodeVo; a null QrcodeVo afterwards counts as a fetch failure
            // and offers the refresh button.
            LoginHelper.Instance.GetLoginQrcode();

            if (LoginHelper.Instance.QrcodeVo == null)
            {
                SafeBeginInvoke(new MethodInvoker(() => { ShowTip(Resources.getQrcodeFial, true); }));
                return;
            }

            // A locally built image wins; showUrl in the browser is used only when building fails,
            // and with neither the error tip is shown.
            Image qrcode = this.BuildLoginQrCode(LoginHelper.Instance.QrcodeVo.url);
            if (qrcode != null)
            {
                // qrcode is captured by the lambda, while IsOnline is read when the lambda runs.
                SafeBeginInvoke(new MethodInvoker(() => { ShowQrcode(qrcode, LoginHelper.Instance.IsOnline); }));
                return;
            }

            if (!string.IsNullOrEmpty(LoginHelper.Instance.QrcodeVo.showUrl))
            {
                SafeBeginInvoke(new MethodInvoker(() => { ShowQrcode(LoginHelper.Instance.QrcodeVo.showUrl, LoginHelper.Instance.IsOnline); }));
                return;
            }

            SafeBeginInvoke(new MethodInvoker(() => { ShowTip(Resources.buildQrcodeError, true); }));
        }

        /// <summary>构建登录二维码</summary>
        private Image BuildLoginQrCode(string url)
        {
            // Returns null instead of throwing when generation fails, which lets LoadQrcode fall
            // back to showUrl.
            Image img = null;
            try
            {
                img = QRCodeHelper.GetQRCode(url, 8, Color.Black, Color.White,
                    QRCodeGenerator.ECCLevel.H, false, false, QRCodeGenerator.EciMode.Default, -1, null, 15, 6, true);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("生成二维码失败:" + url, ex);
            }
            return img;

        }

        private void loginTimer_Tick(object sender, EventArgs e)
        {
            // Stopping at each tick keeps polls from overlapping; ShowLoginResult restarts the
            // timer while the status stays Waiting.
            loginTimer.Stop();
            if (_closed)
            {
                return;
            }
            if(!AsyncManager.Instance.IsRunning(this.PollLogin))
            {
                AsyncManager.Instance.BeginInvoke(this.PollLogin);
            }
        }
        private void PollLogin(AsyncContext context)
        {
            // TryLogin updates LoginVo, which ShowLoginResult then reads on the UI thread.
            LoginHelper.Instance.TryLogin();

            SafeBeginInvoke(new MethodInvoker(this.ShowLoginResult));
        }

        private void ShowLoginResult()
        {
            if(_closed)
            {
                return;
            }
            // Statuses other than these three leave the timer stopped, so polling ends without a
            // message.
            switch (LoginHelper.Instance.LoginVo.status)
            {
                case (int)LoginStatus.Waiting:
                    this.loginTimer.Start();
                    break;
                case (int)LoginStatus.Success:
                    // OnClosed then stops the timer and releases both QR images.
                    this.Close();
                    break;
                case (int)LoginStatus.Fail:
                    ShowTip(Resources.LoginFail, true);
                    break;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            //停止登录
            this._closed = true;
            loginTimer.Stop();
            base.OnClosed(e);
            try
            {
                // Images are detached before disposal so the PictureBoxes never hold disposed
                // images; cleanup errors are ignored because the form is already closed.
                var qImg = picQrcode.Image;
                var offlineImg = picOfflineQrcode.Image;

                picQrcode.Image = null;
                picOfflineQrcode.Image = null;
                if (qImg != null)
                {
                    try { qImg.Dispose(); } catch { }
                }
                if (offlineImg != null)
                {
                    try { offlineImg.Dispose(); } catch { }
                }
            }
            catch { }
        }

        /// <summary>刷新二维码</summary>
        private void btnRefreshQrcode_Click(object sender, EventArgs e)
        {
            // If a load is already running the click does nothing and its tip stays in place.
            if (!AsyncManager.Instance.IsRunning(this.LoadQrcode))
            {
                this.ShowTip(Resources.qrcodeLoading, false);
                AsyncManager.Instance.BeginInvoke(this.LoadQrcode);
            }
        }

        /// <summary>验证验证码</summary>
        private void btnVerifyCode_Click(object sender, EventArgs e)
        {
            labVerifyCodeError.Visible = false;
            // Checked before incrementing, so at most 10 codes are submitted per shown offline QR
            // code; the eleventh click only shows the limit message.
            if (_verifyCodeTimes >= CNS_MaxVerifyCodeTimes)
            {
                labVerifyCodeError.Text = Resources.verifyCodeMaxTimes;
                labVerifyCodeError.Visible = true;
                return;
            }

            string verifyCode = txtVerifyCode.Text.Trim();
            // Blank input is rejected without counting as an attempt.
            if (string.IsNullOrEmpty(verifyCode))
            {
                labVerifyCodeError.Text = Resources.mustInputVerifyCode;
                labVerifyCodeError.Visible = true;
                return;
            }

            _verifyCodeTimes++;

            // OfflineLogin is called directly on the UI thread, and its outcome is read from
            // LoginVo.status right after.
            LoginHelper.Instance.OfflineLogin(verifyCode);
            if (LoginHelper.Instance.LoginVo.status == (int)LoginStatus.Success)
            {
                Close();
                return;
            }

            // Any status other than Success, Waiting included, is reported as a wrong code.
            labVerifyCodeError.Text = Resources.verifyCodeError;
            labVerifyCodeError.Visible = true;
        }
    }
}
