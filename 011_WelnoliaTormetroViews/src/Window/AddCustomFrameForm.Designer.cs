namespace Welnolia.Tormetro.Views.Window
{
    partial class AddCustomFrameForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddCustomFrameForm));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.numericUpDown_extent = new System.Windows.Forms.NumericUpDown();
            this.comboBox_frame = new System.Windows.Forms.ComboBox();
            this.button_add = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.pnlStandard = new System.Windows.Forms.TableLayoutPanel();
            this.label9 = new System.Windows.Forms.Label();
            this.cmbDir = new System.Windows.Forms.ComboBox();
            this.tabMain = new System.Windows.Forms.TabControl();
            this.tpStandard = new System.Windows.Forms.TabPage();
            this.tpCustom = new System.Windows.Forms.TabPage();
            this.pnlCustom = new System.Windows.Forms.TableLayoutPanel();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.ndWidth = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.ndHeight = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.txtFrameName = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.cmbCustomDir = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_extent)).BeginInit();
            this.pnlStandard.SuspendLayout();
            this.tabMain.SuspendLayout();
            this.tpStandard.SuspendLayout();
            this.tpCustom.SuspendLayout();
            this.pnlCustom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ndWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ndHeight)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Name = "label2";
            // 
            // numericUpDown_extent
            // 
            resources.ApplyResources(this.numericUpDown_extent, "numericUpDown_extent");
            this.numericUpDown_extent.DecimalPlaces = 3;
            this.numericUpDown_extent.Increment = new decimal(new int[] {
            125,
            0,
            0,
            196608});
            this.numericUpDown_extent.Maximum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.numericUpDown_extent.Name = "numericUpDown_extent";
            // 
            // comboBox_frame
            // 
            this.comboBox_frame.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_frame.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox_frame, "comboBox_frame");
            this.comboBox_frame.Name = "comboBox_frame";
            this.comboBox_frame.MarginChanged += new System.EventHandler(this.comboBox_frame_MarginChanged);
            this.comboBox_frame.SizeChanged += new System.EventHandler(this.comboBox_frame_SizeChanged);
            // 
            // button_add
            // 
            resources.ApplyResources(this.button_add, "button_add");
            this.button_add.Name = "button_add";
            this.button_add.UseVisualStyleBackColor = true;
            this.button_add.Click += new System.EventHandler(this.button_add_Click);
            // 
            // button_cancel
            // 
            resources.ApplyResources(this.button_cancel, "button_cancel");
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.UseVisualStyleBackColor = true;
            this.button_cancel.Click += new System.EventHandler(this.button_cancel_Click);
            // 
            // pnlStandard
            // 
            resources.ApplyResources(this.pnlStandard, "pnlStandard");
            this.pnlStandard.Controls.Add(this.label1, 0, 0);
            this.pnlStandard.Controls.Add(this.label2, 0, 1);
            this.pnlStandard.Controls.Add(this.comboBox_frame, 1, 0);
            this.pnlStandard.Controls.Add(this.numericUpDown_extent, 1, 1);
            this.pnlStandard.Controls.Add(this.label9, 0, 2);
            this.pnlStandard.Controls.Add(this.cmbDir, 1, 2);
            this.pnlStandard.Name = "pnlStandard";
            this.pnlStandard.VisibleChanged += new System.EventHandler(this.pnlStandard_VisibleChanged);
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.BackColor = System.Drawing.Color.Transparent;
            this.label9.Name = "label9";
            // 
            // cmbDir
            // 
            this.cmbDir.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDir.FormattingEnabled = true;
            this.cmbDir.Items.AddRange(new object[] {
            resources.GetString("cmbDir.Items"),
            resources.GetString("cmbDir.Items1"),
            resources.GetString("cmbDir.Items2")});
            resources.ApplyResources(this.cmbDir, "cmbDir");
            this.cmbDir.Name = "cmbDir";
            // 
            // tabMain
            // 
            this.tabMain.Controls.Add(this.tpStandard);
            this.tabMain.Controls.Add(this.tpCustom);
            resources.ApplyResources(this.tabMain, "tabMain");
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            // 
            // tpStandard
            // 
            this.tpStandard.Controls.Add(this.pnlStandard);
            resources.ApplyResources(this.tpStandard, "tpStandard");
            this.tpStandard.Name = "tpStandard";
            this.tpStandard.UseVisualStyleBackColor = true;
            // 
            // tpCustom
            // 
            this.tpCustom.Controls.Add(this.pnlCustom);
            resources.ApplyResources(this.tpCustom, "tpCustom");
            this.tpCustom.Name = "tpCustom";
            this.tpCustom.UseVisualStyleBackColor = true;
            // 
            // pnlCustom
            // 
            resources.ApplyResources(this.pnlCustom, "pnlCustom");
            this.pnlCustom.Controls.Add(this.label3, 0, 0);
            this.pnlCustom.Controls.Add(this.label4, 0, 1);
            this.pnlCustom.Controls.Add(this.ndWidth, 1, 1);
            this.pnlCustom.Controls.Add(this.label5, 0, 2);
            this.pnlCustom.Controls.Add(this.ndHeight, 1, 2);
            this.pnlCustom.Controls.Add(this.label6, 2, 1);
            this.pnlCustom.Controls.Add(this.label7, 2, 2);
            this.pnlCustom.Controls.Add(this.txtFrameName, 1, 0);
            this.pnlCustom.Controls.Add(this.label8, 0, 3);
            this.pnlCustom.Controls.Add(this.cmbCustomDir, 1, 3);
            this.pnlCustom.Name = "pnlCustom";
            this.pnlCustom.VisibleChanged += new System.EventHandler(this.pnlCustom_VisibleChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Name = "label4";
            // 
            // ndWidth
            // 
            resources.ApplyResources(this.ndWidth, "ndWidth");
            this.ndWidth.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.ndWidth.Name = "ndWidth";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Name = "label5";
            // 
            // ndHeight
            // 
            resources.ApplyResources(this.ndHeight, "ndHeight");
            this.ndHeight.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.ndHeight.Name = "ndHeight";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.BackColor = System.Drawing.Color.Transparent;
            this.label7.Name = "label7";
            // 
            // txtFrameName
            // 
            this.pnlCustom.SetColumnSpan(this.txtFrameName, 2);
            resources.ApplyResources(this.txtFrameName, "txtFrameName");
            this.txtFrameName.Name = "txtFrameName";
            this.txtFrameName.MarginChanged += new System.EventHandler(this.txtFrameName_MarginChanged);
            this.txtFrameName.TextChanged += new System.EventHandler(this.txtFrameName_TextChanged);
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.BackColor = System.Drawing.Color.Transparent;
            this.label8.Name = "label8";
            // 
            // cmbCustomDir
            // 
            this.cmbCustomDir.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCustomDir.FormattingEnabled = true;
            this.cmbCustomDir.Items.AddRange(new object[] {
            resources.GetString("cmbCustomDir.Items"),
            resources.GetString("cmbCustomDir.Items1"),
            resources.GetString("cmbCustomDir.Items2")});
            resources.ApplyResources(this.cmbCustomDir, "cmbCustomDir");
            this.cmbCustomDir.Name = "cmbCustomDir";
            // 
            // AddCustomFrameForm
            // 
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.button_cancel;
            this.Controls.Add(this.tabMain);
            this.Controls.Add(this.button_add);
            this.Controls.Add(this.button_cancel);
            this.Name = "AddCustomFrameForm";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_extent)).EndInit();
            this.pnlStandard.ResumeLayout(false);
            this.pnlStandard.PerformLayout();
            this.tabMain.ResumeLayout(false);
            this.tpStandard.ResumeLayout(false);
            this.tpStandard.PerformLayout();
            this.tpCustom.ResumeLayout(false);
            this.tpCustom.PerformLayout();
            this.pnlCustom.ResumeLayout(false);
            this.pnlCustom.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ndWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ndHeight)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBox_frame;
        private System.Windows.Forms.Button button_add;
        private System.Windows.Forms.Button button_cancel;
        private System.Windows.Forms.NumericUpDown numericUpDown_extent;
        private System.Windows.Forms.TableLayoutPanel pnlStandard;
        private System.Windows.Forms.TabControl tabMain;
        private System.Windows.Forms.TabPage tpStandard;
        private System.Windows.Forms.TabPage tpCustom;
        private System.Windows.Forms.TableLayoutPanel pnlCustom;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown ndWidth;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown ndHeight;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox txtFrameName;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox cmbCustomDir;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox cmbDir;
    }
}
