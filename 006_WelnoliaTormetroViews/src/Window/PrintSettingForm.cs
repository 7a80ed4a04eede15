/*
 * Moves printing and frame-recognition settings between the controls and a YCTSettings object, and
 * manages named configuration profiles through ConfigurationLibrary. Init fills the controls from
 * YCTSettings.Instance or from a preview object. ReadSettingsControls validates the controls and
 * writes them back: save() writes into the singleton and persists it, while CaptureSettings writes
 * into a JSON clone and persists nothing. InitializeProfiles inserts a configuration row at the
 * top of pnlMain. Unsaved edits are found by comparing a text snapshot of all control values with
 * _cleanControls. While an import or reset is pending in _pendingImport, most panels are disabled
 * and OK commits that pending change instead of saving the controls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Analytics;
using Newtonsoft.Json;
using Welnolia.Tormetro.Core;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Plotter;
using Welnolia.Tormetro.Core.Properties;
using Welnolia.Tormetro.Core.License;
using System.Drawing;
using Padding = System.Windows.Forms.Padding;

namespace Welnolia.Tormetro.Views.Window
{
    internal partial class PrintSettingForm : ToolFormBase
    {
        /// <summary>
        /// Caller-supplied format object; it is refreshed from the textbox only on a persisting
        /// save, so previews and clones never change it.
        /// </summary>
        private FileNameFormat _fileNameFormat;
        /// <summary>
        /// Supplies layer lists, standard scale levels for the tooltip, the jigger for picking
        /// layers in the drawing, and the user-interaction scope used during those picks.
        /// </summary>
        private IDatabase _database;
        /// <summary>
        /// Filename format as Init last displayed it; ReadSettingsControls pushes it onto the
        /// history list when the user has typed something different.
        /// </summary>
        private string _lastFileNameFormat = string.Empty;

        /// <summary>
        /// Caret position and selection length in textBox_filename, recorded on every mouse-up and
        /// key-up and read by comboBox_var_SelectedIndexChanged to decide where a variable token
        /// goes.
        /// </summary>
        private int _textBoxFilenameSelectionStart;
        private int _textBoxFilenameSelectionLength;
        /// <summary>
        /// Created in code on the first Init rather than by the designer; on a persisting save its
        /// value goes through SavePrintOrderLabels instead of a plain property assignment.
        /// </summary>
        private CheckBox _showPrintOrderLabels;
        /// <summary>
        /// True while cmbXuanzhuan has index 3. In that mode the first item of
        /// cmbXuanzhuanFangxiang is removed, so the control index is one less than the stored
        /// PdfXuanzhuanFangxiang value.
        /// </summary>
        private bool _manualRotation;
        /// <summary>
        /// First direction item, captured once while the list is still complete, so that it can be
        /// reinserted at index 0 when manual mode is left.
        /// </summary>
        private object _automaticRotationLabel;

        /// <summary>
        /// Init must run before InitializeProfiles, because the clean snapshot taken there has to
        /// reflect the values Init loaded; otherwise an untouched form would count as edited.
        /// </summary>
        public PrintSettingForm(FileNameFormat fileNameFormat, IDatabase database)
        {
            InitializeComponent();
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _fileNameFormat = fileNameFormat;
            _database = database;
            Init();
            InitializeProfiles();
        }

        /// <summary>
        /// May run many times: from the constructor, on profile reload, and with a preview
        /// YCTSettings during import or reset, where settings is not the singleton. Null
        /// collections and PrintSettings are filled into whichever object is passed. Code-created
        /// controls are guarded so they are built only once.
        /// </summary>
        private void Init(YCTSettings settings = null)
        {
            if (settings == null) settings = YCTSettings.Instance;
            Icon = Welnolia.Tormetro.Views.Properties.Resources.logo;
            Text = $"{Welnolia.Tormetro.Views.Properties.Resources.main_menu_name}-{Welnolia.Tormetro.Views.Properties.Resources.printSetting}";
            button_ok.Text = Welnolia.Tormetro.Views.Properties.Resources.confirm;
            button_cancel.Text = Welnolia.Tormetro.Views.Properties.Resources.Cancel;

            // The resource-based list replaces the designer items. The insert handler uses the
            // item string, not its index, so this order affects only what is displayed.
            comboBox_var.Items.Clear();
            comboBox_var.Items.Add(Core.Properties.Resources.COL_NUMBER);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_NAME);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_ITEM);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_FRAMESIZE);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_INDEX);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_DWG_FILENAME);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_SIZE);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_TUQIAN_FRAMESIZE);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_LIEBIAO_NO);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_FRAMESIZE2);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_FRAMESIZECODE);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_FRAMESIZECODEPLUS);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_FRAMESIZENAME_ZHEJIANG);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_FRAMESIZENAME_GANSU);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_DATE);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_SPACE);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_TUZHI_TYPE_ZHEJIANG);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_DWG_ABS_PATH);
            comboBox_var.Items.Add(Core.Properties.Resources.COL_DWG_RELATIVE_PATH);

            // Removing before adding keeps repeated Init calls from attaching the wheel handler
            // more than once.
            comboBox_var.MouseWheel -= ComboBox_var_MouseWheel;
            comboBox_var.MouseWheel += ComboBox_var_MouseWheel;

            // A missing PrintSettings gets a margin of 2 on every side, and that value then
            // reaches the four margin spinners below.
            if (settings.PrintSettings == null)
            {
                settings.PrintSettings = new PrintSettings()
                {
                    Padding = new Core.Entity.Padding(2f, 2f, 2f, 2f)
                };
            }
            if (settings.LastFileNameFormats == null)
                settings.LastFileNameFormats = new List<string>();

            if (settings.LastSmartFrameLayers == null)
                settings.LastSmartFrameLayers = new List<string>();

            if (settings.LastSmartTumingtuhaoLayers == null)
                settings.LastSmartTumingtuhaoLayers = new List<string>();

            // Numbered placeholders 0 to 17 become named ones: "{0}_{1}" turns into "{" +
            // GetVarName(0) + "}_{" + GetVarName(1) + "}". "{1}" does not match inside "{10}"
            // because the closing brace must follow directly. A "{18}" would stay numeric.
            string text = settings.FileNameFormat ?? "{0}_{1}";
            for (int i = 0; i < 18; i++)
            {
                string value = FileNameFormat.GetVarName(i);
                text = text.Replace("{" + i + "}", "{" + value + "}");
            }
            // Kept so the next save can tell whether the user changed the format and record the
            // old one in the history.
            _lastFileNameFormat = text;
            textBox_filename.Text = text;
            textBox_filename.Items.Clear();
            textBox_filename.Items.AddRange(settings.LastFileNameFormats.ToArray());

            txtFrameLayer.Text = settings.SmartFrameLayer;
            txtFrameLayer.Items.Clear();
            txtFrameLayer.Items.AddRange(settings.LastSmartFrameLayers.ToArray());

            txtTumingtuhaoLayer.Text = settings.SmartTumingtuhaoLayer;
            txtTumingtuhaoLayer.Items.Clear();
            txtTumingtuhaoLayer.Items.AddRange(settings.LastSmartTumingtuhaoLayers.ToArray());

            // Any rule other than the four directions checks radSortNumber, which saves back as
            // IndexBuildRule.Default. Setting Checked raises radSort_CheckedChanged, so the order
            // preview is updated too.
            if (settings.IndexBuildRule == IndexBuildRule.TBLR) radSortTBLR.Checked = true;
            else if (settings.IndexBuildRule == IndexBuildRule.BTLR) radSortBTLR.Checked = true;
            else if (settings.IndexBuildRule == IndexBuildRule.LRTB) radSortLRTB.Checked = true;
            else if (settings.IndexBuildRule == IndexBuildRule.LRBT) radSortLRBT.Checked = true;
            else radSortNumber.Checked = true;

            // Any value other than Att, Layer or Blend shows as radSelectFrame and is saved back
            // as SelectFrame.
            if (settings.WenziShibieFangshi == WenziShibieFangshi.Att) radAtt.Checked = true;
            else if (settings.WenziShibieFangshi == WenziShibieFangshi.Layer) radLayer.Checked = true;
            else if (settings.WenziShibieFangshi == WenziShibieFangshi.Blend) radBlend.Checked = true;
            else radSelectFrame.Checked = true;

            // Any mode other than the three standard ones shows as radAnyScale and is saved as
            // FrameScaleMode.Any.
            if (settings.FrameScaleMode == FrameScaleMode.Standard) radStandardScale.Checked = true;
            else if (settings.FrameScaleMode == FrameScaleMode.Standard10) radStandardAnd10Scale.Checked = true;
            else if (settings.FrameScaleMode == FrameScaleMode.Standard5) radStandardAnd5Scale.Checked = true;
            else radAnyScale.Checked = true;

            // Any FrameType other than Block or BlockBlock shows and saves as BlockRect. The same
            // fallback holds for TextType below.
            if (settings.FrameType == FrameType.Block) radBlock.Checked = true;
            else if (settings.FrameType == FrameType.BlockBlock) radBlockBlock.Checked = true;
            else radBlockRect.Checked = true;

            if (settings.TextType == FrameType.Block) radTextBlock.Checked = true;
            else if (settings.TextType == FrameType.BlockBlock) radTextBlockBlock.Checked = true;
            else radTextBlockRect.Checked = true;

            chkOnlyWidth0RectFrame.Checked = settings.SmartFrameBoundsAndRectLineWidth0;
            chkTufuxiuzheng.Checked = settings.TuqianTufuXiuzhengShibie;

            // The raw string is shown unchanged; it is checked as an integer only when the
            // settings are read back.
            txtStartNumber.Text = settings.StartIndexStr;

            // NumericUpDown.Value throws when a value lies outside the control's Minimum..Maximum
            // range (Maximum is 999999 in the designer), so an out-of-range stored margin stops
            // Init at this point.
            var margin = settings.PrintSettings.Padding;
            ndPaddingLeft.Value = Convert.ToDecimal(margin.Left);
            ndPaddingTop.Value = Convert.ToDecimal(margin.Top);
            ndPaddingRight.Value = Convert.ToDecimal(margin.Right);
            ndPaddingBottom.Value = Convert.ToDecimal(margin.Bottom);
            chkTianzhengyuanquanzi.Checked = settings.Tianzhengyuanquanzi;

            // These assignments raise CheckedChanged when the value differs, which turns the
            // dependent chkOnlyWidth0RectFrame and chkEnabledExternalReference on or off.
            chxEnablePolyline.Checked = settings.SmartFrameEnablePolyline;
            chxEnableBlock.Checked = settings.SmartFrameEnableBlock;
            chxEnableWucha.Checked = settings.SmartFrameEnableWucha;
            chxEnableAdjustRotation.Checked = settings.SmartFrameEnableAdjustRotation;

            chxMergPdf.Checked = settings.EnableMergPdf;
            chxPrintLineweights.Checked = settings.PrintLineweights;
            chkScaleLineweights.Checked = settings.ScaleLineweights;
            chkShowFrameSize.Checked = settings.ShowFrameSizeAndScale;
            // Added once as a new auto-sized row below the existing rows of tableLayoutPanel5,
            // spanning all its columns. Its tooltip is registered with components, so it is
            // disposed with the form.
            if (_showPrintOrderLabels == null)
            {
                _showPrintOrderLabels = new CheckBox
                {
                    Name = "checkBox_showPrintOrderLabels",
                    Text = "在图框中央显示打印／拆图序号",
                    AutoSize = true,
                    Checked = settings.ShowPrintOrderLabels,
                    Margin = new Padding(3, 8, 3, 3)
                };
                int orderLabelRow = tableLayoutPanel5.RowCount;
                tableLayoutPanel5.RowCount = orderLabelRow + 1;
                tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                tableLayoutPanel5.Controls.Add(_showPrintOrderLabels, 0, orderLabelRow);
                tableLayoutPanel5.SetColumnSpan(_showPrintOrderLabels, tableLayoutPanel5.ColumnCount);
                new ToolTip(components).SetToolTip(_showPrintOrderLabels,
                    "与列表序号一致，未勾选的图幅也显示；仅在打印／拆图列表窗口打开时显示，不写入图纸和输出文件。");
            }
            // Set on every call, because the creation block above only runs the first time.
            _showPrintOrderLabels.Checked = settings.ShowPrintOrderLabels;

            chkCaptureAllFontAsGeometry.Checked = settings.CaptureAllFont;
            chkCaptureFont.Checked = settings.CaptureFont;
            chkDisableNotes.Checked = settings.DisableNotes;
            chkPrintLayer.Checked = settings.PrintLayer;
            chkPoltToumingdu.Checked = settings.PlotTransparency;
            chkEnabledExternalReference.Checked = settings.EnabledExternalReference;

            // On the first Init _manualRotation is false, so item 0 is still the automatic entry
            // that cmbXuanzhuan_SelectedIndexChanged later removes and reinserts.
            if (_automaticRotationLabel == null)
                _automaticRotationLabel = cmbXuanzhuanFangxiang.Items[0];

            // Setting this index first may raise cmbXuanzhuan_SelectedIndexChanged, which updates
            // _manualRotation and the direction items before the direction index is worked out
            // below. A stored value outside the list falls back to 0.
            int rotation = settings.PdfXuanzhuan;
            cmbXuanzhuan.SelectedIndex = rotation >= 0 && rotation < cmbXuanzhuan.Items.Count ? rotation : 0;

            // In manual mode the stored value is shifted down by one: stored 2 with
            // _manualRotation true selects index 1. Out-of-range results select index 0.
            int rotationDirection = settings.PdfXuanzhuanFangxiang - (_manualRotation ? 1 : 0);
            cmbXuanzhuanFangxiang.SelectedIndex = rotationDirection >= 0 && rotationDirection < cmbXuanzhuanFangxiang.Items.Count ? rotationDirection : 0;

            int plotRotAngle = settings.PlotRotationAngle;
            // Only 0, 90, 180 and 270 map to an index, angle / 90; 180 gives 2. Any other value,
            // such as 45 or -90, selects index 1 (90°).
            cmbRotationAngle.SelectedIndex = plotRotAngle >= 0 && plotRotAngle <= 270 && plotRotAngle % 90 == 0 ? plotRotAngle / 90 : 1;
            // The enum's numeric value is used directly as the item index of cbxPrintRange.
            cbxPrintRange.SelectedIndex = (int)settings.PrintRange;
            
            // The tooltip text is built from the two standard scale levels, each listed
            // comma-separated.
            toolTip.SetToolTip(radStandardScale, string.Format(Welnolia.Tormetro.Views.Properties.Resources.ScaleTip, _database.GetStandardScaleLevel1().ListToString(p => p.ToString(), ","), _database.GetStandardScaleLevel2().ListToString(p => p.ToString(), ",")));
        }

        /// <summary>
        /// Margins are normalized before base.OnLoad raises Load, and the screen and open events
        /// are uploaded after it.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            NormalizePaddingMargins();
            PerformLayout();
            base.OnLoad(e);
            new ScreenAnalyticsItem(Welnolia.Tormetro.Views.Properties.Resources.printSetting).UploadAsync();
            new EventAnalyticsItem(Welnolia.Tormetro.Views.Properties.Resources.printSetting, Welnolia.Tormetro.Views.Properties.Resources.open).UploadAsync();
        }

        /// <summary>
        /// Runs after base.OnShown, and so after Shown handlers such as the one added in
        /// InitializeProfiles, and sets the same margins again.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            NormalizePaddingMargins();
        }

        /// <summary>
        /// Gives the four margin spinners the same margin as comboBox_var. Suspending pnlBorder
        /// makes the four changes produce a single layout pass on ResumeLayout(true).
        /// </summary>
        private void NormalizePaddingMargins()
        {
            pnlBorder.SuspendLayout();
            ndPaddingTop.Margin = comboBox_var.Margin;
            ndPaddingBottom.Margin = comboBox_var.Margin;
            ndPaddingLeft.Margin = comboBox_var.Margin;
            ndPaddingRight.Margin = comboBox_var.Margin;
            pnlBorder.ResumeLayout(true);
        }

        /// <summary>
        /// Marking the wheel as handled stops scrolling from changing the selection, which would
        /// otherwise insert a token into the filename through SelectedIndexChanged.
        /// </summary>
        private void ComboBox_var_MouseWheel(object sender, MouseEventArgs e)
        {
            ((HandledMouseEventArgs)e).Handled = true;
        }

        private void textBox_filename_MouseUp(object sender, MouseEventArgs e)
        {
            _textBoxFilenameSelectionStart = textBox_filename.SelectionStart;
            _textBoxFilenameSelectionLength = textBox_filename.SelectionLength;
        }

        private void textBox_filename_KeyUp(object sender, KeyEventArgs e)
        {
            _textBoxFilenameSelectionStart = textBox_filename.SelectionStart;
            _textBoxFilenameSelectionLength = textBox_filename.SelectionLength;
        }

        /// <summary>
        /// Inserts the chosen variable at the recorded caret. The date item is inserted as bare
        /// text; every other item is wrapped in braces. After each insertion the caret moves past
        /// the token and the selection is cleared.
        /// </summary>
        private void comboBox_var_SelectedIndexChanged(object sender, EventArgs e)
        {
            string item = comboBox_var.SelectedItem as string;
            string text = textBox_filename.Text;
            var varStr = item == Core.Properties.Resources.COL_DATE ? item : "{" + item + "}";
            try
            {
                // Caret at the start with nothing selected: the token is prepended. The caret was
                // 0, so it ends just after the token.
                if (_textBoxFilenameSelectionStart <= 0 && _textBoxFilenameSelectionLength <= 0)
                {
                    textBox_filename.Text = text.Insert(0, varStr);
                    _textBoxFilenameSelectionStart += varStr.Length;
                    _textBoxFilenameSelectionLength = 0;
                }
                else if (_textBoxFilenameSelectionStart >= text.Length || _textBoxFilenameSelectionStart + _textBoxFilenameSelectionLength > text.Length)
                {
                    textBox_filename.Text = text + varStr;
                    _textBoxFilenameSelectionStart += varStr.Length;
                    _textBoxFilenameSelectionLength = 0;
                }
                else
                {
                    // Replaces the selection: for "A_B" with start 2 and length 0, the result is
                    // "A_" + token + "B", and the caret moves to 2 plus the token length.
                    textBox_filename.Text = text.Substring(0, _textBoxFilenameSelectionStart)
                                            + varStr + text.Substring(_textBoxFilenameSelectionStart + _textBoxFilenameSelectionLength);
                    _textBoxFilenameSelectionStart += varStr.Length;
                    _textBoxFilenameSelectionLength = 0;
                }
            }
            catch
            {
                // Any exception from slicing, such as a negative recorded start, falls back to
                // prepending the token.
                textBox_filename.Text = text.Insert(0, varStr);
                _textBoxFilenameSelectionStart += varStr.Length;
                _textBoxFilenameSelectionLength = 0;
            }
            // Assigning Text resets the selection, so the recorded caret is applied again
            // afterwards.
            textBox_filename.SelectionStart = _textBoxFilenameSelectionStart;
            textBox_filename.SelectionLength = _textBoxFilenameSelectionLength;
        }

        /// <summary>
        /// Runs however the form closes, so a pending import or reset that was never confirmed is
        /// disposed here.
        /// </summary>
        private void SetFileNameForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            CloseProfiles();
        }

        private void button_cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// button_ok carries DialogResult.OK. When save fails, DialogResult is set back to None so
        /// the dialog stays open. A pending import or reset is committed instead of saving the
        /// controls, and ConfirmProfileImport closes the form itself on success.
        /// </summary>
        private void button_ok_Click(object sender, EventArgs e)
        {
            if (_pendingImport != null)
            {
                ConfirmProfileImport();
            }
            else if (save())
            {
                Close();
            }
            else
            {
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Writes the controls into the live singleton and persists them, including the
        /// configuration library and the clean snapshot.
        /// </summary>
        private bool save()
        {
            return ReadSettingsControls(YCTSettings.Instance, true);
        }

        /// <summary>
        /// All three checks run before anything is assigned, so a rejected form leaves the settings
        /// untouched. persist=false writes only into the given object, as CaptureSettings does with
        /// a clone. Any exception after that point shows a message and returns false; fields
        /// already assigned stay changed in the object.
        /// </summary>
        private bool ReadSettingsControls(YCTSettings settings, bool persist)
        {
            FileNameFormat fileNameFormat = new FileNameFormat();
            // A fresh FileNameFormat serves as the validator, so the caller's instance changes
            // only on a persisting save.
            if (!fileNameFormat.RefreshFormat(textBox_filename.Text))
            {
                MessageBox.Show(this, Welnolia.Tormetro.Views.Properties.Resources.OutFileNameCheckTip, Welnolia.Tormetro.Views.Properties.Resources.OutFileNameSettingError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            int startNumber = 0;
            // KeyPress lets only digits and backspace through, but empty text or a number beyond
            // int range still fails here. "007" parses to 7, while StartIndexStr keeps "007" for
            // display.
            if (!int.TryParse(txtStartNumber.Text, out startNumber))
            {
                MessageBox.Show(this, Welnolia.Tormetro.Views.Properties.Resources.StartNumberError, Welnolia.Tormetro.Views.Properties.Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            // Frame detection needs at least one of the block and polyline sources.
            if (!chxEnableBlock.Checked && !chxEnablePolyline.Checked)
            {
                MessageBox.Show(this, Welnolia.Tormetro.Views.Properties.Resources.must_select_frame_type, Welnolia.Tormetro.Views.Properties.Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            try
            {
                // These earlier values decide whether the frame collection must be saved, and they
                // are restored if that save throws.
                var printSettings = settings.PrintSettings;
                var prevMargin = printSettings.Padding;
                var prevPrintLayer = settings.PrintLayer;
                var prevCaptureAllFonts = settings.CaptureAllFont;
                var prevCaptureFont = settings.CaptureFont;

                //文件命名规则
                settings.FileNameFormat = fileNameFormat.Format;
                // Only a persisting save updates the caller's format object; previews and clones
                // leave it as it was.
                if (persist) _fileNameFormat.RefreshFormat(textBox_filename.Text);

                if (radSortTBLR.Checked) settings.IndexBuildRule = IndexBuildRule.TBLR;
                else if (radSortBTLR.Checked) settings.IndexBuildRule = IndexBuildRule.BTLR;
                else if (radSortLRTB.Checked) settings.IndexBuildRule = IndexBuildRule.LRTB;
                else if (radSortLRBT.Checked) settings.IndexBuildRule = IndexBuildRule.LRBT;
                else settings.IndexBuildRule = IndexBuildRule.Default;

                if (radAtt.Checked) settings.WenziShibieFangshi = WenziShibieFangshi.Att;
                else if (radLayer.Checked) settings.WenziShibieFangshi = WenziShibieFangshi.Layer;
                else if (radBlend.Checked) settings.WenziShibieFangshi = WenziShibieFangshi.Blend;
                else settings.WenziShibieFangshi = WenziShibieFangshi.SelectFrame;

                if (radStandardScale.Checked) settings.FrameScaleMode = FrameScaleMode.Standard;
                else if (radStandardAnd10Scale.Checked) settings.FrameScaleMode = FrameScaleMode.Standard10;
                else if (radStandardAnd5Scale.Checked) settings.FrameScaleMode = FrameScaleMode.Standard5;
                else settings.FrameScaleMode = FrameScaleMode.Any;

                if (radBlock.Checked) settings.FrameType = FrameType.Block;
                else if (radBlockBlock.Checked) settings.FrameType = FrameType.BlockBlock;
                else settings.FrameType = FrameType.BlockRect;

                if (radTextBlock.Checked) settings.TextType = FrameType.Block;
                else if (radTextBlockBlock.Checked) settings.TextType = FrameType.BlockBlock;
                else settings.TextType = FrameType.BlockRect;

                // History update: with history [B, C], previous A and new text D, the result is
                // [A, B, C]. If the text is still A, A is only removed. The list is capped at 10
                // entries, newest first.
                if (settings.LastFileNameFormats == null) settings.LastFileNameFormats = new List<string>();
                settings.LastFileNameFormats.Remove(textBox_filename.Text);
                settings.LastFileNameFormats.Remove(_lastFileNameFormat);
                if (_lastFileNameFormat != textBox_filename.Text)
                    settings.LastFileNameFormats.Insert(0, _lastFileNameFormat);
                if (settings.LastFileNameFormats.Count > 10)
                    settings.LastFileNameFormats.RemoveRange(10, settings.LastFileNameFormats.Count - 10);


                // The same history rule is applied with the stored SmartFrameLayer as the previous
                // value. SmartFrameLayer is overwritten only after the list is updated, so the old
                // value is the one recorded.
                if (settings.LastSmartFrameLayers == null) settings.LastSmartFrameLayers = new List<string>();
                string frameLayer = txtFrameLayer.Text.Trim();
                settings.LastSmartFrameLayers.Remove(frameLayer);
                settings.LastSmartFrameLayers.Remove(settings.SmartFrameLayer);
                if (frameLayer != settings.SmartFrameLayer)
                    settings.LastSmartFrameLayers.Insert(0, settings.SmartFrameLayer);
                if (settings.LastSmartFrameLayers.Count > 10)
                    settings.LastSmartFrameLayers.RemoveRange(10, settings.LastSmartFrameLayers.Count - 10);
                settings.SmartFrameLayer = frameLayer;


                // Same history handling as the frame layer, for the Tumingtuhao layer.
                if (settings.LastSmartTumingtuhaoLayers == null) settings.LastSmartTumingtuhaoLayers = new List<string>();
                string tumingtuhaoLayer = txtTumingtuhaoLayer.Text.Trim();
                settings.LastSmartTumingtuhaoLayers.Remove(tumingtuhaoLayer);
                settings.LastSmartTumingtuhaoLayers.Remove(settings.SmartTumingtuhaoLayer);
                if (tumingtuhaoLayer != settings.SmartTumingtuhaoLayer)
                    settings.LastSmartTumingtuhaoLayers.Insert(0, settings.SmartTumingtuhaoLayer);
                if (settings.LastSmartTumingtuhaoLayers.Count > 10)
                    settings.LastSmartTumingtuhaoLayers.RemoveRange(10, settings.LastSmartTumingtuhaoLayers.Count - 10);
                settings.SmartTumingtuhaoLayer = tumingtuhaoLayer;

                settings.PdfXuanzhuan = cmbXuanzhuan.SelectedIndex;
                // Adds back the entry removed in manual mode, so the stored value always counts
                // the automatic item: manual index 1 is stored as 2.
                settings.PdfXuanzhuanFangxiang = cmbXuanzhuanFangxiang.SelectedIndex + (_manualRotation ? 1 : 0);
                // Index 2 is stored as 180. With no selection the index is -1, giving -90, which
                // Init maps to index 1.
                settings.PlotRotationAngle = cmbRotationAngle.SelectedIndex * 90;
                settings.TuqianTufuXiuzhengShibie = chkTufuxiuzheng.Checked;
                settings.Tianzhengyuanquanzi = chkTianzhengyuanquanzi.Checked;
                settings.StartIndex = startNumber;
                settings.StartIndexStr = txtStartNumber.Text;

                settings.SmartFrameEnablePolyline = chxEnablePolyline.Checked;
                settings.SmartFrameEnableBlock = chxEnableBlock.Checked;
                settings.SmartFrameEnableWucha = chxEnableWucha.Checked;
                settings.SmartFrameEnableAdjustRotation = chxEnableAdjustRotation.Checked;
                // This flag has no control on the form and is set to true on every read.
                settings.SmartFrameEnableBoundsAndRect = true;
                settings.SmartFrameBoundsAndRectLineWidth0 = chkOnlyWidth0RectFrame.Checked;
                settings.EnableMergPdf = chxMergPdf.Checked;
                settings.PrintLineweights = chxPrintLineweights.Checked;
                settings.ScaleLineweights = chkScaleLineweights.Checked;
                settings.ShowFrameSizeAndScale = chkShowFrameSize.Checked;

                settings.CaptureAllFont = chkCaptureAllFontAsGeometry.Checked;
                settings.CaptureFont = chkCaptureFont.Checked;
                settings.DisableNotes = chkDisableNotes.Checked;
                settings.PrintLayer = chkPrintLayer.Checked;
                settings.PlotTransparency = chkPoltToumingdu.Checked;
                settings.EnabledExternalReference = chkEnabledExternalReference.Checked;
                settings.PrintSettings.Padding = new Core.Entity.Padding((float) ndPaddingLeft.Value, (float) ndPaddingTop.Value, (float) ndPaddingRight.Value, (float) ndPaddingBottom.Value);
                // The selected index is cast straight to PrintRange, the reverse of Init's
                // mapping.
                settings.PrintRange = (PrintRange)cbxPrintRange.SelectedIndex;
                if (persist)
                {
                    // The frame collection is saved only when the margin, print-layer or
                    // font-capture values differ from those captured before the update.
                    if (prevMargin != settings.PrintSettings.Padding || prevPrintLayer != settings.PrintLayer
                                                                     || prevCaptureAllFonts != settings.CaptureAllFont
                                                                     || prevCaptureFont != settings.CaptureFont)
                    {
                        // RequireConfigurationWriteSuccess is set to true only for this save and
                        // restored in finally, whether or not the save succeeds.
                        bool required = PlotterConfigHelper.RequireConfigurationWriteSuccess;
                        try
                        {
                            PlotterConfigHelper.RequireConfigurationWriteSuccess = true;
                            FrameCollection.Instance.Save();
                        }
                        catch
                        {
                            // On failure these four values are rolled back and the exception is
                            // rethrown, so the outer catch shows it and the method returns false
                            // before settings.Save runs.
                            printSettings.Padding = prevMargin;
                            settings.PrintLayer = prevPrintLayer;
                            settings.CaptureAllFont = prevCaptureAllFonts;
                            settings.CaptureFont = prevCaptureFont;
                            throw;
                        }
                        finally { PlotterConfigHelper.RequireConfigurationWriteSuccess = required; }
                    }
                    // The order is settings, then print-order labels, then the active
                    // configuration. Taking a new snapshot afterwards makes the saved state the
                    // baseline for later unsaved-edit checks.
                    settings.Save();
                    settings.SavePrintOrderLabels(_showPrintOrderLabels.Checked);
                    ConfigurationLibrary.SaveCurrent();
                    _cleanControls = CaptureControls();
                }
                else
                {
                    // A clone is never persisted, so the checkbox value is copied into the
                    // property directly.
                    settings.ShowPrintOrderLabels = _showPrintOrderLabels.Checked;
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Welnolia.Tormetro.Views.Properties.Resources.SaveError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
        }

        /// <summary>
        /// When the CAD name equals PlotterConfigPath.CNS_GSTAR the form is made fully transparent
        /// instead of hidden; ShowInternal reverses whichever of the two was used.
        /// </summary>
        private void HideInternal()
        {
            if (PlotterConfigPath.CNS_GSTAR.Equals(PlotterConfigPath.CadName))
            {
                Opacity = 0;
            } else {
                Hide();
            }
        }

        private void ShowInternal()
        {
            if (PlotterConfigPath.CNS_GSTAR.Equals(PlotterConfigPath.CadName))
            {
                Opacity = 1;
            } else {
                Show();
            }
        }

        /// <summary>
        /// The old values are kept first. After OK the new values are applied, the license manager
        /// is restarted and the settings are saved. If the restart or the save throws, the old
        /// values are restored and saved again before the error is shown. Cancel changes nothing.
        /// </summary>
        private void btnSetLicenseService_Click(object sender, EventArgs e)
        {
            bool oldEnable = YCTSettings.Instance.EnabledLicenseService;
            string oldContent = YCTSettings.Instance.LicenseServiceConfig;
            LicenseSettingForm frm=new LicenseSettingForm();
            frm.LicenseEnabled = oldEnable;
            frm.Content = oldContent;

            var rst = frm.ShowDialog(this);
            if (rst == DialogResult.OK)
            {
                try
                {
                    YCTSettings.Instance.EnabledLicenseService = frm.LicenseEnabled;
                    YCTSettings.Instance.LicenseServiceConfig = frm.Content;

                    LicenseManager.Instance.start();
                    YCTSettings.Instance.Save();

                }
                catch (Exception exc)
                {
                    YCTSettings.Instance.EnabledLicenseService = oldEnable;
                    YCTSettings.Instance.LicenseServiceConfig = oldContent;
                    
                    YCTSettings.Instance.Save();
                    MessageBox.Show(exc.Message, Welnolia.Tormetro.Views.Properties.Resources.SaveError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }

                
            }
        }

        /// <summary>
        /// The chosen layer is appended after a '|' separator. TrimEnd avoids a doubled separator:
        /// "A|" gives "A|B", and empty text gives "|B".
        /// </summary>
        private void btnAddLayer_Click(object sender, EventArgs e)
        {
            if (SelectTextForm.SelectOne(this, _database.GetLayers(), out object value))
                txtFrameLayer.Text = txtFrameLayer.Text.TrimEnd('|') + "|" + value;
        }

        /// <summary>
        /// The form is hidden while the user picks a layer in the drawing. Exceptions are only
        /// logged as warnings, and ShowInternal sits outside the try, so the form always comes back
        /// before the interaction scope is disposed. An empty result adds nothing.
        /// </summary>
        private void btnSelLayer_Click(object sender, EventArgs e)
        {
            using (_database.CreateUserInteraction(this))
            {
                HideInternal();
                try
                {
                    string layer = string.Empty;
                    if (_database.GetJigger().SelectFrameLayer(Welnolia.Tormetro.Views.Properties.Resources.Frame, ref layer))
                    {
                        if (!string.Empty.Equals(layer))
                        {
                            txtFrameLayer.Text = txtFrameLayer.Text.TrimEnd('|') + "|" + layer;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Default.Warn(ex);
                }
                ShowInternal();
            }
        }

        /// <summary>
        /// Same append rule as btnAddLayer_Click, for the Tumingtuhao layer box.
        /// </summary>
        private void btnAddTumingtuhaoLayer_Click(object sender, EventArgs e)
        {
            if (SelectTextForm.SelectOne(this, _database.GetLayers(), out object value))
                txtTumingtuhaoLayer.Text = txtTumingtuhaoLayer.Text.TrimEnd('|') + "|" + value;
        }

        /// <summary>
        /// Same hide, pick, log and show sequence as btnSelLayer_Click, using the jigger's
        /// text-layer selection.
        /// </summary>
        private void btnSelTumingtuhaoLayer_Click(object sender, EventArgs e)
        {
            using (_database.CreateUserInteraction(this))
            {
                HideInternal();
                try
                {
                    string layer = string.Empty;
                    if (_database.GetJigger().SelectTextLayer(Welnolia.Tormetro.Views.Properties.Resources.TuMingTuhao, ref layer))
                    {
                        if (!string.Empty.Equals(layer))
                        {
                            txtTumingtuhaoLayer.Text = txtTumingtuhaoLayer.Text.TrimEnd('|') + "|" + layer;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Default.Warn(ex);
                }
                ShowInternal();
            }
        }

        /// <summary>
        /// The width-0 rectangle option depends on polyline detection being on.
        /// </summary>
        private void chxEnablePolyline_CheckedChanged(object sender, EventArgs e)
        {
            chkOnlyWidth0RectFrame.Enabled = chxEnablePolyline.Checked;
        }

        /// <summary>
        /// The external-reference option depends on block detection being on.
        /// </summary>
        private void chxEnableBlock_CheckedChanged(object sender, EventArgs e)
        {
            chkEnabledExternalReference.Enabled = chxEnableBlock.Checked;
        }

        /// <summary>
        /// InitializeProfiles hides this designer button, and the same routine is also reached from
        /// the configuration menu.
        /// </summary>
        private void btnExportConfig_Click(object sender, EventArgs e)
        {
            ExportProfiles();
        }

        /// <summary>
        /// Hidden like the export button; the configuration menu also calls ImportProfiles.
        /// </summary>
        private void btnImportConfig_Click(object sender, EventArgs e)
        {
            ImportProfiles();
        }

        /// <summary>
        /// Any other key character is swallowed, including '-', so a negative start number cannot
        /// be typed.
        /// </summary>
        private void txtStartNumber_KeyPress(object sender, KeyPressEventArgs e)
        {
            //允许数字和退格键
            if ((e.KeyChar == '\b')//退格键
                || (e.KeyChar >= '0' && e.KeyChar <= '9'))
            {
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// All nine cells are reset to the plain color first. The 3x3 grid (labSortTip1 to 3 top
        /// row, 7 to 9 bottom row) is numbered in the chosen order, and the first and second cells
        /// are highlighted to show direction. BTLR, for example, puts 1 at bottom-left, 2 above it
        /// and 3 at top-left. The handler fires for both the unchecked and the checked radio, which
        /// gives the same result.
        /// </summary>
        private void radSort_CheckedChanged(object sender, EventArgs e)
        {
            labSortTip1.BackColor = Color.LightSkyBlue;
            labSortTip2.BackColor = Color.LightSkyBlue;
            labSortTip3.BackColor = Color.LightSkyBlue;
            labSortTip4.BackColor = Color.LightSkyBlue;
            labSortTip5.BackColor = Color.LightSkyBlue;
            labSortTip6.BackColor = Color.LightSkyBlue;
            labSortTip7.BackColor = Color.LightSkyBlue;
            labSortTip8.BackColor = Color.LightSkyBlue;
            labSortTip9.BackColor = Color.LightSkyBlue;
            if (radSortLRTB.Checked)
            {
                labSortTip1.Text = "1";
                labSortTip2.Text = "2";
                labSortTip3.Text = "3";
                labSortTip4.Text = "4";
                labSortTip5.Text = "5";
                labSortTip6.Text = "6";
                labSortTip7.Text = "7";
                labSortTip8.Text = "8";
                labSortTip9.Text = "9";
                labSortTip1.BackColor = Color.DeepSkyBlue;
                labSortTip2.BackColor = Color.SkyBlue;
            }
            else if (radSortTBLR.Checked)
            {
                labSortTip1.Text = "1";
                labSortTip2.Text = "4";
                labSortTip3.Text = "7";
                labSortTip4.Text = "2";
                labSortTip5.Text = "5";
                labSortTip6.Text = "8";
                labSortTip7.Text = "3";
                labSortTip8.Text = "6";
                labSortTip9.Text = "9";
                labSortTip1.BackColor = Color.DeepSkyBlue;
                labSortTip4.BackColor = Color.SkyBlue;
            }
            else if (radSortLRBT.Checked)
            {
                labSortTip1.Text = "7";
                labSortTip2.Text = "8";
                labSortTip3.Text = "9";
                labSortTip4.Text = "4";
                labSortTip5.Text = "5";
                labSortTip6.Text = "6";
                labSortTip7.Text = "1";
                labSortTip8.Text = "2";
                labSortTip9.Text = "3";
                labSortTip7.BackColor = Color.DeepSkyBlue;
                labSortTip8.BackColor = Color.SkyBlue;
            }
            else if (radSortBTLR.Checked)
            {
                labSortTip1.Text = "3";
                labSortTip2.Text = "6";
                labSortTip3.Text = "9";
                labSortTip4.Text = "2";
                labSortTip5.Text = "5";
                labSortTip6.Text = "8";
                labSortTip7.Text = "1";
                labSortTip8.Text = "4";
                labSortTip9.Text = "7";
                labSortTip7.BackColor = Color.DeepSkyBlue;
                labSortTip4.BackColor = Color.SkyBlue;
            }
            // Plain numbering has no spatial order, so the grid is hidden for it.
            panSortTip.Visible = !radSortNumber.Checked;
        }

        /// <summary>
        /// Index 3 of cmbXuanzhuan is manual mode. When that state changes, the direction is read
        /// in stored terms, the automatic item is removed or reinserted, and the index is adjusted.
        /// Entering manual mode at index 2 gives 1; entering it at index 0 gives max(0, -1) = 0;
        /// leaving it at index 0 gives 1.
        /// </summary>
        private void cmbXuanzhuan_SelectedIndexChanged(object sender, EventArgs e)
        {
            int mode = cmbXuanzhuan.SelectedIndex;
            bool manual = mode == 3;
            if (manual != _manualRotation)
            {
                int direction = cmbXuanzhuanFangxiang.SelectedIndex + (_manualRotation ? 1 : 0);
                if (manual) cmbXuanzhuanFangxiang.Items.RemoveAt(0);
                else cmbXuanzhuanFangxiang.Items.Insert(0, _automaticRotationLabel);
                _manualRotation = manual;
                cmbXuanzhuanFangxiang.SelectedIndex = Math.Max(0, direction - (manual ? 1 : 0));
            }
            // Direction is editable for any non-zero mode; the fixed angle is editable only in
            // manual mode.
            cmbXuanzhuanFangxiang.Enabled = mode > 0;
            cmbRotationAngle.Enabled = manual;
            labelRotationAngle.Enabled = manual;
        }

        #region 配置管理

        /// <summary>
        /// Profile picker in the top row; its selection and delete requests are routed through
        /// RunProfileAction.
        /// </summary>
        private ConfigurationPicker _profiles;
        private Button _profileManagement;
        private Button _frameManagement;
        private TableLayoutPanel _configurationRow;
        private Label _configurationStatus;
        /// <summary>
        /// Non-null from the moment an import or reset is prepared until it is committed or
        /// disposed. While it is set, export, reset and import return at once and profile selection
        /// only changes the preview.
        /// </summary>
        private ConfigurationLibrary.PendingImport _pendingImport;
        /// <summary>
        /// True while this form itself switches or commits, so that the static library events do
        /// not trigger a second reload in the middle of the operation.
        /// </summary>
        private bool _applyingConfiguration;
        /// <summary>
        /// Control snapshot taken at the last load or save; a different current snapshot means
        /// unsaved edits.
        /// </summary>
        private string _cleanControls;
        private delegate void ProfileAction();

        /// <summary>配置管理，与图幅管理按钮并列。</summary>
        private void InitializeProfiles()
        {
            // Builds a configuration row and places it above the existing layout. The row holds a
            // label, the picker, a drop-down menu button, a frame-management button and a status
            // label, with a 1-pixel gray divider underneath. Handlers attached here route every
            // profile operation through RunProfileAction.
            ConfigurationLibrary.EnsureCurrent();
            // Export and import move into the drop-down menu, so the designer buttons are hidden.
            btnExportConfig.Visible = btnImportConfig.Visible = false;
            _profiles = new ConfigurationPicker { AllowDelete = true, Anchor = AnchorStyles.Left };
            _profileManagement = new ConfigurationDropDownButton
            { Text = "配置管理", Name = "configurationManagement", AutoSize = true, Anchor = AnchorStyles.Left, UseVisualStyleBackColor = true };
            _configurationStatus = new Label { AutoSize = true, Visible = false, Name = "configurationStatus", ForeColor = Color.DarkGoldenrod, Anchor = AnchorStyles.Left, TextAlign = ContentAlignment.MiddleLeft };
            _configurationRow = new TableLayoutPanel { Name = "configurationRow", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Fill, ColumnCount = 1, BackColor = Color.FromArgb(245, 245, 245) };
            var layout = new TableLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(4), Margin = Padding.Empty };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            var actions = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Fill, WrapContents = false, Margin = Padding.Empty };
            var label = new Label { Text = "配置列表", AutoSize = true, Anchor = AnchorStyles.Top | AnchorStyles.Right, TextAlign = ContentAlignment.MiddleRight };
            layout.Controls.Add(label, 0, 0);
            layout.Controls.Add(actions, 1, 0);
            _configurationRow.Controls.Add(layout, 0, 0);
            _configurationRow.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // The second row has an absolute height of 1 and holds a gray panel that draws the
            // divider line.
            _configurationRow.RowStyles.Add(new RowStyle(SizeType.Absolute, 1));
            _configurationRow.Controls.Add(new Panel { Dock = DockStyle.Fill, Margin = Padding.Empty, BackColor = Color.LightGray }, 0, 1);
            actions.Controls.Add(_profiles);
            actions.Controls.Add(_profileManagement);
            _frameManagement = new Button { Name = "frameManagement", Text = "图幅管理", AutoSize = true, Anchor = AnchorStyles.Left, UseVisualStyleBackColor = true };
            // Any exception from the frame-management dialog is logged and shown instead of
            // escaping the click handler.
            _frameManagement.Click += (e, f) => RunProfileAction(() =>
            {
                using (var frm = new FrameManagementForm()) frm.ShowDialog(this);
            });
            actions.Controls.Add(_frameManagement);
            layout.Controls.Add(_configurationStatus, 1, 1);
            // Aligns the label with the picker's vertical centre: a picker at top 0 with height 24
            // and a label of height 16 gives a top margin of 4. Margin is reassigned only when it
            // differs, so an unchanged pass sets nothing new.
            actions.Layout += (e, f) => { int y = _profiles.Top + Math.Max(0, (_profiles.Height - label.Height) / 2); if (label.Margin.Top != y) label.Margin = new Padding(label.Margin.Left, y, label.Margin.Right, label.Margin.Bottom); };
            // The designer uses rows 0 to 4 and 6 with row 5 empty. Shifting rows 0 to 4 down
            // fills row 5 and frees row 0 for the configuration row, while the OK row stays at 6.
            foreach (Control control in pnlMain.Controls)
            {
                int row = pnlMain.GetRow(control);
                if (row < 5) pnlMain.SetRow(control, row + 1);
            }
            if (pnlMain.RowStyles.Count > 5) pnlMain.RowStyles.RemoveAt(5); // the layout may come without its row styles (Mono does not apply LayoutSettings)
            pnlMain.RowStyles.Insert(0, new RowStyle(SizeType.AutoSize));
            pnlMain.Controls.Add(_configurationRow, 0, 0);
            pnlMain.SetColumnSpan(_configurationRow, 2);
            // After the form is shown, the padding is scaled for DPI. Every action control takes
            // btnAddLayer's margin and height as its minimum height, and the picker also gets a
            // DPI-scaled minimum width.
            Shown += (e, f) => { float factor = DpiLayoutHelper.GetScaleFactor(this); layout.Padding = new Padding(DpiLayoutHelper.ScaleInt(4, factor)); foreach (Control control in actions.Controls) { control.Margin = btnAddLayer.Margin; control.MinimumSize = new Size(control == _profiles ? DpiLayoutHelper.ScaleInt(210, factor) : 0, btnAddLayer.Height); } _configurationStatus.Margin = btnAddLayer.Margin; label.Margin = new Padding(btnAddLayer.Margin.Left, label.Margin.Top, btnAddLayer.Margin.Right, btnAddLayer.Margin.Bottom); actions.PerformLayout(); };
            // A new menu is built on every click. Disposal goes through BeginInvoke so that it
            // happens after the Closed event has finished.
            _profileManagement.Click += (e, f) =>
            {
                var menu = new ContextMenuStrip { Font = Font };
                menu.Items.Add("导出", null, (o, p) => ExportProfiles());
                menu.Items.Add("导入", null, (o, p) => ImportProfiles());
                menu.Items.Add("新增配置", null, (o, p) => RunProfileAction(NewProfile));
                menu.Items.Add(new ToolStripSeparator());
                menu.Items.Add("重置当前配置", null, (o, p) => RunProfileAction(ResetProfile));
                menu.Closed += (o, ex) => menu.BeginInvoke(new MethodInvoker(menu.Dispose));
                menu.Show(_profileManagement, new Point(0, _profileManagement.Height));
            };
            _profiles.SelectionRequested += (e, f) => RunProfileAction(SelectProfile);
            // Deleting the current profile first requires its unsaved edits to be resolved;
            // choosing cancel there aborts the delete.
            _profiles.DeleteRequested += (e, f) => RunProfileAction(() =>
            {
                if (_profiles.RequestedName == ConfigurationLibrary.ReadIndex().Current && !ResolveEdits("删除当前配置前")) return;
                ConfigurationDialogs.Delete(this, _profiles.RequestedName); RefreshProfileNames();
            });
            // These are static events, so the form stays referenced until CloseProfiles
            // unsubscribes them.
            ConfigurationLibrary.Applied += ProfileApplied;
            ConfigurationLibrary.ListChanged += ProfileListChanged;
            // Taken after Init and the row setup, so an untouched form counts as clean.
            _cleanControls = CaptureControls();
            RunProfileAction(RefreshProfileNames);
        }

        /// <summary>
        /// Every profile operation is logged and reported to the user here instead of propagating
        /// into the event loop.
        /// </summary>
        private void RunProfileAction(ProfileAction action)
        {
            try { action(); }
            catch (Exception ex) { Logger.Default.Error(ex); MessageBox.Show(this, ex.Message, "配置操作未完成", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// During a pending import or reset the picker shows the merged preview list and its
        /// selection instead of the stored index.
        /// </summary>
        private void RefreshProfileNames()
        {
            var index = _pendingImport == null ? ConfigurationLibrary.ReadIndex() : _pendingImport.Merged;
            _profiles.SetItems(index.Profiles, _pendingImport == null ? index.Current : _pendingImport.Selected);
        }

        /// <summary>
        /// Ignored after disposal, during this form's own apply, and during a preview, which a
        /// refresh would overwrite.
        /// </summary>
        private void ProfileListChanged(object sender, EventArgs e)
        { if (!IsDisposed && !_applyingConfiguration && _pendingImport == null) RunProfileAction(RefreshProfileNames); }

        /// <summary>
        /// Same guards as ProfileListChanged; otherwise the controls are reloaded from the newly
        /// applied profile.
        /// </summary>
        private void ProfileApplied(object sender, EventArgs e)
        { if (!IsDisposed && !_applyingConfiguration && _pendingImport == null) RunProfileAction(ReloadProfileSettings); }

        /// <summary>
        /// Reloads from the singleton and takes a new baseline snapshot, so the reloaded values
        /// count as clean.
        /// </summary>
        private void ReloadProfileSettings()
        { Init(); RefreshProfileNames(); _cleanControls = CaptureControls(); }

        private string CaptureControls()
        { var result = new StringBuilder(); CaptureControls(this, result); return result.ToString(); }

        /// <summary>
        /// Walks the control tree in Controls order and writes "name:length:value;" for each check
        /// box, radio button, spinner, text box and combo box. The length prefix keeps a value
        /// containing ';' unambiguous: "x;y" becomes "a:3:x;y;". Other controls are searched for
        /// children; spinner values use the invariant culture, so the snapshot does not depend on
        /// the locale.
        /// </summary>
        private static void CaptureControls(Control parent, StringBuilder result)
        {
            foreach (Control control in parent.Controls)
            {
                string value = null;
                if (control is CheckBox check) value = check.Checked.ToString();
                else if (control is RadioButton radio) value = radio.Checked.ToString();
                else if (control is NumericUpDown number) value = number.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                else if (control is TextBox || control is ComboBox) value = control.Text;
                if (value != null) result.Append(control.Name).Append(':').Append(value.Length).Append(':').Append(value).Append(';');
                else CaptureControls(control, result);
            }
        }

        /// <summary>
        /// Returns true at once when nothing changed. Otherwise answer 0 proceeds only if save()
        /// succeeds, 1 proceeds without saving, and 2 or a negative answer returns false.
        /// </summary>
        private bool ResolveEdits(string operation)
        {
            if (CaptureControls() == _cleanControls && !ConfigurationLibrary.HasActiveChanges()) return true;
            int answer = ConfigurationDialogs.Ask(this, operation, "当前配置有尚未保存的修改，如何处理？", "保存", "不保存", "取消");
            return answer >= 0 && answer != 2 && (answer != 0 || save());
        }

        private YCTSettings CaptureSettings()
        {
            // A JSON round trip gives an independent copy, so reading the controls leaves the
            // singleton untouched. Null means validation failed, and its message has already been
            // shown.
            var value = JsonConvert.DeserializeObject<YCTSettings>(JsonConvert.SerializeObject(YCTSettings.Instance));
            return ReadSettingsControls(value, false) ? value : null;
        }

        /// <summary>
        /// During a preview only the previewed profile changes: its settings are loaded and the
        /// preview state and status are applied again. Otherwise selecting the current profile does
        /// nothing, and switching requires resolving edits. The switch runs with
        /// _applyingConfiguration set and is followed by an explicit reload.
        /// </summary>
        private void SelectProfile()
        {
            string name = _profiles.RequestedName;
            if (_pendingImport != null)
            {
                _pendingImport.Selected = name; Init(_pendingImport.PreviewSelected()); SetImportPreview(true); RefreshProfileNames(); return;
            }
            if (name == ConfigurationLibrary.ReadIndex().Current || !ResolveEdits("切换配置")) return;
            _applyingConfiguration = true;
            try { ConfigurationLibrary.Switch(name); LicenseManager.Instance.start(); }
            finally { _applyingConfiguration = false; }
            ReloadProfileSettings();
        }

        /// <summary>
        /// The dialog lists the current profile first and then the others. Reference 0 copies the
        /// form's current control values, unsaved edits included. Reference n uses savedNames[n -
        /// 1], since savedNames leaves out the current profile: with profiles [A, B, C] and current
        /// B, reference 2 selects C.
        /// </summary>
        private void NewProfile()
        {
            var index = ConfigurationLibrary.ReadIndex();
            var values = new List<string> { index.Current };
            var savedNames = new List<string>();
            foreach (string name in index.Profiles)
            {
                if (name == index.Current) continue;
                values.Add(name);
                savedNames.Add(name);
            }
            using (var frm = new ConfigurationNameForm("新增配置", "", values, true)
            { RequireUniqueName = true })
            {
                if (frm.ShowDialog(this) != DialogResult.OK) return;
                YCTSettings source = null; string base_ = null;
                if (frm.ReferenceIndex == 0)
                {
                    source = CaptureSettings();
                    if (source == null) return;
                }
                else
                {
                    // Copying a saved profile does not include the form's edits, so they must be
                    // saved or discarded first.
                    if (!ResolveEdits("新增配置前")) return;
                    base_ = savedNames[frm.ReferenceIndex - 1];
                }
                ConfigurationLibrary.Create(frm.ConfigurationName, base_, source);
                LicenseManager.Instance.start();
            }
        }

        /// <summary>
        /// Unavailable during a preview. Saving is demanded only when the selection includes the
        /// current profile and there are unsaved edits; declining, or a failed save, aborts the
        /// export. The file dialog is disposed in finally on every path.
        /// </summary>
        private void ExportProfiles()
        {
            if (_pendingImport != null) return;
            RunProfileAction(() =>
            {
                List<string> selected;
                using (var frm = new ConfigurationExportForm(ConfigurationLibrary.ReadIndex()))
                {
                    if (frm.ShowDialog(this) != DialogResult.OK) return;
                    selected = frm.SelectedNames;
                }
                if (selected.Contains(ConfigurationLibrary.ReadIndex().Current) && (CaptureControls() != _cleanControls || ConfigurationLibrary.HasActiveChanges()) && (ConfigurationDialogs.Ask(this, "导出配置", "导出前需要保存当前修改。", "保存并导出", "取消") != 0 || !save())) return;
                var dialog = new SaveFileDialog { Filter = "易出图多配置包（*.yctconfigs）|*.yctconfigs", FileName = "易出图配置-" + DateTime.Now.ToString("yyyyMMdd") + ".yctconfigs" };
                try
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK) return;
                    ConfigurationLibrary.ExportSelected(dialog.FileName, selected);
                    MessageBox.Show(this, "已导出所选配置。", "导出配置");
                }
                finally { dialog.Dispose(); }
            });
        }

        /// <summary>
        /// Nothing is written here. The reset becomes a pending preview that OK commits through
        /// ConfirmProfileImport and that closing the form discards. If loading the preview throws,
        /// the pending object is dropped, the saved values are reloaded and the error is rethrown
        /// to RunProfileAction.
        /// </summary>
        private void ResetProfile()
        {
            if (_pendingImport != null) return;
            string name = ConfigurationLibrary.ReadIndex().Current;
            if (ConfigurationDialogs.Ask(this, "重置当前配置", "将“" + name + "”的打印设置、图幅列表和图签字段恢复为软件初始值。\r\n配置名称及其他配置保留，已插入图纸不变。需要保留当前内容时，请先导出备份。\r\n重置后点击打印设置的确定才保存，取消则放弃。", "重置", "取消") != 0) return;
            _pendingImport = ConfigurationLibrary.PrepareReset();
            try { Init(_pendingImport.PreviewSelected()); }
            catch { _pendingImport.Dispose(); _pendingImport = null; ReloadProfileSettings(); throw; }
            RefreshProfileNames();
            SetImportPreview(true);
        }

        /// <summary>
        /// Unsaved edits are resolved only after files are chosen. Each single-profile file,
        /// matched by extension without regard to case, asks for a name, and cancelling that dialog
        /// aborts the whole import. Package files get a null name so that names stay aligned with
        /// files by index.
        /// </summary>
        private void ImportProfiles()
        {
            if (_pendingImport != null) return;
            RunProfileAction(() =>
            {
                using (var dialog = new OpenFileDialog { Title = "导入配置（可多选）", Multiselect = true, Filter = "易出图配置文件（*.yctconfigs;*.yctconfig）|*.yctconfigs;*.yctconfig" })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK || !ResolveEdits("导入配置前")) return;
                    string[] files = dialog.FileNames;
                    var names = new List<string>();
                    foreach (string file in files)
                    {
                        string custom = null;
                        if (string.Equals(Path.GetExtension(file), ".yctconfig", StringComparison.OrdinalIgnoreCase))
                        {
                            string suggested = Path.GetFileNameWithoutExtension(file);
                            using (var frm = new ConfigurationNameForm("设置导入配置名称", string.IsNullOrEmpty(suggested) ? "导入配置" : suggested, null, true))
                            {
                                if (frm.ShowDialog(this) != DialogResult.OK) return;
                                custom = frm.ConfigurationName;
                            }
                        }
                        names.Add(custom);
                    }
                    // Conflict answers: negative cancels, 0 overwrites, anything else skips. A
                    // null result means nothing to preview.
                    _pendingImport = ConfigurationLibrary.PrepareImport(files, names, duplicate =>
                    {
                        int answer = ConfigurationDialogs.Ask(this, "配置重名", "配置“" + duplicate + "”已存在，是否替换？", "替换", "跳过");
                        return answer < 0 ? ConfigurationConflictAction.Cancel : answer == 0 ? ConfigurationConflictAction.Overwrite : ConfigurationConflictAction.Skip;
                    });
                    if (_pendingImport == null) return;
                    try { Init(_pendingImport.PreviewSelected()); }
                    catch { _pendingImport.Dispose(); _pendingImport = null; ReloadProfileSettings(); throw; }
                    RefreshProfileNames();
                    SetImportPreview(true);
                }
            });
        }

        /// <summary>
        /// While pending, every pnlMain child except the configuration row and the OK/Cancel panel
        /// is disabled, and deletion and the menu buttons are blocked. The picker stays usable for
        /// imports, to choose which profile to preview, but not for a reset.
        /// </summary>
        private void SetImportPreview(bool pending)
        {
            foreach (Control control in pnlMain.Controls) if (control != _configurationRow && control != tableLayoutPanel7) control.Enabled = !pending;
            _profileManagement.Enabled = !pending;
            _frameManagement.Enabled = !pending;
            _profiles.AllowDelete = !pending;
            _profiles.Enabled = !pending || !_pendingImport.IsReset;
            _configurationStatus.Text = !pending ? "" : _pendingImport.IsReset ? "重置待确认；点击确定才保存" : _pendingImport.CurrentSkipped ? "导入待确认；同名当前项已跳过，保留本地内容" : "导入待确认；点击确定才保存";
            _configurationStatus.Visible = pending;
        }

        /// <summary>
        /// The commit runs with _applyingConfiguration set, then the license manager is restarted
        /// and the form closes. On failure the pending object is disposed, preview mode is left,
        /// the saved values are reloaded and the error is rethrown for RunProfileAction to show.
        /// </summary>
        private void ConfirmProfileImport()
        {
            RunProfileAction(() =>
            {
                _applyingConfiguration = true;
                try { _pendingImport.Commit(true); LicenseManager.Instance.start(); _pendingImport.Dispose(); _pendingImport = null; Close(); }
                catch { if (_pendingImport != null) _pendingImport.Dispose(); _pendingImport = null; SetImportPreview(false); ReloadProfileSettings(); throw; }
                finally { _applyingConfiguration = false; }
            });
        }

        /// <summary>
        /// Unsubscribes the static library events and disposes any uncommitted import or reset, so
        /// closing without OK discards it.
        /// </summary>
        private void CloseProfiles()
        { ConfigurationLibrary.Applied -= ProfileApplied; ConfigurationLibrary.ListChanged -= ProfileListChanged; if (_pendingImport != null) { _pendingImport.Dispose(); _pendingImport = null; } }

        #endregion
    }
}
