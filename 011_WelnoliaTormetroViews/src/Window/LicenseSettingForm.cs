/*
 * Dialog for entering license configuration text and switching license use on or off. Content and
 * LicenseEnabled are plain properties over the text box and check box, so callers read and set
 * them directly. The OK handler validates the text by deserializing it into a Config and keeps the
 * dialog open when that fails.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.License;

namespace Welnolia.Tormetro.Views.Window
{
    internal partial class LicenseSettingForm : FormBase
    {
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Content
        {
            get { return this.txtContent.Text; }
            set { this.txtContent.Text = value; }
        }
        /// <summary>
        /// Returning false keeps the designer from writing Content into generated code.
        /// </summary>
        public bool ShouldSerializeContent()
        {
            return false;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool LicenseEnabled
        {
            get { return chkEnabled.Checked; }
            set { chkEnabled.Checked = value; }
        }
        public bool ShouldSerializeLicenseEnabled()
        {
            return false;
        }

        public LicenseSettingForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// btnOk carries DialogResult.OK, so the form closes after this handler unless DialogResult
        /// is reset to None; blank or whitespace-only text still closes it, with the license
        /// disabled.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Content) || string.IsNullOrEmpty(Content.Trim()))
            {
                LicenseEnabled = false; //如果清空配置就禁用
                return;
            }
            Config config = parseConfig();
            if (config == null)
            {
                MessageBox.Show(this, Properties.Resources.licenseConfigError, Properties.Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Resetting to None cancels the pending close so the user can correct the text.
                this.DialogResult = DialogResult.None;
                return;
            }

            LicenseEnabled = true;
        }

        private void btnTest_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Returns null for blank text or when deserialization throws, so callers need only a null
        /// check; here the result serves just as a validity test.
        /// </summary>
        private Config parseConfig()
        {
            try
            {
                string text = Content;
                if(string.IsNullOrEmpty(text)||string.IsNullOrEmpty(text.Trim()))
                {
                    return null;
                }
                return text.DeserializeObject<Config>();
            }
            catch
            {
                return null;
            }
        }
    }
}
