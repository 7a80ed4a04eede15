namespace WelroVex
{
    partial class frmIEDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmIEDialog));
            this.btnOK = new System.Windows.Forms.Button();
            this.prsPercentage = new System.Windows.Forms.ProgressBar();
            this.labDescription = new System.Windows.Forms.Label();
            this.labInformation = new System.Windows.Forms.Label();
            this.ckbShowLog = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(604, 178);
            this.btnOK.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(123, 31);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // prsPercentage
            // 
            this.prsPercentage.Location = new System.Drawing.Point(41, 75);
            this.prsPercentage.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.prsPercentage.Name = "prsPercentage";
            this.prsPercentage.Size = new System.Drawing.Size(685, 29);
            this.prsPercentage.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.prsPercentage.TabIndex = 1;
            // 
            // labDescription
            // 
            this.labDescription.Location = new System.Drawing.Point(39, 11);
            this.labDescription.Name = "labDescription";
            this.labDescription.Size = new System.Drawing.Size(688, 55);
            this.labDescription.TabIndex = 2;
            this.labDescription.Text = "Description...";
            // 
            // labInformation
            // 
            this.labInformation.Location = new System.Drawing.Point(39, 106);
            this.labInformation.Name = "labInformation";
            this.labInformation.Size = new System.Drawing.Size(688, 50);
            this.labInformation.TabIndex = 3;
            this.labInformation.Text = "Processing...";
            // 
            // ckbShowLog
            // 
            this.ckbShowLog.Checked = true;
            this.ckbShowLog.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbShowLog.Location = new System.Drawing.Point(189, 175);
            this.ckbShowLog.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ckbShowLog.Name = "ckbShowLog";
            this.ckbShowLog.Size = new System.Drawing.Size(409, 39);
            this.ckbShowLog.TabIndex = 4;
            this.ckbShowLog.Text = "Show &log when completion";
            this.ckbShowLog.UseVisualStyleBackColor = true;
            // 
            // frmIEDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(769, 220);
            this.Controls.Add(this.ckbShowLog);
            this.Controls.Add(this.labInformation);
            this.Controls.Add(this.labDescription);
            this.Controls.Add(this.prsPercentage);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmIEDialog";
            this.Shown += new System.EventHandler(this.frmIEDialog_Shown);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.ProgressBar prsPercentage;
        private System.Windows.Forms.Label labDescription;
        private System.Windows.Forms.Label labInformation;
        private System.Windows.Forms.CheckBox ckbShowLog;
    }
}
