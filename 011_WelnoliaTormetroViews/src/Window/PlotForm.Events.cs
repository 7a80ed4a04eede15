/*
 * Handles the plot form's events: results reported by the printer, button and menu clicks,
 * closing, and frame-reading progress. All of them act on the form's shared frame list
 * `_frameBlocks` and its grids. Callbacks that can arrive from other threads (print results, batch
 * end, read progress) are posted through SafeBeginInvoke before they touch controls. The settings
 * dialog handler compares YCTSettings.Instance before and after the dialog to decide whether
 * frames are reloaded, re-sorted or renamed, and each call of RefreshOutFileNameByFormat ends in
 * duplicate-name detection. Frame loading always goes through ExtractFrames, which restarts the
 * async loader. `_printPath` switches many paths to a batch mode that skips per-drawing loading
 * and tracks names across files, and `_closing` makes progress callbacks abort.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Plotter;
using Welnolia.Tormetro.Core.Utility;
using Welnolia.Tormetro.DotNetPart.Linq;
using Welnolia.Tormetro.Views.Properties;

namespace Welnolia.Tormetro.Views.Window
{
    /// <summary>
    /// 打印窗体
    /// </summary>
    internal partial class PlotForm : FormBase
    {
        #region Private Methods
        /// <summary>
        /// 打印结果汇报
        /// </summary>
        /// <param name="arg">结果参数.</param>
        private void ReportPrintResult(PrintResultArg arg)
        {
            // All handling is posted to the UI thread because this result can come from the print
            // worker. The branches split on success, cancel or failure and on `_split`; split
            // output is judged by the output file itself, not by the reported status alone.
            SafeBeginInvoke(new MethodInvoker(() =>
            {
                //执行成功
                if (!_split && arg.Result == PrintResultArg.Status.Success)
                {
                    // On success the status text is the plain success resource, unless a rotation
                    // fallback reason is present; then the text carries that reason and the log
                    // line is drawn in dark orange instead of dark green.
                    var mess = string.IsNullOrEmpty(arg.RotationFallbackReason) ? Resources.success : "已按原方向输出，未完成请求的转向：" + arg.RotationFallbackReason;
                    //是否添加路径
                    if (_printPath && _currentPrintFile != null)
                    {
                        // Per-file counters only move in batch mode with a current file, and they
                        // later drive the file progress bar.
                        _currentPrintFile.SuccessCount++;
                        labFilePrint.Text = string.Format("{0} {1}", arg.Block?.FileName, (mess));
                        AddPrintLog(string.Format("{0}，空间：{1}，图：{2} {3}", _currentPrintFile.FileName, arg.Block?.Space, arg.Block?.FileName, (mess)), string.IsNullOrEmpty(arg.RotationFallbackReason) ? Color.DarkGreen : Color.DarkOrange);
                    }
                    Logger.Default.DebugFormat("Print Success.");
                    //设置打印成功标志
                    if (arg.Block != null)
                    {
                        // Stores the status and output path on the frame with this Index, so the
                        // paper grid shows them after the Refresh below.
                        SetPlotStatus(arg.Block.Index, mess, arg.FileName);
                    }
                }
                else if (_split && arg.Result == PrintResultArg.Status.Success)
                {
                    // A split counts as successful only if the output file exists and is
                    // non-empty. A missing or zero-byte file is reported as a split failure even
                    // though the status said Success.
                    if (System.IO.File.Exists(arg.FileName))
                    {
                        if (new System.IO.FileInfo(arg.FileName).Length > 0L)
                        {
                            if (_printPath && _currentPrintFile != null)
                            {
                                _currentPrintFile.SuccessCount++;
                                labFilePrint.Text = string.Format("{0} 拆图成功", arg.Block.FileName);
                                labSplitTip.Text = string.Format(Resources.DwgSaveTip, arg.Block.FileName);
                                AddPrintLog(string.Format("{0}，空间：{1}，图：{2} 拆图成功",
                                    _currentPrintFile.FileName,
                                    arg.Block.Space,
                                    arg.Block.FileName), Color.DarkGreen);
                            }
                            Logger.Default.DebugFormat("Split Success.");
                            //设置打印成功标志
                            if (arg.Block != null)
                            {
                                SetPlotStatus(arg.Block.Index, Resources.success, arg.FileName);
                            }
                        }
                        else
                        {
                            if (_printPath && _currentPrintFile != null)
                            {
                                _currentPrintFile.FailCount++;
                                labFilePrint.Text = string.Format("{0} 拆图失败", arg.Block.FileName);
                                AddPrintLog(string.Format("{0}，空间：{1}，图：{2} 拆图失败",
                                    _currentPrintFile.FileName,
                                    arg.Block.Space,
                                    arg.Block.FileName), Color.Red);
                            }
                            Logger.Default.DebugFormat("Split Error.");
                            if (arg.Block != null)
                            {
                                SetPlotStatus(arg.Block.Index, Resources.split_fial, arg.FileName);
                            }
                        }
                    }
                    else
                    {
                        if (_printPath && _currentPrintFile != null)
                        {
                            _currentPrintFile.FailCount++;
                            labFilePrint.Text = string.Format("{0} 拆图失败", arg.Block.FileName);
                            AddPrintLog(string.Format("{0}，空间：{1}，图：{2} 拆图失败",
                                _currentPrintFile.FileName,
                                arg.Block.Space,
                                arg.Block.FileName), Color.Red);
                        }
                        Logger.Default.DebugFormat("Split Error.");
                        if (arg.Block != null)
                        {
                            // No file exists here, so an empty output name is recorded.
                            SetPlotStatus(arg.Block.Index, Resources.split_fial, "");
                        }
                    }
                }
                //执行失败判断
                else if (arg.Result == PrintResultArg.Status.Cancel)
                {
                    // Cancel updates the frame status and the log but changes neither the success
                    // nor the fail count, so the file progress bar does not advance for it.
                    if (arg.Block != null)
                    {
                        SetPlotStatus(arg.Block.Index, Resources.cancel1, "");
                    }
                    if (_printPath && _currentPrintFile != null)
                    {
                        labFilePrint.Text = Resources.cancel1;
                        AddPrintLog(Resources.cancel1, Color.DarkOrange);
                    }
                }
                else if (!_split)
                {
                    if (_printPath && _currentPrintFile != null)
                    {
                        _currentPrintFile.FailCount++;
                        labFilePrint.Text = string.Format("{0} 打印失败", arg.Block?.FileName);
                        AddPrintLog(string.Format("{0}，空间：{1}，图：{2} 打印失败，原因：{3}",
                                _currentPrintFile.FileName,
                                arg.Block?.Space,
                                arg.Block?.FileName,
                                arg.ErrorMsg), Color.Red);
                    }
                    Logger.Default.DebugFormat("Print Failed: {0}.", arg.ErrorMsg);
                    if (arg.Block != null)
                        SetPlotStatus(arg.Block.Index, arg.ErrorMsg);
                }
                else
                {
                    // Split failures reported by the printer are logged like print failures, with
                    // the error message as the frame status.
                    if (_printPath && _currentPrintFile != null)
                    {
                        _currentPrintFile.FailCount++;
                        labFilePrint.Text = string.Format("{0} 拆图失败", arg.Block?.FileName);
                        AddPrintLog(string.Format("{0}，空间：{1}，图：{2} 拆图失败，原因：{3}",
                                _currentPrintFile.FileName,
                                arg.Block?.Space,
                                arg.Block?.FileName,
                                arg.ErrorMsg), Color.Red);
                    }
                    Logger.Default.DebugFormat("Print Failed: {0}.", arg.ErrorMsg);

                    if (arg.Block != null)
                        SetPlotStatus(arg.Block.Index, arg.ErrorMsg);
                }
                //刷新列表,更新选中为已打印
                dataGridView_paper.Refresh();
                if (_printPath && _currentPrintFile != null)
                {
                    dataGridView_file.Refresh();
                    // Maximum is at least 1, so a file with Total 0 still gives a valid range, and
                    // Value is clamped to Total. For example, Total 4 with 3 successes and 2
                    // failures shows 4, not 5.
                    progressFilePrint.Maximum = Math.Max(1, _currentPrintFile.Total);
                    progressFilePrint.Minimum = 0;
                    progressFilePrint.Value =
                        Math.Min(
                            _currentPrintFile.SuccessCount + _currentPrintFile.FailCount,
                            _currentPrintFile.Total);
                }

                // Successful frames are collected once each in `_analyzedBlocks`, which
                // Printer_OnBatchPrintEnd empties.
                if (arg.Result == PrintResultArg.Status.Success && arg.Block != null && !_analyzedBlocks.Contains(arg.Block))
                {
                    _analyzedBlocks.Add(arg.Block);
                }

            }));
            // Processes pending window messages right after the update is posted.
            System.Windows.Forms.Application.DoEvents();
        }

        private void Printer_OnBatchPrintEnd(object sender, EventArgs e)
        {
            // 打印结束清空已分析的图框
            SafeBeginInvoke(new MethodInvoker(() =>
            {
                // Cleared inside a posted UI call, like the additions in ReportPrintResult, so the
                // next batch starts with no analysed frames.
                _analyzedBlocks.Clear();
            }));
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// 设置图纸状态
        /// </summary>
        /// <param name="frameIndex">图框索引</param>
        /// <param name="status">状态</param>
        private void SetPlotStatus(int frameIndex, string status, string fileName = "")
        {
            // Looks a frame up by its Index property, not by its list position, because the list
            // can be re-sorted; an unknown index is ignored. fileName defaults to empty, so calls
            // without it also clear OutFileName.
            var fb = _frameBlocks.FirstOrDefault(f => f.Index == frameIndex);
            if (fb != null)
            {
                fb.PlotStatus = status;
                fb.OutFileName = fileName;
            }
        }
        #endregion Private Methods

        #region Control Events 

        private void button_select_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.SelectedPath = textBox_outDir.Text;
                if (dlg.ShowDialog() == DialogResult.OK
                    && !string.IsNullOrEmpty(dlg.SelectedPath))
                {
                    // In batch mode the chosen folder is passed through GetBatchOutputDirectory
                    // before it is shown; otherwise it is used as picked. Cancel or an empty path
                    // leaves the box unchanged.
                    textBox_outDir.Text = _printPath ? GetBatchOutputDirectory(dlg.SelectedPath) : dlg.SelectedPath;
                }
            }

        }

        /// <summary>
        /// 设置文件名
        /// </summary>
        private void button_setFilename_Click(object sender, EventArgs e)
        {
            // Snapshot of the settings taken before the dialog. Each value is compared with
            // YCTSettings.Instance afterwards to decide how much of the frame list must be
            // rebuilt.
            var startIndex = YCTSettings.Instance.PrintRange;
            long startIndex2 = YCTSettings.Instance.StartIndex;
            string startIndexStr = YCTSettings.Instance.StartIndexStr;
            string str = YCTSettings.Instance.FileNameFormat;
            bool enablePdf = YCTSettings.Instance.EnableMergPdf;
            var ruleType = YCTSettings.Instance.IndexBuildRule;
            PrintSettingForm plotterSettings = new PrintSettingForm(_fileNameFormat, _database);
            plotterSettings.ShowInTaskbar = true;
            plotterSettings.StartPosition = FormStartPosition.CenterParent;
            plotterSettings.ShowDialog();

            // A fresh FileNameFormat replaces the one that was passed into the dialog.
            _fileNameFormat = new FileNameFormat();

            RefreshRecognitionPreference();

            // With no frames loaded, or in batch mode, there is no per-drawing list to update
            // here.
            if (!_loadState.FramesLoaded)
            {
                return;
            }

            if (_printPath)
            {
                return;
            }

            // 检查图框识别范围是否发生变化
            if (startIndex != YCTSettings.Instance.PrintRange)
            {
                // A changed recognition range needs a full reload, which produces new names
                // itself, so the remaining checks are skipped.
                RefreshFrameList();
                return;
            }

            //更改序号起始值时刷新-排序-重定义文件名
            if (ruleType != YCTSettings.Instance.IndexBuildRule
                || startIndex2 != YCTSettings.Instance.StartIndex || startIndexStr != YCTSettings.Instance.StartIndexStr)
            {
                // When the index rule or the start index changes, frames are re-sorted from the
                // new start index and renamed with their custom names kept. The stored grid sort
                // column is dropped because it no longer matches the order.
                _frameBlocks = SortFrame(_frameBlocks, YCTSettings.Instance.StartIndex);
                _frameBlocks = RefreshOutFileNameByFormat(_frameBlocks);
                //排列图框后清除之前列排序记录
                YCTSettings.Instance.PlotListSortColumn = null;
            }
            // 但导出文件名发生变化时刷新
            if (str != YCTSettings.Instance.FileNameFormat || enablePdf != YCTSettings.Instance.EnableMergPdf
                  || startIndex2 != YCTSettings.Instance.StartIndex || startIndexStr != YCTSettings.Instance.StartIndexStr)
            {
                // A change of format, merged-PDF option or start index regenerates every name and
                // discards custom names. A start-index change therefore runs both this step and
                // the one above.
                RefreshOutFileNameByFormat(_frameBlocks, true);
            }
            RefreshDataSource();
            dataGridView_paper.Refresh();
        }

        /// <summary>
        /// 按格式刷新导出文件名
        /// </summary>
        /// <param name="frameBlocks">所有图框，_frameBlocks.</param>
        /// <param name="clearNameExData">是否清除自定义文件名，重定义名称时使用.</param>
        /// <returns>已刷新的图框,_frameBlocks.</returns>
        private List<FrameBlock> RefreshOutFileNameByFormat(List<FrameBlock> frameBlocks, bool clearNameExData = false)
        {
            // `space` holds the previous frame's space. `index` is true for the first frame and
            // whenever the space differs from the one before; for example, spaces A, A, B give
            // true, false, true. It is passed on to the extension-data helpers.
            string space = null;
            for (int i = 0; i < frameBlocks.Count; i++)
            {
                var index = !string.Equals(space, frameBlocks[i].Space);
                space = frameBlocks[i].Space;

                if (clearNameExData)
                {
                // In clearing mode the formatted name replaces any custom one, and the stored
                // custom name is emptied.
                frameBlocks[i].FileName = GetFileName(frameBlocks[i], frameBlocks.Count);
                    SetFileNameInFrameExData(frameBlocks[i], string.Empty, index);
                    frameBlocks[i].IsCustomFileName = false;
                }
                else
                {
                    // 获取自定义文件名
                    var fileName = GetFileNameInFrameExData(frameBlocks[i], index);
                    if (string.IsNullOrEmpty(fileName))
                    {
                        // 未自定义就按格式生成
                        frameBlocks[i].FileName = GetFileName(frameBlocks[i], frameBlocks.Count);
                        // 设置为false,否则pdf改名会失败
                        frameBlocks[i].IsCustomFileName = false;
                    }
                    else
                    {
                        // 已自定义就采用自定义的文件名
                        frameBlocks[i].FileName = fileName;
                        // 否则pdf改名会失败
                        frameBlocks[i].IsCustomFileName = true;
                    }
                }
            }

            // The list is changed in place and returned as the same reference, after duplicates
            // have been flagged or suffixed.
            RefreshChongming(frameBlocks);

            return frameBlocks;
        }

        /// <summary>
        /// 重置图纸状态
        /// </summary>
        private void ResetPlotStatus()
        {
            // Statuses are kept while plotting and in batch mode, because there they still report
            // results.
            if (_ploting || _printPath)
            {
                return;
            }

            for (int i = 0; i < _frameBlocks.Count; i++)
            {
                _frameBlocks[i].PlotStatus = string.Empty;
            }
            dataGridView_paper.Invalidate();
        }

        /// <summary>
        /// 刷新重名标志
        /// </summary>
        /// <param name="frameBlocks"></param>
        private void RefreshChongming(List<FrameBlock> frameBlocks)
        {
            // For a PDF device with merged PDF output enabled no duplicate check is made: batch
            // mode returns at once, and single-drawing mode only clears the flags.
            string deviceName = GetCurrentDeviceName();
            bool isMasterPdf = IsPdf(deviceName) && YCTSettings.Instance.EnableMergPdf;
            if (_printPath)
            {
                if (isMasterPdf)
                {
                    return;
                }
                if (frameBlocks == null || frameBlocks.Count < 1 || _currentPrintFile == null)
                {
                    return;
                }
                // Batch mode shares `_printPathOutDicTemp` across all files. This file's earlier
                // entries are removed first, so running it again does not count its own frames
                // twice. Lists emptied here stay in the dictionary.
                foreach (var item in _printPathOutDicTemp.Values.ToList())
                {
                    item.RemoveAll(p => p.Key == _currentPrintFile);
                }
                var outdir = textBox_outDir.Text;
                var tempDir = "";
                var isFormat = false;
                // A per-frame directory is built through GetOutPath only when GetFormat succeeds
                // and returns something different from the box text; otherwise every frame uses
                // the box text as its directory.
                if (FileNameFormat.GetFormat(outdir, out tempDir))
                {
                    isFormat = tempDir != outdir;
                }
                for (int i = 0; i < frameBlocks.Count; i++)
                {
                    frameBlocks[i].Chongming = false;
                    var dir = isFormat
                   ? GetOutPath(tempDir, frameBlocks[i], frameBlocks.Count)
                   : outdir;
                    // Keys are lower-cased full paths, so names that differ only in case collide.
                    // The plain concatenation is kept if Path.Combine throws, for example on
                    // invalid path characters.
                    var key = (dir + frameBlocks[i].FileName).ToLower();
                    try
                    {
                        key = Path.Combine(dir, frameBlocks[i].FileName).ToLower();
                    }
                    catch { }
                    if (!_printPathOutDicTemp.ContainsKey(key))
                    {
                        _printPathOutDicTemp.Add(key, new List<KeyValuePair<DwgFilePrintInfo, FrameBlock>>());
                    }
                    var list = _printPathOutDicTemp[key];
                    list.Add(new KeyValuePair<DwgFilePrintInfo, FrameBlock>(_currentPrintFile, frameBlocks[i]));
                    // In batch mode a clash is resolved by renaming, not by flagging: the second
                    // frame with the same key gets FileName a(2), the third a(3). The key keeps
                    // the name from before the suffix.
                    if (list.Count > 1)
                    {
                        frameBlocks[i].FileName = string.Format("{0}({1})", frameBlocks[i].FileName, list.Count);
                    }
                }
            }
            else
            {
                if (isMasterPdf)
                {
                    for (int i = 0; i < frameBlocks.Count; i++)
                    {
                        frameBlocks[i].Chongming = false;
                    }
                    dataGridView_paper.Invalidate();
                    return;
                }
                // Single-drawing mode groups frames by output key and flags every member of a
                // group of two or more, leaving the names unchanged.
                var dic = new Dictionary<string, List<FrameBlock>>();
                var outdir = textBox_outDir.Text;
                var tempDir = "";
                var isFormat = false;
                if (FileNameFormat.GetFormat(outdir, out tempDir))
                {
                    isFormat = tempDir != outdir;
                }
                for (int i = 0; i < frameBlocks.Count; i++)
                {
                    frameBlocks[i].Chongming = false;
                    var dir = isFormat
                   ? GetOutPath(tempDir, frameBlocks[i], frameBlocks.Count)
                   : outdir;
                    var key = (dir + frameBlocks[i].FileName).ToLower();
                    try
                    {
                        key = Path.Combine(dir, frameBlocks[i].FileName).ToLower();
                    }
                    catch { }
                    if (!dic.ContainsKey(key))
                    {
                        dic.Add(key, new List<FrameBlock>());
                    }
                    dic[key].Add(frameBlocks[i]);
                }

                foreach (var list in dic.Values)
                {
                    //如果重复则置标志
                    if (list.Count >= 2)
                    {
                        list.ForEach(f => f.Chongming = true);
                    }
                }
                dataGridView_paper.Invalidate();
            }
        }

        #region 窗口事件
        /// <summary>
        ///     关闭确认
        ///     记忆本次状态
        /// </summary>
        private void PlotForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The output directory becomes the head of the recent-directories list. Any existing
            // copy is removed first so it appears once, and the list is cut to 10 entries.
            try
            {
                // 添加记忆记录
                if (YCTSettings.Instance.LastPlotDirs == null)
                {
                    YCTSettings.Instance.LastPlotDirs = new List<string>();
                }
                if (YCTSettings.Instance.LastPlotDirs.Contains(textBox_outDir.Text))
                {
                    YCTSettings.Instance.LastPlotDirs.Remove(textBox_outDir.Text);
                }
                YCTSettings.Instance.LastPlotDirs.Insert(0, textBox_outDir.Text);
                if (YCTSettings.Instance.LastPlotDirs.Count > 10)
                {
                    YCTSettings.Instance.LastPlotDirs.RemoveRange(10, YCTSettings.Instance.LastPlotDirs.Count - 10);
                }

                // 添加记录
                YCTSettings.Instance.LastPlotDir = textBox_outDir.Text;
                // The device is only remembered when the box lists more than one item.
                if (comboBox_device.Items.Count > 1)
                {
                    YCTSettings.Instance.LastPlotDevice = comboBox_device.SelectedItem as string;
                }
                YCTSettings.Instance.LastStyleSheet = comboBox_style.SelectedItem as string;
                YCTSettings.Instance.Save();
            }
            catch (Exception ex)
            {
                // Failures while saving settings are reported through ExceptionAnalyticsItem and
                // do not stop the form from closing.
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        private void comboBox_device_MouseHover(object sender, EventArgs e)
        {
            // Shows the full device text as a balloon tooltip. The delays are in milliseconds, so
            // the tooltip appears after 1 s and hides after 5 s.
            _listToolTip.UseFading = true;
            _listToolTip.IsBalloon = true;
            _listToolTip.ShowAlways = true; //总是显示
                                            //自动弹出时间设置
            _listToolTip.AutoPopDelay = 5000;
            //初始显示的提示时间设置
            _listToolTip.InitialDelay = 1000;
            //两次显示的事件间隔
            _listToolTip.ReshowDelay = 0;
            //设置提示按钮和提示语言
            _listToolTip.SetToolTip(this.comboBox_device, this.comboBox_device.Text);
        }
        #endregion // 窗口事件
        #endregion Control Events 

        #region Analysis Control Events

        private void PlotForm_Load(object sender, EventArgs e)
        {
            Logger.Default.Info("load plat form");
            System.Windows.Forms.Application.DoEvents();
            // Batch mode does not extract frames on load; otherwise a full extraction starts with
            // mode 0 and no lists.
            if (_printPath)
            {
                return;
            }
            ExtractFrames(0, null, null);
        }

        private void ExtractFrames(int mode, List<FrameBlock> currentFrameBlocks, List<FrameBlock> selectedFrameBlocks)
        {
            // Nothing is started while `_loadState` reports the frames as loaded.
            if (_loadState.FramesLoaded)
            {
                return;
            }

            try
            {
                // Temporary print-order labels are suspended before any reload. If that fails, the
                // refresh is abandoned with a message instead of loading over them.
                SuspendPrintOrderLabels();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("刷新图框前清除临时序号失败", ex);
                MessageBox.Show(this, "临时打印序号尚未清除，已停止刷新图框。请查看日志或联系技术支持。", Text);
                return;
            }

            // Only one extraction runs at a time: a running one is stopped before the new one
            // starts with the mode, the frame lists, the shared `_loadState` and the current start
            // index. Callers pass mode 0 on load, 1 for selected frames and 2 for the visible
            // region.
            if (AsyncManager.Instance.IsRunning<int, List<FrameBlock>, List<FrameBlock>, FrameLoadState, long>(ExtractFrames))
            {
                AsyncManager.Instance.StopInvoke<int, List<FrameBlock>, List<FrameBlock>, FrameLoadState, long>(ExtractFrames);
            }
            AsyncManager.Instance.BeginInvoke(ExtractFrames,
                mode,
                currentFrameBlocks, selectedFrameBlocks,
                _loadState,
                YCTSettings.Instance.StartIndex);
        }

        public void RefreshFrameList()
        {
            if (_printPath)
            {
                return;
            }
            // Posted to the UI thread so that other threads can call it. It resets the progress
            // display and then reuses the Load handler, which also skips batch mode.
            SafeBeginInvoke(new MethodInvoker(() =>
            {
                InitPrintProgress();

                this.PlotForm_Load(this, System.EventArgs.Empty);
            }));
        }

        public void RefreshSelectedFrameList()
        {
            SafeBeginInvoke(new MethodInvoker(() =>
            {
                // The current list is copied and the selection is sorted by descending Index
                // before progress is reset and a mode 1 extraction starts.
                var currentFrameBlocks = new List<FrameBlock>(_frameBlocks);
                var selectedFrameBlocks = GetSelectedBlocks().OrderByDescending(p => p.Index).ToList();

                InitPrintProgress();

                ExtractFrames(1, currentFrameBlocks, selectedFrameBlocks);
            }));
        }

        private void 全部刷新ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Ignored while loading or before any frames exist. Otherwise the drawing is asked to
            // run the ZOOM command with option E, followed by the named command, each ended by a
            // newline.
            if (_loadState.Loading || !_loadState.FramesLoaded)
            {
                return;
            }
            _database.RunCommand("ZOOM\nE\nYCT_SXDYLB\n");
        }

        private void 仅刷新选中ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_loadState.Loading || !_loadState.FramesLoaded)
            {
                return;
            }
            _database.RunCommand("ZOOM\nE\nYCT_SXXZDYLB\n");
        }

        private void 重新识别可视区域ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_loadState.Loading || !_loadState.FramesLoaded)
            {
                return;
            }

            // Starts a mode 2 extraction with a separate copy of the current list.
            var currentFrameBlocks = new List<FrameBlock>(_frameBlocks);
            InitPrintProgress();

            ExtractFrames(2, currentFrameBlocks, null);
        }

        private void 设置图名图号ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Works on the current grid row. Rows without a bound FrameBlock, or with ObjectID 0,
            // are ignored.
            var block = dataGridView_paper.CurrentRow?.DataBoundItem as FrameBlock;
            if (block == null || block.ObjectID == 0)
            {
                return;
            }
            // For the CAD named by CNS_GSTAR the form is made fully transparent while the drawing
            // switches space and zooms, and is shown again afterwards.
            if (PlotterConfigPath.CNS_GSTAR.Equals(PlotterConfigPath.CadName))
            {
                // 中望跳转之前闪烁
                Opacity = 0;
            }
            _database.SwitchToSpaceAndZoomAll(block.Space);
            _database.SetFrameName(block.ObjectID);
            if (PlotterConfigPath.CNS_GSTAR.Equals(PlotterConfigPath.CadName))
            {
                // 中望跳转之后闪烁
                Opacity = 1;
            }
        }

        private void 清理图幅ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // After confirmation the form closes whether CleanFrame succeeds or throws; failures
            // are logged and shown.
            if (MessageBox.Show(this, Resources.CleanFrameTip, Resources.tip, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            try
            {
                _database.CleanFrame();
                MessageBox.Show(this, Resources.CleanFrameSucc, Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Information);
                Close();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("CleanFrame error", ex);
                MessageBox.Show(this, Resources.CleanFrameFail, Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            finally
            {
                Close();
            }
        }

        private void 删除选中自定义文件名ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Regenerates formatted names for the selected frames and erases their stored custom
            // names. Duplicate detection then compares only the selected frames with each other.
            RefreshOutFileNameByFormat(GetSelectedBlocks(), true);
        }

        private void 删除全部自定义文件名ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RefreshOutFileNameByFormat(_frameBlocks, true);
        }

         protected override void OnClosing(CancelEventArgs e)
        {
            // The base handler runs first, so a cancel set there skips the cleanup.
            base.OnClosing(e);
            if (e.Cancel)
            {
                return;
            }
            try
            {
                DisposePrintOrderLabels();
                // `_closing` makes later frame-read progress callbacks throw.
                _closing = true;
                // A batch file still waiting to open is failed and unhooked from idle processing.
                // Its document is closed if it is the current print document.
                if (_pendingBatchOpen != null)
                {
                    _pendingBatchOpen.Fail("打印窗口已关闭");
                    _pendingBatchOpen.DetachIdle();
                    if (_pendingBatchOpen.Document != null && _database.IsCurrentPrintDocument(_pendingBatchOpen))
                    {
                        _database.CloseActiveDwgFile(_pendingBatchOpen);
                    }
                    _pendingBatchOpen = null;
                }
            }
            catch (Exception ex)
            {
                // If any cleanup step throws, closing is cancelled, so the form stays open and its
                // labels are still present.
                e.Cancel = true;
                Logger.Default.Error("关闭打印窗口时清除临时序号失败", ex);
                MessageBox.Show(this, "临时打印序号尚未清除，无法安全关闭打印窗口。请查看日志或联系技术支持。", Text);
            }
        }
        #endregion Analysis Control Events 

        #region Process Events

        /// <summary>
        /// 图纸读取进度更新
        /// 负责拆图窗口读取图框进度
        /// </summary>
        /// <param name="args">事件参数.</param>
        private void OnFrameReadProgress(FrameReadProgressEventArgs args)
        {
            // Checked on the calling thread before posting, so the reader gets the exception from
            // its progress callback once the form is closing.
            if (_closing)
            {
                throw new Exception(Resources.userStopPrint);
            }

            SafeBeginInvoke(new MethodInvoker(() =>
            {
                // Batch progress and single-drawing progress use separate handlers.
                if (_printPath)
                {
                    HandleBatchReadFrameProgress(args);
                }
                else
                {
                    HandleSignFileProgress(args);
                }
            }));
        }

        private void OnSmartFrameReadProgress(FrameReadProgressEventArgs args)
        {
            if (_closing)
            {
                throw new Exception(Resources.userStopPrint);
            }
            // Smart-read progress is shown only in batch mode; otherwise it is dropped.
            if (_printPath)
            {
                SafeBeginInvoke(new MethodInvoker(() =>
                {
                    HandleBatchSmartReadFrameProgress(args);
                }));
            }
        }

        private void HandleSignFileProgress(FrameReadProgressEventArgs args)
        {
            //空间切换
            if (args.IsSpaceChange)
            {
                // A space change moves the overall bar to the new space's position and adds the
                // frames counted in the previous space to the running total.
                progressFilePrintTotal.Maximum = Math.Max(1, args.Total);
                progressFilePrintTotal.Minimum = 0;
                progressFilePrintTotal.Value = args.CurrentIndex;
                labFilePrintTotal.Text = 
                    string.Format("正在加载：{0}({1}/{2})", args.CurrentSpaceName, args.CurrentIndex, args.Total);
                _smartFrameTotalCount += _smartFrameCurrentSpaceCount;
            }
            else
            {
                // Within a space, the count read so far is kept for the next space change. The
                // label shows the fraction done and the running total: 5 frames in an earlier
                // space and 3 now give 3 and 8. A Total of 0 gives 0 instead of a division.
                _smartFrameCurrentSpaceCount = args.ReadedCount;
                progressFilePrint.Maximum = Math.Max(1, args.Total);
                progressFilePrint.Minimum = 0;
                progressFilePrint.Value = Math.Min(args.CurrentIndex, args.Total);
                labFilePrint.Text = string.Format(Resources.frameReadProgressFormat,
                    args.Total == 0 ? 0 : (double)args.CurrentIndex / args.Total,
                    args.ReadedCount,
                    _smartFrameTotalCount + args.ReadedCount);
            }
            // Columns are resized to their contents after every progress update.
            dataGridView_paper.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
        }

        #endregion //  Process Events
    }
}
