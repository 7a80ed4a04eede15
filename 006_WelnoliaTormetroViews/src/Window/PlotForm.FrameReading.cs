/*
 * Reads drawing frames for the print form, shows read progress on the form's bars, labels and
 * grids, numbers the frames in layout order, and cleans up when the window closes.
 * ExtractFramesCore chooses which frames to read and passes OnFrameReadProgress to the reader as
 * its callback. It sorts the result with SortFrame, then posts a completion that merges the frames
 * into _frameBlocks and refreshes the grid. The progress handlers and ExtractFramesCore share the
 * running-count fields, which ExtractFramesCore zeroes before each read. Once OnClosing sets
 * _closing, every progress callback throws, which ends any read still running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Welnolia.Tormetro.Core;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using System.Linq;
using Welnolia.Tormetro.Views.Properties;

namespace Welnolia.Tormetro.Views.Window
{
    partial class PlotForm
    {
        #region Override Functions
        protected override void OnClosing(CancelEventArgs e)
        {
            // The base call runs first so that Closing handlers can cancel. Cleanup happens only
            // when no handler cancelled, so a window that stays open keeps its state.
            base.OnClosing(e);
            if (!e.Cancel) {
                try {
                    DisposePrintOrderLabels();
                    // From here on, OnFrameReadProgress and OnSmartFrameReadProgress throw on
                    // their next call, so a read in progress stops instead of writing to a closing
                    // form.
                    _closing = true;
                    // A batch open that is still pending is failed and detached from idle
                    // processing. Its drawing is closed only when the database still treats it as
                    // the current print document.
                    if (_pendingBatchOpen != null) {
                        _pendingBatchOpen.Fail("打印窗口已关闭");
                        _pendingBatchOpen.DetachIdle();
                        if (_pendingBatchOpen.Document != null &&
                            _database.IsCurrentPrintDocument(_pendingBatchOpen)) {
                            _database.CloseActiveDwgFile(_pendingBatchOpen);
                        }
                        // The field is cleared only after all cleanup steps succeed. If one of
                        // them throws, the catch below keeps the form open.
                        _pendingBatchOpen = null;
                    }
                }
                catch (Exception ex) {
                    // Cancelling the close keeps the window, and its temporary print numbers, in
                    // place when cleanup fails. The user is then told why the window did not
                    // close.
                    e.Cancel = true;
                    Logger.Default.Error("关闭打印窗口时清除临时序号失败", ex);
                    MessageBox.Show(this, "临时打印序号尚未清除，无法安全关闭打印窗口。请查看日志或联系技术支持。", Text);
                }
            }
        }
        
        #endregion
        #region Private Functions

        /// <summary>
        /// Progress callback for an ordinary frame read. The exception thrown on close surfaces
        /// inside the reader that invoked this callback. In ExtractFramesCore, the catch then
        /// clears the load flags and returns false.
        /// </summary>
        private void OnFrameReadProgress(FrameReadProgressEventArgs args)
        {
            if (_closing) {
                throw new Exception(Resources.userStopPrint);
            }

            // _printPath is read inside the lambda, so the branch follows its value when the
            // update runs, not when it was posted.
            SafeBeginInvoke(new MethodInvoker(() => {
                if (_printPath) {
                    HandleBatchReadFrameProgress(args);
                }
                else {
                    HandleSignFileProgress(args);
                }
            }));
        }

        /// <summary>
        /// Progress callback for smart frame detection. It only shows anything in the batch path;
        /// outside that path it does nothing, apart from throwing once the form is closing.
        /// </summary>
        private void OnSmartFrameReadProgress(FrameReadProgressEventArgs args)
        {
            if (_closing) {
                throw new Exception(Resources.userStopPrint);
            }

            if (_printPath) {
                SafeBeginInvoke(new MethodInvoker(() => {
                    HandleBatchSmartReadFrameProgress(args);
                }));
            }
        }

        /// <summary>
        /// Single-file progress. Space-change events drive the upper total bar. Frame events drive
        /// the lower bar and update the per-space count, which is added to the running total when
        /// the next space begins.
        /// </summary>
        private void HandleSignFileProgress(FrameReadProgressEventArgs args)
        {
            if (args.IsSpaceChange) {
                // Math.Max keeps the bar maximum at 1 or more, so a space list reported as empty
                // still gives a valid bar.
                progressFilePrintTotal.Maximum = Math.Max(1, args.Total);
                progressFilePrintTotal.Minimum = 0;
                progressFilePrintTotal.Value = args.CurrentIndex;
                labFilePrintTotal.Text = string.Format("正在加载：{0}({1}/{2})", args.CurrentSpaceName, args.CurrentIndex, args.Total);
               
                    // Adds the count reached in the space just finished to the running total shown
                    // in the frame label.
                    _smartFrameTotalCount += _smartFrameCurrentSpaceCount;
            }
            else {
                _smartFrameCurrentSpaceCount = args.ReadedCount;
                progressFilePrint.Maximum = Math.Max(1, args.Total);
                progressFilePrint.Minimum = 0;
                // Clamping stops an index past Total from setting Value above Maximum.
                progressFilePrint.Value = Math.Min(args.CurrentIndex, args.Total);
                // The fraction is guarded against Total 0. For example, index 3 of 12 gives 0.25,
                // and with 5 frames read and 10 already counted the label shows 15.
                labFilePrint.Text = string.Format(Resources.frameReadProgressFormat,
                                                   args.Total == 0 ? 0 : (double)args.CurrentIndex / args.Total,
                                                   args.ReadedCount,
                    _smartFrameTotalCount + args.ReadedCount);
            }

            dataGridView_paper.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
        }

        /// <summary>
        /// Batch progress for reading titles and numbers. It keeps the current file's FrameTotal
        /// equal to the frames counted so far across its spaces.
        /// </summary>
        private void HandleBatchReadFrameProgress(FrameReadProgressEventArgs args)
        {
            // Nothing is updated until a file is being processed, since every field written below
            // belongs to that file's row.
            if (_currentPrintFile == null) {
                return;
            }

            if (args.IsSpaceChange) {
                labFilePrintTotal.Text = string.Format(
                    "正在识别图名图号：{0} 空间：{1}({2}/{3})",
                    _currentPrintFile.FileName,
                    args.CurrentSpaceName,
                    args.CurrentIndex,
                    args.Total);
                // For example, a space that yielded 4 frames makes the total 4. If the next space
                // then reports 2 frames read, the label and FrameTotal show 6. The per-space count
                // is zeroed so it is not added twice.
                _frameTotalCount = _frameTotalCount + _frameCurrentSpaceCount;
                _currentPrintFile.FrameTotal = _frameTotalCount;
                _frameCurrentSpaceCount = 0;
            }
            else {
                _frameCurrentSpaceCount = args.ReadedCount;
                progressFilePrint.Maximum = Math.Max(1, args.Total);
                progressFilePrint.Minimum = 0;
                progressFilePrint.Value = Math.Min(args.CurrentIndex, args.Total);
                labFilePrint.Text = string.Format(
                    Resources.frameReadProgressFormat,
                    args.Total == 0 ? 0 : (double)args.CurrentIndex / args.Total,
                    args.ReadedCount,
                    _frameTotalCount + args.ReadedCount);
                _currentPrintFile.FrameTotal = _frameTotalCount + args.ReadedCount;
            }

            // The grid is rebound and refreshed so that the row's changed total appears in the
            // grid.
            dataGridView_file.DataSource = _dwgFilePrintInfos;
            dataGridView_file.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            dataGridView_file.Refresh();
        }

        /// <summary>
        /// Same scheme as HandleBatchReadFrameProgress, but for frame detection. It uses the
        /// smart-frame counters and writes to the row's Total instead of FrameTotal.
        /// </summary>
        private void HandleBatchSmartReadFrameProgress(FrameReadProgressEventArgs args)
        {
            if (_currentPrintFile == null) {
                return;
            }

            if (args.IsSpaceChange) {
                labFilePrintTotal.Text = string.Format(
                    "正在识别图框：{0} 空间：{1}({2}/{3})",
                    _currentPrintFile.FileName,
                    args.CurrentSpaceName,
                    args.CurrentIndex,
                    args.Total);
                _smartFrameTotalCount = _smartFrameTotalCount + _smartFrameCurrentSpaceCount;
                _currentPrintFile.Total = _smartFrameTotalCount;
                _smartFrameCurrentSpaceCount = 0;
            }
            else {
                _smartFrameCurrentSpaceCount = args.ReadedCount;
                progressFilePrint.Maximum = Math.Max(1, args.Total);
                progressFilePrint.Minimum = 0;
                progressFilePrint.Value = Math.Min(args.CurrentIndex, args.Total);
                labFilePrint.Text = string.Format(
                    Resources.frameReadProgressFormat,
                    args.Total == 0 ? 0 : (double)args.CurrentIndex / args.Total,
                    args.ReadedCount,
                    _smartFrameTotalCount + args.ReadedCount);
                _currentPrintFile.Total = _smartFrameTotalCount + args.ReadedCount;
            }

            dataGridView_file.DataSource = _dwgFilePrintInfos;
            dataGridView_file.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            dataGridView_file.Refresh();
        }

        /// <summary>
        /// Asynchronous read with no preset frames. The completion is posted and the result is
        /// ignored.
        /// </summary>
        private void ExtractFrames(AsyncContext context, int mode, List<FrameBlock> currentFrameBlocks, List<FrameBlock> selectedFrameBlocks, FrameLoadState loadState, long startIndex)
        {
            ExtractFramesCore(context, mode, currentFrameBlocks, selectedFrameBlocks, loadState, startIndex, null);
        }

        /// <summary>
        /// Reads frames by mode, sorts them from startIndex and applies them on the UI thread. With
        /// synchronous set, it returns whether the completion finished; otherwise it returns true
        /// once the completion is posted. It returns false when the read is stopped or throws.
        /// </summary>
        private bool ExtractFramesCore(
            AsyncContext context,
            int mode,
            List<FrameBlock> currentFrameBlocks,
            List<FrameBlock> selectedFrameBlocks,
            FrameLoadState loadState,
            long startIndex,
            IEnumerable<FrameBlock> sourceFrameBlocks,
            bool synchronous = false)
        {
            bool completed = false;
            try {
                // Each stop check clears Loading and sets FramesLoaded, so callers waiting on the
                // flags see the load end even though no frames were applied.
                if (context.NeedStop) {
                    loadState.Loading = false;
                    loadState.FramesLoaded = true;
                    return false;
                }

                // The progress handlers add to these counters, so they are zeroed before each
                // read.
                _smartFrameTotalCount = 0;
                _smartFrameCurrentSpaceCount = 0;
                _frameTotalCount = 0;
                _frameCurrentSpaceCount = 0;
                Welnolia.Tormetro.Core.Geometry.Rectangle currentViewBounds = null;
                List<FrameBlock> frameBlocks = new List<FrameBlock>();
                IEnumerable<FrameBlock> extractedFrameBlocks = null;
                Stopwatch stopwatch = Stopwatch.StartNew();
                // Frames supplied by the caller skip reading entirely. Mode 2 reads only the
                // current space, mode 1 reads only the selected object IDs, and anything else
                // reads every frame.
                if (sourceFrameBlocks != null) {
                    extractedFrameBlocks = sourceFrameBlocks;
                }
                else if (mode == 2 && currentFrameBlocks != null) {
                    currentViewBounds = _database.GetCurrentViewBounds();
                    if (currentViewBounds == null) {
                        // Without view bounds, mode falls back to 0. The completion then keeps
                        // every frame read from the current space instead of filtering by bounds.
                        mode = 0;
                        extractedFrameBlocks = _database.ExtractFrameBlocks(new List<string> { _database.GetCurrentSpaceName() }, FrameCollection.Instance, context, OnFrameReadProgress);
                    } else {
                        extractedFrameBlocks = _database.ExtractFrameBlocks(
                            new List<string> { _database.GetCurrentSpaceName() },
                            FrameCollection.Instance,
                            context,
                            OnFrameReadProgress);
                    }
                    
                }
                else if (mode == 1 && currentFrameBlocks != null && selectedFrameBlocks != null) {
                    // Groups the selected object IDs by space so the reader is asked only for
                    // those objects in each space.
                    Dictionary<string, List<long>> selectedFrames = new Dictionary<string, List<long>>();
                    foreach (var frame in selectedFrameBlocks) {
                        if (!selectedFrames.ContainsKey(frame.Space)) {
                            selectedFrames.Add(frame.Space, new List<long>());
                        }

                        selectedFrames[frame.Space].Add(frame.ObjectID);
                    }

                    extractedFrameBlocks = _database.ExtractFrameBlocks(
                        FrameCollection.Instance,
                        selectedFrames,
                        context,
                        OnFrameReadProgress);
                }
                else {
                    extractedFrameBlocks = _database.ExtractFrameBlocks(FrameCollection.Instance, context, OnFrameReadProgress);
                }
                if (extractedFrameBlocks != null) {
                    frameBlocks.AddRange(extractedFrameBlocks);
                }
                stopwatch.Stop();
                Logger.Default.DebugFormat("Time for Extract frames: {0} ", stopwatch.Elapsed.TotalSeconds);

                if (context.NeedStop) {
                    loadState.Loading = false;
                    loadState.FramesLoaded = true;
                    return false;
                }
                // startIndex becomes the SortNo of the first frame in sorted order.
                frameBlocks = SortFrame(frameBlocks, startIndex);
                if (context.NeedStop) {
                    loadState.Loading = false;
                    loadState.FramesLoaded = true;
                    return false;
                }
                Logger.Default.DebugFormat("SortFrame end "); 
                var completion = new MethodInvoker(() => {
                    // A newer load replaces _loadState. A completion from an older load returns
                    // without touching the grid or its flags.
                    if (!ReferenceEquals(loadState, _loadState)) {
                        return;
                    }
                    Logger.Default.DebugFormat("show data begin"); 
                    if (context.NeedStop) {
                        loadState.Loading = false;
                        loadState.FramesLoaded = true;
                        return;
                    }
                    try {
                        if (mode == 1 || mode == 2) {
                            if (currentFrameBlocks != null) {
                                if (mode == 2) {
                                    // Only frames whose bounds lie inside the view captured before
                                    // the read are kept.
                                    frameBlocks = frameBlocks.Where(f => currentViewBounds.Contains(f.FrameBounds)).ToList();
                                }
                                _frameBlocks = currentFrameBlocks;
                                if (frameBlocks.Count > 0) {
                                    // Maps each existing object ID to its row. If an ID appears
                                    // twice, the later row wins. The map is built before the loop,
                                    // so frames appended here are not looked up again.
                                    var oldIndexByObjectId = new Dictionary<long, int>();
                                    for (int i = 0; i < _frameBlocks.Count; i++) {
                                        oldIndexByObjectId[_frameBlocks[i].ObjectID] = i;
                                    }
                                    foreach (var frame in frameBlocks) {
                                        if (oldIndexByObjectId.ContainsKey(frame.ObjectID)) {
                                            // The frame read again keeps its row's print number.
                                            frame.SortNo = _frameBlocks[oldIndexByObjectId[frame.ObjectID]].SortNo;
                                            _frameBlocks[oldIndexByObjectId[frame.ObjectID]] = frame;
                                        }
                                        else {
                                            _frameBlocks.Add(frame);
                                        }
                                    }
                                }
                                // The subset read again was numbered from 1: the rows are numbered by their
                                // place in the whole list, as SetDataSource numbers them, before the output
                                // names are made from those numbers.
                                for (int i = 0; i < _frameBlocks.Count; i++) {
                                    _frameBlocks[i].Index = i + 1;
                                }
                                // Output file names are rebuilt from the merged list; in modes 1
                                // and 2, the merged list was renumbered just above.
                                _frameBlocks = RefreshOutFileNameByFormat(_frameBlocks, false);
                            } else {
                                _frameBlocks = RefreshOutFileNameByFormat(frameBlocks, false);
                            }
                        } else {
                            _frameBlocks = RefreshOutFileNameByFormat(frameBlocks, false);
                        }

                        Logger.Default.DebugFormat("show data end"); 
                        RefreshDataSource();
                        Logger.Default.DebugFormat("refresh data source");
                        if (!_printPath) {
                            SetProgressVisible(false);
                        }
                    }
                    finally {
                        loadState.Loading = false;
                        loadState.FramesLoaded = true;
                        dataGridView_paper.Refresh();
                        RefreshPrintOrderLabels();
                    }
                    // Reached only when the merge and refresh finished without throwing.
                    completed = true;
                });
                if (synchronous) {
                    SafeInvoke(completion);
                } else {
                    SafeBeginInvoke(completion);
                }

                // Pumps pending messages, so a posted completion can run before this method
                // returns.
                Application.DoEvents();
                Logger.Default.DebugFormat("Extract end "); 
                return synchronous ? completed : true;
            }
            catch (Exception ex) {
                // Any failure ends the load: flags are cleared, the error is logged and uploaded,
                // and false is returned.
                loadState.Loading = false;
                loadState.FramesLoaded = true;
                Logger.Default.Error(ex);
                (new ExceptionAnalyticsItem(ex)).UploadAsync();
                return false;
            }
        }
        /// <summary>
        /// Groups frames by space, keeping each space's first appearance order, and sorts each
        /// space by the configured index rule. It then numbers the whole list: Index runs from 1
        /// and SortNo from startIndex. For example, startIndex 5 with three frames gives SortNo 5,
        /// 6 and 7.
        /// </summary>
        private List<FrameBlock> SortFrame(List<FrameBlock> frameBlocksNoSort, long startIndex)
        {
            List<FrameBlock> frameBlocks = new List<FrameBlock>();
            if (frameBlocksNoSort.Count > 0) {
                Dictionary<string, List<FrameBlock>> frames = new Dictionary<string, List<FrameBlock>>();

                foreach (var item in frameBlocksNoSort) {
                    if (!frames.ContainsKey(item.Space)) {
                        frames[item.Space] = new List<FrameBlock>();
                    }

                    frames[item.Space].Add(item);
                }
                List<string> spaceOrder = new List<string>();
                foreach (var item in frameBlocksNoSort) {
                    if (!spaceOrder.Contains(item.Space)) {
                        spaceOrder.Add(item.Space);
                    }
                }
                foreach (string key in spaceOrder) {
                        var frameList = frames[key];
                        if (YCTSettings.Instance.IndexBuildRule == IndexBuildRule.LRTB) {
                            var yLines = getYLine(frameList);
                            // The key scans pairs from the end of yLines and returns the upper
                            // index of the first pair that holds the frame's rounded top and
                            // bottom. For example, with [0,100,200,300], a frame spanning 210 to
                            // 290 gets 3, and one spanning 10 to 90 gets 1. Descending order puts
                            // higher bands first, then left to right.
                            frameList = frameList.OrderByDescending(p => {
                                int band = yLines.Count - 1;
                                for (; band > 0; band -= 2) {
                                    // Adding 0.5 before the cast rounds positive coordinates to
                                    // the nearest whole unit. A frame edge at 99.6 therefore
                                    // counts as 100 and still fits a band ending at 100.
                                    if (yLines[band] >= (long)(p.FrameBounds.RightTop.Y + 0.5) && yLines[band - 1] <= (long)(p.FrameBounds.LeftBottom.Y + 0.5)) {
                                        break;
                                    }
                                }
                                return band;
                            }).ThenBy(p => (long)p.FrameBounds.LeftBottom.X).ToList();
                        } else if (YCTSettings.Instance.IndexBuildRule == IndexBuildRule.LRBT) {
                        var yLines = getYLine(frameList);

                            // Same bands, ascending, so the lowest band comes first; frames within
                            // a band run left to right by left X.
                            frameList = frameList.OrderBy(p => {
                                int band = yLines.Count - 1;
                                for (; band > 0; band -= 2) {
                                    if (yLines[band] >= (long)(p.FrameBounds.RightTop.Y + 0.5) && yLines[band - 1] <= (long)(p.FrameBounds.LeftBottom.Y + 0.5)) {
                                        break;
                                    }
                                }
                                return band;
                            }).ThenBy(p => (long)p.FrameBounds.LeftBottom.X).ToList();
                        } else if (YCTSettings.Instance.IndexBuildRule == IndexBuildRule.TBLR) {
                        var xLines = getXLine(frameList);

                            // Column bands along X, ascending, so the leftmost column comes first.
                            // Within a column, frames run from the highest top Y downward.
                            frameList = frameList.OrderBy(p => {
                                int band = xLines.Count - 1;
                                for (; band > 0; band -= 2) {
                                    if (xLines[band] >= (long)(p.FrameBounds.RightTop.X + 0.5) && xLines[band - 1] <= (long)(p.FrameBounds.LeftBottom.X + 0.5)) {
                                        break;
                                    }
                                }
                                return band;
                            }).ThenByDescending(p => (long)p.FrameBounds.RightTop.Y).ToList();
                        } else if (YCTSettings.Instance.IndexBuildRule == IndexBuildRule.BTLR) {
                        var xLines = getXLine(frameList);

                            // Same column bands as TBLR, but within a column frames run from the
                            // lowest bottom Y upward.
                            frameList = frameList.OrderBy(p => {
                                int band = xLines.Count - 1;
                                for (; band > 0; band -= 2) {
                                    if (xLines[band] >= (long)(p.FrameBounds.RightTop.X + 0.5) && xLines[band - 1] <= (long)(p.FrameBounds.LeftBottom.X + 0.5)) {
                                        break;
                                    }
                                }
                                return band;
                            }).ThenBy(p => (long)p.FrameBounds.LeftBottom.Y).ToList();
                        } else {
                            try {
                                // Otherwise frames are ordered by Number with natural ordering. If
                                // that comparer throws, the default string ordering of Number is
                                // used instead.
                                frameList = frameList.OrderBy(p => p.Number, NaturalOrderComparer.Instance).ToList();
                            }
                            catch {
                                frameList = frameList.OrderBy(p => p.Number).ToList();
                            }
                        }
                        frameBlocks.AddRange(frameList);
                }

                // Numbering runs across all spaces in order, so the second space continues where
                // the first one ended.
                for (int i = 0; i < frameBlocks.Count; i++) {
                        frameBlocks[i].Index = i + 1;
                    frameBlocks[i].SortNo = startIndex + i;
                }
            }

            return frameBlocks;
        }

        #endregion

    }
}
