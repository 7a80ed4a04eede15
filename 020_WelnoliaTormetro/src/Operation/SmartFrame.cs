/*
 * Recognizes drawing frames in the active AutoCAD document by matching rectangles found in each
 * print-range space against the frame styles in FrameCollection, then either inserts frame block
 * references or only builds FrameBlock records. The public entry points run on the AutoCAD thread
 * and visit each space in turn. For each space, insert mode first loads frames already inserted on
 * the frame layer; then block references and lightweight polylines pass through
 * SmartInsertFrameInternal, which recurses into external references, works out extents and hands
 * candidates to TryInsertFrame. TryInsertFrame checks each candidate against frames already
 * recorded and asks CanInsertFrame or CanInsertNonStandardFrame for a frame style, scale and
 * rotation. The list of recorded FrameBlocks, the per-frame-ID counts and the progress counters
 * are passed by reference through the whole chain, and the starting space is restored in a finally
 * block.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.DotNetPart.Core.Extensions;
using Welnolia.Tormetro.DotNetPart.Delegates;
using Welnolia.Tormetro.DotNetPart.Linq;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Frame = Welnolia.Tormetro.Core.Entity.Frame;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// 智能识图
    /// </summary>
    internal class SmartFrame : ISmartFrame
    {
        /// <summary>
        /// Caches whether TangentFrameSizes is installed; null means not yet probed. Both public
        /// entry points reset it to null, so the check runs at most once per recognition run.
        /// </summary>
        private bool? _tangentInstalled;

        /// <summary>
        /// Feeds the tangentAliases argument of FrameDimensionCompatibility.Check. When
        /// SmartFrameEnableWucha is on it returns true without probing; otherwise the first read
        /// probes TangentFrameSizes.IsInstalled and later reads reuse the cached answer.
        /// </summary>
        private bool TangentAliasesEnabled
        {
            get
            {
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

        /// <summary>
        /// Takes the non-standard recognition switch from the settings when the caller does not
        /// pass one.
        /// </summary>
        public SmartFrame() : this(YCTSettings.Instance.EnabledSmartInsertNonStandardFrame)
        {
        }

        /// <summary>
        /// Used for space switching, current space names and the text lookups that fill FrameBlock
        /// fields. It is created with the instance and never replaced.
        /// </summary>
        private IDatabase _database = new DwgDatabase();
        public SmartFrame(bool recognizeNonStandard)
        {
            RecognizeNonStandard = recognizeNonStandard;
        }

        /// <inheritdoc />
        public bool RecognizeNonStandard { get; set; }


        /// <inheritdoc />
        public IDatabase Database { get => _database; }

        /// <summary>
        /// 智能识图总方位
        /// </summary>
        /// <param name="onFrameReadProgress">事件方法</param>
        /// <param name="committedCounts">采用调用者提供的提交结果容器</param>
        public SortedList<decimal, int> SmartInsertFrame(FrameReadProgress onFrameReadProgress, SortedList<decimal, int> committedCounts = null)
        {
            // Forces TangentAliasesEnabled to probe again, so a change in installation state
            // between runs is noticed.
            _tangentInstalled = null;
            SortedList<decimal, int> res = null;
            // When the call arrives from outside the AutoCAD thread, the work is marshalled
            // through ACadHelper.Invoke. The lambda writes into res, which is then returned.
            if (ACadHelper.NeedInvoke)
            {
                ACadHelper.Invoke(() => res = SmartInsertFrameInternal(onFrameReadProgress, committedCounts));
            }
            else
            {
                res = SmartInsertFrameInternal(onFrameReadProgress, committedCounts);
            }
            return res;
        }

        /// <inheritdoc />
        public List<FrameBlock> SmartReadFrameBlocks(FrameReadProgress onFrameReadProgress)
        {
            _tangentInstalled = null;
            List<FrameBlock> res = null;
            if (ACadHelper.NeedInvoke)
            {
                ACadHelper.Invoke(() => res = SmartReadFrameBlocksInternal(onFrameReadProgress));
            }
            else
            {
                res = SmartReadFrameBlocksInternal(onFrameReadProgress);
            }
            // An empty list is returned instead of null if the marshalled delegate left res unset.
            return res ?? new List<FrameBlock>();
        }

        /// <inheritdoc />
        public void Print()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            // The trailing newline acts as Enter for the command. SendStringToExecute queues the
            // text for the document's command line, so the print command runs after this method
            // returns and not during it.
            doc.SendStringToExecute("YCT_PLDY\n", false, false, false);
        }

        /// <summary>
        /// Insert-mode driver over every print-range space. It records the starting space ("Model"
        /// when TileMode is set, otherwise the current layout name), fills one shared count table,
        /// and restores and verifies the starting space when it finishes.
        /// </summary>
        private SortedList<decimal, int> SmartInsertFrameInternal(FrameReadProgress frameReadProgress, SortedList<decimal, int> committedCounts)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            string originSpace = doc.Database.TileMode ? "Model" : LayoutManager.Current.CurrentLayout;

            // A caller-supplied container is cleared and reused instead of replaced, so the caller
            // holding it sees each published update while recognition is still running.
            SortedList<decimal, int> result = committedCounts ?? new SortedList<decimal, int>();
            result.Clear();
            try
            {
                List<string> printRangeSpaceNames = _database.GetPrintRangeSpaceNames();
                int doerrorIndex = 0;
                foreach (string printRangeSpaceName in printRangeSpaceNames)
                {
                    doerrorIndex++;
                    frameReadProgress?.Invoke(new FrameReadProgressEventArgs(printRangeSpaceName, printRangeSpaceNames.Count, doerrorIndex));
                    // A snapshot of the totals from earlier spaces. Each publish rebuilds result
                    // as snapshot plus the current space's counts, so the two publishes per space
                    // do not add twice. Example: earlier spaces {X:2}; the first publish {X:1}
                    // gives {X:3}; the second publish {X:2, Y:1} gives {X:4, Y:1}, not {X:5, Y:1}.
                    var previousSpaces = new SortedList<decimal, int>(result);
                    SmartInsertFrameInternal(frameReadProgress, printRangeSpaceName, counts =>
                    {
                        result.Clear();
                        foreach (var item in previousSpaces) result.Add(item.Key, item.Value);
                        foreach (var item in counts)
                        {
                            // Adds this space's count to any earlier total for the same frame ID;
                            // a missing key counts as 0.
                            result[item.Key] = (result.ContainsKey(item.Key) ? result[item.Key] : 0) + item.Value;
                        }
                    });
                }
            }
            finally
            {
                try
                {
                    // Runs even when recognition throws. Any failure here, and any case where the
                    // active document or space differs from where the run started, is wrapped in
                    // RecognitionSpaceRestoreException. An exception thrown from a finally block
                    // replaces the exception that was already in flight from the try block.
                    _database.SwitchToSpaceAndZoomAll(originSpace);
                    string restoredSpace = doc.Database.TileMode ? "Model" : LayoutManager.Current.CurrentLayout;
                    if (doc != Application.DocumentManager.MdiActiveDocument || restoredSpace != originSpace)
                    {
                        // Raised on purpose so that the mismatch is wrapped by the catch below
                        // like every other restore failure.
                        throw new InvalidOperationException("识图前后的活动文档或布局不一致。");
                    }
                }
                catch (Exception ex)
                {
                    throw new RecognitionSpaceRestoreException(ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Read-only driver. It collects FrameBlocks from every print-range space without inserting
        /// entities and without loading frames that were inserted earlier. Unlike the insert
        /// driver, it restores the starting space by name and does not check the result afterwards.
        /// </summary>
        private List<FrameBlock> SmartReadFrameBlocksInternal(FrameReadProgress frameReadProgress)
        {
            var originSpaceName = _database.GetCurrentSpaceName();
            List<FrameBlock> frameBlocks = new List<FrameBlock>();
            try
            {
                List<string> printRangeSpaceNames = _database.GetPrintRangeSpaceNames();
                int doerrorIndex = 0;
                foreach (string printRangeSpaceName in printRangeSpaceNames)
                {
                    doerrorIndex++;
                    frameReadProgress?.Invoke(new FrameReadProgressEventArgs(printRangeSpaceName, printRangeSpaceNames.Count, doerrorIndex));
                    // insertEntities is false, so matches become plain FrameBlock records and any
                    // per-entity error aborts the whole read.
                    SmartReadOrInsertFrameInternal(frameReadProgress, printRangeSpaceName, false, out var spaceFrameBlocks);
                    frameBlocks.AddRange(spaceFrameBlocks);
                }
            }
            finally
            {
                _database.SwitchToSpaceAndZoomAll(originSpaceName);
            }
            return frameBlocks;
        }

        /// <summary>
        /// Insert-mode wrapper. The FrameBlock list is discarded because the results reach the
        /// caller through the returned counts and publishCounts.
        /// </summary>
        private SortedList<decimal, int> SmartInsertFrameInternal(FrameReadProgress frameReadProgress, string spaceName, Action<SortedList<decimal, int>> publishCounts)
        {
            return SmartReadOrInsertFrameInternal(frameReadProgress, spaceName, true, out var _, publishCounts);
        }

        /// <summary>
        /// Per-space core of both modes. It switches to the space, loads existing frames in insert
        /// mode, selects candidate entities, and runs a standard pass and an optional non-standard
        /// pass over them in one transaction. It returns the counts for this space only.
        /// </summary>
        private SortedList<decimal, int> SmartReadOrInsertFrameInternal(FrameReadProgress frameReadProgress, string spaceName, bool insertEntities, out List<FrameBlock> frameBlocks, Action<SortedList<decimal, int>> publishCounts = null)
        {
            // A null or empty name leaves the current space in place.
            if (!string.IsNullOrEmpty(spaceName))
            {
                Logger.Default.Debug("Begin to smart insert frame, spaceName:" + spaceName);
                _database.SwitchToSpaceAndZoomAll(spaceName);
            }
            else
            {
                Logger.Default.Debug("Begin to smart insert frame.");
            }
            // The wrapper below reads this variable through a closure each time it reports, so
            // assigning a new stage later changes every report that follows. Only the first stage
            // reports a determinate StageTotal, equal to half of Total, because GetFrameBlocks
            // reports its total doubled.
            string frameReadingStage = "读取已有图幅";
            if (frameReadProgress != null)
            {
                var observer = frameReadProgress;
                frameReadProgress = new FrameReadProgress(args =>
                {
                    args.Stage = frameReadingStage;
                    args.IsIndeterminate = frameReadingStage != "读取已有图幅";
                    args.StageTotal = args.IsIndeterminate ? 0 : args.Total / 2;
                    observer(args);
                });
            }

            // The three limits are read once per space and passed down to every size check. The
            // last one is truncated to int before GetFrameBlocks uses it.
            FrameCollection.Instance.GetChangkuanbi(out double minChangkuanbi, out double maxChangkuanbi, out double minChangkuan);

            // In read mode the FrameBlock list starts empty and totle stays 0, so frames inserted
            // earlier are neither counted nor used to block overlapping candidates.
            var res = new SortedList<decimal, int>();
            int totle = 0;

            //获取所有的图框
            frameBlocks = insertEntities ? GetFrameBlocks(frameReadProgress, minChangkuanbi, maxChangkuanbi, (int)minChangkuan, out totle, res, publishCounts) : new List<FrameBlock>();

            // From here on the wrapper reports the indeterminate matching stage.
            frameReadingStage = "匹配图框";
            // Layer names from the setting are lower-cased and split on '|', and empty pieces are
            // dropped. Example: "Frame||TK" gives ["frame", "tk"]. An empty setting yields no
            // names, which means no layer restriction.
            string[] layers = string.IsNullOrEmpty(YCTSettings.Instance.SmartFrameLayer) ? new string[0] : YCTSettings.Instance.SmartFrameLayer.ToLower().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            // Matching progress continues from the number of existing frames examined, so the bar
            // picks up where the loading stage ended.
            int progressDone = totle;
            int progressTotal = totle;
            int readCount = frameBlocks.Count;
            int successEntityCount = 0;


            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (var docLock = doc.LockDocument())
            {
                Database db = doc.Database;
                Editor editor = doc.Editor;

                // The filter requires: entity type in the enabled set (INSERT and/or LWPOLYLINE),
                // AND, when layers are configured, a layer in the list, AND DXF group 60 equal to
                // 0, which selects visible entities.
                List<TypedValue> typedValues = new List<TypedValue>();
                //块参照 以及 AcDbPolyline
                typedValues.Add(new TypedValue((int)DxfCode.Operator,"<or"));
                if (YCTSettings.Instance.SmartFrameEnableBlock) typedValues.Add(new TypedValue((int)DxfCode.Start, "INSERT"));
                if (YCTSettings.Instance.SmartFrameEnablePolyline) typedValues.Add(new TypedValue((int)DxfCode.Start, "LWPOLYLINE"));
                typedValues.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                //指定的图层
                if (layers.Length > 0)
                {
                    typedValues.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                    foreach (string layer in layers)
                    {
                        // Group code 8 is the layer name. Each configured name goes through
                        // DwgHelper.EscapeLayerName before it becomes a match pattern, because
                        // selection filters treat string values as wildcard patterns.
                        typedValues.Add(new TypedValue(8, DwgHelper.EscapeLayerName(layer)));
                    }
                    typedValues.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                }
                //可见
                typedValues.Add(new TypedValue(60, 0));

                SelectionFilter sf = new SelectionFilter(typedValues.ToArray());
                //点选择所有的图框有关图元
                var ss = editor.SelectAll(sf);
                // If the selection fails or is empty, no transaction starts and the space yields
                // only the counts loaded from existing frames.
                if (ss.Status == PromptStatus.OK)
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            //存在非标准图幅识别
                            var stmartInsertNonStandardFrame = RecognizeNonStandard;
                            // The total counts one pass over the selection, or two when the
                            // non-standard pass runs. Example: 5 existing frames, 40 selected,
                            // non-standard on: 5 + 40 × 2 = 85. ExternalReferenceInsertFrame can
                            // raise this total further while scanning.
                            progressTotal = totle + (ss.Value.Count * (stmartInsertNonStandardFrame ? 2 : 1));
                            frameReadProgress?.Invoke(new FrameReadProgressEventArgs(progressTotal, progressDone, readCount));
                            foreach (var objID in ss.Value)
                            {
                                progressDone++;
                                try
                                {
                                    // Entities whose owner is not the current space's block record
                                    // are skipped, so only entities placed directly in the current
                                    // space start a recognition.
                                    if (tr.GetObject(objID.ObjectId, OpenMode.ForRead).OwnerId != db.CurrentSpaceId) continue;
                                    // A fresh, empty parent chain is passed in: top-level entities
                                    // have no enclosing block references.
                                    SmartInsertFrameInternal(frameReadProgress, db, tr, objID.ObjectId, new List<BlockReference>(), layers, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref progressTotal, ref progressDone, ref readCount, ref successEntityCount, insertEntities);
                                }
                                catch (Exception ex)
                                {
                                    // Cancellation always propagates. In read mode any other error
                                    // aborts the read too; in insert mode it is logged and
                                    // uploaded, and the loop moves on to the next entity.
                                    if (ex is OperationCanceledException) throw;
                                    if (!insertEntities) throw;
                                    Logger.Default.Error(nameof(SmartInsertFrameInternal), ex);
                                    new ExceptionAnalyticsItem(ex).UploadAsync();
                                }
                                finally
                                {
                                    if (frameReadProgress != null)
                                    {
                                        frameReadProgress.Invoke(new FrameReadProgressEventArgs(progressTotal, progressDone, readCount));
                                        // Pumps Windows messages every tenth item so the progress
                                        // UI stays responsive during the long loop.
                                        if (progressDone % 10 == 0) System.Windows.Forms.Application.DoEvents();
                                    }
                                }
                            }

                            // The second pass runs only after every standard frame has been
                            // recorded, so TryInsertFrame can reject non-standard candidates that
                            // contain a standard frame or overlap any recorded frame.
                            if (stmartInsertNonStandardFrame)
                            {
                                frameReadingStage = "非标补充";
                                Logger.Default.Info("SmartInsertNonStandardFrame Start");
                                frameReadProgress?.Invoke(new FrameReadProgressEventArgs(progressTotal, progressDone, readCount));
                                foreach (var objID in ss.Value)
                                {
                                    progressDone++;
                                    try
                                    {
                                        if (tr.GetObject(objID.ObjectId, OpenMode.ForRead).OwnerId != db.CurrentSpaceId) continue;
                                        // The trailing true selects the relaxed size check and
                                        // CanInsertNonStandardFrame further down.
                                        SmartInsertFrameInternal(frameReadProgress, db, tr, objID.ObjectId, new List<BlockReference>(), layers, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref progressTotal, ref progressDone, ref readCount, ref successEntityCount, insertEntities, true);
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
                                        if (frameReadProgress != null)
                                        {
                                            frameReadProgress.Invoke(new FrameReadProgressEventArgs(progressTotal, progressDone, readCount));
                                            if (progressDone % 10 == 0) System.Windows.Forms.Application.DoEvents();
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Committed in finally, so frames inserted before a cancellation or
                            // error are kept, and the counts gathered so far are still published.
                            tr.Commit();
                            publishCounts?.Invoke(res);
                        }
                    }
                }
            }
            Logger.Default.Debug("End to smart insert frame.");
            return res;
        }

        /// <summary>
        /// Pushes the external reference onto the parent chain, scans its block definition for
        /// block references, polylines and proxy entities, and runs SmartInsertFrameInternal on
        /// each one. It returns true if any nested entity produced a frame. The reference is popped
        /// again in finally, so the chain is balanced even when a nested call throws.
        /// </summary>
        private bool ExternalReferenceInsertFrame(FrameReadProgress frameReadProgress, Database db, Transaction tr, BlockReference externalBlockRef, List<BlockReference> blockReferences, string[] layers, double minChangkuanbi, double maxChangkuanbi, double minChangkuan, List<FrameBlock> frameBlocks, SortedList<decimal, int> res, ref int totleCount, ref int doEventIndex, ref int readCount, ref int smartReadCount, bool insertEntities, bool stmartInsertNonStandardFrame)
        {
            bool flag = false;
            using (var block = tr.GetObject(externalBlockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                // An erased definition is skipped before the reference is pushed, so the finally
                // block below never pops an entry that was not added.
                if (block.IsErased) return flag;
                blockReferences.Add(externalBlockRef);
                try
                {
                    //所有的矩形
                    List<ObjectId> objIds = new List<ObjectId>();
                    // Filtering by ObjectId.ObjectClass lets the scan check each entry's type
                    // without opening it through the transaction.
                    var blockReferenceClass = RXObject.GetClass(typeof(BlockReference));
                    var polylineClass = RXObject.GetClass(typeof(Polyline));
                    var proxyEntityClass = RXObject.GetClass(typeof(ProxyEntity));
                    int scanIndex = 0;
                    foreach (var objId in block)
                    {
                        if (!objId.IsNull && !objId.IsErased)
                        {
                            //添加模型空间所有矩形
                            var objectClass = objId.ObjectClass;
                            if (objectClass.IsDerivedFrom(blockReferenceClass) || objectClass.IsDerivedFrom(polylineClass) || objectClass.IsDerivedFrom(proxyEntityClass))
                            {
                                objIds.Add(objId);
                                // Each qualifying nested entity enlarges the shared progress total
                                // while the run is already under way.
                                totleCount++;
                            }
                        }
                        // During long scans the UI is pumped every 256 entries, and the scanned
                        // count is reported as Detail text.
                        if (++scanIndex % 256 == 0 && frameReadProgress != null)
                        {
                            System.Windows.Forms.Application.DoEvents();
                            frameReadProgress.Invoke(new FrameReadProgressEventArgs(totleCount, doEventIndex, readCount)
                            {
                                Detail = "已扫描外参对象：" + scanIndex + "项"
                            });
                        }
                    }
                    foreach (var objID in objIds)
                    {
                        doEventIndex++;
                        try
                        {
                            if (null != frameReadProgress)
                            {
                                frameReadProgress.Invoke(new FrameReadProgressEventArgs(totleCount, doEventIndex, readCount));
                            }
                            var r = SmartInsertFrameInternal(frameReadProgress, db, tr, objID, blockReferences, layers, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref totleCount, ref doEventIndex, ref readCount, ref smartReadCount, insertEntities, stmartInsertNonStandardFrame);
                            // The non-short-circuit | keeps the result true once any nested entity
                            // has matched.
                            flag = flag | r;
                        }
                        catch (Exception ex)
                        {
                            if (ex is OperationCanceledException) throw;
                            // Same error policy as the top-level loops: read mode rethrows, insert
                            // mode logs and continues with the next nested entity.
                            if (!insertEntities) throw;
                            Logger.Default.Error("ExternalReferenceInsertFrame", ex);
                            new ExceptionAnalyticsItem(ex).UploadAsync();
                        }
                        finally
                        {
                            if (null != frameReadProgress)
                            {
                                frameReadProgress.Invoke(new FrameReadProgressEventArgs(totleCount, doEventIndex, readCount));
                                if (doEventIndex % 10 == 0) System.Windows.Forms.Application.DoEvents();
                            }
                        }
                    }
                }
                finally
                {
                    // Restores the parent chain for the caller's next sibling.
                    blockReferences.Remove(externalBlockRef);
                }
            }
            return flag;
        }

        /// <summary>
        /// Tests one entity, which may be nested inside the blockReferences chain, and records a
        /// frame for it when it matches. It returns true only when a frame was inserted or recorded
        /// for this entity or, for external references, for something inside it.
        /// </summary>
        private bool SmartInsertFrameInternal(FrameReadProgress frameReadProgress, Database db, Transaction tr, ObjectId objID, List<BlockReference> blockReferences, string[] layers, double minChangkuanbi, double maxChangkuanbi, double minChangkuan, List<FrameBlock> frameBlocks, SortedList<decimal, int> res, ref int totleCount, ref int doEventIndex, ref int readCount, ref int smartReadCount, bool insertEntities, bool stmartInsertNonStandardFrame = false)
        {
            bool flag = false;
            // The extra true arguments open the object even if it is erased or on a locked layer;
            // the erased state is checked right below.
            using (var obj = tr.GetObject(objID, OpenMode.ForRead, true, true))
            {
                var objE = obj as Entity;
                // Non-entities, invisible entities and erased entities yield false.
                if (null == objE || !objE.Visible || objE.IsErased) return flag;
                using (var layer = (LayerTableRecord)tr.GetObject(objE.LayerId, OpenMode.ForRead))
                {
                    // Entities on layers that are off or frozen are never recognized.
                    if (layer.IsOff || layer.IsFrozen) return flag;
                }

                //跳过图层不符合的图元
                if (layers.Length > 0)
                {
                    // The comparison is case-insensitive because the configured names were already
                    // lower-cased.
                    if (string.IsNullOrEmpty(objE.Layer) || !layers.Contains(objE.Layer.ToLower())) return flag;
                }

                // Polylines and proxy entities must also pass DwgHelper.IsFrameEntityVisible with
                // the parent chain. Block references skip that check here.
                if (!(objE is BlockReference))
                {
                    if (!DwgHelper.IsFrameEntityVisible(objE, tr, blockReferences)) return flag;
                }

                if (obj is BlockReference)
                {
                    var ent = obj as BlockReference;
                    if (!ent.Visible || ent.IsErased || ent.BlockTableRecord.IsNull || ent.BlockTableRecord.IsErased)
                        return flag;

                    bool hasPolyline = false;
                    // An external reference is handled in two steps: first it is searched for
                    // frames inside it, and only if none are found is it tried as a frame itself.
                    if (DwgHelper.IsExternalReference(tr, ent))
                    {
                        if (!YCTSettings.Instance.EnabledExternalReference)
                        {
                            return flag;
                        }
                        // This call can also set hasPolyline, but the value is reset before the
                        // block is examined as a candidate of its own.
                        Extents3d? blockReferenceExtent = ent.TryGetExtentFast(tr, ref hasPolyline);
                        if (blockReferenceExtent.HasValue && null != blockReferenceExtent)
                        {
                            //转到全局坐标系
                            var blockReferenceGlobalExtent = blockReferenceExtent.Value;
                            // The chain is walked from the innermost parent outwards. Example:
                            // chain [outer, inner]: the extent is first transformed by inner's
                            // BlockTransform and then by outer's, which yields coordinates in the
                            // current space.
                            for (int blockIndex = blockReferences.Count - 1; 0 <= blockIndex; blockIndex--)
                            {
                                blockReferenceGlobalExtent.TransformBy(blockReferences[blockIndex].BlockTransform);
                            }
                            // If a recorded frame already covers this whole reference in
                            // current-space coordinates, nothing inside it is examined.
                            blockReferenceExtent = blockReferenceGlobalExtent;
                            //边界范围内已有图框
                            if (HasFrame(frameBlocks, blockReferenceExtent.Value)) return flag;
                        }
                        //找到图幅则标记处理 否则递归处理子参照
                        if (ExternalReferenceInsertFrame(frameReadProgress, db, tr, ent, blockReferences, layers, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref totleCount, ref doEventIndex, ref readCount, ref smartReadCount, insertEntities, stmartInsertNonStandardFrame))
                        {
                            // A frame was found inside the reference, so the reference itself is
                            // not tried as a frame.
                            flag = true;
                            return flag;
                        }
                    }
                    // Cleared so that TryGetExtent alone decides whether a polyline fallback
                    // applies.
                    hasPolyline = false;
                    var geometry = default(FrameGeometry);
                    // geometry comes back non-null only when a rotated frame outline was found. In
                    // that case extents are already in current-space coordinates.
                    Extents3d? extents = TryGetExtent(ent, tr, ref hasPolyline, blockReferences, out geometry, stmartInsertNonStandardFrame);
                    Extents3d gExtents = default;
                    // Axis-aligned extents from the block are mapped through the parent chain by
                    // DwgHelper.GetLocalExtents; rotated geometry is used as it is.
                    if (extents.HasValue && null != extents)
                    {
                        //转换为当前坐标系下的范围
                        gExtents = geometry == null ? DwgHelper.GetLocalExtents(extents.Value, blockReferences) : extents.Value;
                    }
                    // Kept so that the fallback below can tell whether it found the same box that
                    // just failed.
                    var localExtents = gExtents;
                    // If no extent was found or the first match attempt failed, a second attempt
                    // with a different extent follows, subject to the settings.
                    if (!extents.HasValue || null == extents || !TryInsertFrame(db, tr, ent, gExtents, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities, geometry))
                    {
                        if (!YCTSettings.Instance.SmartFrameEnableBoundsAndRect) return flag;
                        // The fallback is skipped in the non-standard pass and for rotated
                        // geometry, where the first attempt is final.
                        if (stmartInsertNonStandardFrame || geometry != null) return false;
                        //图块范围识图失败再使用范围文字识图
                        extents = null;
                        // The second extent is computed only when the block contains polylines;
                        // otherwise extents stays null and the method returns false below.
                        if (hasPolyline)
                        {
                            bool hasOutline = false;
                            var visibleExtents = DwgHelper.ComputeVisibleExtent(ent, tr, ref hasOutline, blockReferences);
                            extents = hasOutline ? visibleExtents : ent.TryGetExtent(tr);
                        }
                        if (!extents.HasValue || null == extents) return flag;
                        //转换为当前坐标系下的范围
                        gExtents = DwgHelper.GetLocalExtents(extents.Value, blockReferences);
                        // Retrying with an identical box could not change the outcome, so it is
                        // skipped.
                        if (gExtents.IsEqualTo(localExtents)) return flag;

                        flag = TryInsertFrame(db, tr, ent, gExtents, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities);
                    }
                    else
                    {
                        flag = true;
                    }
                }
                else if (obj is Polyline)
                {
                    //可能是图框
                    var polyline = obj as Polyline;
                    // Fewer than four vertices cannot form a rectangle. With the line-width
                    // setting on, polylines that have width are excluded.
                    if (!polyline.Visible || polyline.NumberOfVertices < 4) return flag;
                    if (YCTSettings.Instance.SmartFrameBoundsAndRectLineWidth0 && polyline.HasWidth) return flag;
                    // A closed, straight-sided rectangle rotated off the axes is matched by its
                    // oriented geometry, with no fallback.
                    var orientedGeometry = GetOrientedPolylineGeometry(polyline, blockReferences);
                    if (orientedGeometry != null)
                    {
                        // The axis-aligned bounds of the rotated rectangle become the extents, and
                        // the geometry is passed along for width, height and placement.
                        var bounds = orientedGeometry.Bounds;
                        return TryInsertFrame(db, tr, polyline, new Extents3d(bounds.LeftBottom.ToACPoint(), bounds.RightTop.ToACPoint()), minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities, orientedGeometry);
                    }
                    //转换为当前坐标系下的范围
                    var polylineExtent = DwgHelper.ComputeExtent(polyline, tr);
                    // When no extent can be computed, the tolerant rectangle bounds are the only
                    // attempt made. They are non-null only when SmartFrameEnableWucha is on.
                    if (!polylineExtent.HasValue || null == polylineExtent)
                    {
                        var tolerantBounds = GetTolerantPolylineBounds(polyline, blockReferences, tr);
                        if (tolerantBounds == null) return flag;
                        return TryInsertFrame(db, tr, polyline, new Extents3d(tolerantBounds.LeftBottom.ToACPoint(), tolerantBounds.RightTop.ToACPoint()), minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities);
                    }
                    var gExtents = DwgHelper.GetLocalExtents(polylineExtent.Value, blockReferences);
                    var localExtents = gExtents;
                    // The polyline's extent in current-space coordinates is tried first.
                    if (!TryInsertFrame(db, tr, polyline, gExtents, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities))
                    {
                        // The fallback retries with polyline.TryGetExtent and skips the retry when
                        // it returns the same box.
                        if (!YCTSettings.Instance.SmartFrameEnableBoundsAndRect) return flag;
                        //矩形不图幅 则尝试获取边界范围
                        polylineExtent = polyline.TryGetExtent(tr);
                        if (!polylineExtent.HasValue || null == polylineExtent) return flag;

                        gExtents = DwgHelper.GetLocalExtents(polylineExtent.Value, blockReferences);
                        if (gExtents.IsEqualTo(localExtents)) return flag;

                        flag = TryInsertFrame(db, tr, polyline, gExtents, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities);
                    }
                    else
                    {
                        flag = true;
                    }
                }
                else if (obj is ProxyEntity)
                {
                    var pro = obj as ProxyEntity;
                    // Proxy entities are considered only when they lie on one fixed layer name.
                    if (!pro.Visible || "GiCAD_TuKuang" != pro.Layer) return flag;
                    //转换为当前坐标系下的范围
                    var proExtent = pro.TryGetExtent(tr);
                    if (!proExtent.HasValue || null == proExtent) return flag;
                    var gExtents = DwgHelper.GetLocalExtents(proExtent.Value, blockReferences);

                    // TryInsertFrame records the frame whenever it matches; the bounds-and-rect
                    // setting only decides whether true is returned to the caller.
                    if (TryInsertFrame(db, tr, pro, gExtents, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities) && YCTSettings.Instance.SmartFrameEnableBoundsAndRect)
                    {
                        flag = true;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Returns true when any recorded frame's geometry contains the given extents. The extents
        /// are turned into an axis-aligned FrameGeometry built from the minimum corner, the corner
        /// along X and the corner along Y. An empty list yields false.
        /// </summary>
        private bool HasFrame(List<FrameBlock> frameBlocks, Extents3d gExtents)
        {
            var minPoint = gExtents.MinPoint;
            var maxPoint = gExtents.MaxPoint;
            var extentsGeometry = new FrameGeometry(minPoint.ToYCTPoint(), new Point3D(maxPoint.X, minPoint.Y, minPoint.Z), new Point3D(minPoint.X, maxPoint.Y, minPoint.Z));
            foreach (var item in frameBlocks)
            {
                if (item.Geometry.Contains(extentsGeometry))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries up to three ways to size a block as a frame and returns null when none works or an
        /// error occurs. The geometry out value is set only for a rotated outline found by the
        /// first way. When requireOutline is true (the non-standard pass), the result of the first
        /// way is final.
        /// </summary>
        private Extents3d? TryGetExtent(BlockReference blockRef, Transaction tran, ref bool hasPolyline, List<BlockReference> blockReferences, out FrameGeometry geometry, bool requireOutline)
        {
            geometry = null;
            try
            {
                //方案1：获取块内所有边界范围伸缩至图幅尺寸图元 求边界范围
                if (YCTSettings.Instance.FrameType != FrameType.开启图幅样式尺寸图元识别)
                {
                    var actualGeometry = default(FrameGeometry);
                    // FrameType decides the mode argument, 0 or -1, passed to
                    // DwgHelper.ComputeFrameExtent. It also fills hasPolyline and may return the
                    // actual outline geometry.
                    var frameAreaExtent = DwgHelper.ComputeFrameExtent(blockRef, tran, YCTSettings.Instance.FrameType == FrameType.开启图幅样式实际尺寸图元识别 ? 0 : -1, ref hasPolyline, blockReferences, out actualGeometry);
                    if (actualGeometry != null)
                    {
                        var points = actualGeometry.Corners;
                        // The outline corners are carried out through every parent, innermost
                        // first, into current-space coordinates.
                        for (int i = blockReferences.Count - 1; i >= 0; i--)
                        {
                            points = points.Select(p => p.ToACPoint().TransformBy(blockReferences[i].BlockTransform).ToYCTPoint()).ToArray();
                        }
                        // The outline is kept as oriented geometry only when sin(2θ) is not close
                        // to zero, so the rotation is not a multiple of 90°. Example: θ = 30°
                        // gives sin 60° ≈ 0.87, so it is accepted; θ = 90° gives sin 180° ≈ 0, so
                        // it falls through to the axis-aligned extents.
                        if (FrameGeometry.TryFromRectangle(points, out var transformed) && transformed.TryGetXYRotation(out var rotation) && Math.Abs(Math.Sin(rotation * 2)) >= 1e-8)
                        {
                            geometry = transformed;
                            return new Extents3d(geometry.Bounds.LeftBottom.ToACPoint(), geometry.Bounds.RightTop.ToACPoint());
                        }
                    }
                    // The frame-area extent is returned when it exists, when the block has no
                    // polylines that could give a better box, or when the caller requires the
                    // outline.
                    if (frameAreaExtent.HasValue || !hasPolyline || requireOutline)
                    {
                        return frameAreaExtent;
                    }
                }

                //方案2：获取块内图元的可见边界
                bool flag = false;
                // Second way: the visible extent counts only when ComputeVisibleExtent reports an
                // outline through flag.
                var visibleExtents = DwgHelper.ComputeVisibleExtent(blockRef, tran, ref flag, blockReferences);
                if (flag)
                {
                    return visibleExtents;
                }

                //方案3：获取块参照的边界范围
                if (YCTSettings.Instance.FrameType == FrameType.开启图幅样式尺寸图元识别) return blockRef.TryGetExtentFast(tran, ref hasPolyline);
                // Last resort: the plain extent of the block reference. The fast variant above is
                // used only under the size-entity FrameType, and it also updates hasPolyline.
                return blockRef.TryGetExtent(tran);
            }
            catch (Exception e)
            {
                // Cancellation propagates. Any other failure is logged at debug level and turned
                // into null, which sends the caller to its fallback or rejection path.
                if (e is OperationCanceledException) throw;
                Logger.Default.Debug(e);
                return null;
            }
        }

        /// <summary>
        /// Returns the four corners of a straight-sided closed polyline in current-space
        /// coordinates, or null. It accepts 4 vertices with the Closed flag set, or 5 vertices
        /// whose last equals the first, whether or not Closed is set.
        /// </summary>
        private static Point3D[] GetClosedPolylinePoints(Polyline polyline, List<BlockReference> parents)
        {
            var numberOfVertices = polyline.NumberOfVertices;
            if (numberOfVertices != 4 && numberOfVertices != 5) return null;
            // An open 4-vertex polyline is rejected; an open 5-vertex one passes only when it
            // returns to its start.
            if (!polyline.Closed && (numberOfVertices != 5 || !polyline.GetPoint3dAt(0).IsEqualTo(polyline.GetPoint3dAt(4)))) return null;
            // A closed 5-vertex polyline must also end on its start point, so the fifth vertex can
            // be dropped.
            if (numberOfVertices == 5 && !polyline.GetPoint3dAt(0).IsEqualTo(polyline.GetPoint3dAt(4))) return null;

            var result = new Point3D[4];
            for (int i = 0; i < numberOfVertices; i++)
            {
                // Every vertex's bulge is checked, including the fifth; any arc segment rejects
                // the shape.
                if (polyline.GetBulgeAt(i) != 0) return null;
                if (i != 4)
                {
                    var point = polyline.GetPoint3dAt(i);
                    // Parents are applied innermost first, the same order used for external
                    // reference extents.
                    for (int j = parents.Count - 1; j >= 0; j--) point = point.TransformBy(parents[j].BlockTransform);
                    result[i] = point.ToYCTPoint();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns geometry only for a rectangle rotated off the axes. Axis-aligned rectangles,
        /// non-rectangles and shapes whose rotation cannot be read give null, which sends the
        /// caller to the extent-based path.
        /// </summary>
        private static FrameGeometry GetOrientedPolylineGeometry(Polyline polyline, List<BlockReference> parents)
        {
            if (!FrameGeometry.TryFromRectangle(GetClosedPolylinePoints(polyline, parents), out var geometry) || !geometry.TryGetXYRotation(out var rotation))
                return null;
            return Math.Abs(Math.Sin(rotation * 2)) < 1e-8 ? null : geometry;
        }

        /// <summary>
        /// Used only when SmartFrameEnableWucha is on. It takes the axis-aligned box of the
        /// polyline's corners, asks CanInsertFrame for a scale on that box, and rebuilds the shape
        /// with FrameGeometry.TryFromLocalRectangle at that scale. It returns the rebuilt bounds,
        /// or null if any step fails.
        /// </summary>
        private Rectangle GetTolerantPolylineBounds(Polyline polyline, List<BlockReference> parents, Transaction transaction)
        {
            if (!YCTSettings.Instance.SmartFrameEnableWucha)
            {
                return null;
            }
            var points = GetClosedPolylinePoints(polyline, parents);
            if (points == null)
            {
                return null;
            }

            // rightTop starts as its own copy, so the min and max updates below do not affect each
            // other. Example corners (10,5), (430,5), (430,302), (10,302) give (10,5)–(430,302).
            var leftBottom = new Point3D(points[0].X, points[0].Y, points[0].Z);
            var rightTop = new Point3D(leftBottom.X, leftBottom.Y, leftBottom.Z);
            foreach (var point in points)
            {
                leftBottom.X = Math.Min(leftBottom.X, point.X);
                leftBottom.Y = Math.Min(leftBottom.Y, point.Y);
                rightTop.X = Math.Max(rightTop.X, point.X);
                rightTop.Y = Math.Max(rightTop.Y, point.Y);
            }
            var bounds = new Rectangle { LeftBottom = leftBottom, RightTop = rightTop };

            // Only the scale from this match is used below; the frame and rotation it returns are
            // discarded.
            if (!CanInsertFrame(polyline, FrameCollection.Instance, transaction, bounds, out var frame, out var scale, out var rotation))
            {
                return null;
            }

            if (!FrameGeometry.TryFromLocalRectangle(points, out var geometry, scale))
            {
                return null;
            }

            return geometry.Bounds;
        }

        /// <summary>
        /// Accepts one candidate box if it passes the size limits, does not duplicate or partly
        /// overlap a recorded frame, and matches a frame style. It then inserts or records the
        /// frame, updates counts and the read counters, and removes any recorded frames the new one
        /// contains. It returns false without side effects on every rejection.
        /// </summary>
        private bool TryInsertFrame(Database db, Transaction tr, Entity entity, Extents3d gExtents, double minChangkuanbi, double maxChangkuanbi, double minChangkuan, List<FrameBlock> frameBlocks, SortedList<decimal, int> res, ref int readCount, ref int smartReadCount, bool stmartInsertNonStandardFrame, bool pumpMessages, bool insertEntities, FrameGeometry geometry = null)
        {
            var rectangle = new Rectangle()
            {
                LeftBottom = gExtents.MinPoint.ToYCTPoint(),
                RightTop = gExtents.MaxPoint.ToYCTPoint()
            };

            // Oriented geometry supplies its own width and height; otherwise the sides of the
            // axis-aligned box are used.
            var width = geometry == null ? (rectangle.RightTop.X - rectangle.LeftBottom.X) : geometry.Width;
            var height = geometry == null ? (rectangle.RightTop.Y - rectangle.LeftBottom.Y) : geometry.Height;
            var frameChangkuanbi = Math.Min(width, height) / Math.Max(width, height);
            // The short side must reach the minimum, halved in the non-standard pass before
            // truncation. Example: a minimum of 200 becomes 100. The short-to-long ratio must
            // reach minChangkuanbi, and only the standard pass also caps it at maxChangkuanbi.
            if (Math.Min(width, height) < (int)(minChangkuan / (stmartInsertNonStandardFrame ? 2 : 1)) || frameChangkuanbi < minChangkuanbi || (!stmartInsertNonStandardFrame && frameChangkuanbi > maxChangkuanbi)) return false;

            //非标图框记录当前图幅比例尺
            var scale = 1d;
            //图幅所在的图幅对象集
            List<FrameBlock> containsList = new List<FrameBlock>();
            // Each recorded frame is compared with the candidate: duplicates and partial overlaps
            // reject it, and recorded frames inside it are queued for replacement.
            foreach (FrameBlock fb in frameBlocks)
            {
                var fbGeometry = fb.Geometry;
                // When true, the comparison uses FrameGeometry, either because the candidate is
                // oriented or because the recorded frame's rotation is not a multiple of 90°. For
                // an axis-aligned candidate, its box is converted into a geometry first.
                var sheetAxisAligned = geometry != null || (fbGeometry.TryGetXYRotation(out var fbRotation) && Math.Abs(Math.Sin(fbRotation * 2)) >= 1e-8);
                var sheetGeometry = geometry;
                if (sheetAxisAligned && geometry == null)
                {
                    sheetGeometry = new FrameGeometry(rectangle.LeftBottom, new Point3D(rectangle.RightTop.X, rectangle.LeftBottom.Y, rectangle.LeftBottom.Z), new Point3D(rectangle.LeftBottom.X, rectangle.RightTop.Y, rectangle.LeftBottom.Z));
                }
                var fbInsideFrame = sheetAxisAligned ? sheetGeometry.Contains(fbGeometry) : rectangle.Contains(fb.FrameBounds);
                // Mutual containment, or an equal box in rectangle mode, means the frame is
                // already recorded.
                if (sheetAxisAligned ? (fbInsideFrame && fbGeometry.Contains(sheetGeometry)) : rectangle.Equals(fb.FrameBounds))
                {
                    return false;
                }
                // In the standard pass any contained frame is replaced. In the non-standard pass
                // only non-standard ones are replaced, and a contained standard frame rejects the
                // candidate.
                if (fbInsideFrame)
                {
                    if (!stmartInsertNonStandardFrame)
                    {
                        containsList.Add(fb);
                    }
                    else if (!fb.IsStardandFrame)
                    {
                        containsList.Add(fb);
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (sheetAxisAligned ? sheetGeometry.IntersectsWith(fbGeometry) : fb.FrameBounds.IntersectsWith(rectangle))
                {
                    // Overlapping a recorded frame without containing it rejects the candidate.
                    return false;
                }
                //已经存在的图幅 记录下当前最大的比例尺
                if (fb.IsStardandFrame)
                {
                    // Tracks the largest scale among recorded standard frames that stay. Example:
                    // largest 100 gives a non-standard minimum scale of 100 / 20 = 5; with no
                    // standard frames, scale stays 1 and the minimum is max(0.05, 0.5) = 0.5.
                    scale = fb.Scale > scale ? fb.Scale : scale;
                }
            }

            // An oriented candidate is matched in its own frame of reference, as a box from the
            // origin with its own width and height, and with Horizontal rotation forced.
            var newBounds = geometry == null ? rectangle : new Rectangle { LeftBottom = new Point3D(0, 0, 0), RightTop = new Point3D(width, height, 0) };
            var nonStandardRotation = geometry == null ? (Rotation?)null : Rotation.Horizontal;
            // The non-standard pass uses ratio-based matching with a minimum scale. The standard
            // pass uses size matching and may also get the source geometry for text lookups.
            if (stmartInsertNonStandardFrame ? CanInsertNonStandardFrame(entity, FrameCollection.Instance, tr, newBounds, Math.Max(scale / 20, 0.5), out var frame, out var scale2, out var rotation2, nonStandardRotation) : CanInsertFrame(entity, FrameCollection.Instance, tr, newBounds, out frame, out scale2, out rotation2, nonStandardRotation, geometry))
            {
                if (pumpMessages)
                {
                    //保存图框时候消息泵保持活跃
                    System.Windows.Forms.Application.DoEvents();
                }

                // Axis-aligned frames are placed at the corner chosen by GetPosition for the
                // matched rotation; oriented frames at their geometry origin.
                Point3D position = geometry == null ? GetPosition(rectangle, rotation2) : geometry.Origin;
                FrameBlock fb = insertEntities ? InsertFrame(entity, position, rectangle, frame, scale2, rotation2, !stmartInsertNonStandardFrame, tr, db, geometry) : CreateFrameBlock(position, rectangle, frame, scale2, rotation2, !stmartInsertNonStandardFrame, geometry);
                // Marks an axis-aligned frame whose matched rotation differs from the entity's own
                // rotation.
                fb.IsAdjustRotation = geometry == null && rotation2 != entity.GetYCTRotation();
                //记录图幅
                frameBlocks.Add(fb);
                if (!res.ContainsKey(frame.ID))
                {
                    res.Add(frame.ID, 0);
                }
                // Counts are kept per frame ID. A missing key is added at 0 first, so the first
                // match gives 1.
                res[frame.ID] = res[frame.ID] + 1;
                readCount = readCount + 1;
                smartReadCount = smartReadCount + 1;
                Logger.Default.DebugFormat("Smart Insert Frame. Name:{0} ; Scale:{1} ; Position:{2}; Width:{3}; Height:{4} ", frame.DisplayName, scale2, position, width, height);
                if (containsList.Count > 0)
                {
                    //存在标准图框情况 移除包含的非标图框
                    Logger.Default.DebugFormat("找到更大图幅，移除小图幅：{0}", containsList.Count);
                    // Each replaced frame loses its block (insert mode only), its list entry and
                    // one count. A frame ID whose count reaches zero is removed from the table
                    // entirely.
                    foreach (var fb2 in containsList)
                    {
                        if (insertEntities) RemoveBlock(db, tr, fb2.ObjectID);
                        frameBlocks.Remove(fb2);
                        res[fb2.Frame.ID] = res[fb2.Frame.ID] - 1;
                        readCount = readCount - 1;
                        smartReadCount = smartReadCount - 1;
                        if (res[fb2.Frame.ID] <= 0)
                        {
                            res.Remove(fb2.Frame.ID);
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the FrameBlock record used in read mode and fills its item, name, number and size
        /// text from the drawing. Item and size regions are looked up only for standard frames; a
        /// null region is passed otherwise.
        /// </summary>
        private FrameBlock CreateFrameBlock(Point3D position, Rectangle bounds, Frame frame, double scale, Rotation rotation, bool isStandardFrame, FrameGeometry geometry = null)
        {
            if (geometry != null)
            {
                var frameBlock = new FrameBlock(geometry, rotation, scale, 0, isStandardFrame)
                {
                    Frame = frame,
                    FrameBounds = geometry.Bounds,
                    Space = _database.GetCurrentSpaceName()
                };
                var local = new Rectangle { LeftBottom = new Point3D(0, 0, 0), RightTop = new Point3D(geometry.Width, geometry.Height, 0) };
                // For oriented geometry, the text regions are given in the frame's local box, from
                // the origin to width by height, with Horizontal rotation, and SelectFrameTexts
                // maps them onto the rotated outline.
                frameBlock.Item = TextDataHelper.ConvertToOneString(_database.SelectFrameTexts(geometry, local, YCTSettings.Instance.ItemAttName, YCTSettings.Instance.ItemLayerName, isStandardFrame ? frame.GetItemRect(local, Rotation.Horizontal) : null, YCTSettings.Instance.WenziShibieFangshi), Rotation.Horizontal);
                frameBlock.Name = TextDataHelper.ConvertToOneString(_database.SelectFrameTexts(geometry, local, YCTSettings.Instance.NameAttName, YCTSettings.Instance.NameLayerName, frame.GetTitleRect(local, Rotation.Horizontal), YCTSettings.Instance.WenziShibieFangshi), Rotation.Horizontal);
                frameBlock.Number = TextDataHelper.ConvertToOneString(_database.SelectFrameTexts(geometry, local, YCTSettings.Instance.NumberAttName, YCTSettings.Instance.NumberLayerName, frame.GetNumberRect(local, Rotation.Horizontal), YCTSettings.Instance.WenziShibieFangshi), Rotation.Horizontal);
                frameBlock.TuqianSize = TextDataHelper.ConvertToOneString(_database.SelectFrameTexts(geometry, local, YCTSettings.Instance.SizeAttName, YCTSettings.Instance.SizeLayerName, isStandardFrame ? frame.GetSizeRect(local, Rotation.Horizontal) : null, YCTSettings.Instance.WenziShibieFangshi), Rotation.Horizontal);
                return frameBlock;
            }
            else
            {
                // The box sides are passed as the longer and the shorter side, so a portrait box
                // still yields width ≥ height on the record.
                var width = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
                var height = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
                return new FrameBlock(position, Math.Max(width, height), Math.Min(width, height), rotation, scale, 0, isStandardFrame)
                {
                    Frame = frame,
                    FrameBounds = new Rectangle() { LeftBottom = new Point3D(bounds.LeftBottom.X, bounds.LeftBottom.Y, bounds.LeftBottom.Z), RightTop = new Point3D(bounds.RightTop.X, bounds.RightTop.Y, bounds.RightTop.Z) },
                    Space = _database.GetCurrentSpaceName(),
                    Item = TextDataHelper.ConvertToOneString(_database.SelectTextsInView(bounds, YCTSettings.Instance.ItemAttName, YCTSettings.Instance.ItemLayerName, isStandardFrame ? frame.GetItemRect(bounds, rotation) : null), rotation),
                    Name = TextDataHelper.ConvertToOneString(_database.SelectTextsInView(bounds, YCTSettings.Instance.NameAttName, YCTSettings.Instance.NameLayerName, frame.GetTitleRect(bounds, rotation)), rotation),
                    Number = TextDataHelper.ConvertToOneString(_database.SelectTextsInView(bounds, YCTSettings.Instance.NumberAttName, YCTSettings.Instance.NumberLayerName, frame.GetNumberRect(bounds, rotation)), rotation),
                    TuqianSize = TextDataHelper.ConvertToOneString(_database.SelectTextsInView(bounds, YCTSettings.Instance.SizeAttName, YCTSettings.Instance.SizeLayerName, isStandardFrame ? frame.GetSizeRect(bounds, rotation) : null), rotation),
                };
            }
        }

        /// <summary>
        /// blockObjectId holds a handle value. It is resolved without creating an id, and a null
        /// result is logged and ignored.
        /// </summary>
        private void RemoveBlock(Database db, Transaction tr, long blockObjectId)
        {
            try
            {
                var handle = new Handle(blockObjectId);
                var objectId = db.GetObjectId(false, handle, 0);
                if (objectId.IsNull)
                {
                    Logger.Default.ErrorFormat("移除小图幅失败：{0}，对象无效", blockObjectId);
                    return;
                }
                using (var objE = tr.GetObject(objectId, OpenMode.ForWrite))
                {
                    // Errors other than cancellation are only logged, so one failed removal does
                    // not stop the replacement loop in TryInsertFrame.
                    objE.Erase();
                }
            }
            catch (Exception ex)
            {
                if (ex is OperationCanceledException) throw;
                Logger.Default.ErrorFormat("移除小图幅失败：{0}，{1}", blockObjectId, ex);
            }
        }

        /// <summary>
        /// Loads frames already inserted on the "tormetro" layer in the current space and adds their
        /// sizes to counts. The progress total is reported doubled so this stage fills the first
        /// half.
        /// </summary>
        private List<FrameBlock> GetFrameBlocks(FrameReadProgress frameReadProgress, double minChangkuanbi, double maxChangkuanbi, int minChangkuan, out int totle, SortedList<decimal, int> counts, Action<SortedList<decimal, int>> publishCounts)
        {
            Logger.Default.Debug("Begin to GetFrameBlocks.");
            List<FrameBlock> frameBlocks = new List<FrameBlock>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (var docLock = doc.LockDocument())
            {
                Database db = doc.Database;
                int progressDone = 0;
                int progressTotal = 0;
                int loadIndex = 0;
                Editor editor = doc.Editor;
                // The filter takes visible block references on the fixed frame layer from the
                // whole drawing; the owner test below limits them to the current space.
                SelectionFilter sf = new SelectionFilter(new TypedValue[]
                {
                    //块参照
                    new TypedValue(0, "INSERT"),
                    //指定的图层
                    new TypedValue(8, "tormetro"),
                    //可见
                    new TypedValue(60, 0),
                });

                //点选择所有的图框有关图元
                var ss = editor.SelectAll(sf);
                if (ss.Status == PromptStatus.OK)
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            progressTotal = ss.Value.Count;
                            // The total is reported doubled, so this stage fills only the first
                            // half of a determinate bar.
                            frameReadProgress?.Invoke(new FrameReadProgressEventArgs(progressTotal * 2, progressDone, loadIndex));
                            foreach (var objID in ss.Value) //遍历选择集中的图元
                            {
                                progressDone++;
                                try
                                {
                                    using (var obj = tr.GetObject(objID.ObjectId, OpenMode.ForRead, true, true))
                                    {
                                        if (obj is BlockReference)
                                        {
                                            var ent = obj as BlockReference;

                                            // Besides the owner test, the layer is checked again
                                            // case-insensitively, and references with erased or
                                            // missing definitions are dropped.
                                            if (ent.OwnerId != db.CurrentSpaceId
                                          || !ent.Visible
                                          || ent.IsErased
                                          || ent.BlockTableRecord.IsNull
                                          || ent.BlockTableRecord.IsErased
                                          || !"tormetro".Equals(ent.Layer, StringComparison.OrdinalIgnoreCase))
                                            {
                                                continue;
                                            }

                                            bool hasPolyline = false;
                                            Rectangle bounds = null;
                                            Extents3d? extents = ent.TryGetExtentFast(tr, ref hasPolyline);
                                            if (extents.HasValue && null != extents)
                                            {
                                                bounds = new Rectangle
                                                {
                                                    LeftBottom = extents.Value.MinPoint.ToYCTPoint(),
                                                    RightTop = extents.Value.MaxPoint.ToYCTPoint()
                                                };
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                            double frameWidth = bounds.RightTop.X - bounds.LeftBottom.X;
                                            double frameHeight = bounds.RightTop.Y - bounds.LeftBottom.Y;
                                            // Blocks whose shorter side is below the minimum are
                                            // not loaded as frames.
                                            if (Math.Min(frameWidth, frameHeight) < minChangkuan) continue;
                                            //记录图框
                                            if (DwgDatabase.IsFrameBlock(ent, FrameCollection.Instance, tr, out var frame, out var scale, out Point3D position, out var rotation, out var rectangle))
                                            {
                                                if (frameReadProgress != null)
                                                {
                                                    System.Windows.Forms.Application.DoEvents();
                                                }
                                                // The block definition's display is normalized
                                                // before the record is generated from the reference.
                                                Jigger.NormalizeFrameDisplay(tr, ent.BlockTableRecord);
                                                var fb = DwgDatabase.GenerateFrameBlock(ent, position, rectangle, frame, scale, rotation, rectangle, tr);
                                                frameBlocks.Add(fb);
                                                if (null != fb.Frame)
                                                {
                                                    decimal id = fb.Frame.ID;
                                                    // Frames without a Frame object are loaded into the
                                                    // list but not counted.
                                                    counts[id] = (counts.ContainsKey(id) ? counts[id] : 0) + 1;
                                                }
                                                loadIndex++;
                                                Logger.Default.DebugFormat("Smart Insert Frame. Name:{0} ; Scale:{1} ; Position:{2} ", frame.DisplayName, scale, position);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (ex is OperationCanceledException) throw;
                                    Logger.Default.Error("SmartInsertFrameInternal", ex);
                                    new ExceptionAnalyticsItem(ex).UploadAsync();
                                }
                                finally
                                {
                                    if (null != frameReadProgress)
                                    {
                                        frameReadProgress.Invoke(new FrameReadProgressEventArgs(progressTotal * 2, progressDone, loadIndex));
                                        if (progressDone % 10 == 0) System.Windows.Forms.Application.DoEvents();
                                    }
                                }
                            }
                        }
                        finally
                        {
                            tr.Commit();
                            publishCounts?.Invoke(counts);
                        }
                    }
                }
                // Set to the selection size, or 0 when the selection failed, so the caller's
                // progress continues from here.
                totle = progressTotal;
            }
            Logger.Default.Debug("End to GetFrameBlocks.");
            return frameBlocks;
        }

        /// <summary>
        /// Picks the standard frame style and integer scale that fit the given box, or returns
        /// false. It skips entities already tagged as frames, rounds the box to whole units, fixes
        /// a rotation, and scores every style. It prefers exact dimension matches, then the nearest
        /// series match, and rejects a tie between different sizes or scales. The final choice goes
        /// through GetStardandFrame.
        /// </summary>
        public bool CanInsertFrame(Entity entity, FrameCollection frameCollection, Transaction tx, Rectangle bounds,
           out Frame frame, out double scale, out Rotation rotation,
           Rotation? matchRotation = null, FrameGeometry sourceGeometry = null)
        {
            frame = null;
            scale = 1;
            rotation = Rotation.Horizontal;

            //已记录为图框的图元不再识别
            if (!entity.ExtensionDictionary.IsNull)
            {
                // An entity whose extension dictionary holds the frame key has already been
                // recognized. A failed lookup is treated as untagged.
                using (var dictionary = tx.GetObject(entity.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary)
                {
                    var frameId = ObjectId.Null;
                    try
                    {
                        if (dictionary.Contains("YCT_FRAME")) frameId = dictionary.GetAt("YCT_FRAME");
                    }
                    catch
                    {
                        frameId = ObjectId.Null;
                    }
                    if (frameId != ObjectId.Null) return false;
                }
            }

            //图幅尺寸
            double width = bounds.RightTop.X - bounds.LeftBottom.X;
            double height = bounds.RightTop.Y - bounds.LeftBottom.Y;
            double actualWidth = width;
            double actualHeight = height;
            // Sizes are rounded half up to whole units for matching; the unrounded values go to
            // FrameDimensionCompatibility. Example: 419.6 × 296.4 becomes 420 × 296.
            width = (int)(width + 0.5);
            height = (int)(height + 0.5);
            var blockReference = entity as BlockReference;
            var rotationTemp = Rotation.Horizontal;
            // With auto-adjust on, a portrait box is matched as Right and a landscape or square
            // box as Horizontal. Otherwise the entity's own rotation is used.
            if (YCTSettings.Instance.SmartFrameEnableAdjustRotation)
            {
                rotationTemp = width < height ? Rotation.Right : Rotation.Horizontal;
            }
            else
            {
                //图块旋转角度
                if (null != blockReference) rotationTemp = blockReference.GetYCTRotation();

                //多线段 会有替代块参照习惯
                var polyLine = entity as Polyline;
                if (null != polyLine) rotationTemp = polyLine.GetYCTRotation();

                //可能是几何极限类型不是多段线
                var proEntity = entity as ProxyEntity;
                if (null != proEntity) rotationTemp = proEntity.GetYCTRotation();
            }

            // A given rotation overrides both rules; oriented geometry passes Horizontal here.
            if (matchRotation.HasValue)
            {
                rotationTemp = matchRotation.Value;
            }

            double scaleTemp = 0;

            //对图框样式进行排序
            List<Frame> fFrames = frameCollection.ToList();
            // Styles are ordered by direction mode, landscape first for horizontal boxes and last
            // for rotated ones. The order is kept wherever later sort keys tie.
            switch (rotationTemp)
            {
                case Rotation.Horizontal:
                case Rotation.HorizontalReverse:
                    fFrames = fFrames.OrderBy(p => p.DirectionMode == DirectionMode.横向 ? 0 : p.DirectionMode == DirectionMode.横纵混合 ? 1 : 2).ToList();
                    break;
                case Rotation.Right:
                case Rotation.RightReverse:
                    fFrames = fFrames.OrderByDescending(p => p.DirectionMode == DirectionMode.横向 ? 0 : p.DirectionMode == DirectionMode.横纵混合 ? 1 : 2).ToList();
                    break;
            }

            //首先计算图幅的比例尺
            FrameScaleMode frameScaleMode = YCTSettings.Instance.FrameScaleMode;
            bool tangentAliases = TangentAliasesEnabled;
            var sortFrames = new List<SortFrame>();
            // Tolerant scoring: a style is accepted when the box is close to a whole multiple of
            // its size. The strict branch below requires exact multiples.
            if (YCTSettings.Instance.SmartFrameEnableWucha)
            {
                sortFrames = fFrames.Select(p =>
                {
                    var b = false;
                    var autoScale = 0;
                    int sort = -1;
                    switch (rotationTemp)
                    {
                        case Rotation.Horizontal:
                        case Rotation.HorizontalReverse:
                            // The box may be at most 1 unit smaller than the style on each side,
                            // and a portrait box may match only a portrait style. Example: box
                            // 42000 × 29700 with style 420 × 297 gives autoScale (int)(29700 / 297
                            // + 0.5) = 100, an exact multiple.
                            if (width - p.Measurement.Width >= -1 && height - p.Measurement.Height >= -1)
                            {
                                if ((width < height) == (p.Measurement.Width < p.Measurement.Height))
                                {
                                    autoScale = (int)(height / p.Measurement.Height + 0.5);
                                    if ((height / p.Measurement.Height).CompareTo(autoScale) == 0 && width == autoScale * p.Measurement.Width)
                                        sort = 10000;
                                    // The two side ratios must agree within 0.5, and each side
                                    // divided by the scale must be within 1 unit of the style's
                                    // side.
                                    b = System.Math.Abs(width / p.Measurement.Width - height / p.Measurement.Height) < 0.5 && System.Math.Abs(width / autoScale - p.Measurement.Width) < 1 && System.Math.Abs(height / autoScale - p.Measurement.Height) < 1;
                                }
                            }
                            break;
                        case Rotation.Right:
                        case Rotation.RightReverse:
                            // In the Right case the box width is compared with the style's height
                            // and the box height with its width.
                            if (width - p.Measurement.Height >= -1 && height - p.Measurement.Width >= -1)
                            {
                                if ((width < height) == (p.Measurement.Width > p.Measurement.Height))
                                {
                                    autoScale = (int)(width / p.Measurement.Height + 0.5);
                                    if ((width / p.Measurement.Height).CompareTo(autoScale) == 0 && height == autoScale * p.Measurement.Width)
                                        sort = 10000;
                                    b = System.Math.Abs(width / p.Measurement.Height - height / p.Measurement.Width) < 0.5 && System.Math.Abs(width / autoScale - p.Measurement.Height) < 1 && System.Math.Abs(height / autoScale - p.Measurement.Width) < 1;
                                }
                            }
                            break;
                    }
                    // For styles that belong to a series, the compatibility check replaces the
                    // acceptance, the scale and the exact-fit priority computed above.
                    var dimensionMatch = FrameDimensionCompatibility.Check(
                        p,
                        actualWidth,
                        actualHeight,
                        rotationTemp,
                        YCTSettings.Instance.SmartFrameEnableWucha,
                        tangentAliases,
                        autoScale);
                    if (dimensionMatch.IsSeries)
                    {
                        b = dimensionMatch.Accepted;
                        autoScale = dimensionMatch.Scale;
                        sort = dimensionMatch.PerfectVariant ? 10000 : -1;
                    }
                    if (!b)
                        return new SortFrame(-1, 0, rotationTemp, null, null);
                    // At this point sort is -1 or 10000, so the chain below runs for every
                    // accepted candidate and replaces that value. Lower values sort first.
                    if (sort != 0)
                    {
                        //顶部的图框优先识别
                        if ((height > width || sourceGeometry != null) && TOP_FRAME.Contains(string.Format("{0}:{1}", p.DisplayName, autoScale)))
                        {
                            // A TOP_FRAME entry, keyed as "DisplayName:scale", gets the highest
                            // priority for portrait boxes or oriented sources.
                            sort = 9;
                        }
                        else if (sourceGeometry == null && height < width && "A4".Equals(p.DisplayName))
                        {
                            // A landscape axis-aligned box never matches the style named "A4"; -1
                            // drops it from the list.
                            sort = -1;
                        }
                        else if (LEVEL1_SCALE.Contains(autoScale))
                        {
                            // Level-one scales rank just after TOP_FRAME and level-two scales
                            // after them. Example: scale 100 gives 11, and 250 gives 10002.
                            sort = 11;
                        }
                        else if (LEVEL2_SCALE.Contains(autoScale))
                        {
                            sort = 10002;
                        }
                        else if (frameScaleMode != FrameScaleMode.不限制)
                        {
                            //优先级比例尺是10的整数倍
                            if (frameScaleMode == FrameScaleMode.十的整数则优先级1) { if (autoScale % 10 != 0) { sort = -1; return new SortFrame(sort, autoScale, rotationTemp, bounds, p) { Dimensions = dimensionMatch }; } }
                            // A restrictive scale mode drops scales that are not multiples of 10
                            // or of 5. Remaining scales rank by roundness: 350 gives 10004 as a
                            // multiple of 50, and 37 gives 100000037.
                            if (frameScaleMode == FrameScaleMode.五的整数则优先级1) { if (autoScale % 5 != 0) { sort = -1; return new SortFrame(sort, autoScale, rotationTemp, bounds, p) { Dimensions = dimensionMatch }; } }

                            if (autoScale % 100 == 0) { sort = 10003; }
                            else if (autoScale % 50 == 0) { sort = 10004; }
                            else if (autoScale % 10 == 0) { sort = 10005; }
                            else if (autoScale % 5 == 0) { sort = 10006; }
                            else sort = 100000000 + autoScale;
                        }
                    }
                    // Ties in priority are broken by the total deviation of both sides from scale
                    // × style size, then by the larger style.
                    return new SortFrame(sort, autoScale, rotationTemp, bounds, p) { Dimensions = dimensionMatch };
                }).Where(p => p.Index >= 0 && p.Frame != null).OrderBy(p => p.Index)
                .ThenBy(p => Math.Abs(Math.Max(width, height) - (p.Scale) * Math.Max(p.Frame.Measurement.Width, p.Frame.Measurement.Height)) + Math.Abs(Math.Min(width, height) - (p.Scale) * Math.Min(p.Frame.Measurement.Width, p.Frame.Measurement.Height)))
                .ThenByDescending(p => Math.Min(p.Frame.Measurement.Width, p.Frame.Measurement.Height)).ToList();
            }
            else
            {
                sortFrames = fFrames.Select(p =>
                {
                    var b = false;
                    var autoScale = 0;
                    int sort = -1;
                    switch (rotationTemp)
                    {
                        case Rotation.Horizontal:
                        case Rotation.HorizontalReverse:
                            if (width - p.Measurement.Width >= -1 && height - p.Measurement.Height >= -1)
                            {
                                if ((width < height) == (p.Measurement.Width < p.Measurement.Height))
                                {
                                    autoScale = (int)(height / p.Measurement.Height + 0.5);
                                    if ((height / p.Measurement.Height).CompareTo(autoScale) == 0 && width == autoScale * p.Measurement.Width)
                                        sort = 10000;
                                    // Strict acceptance: both sides must be exact multiples of the
                                    // style's sides, with the same factor.
                                    b = (width / p.Measurement.Width == height / p.Measurement.Height) && (width % p.Measurement.Width == 0 && height % p.Measurement.Height == 0);
                                }
                            }
                            break;
                        case Rotation.Right:
                        case Rotation.RightReverse:
                            if (width - p.Measurement.Height >= -1 && height - p.Measurement.Width >= -1)
                            {
                                if ((width < height) == (p.Measurement.Width > p.Measurement.Height))
                                {
                                    autoScale = (int)(width / p.Measurement.Height + 0.5);
                                    if ((width / p.Measurement.Height).CompareTo(autoScale) == 0 && height == autoScale * p.Measurement.Width)
                                        sort = 10000;
                                    b = (width / p.Measurement.Height == height / p.Measurement.Width) && (width % p.Measurement.Height == 0 && height % p.Measurement.Width == 0);
                                }
                            }
                            break;
                    }
                    var dimensionMatch = FrameDimensionCompatibility.Check(
                        p,
                        actualWidth,
                        actualHeight,
                        rotationTemp,
                        YCTSettings.Instance.SmartFrameEnableWucha,
                        tangentAliases,
                        autoScale);
                    if (dimensionMatch.IsSeries)
                    {
                        b = dimensionMatch.Accepted;
                        autoScale = dimensionMatch.Scale;
                        sort = dimensionMatch.PerfectVariant ? 10000 : -1;
                    }
                    if (!b)
                        return new SortFrame(-1, 0, rotationTemp, null, null);
                    if (sort != 0)
                    {
                        //顶部的图框优先识别
                        if ((height > width || sourceGeometry != null) && TOP_FRAME.Contains(string.Format("{0}:{1}", p.DisplayName, autoScale)))
                        {
                            sort = 9;
                        }
                        else if (sourceGeometry == null && height < width && "A4".Equals(p.DisplayName))
                        {
                            sort = -1;
                        }
                        else if (LEVEL1_SCALE.Contains(autoScale))
                        {
                            sort = 11;
                        }
                        else if (LEVEL2_SCALE.Contains(autoScale))
                        {
                            sort = 10002;
                        }
                        else if (frameScaleMode != FrameScaleMode.不限制)
                        {
                            //优先级比例尺是10的整数倍
                            if (frameScaleMode == FrameScaleMode.十的整数则优先级1) { if (autoScale % 10 != 0) { sort = -1; return new SortFrame(sort, autoScale, rotationTemp, bounds, p) { Dimensions = dimensionMatch }; } }
                            if (frameScaleMode == FrameScaleMode.五的整数则优先级1) { if (autoScale % 5 != 0) { sort = -1; return new SortFrame(sort, autoScale, rotationTemp, bounds, p) { Dimensions = dimensionMatch }; } }

                            if (autoScale % 100 == 0) { sort = 10003; }
                            else if (autoScale % 50 == 0) { sort = 10004; }
                            else if (autoScale % 10 == 0) { sort = 10005; }
                            else if (autoScale % 5 == 0) { sort = 10006; }
                            else sort = 100000000 + autoScale;
                        }
                    }
                    return new SortFrame(sort, autoScale, rotationTemp, bounds, p) { Dimensions = dimensionMatch };
                }).Where(p => p.Index >= 0 && p.Frame != null).OrderBy(p => p.Index)
                .ThenByDescending(p => Math.Min(p.Frame.Measurement.Width, p.Frame.Measurement.Height)).ToList();
            }

            // Candidates with an exact dimension match win outright. Without them, accepted series
            // matches are narrowed to the ones nearest in distance (within 1e-7).
            var sortFrames2 = sortFrames.Where(p => p.Dimensions.Exact).ToList();
            if (sortFrames2.Count > 0)
            {
                sortFrames = sortFrames2;
            }
            else if (sortFrames.Any(p => p.Dimensions.IsSeries && p.Dimensions.Accepted))
            {
                var nearest = sortFrames.OrderBy(p => p.Dimensions.Distance).First().Dimensions.Distance;
                sortFrames = sortFrames.Where(p => Math.Abs(p.Dimensions.Distance - nearest) <= 1e-7).ToList();
                var first = sortFrames[0];
                //存在多个同等接近的图幅时不识别
                if (sortFrames.Any(p => p.Frame.Measurement != first.Frame.Measurement || p.Scale != first.Scale))
                {
                    return false;
                }
            }
            if (sortFrames.Count > 0)
            {
                // An empty list leaves frame null, and the method returns false.
                var stard = GetStardandFrame(sortFrames, sourceGeometry);
                frame = stard.Frame;
                scaleTemp = stard.Scale;
            }
            if (null == frame) return false;
            scale = scaleTemp;
            rotation = rotationTemp;
            return true;
        }

        /// <summary>
        /// Picks the style whose short-to-long ratio is closest to the box's ratio, with a
        /// fractional scale taken from the short sides. Styles whose scale falls below minScale are
        /// excluded.
        /// </summary>
        public bool CanInsertNonStandardFrame(Entity entity, FrameCollection frameCollection, Transaction tx, Rectangle bounds, double minScale,
           out Frame frame, out double scale, out Rotation rotation, Rotation? matchRotation = null)
        {
            frame = null;
            scale = 1;
            rotation = Rotation.Horizontal;

            //已记录为图框的图元不再识别
            if (!entity.ExtensionDictionary.IsNull)
            {
                // Same tag check as in CanInsertFrame: entities already recorded as frames are
                // skipped.
                using (var dictionary = tx.GetObject(entity.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary)
                {
                    var frameId = ObjectId.Null;
                    try
                    {
                        if (dictionary.Contains("YCT_FRAME")) frameId = dictionary.GetAt("YCT_FRAME");
                    }
                    catch
                    {
                        frameId = ObjectId.Null;
                    }
                    if (frameId != ObjectId.Null) return false;
                }
            }

            //图幅尺寸
            double width = bounds.RightTop.X - bounds.LeftBottom.X;
            double height = bounds.RightTop.Y - bounds.LeftBottom.Y;
            width = (int)(width + 0.5);
            height = (int)(height + 0.5);
            var blockReference = entity as BlockReference;
            var rotationTemp = Rotation.Horizontal;
            if (YCTSettings.Instance.SmartFrameEnableAdjustRotation)
            {
                rotationTemp = width < height ? Rotation.Right : Rotation.Horizontal;
            }
            else
            {
                //图块旋转角度
                if (null != blockReference) rotationTemp = blockReference.GetYCTRotation();

                //多线段 会有替代块参照习惯
                var polyLine = entity as Polyline;
                if (null != polyLine) rotationTemp = polyLine.GetYCTRotation();

                //可能是几何极限类型不是多段线
                var proEntity = entity as ProxyEntity;
                if (null != proEntity) rotationTemp = proEntity.GetYCTRotation();
            }

            // The ratio uses the rounded sizes, before any rotation override.
            var frameChangkuanbi = Math.Min(width, height) / Math.Max(width, height);
            if (matchRotation.HasValue)
            {
                rotationTemp = matchRotation.Value;
            }

            double scaleTemp = 0;

            //对图框样式进行排序
            List<Frame> fFrames = frameCollection.ToList();
            switch (rotationTemp)
            {
                case Rotation.Horizontal:
                case Rotation.HorizontalReverse:
                    fFrames = fFrames.OrderBy(p => p.DirectionMode == DirectionMode.横向 ? 0 : p.DirectionMode == DirectionMode.横纵混合 ? 1 : 2).ToList();
                    break;
                case Rotation.Right:
                case Rotation.RightReverse:
                    fFrames = fFrames.OrderByDescending(p => p.DirectionMode == DirectionMode.横向 ? 0 : p.DirectionMode == DirectionMode.横纵混合 ? 1 : 2).ToList();
                    break;
            }

            var sortFrames = fFrames.Select(p =>
            {
                // Example: a 500 × 300 box against a 420 × 297 style gives scale 300 / 297 ≈
                // 1.0101, rounded to 1.01. The sort key is |0.6 − 0.707| ≈ 0.107; a scale below
                // minScale gives -1 and removes the style.
                var changkuanbi = Math.Min(width, height) / Math.Min(p.Measurement.Width, p.Measurement.Height);// => 0.36
                changkuanbi = (int)(changkuanbi * 100 + 0.5) / 100.0;//=> 0.36
                return new SortFrame(changkuanbi < minScale ? -1
                : Math.Abs(frameChangkuanbi - Math.Min(p.Measurement.Width, p.Measurement.Height) * 1.0 / Math.Max(p.Measurement.Width, p.Measurement.Height)),
                changkuanbi, rotationTemp, bounds, p);
            }).Where(p => p.Index >= 0 && p.Frame != null).OrderBy(p => p.Index).ThenByDescending(p => Math.Min(p.Frame.Measurement.Width, p.Frame.Measurement.Height)).ToList();

            if (sortFrames.Count > 0)
            {
                // The smallest ratio difference wins, and among equal differences the style with
                // the larger short side.
                KeyValuePair<Frame, double> keyValue = new KeyValuePair<Frame, double>(sortFrames[0].Frame, sortFrames[0].Scale);
                frame = keyValue.Key;
                scaleTemp = keyValue.Value;
            }
            if (null == frame) return false;
            scale = scaleTemp;
            rotation = rotationTemp;
            return true;
        }

        /// <summary>
        /// Returns the first candidate unless size correction is on and more than one candidate
        /// remains. In that case, among candidates with level-one, level-two or multiple-of-5
        /// scales, it reads the size text inside each candidate's size region and returns the first
        /// whose text starts with that frame's size name.
        /// </summary>
        private SortFrame GetStardandFrame(List<SortFrame> frames, FrameGeometry sourceGeometry = null)
        {
            if (YCTSettings.Instance.TuqianTufuXiuzhengShibie && frames.Count > 1)
            {
                //当判断为串图时候根据图签比例尺较大者修正图幅
                var f = frames.Where(p => LEVEL1_SCALE.Contains((int)p.Scale) || LEVEL2_SCALE.Contains((int)p.Scale) || p.Scale % 5 == 0).ToList();
                if (f.Count > 1)
                {
                    //首先过滤掉不存在比例尺对象
                    f = !string.IsNullOrEmpty(YCTSettings.Instance.SizeAttName) || !string.IsNullOrEmpty(YCTSettings.Instance.SizeLayerName) ? f.ToList() : f.Where(p => p.Frame.RelSizeRect != null).ToList();
                    var matched = f.FirstOrDefault(p =>
                    {
                        var size = p.Frame.GetFrameSize();
                        // Styles whose size is the catch-all value cannot be confirmed by text.
                        if (size == FrameSize.其他) return false;
                        if (!LEVEL1_SCALE.Contains((int)p.Scale) && !LEVEL2_SCALE.Contains((int)p.Scale) && p.Scale % 5 != 0) return false;
                        var sizeText = TextDataHelper.ConvertToOneString(sourceGeometry == null ? _database.SelectTextsInView(p.Bounds, YCTSettings.Instance.SizeAttName, YCTSettings.Instance.SizeLayerName, p.Frame.GetSizeRect(p.Bounds, p.Rotation)) : _database.SelectFrameTexts(sourceGeometry, p.Bounds, YCTSettings.Instance.SizeAttName, YCTSettings.Instance.SizeLayerName, p.Frame.GetSizeRect(p.Bounds, p.Rotation), YCTSettings.Instance.WenziShibieFangshi), p.Rotation);
                        if (string.IsNullOrEmpty(sizeText))
                        {
                            return false;
                        }
                        return sizeText.StartsWith(size.ToString());
                    });
                    if (matched != null) return matched;
                }
            }
            return frames[0];
        }

        /// <summary>
        /// Appends a frame block reference to model or paper space on the frame layer through
        /// Jigger.AppendMyFrame and returns its FrameBlock record. For Right rotations the frame's
        /// width and height are the box's height and width.
        /// </summary>
        private FrameBlock InsertFrame(Entity entity, Point3D position, Rectangle bounds, Frame frame, double scale, Rotation rotation, bool isStardandFrame, Transaction trans, Database db, FrameGeometry geometry = null)
        {
            string spaceName = DwgHelper.InModelSpace() ? BlockTableRecord.ModelSpace : BlockTableRecord.PaperSpace;
            using (var blockTable = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForWrite, true, true))
            {
                using (var space = (BlockTableRecord)trans.GetObject(blockTable[spaceName], OpenMode.ForWrite, true, true))
                {
                    var layerId = Jigger.GetLayerID(db.LayerTableId, trans);
                    double width = 0;
                    double height = 0;
                    if (rotation == Rotation.Horizontal || rotation == Rotation.HorizontalReverse)
                    {
                        width = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
                        height = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
                    }
                    else
                    {
                        width = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
                        height = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
                    }
                    var frameBounds = bounds;
                    if (geometry != null)
                    {
                        width = geometry.Width;
                        height = geometry.Height;
                        // Oriented frames are built in local coordinates from the origin and then
                        // moved and rotated to match the source geometry.
                        frameBounds = new Rectangle { LeftBottom = new Point3D(0, 0, 0), RightTop = new Point3D(width, height, 0) };
                    }
                    var blockReference = Jigger.AppendMyFrame(db, blockTable, space, layerId, entity, frameBounds, frame, width, height, rotation, scale, isStardandFrame, trans, out var actualBounds, false);
                    if (geometry != null)
                    {
                        // The XY rotation of the geometry becomes the block's rotation, and its
                        // origin becomes the insertion point.
                        geometry.TryGetXYRotation(out double angle);
                        blockReference.Position = geometry.Origin.ToACPoint();
                        blockReference.Rotation = angle;
                        actualBounds = geometry.Bounds;
                    }
                    return DwgDatabase.GenerateFrameBlock(blockReference, position, bounds, frame, scale, rotation, actualBounds, trans);
                }
            }
        }

        /// <summary>
        /// Chooses the corner that acts as the frame's origin for the given rotation. Example: box
        /// (0,0)–(420,297) gives (0,297) for Right and (420,0) for RightReverse. The two computed
        /// corners are returned with Z set to 0.
        /// </summary>
        private Point3D GetPosition(Rectangle bounds, Rotation rotation)
        {
            switch (rotation)
            {
                case Rotation.Horizontal:
                    return bounds.LeftBottom;
                case Rotation.RightReverse:
                    return new Point3D(bounds.RightTop.X, bounds.LeftBottom.Y, 0);
                case Rotation.HorizontalReverse:
                    return bounds.RightTop;
                case Rotation.Right:
                    return new Point3D(bounds.LeftBottom.X, bounds.RightTop.Y, 0);
                default:
                    return bounds.LeftBottom;
            }
        }

        /// <summary>
        /// 优先识别的顶部图幅及比例尺
        /// </summary> 
        internal static string[] TOP_FRAME = new string[] { "A4:100" };
        /// <summary>
        /// One scored candidate: Index is the sort key (negative values are dropped), Scale is the
        /// chosen scale, and Bounds and Rotation are used for text lookups in GetStardandFrame.
        /// </summary>
        private class SortFrame
        {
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

            /// <summary>
            /// Set only by CanInsertFrame, which reads Exact, IsSeries, Accepted and Distance when
            /// narrowing candidates.
            /// </summary>
            public FrameDimensionMatch Dimensions;
        }
        /// <summary>
        /// 一级比例尺
        /// </summary>
        internal static int[] LEVEL1_SCALE = new int[] { 1, 2, 5, 10, 20, 30, 50, 100, 150, 200, 500, 1000, 2000 };
        /// <summary>
        /// 二级比例尺
        /// </summary>
        internal static int[] LEVEL2_SCALE = new int[] { 3, 4, 6, 15, 25, 40, 60, 80, 250, 300, 400, 600, 5000, 10000, 20000, 50000, 100000, 200000 };
    }
}
