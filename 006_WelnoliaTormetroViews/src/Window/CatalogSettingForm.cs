/*
 * Shows a modal dialog for editing a CatalogSetting and writes the values back only if the user
 * confirms. GetSetting copies each numeric and location field into its own control, shows the
 * dialog, and on OK copies the controls back into the same object. InitializeComponent must run
 * first, and it does so in the constructor, because it creates every control and loads its text
 * and layout from the form's resources.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Entity;

namespace Welnolia.Tormetro.Views.Window
{
    /// <summary>
    /// Each NumericUpDown maps to one numeric CatalogSetting property, and each ComboBox maps to
    /// one location property, stored as its item index.
    /// </summary>
    internal class CatalogSettingForm : ToolFormBase
    {
        private IContainer components;
        private Button btnOk;
        private Button btnCancel;
        private NumericUpDown nudScale;
        private TableLayoutPanel tableLayoutPanel1;
        private Label label1;
        private Label label4;
        private FlowLayoutPanel flowLayoutPanel1;
        private TextBox textBox1;
        private Label label2;
        private NumericUpDown nudRowHeight;
        private Label label3;
        private Label label5;
        private Label label6;
        private TableLayoutPanel tableLayoutPanel2;
        private Label label7;
        private Label label8;
        private Label label9;
        private Label label10;
        private NumericUpDown nudNoWidth;
        private NumericUpDown nudNumberWidth;
        private NumericUpDown nudNameWidth;
        private NumericUpDown nudFrameWidth;
        private NumericUpDown nudTextHeight;
        private Label label11;
        private Label label12;
        private Label label13;
        private Label label14;
        private NumericUpDown nudVMargin;
        private Label label15;
        private TableLayoutPanel tableLayoutPanel3;
        private Label label16;
        private Label label17;
        private Label label18;
        private Label label19;
        private Label label20;
        private Label label21;
        private ComboBox cmbTitleLocation;
        private ComboBox cmbHeaderLocation;
        private ComboBox cmbNoLocation;
        private ComboBox cmbNumberLocation;
        private ComboBox cmbNameLocation;
        private ComboBox cmbFrameLocation;
        private NumericUpDown nudHMargin;

        public CatalogSettingForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true only when the dialog closes with OK, and only then is catalogSetting
        /// changed; Cancel or closing the window leaves it untouched and returns false.
        /// </summary>
        public static bool GetSetting(IWin32Window windows, CatalogSetting catalogSetting)
        {
            CatalogSettingForm instance = new();
            // NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so
            // Scale 0 fails here because nudScale's minimum is 1, and a negative width or height
            // fails against the default minimum of 0.
            instance.nudScale.Value = catalogSetting.Scale;
            instance.nudRowHeight.Value = catalogSetting.RowHeight;
            instance.nudNoWidth.Value = catalogSetting.NoWidth;
            instance.nudNumberWidth.Value = catalogSetting.NumberWidth;
            instance.nudNameWidth.Value = catalogSetting.NameWidth;
            instance.nudFrameWidth.Value = catalogSetting.FrameWidth;
            instance.nudTextHeight.Value = catalogSetting.TextHeight;
            instance.nudVMargin.Value = catalogSetting.VMargin;
            instance.nudHMargin.Value = catalogSetting.HMargin;
            
            // A SelectedIndex of -1 clears the selection, and any index of 10 or more throws,
            // because each list is filled with ten resource strings.
            instance.cmbTitleLocation.SelectedIndex = catalogSetting.TitleLocation;
            instance.cmbHeaderLocation.SelectedIndex = catalogSetting.HeaderLocation;
            instance.cmbNoLocation.SelectedIndex = catalogSetting.NoLocation;
            instance.cmbNumberLocation.SelectedIndex = catalogSetting.NumberLocation;
            instance.cmbNameLocation.SelectedIndex = catalogSetting.NameLocation;
            instance.cmbFrameLocation.SelectedIndex = catalogSetting.FrameLocation;
            instance.StartPosition = FormStartPosition.CenterParent;
            // btnOk and btnCancel carry DialogResult values, so clicking either one ends
            // ShowDialog without an event handler.
            if (instance.ShowDialog(windows) == DialogResult.OK)
            {
                // nudScale sets no DecimalPlaces, so it shows whole numbers, and the cast keeps
                // the integer part; the other fields keep the full decimal.
                catalogSetting.Scale = (int)instance.nudScale.Value;
                catalogSetting.RowHeight = instance.nudRowHeight.Value;
                catalogSetting.NoWidth = instance.nudNoWidth.Value;
                catalogSetting.NumberWidth = instance.nudNumberWidth.Value;
                catalogSetting.NameWidth = instance.nudNameWidth.Value;
                catalogSetting.FrameWidth = instance.nudFrameWidth.Value;
                catalogSetting.TextHeight = instance.nudTextHeight.Value;
                catalogSetting.VMargin = instance.nudVMargin.Value;
                catalogSetting.HMargin = instance.nudHMargin.Value;

                // With DropDownList style the user can only choose listed items, but an index that
                // started as -1 stays -1 unless the user picks an item.
                catalogSetting.TitleLocation = instance.cmbTitleLocation.SelectedIndex;
                catalogSetting.HeaderLocation = instance.cmbHeaderLocation.SelectedIndex;
                catalogSetting.NoLocation = instance.cmbNoLocation.SelectedIndex;
                catalogSetting.NumberLocation = instance.cmbNumberLocation.SelectedIndex;
                catalogSetting.NameLocation = instance.cmbNameLocation.SelectedIndex;
                catalogSetting.FrameLocation = instance.cmbFrameLocation.SelectedIndex;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Disposes the designer component container only when disposing explicitly; the base class
        /// then releases the form and its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended and each NumericUpDown is kept in BeginInit until every property is
        /// set, so values such as Value are checked against the final Minimum and Maximum, not the
        /// defaults.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CatalogSettingForm));
            btnOk = new Button();
            btnCancel = new Button();
            nudScale = new NumericUpDown();
            tableLayoutPanel1 = new TableLayoutPanel();
            label1 = new Label();
            label4 = new Label();
            flowLayoutPanel1 = new FlowLayoutPanel();
            textBox1 = new TextBox();
            label2 = new Label();
            nudRowHeight = new NumericUpDown();
            label3 = new Label();
            label5 = new Label();
            label6 = new Label();
            tableLayoutPanel2 = new TableLayoutPanel();
            label7 = new Label();
            label8 = new Label();
            label9 = new Label();
            label10 = new Label();
            nudNoWidth = new NumericUpDown();
            nudNumberWidth = new NumericUpDown();
            nudNameWidth = new NumericUpDown();
            nudFrameWidth = new NumericUpDown();
            nudTextHeight = new NumericUpDown();
            label11 = new Label();
            label12 = new Label();
            label13 = new Label();
            label14 = new Label();
            nudVMargin = new NumericUpDown();
            label15 = new Label();
            tableLayoutPanel3 = new TableLayoutPanel();
            label16 = new Label();
            label17 = new Label();
            label18 = new Label();
            label19 = new Label();
            label20 = new Label();
            label21 = new Label();
            cmbTitleLocation = new ComboBox();
            cmbHeaderLocation = new ComboBox();
            cmbNoLocation = new ComboBox();
            cmbNumberLocation = new ComboBox();
            cmbNameLocation = new ComboBox();
            cmbFrameLocation = new ComboBox();
            nudHMargin = new NumericUpDown();
            ((ISupportInitialize)nudScale).BeginInit();
            tableLayoutPanel1.SuspendLayout();
            flowLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)nudRowHeight).BeginInit();
            tableLayoutPanel2.SuspendLayout();
            ((ISupportInitialize)nudNoWidth).BeginInit();
            ((ISupportInitialize)nudNumberWidth).BeginInit();
            ((ISupportInitialize)nudNameWidth).BeginInit();
            ((ISupportInitialize)nudFrameWidth).BeginInit();
            ((ISupportInitialize)nudTextHeight).BeginInit();
            ((ISupportInitialize)nudVMargin).BeginInit();
            tableLayoutPanel3.SuspendLayout();
            ((ISupportInitialize)nudHMargin).BeginInit();
            SuspendLayout();
            // 
            // btnOk
            // 
            resources.ApplyResources(btnOk, "btnOk");
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Name = "btnOk";
            btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // nudScale
            // 
            resources.ApplyResources(nudScale, "nudScale");
            nudScale.Maximum = new decimal(new int[] { 276447231, 23283, 0, 0 });
            nudScale.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            nudScale.Name = "nudScale";
            nudScale.Value = new decimal(new int[] { 100, 0, 0, 0 });
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
            tableLayoutPanel1.Controls.Add(label1, 0, 0);
            tableLayoutPanel1.Controls.Add(nudScale, 1, 10);
            tableLayoutPanel1.Controls.Add(label4, 0, 10);
            tableLayoutPanel1.Controls.Add(flowLayoutPanel1, 0, 12);
            tableLayoutPanel1.Controls.Add(textBox1, 1, 0);
            tableLayoutPanel1.Controls.Add(label2, 0, 5);
            tableLayoutPanel1.Controls.Add(nudRowHeight, 1, 5);
            tableLayoutPanel1.Controls.Add(label3, 1, 6);
            tableLayoutPanel1.Controls.Add(label5, 1, 8);
            tableLayoutPanel1.Controls.Add(label6, 0, 7);
            tableLayoutPanel1.Controls.Add(tableLayoutPanel2, 1, 7);
            tableLayoutPanel1.Controls.Add(nudTextHeight, 1, 1);
            tableLayoutPanel1.Controls.Add(label11, 0, 1);
            tableLayoutPanel1.Controls.Add(label12, 1, 2);
            tableLayoutPanel1.Controls.Add(label13, 1, 4);
            tableLayoutPanel1.Controls.Add(label14, 0, 3);
            tableLayoutPanel1.Controls.Add(nudVMargin, 1, 3);
            tableLayoutPanel1.Controls.Add(label15, 0, 9);
            tableLayoutPanel1.Controls.Add(tableLayoutPanel3, 1, 9);
            tableLayoutPanel1.Controls.Add(nudHMargin, 2, 3);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(flowLayoutPanel1, "flowLayoutPanel1");
            tableLayoutPanel1.SetColumnSpan(flowLayoutPanel1, 5);
            flowLayoutPanel1.Controls.Add(btnOk);
            flowLayoutPanel1.Controls.Add(btnCancel);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // textBox1
            // 
            tableLayoutPanel1.SetColumnSpan(textBox1, 4);
            resources.ApplyResources(textBox1, "textBox1");
            textBox1.Name = "textBox1";
            textBox1.ReadOnly = true;
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // nudRowHeight
            // 
            resources.ApplyResources(nudRowHeight, "nudRowHeight");
            nudRowHeight.DecimalPlaces = 2;
            nudRowHeight.Maximum = new decimal(new int[] { 276447231, 23283, 0, 0 });
            nudRowHeight.Name = "nudRowHeight";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            tableLayoutPanel1.SetColumnSpan(label3, 4);
            label3.Name = "label3";
            // 
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            tableLayoutPanel1.SetColumnSpan(label5, 4);
            label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.Name = "label6";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(tableLayoutPanel2, "tableLayoutPanel2");
            tableLayoutPanel1.SetColumnSpan(tableLayoutPanel2, 4);
            tableLayoutPanel2.Controls.Add(label7, 0, 0);
            tableLayoutPanel2.Controls.Add(label8, 1, 0);
            tableLayoutPanel2.Controls.Add(label9, 2, 0);
            tableLayoutPanel2.Controls.Add(label10, 3, 0);
            tableLayoutPanel2.Controls.Add(nudNoWidth, 0, 1);
            tableLayoutPanel2.Controls.Add(nudNumberWidth, 1, 1);
            tableLayoutPanel2.Controls.Add(nudNameWidth, 2, 1);
            tableLayoutPanel2.Controls.Add(nudFrameWidth, 3, 1);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // label7
            // 
            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";
            // 
            // label8
            // 
            resources.ApplyResources(label8, "label8");
            label8.Name = "label8";
            // 
            // label9
            // 
            resources.ApplyResources(label9, "label9");
            label9.Name = "label9";
            // 
            // label10
            // 
            resources.ApplyResources(label10, "label10");
            label10.Name = "label10";
            // 
            // nudNoWidth
            // 
            resources.ApplyResources(nudNoWidth, "nudNoWidth");
            nudNoWidth.DecimalPlaces = 2;
            nudNoWidth.Maximum = new decimal(new int[] { 276447231, 23283, 0, 0 });
            nudNoWidth.Name = "nudNoWidth";
            // 
            // nudNumberWidth
            // 
            resources.ApplyResources(nudNumberWidth, "nudNumberWidth");
            nudNumberWidth.DecimalPlaces = 2;
            nudNumberWidth.Maximum = new decimal(new int[] { 276447231, 23283, 0, 0 });
            nudNumberWidth.Name = "nudNumberWidth";
            // 
            // nudNameWidth
            // 
            resources.ApplyResources(nudNameWidth, "nudNameWidth");
            nudNameWidth.DecimalPlaces = 2;
            nudNameWidth.Maximum = new decimal(new int[] { 276447231, 23283, 0, 0 });
            nudNameWidth.Name = "nudNameWidth";
            // 
            // nudFrameWidth
            // 
            resources.ApplyResources(nudFrameWidth, "nudFrameWidth");
            nudFrameWidth.DecimalPlaces = 2;
            nudFrameWidth.Maximum = new decimal(new int[] { 276447231, 23283, 0, 0 });
            nudFrameWidth.Name = "nudFrameWidth";
            // 
            // nudTextHeight
            // 
            resources.ApplyResources(nudTextHeight, "nudTextHeight");
            nudTextHeight.DecimalPlaces = 2;
            nudTextHeight.Maximum = new decimal(new int[] { 276447231, 23283, 0, 0 });
            nudTextHeight.Name = "nudTextHeight";
            // 
            // label11
            // 
            resources.ApplyResources(label11, "label11");
            label11.Name = "label11";
            // 
            // label12
            // 
            resources.ApplyResources(label12, "label12");
            tableLayoutPanel1.SetColumnSpan(label12, 4);
            label12.Name = "label12";
            // 
            // label13
            // 
            resources.ApplyResources(label13, "label13");
            tableLayoutPanel1.SetColumnSpan(label13, 4);
            label13.Name = "label13";
            // 
            // label14
            // 
            resources.ApplyResources(label14, "label14");
            label14.Name = "label14";
            // 
            // nudVMargin
            // 
            resources.ApplyResources(nudVMargin, "nudVMargin");
            nudVMargin.DecimalPlaces = 2;
            nudVMargin.Maximum = new decimal(new int[] { 276447231, 23283, 0, 0 });
            nudVMargin.Name = "nudVMargin";
            // 
            // label15
            // 
            resources.ApplyResources(label15, "label15");
            label15.Name = "label15";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(tableLayoutPanel3, "tableLayoutPanel3");
            tableLayoutPanel1.SetColumnSpan(tableLayoutPanel3, 4);
            tableLayoutPanel3.Controls.Add(label16, 0, 0);
            tableLayoutPanel3.Controls.Add(label17, 1, 0);
            tableLayoutPanel3.Controls.Add(label18, 2, 0);
            tableLayoutPanel3.Controls.Add(label19, 3, 0);
            tableLayoutPanel3.Controls.Add(label20, 4, 0);
            tableLayoutPanel3.Controls.Add(label21, 5, 0);
            tableLayoutPanel3.Controls.Add(cmbTitleLocation, 0, 1);
            tableLayoutPanel3.Controls.Add(cmbHeaderLocation, 1, 1);
            tableLayoutPanel3.Controls.Add(cmbNoLocation, 2, 1);
            tableLayoutPanel3.Controls.Add(cmbNumberLocation, 3, 1);
            tableLayoutPanel3.Controls.Add(cmbNameLocation, 4, 1);
            tableLayoutPanel3.Controls.Add(cmbFrameLocation, 5, 1);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // label16
            // 
            resources.ApplyResources(label16, "label16");
            label16.Name = "label16";
            // 
            // label17
            // 
            resources.ApplyResources(label17, "label17");
            label17.Name = "label17";
            // 
            // label18
            // 
            resources.ApplyResources(label18, "label18");
            label18.Name = "label18";
            // 
            // label19
            // 
            resources.ApplyResources(label19, "label19");
            label19.Name = "label19";
            // 
            // label20
            // 
            resources.ApplyResources(label20, "label20");
            label20.Name = "label20";
            // 
            // label21
            // 
            resources.ApplyResources(label21, "label21");
            label21.Name = "label21";
            // 
            // cmbTitleLocation
            // 
            resources.ApplyResources(cmbTitleLocation, "cmbTitleLocation");
            cmbTitleLocation.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbTitleLocation.FormattingEnabled = true;
            cmbTitleLocation.Items.AddRange(new object[] { resources.GetString("cmbTitleLocation.Items"), resources.GetString("cmbTitleLocation.Items1"), resources.GetString("cmbTitleLocation.Items2"), resources.GetString("cmbTitleLocation.Items3"), resources.GetString("cmbTitleLocation.Items4"), resources.GetString("cmbTitleLocation.Items5"), resources.GetString("cmbTitleLocation.Items6"), resources.GetString("cmbTitleLocation.Items7"), resources.GetString("cmbTitleLocation.Items8"), resources.GetString("cmbTitleLocation.Items9") });
            cmbTitleLocation.Name = "cmbTitleLocation";
            // 
            // cmbHeaderLocation
            // 
            resources.ApplyResources(cmbHeaderLocation, "cmbHeaderLocation");
            cmbHeaderLocation.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbHeaderLocation.FormattingEnabled = true;
            cmbHeaderLocation.Items.AddRange(new object[] { resources.GetString("cmbHeaderLocation.Items"), resources.GetString("cmbHeaderLocation.Items1"), resources.GetString("cmbHeaderLocation.Items2"), resources.GetString("cmbHeaderLocation.Items3"), resources.GetString("cmbHeaderLocation.Items4"), resources.GetString("cmbHeaderLocation.Items5"), resources.GetString("cmbHeaderLocation.Items6"), resources.GetString("cmbHeaderLocation.Items7"), resources.GetString("cmbHeaderLocation.Items8"), resources.GetString("cmbHeaderLocation.Items9") });
            cmbHeaderLocation.Name = "cmbHeaderLocation";
            // 
            // cmbNoLocation
            // 
            resources.ApplyResources(cmbNoLocation, "cmbNoLocation");
            cmbNoLocation.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbNoLocation.FormattingEnabled = true;
            cmbNoLocation.Items.AddRange(new object[] { resources.GetString("cmbNoLocation.Items"), resources.GetString("cmbNoLocation.Items1"), resources.GetString("cmbNoLocation.Items2"), resources.GetString("cmbNoLocation.Items3"), resources.GetString("cmbNoLocation.Items4"), resources.GetString("cmbNoLocation.Items5"), resources.GetString("cmbNoLocation.Items6"), resources.GetString("cmbNoLocation.Items7"), resources.GetString("cmbNoLocation.Items8"), resources.GetString("cmbNoLocation.Items9") });
            cmbNoLocation.Name = "cmbNoLocation";
            // 
            // cmbNumberLocation
            // 
            resources.ApplyResources(cmbNumberLocation, "cmbNumberLocation");
            cmbNumberLocation.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbNumberLocation.FormattingEnabled = true;
            cmbNumberLocation.Items.AddRange(new object[] { resources.GetString("cmbNumberLocation.Items"), resources.GetString("cmbNumberLocation.Items1"), resources.GetString("cmbNumberLocation.Items2"), resources.GetString("cmbNumberLocation.Items3"), resources.GetString("cmbNumberLocation.Items4"), resources.GetString("cmbNumberLocation.Items5"), resources.GetString("cmbNumberLocation.Items6"), resources.GetString("cmbNumberLocation.Items7"), resources.GetString("cmbNumberLocation.Items8"), resources.GetString("cmbNumberLocation.Items9") });
            cmbNumberLocation.Name = "cmbNumberLocation";
            // 
            // cmbNameLocation
            // 
            resources.ApplyResources(cmbNameLocation, "cmbNameLocation");
            cmbNameLocation.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbNameLocation.FormattingEnabled = true;
            cmbNameLocation.Items.AddRange(new object[] { resources.GetString("cmbNameLocation.Items"), resources.GetString("cmbNameLocation.Items1"), resources.GetString("cmbNameLocation.Items2"), resources.GetString("cmbNameLocation.Items3"), resources.GetString("cmbNameLocation.Items4"), resources.GetString("cmbNameLocation.Items5"), resources.GetString("cmbNameLocation.Items6"), resources.GetString("cmbNameLocation.Items7"), resources.GetString("cmbNameLocation.Items8"), resources.GetString("cmbNameLocation.Items9") });
            cmbNameLocation.Name = "cmbNameLocation";
            // 
            // cmbFrameLocation
            // 
            resources.ApplyResources(cmbFrameLocation, "cmbFrameLocation");
            cmbFrameLocation.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbFrameLocation.FormattingEnabled = true;
            cmbFrameLocation.Items.AddRange(new object[] { resources.GetString("cmbFrameLocation.Items"), resources.GetString("cmbFrameLocation.Items1"), resources.GetString("cmbFrameLocation.Items2"), resources.GetString("cmbFrameLocation.Items3"), resources.GetString("cmbFrameLocation.Items4"), resources.GetString("cmbFrameLocation.Items5"), resources.GetString("cmbFrameLocation.Items6"), resources.GetString("cmbFrameLocation.Items7"), resources.GetString("cmbFrameLocation.Items8"), resources.GetString("cmbFrameLocation.Items9") });
            cmbFrameLocation.Name = "cmbFrameLocation";
            // 
            // nudHMargin
            // 
            resources.ApplyResources(nudHMargin, "nudHMargin");
            nudHMargin.DecimalPlaces = 2;
            nudHMargin.Maximum = new decimal(new int[] { 276447231, 23283, 0, 0 });
            nudHMargin.Name = "nudHMargin";
            // 
            // CatalogSettingForm
            // 
            AcceptButton = btnOk;
            resources.ApplyResources(this, "$this");
            CancelButton = btnCancel;
            Controls.Add(tableLayoutPanel1);
            Name = "CatalogSettingForm";
            ((ISupportInitialize)nudScale).EndInit();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            flowLayoutPanel1.ResumeLayout(false);
            ((ISupportInitialize)nudRowHeight).EndInit();
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            ((ISupportInitialize)nudNoWidth).EndInit();
            ((ISupportInitialize)nudNumberWidth).EndInit();
            ((ISupportInitialize)nudNameWidth).EndInit();
            ((ISupportInitialize)nudFrameWidth).EndInit();
            ((ISupportInitialize)nudTextHeight).EndInit();
            ((ISupportInitialize)nudVMargin).EndInit();
            tableLayoutPanel3.ResumeLayout(false);
            tableLayoutPanel3.PerformLayout();
            ((ISupportInitialize)nudHMargin).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
