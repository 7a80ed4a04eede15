/*
 * Lists the frames of the shared FrameCollection, filtered by the standard and custom checkboxes,
 * and places the chosen frame in the drawing by having IJigger drag a rectangle, repeating until a
 * drag is cancelled or fails. The constructor builds the designer controls, then Init loads
 * settings and frames, then InitializeProfiles adds a configuration picker row and subscribes to
 * ConfigurationLibrary events that reload the frame and profile lists. Adding, removing and
 * recalculating frames all go through SaveFrameChange, which backs up the frame and settings
 * files, applies the change and saves, and on failure restores memory and files before throwing.
 * After a change, NotifyFramesChanged comes back through ConfigurationApplied, which rereads the
 * frames from file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Newtonsoft.Json;

using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Plotter;
using Welnolia.Tormetro.Views.Properties;
using Padding = System.Windows.Forms.Padding;

namespace Welnolia.Tormetro.Views.Window
{
    partial class SelectFrameForm : ToolFormBase
    {
        /// <summary>
        /// _jigger runs the interactive rectangle drag; _database converts the screen mouse
        /// position to world coordinates for it.
        /// </summary>
        private IJigger _jigger;
        private IDatabase _database;
        private ConfigurationPicker _profiles;
        /// <summary>
        /// Reassigned from FrameCollection.Instance and reread from file whenever
        /// ConfigurationApplied runs.
        /// </summary>
        private FrameCollection _frameCollection = FrameCollection.Instance;
        /// <summary>
        /// Set back to true at the start of each LoopLocateFrame and cleared when the region dialog
        /// is cancelled, so later placements in the same loop skip that dialog.
        /// </summary>
        private bool _popupSelectRegionForm = true;
        #region Form控件初始化
        /// <summary>
        /// Order matters: controls must exist before Init fills them, and InitializeProfiles comes
        /// last because it moves flowLayoutPanel1 and sets button_OK from the selection that Init's
        /// RefreshFrameList made.
        /// </summary>
        public SelectFrameForm(IDatabase db, IJigger jigger)
        {
            this.InitializeComponent();

            this._database = db;
            this._jigger = jigger;

            this.Init();
            this.InitializeProfiles();
        }
        /// <summary>
        /// Builds a three-column row (caption, picker, checkbox panel) and places it in cell (0,0)
        /// of pnlMain across all four columns, where the designer had put flowLayoutPanel1.
        /// </summary>
        void InitializeProfiles()
        {
            // Called before any ReadIndex below so the index is read only after this call.
            ConfigurationLibrary.EnsureCurrent();
            var row = new TableLayoutPanel
            {
                Name = "configurationRow",
                AutoSize = true,
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                Margin = Padding.Empty
            };
            // The middle column takes all remaining width, so the picker stretches while the
            // caption and checkboxes keep their natural size.
            row.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            row.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            row.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            // The picker's base size of 130 by 26 is scaled by this form's DPI factor; MinimumSize
            // equal to Size keeps it from shrinking below that.
            float scale = DpiLayoutHelper.GetScaleFactor(this);
            var fixedSize = new System.Drawing.Size(
                DpiLayoutHelper.ScaleInt(130, scale),
                DpiLayoutHelper.ScaleInt(26, scale));
            _profiles = new ConfigurationPicker
            {
                AutoSize = false,
                AutoEllipsis = true,
                MinimumSize = fixedSize,
                Size = fixedSize,
                Anchor = AnchorStyles.Left | AnchorStyles.Right
            };
            row.Controls.Add(new Label
            {
                Text = "配置列表",
                AutoSize = true,
                Anchor = AnchorStyles.Right,
                TextAlign = System.Drawing.ContentAlignment.MiddleRight
            }, 0, 0);
            row.Controls.Add(_profiles, 1, 0);
            // The panel is made to autosize on one unwrapped line so both checkboxes sit beside
            // the picker instead of filling a cell.
            chkStandard.Anchor = chkCustom.Anchor = AnchorStyles.Left;
            flowLayoutPanel1.Anchor = AnchorStyles.Left;
            flowLayoutPanel1.Dock = DockStyle.None;
            flowLayoutPanel1.AutoSize = true;
            flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowLayoutPanel1.FlowDirection = FlowDirection.LeftToRight;
            flowLayoutPanel1.WrapContents = false;
            // The designer added chkCustom first; moving chkStandard to index 0 shows it on the
            // left.
            flowLayoutPanel1.Controls.SetChildIndex(chkStandard, 0);
            // Detaches the panel from its designer cell (1,0) and its column span of 3 before it
            // goes into the row's third column with spans of 1.
            pnlMain.Controls.Remove(flowLayoutPanel1);
            row.SetColumnSpan(flowLayoutPanel1, 1);
            row.SetRowSpan(flowLayoutPanel1, 1);
            row.Controls.Add(flowLayoutPanel1, 2, 0);
            pnlMain.Controls.Add(row, 0, 0);
            pnlMain.SetColumnSpan(row, 4);
            if (pnlMain.RowStyles.Count > 0) pnlMain.RowStyles[0].SizeType = SizeType.AutoSize; // without row styles (Mono does not apply LayoutSettings) every row sizes to its content already
            // Runs after the form is shown: the scale is read again and the picker takes
            // button_OK's height and margin, as does the caption (the row's first control), so the
            // row lines up with the buttons.
            Shown += delegate
            {
                float currentScale = DpiLayoutHelper.GetScaleFactor(this);
                _profiles.MinimumSize = _profiles.Size = new System.Drawing.Size(
                    DpiLayoutHelper.ScaleInt(130, currentScale),
                    button_OK.Height);
                _profiles.Margin = button_OK.Margin;
                row.Controls[0].Margin = button_OK.Margin;
            };
            // Switches only when the requested name differs from the current one in the index;
            // errors are logged and shown here instead of leaving the event handler.
            _profiles.SelectionRequested += delegate
            {
                try
                {
                    if (_profiles.RequestedName !=
                        ConfigurationLibrary.ReadIndex().Current)
                        ConfigurationDialogs.Switch(this, _profiles.RequestedName);
                }
                catch (Exception ex)
                {
                    ShowConfigurationError(ex);
                }
            };
            // OK is usable only while a Frame is selected; RefreshFrameList sets the same flag
            // after every rebuild.
            listBox_frames.SelectedIndexChanged += delegate
            {
                button_OK.Enabled =
                    listBox_frames.SelectedItem is Frame;
            };
            // Applied and FramesChanged both lead to ConfigurationApplied, so this form's own
            // saves, which raise FramesChanged, also reload its list.
            ConfigurationLibrary.Applied +=
                ConfigurationApplied;
            ConfigurationLibrary.FramesChanged +=
                ConfigurationApplied;
            ConfigurationLibrary.ListChanged +=
                ConfigurationListChanged;
            // Removes the three handlers when the form closes so the library's events stop calling
            // into it.
            FormClosed += delegate
            {
                ConfigurationLibrary.Applied -=
                    ConfigurationApplied;
                ConfigurationLibrary.FramesChanged -=
                    ConfigurationApplied;
                ConfigurationLibrary.ListChanged -=
                    ConfigurationListChanged;
            };
            // Fills the picker now instead of waiting for the first ListChanged.
            ConfigurationListChanged(this, EventArgs.Empty);
            button_OK.Enabled =
                listBox_frames.SelectedItem is Frame;
        }
        /// <summary>
        /// Logs the exception and shows its message in a modal box owned by this form; used by
        /// every configuration path so failures do not escape event handlers.
        /// </summary>
        void ShowConfigurationError(Exception ex)
        {
            Logger.Default.Error(ex);
            MessageBox.Show(
                this,
                ex.Message,
                "配置操作未完成",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
        /// <summary>
        /// Returns without touching controls once the form is disposed; otherwise rereads the index
        /// and gives the picker all profiles with the current one marked.
        /// </summary>
        void ConfigurationListChanged(object sender, EventArgs e)
        {
            if (IsDisposed) return;
            try
            {
                var index = ConfigurationLibrary.ReadIndex();
                _profiles.SetItems(index.Profiles, index.Current);
            }
            catch (Exception ex)
            {
                ShowConfigurationError(ex);
            }
        }
        /// <summary>
        /// Reloads frames from file and keeps the selection by ID. RefreshFrameList matches by
        /// reference, so the reselected frame must be looked up in the reloaded collection; with no
        /// selection or an unknown ID nothing is selected and OK is disabled.
        /// </summary>
        void ConfigurationApplied(object sender, EventArgs e)
        {
            if (IsDisposed) return;
            try
            {
                var selected = (listBox_frames.SelectedItem as Frame)?.ID;
                _frameCollection = FrameCollection.Instance;
                _frameCollection.ReadFromFile();
                var frame = selected.HasValue
                    ? _frameCollection.FirstOrDefault(f =>
                        f.ID == selected.Value)
                    : null;
                RefreshFrameList(frame);
                ConfigurationListChanged(sender, e);
            }
            catch (Exception ex)
            {
                ShowConfigurationError(ex);
            }
        }
        /// <summary>
        /// A save failure is only shown, not thrown; the notification in finally runs either way so
        /// listeners reload the frames.
        /// </summary>
        void SaveCurrentProfile()
        {
            try { ConfigurationLibrary.SaveCurrent(); }
            catch (Exception ex) { ShowConfigurationError(ex); }
            finally { ConfigurationLibrary.NotifyFramesChanged(); }
        }
        /// <summary>
        /// Applies change as one guarded step. Both files are copied to a fresh temp folder, the
        /// change is applied and the frames (and, when saveSettings is true, the settings) are
        /// saved. On failure the in-memory frames and calculation mode are rebuilt from snapshots,
        /// each file is restored or removed, and an IOException naming the backup folder is thrown
        /// with the original as inner exception.
        /// </summary>
        void SaveFrameChange(MethodInvoker change, bool saveSettings)
        {
            // JSON snapshot of the in-memory list; deserializing it on failure yields new Frame
            // objects with the old data.
            string before = JsonConvert.SerializeObject(
                new List<Frame>(_frameCollection));
            // Kept so a failed change of calculation mode is reverted in memory.
            var oldMode = YCTSettings.Instance.StandardFrameSizeCalcMode;
            // A GUID in "N" format gives a unique folder name of 32 hex digits with no hyphens.
            var backup = Path.Combine(
                PathHelper.TempPath,
                Guid.NewGuid().ToString("N"));
            string framePath = PathHelper.GetFramePath();
            string settingsPath = PathHelper.GetSettingsPath();
            // Recorded before anything changes so recovery knows whether to copy a file back or
            // delete one the change created.
            bool frameExists = File.Exists(framePath);
            bool settingsExists = File.Exists(settingsPath);
            // Becomes true only after both backups are copied; a failure before that rethrows the
            // original exception untouched, since nothing was modified.
            bool changed = false;
            bool recovering = false;
            // Previous value of this static flag, put back in finally whatever the outcome.
            bool profileRequirement =
                PlotterConfigHelper.RequireConfigurationWriteSuccess;
            Directory.CreateDirectory(backup);
            try
            {
                if (frameExists)
                    File.Copy(
                        framePath,
                        Path.Combine(backup, "frame"));
                if (settingsExists)
                    File.Copy(
                        settingsPath,
                        Path.Combine(backup, "setting"));
                changed = true;
                change();
                // Refreshed before saving so the list shows the change; after a failure the
                // FramesChanged notification in finally reloads it from the restored files.
                RefreshFrameList();
                PlotterConfigHelper.RequireConfigurationWriteSuccess = true;
                _frameCollection.Save();
                if (saveSettings) YCTSettings.Instance.Save();
            }
            catch (Exception ex)
            {
                // Nothing was modified yet, so there is nothing to roll back.
                if (!changed) throw;
                // Keeps the backup folder on disk; its path is part of the thrown message.
                recovering = true;
                YCTSettings.Instance.StandardFrameSizeCalcMode = oldMode;
                _frameCollection.Clear();
                foreach (var oldFrame in JsonConvert
                    .DeserializeObject<List<Frame>>(before))
                {
                    _frameCollection.Add(oldFrame);
                }
                // Each file is restored in its own try, so a failure on the frame file does not
                // skip the settings file; if both fail, the settings error is the one reported.
                Exception recoveryError = null;
                try
                {
                    if (frameExists)
                        File.Copy(
                            Path.Combine(backup, "frame"),
                            framePath,
                            true);
                    else if (File.Exists(framePath))
                        File.Delete(framePath);
                }
                catch (Exception exception)
                {
                    recoveryError = exception;
                }
                try
                {
                    if (settingsExists)
                        File.Copy(
                            Path.Combine(backup, "setting"),
                            settingsPath,
                            true);
                    else if (File.Exists(settingsPath))
                        File.Delete(settingsPath);
                }
                catch (Exception exception)
                {
                    recoveryError = exception;
                }
                // The message says whether the files were restored or gives the restore error,
                // followed by the backup folder path.
                throw new IOException(
                    "图幅修改未完成，未更新配置快照。纸张可能已部分更新，请检查后重试。"
                    + (recoveryError == null
                        ? "原图幅数据已恢复。"
                        : "数据文件恢复失败：" +
                            recoveryError.Message)
                    + "恢复材料：" + backup,
                    ex);
            }
            finally
            {
                PlotterConfigHelper
                    .RequireConfigurationWriteSuccess =
                    profileRequirement;
                // The backup folder is deleted after success or an early failure; failure to
                // delete it is only logged.
                if (!recovering)
                {
                    try { Directory.Delete(backup, true); }
                    catch (Exception ex)
                    {
                        Logger.Default.Warn(ex);
                    }
                }
                // Raised whenever change ran, including after a rollback, so listeners reload the
                // restored data.
                if (changed) ConfigurationLibrary.NotifyFramesChanged();
            }
        }
        /// <summary>
        /// Loads saved settings into the controls and builds the first frame list.
        /// </summary>
        void Init()
        {
            // Lets SelectFrameForm_KeyDown see Escape before the focused control does.
            KeyPreview = true;
            label_newFrame.Text = Resources.newFrame;
            button_OK.Text = Resources.confirm;
            label2.Text = Resources.paperScale;
            label3.Text = Resources.rotate;
            label4.Text = Resources.degree;
            // Items are in the same order as the Rotation values: the saved rotation is cast to an
            // index here and FormClosing casts the index back.
            comboBox_degree.Items.Add(0);
            comboBox_degree.Items.Add(90);
            comboBox_degree.Items.Add(180);
            comboBox_degree.Items.Add(270);
            comboBox_degree.SelectedIndex = (int)YCTSettings.Instance.LastFrameRotation;
            this.Text = String.Format(
                "{0}-{1}",
                Resources.main_menu_name,
                Resources.selectFrame);
            // Frames must be read before GetLastSelectFrame searches them.
            _frameCollection.ReadFromFile();
            int scale = YCTSettings.Instance.PaperScale;
            numericUpDown_scale.Value = scale;
            chkStandard.Checked = YCTSettings.Instance.StandardFrame;
            chkCustom.Checked = YCTSettings.Instance.CustomFrame;
            Frame lastSelectFrame = GetLastSelectFrame();
            // Whatever the saved filters say, the series of the last selected frame is switched on
            // so that frame appears in the list and gets selected.
            if (lastSelectFrame != null)
            {
                if (FrameSizeRules.IsStandardSeries(lastSelectFrame))
                    chkStandard.Checked = true;
                else
                    chkCustom.Checked = true;
            }
            RefreshFrameList(lastSelectFrame);
            // Attached only after the checkboxes are set so Init does not trigger a settings save
            // and an extra refresh.
            chkStandard.CheckedChanged += this.chkStandard_CheckedChanged;
            chkCustom.CheckedChanged += this.chkStandard_CheckedChanged;
        }
        /// <summary>
        /// A negative saved ID means no previous selection; otherwise a linear search by ID, null
        /// when no frame matches.
        /// </summary>
        Frame GetLastSelectFrame()
        {
            if (YCTSettings.Instance.LastSelectFrameId < 0)
                return null;
            foreach (var frame in _frameCollection)
            {
                if (frame.ID.CompareTo(YCTSettings.Instance.LastSelectFrameId) == 0)
                {
                    return frame;
                }
            }
            return null;
        }
        /// <summary>
        /// base.OnLoad raises Load, which runs SelectFrameForm_Load; the analytics uploads then
        /// start without waiting.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            (new ScreenAnalyticsItem(Properties.Resources.selectFrame)).UploadAsync();
            (new EventAnalyticsItem(Properties.Resources.selectFrame, Properties.Resources.tip)).UploadAsync();
        }
        #endregion
        #region 事件
        /// <summary>
        /// Does nothing without a selected frame; otherwise starts the placement loop.
        /// </summary>
        private void button_OK_Click(object sender, EventArgs e)
        {
            // 检查用户是否有选中图幅
            if (!(listBox_frames.SelectedItem is Frame frameSelected) || frameSelected == null)
            {
                return;
            }
            LoopLocateFrame(frameSelected);
        }

        /// <summary>
        /// Shows the add dialog modally; while it is open, OnAppendFrame stores each new frame
        /// through SaveFrameChange, and the profile is saved once afterwards if any frame was
        /// added. Errors are logged, shown on Displayer when set, and uploaded.
        /// </summary>
        private void label_newFrame_Click(object sender, EventArgs e)
        {
            try
            {
                //显示开始添加界面
                using (AddCustomFrameForm addForm = new AddCustomFrameForm()
                {
                    ShowInTaskbar = true,
                    StartPosition = FormStartPosition.CenterParent,
                    Displayer = this.Displayer
                })
                {
                    addForm.OnAppendFrame += this.AddForm_OnAppendFrame;
                    addForm.ShowDialog();
                    addForm.OnAppendFrame -= this.AddForm_OnAppendFrame;
                    if (addForm.FrameAdded)
                        this.SaveCurrentProfile();
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Warn(ex);
                this.Displayer?.Console(ex.Message);
                (new ExceptionAnalyticsItem(ex, "")).UploadAsync();
            }
        }

        /// <summary>
        /// 矩形锁定图幅的矩形
        /// </summary>
        /// <param name="selected">当前选中的图幅</param>
        private bool LocateFrame(Frame selected, IUserInteraction userIter)
        {
            // The form is hidden so the drawing can be used during the drag. Returns false only
            // after a finished placement, so LoopLocateFrame asks for another; Cancel, Error and
            // any other status return true and end the loop.
            this.Hide();
            int width = selected.Measurement.Width;
            int height = selected.Measurement.Height;
            Logger.Default.InfoFormat("New frame. Size:{0}; Extent:{1}.", width, height);
            // The drag starts under the mouse. The frame size is multiplied by the paper scale,
            // e.g. 420 by 297 at scale 100 is dragged as 42000 by 29700.
            Point3D mousePos = this._database.ScreenToWCS(MousePosition);
            double scale = this.GetScale();

            // 请用户拖动一个矩形
            JiggerStatus status = this._jigger.DragRectangle(mousePos, width * scale, height * scale, this.GetRotation(), scale, selected, out Rectangle rect);
            switch (status)
            {
                case JiggerStatus.Cancel:
                case JiggerStatus.Error:
                    return true;
                case JiggerStatus.Finish:
                    // 添加图幅，保存图幅数据
                    Logger.Default.DebugFormat("Frame position. LB:{0}; RT:{1}.", rect.LeftBottom, rect.RightTop);
                    // The region dialog opens only when the setting allows it, it was not
                    // cancelled earlier in this loop, and the frame still lacks its number or
                    // title rectangle.
                    if (YCTSettings.Instance.PopupSelectRegionForm && this._popupSelectRegionForm)
                    {
                        if (selected.RelNumberRect == null || selected.RelTitleRect == null)
                        {
                            var selectRegionForm = new SelectRegionForm(this._database, this._jigger, selected, this._frameCollection, rect, this.GetRotation())
                            {
                                ShowInTaskbar = true,
                                StartPosition = FormStartPosition.CenterParent,
                                Displayer = this.Displayer
                            };
                            selectRegionForm.ShowDialog();
                            // Cancelling clears the flag so further placements in this loop skip
                            // the dialog.
                            this._popupSelectRegionForm = !selectRegionForm.Cancelled;
                        }
                    }
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Maps the selected degree value to Rotation; any value other than 0, 90, 180 or 270
        /// throws.
        /// </summary>
        private Rotation GetRotation()
        {
            int degree = (int)comboBox_degree.SelectedItem;
            if (degree == 0)
                return Rotation.Rotation0;
            else if (degree == 90)
                return Rotation.Rotation90;
            else if (degree == 180)
                return Rotation.Rotation180;
            else if (degree == 270)
                return Rotation.Rotation270;
            throw new ArgumentOutOfRangeException(Resources.RotationError);
        }
        /// <summary>
        /// The designer limits the value to 0 through 10000, with 100 as the default.
        /// </summary>
        private double GetScale()
        {
            return Convert.ToDouble(numericUpDown_scale.Value);
        }

        /// <summary>
        /// Ignores null frames. Once 200 custom frames exist, a further custom one throws before
        /// anything changes, e.g. the 201st is refused; standard-series frames are not counted.
        /// Save failures are shown and then rethrown to whoever raised the event.
        /// </summary>
        void AddForm_OnAppendFrame(object sender, Frame frame)
        {
            if (frame != null)
            {
                if (!FrameSizeRules.IsStandardSeries(frame) &&
                    FrameSizeTable.CountCustom(_frameCollection) >= 200)
                    throw new InvalidOperationException(
                        "自定义图幅最多200个，请先删除不需要的图幅。");
                InitFrameTextRect(frame, _frameCollection);
                try
                {
                    SaveFrameChange(delegate
                    {
                        _frameCollection.Add(frame);
                    }, false);
                }
                catch (Exception ex)
                {
                    ShowConfigurationError(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Fills a new frame's four relative text rectangles from a standard frame of the same size
        /// with zero extent, fitted through the anchor setting for that size and direction.
        /// Standard frames use their own size and others are classified from their measurement; if
        /// classification, the setting or the reference frame is missing, the frame is left
        /// unchanged.
        /// </summary>
        internal static void InitFrameTextRect(Frame frame, IEnumerable<Frame> source)
        {
            FrameSize size;
            FrameExtent extent;
            FrameRounding rounding;
            if (frame.IsStandard)
            {
                size = frame.GetFrameSize();
            }
            else if (!FrameSizeRules.TryClassify(
                frame.Measurement,
                out size,
                out extent,
                out rounding))
            {
                return;
            }
            if (YCTSettings.Instance.NewFrameTextRectSetting == null
                || !YCTSettings.Instance.NewFrameTextRectSetting.ContainsKey(size)
                || YCTSettings.Instance.NewFrameTextRectSetting[size] == null
                || !YCTSettings.Instance.NewFrameTextRectSetting[size].ContainsKey(frame.DirectionMode)
                )
            {
                return; //如果没有配置这种规格的新图幅文字矩形配置，直接退出该方法。
            }
            FrameTextRectSettingAnthor anth = YCTSettings.Instance.NewFrameTextRectSetting[size][frame.DirectionMode];
            Frame standard = source.FirstOrDefault(f =>
                f.IsStandard
                && f.GetFrameExtent() == FrameExtent.Zero
                && f.GetFrameSize() == size);
            if (standard == null) return;
            var oldRect = standard.GetFrameRect();
            var newRect = frame.GetFrameRect();
            // Each rectangle is mapped from the reference frame's rect into the new frame's rect,
            // then made relative to the new rect and stored as unrotated.
            frame.SetRelItemRect(SelectRegionForm.GetRelRect(
                SelectRegionForm.GetSelectRectByOgignFrame(oldRect, standard.RelItemRect, anth, newRect), newRect), Rotation.Rotation0);
            frame.SetRelTitleRect(SelectRegionForm.GetRelRect(
                SelectRegionForm.GetSelectRectByOgignFrame(oldRect, standard.RelTitleRect, anth, newRect), newRect), Rotation.Rotation0);
            frame.SetRelNumberRect(SelectRegionForm.GetRelRect(
                SelectRegionForm.GetSelectRectByOgignFrame(oldRect, standard.RelNumberRect, anth, newRect), newRect), Rotation.Rotation0);
            frame.SetRelSizeRect(SelectRegionForm.GetRelRect(
                SelectRegionForm.GetSelectRectByOgignFrame(oldRect, standard.RelSizeRect, anth, newRect), newRect), Rotation.Rotation0);
        }

        /// <summary>
        /// Deletes the selected frames. Any standard-series frame in the selection stops the whole
        /// operation with a message and nothing is removed; an empty selection shows a tip;
        /// otherwise the count is confirmed before removal.
        /// </summary>
        private void 删除图幅ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var statusList = new List<Frame>();
            foreach (Frame item in listBox_frames.SelectedItems)
            {
                if (FrameSizeRules.IsStandardSeries(item))
                {
                    MessageBox.Show(
                        this,
                        "内置标准图幅和标准加长图幅不能删除。",
                        Resources.tip,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }
                statusList.Add(item);
            }
            if (statusList.Count < 1)
            {
                MessageBox.Show(
                    this,
                    Resources.RemoveFrameTip,
                    Resources.tip,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            if (MessageBox.Show(
                this,
                String.Format(Resources.RemoveFrameXunwen, statusList.Count),
                Resources.xunwen,
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Question) == DialogResult.OK)
            {
                try
                {
                    // The profile is saved only when SaveFrameChange returned without throwing.
                    SaveFrameChange(delegate
                    {
                        foreach (var item in statusList)
                            _frameCollection.Remove(item);
                    }, false);
                    SaveCurrentProfile();
                }
                catch (Exception ex)
                {
                    ShowConfigurationError(ex);
                }
            }
        }
        /// <summary>
        /// Rebuilds the list with only the enabled series; with both boxes unchecked it is empty.
        /// The frame to select is compared by reference, so it must come from the current
        /// collection.
        /// </summary>
        void RefreshFrameList(Frame lastSelectFrame = null)
        {
            bool standard = chkStandard.Checked;
            bool custom = chkCustom.Checked;
            listBox_frames.Items.Clear();
            foreach (var item in _frameCollection)
            {
                bool inStandardSeries =
                    FrameSizeRules.IsStandardSeries(item);
                if (standard == false && inStandardSeries)
                    continue;
                if (!custom && !inStandardSeries)
                    continue;
                int index = listBox_frames.Items.Add(item);
                if (lastSelectFrame == item && index >= 0)
                {
                    listBox_frames.SelectedItem = item;
                }
            }
            button_OK.Enabled = listBox_frames.SelectedItem is Frame;
        }
        /// <summary>
        /// A double-click outside any item (IndexFromPoint returns -1) is ignored.
        /// </summary>
        private void listBox_frames_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (listBox_frames.IndexFromPoint(e.Location) == -1)
            {
                return;
            }

            // 获取用户选择的图幅
            if (!(listBox_frames.SelectedItem is Frame selected) || selected == null)
            {
                return;
            }
            LoopLocateFrame(selected);
        }

        /// <summary>
        /// Saves the selected frame's ID first so the next opening preselects it, then places
        /// copies of the frame until LocateFrame reports the end, and shows the form again.
        /// </summary>
        private void LoopLocateFrame(Frame selected)
        {
            try
            {
                YCTSettings.Instance.LastSelectFrameId = selected.ID;
                YCTSettings.Instance.Save();
                this._popupSelectRegionForm = true;
                while (LocateFrame(selected, null) == false) { }
                this.Show();
            }
            catch (Exception ex)
            {
                Logger.Default.Warn(ex);
                this.Displayer?.Console(ex.Message);
                (new ExceptionAnalyticsItem(ex, "")).UploadAsync();
            }
        }


        /// <summary>
        /// Escape closes the form; KeyPreview lets this fire from any control.
        /// </summary>
        private void SelectFrameForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Copies scale and rotation into YCTSettings.Instance only; no Save is called here.
        /// </summary>
        private void SelectFrameForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                YCTSettings.Instance.PaperScale = (int)numericUpDown_scale.Value;
                YCTSettings.Instance.LastFrameRotation = (Rotation)comboBox_degree.SelectedIndex;
            }
            catch (Exception ex)
            {
                (new ExceptionAnalyticsItem(ex, "")).UploadAsync();
            }
        }

        /// <summary>
        /// Shared by both checkboxes: stores both flags, rebuilds the list and saves the settings.
        /// </summary>
        private void chkStandard_CheckedChanged(object sender, EventArgs e)
        {
            YCTSettings.Instance.StandardFrame = chkStandard.Checked;
            YCTSettings.Instance.CustomFrame = chkCustom.Checked;
            this.RefreshFrameList();
            YCTSettings.Instance.Save();
        }

        private void btnShare_Click(object sender, EventArgs e)
        {
            new ShareForm().Show(this);
        }

        /// <summary>
        /// Shows the current mode when the menu opens; setting SelectedIndex raises
        /// SelectedIndexChanged, but with an equal mode that handler does nothing.
        /// </summary>
        private void cmsFrameList_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.cmbStandardFrameSizeCalcMode.SelectedIndex = (int)YCTSettings.Instance.StandardFrameSizeCalcMode;
        }

        /// <summary>
        /// When the mode really changes, every frame's measurement is reset under SaveFrameChange
        /// with settings saved too, then the profile is saved. Finally the combo is set back to the
        /// mode actually in effect, which is the old one after a rollback, and the menu is closed.
        /// </summary>
        private void cmbStandardFrameSizeCalcMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            FrameSizeCalcMode mode =
                (FrameSizeCalcMode)cmbStandardFrameSizeCalcMode.SelectedIndex;
            if (mode != YCTSettings.Instance.StandardFrameSizeCalcMode)
            {
                try
                {
                    SaveFrameChange(delegate
                    {
                        YCTSettings.Instance.StandardFrameSizeCalcMode = mode;
                        foreach (Frame item in _frameCollection)
                        {
                            item.ResetMeasurement();
                            // Reading the property right after the reset means any exception from
                            // its getter is raised inside the guarded change and rolls everything
                            // back.
                            _ = item.Measurement;
                        }
                    }, true);
                    SaveCurrentProfile();
                }
                catch (Exception ex)
                {
                    ShowConfigurationError(ex);
                }
                finally
                {
                    cmbStandardFrameSizeCalcMode.SelectedIndex =
                        (int)YCTSettings.Instance
                            .StandardFrameSizeCalcMode;
                    cmsFrameList.Hide();
                }
            }
        }
        #endregion

        /// <summary>
        /// The designer also gives this button DialogResult.Cancel and makes it the form's
        /// CancelButton.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// When the panel becomes visible, the scale box takes the degree combo's margin so the two
        /// line up; layout is suspended so it is laid out once.
        /// </summary>
        private void pnlMain_VisibleChanged(object sender, EventArgs e)
        {
            if (pnlMain.Visible == false) return;
            pnlMain.SuspendLayout();
            numericUpDown_scale.Margin = comboBox_degree.Margin;
            pnlMain.ResumeLayout();
        }

        /// <summary>
        /// Sets the same margin when the form loads, before it is first shown.
        /// </summary>
        private void SelectFrameForm_Load(object sender, EventArgs e)
        {
            numericUpDown_scale.Margin = comboBox_degree.Margin;
        }
    }
}
