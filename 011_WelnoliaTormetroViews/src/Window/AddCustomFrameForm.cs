/*
 * Dialog that builds a single Frame, either from a preset size and extent on the standard tab or
 * from a typed name, width and height on the custom tab, and hands it to OnAppendFrame
 * subscribers. The add button validates the custom inputs, raises the event, may store the chosen
 * tab index in YCTSettings, and then closes; Init restores that index the next time the dialog
 * opens. Callers can set ExistingFrames to check name clashes against their own list, and read
 * FrameAdded after closing to learn whether anyone received the frame. Several small handlers keep
 * the numeric boxes' margins equal to the margin of the control above them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Views.Properties;
namespace Welnolia.Tormetro.Views.Window
{
    internal partial class AddCustomFrameForm : ToolFormBase
    {
        /// <summary>
        /// Hidden from the property grid and, since ShouldSerializeDisplayer returns false, never
        /// written into designer code; when it is null, errors are only logged and shown in a
        /// message box.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMessageDisplayer Displayer
        {
            get;
            set;
        }
        public bool ShouldSerializeDisplayer()
        {
            return false;
        }

        /// <summary>
        /// Init has to run after InitializeComponent, because it overwrites the texts and items the
        /// designer resources have just applied.
        /// </summary>
        public AddCustomFrameForm()
        {
            InitializeComponent();
            this.Init();
        }

        private void Init()
        {
            this.Text = string.Format("{0}-{1}", Resources.main_menu_name, Resources.newFrame);
            this.label1.Text = Resources.baseFrame;
            this.label2.Text = Resources.extent;
            this.button_add.Text = Resources.add;
            this.button_cancel.Text = Resources.Cancel;
            comboBox_frame.Items.Clear();
            // Adds the five FrameSize values 0 to 4 as combo items, so the FrameSize getter can
            // cast SelectedItem straight back.
            for (int i = 0; i <= 4; i++)
            {
                comboBox_frame.Items.Add((FrameSize)i);
            }
            comboBox_frame.SelectedIndex = 0;
			// Restores the tab that was active the last time add succeeded with SavePreferences
			// on.
			tabMain.SelectedIndex = YCTSettings.Instance.AddFrameFormSelectIndex;
        }
        public FrameSize FrameSize
        {
            get { return (FrameSize)comboBox_frame.SelectedItem; }
        }

        public FrameExtent FrameExtent
        {
            // The spinner moves in steps of 0.125 up to 3, so multiplying by 8 gives a whole
            // number from 0 to 24; for example, 1.375 becomes 11.
            get { return (FrameExtent)Convert.ToInt32(Math.Round(numericUpDown_extent.Value * 8)); }
        }

        public event OnAppendFrameEventHandler OnAppendFrame;

        /// <summary>
        /// True only when OnAppendFrame had at least one subscriber at the moment a frame was
        /// raised.
        /// </summary>
        internal bool FrameAdded { get; private set; }

        /// <summary>
        /// When this is null, name clashes are checked against FrameCollection.Instance instead.
        /// </summary>
        internal IEnumerable<Frame> ExistingFrames { get; set; }

        internal bool SavePreferences { get; set; } = true;
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            new ScreenAnalyticsItem(Resources.AddCostumFrame).UploadAsync();
            new EventAnalyticsItem(Resources.AddCostumFrame, Resources.open).UploadAsync();
        }
        private void button_cancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void button_add_Click(object sender, EventArgs e)
        {
            try
            {
                Frame frame = null;
				// Every validation failure below shows a message and returns, leaving the dialog
				// open and the settings untouched.
				if (this.tabMain.SelectedTab == this.tpStandard)
				{
					frame = new Frame(FrameSize, FrameExtent, GetDirectionMode());
				}
				else
				{
					string name = this.txtFrameName.Text.Trim();
					if (string.IsNullOrEmpty(name))
					{
						System.Windows.Forms.MessageBox.Show(this, Resources.MustInputFrameName,this.Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
						return;
					}
					if (name.Length > 10)
					{
						System.Windows.Forms.MessageBox.Show(this, string.Format(Resources.FrameNameTip,txtFrameName.MaxLength), this.Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
						return;
					}
					bool nameChongfu = false;
					if (this.ExistingFrames == null)
					{
						nameChongfu = FrameCollection.Instance.ContainsName(name);
					}
					else
					{
						foreach (Frame f in this.ExistingFrames)
						{
							// The match ignores case, so "Frame" and "frame" count as the same
							// name.
							if (string.Equals(f.DisplayName,name, StringComparison.OrdinalIgnoreCase))
							{
								nameChongfu = true;
								break;
							}
						}
					}
					
					if (nameChongfu)
					{
						System.Windows.Forms.MessageBox.Show(this,string.Format(Resources.FrameNameChongfu,name), this.Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
						return;
					}

					if (this.ndWidth.Value < 1 || this.ndHeight.Value < 1)
					{
						System.Windows.Forms.MessageBox.Show(this, Resources.FrameSizeTip, this.Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
						return;
					}

					// The larger side becomes the width and the smaller the height, whatever order
					// they were typed in: 300 wide by 500 high gives Size(500, 300).
					frame = new Frame(name, new Size((int)Math.Max(ndWidth.Value, ndHeight.Value), (int)Math.Min(ndWidth.Value, ndHeight.Value)),this.GetDirectionMode());
				}
                OnAppendFrame?.Invoke(this, frame);
                this.FrameAdded = this.OnAppendFrame != null;
            }
            catch (Exception ex)
            {
                // Exceptions from building the frame or from a subscriber all land here; the
                // dialog stays open and the tab index is not saved.
                Logger.Default.Warn(ex);
                this.Displayer?.Console(ex.Message, new object[]{});
                new ExceptionAnalyticsItem(ex).UploadAsync();
                System.Windows.Forms.MessageBox.Show(this, ex.Message, this.Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                return;
            }
			if(this.SavePreferences)
			{
				YCTSettings.Instance.AddFrameFormSelectIndex = this.tabMain.SelectedIndex;
				YCTSettings.Instance.Save();
			}
            this.Close();
        }

        /// <summary>
        /// Reads the direction combo on the active tab and compares its text with the localized
        /// Landscape and Portrait strings; any other entry yields DirectionMode.None.
        /// </summary>
        private DirectionMode GetDirectionMode()
		{
			ComboBox cmb = cmbDir;
			if (this.tabMain.SelectedTab != this.tpStandard)
			{
				cmb = cmbCustomDir;
			}
			if (Resources.Landscape.Equals(cmb.Text))
			{
				return DirectionMode.Landscape;
			}
			else if (Resources.Portrait.Equals(cmb.Text))
			{
				return DirectionMode.Portrait;
			}
			else
			{
				return DirectionMode.None;
			}
		}	

        private void comboBox_frame_SizeChanged(object sender, EventArgs e)
        {
            this.pnlStandard.SuspendLayout();
			// Copies the combo's margin to the extent spinner inside one suspend/resume pair, so
			// the panel lays out once with both rows aligned.
			this.numericUpDown_extent.Margin = this.comboBox_frame.Margin;
			this.pnlStandard.ResumeLayout();
        }

        private void comboBox_frame_MarginChanged(object sender, EventArgs e)
        {
            this.pnlStandard.SuspendLayout();
			this.numericUpDown_extent.Margin = this.comboBox_frame.Margin;
			this.pnlStandard.ResumeLayout();
        }

        private void pnlStandard_VisibleChanged(object sender, EventArgs e)
        {
            // Skips the work while the panel is hidden and realigns it as soon as its tab is
            // shown.
            if (!this.pnlStandard.Visible)
            {
                return;
            }
            this.pnlStandard.SuspendLayout();
			this.numericUpDown_extent.Margin = this.comboBox_frame.Margin;
			this.pnlStandard.ResumeLayout();
        }

        private void txtFrameName_TextChanged(object sender, EventArgs e)
        {
            this.pnlCustom.SuspendLayout();
			// This is the same alignment for the custom tab: the width and height spinners take
			// the name box's margin.
			this.ndWidth.Margin = this.txtFrameName.Margin;
			this.ndHeight.Margin = this.txtFrameName.Margin;
			this.pnlCustom.ResumeLayout();
        }

        private void txtFrameName_MarginChanged(object sender, EventArgs e)
        {
            this.pnlCustom.SuspendLayout();
			this.ndWidth.Margin = this.txtFrameName.Margin;
			this.ndHeight.Margin = this.txtFrameName.Margin;
			this.pnlCustom.ResumeLayout();
        }

        private void pnlCustom_VisibleChanged(object sender, EventArgs e)
        {
            if (!pnlCustom.Visible)
            {
                return;
            }
            this.pnlCustom.SuspendLayout();
			this.ndWidth.Margin = this.txtFrameName.Margin;
			this.ndHeight.Margin = this.txtFrameName.Margin;
			this.pnlCustom.ResumeLayout();
        }


    }
}
