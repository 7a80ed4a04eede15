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
using Welnolia.Tormetro.DotNetPart.DG;
using Welnolia.Tormetro.DotNetPart.DG.Bookmark;
using Welnolia.Tormetro.DotNetPart.DG.UI;
using Welnolia.Tormetro.DotNetPart.Linq;
using Welnolia.Tormetro.DotNetPart.Net.Http;
using Welnolia.Tormetro.Views.Properties;

namespace Welnolia.Tormetro.Views.Window
{
    /// <summary>
    /// 图纸打印窗体
    /// </summary>
    internal partial class PlotForm : FormBase
    {
        private void 修改图幅ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_loadState.Loading)
                return;
            if (SelectTextForm.SelectOne(this, FrameCollection.Instance.ToArray(), out object tag))
            {
                if ((tag == null) || (tag is not Frame frame))
                    return;
                // Blocks are ordered by descending Index before they are reselected after the
                // rebind.
                var blocks = GetSelectedBlocks().OrderByDescending(p => p.Index).ToList();
                foreach (var block in blocks)
                {
                    block.Frame = frame;
                }
                SetDataSource(_frameBlocks, false);
                SelectFrames(blocks);
                dataGridView_paper.Refresh();
            }
        }
        private void contextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The menu is blocked while plotting. Rows with ObjectID 0 get no item updates.
            e.Cancel = _ploting;
            if (e.Cancel)
                return;
            if (dataGridView_paper.CurrentRow?.DataBoundItem is not FrameBlock block)
                return;
            if (block.ObjectID == 0)
                return;
            // Preview is hidden for the DWG device.
            预览ToolStripMenuItem.Visible = comboBox_device.Text != Devices.DWG;
            // Open, Open Folder and their separator show only for rows whose plot status is
            // success.
            打开ToolStripMenuItem.Visible = block.PlotStatus == Resources.success;
            打开文件夹ToolStripMenuItem.Visible = block.PlotStatus == Resources.success;
            打开ToolStripSeparator.Visible = block.PlotStatus == Resources.success;
        }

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
                    Logger.Default.Error("打开打印文件失败" + block.OutFileName, ex);
                    // If the shell cannot open the file, the code falls back to showing it in its
                    // folder.
                    打开文件夹ToolStripMenuItem_Click(sender, e);
                }
            }
        }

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
                    // When the file exists, Explorer is opened with the file selected. Otherwise
                    // only the folder part of the path is opened.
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

        private void textBox_outDir_TextChanged(object sender, EventArgs e)
        {
            // Name conflicts are not recomputed during plotting, loading, or folder mode.
            if (_ploting || _loadState.Loading || _printPath)
                return;
            RefreshChongming(_frameBlocks);
        }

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
                // A name that is both a duplicate and custom gets its own colour. The
                // duplicate-only case must be tested after this combined case, or the combined
                // case would never be reached.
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
        private void comboBox_device_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_ploting || _loadState.Loading)
                return;
            var device = GetCurrentDeviceName();
            // Reset is enabled only for devices found in this database's available device list,
            // compared by file name without extension.
            btnResetPlotterConfig.Enabled = _database.GetYctAvaiableDevices().Contains(PathHelper.GetFileNameWithoutExtension(device));
            toolTip.SetToolTip(btnResetPlotterConfig, btnResetPlotterConfig.Enabled ? "点击将打印机配置还原到默认设置" : "非易出图打印格式不支持还原");
            toolTip.SetToolTip(comboBox_device, btnResetPlotterConfig.Enabled ? "" : "非易出图打印格式，将按照CAD默认行为打印，不应用易出图打印设置");
            SwitchDwg(IsDwg(device));
            RefreshChongming(_frameBlocks);
            // Changing the device can change output names, so conflicts are recomputed and plot
            // statuses are reset.
            ResetPlotStatus();
        }

        /// <summary>
        /// 打印路径下所有dwg文件
        /// </summary>
        private void PrintPath()
        {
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
        private void ForeachPathDwg<T>(Action<T> action, string actionName)
        {
            // Does nothing if a batch is already running, if the form is not in folder mode, or if
            // no files are listed.
            if (_printPathNow || !_printPath || _dwgFilePrintInfos.Count < 1)
                return;
            var dwgFiles = GetCheckedDwgFiles();
            if (dwgFiles.Count < 1)
                return;
            _printCancelled = false;
            _printStateUnsafe = false;
            _smartFrame.RecognizeNonStandard = _recognizeNonStandard.Checked;
            _printPathNow = true;
            btnBuildFrameTable.Visible = false;
            // Must be cleared before the new batch starts; otherwise leftover print-out records
            // can make frame numbering go wrong.
            _printPathOutDicTemp.Clear();// 此处需要先清除记录的PrintOut,否则可能导致开始打印时帧号错乱
            _frameBlocks?.Clear();

            pnlTop.Enabled = false;
            pnlRight.Enabled = false;
            SetProgressVisible(true);
            progressFilePrintTotal.Maximum = dwgFiles.Count;
            progressFilePrintTotal.Minimum = 0;
            foreach (var file in dwgFiles)
            {
                // -1 marks a count as not yet known for this run, so the grid can tell such counts
                // apart from a real zero.
                file.Total = -1;
                file.FrameTotal = -1;
                file.Stop = false;
                file.FailCount = 0;
                file.SuccessCount = 0;
            }
            dataGridView_file.Refresh();
            // Any batch still running is stopped before a new one begins, so only one batch works
            // on the shared form state at a time.
            if (AsyncManager.Instance.IsRunning<Action<T>, string, List<DwgFilePrintInfo>>(ForeachPathDwg))
            {
                AsyncManager.Instance.StopInvoke<Action<T>, string, List<DwgFilePrintInfo>>(ForeachPathDwg);
            }
            AsyncManager.Instance.BeginInvoke<Action<T>, string, List<DwgFilePrintInfo>>(ForeachPathDwg, action, actionName, dwgFiles);
        }

        /// <summary>
        /// Runs one batch step on the UI thread through SafeInvoke and reports whether the step ran
        /// to its end. The flag is set only after step() returns, so a step that throws, or an
        /// invoke that never runs the delegate, yields false and the caller stops the batch.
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
        /// Background body of the batch, started by the public overload through AsyncManager. Files
        /// are handled one after another; any of _closing, context.NeedStop or _printCancelled ends
        /// the whole batch rather than skipping a file. The finally block always resets the batch
        /// flags and re-enables the panels on the UI thread, whichever return path is taken.
        /// </summary>
        private void ForeachPathDwg<T>(AsyncContext context, Action<T> action, string actionName, List<DwgFilePrintInfo> selectFiles)
        {
            // Cleared before anything else so that frames from an earlier batch do not carry over
            // into this one.
            _allFileFrameBlocks.Clear();
            try
            {
                try
                {
                    // The frame library is read once per batch. If it cannot be loaded, no file is
                    // processed at all, because frame recognition depends on it.
                    FrameCollection.Instance.ReadFromFile();
                }
                catch (Exception frameLoadException)
                {
                    Logger.Default.Error("加载图幅库失败", frameLoadException);
                    AddPrintLog("无法加载图幅库，批次已停止：" + frameLoadException.Message, Color.Red);
                    return;
                }
                var index = 0;
                var unopened = 0;
                // Running frame count across files. Together with StartIndex it gives the starting
                // number passed to frame extraction, so numbering carries on from one drawing to
                // the next.
                var frameTotalCount = 0L;
                IReadOnlyList<FrameBlock> batchFrames = null;
                var useFastFrameSource = true;

                foreach (var dwgFile in selectFiles)
                {
                    if (_closing || context.NeedStop || _printCancelled)
                        return;
                    dwgFile.Stop = false;
                    _frameBlocks = new();
                    AddPrintLog($"{dwgFile.FileName} 开始{actionName}", Color.Black);
                    _currentPrintFile = dwgFile;
                    batchFrames = null;
                    useFastFrameSource = true;
                    // Captures this file's position before the increment. processPathFile indexes
                    // _frameBlocks with this captured value, not with the shared counter.
                    var indexTemp = index++;
                    // A deferred opener is created only for printing (not splitting) when the
                    // print range is Frame. When it is null, the code below switches space and
                    // zooms instead.
                    BatchDrawingOpen opening = !_split && Welnolia.Tormetro.Core.Entity.YCTSettings.Instance.PrintRange == Core.Entity.PrintRange.Frame ? new BatchDrawingOpen(dwgFile.FullFileName) : null;
                    var space = "Model";
                    if (!File.Exists(dwgFile.FullFileName))
                    {
                        unopened++;
                        dwgFile.Stop = true;
                        AddPrintLog("文件不存在或不可访问，未打印：" + dwgFile.FullFileName, Color.Red);
                    }
                    else
                    {
                        System.Windows.Forms.MethodInvoker readFrames = delegate
                        {
                            _database.StartOpenFile(dwgFile.FullFileName, out _, false, false);
                            space = _database.GetActiveSpaceName();
                            if (_database.IsUsesharedDwg())
                            {
                                dwgFile.LastTotal = _database.GetOwnerCount();
                                _database.ClearRubbish();
                                dwgFile.ClearedTotal = _database.GetOwnerCount();
                            }
                            dwgFile.RecognizeFirst = Welnolia.Tormetro.Core.Entity.YCTSettings.Instance.RecognizeFirst;
                            if (dwgFile.RecognizeFirst)
                            {
                                _recognizeNonStandard.SafeInvoke(() => _recognizeNonStandard.Enabled = false);
                                // 识别非标图框
                                if (_recognizeNonStandard.Checked)
                                    _smartFrame.NonStandardConverter();
                                _recognizeNonStandard.SafeInvoke(() => _recognizeNonStandard.Enabled = true);
                            }

                            _frameBlocks = new List<FrameBlock>();
                            var snapshot = _database.GetFrameSourceSnapshot();
                            dwgFile.FrameSourceSnapshot = snapshot;
                            AddPrintLog($"{dwgFile.FileName} 图框读取：{FrameSourceSnapshotFormatter.Display(snapshot)}", Color.DimGray);
                            if (snapshot.Fast && FrameCollection.Instance.IconLibraryVersion > 0)
                                batchFrames = _database.ReadFastFrames(FrameCollection.Instance.IconLibraryVersion);
                            else
                                useFastFrameSource = false;
                            dwgFile.FrameTotal = CheckExpression.MatchCount(_database.GetFrameExpression(), "=>0x");
                            // A drawing with no matching frame expression counts as not processed
                            // and is flagged to stop, so it is skipped without plotting.
                            unopened += dwgFile.FrameTotal == 0 ? 1 : 0;
                            dwgFile.Stop = dwgFile.FrameTotal == 0;
                        };

                        if (!TryInvokeBatchStep(this, readFrames))
                        {
                            dwgFile.Stop = true;
                            AddPrintLog($"{dwgFile.FileName} 加载或识别未完成，批次已停止", Color.Red);
                            return;
                        }
                        // For a deferred open, the document may not be ready after the first read.
                        // The code waits for it, then reads frames a second time so that the
                        // counts come from the opened document.
                        if (!dwgFile.Stop && opening != null && opening.Deferred)
                        {
                            Predicate<object> batchShouldStop = _ => _closing || context.NeedStop || _printCancelled;
                            if (!opening.WaitForDocument(batchShouldStop))
                            {
                                // The wait failed or was stopped. Open drawing documents are
                                // closed asynchronously and the file is marked stopped. The retry
                                // return is still awaited so that the opener does not outlive this
                                // iteration.
                                SafeBeginInvoke(_database.CloseActiveDrawingDocuments);
                                Logger.Default.Info($"异常开图未完成：{opening.PathName}，{opening.Error}，耗时 {opening.WaitMilliseconds} ms");
                                dwgFile.Stop = true;
                                AddPrintLog($"{dwgFile.FullFileName} 未打印：{opening.Error}", Color.Red);
                                opening.WaitForRetryReturn(batchShouldStop);
                            }
                            else
                            {
                                opening.WaitForRetryReturn(batchShouldStop);
                                // If the batch was stopped during the wait, or the second read did
                                // not finish, the batch ends here instead of going on with stale
                                // frame data.
                                if (batchShouldStop(null) || !TryInvokeBatchStep(this, readFrames))
                                    return;
                            }
                        }
                        if (dwgFile.Stop)
                        {
                            unopened++;
                            continue;
                        }
                        // The stop conditions are checked again because the invoke and the waits
                        // above can take a long time.
                        if (_closing || context.NeedStop || _printCancelled)
                            return;
                        if (opening is null)
                            _database.SwitchToSpaceAndZoomAll(space);
                        // If extraction does not finish, the whole batch ends, not just this file,
                        // because the later steps rely on _frameBlocks being filled.
                        if (!ExtractFramesCore(context, 0, null, null, _loadState, frameTotalCount + Welnolia.Tormetro.Core.Entity.YCTSettings.Instance.StartIndex,
                            batchFrames, true))
                        {
                            dwgFile.Stop = true;
                            AddPrintLog(dwgFile.FileName + " 图框提取未完成，批次已停止", Color.Red);
                            return;
                        }
                        System.Windows.Forms.MethodInvoker processPathFile = delegate
                        {
                            _smartFrame.RecognizeNonStandard = _recognizeNonStandard.Checked;
                            checkBox_autodetec.Checked = _recognizeNonStandard.Checked;
                            var stopWatch = Stopwatch.StartNew();
                            try
                            {
                                if (!_smartFrame.UiStarted)
                                {
                                    AddPrintLog($" 启动UI检测", Color.DimGray);
                                    _smartFrame.UiStarted = true;
                                }
                                var block = _frameBlocks[indexTemp];
                                block.Build();
                                // Output records are grouped by full path. The dictionary is
                                // cleared at batch start; without that, stale entries would shift
                                // frame numbers.
                                if (!_printPathOutDicTemp.ContainsKey(dwgFile.FullFileName))
                                    _printPathOutDicTemp.Add(dwgFile.FullFileName, new());
                                _printPathOutDicTemp[dwgFile.FullFileName].Add(new(_currentPrintFile, _frameBlocks[indexTemp]));
                                var outDir = textBox_outDir.Text;
                                bool useDefaultDir = false;
                                // With no output folder typed in, the document's saved folder is
                                // used; failing that, a default subfolder next to the drawing.
                                // When the default is used, the saved variable is reset to empty
                                // after plotting.
                                if (string.IsNullOrEmpty(outDir))
                                {
                                    var fileName = _database.GetYctDocumentVariable(YctDocumentVariableKey.DirName).VString;
                                    if (string.IsNullOrEmpty(fileName))
                                    {
                                        useDefaultDir = true;
                                        fileName = Path.Combine(dwgFile.Path, Resources.DefaultOutDir);
                                    }

                                    outDir = fileName;
                                }
                                else
                                {
                                    string localDir = _database.GetDocVarChar(YctDocumentVariableKey.ProjectLocalName);
                                    // With a typed folder, output goes to <outDir>\<project local
                                    // name>\<frame number with dashes removed>.
                                    outDir += "\\" + localDir + "\\" + RemoveDash(_database.GetDocVarChar(YctDocumentVariableKey.FrameNumber));
                                }
                                var blocks = _printPathOutDicTemp[dwgFile.FullFileName].Select(p => p.Value).ToList();
                                // In compatible mode every index is shifted by StartIndex. For
                                // example, index 3 with StartIndex 10 becomes 13.
                                if (Welnolia.Tormetro.Core.Entity.YCTSettings.Instance.IsCompatibleBrewMode)
                                    blocks.ForEach(block => block.Index += Welnolia.Tormetro.Core.Entity.YCTSettings.Instance.StartIndex);
                                foreach (var bblock in blocks)
                                {
                                    // A block that appears more than once in this file's records
                                    // is marked indistinguishable and logged in red, for example
                                    // "出现了2次".
                                    var count = _printPathOutDicTemp[dwgFile.FullFileName].Where(p => p.Value == bblock).Count();
                                    if (count > 1)
                                    {
                                        bblock.Indistinguishable = true;
                                        AddPrintLog($"图框：{bblock.BlockName} 出现了{count}次", Color.Red);
                                    }
                                }

                                _database.WriteBlocks(blocks);

                                // 绘制打印边框
                                // 仅 printPath 路径同步绘制 PLOT_BORDER + PLOT_BORDER_TEXT，UI 保留最终出图的绘制。
                                // 在 WriteBlocks 之后调用，确保 block.CurrentFrameCalculate 已被同步为已修剪值，
                                // 绘制几何与最终出图完全一致；此时图纸空间仍有 GHTK 拾取框，
                                // BlockBorderDrawer 会自动排除。
                                try
                                {
                                    // A border-drawing failure is only logged, so plotting still
                                    // goes ahead.
                                    foreach (var bb in blocks)
                                        DrawEngine.TryDrawPlotBorder(bb);
                                }
                                catch (System.Exception ex)
                                {
                                    Logger.Default.Error(
                                        "BatchFrame DrawPlotBorder failed:" + System.Environment.NewLine + ex,
                                        ex);
                                }

                                var expressions = _database.GetPlotExpression("", null);
                                var settings = CustomSettings.CloneCustomSettings(_database.GetPlotSetting(), GetSettingsToCloned());
                                // An empty adapt-frame name is filled with the resource default
                                // before Plot or Clip is called.
                                if (string.IsNullOrEmpty(settings.adaptFrameName))
                                { 
                                    settings.adaptFrameName = Resources.AdaptFramName;
                                }
                                if (!_split)
                                    _database.Plot(outDir, expressions.ToArray(), settings);
                                else
                                    _database.Clip(outDir, expressions.ToArray(), settings);
                                if (useDefaultDir)
                                    _database.SetYctDocumentVariable(YctDocumentVariableKey.DirName, string.Empty);
                            }
                            catch (Exception ex)
                            {
                                // Failures inside the step are caught here, so the invoke still
                                // completes. The file is marked stopped while the batch goes on to
                                // the next file.
                                dwgFile.Stop = true;
                                AddPrintLog($"{dwgFile.FileName} 处理失败：" + ex.Message, Color.Red);
                                Logger.Default.Error($"自动绘图-处理文件失败：{dwgFile.FileName}，，耗时{stopWatch.ElapsedMilliseconds}ms" + ex, ex);
                            }
                        };
                        if (!TryInvokeBatchStep(this, processPathFile))
                        {
                            dwgFile.Stop = true;
                            AddPrintLog($"{dwgFile.FileName} 处理未完成，批次已停止", Color.Red);
                            return;
                        }
                        if (!dwgFile.Stop)
                            AddPrintLog($"{dwgFile.FileName} {actionName}结束", Color.Black);
                    }
                }
                // The summary counts every file not marked stopped as output. unopened covers
                // missing files, files with no frames, and failed opens.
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
                _printPathNow = false;
                _currentPrintFile = null;
                _printPathOutDicTemp?.Clear();
                _frameBlocks?.Clear();
                SafeBeginInvoke(delegate
                        {
                            pnlTop.Enabled = true;
                            pnlRight.Enabled = true;
                            SwitchToNormalForm();
                            _guideLineDrawer.Clear();
                            DisposePrintOrderLabels();
                            if (pnlPrint is not null)
                                SwitchDwg(pnlPrint.Tag as string == PreveiwFlag.DWG);
                            btnBuildFrameTable.Visible = true;
                            SetProgressVisible(false);
                        });

            }


        }

        /// <summary>
        /// Only folder-mode batches write to the log. The text is appended on the UI thread.
        /// </summary>
        private void AddPrintLog(string log, Color color)
        {
            if (!_printPath)
                return;
            SafeBeginInvoke(delegate
            {
                rchTxtPrintLog.AppendText($"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}: {log}");
                // Selects just the message text, without the timestamp prefix, so that only the
                // message takes the colour. This works because the line break is appended after
                // the colour is set.
                rchTxtPrintLog.Select(rchTxtPrintLog.Text.Length - log.Length, log.Length);
                rchTxtPrintLog.SelectionColor = color;
                rchTxtPrintLog.DeselectAll();
                rchTxtPrintLog.AppendText("\r\n");
            });

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribes from the static events. Otherwise the static ConfigurationLibrary
                // would keep this form alive and call into it after it is disposed.
                Welnolia.Tormetro.Core.Common.ConfigurationLibrary.Applied -= OnConfigurationApplied;
                Welnolia.Tormetro.Core.Common.ConfigurationLibrary.FramesChanged -= OnConfigurationApplied;
                DisposePrintOrderLabels();
                if (pnlPrint is not null)
                {
                    pnlPrint.DocumentCompleted -= PnlPrint_DocumentCompleted;
                    // Stop is called only while the browser control still exists and has a window
                    // handle.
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
