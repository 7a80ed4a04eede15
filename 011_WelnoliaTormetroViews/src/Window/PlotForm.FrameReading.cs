/*
 * Reads frame blocks from `_database` for the plot form and keeps the progress counters of the
 * current print file up to date while they are read. The two progress handlers add per-space
 * counts into counters that `ExtractFramesCore` resets at the start of each extraction.
 * `ExtractFramesCore` chooses what to extract by mode and sorts the result per space with
 * `SortFrame`, which uses `getYLine` to group frames into horizontal bands. It then hands a UI
 * step to `SafeInvoke` or `SafeBeginInvoke`; that step merges or replaces `_frameBlocks` and calls
 * `RefreshDataSource`, which applies the saved grid sort column before `SetDataSource`.
 * `loadState` is marked not loading and frames loaded on stop, on error and when the UI step
 * finishes, unless a newer `_loadState` has replaced it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Service;
using Welnolia.Tormetro.DotNetPart;
using Welnolia.Tormetro.DotNetPart.Linq;
using Welnolia.Tormetro.Views.Controls;
using Welnolia.Tormetro.Views.Commands;
using Welnolia.Tormetro.Views.Properties;

namespace Welnolia.Tormetro.Views.Window
{
    internal partial class PlotForm : FormBase
    {
        /// <summary>
        /// 批量识别图框时的实时进度回调
        /// 更新文件列表、图签区文件数，并刷新UI
        /// </summary>
        private void HandleBatchReadFrameProgress(FrameReadProgressEventArgs args)
        {
            // Without a current print file there is no row to count into, so the event is ignored.
            if (_currentPrintFile == null)
                return;

            // A space change folds the last count of the finished space into the running total.
            // For example, space A reports `ReadedCount` 3 and then 5, so the current-space count
            // is 5. The change makes the total 0+5=5 and resets the current count to 0. If space B
            // then reads 2, `FrameTotal` shows 5+2=7.
            if (args.IsSpaceChange)
            {
                labFilePrintTotal.Text = string.Format("正在识别图名图号：{0} 空间：{1}({2}/{3})", _currentPrintFile.FileName,args.CurrentSpaceName,args.CurrentIndex,args.Total);
                _frameTotalCount += _frameCurrentSpaceCount;
                _currentPrintFile.FrameTotal = _frameTotalCount;
                _frameCurrentSpaceCount = 0;
            }
            else
            {
                // This overwrites rather than adds, so `ReadedCount` is taken as the running count
                // within the current space.
                _frameCurrentSpaceCount = args.ReadedCount;
                // 更新进度条
                progressFilePrint.Maximum = Math.Max(1, args.Total);
                progressFilePrint.Minimum = 0;
                // `Maximum` is at least 1, so a `Total` of 0 still gives a valid range. `Value` is
                // clamped to `Total`, so an index past the end cannot go above `Maximum`, which
                // the progress bar rejects. The percentage below uses 0 when `Total` is 0 to avoid
                // dividing by zero.
                progressFilePrint.Value = Math.Min(args.CurrentIndex, args.Total);


                // 更新标签文本
                labFilePrint.Text =
                    string.Format(Properties.Resources.frameReadProgressFormat,
                                  args.Total == 0 ? 0 : (double)args.CurrentIndex / (double)args.Total,args.ReadedCount,_frameTotalCount + args.ReadedCount ); // 已识别数量


                // 实时更新文件中图框数量统计
                _currentPrintFile.FrameTotal = _frameTotalCount + args.ReadedCount;
            }
            //刷新DataGridView
            dataGridView_file.DataSource = _dwgFilePrintInfos;
            // The same list is bound again and the columns are resized so the changed count for
            // this file shows in the file grid.
            dataGridView_file.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            dataGridView_file.Refresh();
        }
        /// <summary>
        /// Works the same way as the batch handler above, but for smart frame reading. It uses its
        /// own pair of counters and writes them to `Total` instead of `FrameTotal`, while sharing
        /// the same progress bar and labels. If both kinds of reading report at once, the controls
        /// show whichever event came last.
        /// </summary>
        private void HandleBatchSmartReadFrameProgress(FrameReadProgressEventArgs args)
        {
            if (_currentPrintFile == null)
                return;

            if (args.IsSpaceChange)
            {
                labFilePrintTotal.Text = string.Format("正在识别图框：{0} 空间：{1}({2}/{3})", _currentPrintFile.FileName, args.CurrentSpaceName, args.CurrentIndex, args.Total);
                // The finished space's count is added to the smart total before it is reset, so
                // counts from earlier spaces are kept.
                _smartFrameTotalCount += _smartFrameCurrentSpaceCount;
                _currentPrintFile.Total = _smartFrameTotalCount;
                _smartFrameCurrentSpaceCount = 0;
            }
            else
            {
                _smartFrameCurrentSpaceCount = args.ReadedCount;
                // 更新进度条
                progressFilePrint.Maximum = Math.Max(1, args.Total);
                progressFilePrint.Minimum = 0;
                progressFilePrint.Value = Math.Min(args.CurrentIndex, args.Total);


                // 更新标签文本
                labFilePrint.Text =
                    string.Format(Properties.Resources.frameReadProgressFormat,
                                  args.Total == 0 ? 0 : (double)args.CurrentIndex / (double)args.Total,args.ReadedCount,_smartFrameTotalCount + args.ReadedCount); // 已识别数量

                // 实时更新文件中图框数量统计
                _currentPrintFile.Total = _smartFrameTotalCount + args.ReadedCount;
            }
            //刷新DataGridView
            dataGridView_file.DataSource = _dwgFilePrintInfos;
            dataGridView_file.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            dataGridView_file.Refresh();
        }

        /// <summary>
        /// 抽取图框并刷新数据源
        /// </summary>
        /// <param name="context">异步上下文</param>
        private void ExtractFrames(AsyncContext context, int mode, List<FrameBlock> currentFrameBlocks, List<FrameBlock> selectedFrameBlocks, FrameLoadState loadState, long startIndex)
        {
            // Runs the extraction without an explicit source and without waiting for the UI step,
            // and ignores the result.
            ExtractFramesCore(context, mode, currentFrameBlocks, selectedFrameBlocks, loadState, startIndex, null);
        }

        /// <summary>
        /// Returns false when stopped before the UI step or when an exception is caught. In
        /// asynchronous use it returns true once the UI step is scheduled, even if that step later
        /// finds the load stale. With `synchronous` set, it returns the captured `completed` flag,
        /// which becomes true only when the UI step ran its merge and refresh without throwing.
        /// </summary>
        private bool ExtractFramesCore(AsyncContext context, int mode, List<FrameBlock> currentFrameBlocks, List<FrameBlock> selectedFrameBlocks, FrameLoadState loadState, long startIndex, IEnumerable<FrameBlock> sourceFrameBlocks, bool synchronous = false)
        {
            bool completed = false;
            try
            {
                // A stop requested before any work still marks the load as finished, so nothing
                // waiting on `loadState` stays in the loading state.
                if (context.NeedStop)
                {
                    loadState.Loading = false;
                    loadState.FramesLoaded = true;
                    return false;
                }

                // The progress handlers add into these counters, so they start from zero for every
                // extraction.
                _smartFrameTotalCount = 0;
                _smartFrameCurrentSpaceCount = 0;
                _frameTotalCount = 0;
                _frameCurrentSpaceCount = 0;

                Welnolia.Tormetro.Core.Geometry.Rectangle currentViewBounds = null;
                List<FrameBlock> frameBlocks = new List<FrameBlock>();

                IEnumerable<FrameBlock> extractedFrames = null;
                Stopwatch stopwatch = Stopwatch.StartNew();
                // An explicit source wins over every mode. Otherwise mode 2 reads the current
                // view, mode 1 reads the selected frames, and any other case reads all frames.
                if (sourceFrameBlocks != null)
                {
                    extractedFrames = sourceFrameBlocks;
                }
                else if (mode == 2 && currentFrameBlocks != null)
                {
                    // Both branches extract every frame of the current space; the view bounds are
                    // only used later to filter in the UI step. When no bounds are available, mode
                    // becomes 0. That skips the bounds filter, which would dereference null, and
                    // the space's frames replace `_frameBlocks` instead of being merged.
                    currentViewBounds = _database.GetCurrentViewBounds();
                    if (currentViewBounds == null)
                    {
                        // 无法获取视图范围则退回当前空间
                        mode = 0;
                        extractedFrames = _database.ExtractFrameBlocks(new List<string> { _database.GetCurrentSpaceName() }, FrameCollection.Instance,context, OnFrameReadProgress);
                    }
                    else
                    {
                        extractedFrames = _database.ExtractFrameBlocks(new List<string> { _database.GetCurrentSpaceName() }, FrameCollection.Instance,context, OnFrameReadProgress);
                    }
                }
                else if (mode == 1 && currentFrameBlocks != null && selectedFrameBlocks != null)
                {

                    // Groups the selected frames' `ObjectID` values by space name. For example,
                    // frames (Model,11), (Layout1,7) and (Model,12) give {Model:[11,12],
                    // Layout1:[7]}.
                    Dictionary<string, List<long>> spaceFrames = new Dictionary<string, List<long>>();
                    foreach (FrameBlock f in selectedFrameBlocks)
                    {
                        if (!spaceFrames.ContainsKey(f.Space))
                            spaceFrames.Add(f.Space, new List<long>());
                        spaceFrames[f.Space].Add(f.ObjectID);
                    }
                    extractedFrames = _database.ExtractFrameBlocks(FrameCollection.Instance,spaceFrames, context, OnFrameReadProgress);
                }
                else
                {
                    // Used for mode 0, for unknown modes, and when mode 1 or 2 is missing the
                    // lists it needs.
                    extractedFrames = _database.ExtractFrameBlocks(FrameCollection.Instance,context, OnFrameReadProgress);
                }

                // A null result from extraction leaves an empty list, which `SortFrame` returns
                // unchanged.
                if (extractedFrames != null)
                {
                    frameBlocks.AddRange(extractedFrames);
                }
                stopwatch.Stop();
                Logger.Default.DebugFormat("Time for Extract frames: {0} ", stopwatch.Elapsed.TotalSeconds);
                // Extraction may take long, so a stop is checked again before the sort and once
                // more after it.
                if (context.NeedStop)
                {
                    loadState.Loading = false;
                    loadState.FramesLoaded = true;
                    return false;
                }

                // Besides ordering, `SortFrame` writes `Index` and `SortNo` on every frame, so the
                // sorted list replaces the unsorted one.
                frameBlocks = SortFrame(frameBlocks, startIndex);
                if (context.NeedStop)
                {
                    loadState.Loading = false;
                    loadState.FramesLoaded = true;
                    return false;
                }

                Logger.Default.DebugFormat("SortFrame end ");

                // `frameBlocks`, `mode`, `currentViewBounds` and `completed` are captured by this
                // delegate, so the changes made before it runs are the ones it sees.
                MethodInvoker showInvoker = () =>
                {
                    // When a newer load has replaced `_loadState`, these results are dropped and
                    // this old `loadState` is left as it is.
                    if (!ReferenceEquals(loadState, _loadState))
                    {
                        return;
                    }

                    Logger.Default.DebugFormat("show data begin");

                    if (context.NeedStop)
                    {
                        loadState.Loading = false;
                        loadState.FramesLoaded = true;
                        return;
                    }

                    try
                    {
                        // In modes 1 and 2 with a current list, the new frames are merged into
                        // that list. The list is assigned to `_frameBlocks`, so the caller's list
                        // itself is changed.
                        if (mode == 1 || mode == 2)
                        {
                            if (currentFrameBlocks != null)
                            {
                                frameBlocks = RefreshOutFileNameByFormat(frameBlocks);

                                if (mode == 2)
                                {
                                    // Keeps only frames whose bounds lie inside the view bounds
                                    // taken before extraction.
                                    frameBlocks = frameBlocks.Where(f => currentViewBounds.Contains(f.FrameBounds)).ToList();
                                }
                                _frameBlocks = currentFrameBlocks;
                                // 使用ObjectID（FrameBlock的唯一标识）进行比较，而不是对象引用
                                if (frameBlocks.Count > 0)
                                {
                                    // Maps each `ObjectID` to its position in the existing list.
                                    // If an ID appears twice, the later position wins.
                                    Dictionary<long, int> objectIdToIndex = new Dictionary<long, int>();
                                    for (int i = 0; i < _frameBlocks.Count; i++)
                                    {
                                        objectIdToIndex[_frameBlocks[i].ObjectID] = i;
                                    }

                                    foreach (var frameBlock in frameBlocks)
                                    {
                                        if (objectIdToIndex.ContainsKey(frameBlock.ObjectID))
                                        {
                                            // A frame that already exists is replaced in place and
                                            // keeps its row position; frames not seen before are
                                            // appended at the end.
                                            _frameBlocks[objectIdToIndex[frameBlock.ObjectID]] = frameBlock;
                                        }
                                        else
                                        {
                                            _frameBlocks.Add(frameBlock);
                                        }
                                    }
                                }

                            }
                            else
                            {

                                // Without a current list there is nothing to merge into, so the
                                // read frames become the whole list.
                                _frameBlocks = RefreshOutFileNameByFormat(frameBlocks);
                            }
                        }
                        else
                        {
                            _frameBlocks = RefreshOutFileNameByFormat(frameBlocks);
                        }

                        Logger.Default.DebugFormat("show data end");
                        RefreshDataSource();

                        Logger.Default.DebugFormat("refresh data source");

                        // While `_printPath` is set, the progress display stays visible.
                        if (!_printPath)
                        {
                            SetProgressVisible(false);
                        }
                    }
                    finally
                    {
                        // Runs even if the refresh throws, so the load is always marked finished
                        // and the grid is redrawn. An exception skips `completed = true`, so a
                        // synchronous call then returns false.
                        loadState.Loading = false;
                        loadState.FramesLoaded = true;

                        dataGridView_paper.Refresh();
                        RefreshPrintOrderLabels();
                    }
                    completed = true;
                };

                if (synchronous)
                {
                    // The synchronous path lets the caller learn whether the UI step completed.
                    // The asynchronous path only queues the step.
                    SafeInvoke(showInvoker);
                }
                else
                {
                    SafeBeginInvoke(showInvoker);
                }
                // Pumps pending window messages so a queued UI step or progress update can be
                // processed.
                Application.DoEvents();
                Logger.Default.DebugFormat("Extract end ");
                return synchronous ? completed : true;
            }
            catch (Exception ex)
            {
                // Errors from choosing the source, extracting or sorting are logged and uploaded,
                // the load is marked finished, and the method returns false.
                loadState.Loading = false;
                loadState.FramesLoaded = true;
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
                return false;
            }
        }




        /// <summary>
        /// 图框排序
        /// </summary>
        private List<FrameBlock> SortFrame(List<FrameBlock> frameBlocksNoSort, long startIndex)
        {
            // Frames are grouped by `Space`, each group is ordered by the `IndexBuildRule`
            // setting, and the groups are joined in the order their spaces first appear. An empty
            // input returns an empty list.
            List<FrameBlock> frameBlocks = new List<FrameBlock>();
            if (frameBlocksNoSort.Count > 0)
            {
                Dictionary<string, List<FrameBlock>> spaceFrameBlock = new Dictionary<string, List<FrameBlock>>();
                foreach (var frameBlock in frameBlocksNoSort)
                {
                    if (!spaceFrameBlock.ContainsKey(frameBlock.Space))
                    {
                        spaceFrameBlock[frameBlock.Space] = new List<FrameBlock>();
                    }

                    spaceFrameBlock[frameBlock.Space].Add(frameBlock);
                }

                // The space order comes from the first appearance in the input, so the output does
                // not depend on dictionary order.
                List<string> spaceNames = new List<string>();
                foreach (var frameBlock in frameBlocksNoSort)
                {
                    if (!spaceNames.Contains(frameBlock.Space))
                    { spaceNames.Add(frameBlock.Space); }
                }

                foreach (var spaceName in spaceNames)
                {
                    List<FrameBlock> sorted = spaceFrameBlock[spaceName];
                    // 从左到右保存索引
                    if (YCTSettings.Instance.IndexBuildRule == IndexBuildRule.LEFT_TO_RIGHT_BOTTOM_TO_TOP)// 左下角从左到右保存索引
                    {
                        // `yList` holds [bottom, top] pairs of bands, ordered upward. The key
                        // searches from the highest pair down and stops at the first band that
                        // contains the frame's rounded top and bottom. It returns that band's top
                        // index (1, 3, 5, ...), or -1 when no band matches. With `yList`
                        // [0,100,150,300], a frame from 160 to 290 gets 3 and one from 10 to 90
                        // gets 1. Descending order puts the highest band first, with each band
                        // ordered by left X.
                        var yList = getYLine(sorted);
                        sorted = sorted
                            .OrderByDescending(p =>
                                {
                                    int position = -1;
                                    {
                                        position = yList.Count - 1;

                                        for (; position > 0; position -= 2)
                                        {
                                            if (yList[position] >= (long)(p.FrameBounds.RightTop.Y + 0.5) &&
                                                yList[position - 1] <= (long)(p.FrameBounds.LeftBottom.Y + 0.5))
                                                break;
                                        }
                                    }
                                    return position;
                                })
                            .ThenBy(p => (long)p.FrameBounds.LeftBottom.X)
                            .ToList();
                    }
                    else if (YCTSettings.Instance.IndexBuildRule == IndexBuildRule.LEFT_TO_RIGHT_TOP_TO_BOTTOM)
                    {// 左上角从左到右保存索引
                        // Uses the same band key as above, but in ascending order: the lowest band
                        // comes first, then left X inside each band. Frames matching no band get
                        // -1 and come before all bands.
                        var yList = getYLine(sorted);
                        sorted = sorted
                            .OrderBy(p =>
                                {
                                    int position = -1;

                                    position = yList.Count - 1;

                                    for (; position > 0; position -= 2)
                                    {
                                        if (yList[position] >= (long)(p.FrameBounds.RightTop.Y + 0.5) &&
                                            yList[position - 1] <= (long)(p.FrameBounds.LeftBottom.Y + 0.5))
                                            break;
                                    }
                                    return position;
                                })
                            .ThenBy(p => (long)p.FrameBounds.LeftBottom.X).ToList();
                    }
                    else if (YCTSettings.Instance.IndexBuildRule == IndexBuildRule.TOP_TO_BOTTOM_LEFT_TO_RIGHT)
                    {// 二号楼顺序（从上到下然后从左往右）
                        // Uses the same pair search over the list from `getXLine`, but compares
                        // the frame's X extent. Ascending order goes by the returned position, and
                        // frames inside the same position are ordered from the highest top Y down.
                        var xList = getXLine(sorted);
                        sorted = sorted
                            .OrderBy(p =>
                                {
                                    int position = xList.Count - 1;
                                    {

                                        for (; position > 0; position -= 2)
                                        {
                                            if (xList[position] >= (long)(p.FrameBounds.RightTop.X + 0.5) &&
                                                xList[position - 1] <= (long)(p.FrameBounds.LeftBottom.X + 0.5))
                                                break;
                                        }
                                    }
                                    return position;
                                })
                            .ThenByDescending(p => (long)p.FrameBounds.RightTop.Y).ToList();
                    }
                    else if (YCTSettings.Instance.IndexBuildRule == IndexBuildRule.BOTTOM_TO_TOP_LEFT_TO_RIGHT)
                    {// 一号楼顺序（从下到上然后从左往右）
                        // Uses the same X position key as the previous rule, but frames sharing a
                        // position are ordered by bottom Y going up.
                        var xList = getXLine(sorted);

                        sorted = sorted
                            .OrderBy(p =>
                                {
                                    int position = xList.Count - 1;
                                    {

                                        for (; position > 0; position -= 2)
                                        {
                                            if (xList[position] >= (long)(p.FrameBounds.RightTop.X + 0.5) &&
                                                xList[position - 1] <= (long)(p.FrameBounds.LeftBottom.X + 0.5))
                                                break;
                                        }
                                    }
                                    return position;
                                })
                            .ThenBy(p => (long)p.FrameBounds.LeftBottom.Y).ToList();
                    }
                    else
                    {
                        // 自然排序是默认处理方式
                        try
                        {
                            // `ToList` runs the sort inside the try, so an exception from
                            // `NaturalOrderComparer` is caught and the default ordering of
                            // `Number` is used instead.
                            sorted = sorted.OrderBy(p => p.Number, NaturalOrderComparer.Instance).ToList();
                        }
                        catch
                        {
                            sorted = sorted.OrderBy(p => p.Number).ToList();
                        }
                    }
                    frameBlocks.AddRange(sorted);
                }
                // Numbering runs on across all spaces: `Index` starts at 1 and `SortNo` starts at
                // `startIndex`. For three frames and a `startIndex` of 10, that gives `Index`
                // 1,2,3 and `SortNo` 10,11,12.
                for (int i = 0; i < frameBlocks.Count; ++i)
                {
                    frameBlocks[i].Index = i + 1;
                    frameBlocks[i].SortNo = startIndex + i;
                }
            }
            return frameBlocks;
        }

        /// <summary>
        /// 刷新布局列表 + 文件刷新的功能
        /// </summary>
        private void RefreshDataSource()
        {
            // The copy is sorted, so the order of `_frameBlocks` itself is not changed by the grid
            // sort.
            List<FrameBlock> newFrames = _frameBlocks.ToList();
            bool needResetIndex = false;
            // Sorting applies only when there are frames and a saved sort column has a name and an
            // order other than None. The direction itself is read from the header glyph of the
            // grid column.
            if (newFrames.Count > 0 && YCTSettings.Instance.PlotListSortColumn != null && !string.IsNullOrEmpty(YCTSettings.Instance.PlotListSortColumn.Name) && YCTSettings.Instance.PlotListSortColumn.SortOrder != SortOrder.None && newFrames != null && newFrames.Count > 0)
            {
                IOrderedEnumerable<FrameBlock> frameBlocksSort = null;
                var sortColumn = YCTSettings.Instance.PlotListSortColumn;
                // If the grid has no column with the saved name, no sort is applied and
                // `needResetIndex` stays false.
                if (dataGridView_paper.Columns.Contains(sortColumn.Name))
                {
                    // Compares the column values with `NaturalOrderComparer`. The catch builds the
                    // same ordering with the default comparer.
                    try
                    {
                        if (dataGridView_paper.Columns[sortColumn.Name].HeaderCell.SortGlyphDirection == System.Windows.Forms.SortOrder.Ascending)
                        {
                            if (frameBlocksSort == null)
                            {
                                frameBlocksSort = newFrames.OrderBy(p => GetValue(p, sortColumn.Name), NaturalOrderComparer.Instance);
                            }
                            else
                            {
                                frameBlocksSort = frameBlocksSort.OrderBy(p => GetValue(p, sortColumn.Name), NaturalOrderComparer.Instance);
                            }

                        }
                        else
                        {
                            if (frameBlocksSort == null)
                            {
                                frameBlocksSort = newFrames.OrderByDescending(p => GetValue(p, sortColumn.Name), NaturalOrderComparer.Instance);
                            }
                            else
                            {
                                frameBlocksSort = frameBlocksSort.OrderByDescending(p => GetValue(p, sortColumn.Name), NaturalOrderComparer.Instance);
                            }

                        }
                    }
                    catch
                    {
                        if (dataGridView_paper.Columns[sortColumn.Name].HeaderCell.SortGlyphDirection == System.Windows.Forms.SortOrder.Ascending)
                        {
                            if (frameBlocksSort == null)
                            {
                                frameBlocksSort = newFrames.OrderBy(p => GetValue(p, sortColumn.Name));
                            }
                            else
                            {
                                frameBlocksSort = frameBlocksSort.OrderBy(p => GetValue(p, sortColumn.Name));
                            }
                        }
                        else
                        {
                            if (frameBlocksSort == null)
                            {
                                frameBlocksSort = newFrames.OrderByDescending(p => GetValue(p, sortColumn.Name));
                            }
                            else
                            {
                                frameBlocksSort = frameBlocksSort.OrderByDescending(p => GetValue(p, sortColumn.Name));
                            }
                        }
                    }
                    // The ordering runs here, when the list is built.
                    newFrames = frameBlocksSort.ToList();
                    // Tells `SetDataSource` that the rows were reordered by the saved column.
                    needResetIndex = true;
                }
            }

            // The list is handed on whether or not it was sorted; the flag tells which.
            SetDataSource(newFrames, needResetIndex);
        }


        /// <summary>
        /// 获取这个矩形范围中的Y轴上的线条，从下到上依次是起点 终点 起点 终点
        /// </summary>
        private List<long> getYLine(List<FrameBlock> frameBlocks)
        {
            // An empty input yields no bands, and the band searches in `SortFrame` then give every
            // frame -1.
            if (frameBlocks.Count < 1)
            {
                return new List<long>();
            }
            // Each frame is keyed by its truncated bottom Y, with its rounded top Y as the value.
            // Frames with the same bottom keep the highest top. The `SortedList` yields the
            // bottoms in ascending order.
            SortedList<long, long> points = new SortedList<long, long>();
            foreach (var line in frameBlocks)
            {
                long key = (long)line.FrameBounds.LeftBottom.Y;
                long value = (long)(line.FrameBounds.RightTop.Y + 0.5);
                if (!points.ContainsKey(key))
                {
                    points.Add(key, value);
                }
                else
                {
                    long oldValue = points[key];
                    points[key] = value > oldValue ? value : oldValue;
                }
            }
            List<long> datalist = new List<long>();
            // The list starts with the lowest pair. When the loop reaches that same key again, it
            // merges into itself because its midpoint is at or below its own top.
            datalist.Add(points.First().Key);
            datalist.Add(points.First().Value);
            foreach (var key in points.Keys)
            {
                long top = datalist[datalist.Count - 1];
                // A pair joins the last band when its own midpoint is at or below the band's top,
                // or when the band's midpoint is at or above the pair's bottom. Otherwise it
                // starts a new band. With band [0,100], the pair (40,120) has midpoint 80≤100, so
                // it merges and the top becomes 120. The pair (130,200) has midpoint 165 and the
                // band's midpoint is 60, so it adds a new band [130,200].
                if ((key + (long)((points[key] - key) / 2.0 + 0.5)) <= top ||
                    (datalist[datalist.Count - 2] + (long)((datalist[datalist.Count - 1] - datalist[datalist.Count - 2]) / 2.0 +
                                                      0.5)) >= key)
                {
                    if (points[key] > top)
                    {
                        datalist[datalist.Count - 1] = points[key];
                    }
                }
                else
                {
                    datalist.Add(key);
                    datalist.Add(points[key]);
                }
            }
            // The result alternates bottom and top values with rising bottoms, which is the layout
            // the band search in `SortFrame` walks backward in steps of two.
            return datalist;
        }
    }
}
