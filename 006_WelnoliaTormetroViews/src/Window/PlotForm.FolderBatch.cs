/*
 * Handles the plot form's grid menu, cell colouring and device switch, and runs print or split
 * over every checked drawing file in a batch. The parameterless-context ForeachPathDwg resets the
 * per-file counters, locks the panels and starts the context overload through AsyncManager. That
 * overload walks the files in order and hands each step to the form through TryInvokeBatchStep:
 * open the drawing, read its frames (after waiting when the opening is deferred), run
 * ExtractFramesCore, then run the action and close the drawing. The loop and those delegates share
 * _frameBlocks, _currentPrintFile, _pendingBatchOpen and _batchPrintDocument, and its finally
 * block restores the panels. AddPrintLog writes coloured, timestamped lines only while _printPath
 * is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Web;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Interface;
using System.Linq;
using Welnolia.Tormetro.Views.Properties;

namespace Welnolia.Tormetro.Views.Window
{
    /// <summary>
    /// 图纸打印窗体
    /// </summary>
    internal partial class PlotForm : FormBase
    {
        /// <summary>
        /// Gives every selected block the frame chosen in SelectTextForm. The handler does nothing
        /// while _loadState is loading or when the chosen tag is not a Frame.
        /// </summary>
        private void 修改图幅ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_loadState.Loading)
                return;
            if (SelectTextForm.SelectOne(this, FrameCollection.Instance.ToArray(), out object tag))
            {
                if ((tag == null) || (tag is not Frame frame))
                    return;
                // The selection is materialised in descending Index order before it is changed, so
                // the same block objects can be reselected after the grid is rebound.
                var blocks = GetSelectedBlocks().OrderByDescending(p => p.Index).ToList();
                foreach (var block in blocks)
                {
                    block.Frame = frame;
                }
                // Rebinding _frameBlocks lets the grid show the new frames. SelectFrames then
                // restores the previous selection, and Refresh repaints the size cells.
                SetDataSource(_frameBlocks, false);
                SelectFrames(blocks);
                dataGridView_paper.Refresh();
            }
        }
        /// <summary>
        /// Cancels the menu while a plot runs. For a row without a FrameBlock, or one whose
        /// ObjectID is 0, the items keep the visibility they had the last time the menu opened.
        /// </summary>
        private void contextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = _ploting;
            if (e.Cancel)
                return;
            if (dataGridView_paper.CurrentRow?.DataBoundItem is not FrameBlock block)
                return;
            if (block.ObjectID == 0)
                return;
            // Preview is hidden when the DWG output device is selected. The open items appear only
            // when the block's PlotStatus equals the success resource text.
            预览ToolStripMenuItem.Visible = comboBox_device.Text != Devices.DWG;
            打开ToolStripMenuItem.Visible = block.PlotStatus == Resources.success;
            打开文件夹ToolStripMenuItem.Visible = block.PlotStatus == Resources.success;
            打开ToolStripSeparator.Visible = block.PlotStatus == Resources.success;
        }

        /// <summary>
        /// Opens the block's output file with the shell's default association. UseShellExecute must
        /// be true for a document path, because on .NET Core its default is false and the start
        /// would fail.
        /// </summary>
        private void 打开ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (dataGridView_paper.CurrentRow?.DataBoundItem is not FrameBlock block)
                return;
            if (block.ObjectID == 0)
                return;
            if (!string.IsNullOrEmpty(block.OutFileName) && File.Exists(block.OutFileName))
            {
                try
                {
                    var ps = new ProcessStartInfo(block.OutFileName) { UseShellExecute = true };
                    Process.Start(ps);
                }
                catch (Exception ex)
                {
                    // If the shell cannot open the file, the failure is logged and the folder
                    // handler runs with the same arguments, so the user still reaches the file.
                    Logger.Default.Error("打开打印文件失败" + block.OutFileName, ex);
                    打开文件夹ToolStripMenuItem_Click(sender, e);
                }
            }
        }

        /// <summary>
        /// Shows the block's output in Explorer. Nothing happens for an empty OutFileName or an
        /// ObjectID of 0.
        /// </summary>
        private void 打开文件夹ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (dataGridView_paper.CurrentRow?.DataBoundItem is not FrameBlock block)
                return;
            if (block.ObjectID == 0)
                return;

            if (!string.IsNullOrEmpty(block.OutFileName))
            {
                try
                {
                    // When the file exists, /select opens its folder with the file highlighted.
                    // Otherwise only the directory part is opened. Both paths are quoted so that
                    // spaces survive.
                    if (File.Exists(block.OutFileName))
                        Process.Start("Explorer.exe", "/select,\"" + block.OutFileName + "\"");
                    else
                        Process.Start("Explorer.exe", "\"" + Path.GetDirectoryName(block.OutFileName) + "\"");
                }
                catch (Exception ex)
                {
                    Logger.Default.Error("打开打印文件夹失败" + block.OutFileName, ex);
                }
            }
        }

        /// <summary>
        /// When the output folder changes, the Chongming flags are recomputed for the current
        /// blocks. The step is skipped during a plot, while loading, and in path mode, where
        /// _frameBlocks belongs to the batch.
        /// </summary>
        private void textBox_outDir_TextChanged(object sender, EventArgs e)
        {
            if (_ploting || _loadState.Loading || _printPath)
                return;
            RefreshChongming(_frameBlocks);
        }

        /// <summary>
        /// Colours the FileName and SizeName cells of bound FrameBlock rows and sets their
        /// tooltips. Header cells and cells outside the grid are ignored.
        /// </summary>
        private void dataGridView_paper_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (_loadState.Loading)
                return;
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;
            var cell = dataGridView_paper[e.ColumnIndex, e.RowIndex];
            if (cell == null)
                return;
            if (cell.OwningRow.DataBoundItem is not FrameBlock block)
                return;
            if ("FileName".Equals(cell.OwningColumn.Name))
            {
                // The order of the checks sets precedence. A custom name that is also Chongming
                // shows light pink, not red. Chongming alone shows red, custom alone shows pale
                // green, and any other case resets the cell to white with no tooltip.
                if (block.Chongming && block.IsCustomFileName)
                {
                    e.CellStyle.BackColor = Color.LightPink;
                    cell.ToolTipText = Resources.CustomFileNameTipsChongmingTips;
                }
                else if (block.Chongming)
                {
                    e.CellStyle.BackColor = Color.Red;
                    cell.ToolTipText = Resources.ChongmingTips;
                }
                else if (block.IsCustomFileName)
                {
                    e.CellStyle.BackColor = Color.FromArgb(215, 250, 215);
                    cell.ToolTipText = Resources.CustomFileNameTips;
                }
                else
                {
                    e.CellStyle.BackColor = Color.White;
                    cell.ToolTipText = string.Empty;
                }
            }
            if ("SizeName".Equals(cell.OwningColumn.Name))
            {
                // Blocks whose frame is not standard are marked light yellow on the size column.
                if (!block.IsStardandFrame)
                {
                    e.CellStyle.BackColor = Color.LightYellow;
                    cell.ToolTipText = Resources.NonStardandFrameTip;
                }
                else
                {
                    e.CellStyle.BackColor = Color.White;
                    cell.ToolTipText = string.Empty;
                }
            }
        }
        /// <summary>
        /// Reacts to a change of output device; ignored during a plot or while loading.
        /// </summary>
        private void comboBox_device_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_ploting || _loadState.Loading)
                return;
            var device = GetCurrentDeviceName();
            // The reset button is enabled only when the device's file name without extension
            // appears in GetYctAvaiableDevices, so a device such as "X.pc3" is looked up as "X".
            // Both tooltips follow that result.
            btnResetPlotterConfig.Enabled = _database.GetYctAvaiableDevices().Contains(PathHelper.GetFileNameWithoutExtension(device));
            toolTip.SetToolTip(btnResetPlotterConfig, btnResetPlotterConfig.Enabled ? "点击将打印机配置还原到默认设置" : "非易出图打印格式不支持还原");
            toolTip.SetToolTip(comboBox_device, btnResetPlotterConfig.Enabled ? "" : "非易出图打印格式，将按照CAD默认行为打印，不应用易出图打印设置");
            // After switching the DWG layout, the Chongming flags and plot status are refreshed,
            // because the output names and results depend on the device.
            SwitchDwg(IsDwg(device));
            RefreshChongming(_frameBlocks);
            ResetPlotStatus();
        }

        /// <summary>
        /// 打印路径下所有dwg文件
        /// </summary>
        private void PrintPath()
        {
            // The lambda ignores its argument. The loop calls the action with default(T), which is
            // null here.
            ForeachPathDwg<object>(t =>
            {
                PrintFile();
            }, "打印");

        }

        /// <summary>
        /// 拆图路径下所有dwg文件
        /// </summary>
        private void SplitPath()
        {
            ForeachPathDwg<object>(t =>
            {
                SplitFile();
            }, "拆图");

        }
        /// <summary>
        /// Starts a batch. It returns when a batch is already running, when the form is not in path
        /// mode, or when there are no file entries or none checked.
        /// </summary>
        private void ForeachPathDwg<T>(Action<T> action, string actionName)
        {
            if (_printPathNow || !_printPath || _dwgFilePrintInfos.Count < 1)
                return;
            var dwgFiles = GetCheckedDwgFiles();
            if (dwgFiles.Count < 1)
                return;
            // The cancel and unsafe-state flags are cleared before the run, because the loop reads
            // them to stop early.
            _printCancelled = false;
            _printStateUnsafe = false;
            _smartFrame.RecognizeNonStandard = _recognizeNonStandard.Checked;
            _printPathNow = true;
            btnBuildFrameTable.Visible = false;
            _printPathOutDicTemp.Clear();// 此处需要先清除记录的PrintOut,否则可能导致开始打印时帧号错乱
            _frameBlocks?.Clear();

            pnlTop.Enabled = false;
            pnlRight.Enabled = false;
            SetProgressVisible(true);
            // The overall bar counts files. The loop later sets its value to each file's position.
            progressFilePrintTotal.Maximum = dwgFiles.Count;
            progressFilePrintTotal.Minimum = 0;
            foreach (var file in dwgFiles)
            {
                // A total of -1 marks a file that has not been counted yet. Stop and the success
                // and fail counts start clean for this run.
                file.Total = -1;
                file.FrameTotal = -1;
                file.Stop = false;
                file.FailCount = 0;
                file.SuccessCount = 0;
            }
            dataGridView_file.Refresh();
            // A still-running instance of the same worker is stopped before the new one starts.
            // The generic arguments select the context overload below.
            if (AsyncManager.Instance.IsRunning<Action<T>, string, List<DwgFilePrintInfo>>(ForeachPathDwg))
            {
                AsyncManager.Instance.StopInvoke<Action<T>, string, List<DwgFilePrintInfo>>(ForeachPathDwg);
            }
            AsyncManager.Instance.BeginInvoke<Action<T>, string, List<DwgFilePrintInfo>>(ForeachPathDwg, action, actionName, dwgFiles);
        }

        /// <summary>
        /// Runs a step through form.SafeInvoke and reports whether it finished. completed is set
        /// only after step returns inside the delegate, so false means the step did not run to its
        /// end before SafeInvoke returned.
        /// </summary>
        private static bool TryInvokeBatchStep(FormBase form, System.Windows.Forms.MethodInvoker step)
        {
            var completed = false;
            form.SafeInvoke(delegate
            {
                step();
                completed = true;
            });

            return completed;
        }

        /// <summary>
        /// The batch worker. Any return leaves the remaining files untouched, and the finally block
        /// always clears the batch state and re-enables the panels.
        /// </summary>
        private void ForeachPathDwg<T>(AsyncContext context, Action<T> action, string actionName, List<DwgFilePrintInfo> selectFiles)
        {
            _allFileFrameBlocks.Clear();
            try
            {
                try
                {
                    // The frame library is reloaded once per batch. If it cannot be read, the
                    // batch stops before any file is opened.
                    FrameCollection.Instance.ReadFromFile();
                }
                catch (Exception frameLoadException)
                {
                    Logger.Default.Error("加载图幅库失败", frameLoadException);
                    AddPrintLog("无法加载图幅库，批次已停止：" + frameLoadException.Message, Color.Red);
                    return;
                }
                // index is the file's position. unopened counts files not processed.
                // frameTotalCount sums the frames of files already processed and is used as the
                // numbering base for the next file.
                var index = 0;
                var unopened = 0;
                var frameTotalCount = 0L;
                IReadOnlyList<FrameBlock> batchFrames = null;
                var useFastFrameSource = true;

                foreach (var dwgFile in selectFiles)
                {
                    if (_closing || context.NeedStop || _printCancelled)
                        return;
                    dwgFile.Stop = false;
                    // Each file starts with a new frame list, which ExtractFramesCore fills and
                    // processPathFile counts.
                    _frameBlocks = new();
                    AddPrintLog($"{dwgFile.FileName} 开始{actionName}", Color.Black);
                    _currentPrintFile = dwgFile;
                    batchFrames = null;
                    useFastFrameSource = true;
                    // indexTemp captures this file's position so that the openFile delegate shows
                    // the right progress.
                    var indexTemp = index++;
                    // A BatchDrawingOpen is created only when not splitting and the print range is
                    // Current. For a null opening, the document checks and space switching below
                    // take their simpler path.
                    BatchDrawingOpen opening = !_split && Welnolia.Tormetro.Core.Entity.YCTSettings.Instance.PrintRange == Core.Entity.PrintRange.Current ? new BatchDrawingOpen(dwgFile.FullFileName) : null;
                    // Model is the default space. readFrames replaces it with the opening's space
                    // before zooming.
                    var space = "Model";
                    // A missing file is counted as unprocessed and skipped, and the loop goes on
                    // with the next one.
                    if (!File.Exists(dwgFile.FullFileName))
                    {
                        unopened++;
                        dwgFile.Stop = true;
                        AddPrintLog("文件不存在或不可访问，未打印：" + dwgFile.FullFileName, Color.Red);
                        continue;
                    }
                    // Reads the frames of the opened drawing: the fast source (library frames merged with the
                    // recognised ones) first, the smart insertion when it fails; with an opening, the frames of
                    // its space are then read on their own.
                    System.Windows.Forms.MethodInvoker readFrames = delegate
                    {
                        // The pending open is cleared first, because reading frames means the
                        // deferred opening has been consumed.
                        _pendingBatchOpen = null;
                        if (_closing)
                            return;
                        labFilePrint.Text = "正在识别图框...";
                        if (opening != null)
                        {
                            // The document is checked before and after the zoom, since either step
                            // may leave a different document active.
                            if (!CheckBatchDocument(opening))
                                return;
                            space = opening.Space;
                        }
                        _database.SwitchToSpaceAndZoomAll(space);
                        // DoEvents may close or switch the document; the check after it stops work on a stale one.
                        Application.DoEvents();
                        if (!CheckBatchDocument(opening))
                            return;
                        if (!useFastFrameSource)
                        {
                            _smartFrame.SmartInsertFrame(OnSmartFrameReadProgress, null);
                        }
                        else
                        {
                            try
                            {
                                // Library frames from the database and frames recognised by
                                // _smartFrame are merged into batchFrames, which is later passed
                                // to ExtractFramesCore.
                                var globalFrames = new List<FrameBlock>(_database.ExtractFrameBlocks(FrameCollection.Instance, context, OnFrameReadProgress));
                                var localFrames = _smartFrame.SmartReadFrameBlocks(OnSmartFrameReadProgress);
                                batchFrames = MergeFrameSources(globalFrames, localFrames);
                                // An empty merge counts as a failure, so the handler below falls back to insertion.
                                if (batchFrames.Count == 0)
                                    throw new InvalidDataException("Fast frame source returned no frames.");
                            }
                            catch (FrameDocumentMismatchException ex) when (opening != null)
                            {
                                // With an opening, a document mismatch skips this drawing through
                                // SkipUnreadableBatchDrawing and does not fall back to insertion.
                                SkipUnreadableBatchDrawing(dwgFile, opening, ex);
                                return;
                            }
                            catch (Exception ex)
                            {
                                // A null batchFrames marks the stable path: the second stage reads the space alone.
                                batchFrames = null;
                                Logger.Default.Error("多文件快速识图失败，回退稳定路径", ex);
                                AddPrintLog($"{dwgFile.FileName} 快速识图失败，已回退稳定路径", Color.DarkOrange);
                                if (!CheckBatchDocument(opening))
                                    return;
                                _smartFrame.SmartInsertFrame(OnSmartFrameReadProgress, null);
                            }
                        }
                        labFilePrint.Text = "正在识别图框参数...";
                        Application.DoEvents();
                        // The second stage runs only for an opening that is still the active
                        // document. It rezooms the space and, on the stable path, reads frames of
                        // that space alone.
                        if (opening != null && CheckBatchDocument(opening))
                        {
                            _database.SwitchToSpaceAndZoomAll(space);
                            if (batchFrames == null)
                            {
                                try
                                {
                                    batchFrames = new List<FrameBlock>(_database.ExtractFrameBlocks(new List<string> { space }, FrameCollection.Instance, context, OnFrameReadProgress));
                                }
                                catch (FrameDocumentMismatchException ex)
                                {
                                    // A mismatch here skips the drawing and leaves batchFrames
                                    // null.
                                    SkipUnreadableBatchDrawing(dwgFile, opening, ex);
                                }
                            }
                        }
                    };
                    // Opens the drawing. A deferred opening is parked as the pending open, and its frames are
                    // read once the host has confirmed the document.
                    System.Windows.Forms.MethodInvoker openFile = delegate
                    {
                        // Math.Min keeps the value within Maximum, so the first of three files
                        // shows 0 of 3.
                        progressFilePrintTotal.Value = Math.Min(indexTemp, progressFilePrintTotal.Maximum);
                        labFilePrintTotal.Text = dwgFile.FileName;
                        progressFilePrint.Maximum = 100;
                        progressFilePrint.Minimum = 0;
                        progressFilePrint.Value = 10;
                        labFilePrint.Text = "正在加载文件...";
                        Application.DoEvents();
                        // A failed open stops the file and logs the opening's error, or a generic
                        // load failure when there is no error text or no opening.
                        if (!_database.OpenDwgForPrint(dwgFile.FullFileName, opening))
                        {
                            dwgFile.Stop = true;
                            AddPrintLog(dwgFile.FullFileName + " 未打印：" + (opening?.Error ?? "加载失败"), Color.Red);
                        }
                        else if (opening == null || !opening.Deferred)
                        {
                            readFrames();
                        }
                        else if (_closing)
                        {
                            // If the form is closing, a deferred opening is failed and detached
                            // instead of being parked.
                            opening.Fail("打印窗口已关闭");
                            opening.DetachIdle();
                        }
                        else
                        {
                            _pendingBatchOpen = opening;
                        }
                    };
                    // Detaches the opening's idle hook, and clears _pendingBatchOpen only while it
                    // still points to this opening.
                    System.Windows.Forms.MethodInvoker detachIdle = delegate
                    {
                        opening.DetachIdle();
                        if (_pendingBatchOpen == opening)
                            _pendingBatchOpen = null;
                    };
                    // Runs the action on the opened drawing, counts its frames and closes it while it is still the
                    // batch's document.
                    System.Windows.Forms.MethodInvoker processPathFile = delegate
                    {
                        // Runs on the form after frames are extracted.
                        labFilePrintTotal.Text = $"正在{actionName} {dwgFile.FileName}";
                        labFilePrint.Text = "";
                        Application.DoEvents();
                        // A document that is no longer the batch's counts as unprocessed and is
                        // neither acted on nor closed.
                        if (!CheckBatchDocument(opening))
                        {
                            unopened++;
                            return;
                        }
                        // The frame count comes from _frameBlocks as filled by ExtractFramesCore.
                        // It becomes both Total and FrameTotal before the action may change them.
                        var framesInFile = _frameBlocks == null ? 0 : _frameBlocks.Count;
                        dwgFile.Total = framesInFile;
                        dwgFile.FrameTotal = framesInFile;
                        if (framesInFile == 0)
                        {
                            // A drawing without frames is not processed: it is closed and counted as unprocessed.
                            dwgFile.Stop = true;
                            AddPrintLog($"{dwgFile.FileName} {Resources.notReadFrame}", Color.DarkOrange);
                        }
                        else
                        {
                            _smartFrame.RecognizeNonStandard = _recognizeNonStandard.Checked;
                            // _batchPrintDocument names the opening only while the action runs.
                            // The finally block clears it even when the action throws.
                            _batchPrintDocument = opening;
                            try
                            {
                                action(default(T));
                            }
                            finally
                            {
                                _batchPrintDocument = null;
                            }
                            // A file that the action stopped counts as unprocessed and returns
                            // without closing its document.
                            if (dwgFile.Stop && !_printStateUnsafe)
                            {
                                unopened++;
                                return;
                            }
                            if (_printStateUnsafe)
                            {
                                // An unsafe print state stops the file and leaves its document as it is.
                                dwgFile.Stop = true;
                                return;
                            }
                            // Math.Max keeps a -1 total from lowering the sum, so a file with
                            // Total 5 adds 5 and one left at -1 adds 0.
                            frameTotalCount += Math.Max(0, dwgFile.Total);
                        }
                        labFilePrintTotal.Text = actionName + "结束";
                        labFilePrint.Text = "";
                        Application.DoEvents();
                        // The drawing is closed only when there is no opening or the opening is
                        // still the current print document. Otherwise it stays open and a warning
                        // is logged.
                        if (opening == null || _database.IsCurrentPrintDocument(opening))
                            _database.CloseActiveDwgFile(opening);
                        else
                            AddPrintLog("活动文档已改变，保留打开的文档：" + dwgFile.FullFileName, Color.DarkOrange);
                        // A frameless file has been closed and is only now counted as unprocessed.
                        if (framesInFile == 0)
                            unopened++;
                    };

                    // If the open step does not finish, the file is stopped and the whole batch
                    // ends.
                    if (!TryInvokeBatchStep(this, openFile))
                    {
                        dwgFile.Stop = true;
                        AddPrintLog($"{dwgFile.FileName} 加载或识别未完成，批次已停止", Color.Red);
                        return;
                    }
                    // For a deferred open the document arrives later: the loop waits for it, then reads the frames
                    // from the opened document.
                    if (!dwgFile.Stop && opening != null && opening.Deferred)
                    {
                        // The same stop test is used for the document wait and the retry wait.
                        Predicate<object> batchShouldStop = _ => _closing || context.NeedStop || _printCancelled;
                        // When the document never arrives, the idle hook is detached, the file is
                        // stopped and logged, and the loop still waits for the opening's retry to
                        // return before going on.
                        if (!opening.WaitForDocument(batchShouldStop))
                        {
                            TryInvokeBatchStep(this, detachIdle);
                            Logger.Default.Info($"异常开图未完成：{opening.PathName}，{opening.Error}，耗时 {opening.WaitMilliseconds} ms");
                            dwgFile.Stop = true;
                            AddPrintLog($"{dwgFile.FullFileName} 未打印：{opening.Error}", Color.Red);
                            opening.WaitForRetryReturn(batchShouldStop);
                        }
                        else
                        {
                            opening.WaitForRetryReturn(batchShouldStop);
                            // On success the retry wait comes first. A stop request or an
                            // unfinished frame read then ends the batch, and the idle hook is
                            // detached only after the frames have been read.
                            if (batchShouldStop(null) || !TryInvokeBatchStep(this, readFrames))
                                return;
                            TryInvokeBatchStep(this, detachIdle);
                        }
                    }
                    // A file stopped while opening or reading is counted as unprocessed and
                    // skipped.
                    if (dwgFile.Stop)
                    {
                        unopened++;
                        continue;
                    }
                    if (_closing || context.NeedStop || _printCancelled)
                        return;
                    // If extraction does not finish, the whole batch ends, because the later steps rely on
                    // _frameBlocks being filled.
                    if (!ExtractFramesCore(context, 0, null, null, _loadState, frameTotalCount + YCTSettings.Instance.StartIndex,
                        batchFrames, true))
                    {
                        dwgFile.Stop = true;
                        AddPrintLog(dwgFile.FileName + " 图框提取未完成，批次已停止", Color.Red);
                        return;
                    }
                    // If the process step does not finish, the batch stops.
                    if (!TryInvokeBatchStep(this, processPathFile))
                    {
                        dwgFile.Stop = true;
                        AddPrintLog($"{dwgFile.FileName} 处理未完成，批次已停止", Color.Red);
                        return;
                    }
                    if (!dwgFile.Stop)
                        AddPrintLog($"{dwgFile.FileName} {actionName}结束", Color.Black);
                }
                // printedCount counts files that are not stopped. For 5 files with 3 not stopped
                // and 2 unprocessed, the log reports 3 output and 2 not output, 2 of them
                // unprocessed.
                if (unopened > 0)
                {
                    var printedCount = selectFiles.FindAll(d => !d.Stop).Count;
                    AddPrintLog($"{actionName}结束，已输出 {printedCount} 份文件，未输出 {selectFiles.Count - printedCount} 份（其中 {unopened} 份未处理）", Color.DarkOrange);
                }
                else
                    AddPrintLog($"{actionName}结束", Color.Black);
            }
            finally
            {
                // The batch flags and lists are reset here. Control changes are queued to the form
                // through SafeBeginInvoke, which re-enables the panels, restores the DWG layout
                // for the current device and hides the progress bars.
                _printPathNow = false;
                _currentPrintFile = null;
                _printPathOutDicTemp?.Clear();
                _frameBlocks?.Clear();
                SafeBeginInvoke(delegate
                        {
                            pnlTop.Enabled = true;
                            pnlRight.Enabled = true;
                            DisposePrintOrderLabels();
                            SwitchDwg(IsDwg(GetCurrentDeviceName()));
                            btnBuildFrameTable.Visible = true;
                            SetProgressVisible(false);
                        });

            }


        }

        /// <summary>
        /// Writes a timestamped log line only in path mode and queues the change to the form, so
        /// the batch worker can call it.
        /// </summary>
        private void AddPrintLog(string log, Color color)
        {
            if (!_printPath)
                return;
            SafeBeginInvoke(delegate
            {
                rchTxtPrintLog.AppendText($"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}: {log}");
                // The selection covers the last log.Length characters, which is the message just
                // appended after its timestamp. Only that text is coloured, and the newline is
                // added after deselecting.
                rchTxtPrintLog.Select(rchTxtPrintLog.Text.Length - log.Length, log.Length);
                rchTxtPrintLog.SelectionColor = color;
                rchTxtPrintLog.DeselectAll();
                rchTxtPrintLog.AppendText("\r\n");
            });

        }

        /// <summary>
        /// Unsubscribes the handler from the static ConfigurationLibrary events, disposes the order
        /// labels, and stops pnlPrint only while it has a live handle, before the designer
        /// components are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Welnolia.Tormetro.Core.Common.ConfigurationLibrary.Applied -= OnConfigurationApplied;
                Welnolia.Tormetro.Core.Common.ConfigurationLibrary.FramesChanged -= OnConfigurationApplied;
                DisposePrintOrderLabels();
                if (pnlPrint is not null)
                {
                    pnlPrint.DocumentCompleted -= PnlPrint_DocumentCompleted;
                    if (!pnlPrint.IsDisposed && pnlPrint.IsHandleCreated)
                        pnlPrint.Stop();
                }
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
