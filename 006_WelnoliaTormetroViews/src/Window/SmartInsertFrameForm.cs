/*
 * Runs one frame-recognition pass over the drawing through an ISmartFrame and shows its progress,
 * result, stop or failure in a small dialog. OnLoad queues the pass with BeginInvoke, and the pass
 * runs on the UI thread. Its progress callback pumps messages with Application.DoEvents, which is
 * how stop clicks, Escape and closing get handled mid-run. Stopping and closing only set flags,
 * and the callback throws OperationCanceledException on its next call. A signature of the settings
 * is taken at the start of each run, so the form can tell later whether the shown result still
 * matches the current conditions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Welnolia.Tormetro.Core;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Views.Properties;
using Padding = System.Windows.Forms.Padding;

namespace Welnolia.Tormetro.Views.Window
{
    class SmartInsertFrameForm : ToolFormBase
    {
        private readonly ISmartFrame _smartFrame;
        private readonly Stopwatch _elapsed = new Stopwatch();
        /// <summary>
        /// Label of the current space that is appended to the stage title, built on each space
        /// change as the name plus index and total; it stays empty until the first change.
        /// </summary>
        private string _space = string.Empty;
        private bool _running;
        private bool _clearing;
        /// <summary>
        /// Set by RequestStop and read by OnFrameReadProgress, which throws on its next call so the
        /// recognizer unwinds.
        /// </summary>
        private bool _stopRequested;
        /// <summary>
        /// Set when a close is attempted while busy; the finally blocks of the run and of clearing
        /// call Close again once Busy is false.
        /// </summary>
        private bool _closeRequested;
        private bool _canPrint;
        /// <summary>
        /// Set only by a RecognitionSpaceRestoreException; after that SmartInsertFrame returns at
        /// once and settings, clearing and retry stay disabled for the life of the form.
        /// </summary>
        private bool _recoveryFailed;
        /// <summary>
        /// Settings signature from the start of the last run, or null after clearing, so that no
        /// stale-result warning is shown.
        /// </summary>
        private string _lastConditions;
        /// <summary>
        /// Title saved after a run or a clear, so SettingsChanged can restore it when the
        /// conditions match again.
        /// </summary>
        private string _resultTitle;
        private string _stage;
        /// <summary>
        /// With _lastRefresh, throttles label updates in OnFrameReadProgress to one every 250 ms
        /// within a stage.
        /// </summary>
        private readonly Stopwatch _refreshClock = new Stopwatch();
        private long _lastRefresh;
        private int _checked;
        private string _detail;

        /// <summary>
        /// Frames counted in finished spaces; Count holds the current space, and the label shows
        /// their sum.
        /// </summary>
        public int TotalCount { get; private set; }
        public int Count { get; private set; }

        public SmartInsertFrameForm(ISmartFrame smartFrame)
        {
            _smartFrame = smartFrame;
            InitializeComponent();
            Icon = Resources.logo;
            Text = smartFrame.RecognizeNonStandard ? Resources.arbitrary_insert_frame : Resources.smart_insert_frame;
            labTitle.Text = "准备识别";
            labMain.Text = Resources.loadding;
            UpdateActions();
        }

        /// <summary>
        /// Covers both recognition and clearing; each action handler and closing check it.
        /// </summary>
        private bool Busy { get { return _running || _clearing; } }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var workingArea = Screen.FromControl(this).WorkingArea;
            PerformLayout();
            // PerformLayout runs first so Width and Height reflect the laid-out controls before
            // they are clamped to the working area of this screen.
            Size = new Size(Math.Min(Width, workingArea.Width), Math.Min(Height, workingArea.Height));
            new ScreenAnalyticsItem(Text).UploadAsync();
            // Deferred so that loading finishes and the form shows before the synchronous
            // recognition starts.
            BeginInvoke(new MethodInvoker(SmartInsertFrame));
        }

        /// <summary>
        /// Closing while busy is cancelled and remembered. A running pass is also asked to stop,
        /// while a clear cannot be interrupted, so the form closes when that work ends.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (Busy)
            {
                e.Cancel = true;
                _closeRequested = true;
                if (_running)
                    RequestStop();
            }
            base.OnClosing(e);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape goes through Close, so it gets the same busy handling as the close box.
            if (keyData == Keys.Escape)
            {
                Close();
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void RequestStop()
        {
            // Ignored when idle or already stopping, so repeated clicks don't redo the title and
            // buttons.
            if (!_running || _stopRequested)
                return;
            _stopRequested = true;
            labTitle.Text = "正在中止，等待当前操作安全结束…";
            UpdateActions();
        }

        private void UpdateElapsed()
        {
            if (!_running) return;
            // Uses total minutes, so a run of 75 minutes and 3 seconds shows 75:03 instead of
            // wrapping at the hour.
            labElapsed.Text = $"已用时 {(int)_elapsed.Elapsed.TotalMinutes:00}:{_elapsed.Elapsed.Seconds:00}";
        }

        /// <summary>
        /// Cancel check runs before any work and again after DoEvents, because DoEvents is where a
        /// stop click or close is processed.
        /// </summary>
        private void OnFrameReadProgress(FrameReadProgressEventArgs args)
        {
            if (_stopRequested || _closeRequested)
                throw new OperationCanceledException();
            var stage = args.IsSpaceChange ? "切换空间" : string.IsNullOrEmpty(args.Stage) ? "识别图框" : args.Stage;
            // A space change always counts as a stage change, so that update skips the throttle.
            bool stageChanged = args.IsSpaceChange || _stage != stage;
            _stage = stage;
            // Folds the finished space into TotalCount. If space 1 found 3 frames, TotalCount
            // becomes 3, and a later ReadedCount of 2 shows a total of 5; ReadedCount is assigned,
            // not added, so it is taken as the count within the space.
            if (args.IsSpaceChange)
            {
                TotalCount += Count;
                Count = 0;
                _checked = 0;
                _detail = null;
                _space = $"{args.CurrentSpaceName}（{args.CurrentIndex}/{args.Total}）";
            }
            else
            {
                Count = args.ReadedCount;
                _checked = args.CurrentIndex;
                _detail = args.Detail;
            }
            long now = _refreshClock.ElapsedMilliseconds;
            // Within a stage, calls less than 250 ms apart return here, skipping labels and
            // DoEvents; the cancel check above still runs.
            if (!stageChanged && now - _lastRefresh < 250)
                return;
            _lastRefresh = now;
            labTitle.Text = stage + (string.IsNullOrEmpty(_space) ? string.Empty : " · " + _space);
            labMain.Text = $"当前空间已检查：{_checked}项 · 暂计总共识别：{TotalCount + Count}张" +
                (string.IsNullOrEmpty(_detail) ? string.Empty : "\n" + _detail);
            UpdateElapsed();
            // Marquee is used when there is no usable stage total, which also keeps the division
            // below from using zero.
            if (args.IsSpaceChange || args.IsIndeterminate || args.StageTotal <= 0)
                progress.Style = ProgressBarStyle.Marquee;
            else
            {
                progress.Style = ProgressBarStyle.Blocks;
                // Clamped to 0..100; CurrentIndex 30 of StageTotal 120 gives 25.
                progress.Value = (int)Math.Max(0, Math.Min(100, 100.0 * args.CurrentIndex / args.StageTotal));
            }
            Application.DoEvents();
            if (_stopRequested || _closeRequested)
                throw new OperationCanceledException();
        }

        private void SmartInsertFrame()
        {
            // Busy blocks re-entry from the retry link while DoEvents runs inside a pass.
            if (Busy || _recoveryFailed || IsDisposed || _closeRequested)
                return;

            _running = true;
            _stopRequested = false;
            _canPrint = false;
            TotalCount = Count = 0;
            _space = string.Empty;
            _lastConditions = ConditionsSignature();
            _stage = null;
            _detail = null;
            _checked = 0;
            _lastRefresh = 0;
            _refreshClock.Reset();
            _refreshClock.Start();
            _elapsed.Reset();
            _elapsed.Start();
            labTitle.Text = "正在识别";
            labMain.Text = "正在读取图纸，请稍候…";
            elapsedTimer.Start();
            UpdateElapsed();
            progress.Style = ProgressBarStyle.Marquee;
            UpdateActions();

            // Handed to the recognizer, and the catch blocks show it as the partial result; the
            // success path shows the returned list instead.
            SortedList<decimal, int> frames = new SortedList<decimal, int>();
            try
            {
                FrameCollection.Instance.ReadFromFile();
                SortedList<decimal, int> result = _smartFrame.SmartInsertFrame(new FrameReadProgress(OnFrameReadProgress), frames);
                // A stop requested after the last callback still counts as a stop.
                if (_stopRequested)
                    throw new OperationCanceledException();
                labTitle.Text = string.Empty;
                ShowResult(result, true);
                _canPrint = true;
            }
            catch (OperationCanceledException)
            {
                labTitle.Text = "已中止";
                ShowResult(frames, false);
                labMain.Text += "\n可进入打印列表检查，或修改条件后重新识别。";
                // A stopped pass leaves its partial result printable.
                _canPrint = true;
                progress.Style = ProgressBarStyle.Blocks;
                progress.Value = 0;
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
                // Only a RecognitionSpaceRestoreException locks the form; other failures allow a
                // retry but disable printing.
                _recoveryFailed = ex is RecognitionSpaceRestoreException;
                labTitle.Text = _recoveryFailed ? "原空间未恢复" : "识别失败";
                ShowResult(frames, false);
                labMain.Text += "\n" + (_recoveryFailed ? ex.Message : "识别未完成，请查看日志后重试。");
                _canPrint = false;
                progress.Style = ProgressBarStyle.Blocks;
                progress.Value = 0;
            }
            finally
            {
                UpdateElapsed();
                elapsedTimer.Stop();
                _refreshClock.Stop();
                _elapsed.Stop();
                // The title is saved for SettingsChanged, and _running is cleared before
                // UpdateActions so the buttons return to idle before a deferred close.
                _resultTitle = labTitle.Text;
                _running = false;
                UpdateActions();
                if (_closeRequested)
                    Close();
            }
        }

        /// <summary>
        /// Sums the counts per stored frame key. Keys that ResolveStoredFrame cannot map go into
        /// one unknown line, so {A:2, unmapped:1} gives A 2, unknown 1, total 3. The counters are
        /// reset to match what is shown.
        /// </summary>
        private void ShowResult(SortedList<decimal, int> frames, bool complete)
        {
            int showTotalFrame = 0, unknownFrames = 0;
            StringBuilder sb = new StringBuilder();
            foreach (var item in frames)
            {
                showTotalFrame += item.Value;
                Frame frame = FrameCollection.Instance.ResolveStoredFrame(item.Key);
                if (frame == null)
                    unknownFrames += item.Value;
                else
                    sb.AppendFormat(Resources.smartResultFormat, frame.DisplayName, item.Value);
            }
            if (unknownFrames > 0)
                sb.AppendFormat(Resources.smartResultFormat, "未知图幅", unknownFrames);
            sb.AppendFormat(Resources.smartResultFormat, Resources.Total, showTotalFrame);
            TotalCount = showTotalFrame;
            Count = 0;
            // Strips the separators that the format leaves at the ends.
            string result = sb.ToString().Trim(',', ' ', '，');
            labMain.Text = complete
                ? (showTotalFrame == 0
                    ? Resources.notReadFrame + " " + result
                    : string.Format(Resources.smartResultSuccessFormat, result))
                : "已识别：" + result;
        }

        /// <summary>
        /// Recomputes every control from the flags and is called after each state change. Print is
        /// highlighted only when the result was made under the current settings.
        /// </summary>
        private void UpdateActions()
        {
            linkJc.Enabled = !Busy;
            btnSettings.Enabled = !Busy && !_recoveryFailed;
            btnClear.Enabled = btnRetry.Enabled = !Busy && !_recoveryFailed;
            btnPrint.Enabled = !Busy && _canPrint;
            progress.Visible = _running;
            // Hides an empty title so its auto-sized row collapses.
            labTitle.Visible = !string.IsNullOrEmpty(labTitle.Text);
            btnPrint.Visible = !_running;
            btnStop.Visible = _running;
            btnStop.Enabled = _running && !_stopRequested;
            btnStop.Text = _stopRequested ? "正在中止…" : "中止";
            AcceptButton = null;
            btnPrint.BackColor = !Busy && _canPrint && _lastConditions == ConditionsSignature()
                ? Color.AliceBlue
                : SystemColors.Control;
        }

        private void SettingsChanged()
        {
            // A changed signature marks a printable result as stale; a matching one restores the
            // saved title.
            if (_lastConditions != null && _lastConditions != ConditionsSignature())
            {
                if (_canPrint)
                    labTitle.Text = "上次识别结果（条件已修改，请重新识别）";
            }
            else if (_resultTitle != null)
                labTitle.Text = _resultTitle;
            UpdateActions();
        }

        private void ShowPrintSettings(object sender, EventArgs e)
        {
            if (Busy || _recoveryFailed) return;
            // Settings is disabled while busy, so a run's signature can't change mid-run.
            using (PrintSettingForm printForm = new PrintSettingForm(new FileNameFormat(), _smartFrame.Database))
            {
                printForm.ShowDialog(this);
            }
            SettingsChanged();
        }

        /// <summary>
        /// Built from the print settings and every frame's ID and measurement. The text-recognition
        /// fields and each frame's RelSizeRect are included only when TuqianTufuXiuzhengShibie is
        /// on, so changing them while it is off doesn't mark results stale.
        /// </summary>
        private string ConditionsSignature()
        {
            YCTSettings settings = YCTSettings.Instance;
            StringBuilder sb = new StringBuilder();
            sb.Append($"{settings.PrintRange}|{settings.SmartFrameEnableBlock}|{settings.SmartFrameEnablePolyline}|{settings.EnabledExternalReference}|{settings.SmartFrameLayer}|{settings.FrameType}|{settings.FrameScaleMode}|{settings.SmartFrameEnableWucha}|{settings.SmartFrameBoundsAndRectLineWidth0}|{settings.SmartFrameEnableAdjustRotation}|{settings.TuqianTufuXiuzhengShibie}");
            if (settings.TuqianTufuXiuzhengShibie)
                sb.Append($"|{settings.WenziShibieFangshi}|{settings.SizeAttName}|{settings.SizeLayerName}|{settings.TextType}|{settings.SmartTumingtuhaoLayer}");
            foreach (Frame item in FrameCollection.Instance)
            {
                sb.Append($"|{item.ID}:{item.Measurement}");
                if (settings.TuqianTufuXiuzhengShibie)
                    sb.Append($":{item.RelSizeRect}");
            }
            return sb.ToString();
        }

        private void ClearFrames(object sender, EventArgs e)
        {
            if (Busy || _recoveryFailed)
                return;
            // The dialog defaults to Cancel.
            if (MessageBox.Show(this, "将清理当前图纸模型及全部布局中的易出图图幅，包括手工插入和以前识别生成的图幅。\n不受打印设置中的识别空间限制，不是只清理本次结果。建议先保存备份。\n是否继续？",
                "清理图幅", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.OK)
                return;
            _clearing = true;
            // Cleared before the work starts, so on success or failure the previous result can no
            // longer be printed or compared.
            _lastConditions = null;
            _canPrint = false;
            labTitle.Text = "正在清理图幅…";
            UpdateActions();
            // Cleanup runs synchronously without pumping messages, so the title is painted first.
            Refresh();
            try
            {
                int deleted = _smartFrame.Database.CleanFrame();
                labTitle.Text = deleted == 0 ? "没有可清理的易出图图幅" : "清理完成";
                labMain.Text = "上次识别结果已失效，点击重新识别。";
                TotalCount = Count = 0;
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                labTitle.Text = "清理未全部完成";
                labMain.Text = "可能已清理部分图幅，请查看日志；上次识别结果已失效。";
            }
            finally
            {
                _resultTitle = labTitle.Text;
                _clearing = false;
                progress.Style = ProgressBarStyle.Blocks;
                progress.Value = 0;
                UpdateActions();
                if (_closeRequested)
                    Close();
            }
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            if (Busy || !_canPrint)
                return;
            // Printing closes the dialog; the guard above keeps it to idle, printable states.
            _smartFrame.Print();
            Close();
        }

        private void linkJc_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the help page through the shell; a failure is only logged.
            try { Process.Start(new ProcessStartInfo("https://help.example") { UseShellExecute = true }); }
            catch (Exception ex) { Logger.Default.Error("打开使用帮助失败", ex); }
        }

        /// <summary>
        /// Disposing components also frees elapsedTimer, which was created in that container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Shared factory for the command-bar buttons built in InitializeComponent.
        /// </summary>
        static Button ActionButton(string text)
        {
            return new Button { Text = text, AutoSize = true, Size = new Size(80, 24), Margin = new Padding(3), UseVisualStyleBackColor = true };
        }

        static LinkLabel ActionLink(string text)
        {
            return new LinkLabel { Text = text, AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(0, 3, 12, 3) };
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            // 
            // SmartInsertFrameForm
            // 
            this.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.Padding = new Padding(10);
            this.AutoSize = false;
            this.ClientSize = new System.Drawing.Size(620, 210);

            TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 5, Margin = new Padding(0), Padding = new Padding(0) };
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            this.labTitle = new Label { AutoSize = true, Dock = DockStyle.Top, Margin = new Padding(0, 0, 0, 8) };
            this.progress = new ProgressBar { Dock = DockStyle.Top, Height = 14, Margin = new Padding(0, 0, 0, 8) };
            Panel resultPanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true, Margin = new Padding(0) };
            this.labMain = new Label { AutoSize = true, Dock = DockStyle.Top, TextAlign = ContentAlignment.MiddleCenter, Margin = new Padding(0) };
            resultPanel.Controls.Add(this.labMain);
            resultPanel.ClientSizeChanged += (_, _) => { labMain.MaximumSize = new Size(Math.Max(1, resultPanel.ClientSize.Width), 0); labMain.MinimumSize = resultPanel.ClientSize; };
            this.labElapsed = new Label { AutoSize = true, Anchor = AnchorStyles.Right, Margin = new Padding(0, 3, 0, 8) };

            TableLayoutPanel commandBar = new TableLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, ColumnCount = 2, Margin = new Padding(0), Padding = new Padding(0) };
            commandBar.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            commandBar.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.linkJc = ActionLink("使用帮助");
            this.linkJc.LinkClicked += linkJc_LinkClicked;
            FlowLayoutPanel left = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, Anchor = AnchorStyles.Left, AutoSize = true, WrapContents = false, Margin = new Padding(0) };
            FlowLayoutPanel right = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, Anchor = AnchorStyles.Right, AutoSize = true, WrapContents = false, Margin = new Padding(0) };
            this.btnSettings = ActionLink("打印设置");
            this.btnClear = ActionLink("清理图幅");
            this.btnRetry = ActionLink("重新识别");
            this.btnStop = ActionButton("中止");
            this.btnPrint = ActionButton("立即打印");
            this.btnSettings.LinkClicked += ShowPrintSettings;
            this.btnClear.LinkClicked += ClearFrames;
            this.btnRetry.LinkClicked += (_, _) => SmartInsertFrame();
            this.btnStop.Click += (_, _) => RequestStop();
            this.btnPrint.Click += new EventHandler(this.btnPrint_Click);
            left.Controls.AddRange(new Control[] { linkJc, btnSettings, btnClear, btnRetry });
            for (int i = 0; i < left.Controls.Count; i++) left.Controls[i].TabIndex = i;
            right.Controls.AddRange(new Control[] { btnStop, btnPrint });
            for (int i = 0; i < right.Controls.Count; i++) right.Controls[i].TabIndex = i;
            commandBar.Controls.Add(left, 0, 0);
            commandBar.Controls.Add(right, 1, 0);

            root.Controls.Add(labTitle, 0, 0); root.Controls.Add(progress, 0, 1); root.Controls.Add(resultPanel, 0, 2);
            root.Controls.Add(labElapsed, 0, 3); root.Controls.Add(commandBar, 0, 4);
            this.Controls.Add(root);
            root.SizeChanged += (_, _) => labTitle.MaximumSize = new Size(Math.Max(1, root.ClientSize.Width), 0);

            this.elapsedTimer = new System.Windows.Forms.Timer(this.components);
            this.elapsedTimer.Interval = 1000;
            this.elapsedTimer.Tick += (_, _) => UpdateElapsed();
            this.ResumeLayout(true);
        }

        #endregion

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label labMain;
        private System.Windows.Forms.Label labTitle;
        private System.Windows.Forms.Label labElapsed;
        private System.Windows.Forms.Button btnPrint;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.LinkLabel linkJc;
        private System.Windows.Forms.LinkLabel btnRetry;
        private System.Windows.Forms.LinkLabel btnClear;
        private System.Windows.Forms.LinkLabel btnSettings;
        private System.Windows.Forms.ProgressBar progress;
        /// <summary>
        /// Ticks each second to refresh the elapsed label; it runs only during a pass.
        /// </summary>
        private System.Windows.Forms.Timer elapsedTimer;
    }
}
