/*
 * Handles the results of printing or splitting drawing frames and keeps the frame grid, the batch
 * progress and the print log in step with them. Each finished block arrives at Printer_OnPrindEnd.
 * In merge mode the handler buffers the result in _mergePrintResults; otherwise ReportPrintResult
 * classifies it, updates the row status and counters, and records the block in _analyzedBlocks
 * until Printer_OnBatchPrintEnd clears that set. The same mutable state drives the rest of the
 * form: _frameBlocks, the _split and _printPath modes, and _currentPrintFile. File name
 * generation, duplicate detection, the settings dialog, the close-time persistence of settings and
 * the background frame extraction all read or change that state.
 */
namespace Welnolia.Tormetro.Views.Window
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    using Welnolia.Tormetro.Core.Analytics;
    using Welnolia.Tormetro.Core.Async;
    using Welnolia.Tormetro.Core.Common;
    using Welnolia.Tormetro.Core.Entity;
    using Welnolia.Tormetro.Core.Interface;
    using Welnolia.Tormetro.Core.Plotter;
    using Welnolia.Tormetro.Views.Properties;



    internal partial class PlotForm : FormBase
    {
        /// <summary>
        /// Runs once per finished block. The cancellation bookkeeping applies only to printing, not
        /// splitting. It decides whether the run counts as cancelled and which blocks count as
        /// completed.
        /// </summary>
        private void Printer_OnPrindEnd(object sender, PrintResultArg arg)
        {
            if (!_split)
            {
                // This handler only ever sets _printStateUnsafe to true. Once one result reports
                // an unsafe document state, the next check marks the run cancelled, and later
                // successes are no longer added to _completedPrintBlocks.
                if (arg.DocumentStateUnsafe)
                {
                    _printStateUnsafe = true;
                }

                // A latched unsafe state counts as a cancellation even when this particular result
                // succeeded.
                if (arg.Result == PrintResultArg.Status.Cancelled || _printStateUnsafe)
                {
                    _printCancelled = true;
                }
                else if (arg.Result == PrintResultArg.Status.Success && arg.Block != null)
                {
                    // Only successful results that carry a block are kept, so a success with a
                    // null Block leaves no record.
                    _completedPrintBlocks.Add(arg.Block);
                }
            }

            // When a merge list exists, every result is buffered and the early return skips
            // ReportPrintResult. Success and fail counters and the progress bar are therefore not
            // advanced here.
            if (_mergePrintResults != null)
            {
                _mergePrintResults.Add(arg);
                if (arg.Result == PrintResultArg.Status.Success && arg.Block != null)
                {
                    // The UI update is queued through SafeBeginInvoke. Only successful blocks get
                    // the "printed, awaiting merge" row status and log line.
                    SafeBeginInvoke((MethodInvoker)(() =>
                    {
                        SetPlotStatus(arg.Block.Index, "已打印，待合并");
                        dataGridView_paper.Refresh();

                        if (_printPath && _currentPrintFile != null)
                        {
                            labFilePrint.Text = $"{arg.Block.FileName} 已打印，待合并";
                            AddPrintLog($"{_currentPrintFile.FileName}，空间：{arg.Block.Space}，图：{arg.Block.FileName} 已打印，待合并", Color.DarkGreen);
                        }
                    }));
                }
                // Pumps the message queue so queued UI updates can be shown while a batch is still
                // running.
                Application.DoEvents();
                return;
            }

            // Without a merge list, each result is reported right away.
            ReportPrintResult(arg);
        }

        /// <summary>
        /// Sorts a result into one of four cases: print success, split success, cancelled, or
        /// failure. It then updates the row status, the per-file counters and the log. Afterwards
        /// it refreshes the grids and progress bar and remembers successful blocks. All of this
        /// work runs inside the queued delegate.
        /// </summary>
        private void ReportPrintResult(PrintResultArg arg)
        {
            SafeBeginInvoke((MethodInvoker)(() =>
            {
                if (!_split && arg.Result == PrintResultArg.Status.Success)
                {
                    // A non-empty RotationFallbackReason still counts as success. The status text
                    // says the original orientation was kept, and the log line is orange instead
                    // of green.
                    var statusText = string.IsNullOrEmpty(arg.RotationFallbackReason)
                        ? Resources.success
                        : "已按原方向输出，未完成请求的转向：" + arg.RotationFallbackReason;

                    if (_printPath && _currentPrintFile != null)
                    {
                        // Counters advance only in batch path mode with a current file. In
                        // single-drawing mode only the row status changes.
                        _currentPrintFile.SuccessCount++;
                        labFilePrint.Text = $"{arg.Block?.FileName} {statusText}";
                        AddPrintLog($"{_currentPrintFile.FileName}，空间：{arg.Block?.Space}，图：{arg.Block?.FileName} {statusText}",
                            string.IsNullOrEmpty(arg.RotationFallbackReason) ? Color.DarkGreen : Color.DarkOrange);
                    }
                    Logger.Default.DebugFormat("Print Success.");

                    if (arg.Block != null)
                    {
                        SetPlotStatus(arg.Block.Index, statusText, arg.FileName);
                    }
                }
                else if (_split && arg.Result == PrintResultArg.Status.Success)
                {
                    // For a split, a Success status is not enough. The output file must exist and
                    // be longer than zero bytes, otherwise the block counts as a failed split.
                    if (File.Exists(arg.FileName))
                    {
                        if (new FileInfo(arg.FileName).Length > 0)
                        {
                            if (_printPath && _currentPrintFile != null)
                            {
                                _currentPrintFile.SuccessCount++;
                                labFilePrint.Text = $"{arg.Block.FileName} 拆图成功";
                                labSplitTip.Text = string.Format(Resources.DwgSaveTip, arg.Block.FileName);
                                AddPrintLog($"{_currentPrintFile.FileName}，空间：{arg.Block.Space}，图：{arg.Block.FileName} 拆图成功", Color.DarkGreen);
                            }
                            Logger.Default.DebugFormat("Split Success.");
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
                                labFilePrint.Text = $"{arg.Block.FileName} 拆图失败";
                                AddPrintLog($"{_currentPrintFile.FileName}，空间：{arg.Block.Space}，图：{arg.Block.FileName} 拆图失败", Color.Red);
                            }
                            Logger.Default.DebugFormat("Split Error.");
                            if (arg.Block != null)
                            {
                                // A zero-length output keeps its file name on the row, while a
                                // missing file clears it.
                                SetPlotStatus(arg.Block.Index, Resources.split_fial, arg.FileName);
                            }
                        }
                    }
                    else
                    {
                        if (_printPath && _currentPrintFile != null)
                        {
                            _currentPrintFile.FailCount++;
                            labFilePrint.Text = $"{arg.Block.FileName} 拆图失败";
                            AddPrintLog($"{_currentPrintFile.FileName}，空间：{arg.Block.Space}，图：{arg.Block.FileName} 拆图失败", Color.Red);
                        }
                        Logger.Default.DebugFormat("Split Error.");
                        if (arg.Block != null)
                        {
                            SetPlotStatus(arg.Block.Index, Resources.split_fial, "");
                        }
                    }
                }
                else if (arg.Result == PrintResultArg.Status.Cancelled)
                {
                    // Cancellation changes neither counter, so the progress bar does not advance
                    // for cancelled blocks.
                    if (arg.Block != null)
                    {
                        SetPlotStatus(arg.Block.Index, Resources.cancel1);
                    }
                    if (_printPath && _currentPrintFile != null)
                    {
                        labFilePrint.Text = Resources.cancel1;
                        AddPrintLog(Resources.cancel1, Color.DarkOrange);
                    }
                }
                else
                {
                    // On failure the error message itself becomes the row status. The print and
                    // split branches differ only in their label and log wording.
                    if (!_split)
                    {
                        if (_printPath && _currentPrintFile != null)
                        {
                            _currentPrintFile.FailCount++;
                            labFilePrint.Text = $"{arg.Block?.FileName} 打印失败";
                            AddPrintLog($"{_currentPrintFile.FileName}，空间：{arg.Block?.Space}，图：{arg.Block?.FileName} 打印失败，原因：{arg.ErrorMsg}", Color.Red);
                        }
                        Logger.Default.DebugFormat("Print Failed: {0}.", arg.ErrorMsg);
                        if (arg.Block != null)
                        {
                            SetPlotStatus(arg.Block.Index, arg.ErrorMsg);
                        }
                    }
                    else
                    {
                        if (_printPath && _currentPrintFile != null)
                        {
                            _currentPrintFile.FailCount++;
                            labFilePrint.Text = $"{arg.Block?.FileName} 拆图失败";
                            AddPrintLog($"{_currentPrintFile.FileName}，空间：{arg.Block?.Space}，图：{arg.Block?.FileName} 拆图失败，原因：{arg.ErrorMsg}", Color.Red);
                        }
                        Logger.Default.DebugFormat("Print Failed: {0}.", arg.ErrorMsg);
                        if (arg.Block != null)
                        {
                            SetPlotStatus(arg.Block.Index, arg.ErrorMsg);
                        }
                    }
                }
                dataGridView_paper.Refresh();

                if (_printPath && _currentPrintFile != null)
                {
                    dataGridView_file.Refresh();
                    // Maximum is at least 1, so a file with Total 0 still gets a valid range.
                    // Value is clamped to Total; for example, Total 5 with 4 successes and 2
                    // failures shows 5.
                    progressFilePrint.Maximum = Math.Max(1, _currentPrintFile.Total);
                    progressFilePrint.Minimum = 0;
                    progressFilePrint.Value = Math.Min(_currentPrintFile.SuccessCount + _currentPrintFile.FailCount, _currentPrintFile.Total);
                }

                //标记打印过的图纸空间
                if (arg.Result == PrintResultArg.Status.Success && arg.Block != null && !_analyzedBlocks.Contains(arg.Block))
                {
                    // The Contains check keeps each block in the set only once, however many times
                    // it succeeds within a batch.
                    _analyzedBlocks.Add(arg.Block);
                }
            }));
            Application.DoEvents();
        }

        /// <summary>
        /// Clears the set of printed blocks when the whole batch ends. The clear is queued on the
        /// same path as the per-block reports.
        /// </summary>
        private void Printer_OnBatchPrintEnd(object sender, EventArgs e)
        {
            SafeBeginInvoke((MethodInvoker)(() =>
            {
                _analyzedBlocks.Clear();
            }));
            Application.DoEvents();
        }

        /// <summary>
        /// Matches the first block with the given Index; an unknown index does nothing. The
        /// fileName parameter defaults to "", so a call without it also clears OutFileName.
        /// </summary>
        private void SetPlotStatus(int frameIndex, string status, string fileName = "")
        {
            var frameBlock = _frameBlocks.FirstOrDefault(f => f.Index == frameIndex);
            if (frameBlock != null)
            {
                frameBlock.PlotStatus = status;
                frameBlock.OutFileName = fileName;
            }
        }

        private void button_select_Click(object sender, EventArgs e)
        {
            using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderBrowserDialog.SelectedPath = textBox_outDir.Text;
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK
                    && !string.IsNullOrEmpty(folderBrowserDialog.SelectedPath))
                {
                    // In batch path mode the chosen folder goes through GetBatchOutputDirectory;
                    // otherwise it is used as picked.
                    textBox_outDir.Text = _printPath ? GetBatchOutputDirectory(folderBrowserDialog.SelectedPath) : folderBrowserDialog.SelectedPath;
                }
            }
        }

        private void button_setFilename_Click(object sender, EventArgs e)
        {
            // Takes a snapshot of the settings before the modal dialog opens, so that after it
            // closes the code can tell which settings changed and refresh only what is affected.
            var printRange = YCTSettings.Instance.PrintRange;
            var startIndex = YCTSettings.Instance.StartIndex;
            var startIndexStr = YCTSettings.Instance.StartIndexStr;

            var newnameformat = YCTSettings.Instance.FileNameFormat;
            var enableMergPdf = YCTSettings.Instance.EnableMergPdf;
            var indexBuildRule = YCTSettings.Instance.IndexBuildRule;

            new PrintSettingForm(_fileNameFormat, _database) { ShowInTaskbar = true, StartPosition = FormStartPosition.CenterParent }.ShowDialog();
            _fileNameFormat = new FileNameFormat();//清理缓存

            RefreshRecognitionPreference();

            // Before frames are loaded, or in batch path mode, only the recognition preference is
            // refreshed.
            if (!_loadState.FramesLoaded)
            {
                return;
            }

            if (_printPath)
            {
                return;
            }

            //刷新列表
            if (printRange != YCTSettings.Instance.PrintRange)
            {
                RefreshFrameList();
                return;
            }
            //刷新图框索引
            if (indexBuildRule != YCTSettings.Instance.IndexBuildRule || startIndex != YCTSettings.Instance.StartIndex || startIndexStr != YCTSettings.Instance.StartIndexStr)
            {
                // A change to the index rule or the start index re-sorts the frames and rebuilds
                // their names. Stored custom names are kept because clearNameExData is false. The
                // saved sort column is dropped, since the new order replaces it.
                _frameBlocks = SortFrame(_frameBlocks, YCTSettings.Instance.StartIndex);
                _frameBlocks = this.RefreshOutFileNameByFormat(_frameBlocks);
                YCTSettings.Instance.PlotListSortColumn = null;
            }
            //文件名格式发送改变刷新输出文件名。
            if (newnameformat != YCTSettings.Instance.FileNameFormat || enableMergPdf != YCTSettings.Instance.EnableMergPdf || startIndex != YCTSettings.Instance.StartIndex || startIndexStr != YCTSettings.Instance.StartIndexStr)
            {
                // A change to the name format, the PDF merge option or the start index clears
                // every custom name. A start index change therefore runs both this step and the
                // previous one.
                RefreshOutFileNameByFormat(_frameBlocks, true);
            }

            //位置不变， 刷新行数据
            RefreshDataSource();
            //刷新状态
            dataGridView_paper.Refresh();
        }

        /// <summary>
        /// Walks the list in order and mutates the blocks in place, returning the same list.
        /// isNewSpace is true for the first block and wherever Space differs from the previous
        /// block; for spaces A, A, B it is true, false, true. Blocks of one space should therefore
        /// be adjacent.
        /// </summary>
        List<FrameBlock> RefreshOutFileNameByFormat(List<FrameBlock> frameBlocks, bool clearNameExData = false)
        {
            string prevSpace = null;
            for (int i = 0; i < frameBlocks.Count; i++)
            {
                var isNewSpace = !string.Equals(prevSpace, frameBlocks[i].Space);
                prevSpace = frameBlocks[i].Space;

                if (clearNameExData)
                {
                    // With clearNameExData the stored custom name is erased, and the generated
                    // name from GetFileName becomes the only source.
                    frameBlocks[i].FileName = this.GetFileName(frameBlocks[i], frameBlocks.Count);
                    SetFileNameInFrameExData(frameBlocks[i], string.Empty, isNewSpace);
                    frameBlocks[i].IsCustomFileName = false;
                }
                else
                {
                    // Otherwise a stored custom name wins over the generated one and marks the
                    // block as custom.
                    var currentNameExData = GetFileNameInFrameExData(frameBlocks[i], isNewSpace);
                    if (string.IsNullOrEmpty(currentNameExData))
                    {
                        frameBlocks[i].FileName = this.GetFileName(frameBlocks[i], frameBlocks.Count);
                        frameBlocks[i].IsCustomFileName = false;
                    }
                    else
                    {
                        frameBlocks[i].FileName = currentNameExData;
                        frameBlocks[i].IsCustomFileName = true;
                    }
                }
            }

            // Duplicate detection runs last because it depends on the final names.
            RefreshChongming(frameBlocks);
            return frameBlocks;
        }

        /// <summary>
        /// 清除状态
        /// </summary>
        void ResetPlotStatus()
        {
            // Skipped while plotting or in batch path mode, where the row statuses still carry
            // live results.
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
        /// 刷新重名信息
        /// </summary>
        void RefreshChongming(List<FrameBlock> frameBlocks)
        {
            var deviceName = GetCurrentDeviceName();
            // Merged PDF output produces one file, so duplicate names do not matter in that case.
            var isPDF = IsPdf(deviceName) && YCTSettings.Instance.EnableMergPdf;

            // In batch path mode, names must be unique across all files in the batch, so
            // duplicates are renamed rather than flagged. _printPathOutDicTemp maps each
            // lowercased output path to the files and blocks that use it.
            if (_printPath)
            {
                if (isPDF || frameBlocks == null || frameBlocks.Count < 1 || _currentPrintFile == null)
                {
                    return;
                }

                foreach (var dics in _printPathOutDicTemp.Values)
                {
                    // Removes the current file's earlier entries first, so recomputing its names
                    // does not count them against itself.
                    dics.RemoveAll(p => p.Key == _currentPrintFile);
                }

                var dir = textBox_outDir.Text;//实际输出目录
                var formatbase = "";
                var hasFormat = false;//是否可选择保存路径（含{}模式）
                // The output directory may contain a {} pattern. When the base differs from the
                // directory text, each block's directory is resolved by GetOutPath.
                if (FileNameFormat.GetFormat(dir, out formatbase))
                {
                    hasFormat = formatbase != dir;
                }

                for (int i = 0; i < frameBlocks.Count; i++)
                {
                    frameBlocks[i].Chongming = false;

                    //变量输出目录不变也不需要重新计算。
                    var curOutDirBase = hasFormat ? GetOutPath(formatbase, frameBlocks[i], frameBlocks.Count) : dir;

                    // Plain concatenation is the fallback if Path.Combine throws. Lowercasing
                    // makes the comparison ignore case.
                    var currentNameLower = (curOutDirBase + frameBlocks[i].FileName).ToLower();
                    try
                    {
                        currentNameLower = Path.Combine(curOutDirBase, frameBlocks[i].FileName).ToLower();
                    }
                    catch { }
                    if (!_printPathOutDicTemp.ContainsKey(currentNameLower))
                    {
                        _printPathOutDicTemp.Add(currentNameLower, new List<KeyValuePair<DwgFilePrintInfo, FrameBlock>>());
                    }
                    var kyList = _printPathOutDicTemp[currentNameLower];
                    kyList.Add(new KeyValuePair<DwgFilePrintInfo, FrameBlock>(_currentPrintFile, frameBlocks[i]));
                    if (kyList.Count > 1)
                    {
                        // The first user of a path keeps its name. For example, the third block
                        // that maps to the same path is renamed with a "(3)" suffix.
                        frameBlocks[i].FileName = string.Format("{0}({1})", frameBlocks[i].FileName, kyList.Count);
                    }
                }

                return;
            }

            //pdf的情况被合并，完全不需要重复检查
            if (!isPDF)
            {
                var dir = textBox_outDir.Text;//实际输出目录
                var formatbase = "";
                var hasFormat = false;//是否可选择保存路径（含{}模式）
                if (FileNameFormat.GetFormat(dir, out formatbase))
                {
                    hasFormat = formatbase != dir;
                }

                // Outside batch mode, names are not changed. Blocks are grouped by their full
                // lowercased output path, and every member of a group of two or more is flagged.
                var fileNameDic = new Dictionary<string, List<FrameBlock>>();

                for (int i = 0; i < frameBlocks.Count; i++)
                {
                    frameBlocks[i].Chongming = false;

                    //变量输出目录不变也不需要重新计算。
                    var curOutDirBase = hasFormat ? GetOutPath(formatbase, frameBlocks[i], frameBlocks.Count) : dir;

                    var currentNameLower = (curOutDirBase + frameBlocks[i].FileName).ToLower();
                    try
                    {
                        currentNameLower = Path.Combine(curOutDirBase, frameBlocks[i].FileName).ToLower();
                    }
                    catch { }
                    if (!fileNameDic.ContainsKey(currentNameLower))
                    {
                        fileNameDic.Add(currentNameLower, new List<FrameBlock>());
                    }
                    fileNameDic[currentNameLower].Add(frameBlocks[i]);
                }

                foreach (var repeatItems in fileNameDic.Values)
                {
                    if (repeatItems.Count >= 2)
                    {
                        repeatItems.ForEach((f) => { f.Chongming = true; });
                    }
                }
                dataGridView_paper.Invalidate();
            }
            else
            {
                //pdf的情况被合并，完全不需要重复检查
                for (int i = 0; i < frameBlocks.Count; i++)
                {
                    // Clears any earlier duplicate flags, since merged PDF output cannot collide.
                    frameBlocks[i].Chongming = false;
                }
                dataGridView_paper.Invalidate();
            }
        }

        #region 界面交互
        private void PlotForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                //查询保存历史打印路径
                var outDir = textBox_outDir.Text;
                if (YCTSettings.Instance.LastPlotDirs == null)
                {
                    YCTSettings.Instance.LastPlotDirs = new List<string>();
                }

                // Keeps the ten most recent output directories, with the current one first. A
                // repeated directory moves to the front instead of appearing twice; with eleven
                // entries, RemoveRange(10, 1) drops the oldest.
                if (YCTSettings.Instance.LastPlotDirs.Contains(outDir))
                {
                    YCTSettings.Instance.LastPlotDirs.Remove(outDir);
                }

                YCTSettings.Instance.LastPlotDirs.Insert(0, outDir);

                if (YCTSettings.Instance.LastPlotDirs.Count > 10)
                {
                    YCTSettings.Instance.LastPlotDirs.RemoveRange(10, YCTSettings.Instance.LastPlotDirs.Count - 10);
                }

                YCTSettings.Instance.LastPlotDir = outDir;

                // The device is saved only when the combo offers more than one item.
                if (comboBox_device.Items.Count > 1)
                {
                    YCTSettings.Instance.LastPlotDevice = comboBox_device.SelectedItem as string;
                }
                YCTSettings.Instance.LastStyleSheet = comboBox_style.SelectedItem as string;


                YCTSettings.Instance.Save();
            }
            catch (Exception ex) { new ExceptionAnalyticsItem(ex).UploadAsync(); }
        }

        private void comboBox_device_MouseHover(object sender, EventArgs e)
        {
            // Shows the combo's current text as a balloon tooltip after one second, for five
            // seconds.
            _listToolTip.UseFading = true;
            _listToolTip.IsBalloon = true;
            _listToolTip.ShowAlways = true;
            _listToolTip.AutoPopDelay = 5000;
            _listToolTip.InitialDelay = 1000;
            _listToolTip.ReshowDelay = 0;
            _listToolTip.SetToolTip(comboBox_device, comboBox_device.Text);
        }
        #endregion

        private void PlotForm_Load(object sender, EventArgs e)
        {
            Logger.Default.Info("load plat form");
            Application.DoEvents();

            // Batch path mode never extracts frames on load.
            if (_printPath)
            {
                return;
            }

            ExtractFrames(0, null, null);
        }

        /// <param name="mode">0-全部刷新，1-刷新选中，2-强制刷新可视区域</param>
        void ExtractFrames(int mode, List<FrameBlock> currentFrameBlocks, List<FrameBlock> selectedFrameBlocks)
        {
            // Returns at once when _loadState already reports the frames as loaded.
            if (_loadState.FramesLoaded)
            {
                return;
            }

            try
            {
                // Temporary print order labels must be cleared before extraction. If clearing
                // fails, the user is told and the refresh stops.
                SuspendPrintOrderLabels();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("刷新图框前清除临时序号失败", ex);
                MessageBox.Show(this, "临时打印序号尚未清除，已停止刷新图框。请查看日志或联系技术支持。", Text);
                return;
            }

            // Only one extraction runs at a time: a running one is stopped before the new one
            // starts. The new run gets the mode, both lists, the shared _loadState and the start
            // index widened to long.
            if (AsyncManager.Instance
                .IsRunning<int, List<FrameBlock>, List<FrameBlock>, FrameLoadState, long>(ExtractFrames))
            {
                AsyncManager.Instance
                    .StopInvoke<int, List<FrameBlock>, List<FrameBlock>, FrameLoadState, long>(ExtractFrames);
            }

            AsyncManager.Instance.BeginInvoke(ExtractFrames, mode, currentFrameBlocks, selectedFrameBlocks,
                _loadState, (long)YCTSettings.Instance.StartIndex);
        }

        /// <summary>
        /// 刷新图框列表
        /// </summary>
        public void RefreshFrameList()
        {
            if (_printPath)
            {
                return;
            }

            // Queued to reset the progress display and then re-run the load, which is mode 0.
            SafeBeginInvoke((MethodInvoker)(() =>
            {
                InitPrintProgress();
                PlotForm_Load(this, EventArgs.Empty);
            }));
        }

        public void RefreshSelectedFrameList()
        {
            SafeBeginInvoke((MethodInvoker)(() =>
            {
                // Copies the current list and orders the selection by descending Index before
                // handing both to a mode 1 extraction.
                var currentFrameBlocks = new List<FrameBlock>(_frameBlocks);
                var selectedFrameBlocks = GetSelectedBlocks().OrderByDescending(p => p.Index).ToList();
                InitPrintProgress();
                ExtractFrames(1, currentFrameBlocks, selectedFrameBlocks);
            }));
        }

        private void 全部刷新ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_loadState.Loading || !_loadState.FramesLoaded)
            {
                return;
            }
            // Refreshing is refused while loading or before frames are loaded. Otherwise the host
            // is asked to zoom to extents and then run the refresh command.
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
            // Mode 2 re-recognises the visible area over a snapshot of the current frames.
            var frameBlocks = new List<FrameBlock>(_frameBlocks);
            InitPrintProgress();
            ExtractFrames(2, frameBlocks, null); //强制刷新可视区域
        }

        private void 设置图名图号ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var fb = dataGridView_paper.CurrentRow?.DataBoundItem as FrameBlock;
            // Needs a row bound to a FrameBlock with a non-zero ObjectID.
            if (fb == null || fb.ObjectID == 0)
            {
                return;
            }
            // When the configured CAD name equals CNS_GSTAR, the form is fully transparent while
            // the space is switched and SetFrameName runs, then it is restored.
            if (PlotterConfigPath.CNS_GSTAR.Equals(PlotterConfigPath.CadName))
            {
                Opacity = 0;
            }
            _database.SwitchToSpaceAndZoomAll(fb.Space);
            _database.SetFrameName(fb.ObjectID);
            if (PlotterConfigPath.CNS_GSTAR.Equals(PlotterConfigPath.CadName))
            {
                Opacity = 1;
            }
        }

        private void 清理图幅ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, Resources.CleanFrameTip, Resources.tip, MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            // The form closes after a confirmed clean whether it succeeds or fails. A failure is
            // logged and reported to the user before closing.
            try
            {
                _database.CleanFrame();
                MessageBox.Show(this, Resources.CleanFrameSucc, Resources.tip, MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                Close();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("CleanFrame error", ex);
                MessageBox.Show(this, Resources.CleanFrameFail, Resources.tip, MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            finally
            {
                Close();
            }
        }

        private void 删除选中自定义文件名ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Clearing custom names regenerates them from the format, and the duplicate flags are
            // recomputed for the blocks passed in.
            RefreshOutFileNameByFormat(GetSelectedBlocks(), true);
        }

        private void 删除全部自定义文件名ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RefreshOutFileNameByFormat(_frameBlocks, true);
        }
    }
}
