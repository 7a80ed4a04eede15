/*
 * Finds drawing frames in the active CAD document and matches each one against the frame catalogue
 * to get a frame, a scale and a rotation. Each print-range space is visited in turn. Block
 * references and lightweight polylines are selected, external references are scanned recursively,
 * and each candidate's extent is measured and ranked. In insert mode the existing frame blocks on
 * layer "tormetro" are read first, then new frame blocks are appended and smaller ones they
 * contain are erased; read mode only builds FrameBlock records. A shared FrameBlock list and a
 * SortedList of counts keyed by frame ID are passed through every recursive call and updated in
 * place.
 */
using System;
using System.Collections.Generic;
using GrxCAD.ApplicationServices;
using GrxCAD.DatabaseServices;
using GrxCAD.Geometry;
using GrxCAD.EditorInput;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.DotNetPart.Linq;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// Apart from the database wrapper and the non-standard switch, the only state kept between
    /// calls is the cached tangent flag; everything else lives in locals and in the lists passed
    /// down through the recursion.
    /// </summary>
    internal class SmartFrame : ISmartFrame
    {
        /// <summary>
        /// Entries are "DisplayName:scale" keys built with string.Format in CanInsertFrame. A
        /// candidate that matches one gets rank 9, the lowest index assigned, so it sorts ahead of
        /// every other candidate. It is only considered when the bounds are taller than wide or a
        /// rotated source geometry is given.
        /// </summary>
        internal static string[] TOP_FRAME = new string[] { "A4:100" };
        /// <summary>
        /// Scales in this list get rank 11, which places them right after TOP_FRAME matches and
        /// ahead of the exact-size rank 10000.
        /// </summary>
        internal static int[] LEVEL1_SCALE = new int[] { 1, 2, 5, 10, 20, 30, 50, 100, 150, 200, 500, 1000, 2000 };
        /// <summary>
        /// Scales in this list get rank 10002, behind exact-size matches (10000) but ahead of every
        /// rank derived from divisibility in the FrameScaleMode branch.
        /// </summary>
        internal static int[] LEVEL2_SCALE = new int[] { 3, 4, 6, 15, 25, 40, 60, 80, 250, 300, 400, 600, 5000, 10000, 20000, 50000, 100000, 200000 };

        /// <summary>
        /// Used to switch spaces, list the print-range spaces and select title texts; exposed
        /// read-only through Database.
        /// </summary>
        private IDatabase _database = new DwgDatabase();

        /// <summary>
        /// Ranking record for one catalogue frame. Index orders the candidates, lowest first, and a
        /// negative Index marks a candidate that is filtered out. Bounds and Rotation are kept so
        /// GetStardandFrame can read the size text inside the candidate's area.
        /// </summary>
        private class SortFrame
        {
            /// <summary>
            /// Not readonly because it is set through an object initializer after construction.
            /// Only CanInsertFrame sets and reads it; CanInsertNonStandardFrame leaves it unset.
            /// </summary>
            public FrameDimensionMatch Dimensions;
            public readonly double Index;
            public readonly double Scale;
            public readonly Rectangle Bounds;
            public readonly Frame Frame;
            public readonly Rotation Rotation;

            public SortFrame(double index, double scale, Rotation rotation, Rectangle bounds, Frame frame)
            {
                Index = index;
                Scale = scale;
                Rotation = rotation;
                Bounds = bounds;
                Frame = frame;
            }
        }

        /// <summary>
        /// Takes the non-standard recognition switch from the current settings at construction
        /// time; later changes to the setting only apply through the RecognizeNonStandard setter.
        /// </summary>
        public SmartFrame() : this(YCTSettings.Instance.EnabledSmartInsertNonStandardFrame)
        {

        }

        /// <param name="recognizeNonStandard">智能插入时是否识别非标准图幅</param>
        public SmartFrame(bool recognizeNonStandard)
        {
            // Decides whether SmartReadOrInsertFrameInternal runs the second, non-standard pass
            // over the same selection.
            RecognizeNonStandard = recognizeNonStandard;
        }

        /// <summary>
        /// Null means the install check has not run yet. Both public entry points reset it to null,
        /// so each run queries TangentFrameSizes at most once.
        /// </summary>
        private bool? _tangentInstalled;

        /// <summary>
        /// The value passed as the tangent-alias flag to FrameDimensionCompatibility.Check. It is
        /// true whenever SmartFrameEnableWucha is on; otherwise it is the cached result of the
        /// install check.
        /// </summary>
        private bool TangentAliasesEnabled
        {
            get
            {
                // With the tolerance setting on, the install check is skipped entirely and the
                // cache stays null.
                if (YCTSettings.Instance.SmartFrameEnableWucha)
                {
                    return true;
                }
                if (!_tangentInstalled.HasValue)
                {
                    _tangentInstalled = TangentFrameSizes.IsInstalled();
                }
                return _tangentInstalled.Value;
            }
        }

        public bool RecognizeNonStandard { get; set; }

        public IDatabase Database
        {
            get
            {
                return _database;
            }
        }

        /// <summary>
        /// Returns the number of frames per frame ID over all spaces. If committedCounts is given,
        /// that same instance is cleared and refilled as each space publishes, so a caller holding
        /// it sees partial totals even when a later space throws.
        /// </summary>
        public SortedList<decimal, int> SmartInsertFrame(FrameReadProgress onFrameReadProgress, SortedList<decimal, int> committedCounts = null)
        {
            // Clearing the cache makes the install check run again in this run.
            _tangentInstalled = null;
            SortedList<decimal, int> res = null;
            // When the caller is not on the CAD thread, the work runs through GcadHelper.Invoke
            // and the lambda stores the result in res. Both paths run the same internal method.
            if (GcadHelper.NeedInvoke)
            {
                GcadHelper.Invoke(() => { res = SmartInsertFrameInternal(onFrameReadProgress, committedCounts); });
            }
            else
            {
                res = SmartInsertFrameInternal(onFrameReadProgress, committedCounts);
            }
            return res;
        }

        public List<FrameBlock> SmartReadFrameBlocks(FrameReadProgress onFrameReadProgress)
        {
            // Same cache reset and thread marshalling as SmartInsertFrame, but in read-only mode.
            _tangentInstalled = null;
            List<FrameBlock> res = null;
            if (GcadHelper.NeedInvoke)
            {
                GcadHelper.Invoke(() => { res = SmartReadFrameBlocksInternal(onFrameReadProgress); });
            }
            else
            {
                res = SmartReadFrameBlocksInternal(onFrameReadProgress);
            }
            // A null result from the marshalled path becomes an empty list, so callers never get
            // null.
            return res ?? new List<FrameBlock>();
        }

        public void Print()
        {           
            // Queues the command string on the active document's command line and returns without
            // waiting for it to run.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute("YCT_PLDY\n", false, false, false);            
        }

        /// <summary>
        /// 智能插入图幅
        /// </summary>
        private SortedList<decimal, int> SmartInsertFrameInternal(FrameReadProgress frameReadProgress, SortedList<decimal, int> committedCounts)
        {
            // The active document and its space are captured so the finally block can restore the
            // space and check that nothing changed.
            var doc = Application.DocumentManager.MdiActiveDocument;
            // In model space (TileMode) the id is "Model"; otherwise it is the current layout
            // name. The same expression is evaluated after the restore for comparison.
            string spaceId = doc.Database.TileMode ? "Model" : LayoutManager.Current.CurrentLayout;
            // A supplied dictionary is reused but emptied first, so counts from any earlier run
            // are discarded.
            SortedList<decimal, int> result = committedCounts ?? new SortedList<decimal, int>();
            result.Clear();

            try
            {
                List<string> spaceList = _database.GetPrintRangeSpaceNames();
                int count = 0;
                foreach (var spaceName in spaceList)
                {
                    count++;
                    // Outer progress reports one step per space. These arguments go straight to
                    // the caller's callback, not through the stage wrapper built per space.
                    frameReadProgress?.Invoke(new FrameReadProgressEventArgs(spaceName, spaceList.Count, count));

                    // Snapshot of the totals from the spaces already done. Each publish from the
                    // current space rebuilds result as snapshot plus current-space counts, so
                    // repeated publishes do not double count. Example: snapshot {A1:2}; the space
                    // publishes {A1:1} after reading, then {A1:3} after matching; result becomes
                    // {A1:3}, then {A1:5}.
                    SortedList<decimal, int> previousSpaces = new SortedList<decimal, int>(result);
                    // The return value is ignored; totals only reach result through the publish
                    // callback, which also runs from finally blocks when matching throws.
                    SmartInsertFrameInternal(frameReadProgress, spaceName, counts =>
                    {
                        result.Clear();
                        foreach (var previous in previousSpaces)
                        {
                            result.Add(previous.Key, previous.Value);
                        }

                        foreach (var current in counts)
                        {
                            // A key missing from the snapshot starts at 0, so frame IDs first seen
                            // in this space are added.
                            result[current.Key] = (result.ContainsKey(current.Key) ? result[current.Key] : 0) + current.Value;
                        }
                    });
                }
            }
            finally
            {
                // The restore runs even when the loop threw. Any failure here, including the
                // mismatch check below, is rethrown as RecognitionSpaceRestoreException, which
                // replaces an exception already propagating from the try block.
                try
                {
                    _database.SwitchToSpaceAndZoomAll(spaceId);
                    // 2026-07-09 QA: 恢复失败不能吞掉，调用方需阻止打印。
                    string restoredSpaceId = doc.Database.TileMode ? "Model" : LayoutManager.Current.CurrentLayout;
                    // Compares by reference whether the same document is still active, and
                    // compares the space id with the one captured before the loop.
                    if (doc != Application.DocumentManager.MdiActiveDocument || restoredSpaceId != spaceId)
                        throw new InvalidOperationException("识图前后的活动文档或布局不一致。");
                }
                catch (Exception ex)
                {
                    throw new RecognitionSpaceRestoreException(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Read-only counterpart of the insert loop. It collects the FrameBlock records from every
        /// print-range space into one list and switches back to the starting space afterwards,
        /// without the document check or exception wrapping used in insert mode.
        /// </summary>
        private List<FrameBlock> SmartReadFrameBlocksInternal(FrameReadProgress frameReadProgress)
        {

            string spaceName = _database.GetCurrentSpaceName();
            List<FrameBlock> frameBlocks = new List<FrameBlock>();
            try
            {
                List<string> spaceList = _database.GetPrintRangeSpaceNames();
                int count = 0;
                foreach (var itemSpaceName in spaceList)
                {
                    count++;
                    frameReadProgress?.Invoke(new FrameReadProgressEventArgs(itemSpaceName, spaceList.Count, count));
                    List<FrameBlock> result;
                    // insertEntities is false, so no blocks are appended, and the per-space counts
                    // returned here are discarded.
                    SmartReadOrInsertFrameInternal(frameReadProgress, itemSpaceName, false, out result);
                    frameBlocks.AddRange(result);
                }
            }
            finally
            {
                _database.SwitchToSpaceAndZoomAll(spaceName);
            }

            return frameBlocks;
        }

        /// <summary>
        /// Insert-mode wrapper that drops the FrameBlock list and forwards the publish callback.
        /// </summary>
        private SortedList<decimal, int> SmartInsertFrameInternal(FrameReadProgress frameReadProgress, string spaceName, Action<SortedList<decimal, int>> publishCounts)
        {
            List<FrameBlock> frameBlocks;
            return SmartReadOrInsertFrameInternal(frameReadProgress, spaceName, true, out frameBlocks, publishCounts);
        }

        /// <summary>
        /// Per-space worker for both modes. It switches to the space, reads the existing frames in
        /// insert mode, selects candidate entities, and runs a standard pass followed by an
        /// optional non-standard pass. Both passes share one transaction, one frameBlocks list and
        /// one counts list. The returned counts and the out frameBlocks cover only this space.
        /// </summary>
        private SortedList<decimal, int> SmartReadOrInsertFrameInternal(FrameReadProgress frameReadProgress, string spaceName, bool insertEntities, out List<FrameBlock> frameBlocks, Action<SortedList<decimal, int>> publishCounts = null)
        {
            // A null or empty name leaves the current space as it is and skips the switch and
            // zoom.
            if (!string.IsNullOrEmpty(spaceName))
            {
                Logger.Default.Debug("Begin to smart insert frame, spaceName:" + spaceName);
                _database.SwitchToSpaceAndZoomAll(spaceName);
            }
            else
            {
                Logger.Default.Debug("Begin to smart insert frame.");
            }

            // The wrapper below captures this local, so later assignments to stage change what
            // every following progress report shows.
            string stage = "读取已有图幅";
            if (frameReadProgress != null)
            {
                var observer = frameReadProgress;
                // Each report is stamped with the current stage. It is marked indeterminate for
                // every stage after the first, and StageTotal is half of Total during the read
                // stage and 0 otherwise.
                frameReadProgress = new FrameReadProgress(args =>
                {
                    args.Stage = stage;
                    args.IsIndeterminate = stage != "读取已有图幅";
                    args.StageTotal = args.IsIndeterminate ? 0 : args.Total / 2;
                    observer(args);
                });
            }

            double minChangkuanbi;
            double maxChangkuanbi;
            double minChangkuan;
            // Bounds for the short-to-long side ratio and for the minimum short side, read once
            // per space from the frame catalogue and passed to every candidate check.
            FrameCollection.Instance.GetChangkuanbi(out minChangkuanbi, out maxChangkuanbi, out minChangkuan);

            // Counts for this space only; the caller merges them with the other spaces through
            // publishCounts.
            SortedList<decimal, int> res = new SortedList<decimal, int>();

            int totle = 0;
            // Only insert mode reads the frames already on layer "tormetro". Read mode starts with
            // an empty list, so the overlap checks only see frames found during this pass.
            frameBlocks = insertEntities ? GetFrameBlocks(frameReadProgress, minChangkuanbi, maxChangkuanbi, (int)minChangkuan, out totle, res, publishCounts) : new List<FrameBlock>();

            stage = "匹配图框";
            // An empty SmartFrameLayer means no layer restriction. Otherwise the names are
            // lowercased and split on '|' with empty parts dropped, so "Frame||TK" gives ["frame",
            // "tk"]. The same list is compared case-insensitively against each entity's layer
            // further down.
            var layers = string.IsNullOrEmpty(YCTSettings.Instance.SmartFrameLayer) ? new string[0] : YCTSettings.Instance.SmartFrameLayer.ToLower().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            // totle is the number of objects selected on layer "tormetro" (0 in read mode). Both
            // progress counters start from it so the matching stage continues the read stage's
            // numbering.
            int readCount = totle;
            int doEventIndex = totle;
            // Starts at the number of frames already known and grows as external reference scans
            // add candidates.
            int totleCount = frameBlocks.Count;
            int isSmartReadCount = 0;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            // The document stays locked for both passes and the final commit.
            using (var l = doc.LockDocument())
            {
                Editor ed = doc.Editor;
                Database db = doc.Database;

                List<TypedValue> filterValues = new List<TypedValue>();
                // The filter is built as: an OR over the enabled entity types, AND an OR over the
                // configured layers if any, AND visibility 0. Proxy entities are not selected at
                // this level; the proxy branch is only reached through ids collected inside
                // external references.
                filterValues.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                if (YCTSettings.Instance.SmartFrameEnableBlock)
                {
                    filterValues.Add(new TypedValue((int)DxfCode.Start, "INSERT"));
                }
                if (YCTSettings.Instance.SmartFrameEnablePolyline)
                {
                    filterValues.Add(new TypedValue((int)DxfCode.Start, "LWPOLYLINE"));
                }
                filterValues.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                if (layers.Length > 0)
                {
                    filterValues.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                    foreach (string layer in layers)
                    {
                        // Names are escaped before going into the filter because layer names are
                        // matched as patterns there.
                        filterValues.Add(new TypedValue((int)DxfCode.LayerName, DwgHelper.EscapeLayerName(layer)));
                    }
                    filterValues.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                }

                filterValues.Add(new TypedValue((int)DxfCode.Visibility, 0));
                SelectionFilter selFilter = new SelectionFilter(filterValues.ToArray());
                PromptSelectionResult selRes = ed.SelectAll(selFilter);

                // With no selection, nothing is published here; counts from GetFrameBlocks were
                // already published by that method.
                if (selRes.Status == PromptStatus.OK)
                {
                    // One transaction covers both passes. It is committed and the counts are
                    // published in finally, so frames inserted before an exception are kept and
                    // reported.
                    using (Transaction tran = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            bool stmartInsertNonStandardFrame = RecognizeNonStandard;
                            // Progress is pre-set to the expected final position: existing frames
                            // plus one step per selected object, or two steps with the
                            // non-standard pass. Example: 5 existing, 40 selected, non-standard on
                            // gives 5 + 80 = 85.
                            doEventIndex = readCount + selRes.Value.Count * (stmartInsertNonStandardFrame ? 2 : 1);
                            frameReadProgress?.Invoke(new FrameReadProgressEventArgs(doEventIndex, readCount, totleCount));
                            foreach (SelectedObject item in selRes.Value)
                            {
                                readCount++;
                                try
                                {
                                    // Selected entities owned by a block other than the current
                                    // space are skipped.
                                    if (tran.GetObject(item.ObjectId, OpenMode.ForRead).OwnerId != db.CurrentSpaceId)
                                    {
                                        continue;
                                    }
                                    // Each top-level entity starts with an empty parent chain; the
                                    // final false marks the standard pass.
                                    SmartInsertFrameInternal(frameReadProgress, db, tran, item.ObjectId, new List<BlockReference>(), layers, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref doEventIndex, ref readCount, ref totleCount, ref isSmartReadCount, insertEntities, false);
                                }
                                catch (Exception ex)
                                {
                                    // Cancellation always propagates. In read mode every other
                                    // error propagates too. In insert mode the error is logged,
                                    // uploaded, and the loop moves on to the next entity.
                                    if (ex is OperationCanceledException) throw;
                                    if (!insertEntities) throw;
                                    Logger.Default.Error("SmartInsertFrameInternal", ex);
                                    new ExceptionAnalyticsItem(ex).UploadAsync();
                                }
                                finally
                                {
                                    frameReadProgress?.Invoke(new FrameReadProgressEventArgs(doEventIndex, readCount, totleCount));
                                    // Messages are pumped on every tenth count, and only when
                                    // someone observes progress. readCount also rises and falls
                                    // inside TryInsertFrame, so the exact entities at which this
                                    // fires vary.
                                    if (frameReadProgress != null && readCount % 10 == 0)
                                        System.Windows.Forms.Application.DoEvents();
                                }
                            }

                            // The second pass runs over the same selection after every standard
                            // match is already in frameBlocks. The overlap checks in
                            // TryInsertFrame therefore see the standard frames, and their largest
                            // scale sets the minimum non-standard scale.
                            if (stmartInsertNonStandardFrame)
                            {
                                stage = "非标补充";
                                Logger.Default.Info("SmartInsertNonStandardFrame Start");
                                frameReadProgress?.Invoke(new FrameReadProgressEventArgs(doEventIndex, readCount, totleCount));
                                foreach (SelectedObject item in selRes.Value)
                                {
                                    readCount++;
                                    try
                                    {
                                        if (tran.GetObject(item.ObjectId, OpenMode.ForRead).OwnerId != db.CurrentSpaceId)
                                        {
                                            continue;
                                        }

                                        // The final true selects the non-standard pass: a relaxed
                                        // short-side minimum, no upper ratio bound, and
                                        // CanInsertNonStandardFrame instead of CanInsertFrame.
                                        SmartInsertFrameInternal(frameReadProgress, db, tran, item.ObjectId, new List<BlockReference>(), layers, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref doEventIndex, ref readCount, ref totleCount, ref isSmartReadCount, insertEntities, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (ex is OperationCanceledException) throw;
                                        if (!insertEntities) throw;
                                        Logger.Default.Error("SmartInsertNonStandardFrameInternal", ex);
                                        new ExceptionAnalyticsItem(ex).UploadAsync();
                                    }
                                    finally
                                    {
                                        frameReadProgress?.Invoke(new FrameReadProgressEventArgs(doEventIndex, readCount, totleCount));
                                        if (frameReadProgress != null && readCount % 10 == 0)
                                            System.Windows.Forms.Application.DoEvents();
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Commit and publish run even after a rethrown error, so the caller's
                            // totals match what was written to the drawing.
                            tran.Commit();
                            publishCounts?.Invoke(res);
                        }
                    }
                }
            }

            Logger.Default.Debug("End to smart insert frame.");

            return res;
        }

        /// <summary>
        /// Opens the external reference's block table record, pushes the reference onto the parent
        /// chain, and collects candidate ids without opening them. Each candidate is then passed
        /// back to SmartInsertFrameInternal with the longer chain. Returns true if any nested call
        /// returned true. The reference is popped in finally, so the caller's chain is unchanged
        /// even on error.
        /// </summary>
        private bool ExternalReferenceInsertFrame(FrameReadProgress frameReadProgress, Database db, Transaction tr, BlockReference externalBlockRef, List<BlockReference> blockReferences, string[] layers, double minChangkuanbi, double maxChangkuanbi, double minChangkuan, List<FrameBlock> frameBlocks, SortedList<decimal, int> res, ref int totleCount, ref int doEventIndex, ref int readCount, ref int smartReadCount, bool insertEntities, bool stmartInsertNonStandardFrame)
        {
            var result = false;
            using (var externalBlockTableRecord = tr.GetObject(externalBlockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                // An erased definition returns false before the chain is touched.
                if (externalBlockTableRecord.IsErased)
                {
                    return result;
                }

                blockReferences.Add(externalBlockRef);
                try
                {
                    List<ObjectId> ids = new List<ObjectId>();
                    // The RX classes are looked up once per call; each child id is tested against
                    // them through ObjectClass, without opening the object.
                    var blockReferenceClass = GrxCAD.Runtime.RXObject.GetClass(typeof(BlockReference));
                    var polylineClass = GrxCAD.Runtime.RXObject.GetClass(typeof(Polyline));
                    var proxyEntityClass = GrxCAD.Runtime.RXObject.GetClass(typeof(ProxyEntity));

                    int i = 0;
                    foreach (ObjectId id in externalBlockTableRecord)
                    {
                        // 外部参照中经常含大量非 id/class 可判定的点、线(Line)与文字等对象，
                        // 对每个对象 GetObject(ForRead) 打开一次代价很高。
                        // 这里只用不打开对象的判定：先空/擦除，再 ObjectClass 派生判定。
                        if (!id.IsNull && !id.IsErased)
                        {
                            GrxCAD.Runtime.RXClass cls = id.ObjectClass;
                            if (cls.IsDerivedFrom(blockReferenceClass) || cls.IsDerivedFrom(polylineClass) || cls.IsDerivedFrom(proxyEntityClass))
                            {
                                ids.Add(id);
                                // totleCount counts every collected candidate, so the progress
                                // total grows while the external reference is being scanned.
                                totleCount++;
                            }
                        }
                        // Every 256 scanned objects, messages are pumped and progress is reported
                        // with a count of scanned objects in Detail, so large external references
                        // do not freeze the UI during the scan loop.
                        if (++i % 256 == 0 && frameReadProgress != null)
                        {
                            System.Windows.Forms.Application.DoEvents();
                            frameReadProgress(new FrameReadProgressEventArgs(totleCount, doEventIndex, readCount) { Detail = "已扫描外参对象：" + i + "项" });
                        }
                    }

                    foreach (var id in ids)
                    {
                        doEventIndex++;
                        try
                        {
                            if (frameReadProgress != null)
                                frameReadProgress(new FrameReadProgressEventArgs(totleCount, doEventIndex, readCount));
                            // The results are OR-ed, so one match makes the whole reference count
                            // as handled while the remaining candidates are still processed.
                            result |= SmartInsertFrameInternal(frameReadProgress, db, tr, id, blockReferences, layers, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref totleCount, ref doEventIndex, ref readCount, ref smartReadCount, insertEntities, stmartInsertNonStandardFrame);
                        }
                        catch (Exception ex)
                        {
                            // Same error policy as the top-level loops: cancellation always
                            // propagates, read mode propagates everything, insert mode logs,
                            // uploads and continues.
                            if (ex is OperationCanceledException) throw;
                            if (!insertEntities) throw;
                            Logger.Default.Error("ExternalReferenceInsertFrame", ex);
                            new ExceptionAnalyticsItem(ex).UploadAsync();
                        }
                        finally
                        {
                            if (frameReadProgress != null)
                                frameReadProgress(new FrameReadProgressEventArgs(totleCount, doEventIndex, readCount));
                            if (frameReadProgress != null && doEventIndex % 10 == 0)
                                System.Windows.Forms.Application.DoEvents();
                        }
                    }
                }
                finally
                {
                    // Removes exactly the reference pushed above, restoring the chain for sibling
                    // entities.
                    blockReferences.Remove(externalBlockRef);
                }
            }

            return result;
        }

        /// <summary>
        /// Per-entity dispatcher. The entity must be visible, not erased, on a layer that is on and
        /// thawed, and on a listed layer if a list is given; non-block entities must also pass the
        /// frame-visibility check against the parent chain. Block references, polylines and proxies
        /// then take separate paths. The result is true when a frame was recorded; for proxies it
        /// also requires SmartFrameEnableBoundsAndRect.
        /// </summary>
        private bool SmartInsertFrameInternal(FrameReadProgress frameReadProgress, Database db, Transaction tr, ObjectId objID, List<BlockReference> blockReferences, string[] layers, double minChangkuanbi, double maxChangkuanbi, double minChangkuan, List<FrameBlock> frameBlocks, SortedList<decimal, int> res,
            ref int totleCount, ref int doEventIndex, ref int readCount, ref int smartReadCount,
            bool insertEntities,
            bool stmartInsertNonStandardFrame = false)
        {
            bool result = false;
            // Opened with openErased true so erased objects reach the IsErased check instead of
            // failing the open.
            using (var testEntity = tr.GetObject(objID, OpenMode.ForRead, true, true))
            {
                Entity entity = testEntity as Entity;
                if (entity == null || !entity.Visible || entity.IsErased)
                {
                    return result;
                }
                //判断图层是否开图
                using (LayerTableRecord layer = (LayerTableRecord)tr.GetObject(entity.LayerId, OpenMode.ForRead))
                {
                    if (layer.IsOff || layer.IsFrozen)
                    {
                        return result;
                    }
                }

                // Nested entities inside external references are checked against the same
                // lowercased layer list as top-level ones.
                if (layers.Length > 0)
                {
                    if (string.IsNullOrEmpty(entity.Layer) || !layers.Contains(entity.Layer.ToLower()))
                    {
                        return result;
                    }
                }
                // Block references skip this check; their own Visible and erased state is tested
                // in the branch below.
                if (!(entity is BlockReference) && !DwgHelper.IsFrameEntityVisible(entity, tr, blockReferences))
                {
                    return result;
                }

                if (testEntity is BlockReference)
                {
                    BlockReference blockRef = testEntity as BlockReference;
                    if (!blockRef.Visible || blockRef.IsErased || blockRef.BlockTableRecord.IsNull || blockRef.BlockTableRecord.IsErased)
                    {
                        return result;
                    }

                    // 先用外参自身的包围盒确认这个外部区域没有现存图框, 没有才进行完整识图。
                    if (DwgHelper.IsExternalReference(tr, blockRef))
                    {
                        // With external references disabled, the reference is dropped entirely
                        // instead of being measured as a plain block.
                        if (!YCTSettings.Instance.EnabledExternalReference)
                        {
                            return result;
                        }

                        bool externalReferenceHasPolyline = false;
                        // The fast extent is in the reference's own coordinates. The loop applies
                        // transforms from the innermost parent (last pushed) outwards. Example:
                        // with chain [A, B], a box inside B is mapped by B's transform into A,
                        // then by A's transform into the current space.
                        Extents3d? rawExtent = blockRef.TryGetExtentFast(tr, ref externalReferenceHasPolyline);
                        if (rawExtent != null)
                        {
                            Extents3d extent = rawExtent.Value;
                            for (int i = blockReferences.Count - 1; i >= 0; i--)
                            {
                                extent.TransformBy(blockReferences[i].BlockTransform);
                            }
                            // If an existing frame already contains the whole reference, none of
                            // its contents is scanned.
                            if (HasFrame(frameBlocks, extent))
                            {
                                return result;
                            }
                        }

                        // Only a nested match ends the work here; otherwise the reference itself
                        // is still measured as a candidate block below.
                        if (ExternalReferenceInsertFrame(frameReadProgress, db, tr, blockRef, blockReferences, layers, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref totleCount, ref doEventIndex, ref readCount, ref smartReadCount, insertEntities, stmartInsertNonStandardFrame))
                        {
                            return true;
                        }
                    }

                    bool hasPolyline = false;
                    FrameGeometry geometry;
                    Extents3d? rawExtent2 = TryGetExtent(blockRef, tr, ref hasPolyline, blockReferences, out geometry, stmartInsertNonStandardFrame);
                    Extents3d extent2 = default;
                    if (rawExtent2.HasValue)
                    {
                        // A rotated geometry from TryGetExtent is already in current-space
                        // coordinates, so only axis-aligned extents go through GetLocalExtents
                        // with the parent chain.
                        extent2 = geometry == null ? DwgHelper.GetLocalExtents(rawExtent2.Value, blockReferences) : rawExtent2.Value;
                    }

                    // Remembers the first extent so a fallback that measures the same box is not
                    // tried twice. When no extent was found it holds default(Extents3d).
                    Extents3d? sizeExtent = extent2;

                    bool inserted = false;
                    // The fallback runs when there was no extent, or when the insert failed and
                    // SmartFrameEnableBoundsAndRect is on. If the extent is missing,
                    // short-circuiting skips TryInsertFrame and inserted stays false.
                    if (!rawExtent2.HasValue || (!(inserted = TryInsertFrame(db, tr, blockRef, extent2, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities, geometry)) && YCTSettings.Instance.SmartFrameEnableBoundsAndRect))
                    {
                        // The non-standard pass and rotated geometries do not try the wider
                        // fallback extents.
                        if (stmartInsertNonStandardFrame || geometry != null)
                        {
                            return false;
                        }
                        rawExtent2 = null;
                        // The fallback is only tried when the first measurement reported polyline
                        // content; otherwise rawExtent2 stays null and the method returns false.
                        if (hasPolyline)
                        {
                            bool externalReferenceHasPolyline = false;
                            Extents3d? visibleExtent = DwgHelper.ComputeVisibleExtent(blockRef, tr, ref externalReferenceHasPolyline, blockReferences);
                            rawExtent2 = externalReferenceHasPolyline ? visibleExtent : DBObjectExtension.TryGetExtent(blockRef, tr);
                        }
                        if (rawExtent2.HasValue)
                        {
                            extent2 = DwgHelper.GetLocalExtents(rawExtent2.Value, blockReferences);
                            // A fallback box equal to the first one would give the same answer, so
                            // the method stops without calling TryInsertFrame again.
                            if (extent2.IsEqualTo(sizeExtent.Value))
                            {
                                return result;
                            }
                            // The retry passes no geometry, so it is matched as an axis-aligned
                            // box.
                            result = TryInsertFrame(db, tr, blockRef, extent2, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities);
                        }
                        return result;
                    }

                    return inserted;
                }
                else if (testEntity is Polyline)
                {
                    Polyline polyline = testEntity as Polyline;
                    // A rectangle needs at least four vertices; shorter polylines are rejected
                    // before any measuring.
                    if (!polyline.Visible || polyline.NumberOfVertices < 4)
                    {
                        return result;
                    }

                    // With SmartFrameBoundsAndRectLineWidth0 on, polylines with any segment width
                    // are not taken as frames.
                    if (YCTSettings.Instance.SmartFrameBoundsAndRectLineWidth0)
                    {
                        if (polyline.HasWidth)
                        {
                            return result;
                        }
                    }

                    // Returns a geometry only for a closed four-corner outline that is rotated off
                    // the 0°, 90°, 180° and 270° directions; axis-aligned rectangles go on to the
                    // extent paths below.
                    FrameGeometry geometry = GetOrientedPolylineGeometry(polyline, blockReferences);
                    if (geometry != null)
                    {
                        Rectangle orientedRectangle = geometry.Bounds;
                        // The extent is the rotated rectangle's axis-aligned bounding box, but
                        // TryInsertFrame sizes the candidate from the geometry's own width and
                        // height.
                        return TryInsertFrame(db, tr, polyline, new Extents3d(orientedRectangle.LeftBottom.ToACPoint(), orientedRectangle.RightTop.ToACPoint()), minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities, geometry);
                    }

                    var polylineExtent = DwgHelper.ComputeExtent(polyline, tr);
                    if (!polylineExtent.HasValue)
                    {
                        // Reached only when the polyline has no computed extent. The tolerant
                        // bounds exist only with SmartFrameEnableWucha on and a closed, straight
                        // four-corner outline that CanInsertFrame accepts.
                        Rectangle tolerantBounds = GetTolerantPolylineBounds(polyline, blockReferences, tr);
                        if (tolerantBounds == null)
                        {
                            return result;
                        }

                        return TryInsertFrame(db, tr, polyline, new Extents3d(tolerantBounds.LeftBottom.ToACPoint(), tolerantBounds.RightTop.ToACPoint()), minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities);
                    }

                    var extent = DwgHelper.GetLocalExtents(polylineExtent.Value, blockReferences);

                    Extents3d? sizeExtent = extent;

                    bool inserted;
                    // Same first-try-then-fallback pattern as for block references, with the
                    // fallback extent read through TryGetExtent.
                    if (!(inserted = TryInsertFrame(db, tr, polyline, extent, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities))
                        && YCTSettings.Instance.SmartFrameEnableBoundsAndRect)
                    {
                        polylineExtent = polyline.TryGetExtent(tr);

                        if (!polylineExtent.HasValue)
                        {
                            return result;
                        }

                        extent = DwgHelper.GetLocalExtents(polylineExtent.Value, blockReferences);
                        // A fallback box equal to the first extent would repeat the same match, so
                        // the method returns false.
                        if (extent.IsEqualTo(sizeExtent.Value))
                        {
                            return result;
                        }
                        result = TryInsertFrame(db, tr, polyline, extent, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities);
                        return result;
                    }

                    return inserted;
                }
                else if (testEntity is ProxyEntity)
                {
                    ProxyEntity proxyEntity = testEntity as ProxyEntity;
                    // Proxies are considered only on the layer named exactly "GiCAD_TuKuang"; the
                    // comparison is case-sensitive.
                    if (!proxyEntity.Visible || !"GiCAD_TuKuang".Equals(proxyEntity.Layer))
                    {
                        return result;
                    }

                    Extents3d? extent = proxyEntity.TryGetExtent(tr);
                    if (!extent.HasValue)
                    {
                        return result;
                    }

                    var localExtent = DwgHelper.GetLocalExtents(extent.Value, blockReferences);
                    // The frame is recorded (and inserted in insert mode) whatever the setting,
                    // but the method reports true only when SmartFrameEnableBoundsAndRect is on.
                    if (TryInsertFrame(db, tr, proxyEntity, localExtent, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities))
                    {
                        if (YCTSettings.Instance.SmartFrameEnableBoundsAndRect)
                        {
                            result = true;
                        }
                    }
                }
            }

            return result;
        }

        private bool HasFrame(List<FrameBlock> frameBlocks, Extents3d gExtents)
        {
            // Builds an axis-aligned geometry from the box: origin at the minimum corner, with the
            // x-axis end at (max.X, min.Y) and the y-axis end at (min.X, max.Y). Returns true on
            // the first existing frame that contains it, and false for an empty list.
            Point3d p1 = gExtents.MinPoint;
            Point3d p2 = gExtents.MaxPoint;
            FrameGeometry geometry = new FrameGeometry(p1.ToYCTPoint(), new Point3D(p2.X, p1.Y, p1.Z), new Point3D(p1.X, p2.Y, p1.Z));
            foreach (FrameBlock frameBlock in frameBlocks)
            {
                if (frameBlock.Geometry.Contains(geometry))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Measures a block reference according to FrameType. Non-rectangle types ask
        /// ComputeFrameExtent for a frame outline (0 for composite rectangles, -1 otherwise); a
        /// rotated outline is returned with its geometry. Otherwise it falls back to the visible
        /// extent, then to a fast or full extent. Any error other than cancellation yields null,
        /// treated as "no extent".
        /// </summary>
        private Extents3d? TryGetExtent(BlockReference blockRef, Transaction tran, ref bool hasPolyline, List<BlockReference> blockReferences, out FrameGeometry geometry, bool requireOutline)
        {
            geometry = null;
            try
            {
                if (YCTSettings.Instance.FrameType != FrameType.Rectangle)
                {
                    FrameGeometry frameGeometry;
                    Extents3d? frameExtent = DwgHelper.ComputeFrameExtent(blockRef, tran, YCTSettings.Instance.FrameType == FrameType.CompositeRectangle ? 0 : -1, ref hasPolyline, blockReferences, out frameGeometry);
                    if (frameGeometry != null)
                    {
                        Point3D[] corners = frameGeometry.Corners;
                        // The outline corners are in the block's definition coordinates; each
                        // parent's transform is applied, innermost first, to bring them into the
                        // current space.
                        for (int i = blockReferences.Count - 1; i >= 0; i--)
                        {
                            corners = corners.Select(p => GeometryConverter.ToACPoint(p).TransformBy(blockReferences[i].BlockTransform).ToYCTPoint()).ToArray();
                        }
                        FrameGeometry transformed;
                        double rotation;
                        // The geometry is kept only when sin(2θ) is not near zero. Example: θ =
                        // 90° gives sin 180° ≈ 1e-16, which counts as axis-aligned, so the
                        // geometry stays null; θ = 30° gives sin 60° ≈ 0.87, so the rotated
                        // geometry is used.
                        if (FrameGeometry.TryFromRectangle(corners, out transformed) && transformed.TryGetXYRotation(out rotation) && Math.Abs(Math.Sin(rotation * 2)) >= 1e-8)
                        {
                            geometry = transformed;
                            return new Extents3d(geometry.Bounds.LeftBottom.ToACPoint(), geometry.Bounds.RightTop.ToACPoint());
                        }
                    }
                    // The frame extent is returned when it exists, when no polyline was seen, or
                    // when an outline is required (non-standard pass). Only the remaining case,
                    // with polylines but no outline, falls through to the visible-extent search.
                    if ((frameExtent.HasValue || !hasPolyline) || requireOutline)
                    {
                        return frameExtent;
                    }
                }

                bool externalReferenceHasPolyline = false;
                Extents3d? outlineExtent = DwgHelper.ComputeVisibleExtent(blockRef, tran, ref externalReferenceHasPolyline, blockReferences);
                if (externalReferenceHasPolyline)
                {
                    // When the visible-extent search found polyline content inside external
                    // references, its box is used as is.
                    return outlineExtent;
                }

                // Rectangle mode uses the fast extent, which can also set hasPolyline for the
                // caller's fallback; other modes use the full extent.
                return YCTSettings.Instance.FrameType == FrameType.Rectangle ? blockRef.TryGetExtentFast(tran, ref hasPolyline) : blockRef.TryGetExtent(tran);
            }
            catch (OperationCanceledException) { throw; }
            catch (System.Exception ex)
            {
                // The failure is logged only at debug level, and the candidate is skipped as if it
                // had no extent.
                Logger.Default.Debug(ex);
                return null;
            }

        }

        /// <summary>
        /// Returns four corners in vertex order, transformed through the parent chain innermost
        /// first, or null. A four-vertex polyline must have its Closed flag set. A five-vertex
        /// polyline must end where it starts, whatever its Closed flag. Any arc segment (non-zero
        /// bulge) rejects it. The corners are not checked for right angles here.
        /// </summary>
        private static Point3D[] GetClosedPolylinePoints(Polyline polyline, List<BlockReference> parents)
        {
            int vertexCount = polyline.NumberOfVertices;
            if (vertexCount != 4 && vertexCount != 5)
            {
                return null;
            }
            if (!polyline.Closed && !(vertexCount == 5 && polyline.GetPoint3dAt(0).IsEqualTo(polyline.GetPoint3dAt(4))))
            {
                return null;
            }
            if (vertexCount == 5 && !polyline.GetPoint3dAt(0).IsEqualTo(polyline.GetPoint3dAt(4)))
            {
                return null;
            }

            var corners = new Point3D[4];
            for (int i = 0; i < vertexCount; i++)
            {
                if (polyline.GetBulgeAt(i) != 0)
                {
                    return null;
                }
                // The fifth vertex only repeats the first; its bulge is still checked above, but
                // it takes no slot in the four-corner array.
                if (i == 4)
                {
                    continue;
                }
                Point3d point = polyline.GetPoint3dAt(i);
                for (int parentIndex = parents.Count - 1; parentIndex >= 0; parentIndex--)
                {
                    point = point.TransformBy(parents[parentIndex].BlockTransform);
                }
                corners[i] = point.ToYCTPoint();
            }
            return corners;
        }

        /// <summary>
        /// Returns a geometry only when the corners form a rectangle accepted by FrameGeometry, its
        /// XY rotation can be read, and that rotation is not a multiple of 90° by the same sin(2θ)
        /// test used in TryGetExtent.
        /// </summary>
        private static FrameGeometry GetOrientedPolylineGeometry(Polyline polyline, List<BlockReference> parents)
        {
            FrameGeometry geometry;
            double rotation;
            if (!FrameGeometry.TryFromRectangle(GetClosedPolylinePoints(polyline, parents), out geometry) || !geometry.TryGetXYRotation(out rotation))
            {
                return null;
            }
            return Math.Abs(Math.Sin(rotation * 2)) < 1e-8 ? null : geometry;
        }

        /// <summary>
        /// Fallback for polylines without a computed extent. It takes the axis-aligned box of the
        /// four corners, requires CanInsertFrame to accept that box, then rebuilds a local
        /// rectangle at the matched scale. It returns the bounds of that rebuilt geometry, or null
        /// if any step fails or SmartFrameEnableWucha is off.
        /// </summary>
        private Rectangle GetTolerantPolylineBounds(Polyline polyline, List<BlockReference> parents, Transaction transaction)
        {
            if (!YCTSettings.Instance.SmartFrameEnableWucha)
            {
                return null;
            }
            Point3D[] points = GetClosedPolylinePoints(polyline, parents);
            if (points == null)
            {
                return null;
            }
            // New Point3D instances are built so the min/max updates below never touch the corner
            // array.
            Point3D leftBottom = new Point3D(points[0].X, points[0].Y, points[0].Z);
            Point3D rightTop = new Point3D(leftBottom.X, leftBottom.Y, leftBottom.Z);
            foreach (Point3D point in points)
            {
                leftBottom.X = Math.Min(leftBottom.X, point.X);
                leftBottom.Y = Math.Min(leftBottom.Y, point.Y);
                rightTop.X = Math.Max(rightTop.X, point.X);
                rightTop.Y = Math.Max(rightTop.Y, point.Y);
            }
            Rectangle bounds = new Rectangle { LeftBottom = leftBottom, RightTop = rightTop };
            Frame frame;
            double scale;
            Rotation rotation;
            FrameGeometry geometry;
            // Only the matched scale is used here; the frame and rotation found are dropped, and
            // TryInsertFrame runs a fresh match on the returned bounds.
            if (!CanInsertFrame(polyline, FrameCollection.Instance, transaction, bounds, out frame, out scale, out rotation)
                || !FrameGeometry.TryFromLocalRectangle(points, out geometry, scale))
            {
                return null;
            }
            return geometry.Bounds;
        }

        /// <summary>
        /// 插入图框块
        /// </summary>
        /// <param name="entity">要检测的图元</param>
        private bool TryInsertFrame(Database db, Transaction tr, Entity entity, Extents3d gExtents, double minChangkuanbi, double maxChangkuanbi, double minChangkuan, List<FrameBlock> frameBlocks, SortedList<decimal, int> res, ref int readCount, ref int smartReadCount, bool stmartInsertNonStandardFrame, bool pumpMessages, bool insertEntities, FrameGeometry geometry = null)
        {
            // Checks a candidate box against size limits and existing frames, asks the matcher for
            // a frame, and records it in frameBlocks and res (appending a block in insert mode).
            // Existing frames it contains are removed. It returns false when the size is out of
            // range, it duplicates or partly overlaps a frame, or no catalogue frame matches.
            Rectangle bounds = new Rectangle();
            bounds.LeftBottom = gExtents.MinPoint.ToYCTPoint();
            bounds.RightTop = gExtents.MaxPoint.ToYCTPoint();

            // For a rotated geometry the sides are the rectangle's own width and height, not those
            // of its axis-aligned bounding box.
            double width = geometry == null ? bounds.RightTop.X - bounds.LeftBottom.X : geometry.Width;
            double height = geometry == null ? bounds.RightTop.Y - bounds.LeftBottom.Y : geometry.Height;

            // Short side over long side, e.g. 420 × 297 gives 297 / 420 ≈ 0.707.
            double frameChangkuanbi = Math.Min(width, height) / Math.Max(width, height);
            // Rejects a short side below the minimum, which is halved and truncated in the
            // non-standard pass (75 gives 37), and any ratio below the minimum. The upper ratio
            // bound applies only to the standard pass.
            if (Math.Min(width, height) < (int)(minChangkuan / (stmartInsertNonStandardFrame ? 2 : 1))
                || frameChangkuanbi < minChangkuanbi
                || (!stmartInsertNonStandardFrame && frameChangkuanbi > maxChangkuanbi))
            {
                return false;
            }

            // Ends up as the largest scale among standard frames checked before any early return,
            // including frames marked for removal. The non-standard pass uses it as a floor of
            // max(scale / 20, 0.5); for example a largest scale of 100 gives 5, and no standard
            // frames gives 0.5.
            double maxStandardScale = 1;
            List<FrameBlock> removeFrameBlocks = new List<FrameBlock>();
            foreach (FrameBlock frameBlock in frameBlocks)
            {
                FrameGeometry existingGeometry = frameBlock.Geometry;
                double exactRotation;
                // Geometry comparison is used when either the candidate or the existing frame is
                // rotated; an axis-aligned candidate is then turned into an axis-aligned geometry
                // built from its bounds.
                bool useGeometry = geometry != null || (existingGeometry.TryGetXYRotation(out exactRotation) && Math.Abs(Math.Sin(exactRotation * 2)) >= 1e-8);
                FrameGeometry candidate = geometry;
                if (useGeometry && geometry == null)
                {
                    candidate = new FrameGeometry(bounds.LeftBottom, new Point3D(bounds.RightTop.X, bounds.LeftBottom.Y, bounds.LeftBottom.Z), new Point3D(bounds.LeftBottom.X, bounds.RightTop.Y, bounds.LeftBottom.Z));
                }
                // intersects is true when the candidate contains the existing frame, by geometry
                // or by bounds; it drives the removal of smaller frames below.
                bool intersects = useGeometry ? candidate.Contains(existingGeometry) : bounds.Contains(frameBlock.FrameBounds);
                // Mutual containment or equal bounds means the same frame was found again, so the
                // candidate is dropped.
                bool coincide = useGeometry ? candidate.Contains(existingGeometry) && existingGeometry.Contains(candidate) : bounds.Equals(frameBlock.FrameBounds);
                if (coincide)
                {
                    return false;
                }
                // A contained frame is replaced in the standard pass. In the non-standard pass
                // only non-standard frames are replaced, and a contained standard frame blocks the
                // candidate.
                if (intersects)
                {
                    if (!stmartInsertNonStandardFrame)
                        removeFrameBlocks.Add(frameBlock);
                    else if (!frameBlock.IsStardandFrame)
                        removeFrameBlocks.Add(frameBlock);
                    else
                        return false;
                }
                else if (useGeometry ? candidate.IntersectsWith(existingGeometry) : frameBlock.FrameBounds.IntersectsWith(bounds))
                {
                    // A partial overlap without containment rejects the candidate, so recorded
                    // frames never cross each other.
                    return false;
                }
                if (frameBlock.IsStardandFrame)
                {
                    maxStandardScale = frameBlock.Scale > maxStandardScale ? frameBlock.Scale : maxStandardScale;
                }
            }

            Frame frame;
            double scale;
            Rotation rotation;
            // A rotated geometry is matched as a local rectangle from (0,0) to (width, height)
            // with rotation fixed at Angle0. An axis-aligned box is passed as is, and its rotation
            // is picked inside the matcher.
            if (stmartInsertNonStandardFrame ? CanInsertNonStandardFrame(entity, FrameCollection.Instance, tr, geometry == null ? bounds : new Rectangle { LeftBottom = new Point3D(0, 0, 0), RightTop = new Point3D(width, height, 0) }, Math.Max(maxStandardScale / 20, 0.5), out frame, out scale, out rotation, geometry == null ? (Rotation?)null : (Rotation?)Rotation.Angle0) : CanInsertFrame(entity, FrameCollection.Instance, tr, geometry == null ? bounds : new Rectangle { LeftBottom = new Point3D(0, 0, 0), RightTop = new Point3D(width, height, 0) }, out frame, out scale, out rotation, geometry == null ? (Rotation?)null : (Rotation?)Rotation.Angle0, geometry))
            {
                if (pumpMessages)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                // A rotated frame is placed at its geometry origin; an axis-aligned one at the
                // corner GetPosition picks for the matched rotation.
                Point3D position = geometry == null ? GetPosition(bounds, rotation) : geometry.Origin;
                // The frame counts as standard unless this is the non-standard pass.
                FrameBlock frameBlock = insertEntities ? InsertFrame(entity, position, bounds, frame, scale, rotation, !stmartInsertNonStandardFrame, tr, db, geometry) : CreateFrameBlock(position, bounds, frame, scale, rotation, !stmartInsertNonStandardFrame, geometry);
                // Set only for axis-aligned matches whose chosen rotation differs from the
                // rotation read from the source entity.
                frameBlock.IsAdjustRotation = (geometry == null && rotation != entity.GetYCTRotation());

                frameBlocks.Add(frameBlock);

                // The new key starts at zero and is then incremented, so the first frame of an ID
                // gives a count of 1.
                if (!res.ContainsKey(frame.ID))
                    res.Add(frame.ID, 0);
                res[frame.ID]++;

                // Both counters rise by one per recorded frame and fall by one per removed frame
                // below.
                readCount++;
                smartReadCount++;
                Logger.Default.DebugFormat("Smart Insert Frame. Name:{0} ; Scale:{1} ; Position:{2}; Width:{3}; Height:{4} ", frame.DisplayName, scale, position, width, height);

                // 删除较小图框
                if (removeFrameBlocks.Count > 0)
                {
                    Logger.Default.DebugFormat("找到更大图幅，移除小图幅：{0}", removeFrameBlocks.Count);
                    // Each contained frame is erased in insert mode, dropped from the list and
                    // subtracted from its count, with the key removed when it reaches zero.
                    // Example: res {A3:1}, and a new A1 contains that A3; the result is {A1:1}.
                    foreach (var frameBlock2 in removeFrameBlocks)
                    {
                        if (insertEntities)
                        {
                            RemoveBlock(db, tr, frameBlock2.ObjectID);
                        }

                        frameBlocks.Remove(frameBlock2);

                        res[frameBlock2.Frame.ID]--;

                        readCount--;
                        smartReadCount--;
                        if (res[frameBlock2.Frame.ID] <= 0)
                        {
                            res.Remove(frameBlock2.Frame.ID);
                        }
                    }
                }


                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a read-mode record and reads its title texts without touching the drawing. For a
        /// rotated geometry the texts are selected in the frame's local rectangle with rotation
        /// Angle0. The item and size areas are searched only for standard frames; otherwise null is
        /// passed as their area.
        /// </summary>
        private FrameBlock CreateFrameBlock(Point3D position, Rectangle bounds, Frame frame, double scale, Rotation rotation, bool isStandardFrame, FrameGeometry geometry = null)
        {
            if (geometry != null)
            {
                FrameBlock rotatedBlock = new FrameBlock(geometry, rotation, scale, 0, isStandardFrame) { Frame = frame, FrameBounds = geometry.Bounds, Space = _database.GetCurrentSpaceName() };
                Rectangle localBounds = new Rectangle { LeftBottom = new Point3D(0, 0, 0), RightTop = new Point3D(geometry.Width, geometry.Height, 0) };
                rotatedBlock.Item = TextDataHelper.ConvertToOneString(_database.SelectFrameTexts(geometry, localBounds, YCTSettings.Instance.ItemAttName, YCTSettings.Instance.ItemLayerName, isStandardFrame ? frame.GetItemRect(localBounds, Rotation.Angle0) : null, YCTSettings.Instance.WenziShibieFangshi), Rotation.Angle0);
                rotatedBlock.Name = TextDataHelper.ConvertToOneString(_database.SelectFrameTexts(geometry, localBounds, YCTSettings.Instance.NameAttName, YCTSettings.Instance.NameLayerName, frame.GetTitleRect(localBounds, Rotation.Angle0), YCTSettings.Instance.WenziShibieFangshi), Rotation.Angle0);
                rotatedBlock.Number = TextDataHelper.ConvertToOneString(_database.SelectFrameTexts(geometry, localBounds, YCTSettings.Instance.NumberAttName, YCTSettings.Instance.NumberLayerName, frame.GetNumberRect(localBounds, Rotation.Angle0), YCTSettings.Instance.WenziShibieFangshi), Rotation.Angle0);
                rotatedBlock.TuqianSize = TextDataHelper.ConvertToOneString(_database.SelectFrameTexts(geometry, localBounds, YCTSettings.Instance.SizeAttName, YCTSettings.Instance.SizeLayerName, isStandardFrame ? frame.GetSizeRect(localBounds, Rotation.Angle0) : null, YCTSettings.Instance.WenziShibieFangshi), Rotation.Angle0);
                return rotatedBlock;
            }

            // For axis-aligned frames the longer side is passed as the block width and the shorter
            // as its height, whatever the rotation.
            double ww = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
            double hh = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
            return new FrameBlock(position, Math.Max(ww, hh), Math.Min(ww, hh), rotation, scale, 0, isStandardFrame)
            {
                Frame = frame,
                FrameBounds = new Rectangle {
                    LeftBottom = new Point3D(bounds.LeftBottom.X, bounds.LeftBottom.Y, bounds.LeftBottom.Z),
                    RightTop = new Point3D(bounds.RightTop.X, bounds.RightTop.Y, bounds.RightTop.Z)
                },
                Space = _database.GetCurrentSpaceName(),
                Item = TextDataHelper.ConvertToOneString(_database.SelectTextsInView(bounds, YCTSettings.Instance.ItemAttName, YCTSettings.Instance.ItemLayerName,
                isStandardFrame ? frame.GetItemRect(bounds, rotation) : null), rotation),
                Name = TextDataHelper.ConvertToOneString(_database.SelectTextsInView(bounds, YCTSettings.Instance.NameAttName, YCTSettings.Instance.NameLayerName, frame.GetTitleRect(bounds, rotation)), rotation),
                Number = TextDataHelper.ConvertToOneString(_database.SelectTextsInView(bounds, YCTSettings.Instance.NumberAttName, YCTSettings.Instance.NumberLayerName, frame.GetNumberRect(bounds, rotation)), rotation),
                TuqianSize = TextDataHelper.ConvertToOneString(_database.SelectTextsInView(bounds, YCTSettings.Instance.SizeAttName, YCTSettings.Instance.SizeLayerName, isStandardFrame ? frame.GetSizeRect(bounds, rotation) : null), rotation)
            };
        }

        private void RemoveBlock(Database db, Transaction tr, long blockObjectId)
        {
            try
            {
                // The stored ObjectID is a handle value, so it is turned back into an ObjectId
                // through the database. A null id is logged and the method returns.
                Handle handle = new Handle(blockObjectId);
                ObjectId blockID = db.GetObjectId(false, handle, 0);
                if (blockID.IsNull)
                {
                    Logger.Default.ErrorFormat("移除小图幅失败：{0}，对象无效", blockObjectId);
                    return;
                }

                using (DBObject block = tr.GetObject(blockID, OpenMode.ForWrite))
                {
                    block.Erase();
                }
            }
            catch (OperationCanceledException) { throw; }
            catch (System.Exception ex)
            {
                // Errors other than cancellation are only logged; the caller still removes the
                // record and its count, whether or not the block was erased.
                Logger.Default.ErrorFormat("移除小图幅失败：{0}，{1}", blockObjectId, ex);
            }
        }

        /// <summary>
        /// Reads existing frame blocks on layer "tormetro" in the current space. Each one is counted
        /// into counts, and its display is normalized.
        /// </summary>
        private List<FrameBlock> GetFrameBlocks(FrameReadProgress frameReadProgress, double minChangkuanbi, double maxChangkuanbi, int minChangkuan, out int totle, SortedList<decimal, int> counts, Action<SortedList<decimal, int>> publishCounts)
        {
            // Only objects that pass every check are counted and returned. Each block reference
            // must be owned by the current space, visible, not erased, on "tormetro" ignoring
            // case, with a fast extent and a short side not below minChangkuan, and accepted by
            // DwgDatabase.IsFrameBlock. Errors on one block are logged and uploaded, and the loop
            // continues.
            Logger.Default.Debug("Begin to GetFrameBlocks.");
            List<FrameBlock> frameBlocks = new List<FrameBlock>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (var l = doc.LockDocument())
            {
                Editor ed = doc.Editor;
                Database db = doc.Database;

                int doEventIndex = 0;
                int readCount = 0;
                int totle2 = 0;

                // INSERT objects on layer "tormetro" with visibility 0; the layer is checked again
                // below ignoring case.
                SelectionFilter selFilter = new SelectionFilter(new TypedValue[]
                {
                    new TypedValue((int)DxfCode.Start, "INSERT"),
                    new TypedValue((int)DxfCode.LayerName, "tormetro"),
                    new TypedValue((int)DxfCode.Visibility, 0),
                });
                PromptSelectionResult selRes = ed.SelectAll(selFilter);

                if (selRes.Status == PromptStatus.OK)
                {
                    using (Transaction tran = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            totle2 = selRes.Value.Count;

                            // The reported total is twice the selection count, matching the halved
                            // StageTotal the stage wrapper reports for this read stage.
                            frameReadProgress?.Invoke(new FrameReadProgressEventArgs(totle2 * 2, doEventIndex, readCount));
                            foreach (SelectedObject item in selRes.Value)
                            {
                                doEventIndex++;
                                try
                                {
                                    using (DBObject entity = tran.GetObject(item.ObjectId, OpenMode.ForRead, true, true))
                                    {
                                        if (entity is BlockReference)
                                        {
                                            BlockReference blockRef = entity as BlockReference;
                                            if (blockRef.OwnerId != db.CurrentSpaceId || !blockRef.Visible || blockRef.IsErased || blockRef.BlockTableRecord.IsNull || blockRef.BlockTableRecord.IsErased
                                                || !"tormetro".Equals(blockRef.Layer, StringComparison.OrdinalIgnoreCase))
                                            {
                                                continue;
                                            }

                                            bool hasPolyline = false;
                                            Extents3d? extent = blockRef.TryGetExtentFast(tran, ref hasPolyline);
                                            Rectangle bounds = null;
                                            if (extent.HasValue)
                                            {
                                                bounds = new Rectangle { LeftBottom = extent.Value.MinPoint.ToYCTPoint(), RightTop = extent.Value.MaxPoint.ToYCTPoint() };
                                            }
                                            else
                                            {
                                                continue;
                                            }

                                            // 尺寸信息
                                            double width = bounds.RightTop.X - bounds.LeftBottom.X;
                                            double height = bounds.RightTop.Y - bounds.LeftBottom.Y;
                                            // minChangkuan arrives already truncated to an integer
                                            // by the caller.
                                            if (Math.Min(width, height) < minChangkuan)
                                            {
                                                continue;
                                            }

                                            Frame frame;
                                            double scale;
                                            Point3D position;
                                            Rotation rotation;
                                            Rectangle actualBounds;
                                            if (DwgDatabase.IsFrameBlock(blockRef, FrameCollection.Instance, tran, out frame, out scale, out position, out rotation, out actualBounds))
                                            {
                                                if (frameReadProgress != null)
                                                    System.Windows.Forms.Application.DoEvents();
                                                // The display of the block definition is normalized
                                                // as each recognized frame is read.
                                                Jigger.NormalizeFrameDisplay(tran, blockRef.BlockTableRecord);
                                                FrameBlock block = DwgDatabase.GenerateFrameBlock(blockRef, position, actualBounds, frame, scale, rotation, actualBounds, tran);
                                                frameBlocks.Add(block);
                                                if (block.Frame != null)
                                                {
                                                    decimal frameId = block.Frame.ID;
                                                    // Blocks without a resolved Frame are still returned
                                                    // but not counted.
                                                    counts[frameId] = (counts.ContainsKey(frameId) ? counts[frameId] : 0) + 1;
                                                }
                                                readCount++;
                                                Logger.Default.DebugFormat("Smart Insert Frame. Name:{0} ; Scale:{1} ; Position:{2} ", frame.DisplayName, scale, position);
                                            }
                                        }
                                    }
                                }
                                catch (OperationCanceledException) { throw; }
                                catch (System.Exception ex)
                                {
                                    Logger.Default.Error("SmartInsertFrameInternal", ex);
                                    new ExceptionAnalyticsItem(ex).UploadAsync();
                                }
                                finally
                                {
                                    frameReadProgress?.Invoke(new FrameReadProgressEventArgs(totle2 * 2, doEventIndex, readCount));
                                    if (frameReadProgress != null && doEventIndex % 10 == 0)
                                        System.Windows.Forms.Application.DoEvents();
                                }
                            }
                        }
                        finally
                        {
                            // Commit and publish run even after an error, so counts for every
                            // frame read so far reach the caller.
                            tran.Commit();
                            publishCounts?.Invoke(counts);
                        }
                    }
                }

                // Stays 0 when nothing was selected; otherwise it is the raw selection count,
                // including blocks skipped above.
                totle = totle2;
            }

            Logger.Default.Debug("End to GetFrameBlocks.");
            return frameBlocks;
        }

        /// <summary>
        /// 检查能否在选择的矩形区域插入图框
        /// </summary>
        /// <param name="entity">要检测的对象</param>
        /// <param name="frameCollection">图框集合</param>
        /// <param name="tx">图形数据库</param>
        /// <param name="bounds">矩形</param>
        /// <param name="frame">图框对象</param>
        /// <param name="scale">缩放比例</param>
        /// <param name="matchRotation">匹配旋转方向</param>
        /// <returns>能否插入图框</returns>
        public bool CanInsertFrame(Entity entity, FrameCollection frameCollection, Transaction tx, Rectangle bounds, out Frame frame, out double scale, out Rotation rotation, Rotation? matchRotation = default(Rotation?), FrameGeometry sourceGeometry = null)
        {
            // Failure values: frame is null, scale is 1 and rotation is Angle0.
            frame = null;
            scale = 1;
            rotation = Rotation.Angle0;

            //扩展字典判断 2015.11.20
            ObjectId extDictId = entity.ExtensionDictionary;
            bool YcFlag = false;
            // An entity whose extension dictionary has a "YCT_FRAME" entry is never matched; an
            // error while reading the dictionary is treated as no entry.
            if (!extDictId.IsNull)
            {
                using (DBDictionary extDict = tx.GetObject(entity.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary)
                {
                    ObjectId ydFlag = ObjectId.Null;
                    try
                    {
                        if (extDict.Contains("YCT_FRAME"))
                        {
                            ydFlag = extDict.GetAt("YCT_FRAME");
                        }
                    }
                    catch
                    {
                        ydFlag = ObjectId.Null;
                    }

                    if (ydFlag!= ObjectId.Null)
                    {
                        
                        YcFlag =true;
                    }
                    if (YcFlag)
                    {
                        return false;
                    }
                }

            }


            // The unrounded sizes go to FrameDimensionCompatibility.Check. The sizes used by the
            // local tests are rounded half up to whole units, e.g. 419.6 → 420 and 297.4 → 297.
            double width = bounds.RightTop.X - bounds.LeftBottom.X;
            double height = bounds.RightTop.Y - bounds.LeftBottom.Y;
            double actualWidth = width;
            double actualHeight = height;

            width = (int)(width + 0.5);
            height = (int)(height + 0.5);

            BlockReference br = entity as BlockReference;

            Rotation rotationTemp = Rotation.Angle0;

            // With SmartFrameEnableAdjustRotation on, the rotation comes only from the box shape:
            // taller than wide gives Angle270, otherwise Angle0. Otherwise it is read from the
            // entity, and an entity that is none of the three types keeps Angle0.
            if (YCTSettings.Instance.SmartFrameEnableAdjustRotation)
            {
                // 图框判断优化
                if (width < height)
                {
                    rotationTemp = Rotation.Angle270;
                }
                else
                {
                    rotationTemp = Rotation.Angle0;
                }
            }
            else
            {
                if (br != null)
                {
                    rotationTemp = br.GetYCTRotation();
                }
                Polyline polyline = entity as Polyline;
                if (polyline != null)
                {
                    rotationTemp = polyline.GetYCTRotation();
                }
                ProxyEntity proxyEntity = entity as ProxyEntity;
                if (proxyEntity != null)
                {
                    rotationTemp = proxyEntity.GetYCTRotation();
                }
            }

            // A given matchRotation overrides both choices above; TryInsertFrame passes Angle0 for
            // rotated geometries.
            if (matchRotation != null && matchRotation.HasValue)
            {
                rotationTemp = matchRotation.Value;
            }

            double scaleTemp = 0;

            List<Frame> frames = frameCollection.ToList();

            // Orders the catalogue by direction mode: portrait frames first for 0°/180° and last
            // for 90°/270°. Because the later OrderBy calls are stable, this order remains the
            // final tie-breaker among equally ranked candidates.
            switch (rotationTemp)
            {
                case Rotation.Angle0:
                case Rotation.Angle180:
                    frames = frames.OrderBy(p => p.DirectionMode == DirectionMode.Portrait ? 0 : (p.DirectionMode == DirectionMode.Landscape ? 1 : 2)).ToList();
                    break;
                case Rotation.Angle90:
                case Rotation.Angle270:
                    frames = frames.OrderByDescending(p => p.DirectionMode == DirectionMode.Portrait ? 0 : (p.DirectionMode == DirectionMode.Landscape ? 1 : 2)).ToList();
                    break;
            }



            FrameScaleMode yCTUpFrameScaleMode = YCTSettings.Instance.FrameScaleMode;
            // Read once before the lambdas so the install check does not run per frame.
            bool tangentAliases = TangentAliasesEnabled;
            List<SortFrame> scaleFrameList = new List<SortFrame>();
            // Tolerant matching, used with SmartFrameEnableWucha: sizes may deviate by less than
            // one unit per side after scaling. The other branch requires exact proportions and
            // whole-number multiples.
            if (YCTSettings.Instance.SmartFrameEnableWucha)
            {
                scaleFrameList = frames.Select(p =>
                {
                    bool isVaild = false;
                    int frameScale = 0;
                    int index = -1;
                    FrameDimensionMatch dimensionMatch;

                    switch (rotationTemp)
                    {
                        case Rotation.Angle0:
                        case Rotation.Angle180:
                            // For 0°/180° the box must be at least the frame size minus 1 on each
                            // side, and both must have the same orientation. The scale comes from
                            // the heights. Example with frame 420 × 297 and box 42010 × 29690:
                            // scale is 100, not exact; ratios 100.02 and 99.97 differ by less than
                            // 0.5; sides 420.1 and 296.9 are each within 1 of the frame, so it is
                            // valid.
                            if (width >= p.Measurement.Width - 1 && height >= p.Measurement.Height - 1 && width < height == p.Measurement.Width < p.Measurement.Height)
                            {
                                frameScale = (int)(height / p.Measurement.Height + 0.5);
                                if (((double)frameScale).CompareTo(height / p.Measurement.Height) == 0 && width == frameScale * p.Measurement.Width)
                                {
                                    index = 10000;
                                }

                                if (Math.Abs((width / p.Measurement.Width) - (height / p.Measurement.Height)) < 0.5 &&
                                    Math.Abs((width / frameScale) - p.Measurement.Width) < 1 &&
                                    Math.Abs((height / frameScale) - p.Measurement.Height) < 1)
                                {
                                    isVaild = true;
                                }
                            }

                            break;
                        case Rotation.Angle90:
                        case Rotation.Angle270:
                            // For 90°/270° the box's width is compared with the frame's height and
                            // vice versa. The box must be portrait exactly when the frame is
                            // landscape, and the scale comes from width over frame height.
                            if (width >= p.Measurement.Height - 1 && height >= p.Measurement.Width - 1 && width < height == p.Measurement.Width > p.Measurement.Height)
                            {
                                frameScale = (int)(width / p.Measurement.Height + 0.5);
                                if (((double)frameScale).CompareTo(width / p.Measurement.Height) == 0 && height == frameScale * p.Measurement.Width)
                                {
                                    index = 10000;
                                }

                                if (Math.Abs((width / p.Measurement.Height) - (height / p.Measurement.Width)) < 0.5 &&
                                    Math.Abs((width / frameScale) - p.Measurement.Height) < 1 &&
                                    Math.Abs((height / frameScale) - p.Measurement.Width) < 1)
                                {
                                    isVaild = true;
                                }
                            }
                            break;
                    }

                    // For series frames this result overrides the local test: it decides
                    // acceptance and scale, and gives 10000 for a perfect variant or -1 otherwise,
                    // before the rank chain below.
                    dimensionMatch = FrameDimensionCompatibility.Check(
                        p,actualWidth,actualHeight,rotationTemp,YCTSettings.Instance.SmartFrameEnableWucha,tangentAliases,frameScale);
                    if (dimensionMatch.IsSeries)
                    {
                        isVaild = dimensionMatch.Accepted;
                        frameScale = dimensionMatch.Scale;
                        index = dimensionMatch.PerfectVariant ? 10000 : -1;
                    }

                    if (!isVaild)
                    {
                        // Rejected frames get index -1 and a null Frame, so the Where below drops
                        // them.
                        return new SortFrame(-1, 0.0, rotationTemp, null, null);
                    }

                    // Rank chain, lowest first: TOP_FRAME 9, LEVEL1 scale 11, LEVEL2 scale 10002,
                    // then divisibility ranks. A landscape-shaped A4 without a source geometry is
                    // dropped. In StandardOnly mode a scale in neither list keeps its earlier
                    // index, so it survives only as an exact match at 10000.
                    if (index != 0)
                    {
                        if ((height > width || sourceGeometry != null) && TOP_FRAME.Contains(string.Format("{0}:{1}", p.DisplayName, frameScale)))
                        {
                            index = 9;
                        }
                        else if (sourceGeometry == null && height < width && "A4".Equals(p.DisplayName))
                        {
                            index = -1;
                        }
                        else if (LEVEL1_SCALE.Contains(frameScale))
                        {
                            index = 11;
                        }
                        else if (LEVEL2_SCALE.Contains(frameScale))
                        {
                            index = 10002;
                        }
                        else if (yCTUpFrameScaleMode != FrameScaleMode.StandardOnly)
                        {
                            // Scale5 mode drops scales that are not multiples of 10, and Scale10
                            // mode drops those that are not multiples of 5. The rest rank by their
                            // largest divisor among 100, 50, 10 and 5, and any other scale gets
                            // 100000000 plus the scale, so smaller odd scales sort first. Example:
                            // 120 gets 10005; 7 gets 100000007 outside Scale5 and Scale10 and is
                            // dropped by either.
                            if ((yCTUpFrameScaleMode == FrameScaleMode.Scale5 && frameScale % 10 != 0)
                                || (yCTUpFrameScaleMode == FrameScaleMode.Scale10 && frameScale % 5 != 0))
                            {
                                index = -1;
                            }
                            else if (frameScale % 100 == 0)
                            {
                                index = 10003;
                            }
                            else if (frameScale % 50 == 0)
                            {
                                index = 10004;
                            }
                            else if (frameScale % 10 == 0)
                            {
                                index = 10005;
                            }
                            else if (frameScale % 5 == 0)
                            {
                                index = 10006;
                            }
                            else
                            {
                                index = 100000000 + frameScale;
                            }
                        }
                    }

                    return new SortFrame(index, frameScale, rotationTemp, bounds, p) { Dimensions = dimensionMatch };
                }).
                    Where(p => p.Index >= 0 && p.Frame != null).
                    OrderBy(p => p.Index).
                    ThenBy(p => Math.Abs(Math.Max(width, height) - p.Scale * Math.Max(p.Frame.Measurement.Width, p.Frame.Measurement.Height))
                    + Math.Abs(Math.Min(width, height) - p.Scale * Math.Min(p.Frame.Measurement.Width, p.Frame.Measurement.Height))).
                    ThenByDescending(p => Math.Min(p.Frame.Measurement.Width, p.Frame.Measurement.Height)).

                    ToList();
            }
            else
            {
                // Strict matching: the box must be an exact whole-number multiple of the frame
                // with equal ratios on both axes, e.g. 42000 × 29700 against 420 × 297 gives 100
                // on both axes with no remainder.
                scaleFrameList = frames.Select(p =>
                {
                    bool isVaild = false;
                    int frameScale = 0;
                    int index = -1;
                    FrameDimensionMatch dimensionMatch;

                    switch (rotationTemp)
                    {
                        case Rotation.Angle0:
                        case Rotation.Angle180:
                            if (width >= p.Measurement.Width - 1 && height >= p.Measurement.Height - 1 && width < height == p.Measurement.Width < p.Measurement.Height)
                            {
                                frameScale = (int)(height / p.Measurement.Height + 0.5);
                                if (((double)frameScale).CompareTo(height / p.Measurement.Height) == 0 && width == frameScale * p.Measurement.Width)
                                {
                                    index = 10000;
                                }

                                // Uses the rounded sizes, so a box within half a unit of a
                                // multiple still passes the modulo test.
                                if ((width / p.Measurement.Width) == (height / p.Measurement.Height) &&
                                    width % p.Measurement.Width == 0 &&
                                    height % p.Measurement.Height == 0)
                                {
                                    isVaild = true;
                                }
                            }
                            break;
                        case Rotation.Angle90:
                        case Rotation.Angle270:
                            if (width >= p.Measurement.Height - 1 && height >= p.Measurement.Width - 1 && width < height == p.Measurement.Width > p.Measurement.Height)
                            {
                                frameScale = (int)(width / p.Measurement.Height + 0.5);
                                if (((double)frameScale).CompareTo(width / p.Measurement.Height) == 0 && height == frameScale * p.Measurement.Width)
                                {
                                    index = 10000;
                                }

                                if ((width / p.Measurement.Height) == (height / p.Measurement.Width) &&
                                    width % p.Measurement.Height == 0 &&
                                    height % p.Measurement.Width == 0)
                                {
                                    isVaild = true;
                                }
                            }
                            break;
                    }

                    dimensionMatch = FrameDimensionCompatibility.Check(
                        p,actualWidth,actualHeight,rotationTemp,YCTSettings.Instance.SmartFrameEnableWucha,tangentAliases,frameScale);
                    if (dimensionMatch.IsSeries)
                    {
                        isVaild = dimensionMatch.Accepted;
                        frameScale = dimensionMatch.Scale;
                        index = dimensionMatch.PerfectVariant ? 10000 : -1;
                    }

                    if (!isVaild)
                    {
                        return new SortFrame(-1, 0.0, rotationTemp, null, null);
                    }

                    if (index != 0)
                    {
                        if ((height > width || sourceGeometry != null) && TOP_FRAME.Contains(string.Format("{0}:{1}", p.DisplayName, frameScale)))
                        {
                            index = 9;
                        }
                        else if (sourceGeometry == null && height < width && "A4".Equals(p.DisplayName))
                        {
                            index = -1;
                        }
                        else if (LEVEL1_SCALE.Contains(frameScale))
                        {
                            index = 11;
                        }
                        else if (LEVEL2_SCALE.Contains(frameScale))
                        {
                            index = 10002;
                        }
                        else if (yCTUpFrameScaleMode != FrameScaleMode.StandardOnly)
                        {
                            if ((yCTUpFrameScaleMode == FrameScaleMode.Scale5 && frameScale % 10 != 0)
                                || (yCTUpFrameScaleMode == FrameScaleMode.Scale10 && frameScale % 5 != 0))
                            {
                                index = -1;
                            }
                            else if (frameScale % 100 == 0)
                            {
                                index = 10003;
                            }
                            else if (frameScale % 50 == 0)
                            {
                                index = 10004;
                            }
                            else if (frameScale % 10 == 0)
                            {
                                index = 10005;
                            }
                            else if (frameScale % 5 == 0)
                            {
                                index = 10006;
                            }
                            else
                            {
                                index = 100000000 + frameScale;
                            }
                        }
                    }

                    return new SortFrame(index, frameScale, rotationTemp, bounds, p) { Dimensions = dimensionMatch };
                }).
                    Where(p => p.Index >= 0 && p.Frame != null).
                    OrderBy(p => p.Index).
                    ThenByDescending(p => Math.Min(p.Frame.Measurement.Width, p.Frame.Measurement.Height)).

                    ToList();
            }

            // If any candidate matches exactly by dimensions, only exact candidates are kept.
            // Otherwise, if an accepted series match exists, only candidates at the nearest
            // distance (within 1e-7) are kept. If those differ in measurement or scale, the match
            // is ambiguous and the method returns false.
            var exactGeometryScales = scaleFrameList.Where(p => p.Dimensions.Exact).ToList();
            if (exactGeometryScales.Count > 0) scaleFrameList = exactGeometryScales;
            else if (scaleFrameList.Any(p => p.Dimensions.IsSeries && p.Dimensions.Accepted))
            {
                double nearest = scaleFrameList.OrderBy(p => p.Dimensions.Distance).First().Dimensions.Distance;
                scaleFrameList = scaleFrameList.Where(p => Math.Abs(p.Dimensions.Distance - nearest) <= 1e-7).ToList();
                var first = scaleFrameList[0];
                if (scaleFrameList.Any(p => p.Frame.Measurement != first.Frame.Measurement || p.Scale != first.Scale)) return false;
            }

            if (scaleFrameList.Count > 0)
            {
                // GetStardandFrame returns the first entry unless the size-text check selects
                // another one.
                var perScale = GetStardandFrame(scaleFrameList, sourceGeometry);
                frame = perScale.Frame;
                scaleTemp = perScale.Scale;
            }

            if (frame == null)
            {
                return false;
            }

            scale = scaleTemp;
            rotation = rotationTemp;
            return true;
        }

        /// <summary>
        /// 检查能否在选择的矩形区域插入非标准图幅
        /// </summary>
        /// <param name="entity">要检测的对象</param>
        /// <param name="frameCollection">图框集合</param>
        /// <param name="tx">图形数据库</param>
        /// <param name="bounds">矩形</param>
        /// <param name="minScale">最小缩放比例</param>
        /// <param name="frame">图框对象</param>
        /// <param name="scale">缩放比例</param>
        /// <param name="matchRotation">匹配旋转方向</param>
        /// <returns>能否插入图框</returns>
        public bool CanInsertNonStandardFrame(Entity entity, FrameCollection frameCollection, Transaction tx, Rectangle bounds, double minScale, out Frame frame, out double scale, out Rotation rotation, Rotation? matchRotation = default(Rotation?))
        {
            // Same failure values and "YCT_FRAME" exclusion as CanInsertFrame, but matching is by
            // aspect ratio only: the scale comes from the short sides and is rounded to two
            // decimals, and candidates below minScale are dropped.
            frame = null;
            scale = 1;
            rotation = Rotation.Angle0;

            //扩展字典判断 2015.11.20
            ObjectId extDictId = entity.ExtensionDictionary;
            bool YcFlag = false;
            if (!extDictId.IsNull)
            {
                using (DBDictionary extDict = tx.GetObject(entity.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary)
                {
                    ObjectId ydFlag = ObjectId.Null;
                    try
                    {
                        if (extDict.Contains("YCT_FRAME"))
                        {
                            ydFlag = extDict.GetAt("YCT_FRAME");
                        }
                    }
                    catch
                    {
                        ydFlag = ObjectId.Null;
                    }
                    if (ydFlag != ObjectId.Null)
                    {
                        YcFlag = true;
                    }
                    if (YcFlag)
                    {
                        return false;
                    }

                }

            }

            // Sizes are rounded half up to whole units before the ratio and scale are computed.
            double width = bounds.RightTop.X - bounds.LeftBottom.X;
            double height = bounds.RightTop.Y - bounds.LeftBottom.Y;

            width = (int)(width + 0.5);
            height = (int)(height + 0.5);

            BlockReference br = entity as BlockReference;

            Rotation rotationTemp = Rotation.Angle0;

            if (YCTSettings.Instance.SmartFrameEnableAdjustRotation)
            {
                // 图框判断优化
                if (width < height)
                {
                    rotationTemp = Rotation.Angle270;
                }
                else
                {
                    rotationTemp = Rotation.Angle0;
                }
            }
            else
            {
                if (br != null)
                {
                    rotationTemp = br.GetYCTRotation();
                }
                Polyline polyline = entity as Polyline;
                if (polyline != null)
                {
                    rotationTemp = polyline.GetYCTRotation();
                }
                ProxyEntity proxyEntity = entity as ProxyEntity;
                if (proxyEntity != null)
                {
                    rotationTemp = proxyEntity.GetYCTRotation();
                }
            }

            // Short side over long side of the rounded box, compared with each frame's own ratio
            // below.
            double frameChangkuanbi = Math.Min(width, height) / Math.Max(width, height);

            if (matchRotation != null && matchRotation.HasValue)
            {
                rotationTemp = matchRotation.Value;
            }

            double scaleTemp = 0;

            List<Frame> frames = frameCollection.ToList();

            switch (rotationTemp)
            {
                case Rotation.Angle0:
                case Rotation.Angle180:
                    frames = frames.OrderBy(p => p.DirectionMode == DirectionMode.Portrait ? 0 : (p.DirectionMode == DirectionMode.Landscape ? 1 : 2)).ToList();
                    break;
                case Rotation.Angle90:
                case Rotation.Angle270:
                    frames = frames.OrderByDescending(p => p.DirectionMode == DirectionMode.Portrait ? 0 : (p.DirectionMode == DirectionMode.Landscape ? 1 : 2)).ToList();
                    break;
            }

            List<SortFrame> scaleFrameList = frames.Select(p =>
            {
                // Example: a short side of 1234 against a frame short side of 297 gives 4.1549,
                // rounded to 4.15.
                double frameScale = (int)(Math.Min(width, height) / Math.Min(p.Measurement.Width, p.Measurement.Height) * 100 + 0.5) / 100.0;

                // The index is the absolute difference between the box ratio and the frame ratio,
                // so the closest aspect wins, with ties going to the frame with the larger short
                // side; a scale below minScale gets -1 and is filtered out.
                return new SortFrame(frameScale < minScale ? -1 : Math.Abs(frameChangkuanbi - Math.Min(p.Measurement.Width, p.Measurement.Height) * 1.0 / Math.Max(p.Measurement.Width, p.Measurement.Height)), frameScale, rotationTemp, bounds, p);
            }).
                Where(p => p.Index >= 0 && p.Frame != null).
                OrderBy(p => p.Index).
                ThenByDescending(p => Math.Min(p.Frame.Measurement.Width, p.Frame.Measurement.Height)).

                ToList();

            if (scaleFrameList.Count > 0)
            {
                // The first entry is the closest aspect match; no size-text check is applied to
                // non-standard frames.
                var perScale = scaleFrameList[0];
                frame = perScale.Frame;
                scaleTemp = perScale.Scale;
            }

            if (frame == null)
            {
                return false;
            }

            scale = scaleTemp;
            rotation = rotationTemp;
            return true;
        }

        /// <summary>
        /// 获取正确的标准图框
        /// </summary>
        /// <param name="frames"></param>
        /// <param name="sourceGeometry"></param>
        /// <returns></returns>
        private SortFrame GetStardandFrame(List<SortFrame> frames, FrameGeometry sourceGeometry = null)
        {

            // With TuqianTufuXiuzhengShibie on and more than one candidate, each candidate whose
            // scale is in either list or divisible by 5 is checked in turn. The first whose frame
            // size is known and whose size text in its area starts with that size's name is
            // returned. When SizeAttName is null or empty, only frames that define RelSizeRect are
            // kept for this check.
            if (YCTSettings.Instance.TuqianTufuXiuzhengShibie)
            {
                if (frames.Count > 1)
                {
                    List<SortFrame> broadScaleList = frames.Where(p => LEVEL1_SCALE.Contains((int)p.Scale) || LEVEL2_SCALE.Contains((int)p.Scale) || p.Scale % 5 == 0).ToList();
                    if (broadScaleList.Count > 1)
                    {
                        if (string.IsNullOrEmpty(YCTSettings.Instance.SizeAttName) && string.IsNullOrEmpty(YCTSettings.Instance.SizeAttName))
                        {
                            broadScaleList = broadScaleList.Where(p => p.Frame.RelSizeRect != null).ToList();
                        }

                        SortFrame selectFrame = broadScaleList.FirstOrDefault(p =>
                        {
                            FrameSize frameSize = p.Frame.GetFrameSize();
                            if (frameSize == FrameSize.Unknown)
                            {
                                return false;
                            }

                            if (!LEVEL1_SCALE.Contains((int)p.Scale) && !LEVEL2_SCALE.Contains((int)p.Scale) && p.Scale % 5 != 0)
                            {
                                return false;
                            }

                            // The text is read in the candidate's own bounds and rotation, through
                            // the geometry-aware selection when the source is rotated.
                            string tuqianSize = TextDataHelper.ConvertToOneString(sourceGeometry == null ? _database.SelectTextsInView(p.Bounds, YCTSettings.Instance.SizeAttName, YCTSettings.Instance.SizeLayerName,
                            p.Frame.GetSizeRect(p.Bounds, p.Rotation)) : _database.SelectFrameTexts(sourceGeometry, p.Bounds, YCTSettings.Instance.SizeAttName, YCTSettings.Instance.SizeLayerName,
                            p.Frame.GetSizeRect(p.Bounds, p.Rotation), YCTSettings.Instance.WenziShibieFangshi), p.Rotation);

                            if (string.IsNullOrEmpty(tuqianSize))
                            {
                                return false;
                            }

                            return tuqianSize.StartsWith(frameSize.ToString());
                        });

                        if (selectFrame != null)
                        {
                            return selectFrame;
                        }
                    }
                }
            }

            // Falls back to the best-ranked candidate; callers only call this with a non-empty
            // list.
            return frames[0];
        }

        /// <summary>
        /// 插入图框
        /// </summary>
        /// <param name="entity">图元</param>
        /// <param name="bounds">外边框</param>
        /// <param name="frame">图框</param>
        /// <param name="scale">缩放比例</param>
        /// <param name="rotation">旋转方向</param>
        /// <param name="trans">图形数据库</param>
        /// <param name="db">图形数据库</param>
        private FrameBlock InsertFrame(Entity entity, Point3D position, Rectangle bounds, Frame frame, double scale, Rotation rotation, bool isStardandFrame, Transaction trans, Database db, FrameGeometry geometry = null)
        {

            #region 插入

            //存储到快速图层
            string spacename = DwgHelper.InModelSpace() ? BlockTableRecord.ModelSpace : BlockTableRecord.PaperSpace;

            // Appends a frame block to model or paper space, depending on which one is current,
            // inside the caller's transaction. Position and rotation are then corrected for
            // rotated geometry, and the result is returned as a FrameBlock.
            using (BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForWrite, true, true))
            {
                using (BlockTableRecord btr = (BlockTableRecord)trans.GetObject(bt[spacename], OpenMode.ForWrite, true, true))
                {
                    //向图形数据库添加图层
                    ObjectId layerId = Jigger.GetLayerID(db.LayerTableId, trans);
                    double width = 0, height = 0;
                    // For 90° and 270° the box sides are swapped so width and height follow the
                    // frame's own axes. Example: a box 297 wide and 420 tall at Angle270 gives
                    // width 420 and height 297.
                    if (rotation == Rotation.Angle0 || rotation == Rotation.Angle180)
                    {
                        width = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
                        height = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
                    }
                    else
                    {
                        width = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
                        height = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
                    }

                    // A rotated frame is built in a local rectangle from the origin with the
                    // geometry's own sides; it is placed in the drawing after appending.
                    Rectangle localBounds = bounds;
                    if (geometry != null)
                    {
                        width = geometry.Width;
                        height = geometry.Height;
                        localBounds = new Rectangle { LeftBottom = new Point3D(0, 0, 0), RightTop = new Point3D(width, height, 0) };
                    }
                    BlockReference blockRef = Jigger.AppendMyFrame(db, bt, btr, layerId, entity, localBounds, frame, width,
                            height, rotation, scale, isStardandFrame, trans, out var frameBounds, false);
                    // The geometry only got here after TryGetXYRotation succeeded in TryGetExtent
                    // or GetOrientedPolylineGeometry, so the returned rotation is valid. The block
                    // is moved to the geometry origin, turned by that angle, and its bounds are
                    // taken from the geometry.
                    if (geometry != null)
                    {
                        double rotationRadians;
                        geometry.TryGetXYRotation(out rotationRadians);
                        blockRef.Position = geometry.Origin.ToACPoint();
                        blockRef.Rotation = rotationRadians;
                        frameBounds = geometry.Bounds;
                    }

                    // The record keeps the box the candidate was matched on, together with the
                    // bounds reported for the appended block.
                    return DwgDatabase.GenerateFrameBlock(blockRef, position, bounds, frame, scale, rotation, frameBounds, trans);
                }
            }

            #endregion
        }

        private Point3D GetPosition(Rectangle bounds, Rotation rotation)
        {
            // Picks the box corner used as the insertion point for each rotation: left-bottom for
            // 0°, right-bottom for 90°, right-top for 180°, left-top for 270°. The 90° and 270°
            // corners get Z = 0, and any other value falls back to left-bottom.
            switch (rotation)
            {
                case Rotation.Angle0:
                    return bounds.LeftBottom;
                case Rotation.Angle90:
                    return new Point3D(bounds.RightTop.X, bounds.LeftBottom.Y, 0);
                case Rotation.Angle180:
                    return bounds.RightTop;
                case Rotation.Angle270:
                    return new Point3D(bounds.LeftBottom.X, bounds.RightTop.Y, 0);
            }

            return bounds.LeftBottom;
        }
    }
}
