/*
 * Fixed share dialog: Init fills every label, the image and the read-only download text from
 * localized resources, the copy button puts that text on the clipboard, and loading the form
 * reports screen and event analytics.
 */
using System;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Views.Properties;

namespace Welnolia.Tormetro.Views.Window
{
    internal partial class ShareForm : ToolFormBase
    {
        public ShareForm()
        {
            InitializeComponent();
            this.Init();
        }

        private void Init()
        {
            // Set here, after InitializeComponent, so it takes precedence over whatever the
            // designer resources applied.
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = string.Format("{0}-{1}", Resources.main_menu_name, Resources.share);
            this.txtDownload.Text = Resources.download_page;        
            this.picShare.Image = Resources.分享;
            this.labShareQr.Text = Resources.share_qr;
            this.labShareUrl.Text = Resources.share_downloadurl;
            this.labDownload.Text = Resources.download_lable;
            this.btnCopy.Text = Resources.copy_download_url;
            this.btnClose.Text = Resources.close;
        }
        private void btnCopy_Click(object sender, EventArgs e)
        {
            // Copies whatever the read-only box holds, which Init set to Resources.download_page.
            Clipboard.SetText(this.txtDownload.Text);
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            new ScreenAnalyticsItem(Resources.share).UploadAsync();
            new EventAnalyticsItem(Resources.share, Resources.tip).UploadAsync();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }


    }
}
