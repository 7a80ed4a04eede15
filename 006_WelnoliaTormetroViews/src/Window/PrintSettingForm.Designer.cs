namespace Welnolia.Tormetro.Views.Window
{
    partial class PrintSettingForm
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrintSettingForm));
            this.textBox_filename = new System.Windows.Forms.ComboBox();
            this.comboBox_var = new System.Windows.Forms.ComboBox();
            this.chkTianzhengyuanquanzi = new System.Windows.Forms.CheckBox();
            this.label14 = new System.Windows.Forms.Label();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.radSortLRTB = new System.Windows.Forms.RadioButton();
            this.radSortTBLR = new System.Windows.Forms.RadioButton();
            this.radSortLRBT = new System.Windows.Forms.RadioButton();
            this.radSortBTLR = new System.Windows.Forms.RadioButton();
            this.radSortNumber = new System.Windows.Forms.RadioButton();
            this.txtStartNumber = new System.Windows.Forms.TextBox();
            this.pnlBorder = new System.Windows.Forms.TableLayoutPanel();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.ndPaddingTop = new System.Windows.Forms.NumericUpDown();
            this.ndPaddingBottom = new System.Windows.Forms.NumericUpDown();
            this.ndPaddingLeft = new System.Windows.Forms.NumericUpDown();
            this.ndPaddingRight = new System.Windows.Forms.NumericUpDown();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label10 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.tableLayoutPanel9 = new System.Windows.Forms.TableLayoutPanel();
            this.chxEnableWucha = new System.Windows.Forms.CheckBox();
            this.chxEnableAdjustRotation = new System.Windows.Forms.CheckBox();
            this.chkTufuxiuzheng = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel10 = new System.Windows.Forms.TableLayoutPanel();
            this.btnAddLayer = new System.Windows.Forms.Button();
            this.txtFrameLayer = new System.Windows.Forms.ComboBox();
            this.btnSelLayer = new System.Windows.Forms.Button();
            this.tableLayoutPanel13 = new System.Windows.Forms.TableLayoutPanel();
            this.radStandardAnd5Scale = new System.Windows.Forms.RadioButton();
            this.radStandardAnd10Scale = new System.Windows.Forms.RadioButton();
            this.radStandardScale = new System.Windows.Forms.RadioButton();
            this.radAnyScale = new System.Windows.Forms.RadioButton();
            this.tableLayoutPanel14 = new System.Windows.Forms.TableLayoutPanel();
            this.radBlockBlock = new System.Windows.Forms.RadioButton();
            this.radBlockRect = new System.Windows.Forms.RadioButton();
            this.radBlock = new System.Windows.Forms.RadioButton();
            this.label33 = new System.Windows.Forms.Label();
            this.tableLayoutPanel20 = new System.Windows.Forms.TableLayoutPanel();
            this.chxEnableBlock = new System.Windows.Forms.CheckBox();
            this.chkEnabledExternalReference = new System.Windows.Forms.CheckBox();
            this.chxEnablePolyline = new System.Windows.Forms.CheckBox();
            this.chkOnlyWidth0RectFrame = new System.Windows.Forms.CheckBox();
            this.label29 = new System.Windows.Forms.Label();
            this.tableLayoutPanel17 = new System.Windows.Forms.TableLayoutPanel();
            this.txtTumingtuhaoLayer = new System.Windows.Forms.ComboBox();
            this.btnAddTumingtuhaoLayer = new System.Windows.Forms.Button();
            this.btnSelTumingtuhaoLayer = new System.Windows.Forms.Button();
            this.label30 = new System.Windows.Forms.Label();
            this.chxMergPdf = new System.Windows.Forms.CheckBox();
            this.chkDisableNotes = new System.Windows.Forms.CheckBox();
            this.radSelectFrame = new System.Windows.Forms.RadioButton();
            this.radAtt = new System.Windows.Forms.RadioButton();
            this.radLayer = new System.Windows.Forms.RadioButton();
            this.radBlend = new System.Windows.Forms.RadioButton();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.label28 = new System.Windows.Forms.Label();
            this.radTextBlockBlock = new System.Windows.Forms.RadioButton();
            this.radTextBlockRect = new System.Windows.Forms.RadioButton();
            this.radTextBlock = new System.Windows.Forms.RadioButton();
            this.label17 = new System.Windows.Forms.Label();
            this.pnlConfigExport = new System.Windows.Forms.FlowLayoutPanel();
            this.pnlMain = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel7 = new System.Windows.Forms.TableLayoutPanel();
            this.button_ok = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.tableLayoutPanel8 = new System.Windows.Forms.TableLayoutPanel();
            this.btnImportConfig = new System.Windows.Forms.Button();
            this.btnExportConfig = new System.Windows.Forms.Button();
            this.btnSetLicenseServoce = new System.Windows.Forms.Button();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel6 = new System.Windows.Forms.TableLayoutPanel();
            this.chkPrintLayer = new System.Windows.Forms.CheckBox();
            this.chkShowFrameSize = new System.Windows.Forms.CheckBox();
            this.chkScaleLineweights = new System.Windows.Forms.CheckBox();
            this.chkPoltToumingdu = new System.Windows.Forms.CheckBox();
            this.chxPrintLineweights = new System.Windows.Forms.CheckBox();
            this.chkCaptureAllFontAsGeometry = new System.Windows.Forms.CheckBox();
            this.chkCaptureFont = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.label32 = new System.Windows.Forms.Label();
            this.label31 = new System.Windows.Forms.Label();
            this.tableLayoutPanel18 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel19 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.label18 = new System.Windows.Forms.Label();
            this.panSortTip = new System.Windows.Forms.TableLayoutPanel();
            this.labSortTip1 = new System.Windows.Forms.Label();
            this.labSortTip2 = new System.Windows.Forms.Label();
            this.labSortTip3 = new System.Windows.Forms.Label();
            this.labSortTip4 = new System.Windows.Forms.Label();
            this.labSortTip5 = new System.Windows.Forms.Label();
            this.labSortTip6 = new System.Windows.Forms.Label();
            this.labSortTip7 = new System.Windows.Forms.Label();
            this.labSortTip8 = new System.Windows.Forms.Label();
            this.labSortTip9 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.label26 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.label16 = new System.Windows.Forms.Label();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel15 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.label27 = new System.Windows.Forms.Label();
            this.cmbXuanzhuan = new System.Windows.Forms.ComboBox();
            this.cmbRotationAngle = new System.Windows.Forms.ComboBox();
            this.labelRotationAngle = new System.Windows.Forms.Label();
            this.cmbXuanzhuanFangxiang = new System.Windows.Forms.ComboBox();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel11 = new System.Windows.Forms.TableLayoutPanel();
            this.cbxPrintRange = new System.Windows.Forms.ComboBox();
            this.label34 = new System.Windows.Forms.Label();
            this.flowLayoutPanel2.SuspendLayout();
            this.pnlBorder.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ndPaddingTop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ndPaddingBottom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ndPaddingLeft)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ndPaddingRight)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel9.SuspendLayout();
            this.tableLayoutPanel10.SuspendLayout();
            this.tableLayoutPanel13.SuspendLayout();
            this.tableLayoutPanel14.SuspendLayout();
            this.tableLayoutPanel20.SuspendLayout();
            this.tableLayoutPanel17.SuspendLayout();
            this.pnlMain.SuspendLayout();
            this.tableLayoutPanel7.SuspendLayout();
            this.tableLayoutPanel8.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.tableLayoutPanel6.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel18.SuspendLayout();
            this.tableLayoutPanel19.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            this.panSortTip.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.tableLayoutPanel15.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.tableLayoutPanel11.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBox_filename
            // 
            resources.ApplyResources(this.textBox_filename, "textBox_filename");
            this.textBox_filename.Name = "textBox_filename";
            this.textBox_filename.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBox_filename_KeyUp);
            this.textBox_filename.MouseUp += new System.Windows.Forms.MouseEventHandler(this.textBox_filename_MouseUp);
            // 
            // comboBox_var
            // 
            this.comboBox_var.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_var.FormattingEnabled = true;
            this.comboBox_var.Items.AddRange(new object[] {
            resources.GetString("comboBox_var.Items"),
            resources.GetString("comboBox_var.Items1"),
            resources.GetString("comboBox_var.Items2")});
            resources.ApplyResources(this.comboBox_var, "comboBox_var");
            this.comboBox_var.Name = "comboBox_var";
            this.comboBox_var.SelectedIndexChanged += new System.EventHandler(this.comboBox_var_SelectedIndexChanged);
            // 
            // chkTianzhengyuanquanzi
            // 
            resources.ApplyResources(this.chkTianzhengyuanquanzi, "chkTianzhengyuanquanzi");
            this.chkTianzhengyuanquanzi.Checked = true;
            this.chkTianzhengyuanquanzi.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkTianzhengyuanquanzi.Name = "chkTianzhengyuanquanzi";
            this.chkTianzhengyuanquanzi.UseVisualStyleBackColor = true;
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            this.toolTip.SetToolTip(this.label14, resources.GetString("label14.ToolTip"));
            // 
            // flowLayoutPanel2
            // 
            resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
            this.flowLayoutPanel2.Controls.Add(this.radSortLRTB);
            this.flowLayoutPanel2.Controls.Add(this.radSortTBLR);
            this.flowLayoutPanel2.Controls.Add(this.radSortLRBT);
            this.flowLayoutPanel2.Controls.Add(this.radSortBTLR);
            this.flowLayoutPanel2.Controls.Add(this.radSortNumber);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            // 
            // radSortLRTB
            // 
            resources.ApplyResources(this.radSortLRTB, "radSortLRTB");
            this.radSortLRTB.Name = "radSortLRTB";
            this.radSortLRTB.TabStop = true;
            this.radSortLRTB.UseVisualStyleBackColor = true;
            this.radSortLRTB.CheckedChanged += new System.EventHandler(this.radSort_CheckedChanged);
            // 
            // radSortTBLR
            // 
            resources.ApplyResources(this.radSortTBLR, "radSortTBLR");
            this.radSortTBLR.Name = "radSortTBLR";
            this.radSortTBLR.TabStop = true;
            this.radSortTBLR.UseVisualStyleBackColor = true;
            this.radSortTBLR.CheckedChanged += new System.EventHandler(this.radSort_CheckedChanged);
            // 
            // radSortLRBT
            // 
            resources.ApplyResources(this.radSortLRBT, "radSortLRBT");
            this.radSortLRBT.Name = "radSortLRBT";
            this.radSortLRBT.TabStop = true;
            this.radSortLRBT.UseVisualStyleBackColor = true;
            this.radSortLRBT.CheckedChanged += new System.EventHandler(this.radSort_CheckedChanged);
            // 
            // radSortBTLR
            // 
            resources.ApplyResources(this.radSortBTLR, "radSortBTLR");
            this.radSortBTLR.Name = "radSortBTLR";
            this.radSortBTLR.TabStop = true;
            this.radSortBTLR.UseVisualStyleBackColor = true;
            this.radSortBTLR.CheckedChanged += new System.EventHandler(this.radSort_CheckedChanged);
            // 
            // radSortNumber
            // 
            resources.ApplyResources(this.radSortNumber, "radSortNumber");
            this.radSortNumber.Name = "radSortNumber";
            this.radSortNumber.TabStop = true;
            this.radSortNumber.UseVisualStyleBackColor = true;
            this.radSortNumber.CheckedChanged += new System.EventHandler(this.radSort_CheckedChanged);
            // 
            // txtStartNumber
            // 
            resources.ApplyResources(this.txtStartNumber, "txtStartNumber");
            this.txtStartNumber.Name = "txtStartNumber";
            this.txtStartNumber.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtStartNumber_KeyPress);
            // 
            // pnlBorder
            // 
            resources.ApplyResources(this.pnlBorder, "pnlBorder");
            this.pnlBorder.Controls.Add(this.label2, 0, 1);
            this.pnlBorder.Controls.Add(this.label3, 2, 0);
            this.pnlBorder.Controls.Add(this.label4, 2, 1);
            this.pnlBorder.Controls.Add(this.label1, 0, 0);
            this.pnlBorder.Controls.Add(this.label5, 3, 0);
            this.pnlBorder.Controls.Add(this.label6, 3, 1);
            this.pnlBorder.Controls.Add(this.label7, 5, 0);
            this.pnlBorder.Controls.Add(this.label8, 5, 1);
            this.pnlBorder.Controls.Add(this.ndPaddingTop, 1, 0);
            this.pnlBorder.Controls.Add(this.ndPaddingBottom, 1, 1);
            this.pnlBorder.Controls.Add(this.ndPaddingLeft, 4, 0);
            this.pnlBorder.Controls.Add(this.ndPaddingRight, 4, 1);
            this.pnlBorder.Name = "pnlBorder";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // ndPaddingTop
            // 
            this.ndPaddingTop.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ndPaddingTop.DecimalPlaces = 1;
            resources.ApplyResources(this.ndPaddingTop, "ndPaddingTop");
            this.ndPaddingTop.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.ndPaddingTop.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.ndPaddingTop.Name = "ndPaddingTop";
            // 
            // ndPaddingBottom
            // 
            this.ndPaddingBottom.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ndPaddingBottom.DecimalPlaces = 1;
            resources.ApplyResources(this.ndPaddingBottom, "ndPaddingBottom");
            this.ndPaddingBottom.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.ndPaddingBottom.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.ndPaddingBottom.Name = "ndPaddingBottom";
            // 
            // ndPaddingLeft
            // 
            this.ndPaddingLeft.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ndPaddingLeft.DecimalPlaces = 1;
            resources.ApplyResources(this.ndPaddingLeft, "ndPaddingLeft");
            this.ndPaddingLeft.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.ndPaddingLeft.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.ndPaddingLeft.Name = "ndPaddingLeft";
            // 
            // ndPaddingRight
            // 
            this.ndPaddingRight.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ndPaddingRight.DecimalPlaces = 1;
            resources.ApplyResources(this.ndPaddingRight, "ndPaddingRight");
            this.ndPaddingRight.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.ndPaddingRight.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.ndPaddingRight.Name = "ndPaddingRight";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.label10, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.label13, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label11, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.label9, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.label15, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel9, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel10, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel13, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel14, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.label33, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel20, 1, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.label11.Name = "label11";
            this.toolTip.SetToolTip(this.label11, resources.GetString("label11.ToolTip"));
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // tableLayoutPanel9
            // 
            resources.ApplyResources(this.tableLayoutPanel9, "tableLayoutPanel9");
            this.tableLayoutPanel9.Controls.Add(this.chxEnableWucha, 0, 0);
            this.tableLayoutPanel9.Controls.Add(this.chxEnableAdjustRotation, 1, 0);
            this.tableLayoutPanel9.Controls.Add(this.chkTufuxiuzheng, 2, 0);
            this.tableLayoutPanel9.Name = "tableLayoutPanel9";
            // 
            // chxEnableWucha
            // 
            resources.ApplyResources(this.chxEnableWucha, "chxEnableWucha");
            this.chxEnableWucha.Name = "chxEnableWucha";
            this.chxEnableWucha.UseVisualStyleBackColor = true;
            // 
            // chxEnableAdjustRotation
            // 
            resources.ApplyResources(this.chxEnableAdjustRotation, "chxEnableAdjustRotation");
            this.chxEnableAdjustRotation.Name = "chxEnableAdjustRotation";
            this.toolTip.SetToolTip(this.chxEnableAdjustRotation, resources.GetString("chxEnableAdjustRotation.ToolTip"));
            this.chxEnableAdjustRotation.UseVisualStyleBackColor = true;
            // 
            // chkTufuxiuzheng
            // 
            resources.ApplyResources(this.chkTufuxiuzheng, "chkTufuxiuzheng");
            this.chkTufuxiuzheng.Name = "chkTufuxiuzheng";
            this.toolTip.SetToolTip(this.chkTufuxiuzheng, resources.GetString("chkTufuxiuzheng.ToolTip"));
            this.chkTufuxiuzheng.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel10
            // 
            resources.ApplyResources(this.tableLayoutPanel10, "tableLayoutPanel10");
            this.tableLayoutPanel10.Controls.Add(this.btnAddLayer, 1, 0);
            this.tableLayoutPanel10.Controls.Add(this.txtFrameLayer, 0, 0);
            this.tableLayoutPanel10.Controls.Add(this.btnSelLayer, 2, 0);
            this.tableLayoutPanel10.Name = "tableLayoutPanel10";
            // 
            // btnAddLayer
            // 
            resources.ApplyResources(this.btnAddLayer, "btnAddLayer");
            this.btnAddLayer.Name = "btnAddLayer";
            this.btnAddLayer.UseVisualStyleBackColor = true;
            this.btnAddLayer.Click += new System.EventHandler(this.btnAddLayer_Click);
            // 
            // txtFrameLayer
            // 
            resources.ApplyResources(this.txtFrameLayer, "txtFrameLayer");
            this.txtFrameLayer.Name = "txtFrameLayer";
            this.toolTip.SetToolTip(this.txtFrameLayer, resources.GetString("txtFrameLayer.ToolTip"));
            // 
            // btnSelLayer
            // 
            resources.ApplyResources(this.btnSelLayer, "btnSelLayer");
            this.btnSelLayer.Name = "btnSelLayer";
            this.btnSelLayer.UseVisualStyleBackColor = true;
            this.btnSelLayer.Click += new System.EventHandler(this.btnSelLayer_Click);
            // 
            // tableLayoutPanel13
            // 
            resources.ApplyResources(this.tableLayoutPanel13, "tableLayoutPanel13");
            this.tableLayoutPanel13.Controls.Add(this.radStandardAnd5Scale, 3, 0);
            this.tableLayoutPanel13.Controls.Add(this.radStandardAnd10Scale, 2, 0);
            this.tableLayoutPanel13.Controls.Add(this.radStandardScale, 1, 0);
            this.tableLayoutPanel13.Controls.Add(this.radAnyScale, 0, 0);
            this.tableLayoutPanel13.Name = "tableLayoutPanel13";
            // 
            // radStandardAnd5Scale
            // 
            resources.ApplyResources(this.radStandardAnd5Scale, "radStandardAnd5Scale");
            this.radStandardAnd5Scale.Name = "radStandardAnd5Scale";
            this.radStandardAnd5Scale.TabStop = true;
            this.radStandardAnd5Scale.UseVisualStyleBackColor = true;
            // 
            // radStandardAnd10Scale
            // 
            resources.ApplyResources(this.radStandardAnd10Scale, "radStandardAnd10Scale");
            this.radStandardAnd10Scale.Name = "radStandardAnd10Scale";
            this.radStandardAnd10Scale.TabStop = true;
            this.radStandardAnd10Scale.UseVisualStyleBackColor = true;
            // 
            // radStandardScale
            // 
            resources.ApplyResources(this.radStandardScale, "radStandardScale");
            this.radStandardScale.Name = "radStandardScale";
            this.radStandardScale.TabStop = true;
            this.radStandardScale.UseVisualStyleBackColor = true;
            // 
            // radAnyScale
            // 
            resources.ApplyResources(this.radAnyScale, "radAnyScale");
            this.radAnyScale.Name = "radAnyScale";
            this.radAnyScale.TabStop = true;
            this.radAnyScale.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel14
            // 
            resources.ApplyResources(this.tableLayoutPanel14, "tableLayoutPanel14");
            this.tableLayoutPanel14.Controls.Add(this.radBlockBlock, 2, 0);
            this.tableLayoutPanel14.Controls.Add(this.radBlockRect, 1, 0);
            this.tableLayoutPanel14.Controls.Add(this.radBlock, 0, 0);
            this.tableLayoutPanel14.Name = "tableLayoutPanel14";
            // 
            // radBlockBlock
            // 
            resources.ApplyResources(this.radBlockBlock, "radBlockBlock");
            this.radBlockBlock.Name = "radBlockBlock";
            this.radBlockBlock.TabStop = true;
            this.toolTip.SetToolTip(this.radBlockBlock, resources.GetString("radBlockBlock.ToolTip"));
            this.radBlockBlock.UseVisualStyleBackColor = true;
            // 
            // radBlockRect
            // 
            resources.ApplyResources(this.radBlockRect, "radBlockRect");
            this.radBlockRect.Name = "radBlockRect";
            this.radBlockRect.TabStop = true;
            this.toolTip.SetToolTip(this.radBlockRect, resources.GetString("radBlockRect.ToolTip"));
            this.radBlockRect.UseVisualStyleBackColor = true;
            // 
            // radBlock
            // 
            resources.ApplyResources(this.radBlock, "radBlock");
            this.radBlock.Name = "radBlock";
            this.radBlock.TabStop = true;
            this.toolTip.SetToolTip(this.radBlock, resources.GetString("radBlock.ToolTip"));
            this.radBlock.UseVisualStyleBackColor = true;
            // 
            // label33
            // 
            resources.ApplyResources(this.label33, "label33");
            this.label33.Name = "label33";
            // 
            // tableLayoutPanel20
            // 
            resources.ApplyResources(this.tableLayoutPanel20, "tableLayoutPanel20");
            this.tableLayoutPanel20.Controls.Add(this.chxEnableBlock, 0, 0);
            this.tableLayoutPanel20.Controls.Add(this.chkEnabledExternalReference, 1, 0);
            this.tableLayoutPanel20.Controls.Add(this.chxEnablePolyline, 2, 0);
            this.tableLayoutPanel20.Controls.Add(this.chkOnlyWidth0RectFrame, 3, 0);
            this.tableLayoutPanel20.Name = "tableLayoutPanel20";
            // 
            // chxEnableBlock
            // 
            resources.ApplyResources(this.chxEnableBlock, "chxEnableBlock");
            this.chxEnableBlock.Name = "chxEnableBlock";
            this.toolTip.SetToolTip(this.chxEnableBlock, resources.GetString("chxEnableBlock.ToolTip"));
            this.chxEnableBlock.UseVisualStyleBackColor = true;
            this.chxEnableBlock.CheckedChanged += new System.EventHandler(this.chxEnableBlock_CheckedChanged);
            // 
            // chkEnabledExternalReference
            // 
            resources.ApplyResources(this.chkEnabledExternalReference, "chkEnabledExternalReference");
            this.chkEnabledExternalReference.Name = "chkEnabledExternalReference";
            this.toolTip.SetToolTip(this.chkEnabledExternalReference, resources.GetString("chkEnabledExternalReference.ToolTip"));
            this.chkEnabledExternalReference.UseVisualStyleBackColor = true;
            // 
            // chxEnablePolyline
            // 
            resources.ApplyResources(this.chxEnablePolyline, "chxEnablePolyline");
            this.chxEnablePolyline.Name = "chxEnablePolyline";
            this.toolTip.SetToolTip(this.chxEnablePolyline, resources.GetString("chxEnablePolyline.ToolTip"));
            this.chxEnablePolyline.UseVisualStyleBackColor = true;
            this.chxEnablePolyline.CheckedChanged += new System.EventHandler(this.chxEnablePolyline_CheckedChanged);
            // 
            // chkOnlyWidth0RectFrame
            // 
            resources.ApplyResources(this.chkOnlyWidth0RectFrame, "chkOnlyWidth0RectFrame");
            this.chkOnlyWidth0RectFrame.Name = "chkOnlyWidth0RectFrame";
            this.toolTip.SetToolTip(this.chkOnlyWidth0RectFrame, resources.GetString("chkOnlyWidth0RectFrame.ToolTip"));
            this.chkOnlyWidth0RectFrame.UseVisualStyleBackColor = true;
            // 
            // label29
            // 
            resources.ApplyResources(this.label29, "label29");
            this.label29.Name = "label29";
            // 
            // tableLayoutPanel17
            // 
            resources.ApplyResources(this.tableLayoutPanel17, "tableLayoutPanel17");
            this.tableLayoutPanel17.Controls.Add(this.txtTumingtuhaoLayer, 0, 0);
            this.tableLayoutPanel17.Controls.Add(this.btnAddTumingtuhaoLayer, 1, 0);
            this.tableLayoutPanel17.Controls.Add(this.btnSelTumingtuhaoLayer, 2, 0);
            this.tableLayoutPanel17.Name = "tableLayoutPanel17";
            // 
            // txtTumingtuhaoLayer
            // 
            resources.ApplyResources(this.txtTumingtuhaoLayer, "txtTumingtuhaoLayer");
            this.txtTumingtuhaoLayer.Name = "txtTumingtuhaoLayer";
            this.toolTip.SetToolTip(this.txtTumingtuhaoLayer, resources.GetString("txtTumingtuhaoLayer.ToolTip"));
            // 
            // btnAddTumingtuhaoLayer
            // 
            resources.ApplyResources(this.btnAddTumingtuhaoLayer, "btnAddTumingtuhaoLayer");
            this.btnAddTumingtuhaoLayer.Name = "btnAddTumingtuhaoLayer";
            this.btnAddTumingtuhaoLayer.UseVisualStyleBackColor = true;
            this.btnAddTumingtuhaoLayer.Click += new System.EventHandler(this.btnAddTumingtuhaoLayer_Click);
            // 
            // btnSelTumingtuhaoLayer
            // 
            resources.ApplyResources(this.btnSelTumingtuhaoLayer, "btnSelTumingtuhaoLayer");
            this.btnSelTumingtuhaoLayer.Name = "btnSelTumingtuhaoLayer";
            this.btnSelTumingtuhaoLayer.UseVisualStyleBackColor = true;
            this.btnSelTumingtuhaoLayer.Click += new System.EventHandler(this.btnSelTumingtuhaoLayer_Click);
            // 
            // label30
            // 
            resources.ApplyResources(this.label30, "label30");
            this.label30.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.label30.Name = "label30";
            this.toolTip.SetToolTip(this.label30, resources.GetString("label30.ToolTip"));
            // 
            // chxMergPdf
            // 
            resources.ApplyResources(this.chxMergPdf, "chxMergPdf");
            this.chxMergPdf.Name = "chxMergPdf";
            this.toolTip.SetToolTip(this.chxMergPdf, resources.GetString("chxMergPdf.ToolTip"));
            this.chxMergPdf.UseVisualStyleBackColor = true;
            // 
            // chkDisableNotes
            // 
            resources.ApplyResources(this.chkDisableNotes, "chkDisableNotes");
            this.chkDisableNotes.Checked = true;
            this.chkDisableNotes.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkDisableNotes.Name = "chkDisableNotes";
            this.chkDisableNotes.UseVisualStyleBackColor = true;
            // 
            // radSelectFrame
            // 
            resources.ApplyResources(this.radSelectFrame, "radSelectFrame");
            this.radSelectFrame.Name = "radSelectFrame";
            this.radSelectFrame.TabStop = true;
            this.radSelectFrame.UseVisualStyleBackColor = true;
            // 
            // radAtt
            // 
            resources.ApplyResources(this.radAtt, "radAtt");
            this.radAtt.Name = "radAtt";
            this.radAtt.TabStop = true;
            this.radAtt.UseVisualStyleBackColor = true;
            // 
            // radLayer
            // 
            resources.ApplyResources(this.radLayer, "radLayer");
            this.radLayer.Name = "radLayer";
            this.radLayer.TabStop = true;
            this.radLayer.UseVisualStyleBackColor = true;
            // 
            // radBlend
            // 
            resources.ApplyResources(this.radBlend, "radBlend");
            this.radBlend.Name = "radBlend";
            this.radBlend.TabStop = true;
            this.radBlend.UseVisualStyleBackColor = true;
            // 
            // label28
            // 
            resources.ApplyResources(this.label28, "label28");
            this.label28.Name = "label28";
            this.toolTip.SetToolTip(this.label28, resources.GetString("label28.ToolTip"));
            // 
            // radTextBlockBlock
            // 
            resources.ApplyResources(this.radTextBlockBlock, "radTextBlockBlock");
            this.radTextBlockBlock.Name = "radTextBlockBlock";
            this.radTextBlockBlock.TabStop = true;
            this.toolTip.SetToolTip(this.radTextBlockBlock, resources.GetString("radTextBlockBlock.ToolTip"));
            this.radTextBlockBlock.UseVisualStyleBackColor = true;
            // 
            // radTextBlockRect
            // 
            resources.ApplyResources(this.radTextBlockRect, "radTextBlockRect");
            this.radTextBlockRect.Name = "radTextBlockRect";
            this.radTextBlockRect.TabStop = true;
            this.toolTip.SetToolTip(this.radTextBlockRect, resources.GetString("radTextBlockRect.ToolTip"));
            this.radTextBlockRect.UseVisualStyleBackColor = true;
            // 
            // radTextBlock
            // 
            resources.ApplyResources(this.radTextBlock, "radTextBlock");
            this.radTextBlock.Name = "radTextBlock";
            this.radTextBlock.TabStop = true;
            this.toolTip.SetToolTip(this.radTextBlock, resources.GetString("radTextBlock.ToolTip"));
            this.radTextBlock.UseVisualStyleBackColor = true;
            // 
            // label17
            // 
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            this.toolTip.SetToolTip(this.label17, resources.GetString("label17.ToolTip"));
            // 
            // pnlConfigExport
            // 
            resources.ApplyResources(this.pnlConfigExport, "pnlConfigExport");
            this.pnlConfigExport.Name = "pnlConfigExport";
            // 
            // pnlMain
            // 
            resources.ApplyResources(this.pnlMain, "pnlMain");
            this.pnlMain.Controls.Add(this.tableLayoutPanel7, 1, 6);
            this.pnlMain.Controls.Add(this.tableLayoutPanel8, 0, 6);
            this.pnlMain.Controls.Add(this.groupBox7, 0, 4);
            this.pnlMain.Controls.Add(this.groupBox3, 0, 1);
            this.pnlMain.Controls.Add(this.groupBox2, 1, 0);
            this.pnlMain.Controls.Add(this.groupBox1, 0, 0);
            this.pnlMain.Controls.Add(this.groupBox6, 0, 3);
            this.pnlMain.Controls.Add(this.tableLayoutPanel15, 0, 2);
            this.pnlMain.Name = "pnlMain";
            // 
            // tableLayoutPanel7
            // 
            resources.ApplyResources(this.tableLayoutPanel7, "tableLayoutPanel7");
            this.tableLayoutPanel7.Controls.Add(this.button_ok, 1, 0);
            this.tableLayoutPanel7.Controls.Add(this.button_cancel, 0, 0);
            this.tableLayoutPanel7.Name = "tableLayoutPanel7";
            // 
            // button_ok
            // 
            resources.ApplyResources(this.button_ok, "button_ok");
            this.button_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_ok.Name = "button_ok";
            this.button_ok.UseVisualStyleBackColor = true;
            this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
            // 
            // button_cancel
            // 
            resources.ApplyResources(this.button_cancel, "button_cancel");
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.UseVisualStyleBackColor = true;
            this.button_cancel.Click += new System.EventHandler(this.button_cancel_Click);
            // 
            // tableLayoutPanel8
            // 
            resources.ApplyResources(this.tableLayoutPanel8, "tableLayoutPanel8");
            this.tableLayoutPanel8.Controls.Add(this.btnImportConfig, 1, 0);
            this.tableLayoutPanel8.Controls.Add(this.btnExportConfig, 0, 0);
            this.tableLayoutPanel8.Controls.Add(this.btnSetLicenseServoce, 2, 0);
            this.tableLayoutPanel8.Name = "tableLayoutPanel8";
            // 
            // btnImportConfig
            // 
            resources.ApplyResources(this.btnImportConfig, "btnImportConfig");
            this.btnImportConfig.Name = "btnImportConfig";
            this.btnImportConfig.UseVisualStyleBackColor = true;
            this.btnImportConfig.Click += new System.EventHandler(this.btnImportConfig_Click);
            // 
            // btnExportConfig
            // 
            resources.ApplyResources(this.btnExportConfig, "btnExportConfig");
            this.btnExportConfig.Name = "btnExportConfig";
            this.btnExportConfig.UseVisualStyleBackColor = true;
            this.btnExportConfig.Click += new System.EventHandler(this.btnExportConfig_Click);
            // 
            // btnSetLicenseServoce
            // 
            resources.ApplyResources(this.btnSetLicenseServoce, "btnSetLicenseServoce");
            this.btnSetLicenseServoce.Name = "btnSetLicenseServoce";
            this.btnSetLicenseServoce.UseVisualStyleBackColor = true;
            this.btnSetLicenseServoce.Click += new System.EventHandler(this.btnSetLicenseService_Click);
            // 
            // groupBox7
            // 
            resources.ApplyResources(this.groupBox7, "groupBox7");
            this.pnlMain.SetColumnSpan(this.groupBox7, 2);
            this.groupBox7.Controls.Add(this.tableLayoutPanel6);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.TabStop = false;
            // 
            // tableLayoutPanel6
            // 
            resources.ApplyResources(this.tableLayoutPanel6, "tableLayoutPanel6");
            this.tableLayoutPanel6.Controls.Add(this.chkPrintLayer, 0, 0);
            this.tableLayoutPanel6.Controls.Add(this.chkShowFrameSize, 1, 1);
            this.tableLayoutPanel6.Controls.Add(this.chkScaleLineweights, 0, 1);
            this.tableLayoutPanel6.Controls.Add(this.chkPoltToumingdu, 4, 0);
            this.tableLayoutPanel6.Controls.Add(this.chxPrintLineweights, 3, 0);
            this.tableLayoutPanel6.Controls.Add(this.chkCaptureAllFontAsGeometry, 2, 0);
            this.tableLayoutPanel6.Controls.Add(this.chkCaptureFont, 1, 0);
            this.tableLayoutPanel6.Name = "tableLayoutPanel6";
            // 
            // chkPrintLayer
            // 
            resources.ApplyResources(this.chkPrintLayer, "chkPrintLayer");
            this.chkPrintLayer.Checked = true;
            this.chkPrintLayer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkPrintLayer.Name = "chkPrintLayer";
            this.chkPrintLayer.UseVisualStyleBackColor = true;
            // 
            // chkShowFrameSize
            // 
            resources.ApplyResources(this.chkShowFrameSize, "chkShowFrameSize");
            this.tableLayoutPanel6.SetColumnSpan(this.chkShowFrameSize, 3);
            this.chkShowFrameSize.Name = "chkShowFrameSize";
            this.chkShowFrameSize.UseVisualStyleBackColor = true;
            // 
            // chkScaleLineweights
            // 
            resources.ApplyResources(this.chkScaleLineweights, "chkScaleLineweights");
            this.chkScaleLineweights.Checked = true;
            this.chkScaleLineweights.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkScaleLineweights.Name = "chkScaleLineweights";
            this.chkScaleLineweights.UseVisualStyleBackColor = true;
            // 
            // chkPoltToumingdu
            // 
            resources.ApplyResources(this.chkPoltToumingdu, "chkPoltToumingdu");
            this.chkPoltToumingdu.Name = "chkPoltToumingdu";
            this.chkPoltToumingdu.UseVisualStyleBackColor = true;
            // 
            // chxPrintLineweights
            // 
            resources.ApplyResources(this.chxPrintLineweights, "chxPrintLineweights");
            this.chxPrintLineweights.Checked = true;
            this.chxPrintLineweights.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chxPrintLineweights.Name = "chxPrintLineweights";
            this.chxPrintLineweights.UseVisualStyleBackColor = true;
            // 
            // chkCaptureAllFontAsGeometry
            // 
            resources.ApplyResources(this.chkCaptureAllFontAsGeometry, "chkCaptureAllFontAsGeometry");
            this.chkCaptureAllFontAsGeometry.Checked = true;
            this.chkCaptureAllFontAsGeometry.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkCaptureAllFontAsGeometry.Name = "chkCaptureAllFontAsGeometry";
            this.chkCaptureAllFontAsGeometry.UseVisualStyleBackColor = true;
            // 
            // chkCaptureFont
            // 
            resources.ApplyResources(this.chkCaptureFont, "chkCaptureFont");
            this.chkCaptureFont.Checked = true;
            this.chkCaptureFont.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkCaptureFont.Name = "chkCaptureFont";
            this.chkCaptureFont.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.tableLayoutPanel2);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.label29, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.label30, 1, 2);
            this.tableLayoutPanel2.Controls.Add(this.label32, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.label31, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel17, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel18, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel19, 1, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // label32
            // 
            resources.ApplyResources(this.label32, "label32");
            this.label32.Name = "label32";
            // 
            // label31
            // 
            resources.ApplyResources(this.label31, "label31");
            this.label31.Name = "label31";
            // 
            // tableLayoutPanel18
            // 
            resources.ApplyResources(this.tableLayoutPanel18, "tableLayoutPanel18");
            this.tableLayoutPanel18.Controls.Add(this.radSelectFrame, 0, 0);
            this.tableLayoutPanel18.Controls.Add(this.radAtt, 1, 0);
            this.tableLayoutPanel18.Controls.Add(this.radLayer, 2, 0);
            this.tableLayoutPanel18.Controls.Add(this.radBlend, 3, 0);
            this.tableLayoutPanel18.Name = "tableLayoutPanel18";
            // 
            // tableLayoutPanel19
            // 
            resources.ApplyResources(this.tableLayoutPanel19, "tableLayoutPanel19");
            this.tableLayoutPanel19.Controls.Add(this.radTextBlockBlock, 2, 0);
            this.tableLayoutPanel19.Controls.Add(this.radTextBlock, 0, 0);
            this.tableLayoutPanel19.Controls.Add(this.radTextBlockRect, 1, 0);
            this.tableLayoutPanel19.Name = "tableLayoutPanel19";
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.tableLayoutPanel5);
            this.groupBox2.Name = "groupBox2";
            this.pnlMain.SetRowSpan(this.groupBox2, 2);
            this.groupBox2.TabStop = false;
            // 
            // tableLayoutPanel5
            // 
            resources.ApplyResources(this.tableLayoutPanel5, "tableLayoutPanel5");
            this.tableLayoutPanel5.Controls.Add(this.label18, 0, 1);
            this.tableLayoutPanel5.Controls.Add(this.label14, 0, 2);
            this.tableLayoutPanel5.Controls.Add(this.txtStartNumber, 1, 2);
            this.tableLayoutPanel5.Controls.Add(this.flowLayoutPanel2, 0, 0);
            this.tableLayoutPanel5.Controls.Add(this.panSortTip, 1, 0);
            this.tableLayoutPanel5.Controls.Add(this.label12, 1, 1);
            this.tableLayoutPanel5.Controls.Add(this.label19, 2, 1);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            // 
            // label18
            // 
            resources.ApplyResources(this.label18, "label18");
            this.label18.BackColor = System.Drawing.Color.LightGray;
            this.label18.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label18.Name = "label18";
            // 
            // panSortTip
            // 
            resources.ApplyResources(this.panSortTip, "panSortTip");
            this.panSortTip.Controls.Add(this.labSortTip1, 1, 1);
            this.panSortTip.Controls.Add(this.labSortTip2, 2, 1);
            this.panSortTip.Controls.Add(this.labSortTip3, 3, 1);
            this.panSortTip.Controls.Add(this.labSortTip4, 1, 2);
            this.panSortTip.Controls.Add(this.labSortTip5, 2, 2);
            this.panSortTip.Controls.Add(this.labSortTip6, 3, 2);
            this.panSortTip.Controls.Add(this.labSortTip7, 1, 3);
            this.panSortTip.Controls.Add(this.labSortTip8, 2, 3);
            this.panSortTip.Controls.Add(this.labSortTip9, 3, 3);
            this.panSortTip.Controls.Add(this.label20, 0, 1);
            this.panSortTip.Controls.Add(this.label21, 0, 2);
            this.panSortTip.Controls.Add(this.label22, 0, 3);
            this.panSortTip.Controls.Add(this.label23, 0, 4);
            this.panSortTip.Controls.Add(this.label24, 1, 4);
            this.panSortTip.Controls.Add(this.label25, 2, 4);
            this.panSortTip.Controls.Add(this.label26, 3, 4);
            this.panSortTip.Name = "panSortTip";
            // 
            // labSortTip1
            // 
            resources.ApplyResources(this.labSortTip1, "labSortTip1");
            this.labSortTip1.BackColor = System.Drawing.Color.LightSkyBlue;
            this.labSortTip1.Name = "labSortTip1";
            // 
            // labSortTip2
            // 
            resources.ApplyResources(this.labSortTip2, "labSortTip2");
            this.labSortTip2.BackColor = System.Drawing.Color.LightSkyBlue;
            this.labSortTip2.Name = "labSortTip2";
            // 
            // labSortTip3
            // 
            resources.ApplyResources(this.labSortTip3, "labSortTip3");
            this.labSortTip3.BackColor = System.Drawing.Color.LightSkyBlue;
            this.labSortTip3.Name = "labSortTip3";
            // 
            // labSortTip4
            // 
            resources.ApplyResources(this.labSortTip4, "labSortTip4");
            this.labSortTip4.BackColor = System.Drawing.Color.LightSkyBlue;
            this.labSortTip4.Name = "labSortTip4";
            // 
            // labSortTip5
            // 
            resources.ApplyResources(this.labSortTip5, "labSortTip5");
            this.labSortTip5.BackColor = System.Drawing.Color.LightSkyBlue;
            this.labSortTip5.Name = "labSortTip5";
            // 
            // labSortTip6
            // 
            resources.ApplyResources(this.labSortTip6, "labSortTip6");
            this.labSortTip6.BackColor = System.Drawing.Color.LightSkyBlue;
            this.labSortTip6.Name = "labSortTip6";
            // 
            // labSortTip7
            // 
            resources.ApplyResources(this.labSortTip7, "labSortTip7");
            this.labSortTip7.BackColor = System.Drawing.Color.LightSkyBlue;
            this.labSortTip7.Name = "labSortTip7";
            // 
            // labSortTip8
            // 
            resources.ApplyResources(this.labSortTip8, "labSortTip8");
            this.labSortTip8.BackColor = System.Drawing.Color.LightSkyBlue;
            this.labSortTip8.Name = "labSortTip8";
            // 
            // labSortTip9
            // 
            resources.ApplyResources(this.labSortTip9, "labSortTip9");
            this.labSortTip9.BackColor = System.Drawing.Color.LightSkyBlue;
            this.labSortTip9.Name = "labSortTip9";
            // 
            // label20
            // 
            resources.ApplyResources(this.label20, "label20");
            this.label20.BackColor = System.Drawing.Color.LightGray;
            this.label20.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label20.Name = "label20";
            // 
            // label21
            // 
            resources.ApplyResources(this.label21, "label21");
            this.label21.BackColor = System.Drawing.Color.LightGray;
            this.label21.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label21.Name = "label21";
            // 
            // label22
            // 
            resources.ApplyResources(this.label22, "label22");
            this.label22.BackColor = System.Drawing.Color.LightGray;
            this.label22.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label22.Name = "label22";
            // 
            // label23
            // 
            resources.ApplyResources(this.label23, "label23");
            this.label23.BackColor = System.Drawing.Color.LightGray;
            this.label23.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label23.Name = "label23";
            // 
            // label24
            // 
            resources.ApplyResources(this.label24, "label24");
            this.label24.BackColor = System.Drawing.Color.LightGray;
            this.label24.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label24.Name = "label24";
            // 
            // label25
            // 
            resources.ApplyResources(this.label25, "label25");
            this.label25.BackColor = System.Drawing.Color.LightGray;
            this.label25.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label25.Name = "label25";
            // 
            // label26
            // 
            resources.ApplyResources(this.label26, "label26");
            this.label26.BackColor = System.Drawing.Color.LightGray;
            this.label26.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label26.Name = "label26";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.BackColor = System.Drawing.Color.LightGray;
            this.label12.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label12.Name = "label12";
            // 
            // label19
            // 
            resources.ApplyResources(this.label19, "label19");
            this.label19.BackColor = System.Drawing.Color.LightGray;
            this.label19.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.label19.Name = "label19";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.tableLayoutPanel4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // tableLayoutPanel4
            // 
            resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
            this.tableLayoutPanel4.Controls.Add(this.comboBox_var, 1, 1);
            this.tableLayoutPanel4.Controls.Add(this.textBox_filename, 1, 0);
            this.tableLayoutPanel4.Controls.Add(this.chkTianzhengyuanquanzi, 2, 0);
            this.tableLayoutPanel4.Controls.Add(this.label17, 0, 1);
            this.tableLayoutPanel4.Controls.Add(this.label16, 0, 0);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            // 
            // groupBox6
            // 
            resources.ApplyResources(this.groupBox6, "groupBox6");
            this.pnlMain.SetColumnSpan(this.groupBox6, 2);
            this.groupBox6.Controls.Add(this.tableLayoutPanel1);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.TabStop = false;
            // 
            // tableLayoutPanel15
            // 
            resources.ApplyResources(this.tableLayoutPanel15, "tableLayoutPanel15");
            this.pnlMain.SetColumnSpan(this.tableLayoutPanel15, 2);
            this.tableLayoutPanel15.Controls.Add(this.groupBox4, 0, 0);
            this.tableLayoutPanel15.Controls.Add(this.groupBox5, 1, 0);
            this.tableLayoutPanel15.Controls.Add(this.groupBox8, 2, 0);
            this.tableLayoutPanel15.Name = "tableLayoutPanel15";
            // 
            // groupBox4
            // 
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Controls.Add(this.pnlBorder);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // groupBox5
            // 
            resources.ApplyResources(this.groupBox5, "groupBox5");
            this.groupBox5.Controls.Add(this.tableLayoutPanel3);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.TabStop = false;
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.label28, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.cmbXuanzhuan, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.cmbXuanzhuanFangxiang, 2, 0);
            this.tableLayoutPanel3.Controls.Add(this.labelRotationAngle, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.cmbRotationAngle, 1, 1);
            this.tableLayoutPanel3.Controls.Add(this.label27, 0, 2);
            this.tableLayoutPanel3.Controls.Add(this.chxMergPdf, 1, 2);
            this.tableLayoutPanel3.Controls.Add(this.chkDisableNotes, 2, 2);
            this.tableLayoutPanel3.AutoSize = true;
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // label27
            // 
            resources.ApplyResources(this.label27, "label27");
            this.label27.Name = "label27";
            // 
            // cmbXuanzhuan
            // 
            this.cmbXuanzhuan.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbXuanzhuan.FormattingEnabled = true;
            this.cmbXuanzhuan.Items.AddRange(new object[] {
            resources.GetString("cmbXuanzhuan.Items"),
            resources.GetString("cmbXuanzhuan.Items1"),
            resources.GetString("cmbXuanzhuan.Items2"),
            resources.GetString("cmbXuanzhuan.Items3")});
            resources.ApplyResources(this.cmbXuanzhuan, "cmbXuanzhuan");
            this.cmbXuanzhuan.Name = "cmbXuanzhuan";
            this.cmbXuanzhuan.SelectedIndexChanged += new System.EventHandler(this.cmbXuanzhuan_SelectedIndexChanged);
            // 
            // cmbRotationAngle
            // 
            this.cmbRotationAngle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRotationAngle.Items.AddRange(new object[] {
            "0°",
            "90°",
            "180°",
            "270°"});
            this.cmbRotationAngle.Name = "cmbRotationAngle";
            this.cmbRotationAngle.TabIndex = 6;
            this.cmbRotationAngle.Width = this.cmbXuanzhuan.Width;
            // 
            // labelRotationAngle
            // 
            this.labelRotationAngle.AutoSize = true;
            this.labelRotationAngle.Anchor = System.Windows.Forms.AnchorStyles.Right;
            resources.ApplyResources(this.labelRotationAngle, "labelRotationAngle");
            this.labelRotationAngle.Name = "labelRotationAngle";
            // 
            // cmbXuanzhuanFangxiang
            // 
            this.cmbXuanzhuanFangxiang.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbXuanzhuanFangxiang.FormattingEnabled = true;
            this.cmbXuanzhuanFangxiang.Items.AddRange(new object[] {
            resources.GetString("cmbXuanzhuanFangxiang.Items"),
            resources.GetString("cmbXuanzhuanFangxiang.Items1"),
            resources.GetString("cmbXuanzhuanFangxiang.Items2")});
            resources.ApplyResources(this.cmbXuanzhuanFangxiang, "cmbXuanzhuanFangxiang");
            this.cmbXuanzhuanFangxiang.Name = "cmbXuanzhuanFangxiang";
            // 
            // groupBox8
            // 
            resources.ApplyResources(this.groupBox8, "groupBox8");
            this.groupBox8.Controls.Add(this.tableLayoutPanel11);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.TabStop = false;
            // 
            // tableLayoutPanel11
            // 
            resources.ApplyResources(this.tableLayoutPanel11, "tableLayoutPanel11");
            this.tableLayoutPanel11.Controls.Add(this.cbxPrintRange, 1, 0);
            this.tableLayoutPanel11.Controls.Add(this.label34, 0, 0);
            this.tableLayoutPanel11.Name = "tableLayoutPanel11";
            // 
            // cbxPrintRange
            // 
            resources.ApplyResources(this.cbxPrintRange, "cbxPrintRange");
            this.cbxPrintRange.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxPrintRange.FormattingEnabled = true;
            this.cbxPrintRange.Items.AddRange(new object[] {
            resources.GetString("cbxPrintRange.Items"),
            resources.GetString("cbxPrintRange.Items1"),
            resources.GetString("cbxPrintRange.Items2")});
            this.cbxPrintRange.Name = "cbxPrintRange";
            // 
            // label34
            // 
            resources.ApplyResources(this.label34, "label34");
            this.label34.Name = "label34";
            // 
            // PrintSettingForm
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.button_cancel;
            this.Controls.Add(this.pnlMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.Name = "PrintSettingForm";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SetFileNameForm_FormClosed);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.pnlBorder.ResumeLayout(false);
            this.pnlBorder.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ndPaddingTop)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ndPaddingBottom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ndPaddingLeft)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ndPaddingRight)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel9.ResumeLayout(false);
            this.tableLayoutPanel9.PerformLayout();
            this.tableLayoutPanel10.ResumeLayout(false);
            this.tableLayoutPanel10.PerformLayout();
            this.tableLayoutPanel13.ResumeLayout(false);
            this.tableLayoutPanel13.PerformLayout();
            this.tableLayoutPanel14.ResumeLayout(false);
            this.tableLayoutPanel14.PerformLayout();
            this.tableLayoutPanel20.ResumeLayout(false);
            this.tableLayoutPanel20.PerformLayout();
            this.tableLayoutPanel17.ResumeLayout(false);
            this.tableLayoutPanel17.PerformLayout();
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.tableLayoutPanel7.ResumeLayout(false);
            this.tableLayoutPanel7.PerformLayout();
            this.tableLayoutPanel8.ResumeLayout(false);
            this.tableLayoutPanel8.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.tableLayoutPanel6.ResumeLayout(false);
            this.tableLayoutPanel6.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel18.ResumeLayout(false);
            this.tableLayoutPanel18.PerformLayout();
            this.tableLayoutPanel19.ResumeLayout(false);
            this.tableLayoutPanel19.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.tableLayoutPanel5.ResumeLayout(false);
            this.tableLayoutPanel5.PerformLayout();
            this.panSortTip.ResumeLayout(false);
            this.panSortTip.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.tableLayoutPanel15.ResumeLayout(false);
            this.tableLayoutPanel15.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.tableLayoutPanel11.ResumeLayout(false);
            this.tableLayoutPanel11.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox textBox_filename;
        private System.Windows.Forms.ComboBox comboBox_var;
        private System.Windows.Forms.TableLayoutPanel pnlBorder;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown ndPaddingTop;
        private System.Windows.Forms.NumericUpDown ndPaddingBottom;
        private System.Windows.Forms.NumericUpDown ndPaddingLeft;
        private System.Windows.Forms.NumericUpDown ndPaddingRight;
        private System.Windows.Forms.CheckBox chxEnableWucha;
        private System.Windows.Forms.CheckBox chxEnableAdjustRotation;
        private System.Windows.Forms.CheckBox chxMergPdf;
        private System.Windows.Forms.CheckBox chxEnablePolyline;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.ComboBox txtFrameLayer;
        private System.Windows.Forms.RadioButton radSortLRTB;
        private System.Windows.Forms.RadioButton radSortTBLR;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.RadioButton radSortNumber;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.CheckBox chkTianzhengyuanquanzi;
        private System.Windows.Forms.Button btnAddLayer;
        private System.Windows.Forms.CheckBox chkTufuxiuzheng;
        private System.Windows.Forms.RadioButton radSelectFrame;
        private System.Windows.Forms.RadioButton radAtt;
        private System.Windows.Forms.RadioButton radLayer;
        private System.Windows.Forms.RadioButton radAnyScale;
        private System.Windows.Forms.RadioButton radStandardScale;
        private System.Windows.Forms.RadioButton radStandardAnd10Scale;
        private System.Windows.Forms.RadioButton radStandardAnd5Scale;
        private System.Windows.Forms.CheckBox chkOnlyWidth0RectFrame;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.RadioButton radBlend;
        private System.Windows.Forms.RadioButton radSortLRBT;
        private System.Windows.Forms.RadioButton radSortBTLR;
        private System.Windows.Forms.FlowLayoutPanel pnlConfigExport;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.RadioButton radBlock;
        private System.Windows.Forms.RadioButton radBlockRect;
        private System.Windows.Forms.RadioButton radBlockBlock;
        private System.Windows.Forms.CheckBox chkDisableNotes;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TextBox txtStartNumber;
        private System.Windows.Forms.TableLayoutPanel pnlMain;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.TableLayoutPanel panSortTip;
        private System.Windows.Forms.Label labSortTip1;
        private System.Windows.Forms.Label labSortTip2;
        private System.Windows.Forms.Label labSortTip3;
        private System.Windows.Forms.Label labSortTip4;
        private System.Windows.Forms.Label labSortTip5;
        private System.Windows.Forms.Label labSortTip6;
        private System.Windows.Forms.Label labSortTip7;
        private System.Windows.Forms.Label labSortTip8;
        private System.Windows.Forms.Label labSortTip9;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel6;
        private System.Windows.Forms.CheckBox chkShowFrameSize;
        private System.Windows.Forms.CheckBox chkPrintLayer;
        private System.Windows.Forms.CheckBox chkScaleLineweights;
        private System.Windows.Forms.CheckBox chkCaptureAllFontAsGeometry;
        private System.Windows.Forms.CheckBox chkPoltToumingdu;
        private System.Windows.Forms.CheckBox chxPrintLineweights;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel7;
        private System.Windows.Forms.Button button_ok;
        private System.Windows.Forms.Button button_cancel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel8;
        private System.Windows.Forms.Button btnImportConfig;
        private System.Windows.Forms.Button btnExportConfig;
        private System.Windows.Forms.Button btnSetLicenseServoce;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel9;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel10;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel13;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel14;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel15;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.ComboBox cmbRotationAngle;
        private System.Windows.Forms.Label labelRotationAngle;
        private System.Windows.Forms.ComboBox cmbXuanzhuan;
        private System.Windows.Forms.ComboBox cmbXuanzhuanFangxiang;
        private System.Windows.Forms.CheckBox chkEnabledExternalReference;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel17;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.ComboBox txtTumingtuhaoLayer;
        private System.Windows.Forms.Button btnAddTumingtuhaoLayer;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.RadioButton radTextBlockBlock;
        private System.Windows.Forms.RadioButton radTextBlockRect;
        private System.Windows.Forms.RadioButton radTextBlock;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel18;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel19;
        private System.Windows.Forms.CheckBox chxEnableBlock;
        private System.Windows.Forms.Label label33;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel20;
        private System.Windows.Forms.CheckBox chkCaptureFont;
        private System.Windows.Forms.Button btnSelLayer;
        private System.Windows.Forms.Button btnSelTumingtuhaoLayer;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel11;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.ComboBox cbxPrintRange;
    }
}
