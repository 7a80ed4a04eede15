/*
 * Runs a chosen action over each checked drawing file in turn. The first overload checks that no
 * batch is running, resets each file's counters, locks the panels and then hands the file list to
 * the second overload through AsyncManager. The second overload loads the frame library once. For
 * each file it checks that the file exists, then runs frame recognition and the drawing open on
 * the form's thread through TryInvokeBatchStep. It may wait for a deferred open, then extracts the
 * frames and records the results. The fields _frameBlocks, extractedCount, _printPathNow and
 * _printCancelled carry state between these steps. A finally block resets them and re-enables the
 * panels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Dictionary;
using Welnolia.Tormetro.Core.DotNetPart;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Extension;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.DotNetPart.Extension;
using Welnolia.Tormetro.DotNetPart.Serialization;
using Welnolia.Tormetro.DotNetPart.Utility.Hash;
using Welnolia.Tormetro.Utilities;
using Welnolia.Tormetro.Views.Components;
using Welnolia.Tormetro.Views.Components.DataGridViews.Cells;
using Welnolia.Tormetro.Views.Dictionary;
using Welnolia.Tormetro.Views.Extension;
using Welnolia.Tormetro.Views.Forms;
using Welnolia.Tormetro.Views.Utility;
using Welnolia.Tormetro.Views.Utilitys.Configuration;

namespace Welnolia.Tormetro.Views.Window
{
    /// <summary>
    /// PlotForm 表单。
    /// </summary>
    internal partial class PlotForm : FormBase
    {
        /// <summary>
        /// 通过路径打印dwg文件。
        /// </summary>
        private void ForeachPathDwg<T>(Action<T> action, string actionName)
        {
            // _printPathNow is set a few lines below and cleared only in the worker's finally
            // block, so a second call during a batch returns here.
            if (_printPathNow || !_printPath || _dwgFilePrintInfos.Count < 1)
                return;
            var files = GetCheckedDwgFiles();
            if (files.Count < 1) return;

            // The cancel flag left by an earlier batch is cleared; otherwise the worker loop would
            // exit on its first check.
            _printCancelled = false;
            _printStateUnsafe = false;
            _smartFrame.RecognizeNonStandard = _recognizeNonStandard.Checked;
            _printPathNow = true;
            btnBuildFrameTable.Visible = false;
            _printPathOutDicTemp.Clear();
            _frameBlocks?.Clear();
            pnlTop.Enabled = false;
            pnlRight.Enabled = false;
            SetProgressVisible(true);
            progressFilePrintTotal.Maximum = files.Count;
            progressFilePrintTotal.Minimum = 0;
            foreach (var file in files)
            {
                // Counters from an earlier batch are reset before the grid is redrawn. Total and
                // FrameTotal start at -1 rather than 0.
                file.Total = -1;
                file.FrameTotal = -1;
                file.Stop = false;
                file.FailCount = 0;
                file.SuccessCount = 0;
            }

            dataGridView_file.Refresh();

            // The type arguments match the worker overload's last three parameters. A worker
            // already running for it is stopped, then a new one is started with this action, name
            // and file list.
            if (AsyncManager.Instance.IsRunning<Action<T>, string, List<DwgFilePrintInfo>>(ForeachPathDwg))
                AsyncManager.Instance.StopInvoke<Action<T>, string, List<DwgFilePrintInfo>>(ForeachPathDwg);
            AsyncManager.Instance.BeginInvoke<Action<T>, string, List<DwgFilePrintInfo>>(ForeachPathDwg, action,
                actionName, files);
        }

        private static bool TryInvokeBatchStep(FormBase form, MethodInvoker step)
        {
            // completed is set only after step returns. If SafeInvoke comes back without running
            // the delegate to its end, the result is false.
            bool completed = false;
            form.SafeInvoke(() =>
            {
                step();
                completed = true;
            });
            return completed;
        }

        private void ForeachPathDwg<T>(AsyncContext context, Action<T> action, string actionName, List<DwgFilePrintInfo> selectFiles)
        {
            _allFileFrameBlocks.Clear();
            try
            {
                try
                {
                    // If the frame library fails to load, the batch stops before any file is
                    // processed. The finally block still restores the panels.
                    FrameCollection.Instance.ReadFromFile();
                }
                catch (Exception e)
                {
                    Logger.Default.Error("加载图幅库失败", e);
                    AddPrintLog("无法加载图幅库，批次已停止：" + e.Message, Color.Red);
                    return;
                }

                // unopened counts files that were stopped or skipped. frameTotalCount sums the
                // frames extracted so far and offsets the numbering of the next file. For example,
                // with StartIndex 1 and a first file giving 3 frames, the second file starts at 4.
                int index = 0;
                int unopened = 0;
                long frameTotalCount = 0;
                foreach (var dwgFile in selectFiles)
                {
                    // Closing the form, an async stop or a user cancel ends the whole batch. The
                    // summary is skipped, but the finally block still runs.
                    if (_closing || context.NeedStop || _printCancelled)
                        return;
                    dwgFile.Stop = false;
                    _frameBlocks = new List<FrameBlock>();
                    AddPrintLog($"{dwgFile.FileName} 开始{actionName}", Color.Black);
                    _currentPrintFile = dwgFile;
                    const string space = "Model";
                    List<BatchFrameRecord> batchFrames = null;
                    var useFastFrameSource = true;
                    index++;
                    // A deferred opener is used only when not split and the print range is Frame.
                    // Otherwise opening stays null and model space is zoomed before extraction.
                    var opening = !_split && YCTSettings.Instance.PrintRange == PrintRange.Frame ? new BatchDrawingOpen(dwgFile.FullFileName) : null;
                    // A missing file is marked Stop and counted as unopened, and the batch goes on
                    // with the next file.
                    if (!File.Exists(dwgFile.FullFileName))
                    {
                        unopened++;
                        dwgFile.Stop = true;
                        AddPrintLog("文件不存在或不可访问，未打印：" + dwgFile.FullFileName, Color.Red);
                        continue;
                    }

                    // readFrames may run twice for one file: once here, and again after a deferred
                    // open succeeds.
                    MethodInvoker readFrames = () =>
                    {
                        // Window is tested as a flag, while Model is compared for equality.
                        if ((_loadState & FrameLoadState.Window) == FrameLoadState.Window && _frameBlocks.Count == 0)
                        {
                            AddPrintLog("所选区域中未识别出图框", Color.Red);
                            dwgFile.Stop = true;
                            return;
                        }
                        if (_loadState == FrameLoadState.Model && _frameBlocks.Count == 0)
                        {
                            AddPrintLog("模型空间和布局空间中未识别出图框", Color.Red);
                            dwgFile.Stop = true;
                            return;
                        }
                        dwgFile.FrameTotal = _frameBlocks.Count + dwgFile.SheetCount;
                        SafeInvoke(() => dataGridView_file.Refresh());
                        AddPrintLog($"{dwgFile.FileName} 图框识别完成，共有 {dwgFile.FrameTotal} 个图幅", Color.Black);
                        // The number of leading frames to skip comes from FrameTotal times the
                        // Start fraction, truncated. For example, FrameTotal 10 and Start 0.25
                        // give 2, so the first two blocks are removed. If the value reaches the
                        // block count, the file is stopped.
                        var start = (int)(dwgFile.FrameTotal * YCTSettings.Instance.Start);
                        if (start >= _frameBlocks.Count)
                        {
                            AddPrintLog($"空白百分比不正确", Color.Red);
                            dwgFile.Stop = true;
                            return;
                        }
                        else if (start > 0)
                        {
                            _frameBlocks.RemoveRange(0, start);
                            AddPrintLog($"已跳过空白 {start} 个图框", Color.Black);
                        }
                        // extractedCount is reset so that it counts only this file's frames, which
                        // are added to frameTotalCount after extraction.
                        extractedCount = 0;
                        // The drawing is opened only outside Window mode, when frames remain and
                        // the file still exists.
                        if ((_loadState & FrameLoadState.Window) != FrameLoadState.Window && _frameBlocks.Count > 0
                            && File.Exists(dwgFile.FullFileName))
                        {
                            Thread.Sleep(500);
                            if (_printPath)
                                _database.OpenDrawing(dwgFile.FullFileName);
                            else
                                _database.OpenDrawingWhenUnmanaged(dwgFile.FullFileName);
                        }
                    };
                    // A step that does not complete ends the whole batch, unlike a missing file,
                    // which only skips that file.
                    if (!TryInvokeBatchStep(this, readFrames))
                    {
                        dwgFile.Stop = true;
                        AddPrintLog(dwgFile.FileName + " 加载或识别未完成，批次已停止", Color.Red);
                        return;
                    }

                    if (!dwgFile.Stop && opening != null && opening.Deferred)
                    {
                        // The wait stops as soon as the async context asks to stop. On a failed
                        // open the file is marked Stop and logged, and the retry wait still runs.
                        // On success readFrames runs again, and a stop or an incomplete run ends
                        // the batch.
                        Predicate<object> stop = _ => context.NeedStop;
                        if (!opening.WaitForDocument(stop))
                        {
                            SafeBeginInvoke(() => AqlHelper.Invalidate(smartFrame1));
                            Logger.Default.Info("异常开图未完成：" + opening.PathName + "，" + opening.Error + "，耗时 " + opening.WaitMilliseconds + " ms");
                            dwgFile.Stop = true;
                            AddPrintLog(dwgFile.FullFileName + " 未打印：" + opening.Error, Color.Red);
                            opening.WaitForRetryReturn(stop);
                        }
                        else
                        {
                            opening.WaitForRetryReturn(stop);
                            if (stop(null) || !TryInvokeBatchStep(this, readFrames))
                                return;
                        }
                    }

                    // This catches every earlier way of stopping a file: no frames found, a bad
                    // skip count or a failed open. Each is counted as unopened.
                    if (dwgFile.Stop)
                    {
                        unopened++;
                        continue;
                    }
                    if (_closing || context.NeedStop || _printCancelled)
                        return;
                    if (opening == null)
                        _database.SwitchToSpaceAndZoomAll(space);
                    // Numbering continues from the frames of the previous files. A false result
                    // ends the batch.
                    if (!ExtractFramesCore(context, 0, null, null, _loadState,
                        frameTotalCount + YCTSettings.Instance.StartIndex, batchFrames, useFastFrameSource))
                    {
                        dwgFile.Stop = true;
                        AddPrintLog(dwgFile.FileName + " 图框提取未完成，批次已停止", Color.Red);
                        return;
                    }
                    frameTotalCount += extractedCount;
                    // When _loadState is exactly Window, setting _printCancelled makes the check
                    // at the top of the next iteration return, so only this file is processed.
                    if (_loadState == FrameLoadState.Window)
                        _printCancelled = true;

                    // The result step runs on the form's thread. In Window mode it points pnlPrint
                    // at the print-out page. In path mode it logs the outcome. For example, 5
                    // extracted frames with 1 failure give SuccessCount 4 and a red message; green
                    // needs frames and no failures.
                    if (!TryInvokeBatchStep(this, () =>
                    {
                        if ((_loadState & FrameLoadState.Window) == FrameLoadState.Window)
                        {
                            _printOutFile = DwgFileEntity.FilePath;
                            pnlPrint.Navigate(PublicData.PrintOutHtmlPath);
                            pnlPrint.Tag = null;
                        }
                        else if (_printPath)
                        {
                            // extractedCount is the number of frames extracted from this file, less
                            // the frames that failed.
                            dwgFile.SuccessCount = extractedCount - dwgFile.FailCount;
                            var msg = extractedCount > 0
                                ? $"{dwgFile.FileName} 处理完成，成功输出 {extractedCount} 张图幅，" + (dwgFile.FailCount > 0 ? $"{dwgFile.FailCount} 张图幅输出失败" : "无报错")
                                : $"没有选中可打印的图幅";
                            AddPrintLog(msg, extractedCount > 0 && dwgFile.FailCount == 0 ? Color.Green : Color.Red);
                            // Without split, the HTML output list is cleared after each file.
                            if (!_split)
                                _printOutHtmlList.Clear();
                        }
                        dwgFile.ErrorCode = _parseResult;
                    }))
                    {
                        dwgFile.Stop = true;
                        AddPrintLog(dwgFile.FileName + " 处理未完成，批次已停止", Color.Red);
                        return;
                    }

                    // Files stopped on the way get no end message.
                    if (!dwgFile.Stop) AddPrintLog($"{dwgFile.FileName} {actionName}结束", Color.Black);
                }

                if (unopened > 0)
                {
                    // Every file not marked Stop counts as output. For example, 5 files with 2
                    // missing give 3 output, 2 not output and 2 unprocessed.
                    var successFileCount = selectFiles.FindAll(f => !f.Stop).Count;
                    AddPrintLog($"{actionName}结束，已输出 {successFileCount} 份文件，未输出 {selectFiles.Count - successFileCount} 份（其中 {unopened} 份未处理）", Color.DarkOrange);
                }
                else
                {
                    AddPrintLog($"{actionName}结束", Color.Black);
                }
            }
            finally
            {
                // The flags are reset on the worker so the first overload's guard accepts a new
                // batch. Enabling the panels is posted to the form's thread.
                _printPathNow = false;
                _currentPrintFile = null;
                _printPathOutDicTemp?.Clear();
                _frameBlocks?.Clear();
                SafeBeginInvoke(() =>
                {
                    pnlTop.Enabled = true;
                    pnlRight.Enabled = true;
                    SetProgressVisible(false);
                });
            }
        }

        private void AddPrintLog(string log, Color color)
        {
            // Outside path mode, log messages are dropped.
            if (!_printPath) return;
            SafeBeginInvoke(() =>
            {
                rchTxtPrintLog.AppendText($"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}: {log}");
                // Only the last log.Length characters are selected, which is the message without
                // its timestamp, so only the message is coloured. The newline is appended after
                // deselecting.
                rchTxtPrintLog.Select(rchTxtPrintLog.Text.Length - log.Length, log.Length);
                rchTxtPrintLog.SelectionColor = color;
                rchTxtPrintLog.DeselectAll();
                rchTxtPrintLog.AppendText("\r\n");
            });
        }
        #region 重载

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Handlers are detached so that ConfigurationLibrary events no longer call into
                // this form after disposal.
                ConfigurationLibrary.Applied -= OnConfigurationApplied;
                ConfigurationLibrary.FramesChanged -= OnConfigurationApplied;
                DisposePrintOrderLabels();
                if (pnlPrint != null)
                {
                    pnlPrint.DocumentCompleted -= PnlPrint_DocumentCompleted;
                    // pnlPrint is stopped only while it is still alive and has a handle.
                    if (!pnlPrint.IsDisposed && pnlPrint.IsHandleCreated)
                        pnlPrint.Stop();
                }
            }
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }
        #endregion
    }
}
