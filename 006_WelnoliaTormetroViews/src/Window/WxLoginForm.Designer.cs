namespace Welnolia.Tormetro.Views.Window
{
    internal partial class WxLoginForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WxLoginForm));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labShareQr = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pnlVerifyCode = new System.Windows.Forms.TableLayoutPanel();
            this.btnVerifyCode = new System.Windows.Forms.Button();
            this.labOfflineTip = new System.Windows.Forms.Label();
            this.labOfflineLine = new System.Windows.Forms.Label();
            this.labVerifyCode = new System.Windows.Forms.Label();
            this.txtVerifyCode = new System.Windows.Forms.TextBox();
            this.picOfflineQrcode = new System.Windows.Forms.PictureBox();
            this.labVerifyCodeError = new System.Windows.Forms.Label();
            this.panNoQrcodePanel = new System.Windows.Forms.TableLayoutPanel();
            this.labNoQrcodeTip = new System.Windows.Forms.Label();
            this.btnRefreshQrcode = new System.Windows.Forms.Button();
            this.picQrcode = new System.Windows.Forms.PictureBox();
            this.wbQrcodeload = new System.Windows.Forms.WebBrowser();
            this.pnlTip = new System.Windows.Forms.Panel();
            this.labTip = new System.Windows.Forms.Label();
            this.loginTimer = new System.Windows.Forms.Timer(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.pnlVerifyCode.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picOfflineQrcode)).BeginInit();
            this.panNoQrcodePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picQrcode)).BeginInit();
            this.pnlTip.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.labShareQr, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.label1, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.pnlTip, 1, 4);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // labShareQr
            // 
            resources.ApplyResources(this.labShareQr, "labShareQr");
            this.labShareQr.Name = "labShareQr";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.FromArgb(255, 102, 0);
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.pnlVerifyCode);
            this.panel1.Controls.Add(this.panNoQrcodePanel);
            this.panel1.Controls.Add(this.picQrcode);
            this.panel1.Controls.Add(this.wbQrcodeload);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // pnlVerifyCode
            // 
            resources.ApplyResources(this.pnlVerifyCode, "pnlVerifyCode");
            this.pnlVerifyCode.Controls.Add(this.btnVerifyCode, 2, 1);
            this.pnlVerifyCode.Controls.Add(this.labOfflineTip, 0, 4);
            this.pnlVerifyCode.Controls.Add(this.labOfflineLine, 0, 3);
            this.pnlVerifyCode.Controls.Add(this.labVerifyCode, 0, 1);
            this.pnlVerifyCode.Controls.Add(this.txtVerifyCode, 1, 1);
            this.pnlVerifyCode.Controls.Add(this.picOfflineQrcode, 0, 0);
            this.pnlVerifyCode.Controls.Add(this.labVerifyCodeError, 1, 2);
            this.pnlVerifyCode.Name = "pnlVerifyCode";
            // 
            // btnVerifyCode
            // 
            resources.ApplyResources(this.btnVerifyCode, "btnVerifyCode");
            this.btnVerifyCode.Name = "btnVerifyCode";
            this.btnVerifyCode.UseVisualStyleBackColor = true;
            this.btnVerifyCode.Click += new System.EventHandler(this.btnVerifyCode_Click);
            // 
            // labOfflineTip
            // 
            this.pnlVerifyCode.SetColumnSpan(this.labOfflineTip, 3);
            resources.ApplyResources(this.labOfflineTip, "labOfflineTip");
            this.labOfflineTip.ForeColor = System.Drawing.Color.Gray;
            this.labOfflineTip.Name = "labOfflineTip";
            // 
            // labOfflineLine
            // 
            this.labOfflineLine.BackColor = System.Drawing.Color.LightGray;
            this.pnlVerifyCode.SetColumnSpan(this.labOfflineLine, 3);
            resources.ApplyResources(this.labOfflineLine, "labOfflineLine");
            this.labOfflineLine.Name = "labOfflineLine";
            // 
            // labVerifyCode
            // 
            resources.ApplyResources(this.labVerifyCode, "labVerifyCode");
            this.labVerifyCode.Name = "labVerifyCode";
            // 
            // txtVerifyCode
            // 
            resources.ApplyResources(this.txtVerifyCode, "txtVerifyCode");
            this.txtVerifyCode.Name = "txtVerifyCode";
            // 
            // picOfflineQrcode
            // 
            resources.ApplyResources(this.picOfflineQrcode, "picOfflineQrcode");
            this.pnlVerifyCode.SetColumnSpan(this.picOfflineQrcode, 3);
            this.picOfflineQrcode.Name = "picOfflineQrcode";
            this.picOfflineQrcode.TabStop = false;
            // 
            // labVerifyCodeError
            // 
            this.pnlVerifyCode.SetColumnSpan(this.labVerifyCodeError, 2);
            resources.ApplyResources(this.labVerifyCodeError, "labVerifyCodeError");
            this.labVerifyCodeError.ForeColor = System.Drawing.Color.Red;
            this.labVerifyCodeError.Name = "labVerifyCodeError";
            // 
            // panNoQrcodePanel
            // 
            resources.ApplyResources(this.panNoQrcodePanel, "panNoQrcodePanel");
            this.panNoQrcodePanel.Controls.Add(this.labNoQrcodeTip, 0, 0);
            this.panNoQrcodePanel.Controls.Add(this.btnRefreshQrcode, 1, 1);
            this.panNoQrcodePanel.Name = "panNoQrcodePanel";
            // 
            // labNoQrcodeTip
            // 
            this.panNoQrcodePanel.SetColumnSpan(this.labNoQrcodeTip, 3);
            resources.ApplyResources(this.labNoQrcodeTip, "labNoQrcodeTip");
            this.labNoQrcodeTip.Name = "labNoQrcodeTip";
            // 
            // btnRefreshQrcode
            // 
            resources.ApplyResources(this.btnRefreshQrcode, "btnRefreshQrcode");
            this.btnRefreshQrcode.Name = "btnRefreshQrcode";
            this.btnRefreshQrcode.UseVisualStyleBackColor = true;
            this.btnRefreshQrcode.Click += new System.EventHandler(this.btnRefreshQrcode_Click);
            // 
            // picQrcode
            // 
            resources.ApplyResources(this.picQrcode, "picQrcode");
            this.picQrcode.Name = "picQrcode";
            this.picQrcode.TabStop = false;
            // 
            // wbQrcodeload
            // 
            this.wbQrcodeload.AllowWebBrowserDrop = false;
            this.wbQrcodeload.CausesValidation = false;
            this.wbQrcodeload.IsWebBrowserContextMenuEnabled = false;
            resources.ApplyResources(this.wbQrcodeload, "wbQrcodeload");
            this.wbQrcodeload.Name = "wbQrcodeload";
            this.wbQrcodeload.ScriptErrorsSuppressed = true;
            this.wbQrcodeload.ScrollBarsEnabled = false;
            this.wbQrcodeload.WebBrowserShortcutsEnabled = false;
            // 
            // pnlTip
            // 
            this.pnlTip.Controls.Add(this.labTip);
            resources.ApplyResources(this.pnlTip, "pnlTip");
            this.pnlTip.Name = "pnlTip";
            // 
            // labTip
            // 
            resources.ApplyResources(this.labTip, "labTip");
            this.labTip.Name = "labTip";
            // 
            // loginTimer
            // 
            this.loginTimer.Interval = 5000;
            this.loginTimer.Tick += new System.EventHandler(this.loginTimer_Tick);
            // 
            // WxLoginForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "WxLoginForm";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.pnlVerifyCode.ResumeLayout(false);
            this.pnlVerifyCode.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picOfflineQrcode)).EndInit();
            this.panNoQrcodePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picQrcode)).EndInit();
            this.pnlTip.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.PictureBox picQrcode;
        private System.Windows.Forms.Label labShareQr;
        private System.Windows.Forms.Label labTip;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Timer loginTimer;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TableLayoutPanel panNoQrcodePanel;
        private System.Windows.Forms.Label labNoQrcodeTip;
        private System.Windows.Forms.Button btnRefreshQrcode;
        private System.Windows.Forms.Panel pnlTip;
        private System.Windows.Forms.TableLayoutPanel pnlVerifyCode;
        private System.Windows.Forms.Button btnVerifyCode;
        private System.Windows.Forms.Label labOfflineTip;
        private System.Windows.Forms.Label labOfflineLine;
        private System.Windows.Forms.Label labVerifyCode;
        private System.Windows.Forms.TextBox txtVerifyCode;
        private System.Windows.Forms.PictureBox picOfflineQrcode;
        private System.Windows.Forms.Label labVerifyCodeError;
        private System.Windows.Forms.WebBrowser wbQrcodeload;
    }
}
