namespace Welnolia.Tormetro.Views.Window
{
    partial class ShareForm
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShareForm));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labDownload = new System.Windows.Forms.Label();
            this.picShare = new System.Windows.Forms.PictureBox();
            this.labShareQr = new System.Windows.Forms.Label();
            this.labShareUrl = new System.Windows.Forms.Label();
            this.txtDownload = new System.Windows.Forms.TextBox();
            this.btnCopy = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picShare)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.labDownload, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.picShare, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.labShareQr, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.labShareUrl, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.txtDownload, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.btnCopy, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.btnClose, 2, 4);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // labDownload
            // 
            resources.ApplyResources(this.labDownload, "labDownload");
            this.labDownload.Name = "labDownload";
            // 
            // picShare
            // 
            resources.ApplyResources(this.picShare, "picShare");
            this.picShare.Name = "picShare";
            this.picShare.TabStop = false;
            // 
            // labShareQr
            // 
            resources.ApplyResources(this.labShareQr, "labShareQr");
            this.labShareQr.Name = "labShareQr";
            // 
            // labShareUrl
            // 
            resources.ApplyResources(this.labShareUrl, "labShareUrl");
            this.labShareUrl.Name = "labShareUrl";
            // 
            // txtDownload
            // 
            this.txtDownload.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.txtDownload, "txtDownload");
            this.txtDownload.Name = "txtDownload";
            this.txtDownload.ReadOnly = true;
            // 
            // btnCopy
            // 
            resources.ApplyResources(this.btnCopy, "btnCopy");
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.UseVisualStyleBackColor = true;
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // ShareForm
            // 
            this.CancelButton = this.btnClose;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ShareForm";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picShare)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.PictureBox picShare;
        private System.Windows.Forms.Label labShareQr;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnCopy;
        private System.Windows.Forms.Label labDownload;
        private System.Windows.Forms.TextBox txtDownload;
        private System.Windows.Forms.Label labShareUrl;
    }
}
