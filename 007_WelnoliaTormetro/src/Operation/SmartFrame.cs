/*
 * Finds drawing-frame outlines in a CAD drawing and either inserts matching frame blocks or only
 * reports them, counting the matches per frame ID. The public entry points loop over each
 * print-range space. For each space they first load the frame blocks already on the tormetro
 * layer, then select block references and lightweight polylines and test each one, optionally in a
 * second non-standard pass. Each candidate goes through an extent step, then TryInsertFrame, which
 * checks it against the growing frameBlocks list, and then CanInsertFrame or
 * CanInsertNonStandardFrame, which rank catalog frames by size and scale. External references are
 * walked recursively with a stack of ancestor block references that maps child coordinates into
 * the current space, and the space that was current before the run is restored afterwards.
 */
using System;
using System.Collections.Generic;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using System.Linq;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;
using Application = EvnoTec.ZaldeLix.ApplicationServices.Application;
using Frame = Welnolia.Tormetro.Core.Entity.Frame;
using Rectangle = Welnolia.Tormetro.Core.Geometry.Rectangle;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// 智能插入图框(ZWCAD)
    /// </summary>
    internal class SmartFrame : Core.Interface.ISmartFrame
    {

        /// <summary>
        /// 是否启用图幅正负 1 毫米容差：配置开启误差，或本机已安装天正图幅。
        /// </summary>
        private bool TangentAliasesEnabled
        {
            get
            {
                // The tolerance setting alone turns the aliases on and skips the installation
                // check; otherwise the check runs once and its answer stays in _tangentInstalled
                // until a public call clears it.
                if (YCTSettings.Instance.SmartFrameEnableWucha)
                    return true;

                if (!_tangentInstalled.HasValue)
                    _tangentInstalled = Core.Common.TangentFrameSizes.IsInstalled();
                return _tangentInstalled.Value;
            }
        }

        /// <summary>
        /// Null means not yet checked; SmartInsertFrame and SmartReadFrameBlocks reset it to null,
        /// so each run re-checks the installation.
        /// </summary>
        private bool? _tangentInstalled;

        /// <summary>
        /// The parameterless constructor reads the non-standard switch from the settings once, at
        /// construction; later setting changes reach this instance only through
        /// RecognizeNonStandard.
        /// </summary>
        public SmartFrame() : this(YCTSettings.Instance.EnabledSmartInsertNonStandardFrame)
        {

        }

        /// <summary>
        /// Database wrapper used for switching spaces, reading the current space name and selecting
        /// texts inside frame regions; Database exposes this same instance.
        /// </summary>
        private Core.Interface.IDatabase _database = new DwgDatabase();

        public SmartFrame(bool recognizeNonStandard)
        {
            this.RecognizeNonStandard = recognizeNonStandard;
        }

        /// <summary>
        /// When true, the matching pass is followed by a second pass over the same selection that
        /// fits non-standard frames, which also doubles the per-entity part of the progress total.
        /// </summary>
        public bool RecognizeNonStandard { get; set; }

        public Core.Interface.IDatabase Database => _database;

        /// <summary>
        /// Returns per-frame-ID counts for all print-range spaces. When committedCounts is
        /// supplied, it is the very object returned and is cleared and filled in place, so the
        /// caller sees counts published for finished spaces while later spaces are still being
        /// processed.
        /// </summary>
        public SortedList<decimal, int> SmartInsertFrame(FrameReadProgress onFrameReadProgress, SortedList<decimal, int> committedCounts = null)
        {
            _tangentInstalled = null;
            SortedList<decimal, int> res = null;
            // When CyvovelHelper.NeedInvoke is true, the work runs inside CyvovelHelper.Invoke and
            // the lambda writes into res; otherwise it runs directly on the calling thread.
            if (CyvovelHelper.NeedInvoke)
            {
                CyvovelHelper.Invoke(() =>
                {
                    res = this.SmartInsertFrameInternal(onFrameReadProgress, committedCounts);
                });
            }
            else
            {
                res = this.SmartInsertFrameInternal(onFrameReadProgress, committedCounts);
            }
            return res;
        }

        /// <summary>
        /// Read-only counterpart of SmartInsertFrame: frames are recognized and described as
        /// FrameBlock objects, but nothing is appended to or erased from the drawing.
        /// </summary>
        public List<FrameBlock> SmartReadFrameBlocks(FrameReadProgress onFrameReadProgress)
        {
            _tangentInstalled = null;
            List<FrameBlock> res = null;
            if (CyvovelHelper.NeedInvoke)
            {
                CyvovelHelper.Invoke(() =>
                {
                    res = SmartReadFrameBlocksInternal(onFrameReadProgress);
                });
            }
            else
            {
                res = SmartReadFrameBlocksInternal(onFrameReadProgress);
            }
            // A null result becomes an empty list, so callers never receive null.
            return res ?? new List<FrameBlock>();
        }

        /// <summary>
        /// Queues the YCT_PLDY command, ending in a newline to submit it, on the active document's
        /// command line through SendStringToExecute.
        /// </summary>
        public void Print()
        {
            var document = Application.DocumentManager.MdiActiveDocument;
            document.SendStringToExecute("YCT_PLDY\n", false, false, false);
        }

        private SortedList<decimal, int> SmartInsertFrameInternal(FrameReadProgress frameReadProgress, SortedList<decimal, int> committedCounts)
        {
            // The starting space is recorded as the text Model in tile mode, or as the current
            // layout name otherwise, and the check in the finally block compares it in the same
            // form.
            var doc = Application.DocumentManager.MdiActiveDocument;
            var spaceName = doc.Database.TileMode ? "Model" : EvnoTec.ZaldeLix.DatabaseServices.LayoutManager.Current.CurrentLayout;
            // Clearing first means any counts the caller left in committedCounts are discarded.
            var res = committedCounts ?? new SortedList<decimal, int>();
            res.Clear();
            try
            {
                var spaceNames = _database.GetPrintRangeSpaceNames();

                int index = 0;
                foreach (var sn in spaceNames)
                {
                    index++;
                    // Progress reports the space name, the number of spaces and the one-based
                    // index; with three spaces, index 2 means the second one is being read.
                    frameReadProgress?.Invoke(new FrameReadProgressEventArgs(sn, spaceNames.Count, index));

                    // Snapshot of the counts from finished spaces. Each publish rebuilds res as
                    // this snapshot plus the current space's counts, so the two publishes per
                    // space replace each other instead of adding up. Example: the snapshot is
                    // {1:2}; the first publish {1:1} gives {1:3}; the second publish {1:1, 2:4}
                    // gives {1:3, 2:4}, not {1:4, 2:4}.
                    var previousSpaces = new SortedList<decimal, int>(res);
                    // The returned list is ignored; res changes only through the publish callback,
                    // so a space where neither selection succeeds leaves res equal to the
                    // snapshot.
                    SmartInsertFrameInternal(frameReadProgress, sn, counts =>
                    {
                        res.Clear();
                        foreach (var item in previousSpaces)
                            res.Add(item.Key, item.Value);
                        foreach (var item in counts)
                            res[item.Key] = (res.ContainsKey(item.Key) ? res[item.Key] : 0) + item.Value;
                    });
                }
            }
            finally
            {
                // 无论识图是否成功，都复原到识图前的空间，并校验活动文档与布局未被改变。
                try
                {
                    // Runs even when recognition throws: switches back to the starting space and
                    // zooms to extents, then confirms that the active document and the layout are
                    // the ones captured at the start.
                    _database.SwitchToSpaceAndZoomAll(spaceName);
                    var currentDocument = doc.Database.TileMode
                        ? "Model"
                        : EvnoTec.ZaldeLix.DatabaseServices.LayoutManager.Current.CurrentLayout;
                    if (doc != Application.DocumentManager.MdiActiveDocument
                        || currentDocument != spaceName)
                        throw new InvalidOperationException("识图前后的活动文档或布局不一致。");
                }
                catch (Exception ex)
                {
                    // Any failure while restoring or verifying, including the mismatch raised just
                    // above, is wrapped in RecognitionSpaceRestoreException.
                    throw new RecognitionSpaceRestoreException(ex);
                }
            }
            return res;
        }

        private List<FrameBlock> SmartReadFrameBlocksInternal(FrameReadProgress frameReadProgress)
        {
            // The current space is captured through the database wrapper so that the finally block
            // can switch back to it.
            string currentSpaceName = _database.GetCurrentSpaceName();
            List<FrameBlock> frameBlocks = new List<FrameBlock>();
            try
            {
                var spaceNames = _database.GetPrintRangeSpaceNames();

                int index = 0;
                foreach (var sn in spaceNames)
                {
                    index++;
                    frameReadProgress?.Invoke(new FrameReadProgressEventArgs(sn, spaceNames.Count, index));

                    // insertEntities is false, so GetFrameBlocks is skipped and each space's
                    // frameBlocks starts empty instead of holding the existing frame blocks, and
                    // any exception from an entity propagates out of the loop.
                    SmartReadOrInsertFrameInternal(frameReadProgress, sn, false, out List<FrameBlock> fbs);
                    // Frames from all spaces are concatenated into one list; each FrameBlock
                    // records its own Space name.
                    frameBlocks.AddRange(fbs);
                }
            }
            finally
            {
                _database.SwitchToSpaceAndZoomAll(currentSpaceName);
            }
            return frameBlocks;
        }

        /// <summary>
        /// Insert-mode wrapper: the FrameBlock list is discarded, and counts reach the caller
        /// through publishCounts.
        /// </summary>
        private SortedList<decimal, int> SmartInsertFrameInternal(FrameReadProgress frameReadProgress, string spaceName, Action<SortedList<decimal, int>> publishCounts)
        {
            return SmartReadOrInsertFrameInternal(frameReadProgress, spaceName, true, out List<FrameBlock> _, publishCounts);
        }

        /// <summary>
        /// 智能插入图框(ZWCAD)
        /// </summary>
        private SortedList<decimal, int> SmartReadOrInsertFrameInternal(FrameReadProgress frameReadProgress, string spaceName, bool insertEntities, out List<FrameBlock> frameBlocks, Action<SortedList<decimal, int>> publishCounts = null)
        {
            // A null or empty space name keeps the current space active instead of switching.
            if (!string.IsNullOrEmpty(spaceName))
            {
                Logger.Default.Debug($"Begin to smart insert frame, spaceName:{spaceName}");
                _database.SwitchToSpaceAndZoomAll(spaceName);
            }
            else
            {
                Logger.Default.Debug($"Begin to smart insert frame.");
            }

            // The progress wrapper below captures stage, so each later assignment (matching, then
            // the non-standard supplement) changes what every following report carries.
            var stage = "读取已有图幅";
            if (frameReadProgress != null)
            {
                var observer = frameReadProgress;
                // Wraps the caller's callback. In the first stage progress is determinate, and
                // StageTotal is half of args.Total because GetFrameBlocks reports twice the block
                // count as its total. Later stages are reported as indeterminate with StageTotal
                // 0. Example: 30 tormetro blocks give a total of 60 and a StageTotal of 30.
                frameReadProgress = args =>
                {
                    args.Stage = stage;
                    args.IsIndeterminate = stage != "读取已有图幅";
                    args.StageTotal = args.IsIndeterminate ? 0 : args.Total / 2;
                    observer(args);
                };
            }

            // Catalog limits from FrameCollection: the minimum and maximum short-to-long side
            // ratio and the minimum short side. The minimum short side is truncated to int for
            // GetFrameBlocks but passed unchanged to matching.
            FrameCollection.Instance.GetChangkuanbi(out double minChangkuanbi, out double maxChangkuanbi, out double minChangkuan);

            var res = new SortedList<decimal, int>();
            int totle = 0;
            // In insert mode the existing frame blocks of this space seed frameBlocks and their
            // counts go into res, and totle receives the number of selected tormetro blocks. In
            // read mode both start empty and totle stays 0.
            frameBlocks = insertEntities ? GetFrameBlocks(frameReadProgress, minChangkuanbi, maxChangkuanbi, (int)minChangkuan, out totle, res, publishCounts) : new List<FrameBlock>();

            stage = "匹配图框";
            // SmartFrameLayer is a bar-separated layer list matched without regard to case;
            // "A|b||C" becomes a, b and c, and an empty setting means no layer restriction.
            var layers = string.IsNullOrEmpty(YCTSettings.Instance.SmartFrameLayer) ? Array.Empty<string>() : YCTSettings.Instance.SmartFrameLayer.ToLower().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            // total is the running progress position, totleCount the progress total, readCount the
            // number of frames found so far (starting with the existing ones), and smartReadCount
            // the number of frames added by matching.
            var total = totle;
            var totleCount = totle;
            var readCount = frameBlocks.Count;
            var smartReadCount = 0;

            var doc = Application.DocumentManager.MdiActiveDocument;
            // The document stays locked for the whole selection and transaction, because matching
            // may append and erase entities.
            using (doc.LockDocument())
            {
                Editor ed = doc.Editor;
                Database dwg = doc.Database;

                // The selection filter is an OR group of the enabled entity types (INSERT and/or
                // LWPOLYLINE), then an OR group of the configured layers when any are set, then
                // the visible-objects condition.
                var filters = new List<TypedValue>();
                filters.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                if (YCTSettings.Instance.SmartFrameEnableBlock)
                    filters.Add(new TypedValue((int)DxfCode.Start, "INSERT"));
                if (YCTSettings.Instance.SmartFrameEnablePolyline)
                    filters.Add(new TypedValue((int)DxfCode.Start, "LWPOLYLINE"));
                filters.Add(new TypedValue((int)DxfCode.Operator, "or>"));

                if (layers.Length > 0)
                {
                    filters.Add(new TypedValue((int)DxfCode.Operator, "<or"));
                    foreach (var layer in layers)
                    {
                        filters.Add(new TypedValue((int)DxfCode.LayerName, DwgHelper.EscapeLayerName(layer)));
                    }
                    filters.Add(new TypedValue((int)DxfCode.Operator, "or>"));
                }

                filters.Add(new TypedValue((int)DxfCode.BlockVisibility, 0)); // 只选可见对象

                var filter = new SelectionFilter(filters.ToArray());
                // When the status is not OK nothing below runs, and res holds only what
                // GetFrameBlocks counted.
                var result = ed.SelectAll(filter);
                if (result.Status == PromptStatus.OK)
                {
                    using (Transaction tr = dwg.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // Read once, so the progress total and the decision to run the second
                            // pass use the same value.
                            bool recognizeNonStandard = RecognizeNonStandard;
                            // Each selected entity counts once per pass. Example: 10 tormetro
                            // blocks and 50 selected entities with non-standard recognition on
                            // give 10 + 50 * 2 = 110.
                            totleCount = totle + result.Value.Count * (recognizeNonStandard ? 2 : 1);
                            frameReadProgress?.Invoke(new FrameReadProgressEventArgs(totleCount, total, readCount));

                            foreach (var item in result.Value)
                            {
                                total++;
                                try
                                {
                                    // Selected entities whose owner is not the current space's
                                    // block record are skipped.
                                    if (tr.GetObject(item.ObjectId, OpenMode.ForRead).OwnerId != dwg.CurrentSpaceId)
                                        continue;
                                    // Each top-level entity gets a fresh, empty ancestor list,
                                    // which grows only while external references are descended.
                                    this.SmartInsertFrameInternal(frameReadProgress, dwg, tr, item.ObjectId, new List<BlockReference>(), layers, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref totleCount, ref total, ref readCount, ref smartReadCount, insertEntities);
                                }
                                catch (Exception ex)
                                {
                                    // Cancellation always propagates. In insert mode other errors
                                    // are logged and uploaded, and the loop continues with the
                                    // next entity.
                                    if (ex is OperationCanceledException)
                                        throw;
                                    // 只读识别时异常直接抛出，不记录也不上报。
                                    if (!insertEntities)
                                        throw;
                                    Logger.Default.Error(nameof(SmartInsertFrameInternal), ex);
                                    new ExceptionAnalyticsItem(ex).UploadAsync();
                                }
                                finally
                                {
                                    // Progress is reported after every entity, whether it
                                    // succeeded or not; when a callback is present, window
                                    // messages are pumped on every tenth item so the interface
                                    // keeps responding.
                                    frameReadProgress?.Invoke(new FrameReadProgressEventArgs(totleCount, total, readCount));
                                    if (frameReadProgress != null && (total % 10 == 0))
                                        System.Windows.Forms.Application.DoEvents();
                                }
                            }
                            // Second pass over the same selection. frameBlocks now holds the
                            // standard frames from the first pass, so TryInsertFrame rejects any
                            // non-standard candidate that equals, overlaps or contains one of
                            // them.
                            if (recognizeNonStandard)
                            {
                                stage = "非标补充";
                                Logger.Default.Info($"SmartInsertNonStandardFrame Start");

                                frameReadProgress?.Invoke(new FrameReadProgressEventArgs(totleCount, total, readCount));

                                foreach (var item in result.Value)
                                {
                                    total++;
                                    try
                                    {
                                        if (tr.GetObject(item.ObjectId, OpenMode.ForRead).OwnerId != dwg.CurrentSpaceId)
                                            continue;

                                        this.SmartInsertFrameInternal(frameReadProgress, dwg, tr, item.ObjectId, new List<BlockReference>(), layers, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref totleCount, ref total, ref readCount, ref smartReadCount, insertEntities, stmartInsertNonStandardFrame: true);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (ex is OperationCanceledException)
                                            throw;
                                        // 与标准识别一致：只读识别时异常直接抛出。
                                        if (!insertEntities)
                                            throw;
                                        Logger.Default.Error("SmartInsertNonStandardFrameInternal", ex);
                                        new ExceptionAnalyticsItem(ex).UploadAsync();
                                    }
                                    finally
                                    {
                                        frameReadProgress?.Invoke(new FrameReadProgressEventArgs(totleCount, total, readCount));
                                        if (frameReadProgress != null && (total % 10 == 0))
                                            System.Windows.Forms.Application.DoEvents();
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Commit runs in finally, so frames inserted before a cancellation or
                            // a rethrown error are kept, and counts are published with whatever
                            // res holds at that point.
                            tr.Commit();
                            publishCounts?.Invoke(res);
                        }
                    }
                }
            }

            Logger.Default.Debug($"End to smart insert frame.");

            return res;
        }
        /// <summary>
        /// Matches frames inside an external reference by recursing into its block record, and
        /// returns true when at least one child entity produced a frame. The reference sits on
        /// blockReferences while its children are tested, so their coordinates are transformed
        /// through it and through every outer reference.
        /// </summary>
        private bool ExternalReferenceInsertFrame(FrameReadProgress frameReadProgress, Database db, Transaction tr, BlockReference externalBlockRef,
           List<BlockReference> blockReferences, string[] layers, double minChangkuanbi, double maxChangkuanbi,
         double minChangkuan, List<FrameBlock> frameBlocks, SortedList<decimal, int> res, ref int totleCount, ref int doEventIndex, ref int readCount, ref int smartReadCount, bool insertEntities, bool stmartInsertNonStandardFrame)
        {
            bool result = false;
            using (BlockTableRecord btr = tr.GetObject(externalBlockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                // The record is opened even if erased; an erased definition returns false before
                // the ancestor stack is touched.
                if (btr.IsErased)
                    return result;

                // Pushed before scanning; the finally below pops it even when a child throws, so
                // the stack stays balanced for the caller.
                blockReferences.Add(externalBlockRef);
                try
                {
                    // 外参可能很大，只收集轻量的对象 ID，再逐个识别子图框。
                    var childEntityIDs = new List<ObjectId>();
                    // Type tests use ObjectId.ObjectClass, so children are classified by ID during
                    // the scan without being opened here.
                    var blockReferenceClass = EvnoTec.ZaldeLix.Runtime.RXObject.GetClass(typeof(BlockReference));
                    var polylineClass = EvnoTec.ZaldeLix.Runtime.RXObject.GetClass(typeof(Polyline));
                    var proxyEntityClass = EvnoTec.ZaldeLix.Runtime.RXObject.GetClass(typeof(ProxyEntity));
                    var scannedChildCount = 0;
                    foreach (var obj in btr)
                    {
                        if (!obj.IsNull && !obj.IsErased)
                        {
                            var objectClass = obj.ObjectClass;
                            // Only block references, polylines and proxy entities (and types
                            // derived from them) can become frames; each one kept adds one to the
                            // progress total.
                            if (objectClass.IsDerivedFrom(blockReferenceClass)
                                || objectClass.IsDerivedFrom(polylineClass)
                                || objectClass.IsDerivedFrom(proxyEntityClass))
                            {
                                childEntityIDs.Add(obj);
                                totleCount++;
                            }
                        }

                        // When a callback is present, every 256 scanned children the loop pumps
                        // messages and reports the scanned count as detail text, which keeps
                        // progress moving during long scans with few candidates.
                        if (++scannedChildCount % 256 == 0 && frameReadProgress != null)
                        {
                            System.Windows.Forms.Application.DoEvents();
                            frameReadProgress.Invoke(new FrameReadProgressEventArgs(totleCount, doEventIndex, readCount)
                            {
                                Detail = $"已扫描外参对象：{scannedChildCount}项"
                            });
                        }
                    }
                    foreach (var objID in childEntityIDs)
                    {
                        // doEventIndex is the shared progress position passed by ref from the
                        // top-level loop, so nested references advance the same counter.
                        doEventIndex++;
                        try
                        {
                            frameReadProgress?.Invoke(new FrameReadProgressEventArgs(totleCount, doEventIndex, readCount));

                            // A nested external reference among the children comes back through
                            // ExternalReferenceInsertFrame with a deeper stack.
                            var re = SmartInsertFrameInternal(frameReadProgress, db, tr, objID, blockReferences, layers, minChangkuanbi, maxChangkuanbi,
                          minChangkuan, frameBlocks, res, ref totleCount, ref doEventIndex, ref readCount, ref smartReadCount, insertEntities, stmartInsertNonStandardFrame);
                            // The results are OR-ed together, so a single successful child is
                            // enough to return true.
                            result |= re;
                        }
                        catch (Exception ex)
                        {
                            // Same rule as the top-level loop: cancellation propagates, and in
                            // insert mode other child errors are logged and uploaded and the scan
                            // continues.
                            if (ex is OperationCanceledException)
                                throw;
                            // 外参内的子对象同样遵循只读识别的约定。
                            if (!insertEntities)
                                throw;
                            Logger.Default.Error(nameof(this.ExternalReferenceInsertFrame), ex);
                            new ExceptionAnalyticsItem(ex).UploadAsync();
                        }
                        finally
                        {
                            frameReadProgress?.Invoke(new FrameReadProgressEventArgs(totleCount, doEventIndex, readCount));
                            if (frameReadProgress != null && (doEventIndex % 10 == 0))
                                System.Windows.Forms.Application.DoEvents();
                        }
                    }
                }
                finally
                {
                    blockReferences.Remove(externalBlockRef);
                }
            }
            return result;
        }

        /// <summary>
        /// 智能插入图框(ZWCAD)
        /// </summary>
        private bool SmartInsertFrameInternal(FrameReadProgress frameReadProgress,
            Database db, Transaction tr, ObjectId objID, List<BlockReference> blockReferences,
             string[] layers, double minChangkuanbi, double maxChangkuanbi,
            double minChangkuan, List<FrameBlock> frameBlocks, SortedList<decimal, int> res, ref int totleCount, ref int doEventIndex, ref int readCount, ref int smartReadCount, bool insertEntities, bool stmartInsertNonStandardFrame = false)
        {
            // Returns true only when a frame was matched for this entity or, for an external
            // reference, for one of its children; every rejection below returns false without side
            // effects.
            bool result = false;

            using (DBObject obj = tr.GetObject(objID, OpenMode.ForRead, true, true))
            {
                Entity entity = obj as Entity;
                // The object is opened even if erased, so this check decides; non-entities and
                // hidden or erased entities are ignored.
                if (entity == null || !entity.Visible || entity.IsErased)
                    return result;

                using (var layerTableRecord = (LayerTableRecord)tr.GetObject(entity.LayerId, OpenMode.ForRead))
                {
                    // Entities on layers that are off or frozen are skipped, whatever the layer
                    // list says.
                    if (layerTableRecord.IsOff || layerTableRecord.IsFrozen)
                        return result;
                }
                if (layers.Length > 0)
                {
                    // The list entries are lowercased, so the entity's layer is lowercased before
                    // the lookup; an entity without a layer name fails whenever a list is set.
                    if (string.IsNullOrEmpty(entity.Layer) || !layers.Contains(entity.Layer.ToLower()))
                    {
                        return result;
                    }
                }

                if (!(entity is BlockReference))
                {
                    // Non-block entities also go through the visibility check against the ancestor
                    // stack; block references skip it here.
                    if (!DwgHelper.IsFrameEntityVisible(entity, tr, blockReferences))
                    {
                        return result;
                    }
                }

                if (obj is BlockReference)
                {
                    #region 图幅块
                    BlockReference blockRef = obj as BlockReference;
                    if (!blockRef.Visible || blockRef.IsErased || blockRef.BlockTableRecord.IsNull || blockRef.BlockTableRecord.IsErased)
                        return result;

                    bool hasPolyline = false;
                    // External references are handled first. They are skipped entirely when the
                    // setting is off; otherwise their contents are searched before the reference
                    // itself is considered as a frame.
                    if (DwgHelper.IsExternalReference(tr, blockRef))
                    {
                        if (!YCTSettings.Instance.EnabledExternalReference)
                            return result;

                        // Fast extents are in the coordinates of the reference's owner. Applying
                        // the ancestor transforms from the innermost to the outermost maps them
                        // into the current space. Example: with the stack [outer, inner], inner's
                        // BlockTransform is applied first, then outer's.
                        var externalExtents = blockRef.TryGetExtentFast(tr, ref hasPolyline);
                        if (externalExtents.HasValue)
                        {
                            var blockExtents = externalExtents.Value;
                            for (int index = blockReferences.Count - 1; index >= 0; index--)
                                blockExtents.TransformBy(blockReferences[index].BlockTransform);
                            externalExtents = blockExtents;

                            // A reference whose whole extent already lies inside a known frame is
                            // not searched, so its contents are not framed a second time.
                            if (HasFrame(frameBlocks, externalExtents.Value))
                                return result;
                        }

                        // If any child produced a frame, the reference itself is not tried;
                        // otherwise control falls through and it is treated as an ordinary block.
                        if (ExternalReferenceInsertFrame(frameReadProgress, db, tr, blockRef, blockReferences, layers, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref totleCount, ref doEventIndex, ref readCount, ref smartReadCount, insertEntities, stmartInsertNonStandardFrame))
                        {
                            result = true;
                            return result;
                        }
                    }

                    // The fast extent call above may have set hasPolyline, so it is reset before
                    // TryGetExtent fills it again.
                    hasPolyline = false;
                    // The non-standard flag is passed as requireOutline, so during the supplement
                    // pass a null frame extent is returned as is instead of falling back to other
                    // extents.
                    var r = TryGetExtent(blockRef, tr, ref hasPolyline, blockReferences, out FrameGeometry frameGeometry, stmartInsertNonStandardFrame);
                    var gExtents = default(EvnoTec.ZaldeLix.DatabaseServices.Extents3d);
                    if (r != null && r.HasValue)
                        gExtents = frameGeometry == null ? DwgHelper.GetLocalExtents(r.Value, blockReferences) : r.Value;
                    // Kept to detect when the retry below would test the same extents again; it
                    // stays at the default when no extents were found.
                    var orgExtents = gExtents;

                    bool inserted = false;
                    // The retry branch is taken when there are no extents, or when the match
                    // failed and the bounds-and-rectangle setting is on. A successful match, or a
                    // failed one with the setting off, goes to the else branch with inserted as
                    // the result.
                    if (r == null || !r.HasValue || (!(inserted = TryInsertFrame(db, tr, blockRef, gExtents, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities, geometry: frameGeometry))
                        && YCTSettings.Instance.SmartFrameEnableBoundsAndRect))
                    {
                        // 非标补充或斜置图框不再按其他范围重试。
                        if (stmartInsertNonStandardFrame || frameGeometry != null)
                            return false;

                        // Second attempt: only blocks that contain a polyline get new extents,
                        // either the visible extent of a true polyline or the block's full extent;
                        // a block without a polyline returns false.
                        r = null;
                        if (hasPolyline)
                        {
                            bool isTruePolyline = false;
                            var visibleExtents = DwgHelper.ComputeVisibleExtent(blockRef, tr, ref isTruePolyline, blockReferences);
                            r = isTruePolyline ? visibleExtents : blockRef.TryGetExtent(tr);
                        }
                        if (r != null && r.HasValue)
                        {
                            gExtents = DwgHelper.GetLocalExtents(r.Value, blockReferences);
                            // Identical extents would repeat the same failed test, so the entity
                            // is given up.
                            if (gExtents.IsEqualTo(orgExtents))
                                return result;
                            result = TryInsertFrame(db, tr, blockRef, gExtents, minChangkuanbi, maxChangkuanbi, minChangkuan,
                                frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities);
                        }
                    }
                    else
                    {
                        result = inserted;
                    }
                    #endregion
                }
                else if (obj is Polyline)
                {
                    #region 多段线
                    var polyline = obj as Polyline;
                    // A polyline needs at least four vertices to outline a rectangle.
                    if (!polyline.Visible || polyline.NumberOfVertices < 4)
                        return result;
                    // With the zero-width setting on, polylines that report HasWidth are excluded.
                    if (YCTSettings.Instance.SmartFrameBoundsAndRectLineWidth0 && polyline.HasWidth)
                        return result;

                    // Rotated rectangles take their own path: their axis-aligned bounds are used
                    // for the overlap tests, the geometry itself is used for size matching, and
                    // there is no retry.
                    var geometry = GetOrientedPolylineGeometry(polyline, blockReferences);
                    EvnoTec.ZaldeLix.DatabaseServices.Extents3d gExtents;
                    if (geometry != null)
                    {
                        var bounds = geometry.Bounds;
                        return TryInsertFrame(db, tr, polyline,
                            new EvnoTec.ZaldeLix.DatabaseServices.Extents3d(bounds.LeftBottom.ToACPoint(), bounds.RightTop.ToACPoint()),
                            minChangkuanbi, maxChangkuanbi,
                            minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities, geometry: geometry);
                    }
                    var r = DwgHelper.ComputeExtent(polyline, tr);
                    // When no extent can be computed, the corner points are tried with the
                    // millimetre tolerance; a null result from that helper means no frame.
                    if (r == null || !r.HasValue)
                    {
                        // 无法计算范围时，按顶点的毫米容差匹配图幅。
                        var toleratedBounds = GetTolerantPolylineBounds(polyline, blockReferences, tr);
                        return toleratedBounds == null ? result : TryInsertFrame(db, tr, polyline,
                            new EvnoTec.ZaldeLix.DatabaseServices.Extents3d(
                                toleratedBounds.LeftBottom.ToACPoint(), toleratedBounds.RightTop.ToACPoint()),
                            minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount,
                            stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities);
                    }
                    gExtents = DwgHelper.GetLocalExtents(r.Value, blockReferences);
                    var orgExtents = gExtents;
                    bool inserted;
                    // Same retry pattern as for blocks: after a failure with the setting on, the
                    // polyline's full extent is tried once, unless it equals the first extent.
                    if (!(inserted = TryInsertFrame(db, tr, polyline, gExtents, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities))
                        && YCTSettings.Instance.SmartFrameEnableBoundsAndRect)
                    {
                        r = polyline.TryGetExtent(tr);
                        if (r == null || !r.HasValue)
                            return result;
                        gExtents = DwgHelper.GetLocalExtents(r.Value, blockReferences);
                        if (gExtents.IsEqualTo(orgExtents))
                            return result;
                        result = TryInsertFrame(db, tr, polyline, gExtents, minChangkuanbi, maxChangkuanbi,
                        minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities);
                    }
                    else
                    {
                        result = inserted;
                    }
                    #endregion
                }
                else if (obj is ProxyEntity)
                {
                    #region 自定义图框
                    ProxyEntity proxyEntity = obj as ProxyEntity;
                    // Proxy entities are considered only on the one exact layer name given here,
                    // compared with case-sensitive ordinal equality.
                    if (!proxyEntity.Visible || !"GiCAD_TuKuang".Equals(proxyEntity.Layer))
                        return result;
                    var r = proxyEntity.TryGetExtent(tr);
                    if (r == null || !r.HasValue)
                        return result;
                    var gExtents = DwgHelper.GetLocalExtents(r.Value, blockReferences);
                    // The frame is added and counted whenever the match succeeds, but the method
                    // reports true only when the bounds-and-rectangle setting is on.
                    if (TryInsertFrame(db, tr, proxyEntity, gExtents, minChangkuanbi, maxChangkuanbi, minChangkuan, frameBlocks, res, ref readCount, ref smartReadCount, stmartInsertNonStandardFrame, frameReadProgress != null, insertEntities))
                    {
                        if (YCTSettings.Instance.SmartFrameEnableBoundsAndRect)
                            result = true;
                    }
                    #endregion
                }
            }

            return result;
        }
        /// <summary>
        /// 是否已有图幅
        /// </summary>
        private bool HasFrame(List<FrameBlock> frameBlocks, EvnoTec.ZaldeLix.DatabaseServices.Extents3d gExtents)
        {
            // Builds an axis-aligned FrameGeometry from the minimum corner and its two
            // neighbouring corners, then reports whether any known frame geometry contains it; an
            // empty list gives false.
            var minPoint = gExtents.MinPoint;
            var maxPoint = gExtents.MaxPoint;
            var geometry = new FrameGeometry(
                minPoint.ToYCTPoint(),
                new Point3D(maxPoint.X, minPoint.Y, minPoint.Z),
                new Point3D(minPoint.X, maxPoint.Y, minPoint.Z));
            return frameBlocks.Any(item => item.Geometry.Contains(geometry));
        }

        /// <summary>
        /// 尝试获取实体的边界框
        /// </summary>
        /// <param name="blockRef">块参照</param>
        /// <param name="tran">事务</param>
        /// <returns>边界框</returns>
        private Extents3d? TryGetExtent(BlockReference blockRef, Transaction tran, ref bool hasPolyline, List<BlockReference> blockReferences, out FrameGeometry geometry, bool requireOutline)
        {
            // geometry is non-null only for a rotated rectangular outline. Any exception other
            // than cancellation is logged at debug level and yields null.
            geometry = null;
            try
            {
                // For frame types other than Block, the frame extent helper runs first; its
                // integer argument is 0 for BlockBlock and -1 for the other types.
                if (YCTSettings.Instance.FrameType != FrameType.Block)
                {
                    var extent = DwgHelper.ComputeFrameExtent(blockRef, tran,
                        YCTSettings.Instance.FrameType == FrameType.BlockBlock ? 0 : -1,
                        ref hasPolyline, blockReferences, out FrameGeometry orientedGeometry);
                    if (orientedGeometry != null)
                    {
                        // The oriented corners come back in the block owner's coordinates; the
                        // loop maps them through the ancestors, innermost first, building a new
                        // array on each pass.
                        var points = orientedGeometry.Corners;
                        for (var index = blockReferences.Count - 1; index >= 0; index--)
                            points = points.Select(point =>
                                point.ToACPoint().TransformBy(blockReferences[index].BlockTransform).ToYCTPoint()).ToArray();
                        // A result counts as oriented only when the corners form a rectangle
                        // turned off the axes. |sin 2θ| is 0 at every multiple of 90°, so 30°
                        // gives 0.866 and counts, while 90° gives about 1e-16 and falls back to
                        // axis-aligned handling.
                        if (FrameGeometry.TryFromRectangle(points, out var oriented) && oriented.TryGetXYRotation(out double orientedRotation)
                            && Math.Abs(Math.Sin(orientedRotation * 2)) >= GEOMETRY_TOLERANCE)
                        {
                            geometry = oriented;
                            var bounds = geometry.Bounds;
                            return new Extents3d(bounds.LeftBottom.ToACPoint(), bounds.RightTop.ToACPoint());
                        }
                    }
                    // A frame extent is returned as is, and so is a null result when the block
                    // holds no polyline or an outline is required; only a null result for a block
                    // with a polyline continues to the visible-extent fallback.
                    if (extent != null || !hasPolyline || requireOutline)
                        return extent;
                }

                var isTruePolyline = false;
                // For the Block frame type this is the first computation tried.
                var visibleExtents = DwgHelper.ComputeVisibleExtent(blockRef, tran, ref isTruePolyline, blockReferences);
                if (isTruePolyline)
                    return visibleExtents;

                // Without a true polyline, the Block type uses the fast extent and the other types
                // use the full extent.
                return YCTSettings.Instance.FrameType == FrameType.Block
                    ? blockRef.TryGetExtentFast(tran, ref hasPolyline) : blockRef.TryGetExtent(tran);
            }
            catch (Exception ex)
            {
                if (ex is OperationCanceledException)
                    throw;
                Logger.Default.Debug(ex);
                return null;
            }
        }

        /// <summary>
        /// Accepts four vertices, or five where the last repeats the first. A four-vertex polyline
        /// must be flagged closed, while a five-vertex one may be open because its repeated point
        /// closes it. Returns the four corners in current-space coordinates, or null.
        /// </summary>
        private static Point3D[] GetClosedPolylinePoints(Polyline polyline, List<BlockReference> parents)
        {
            var count = polyline.NumberOfVertices;
            if (count != 4 && count != 5)
                return null;
            if (!polyline.Closed && (count != 5 || !polyline.GetPoint3dAt(0).IsEqualTo(polyline.GetPoint3dAt(4))))
                return null;
            if (count == 5 && !polyline.GetPoint3dAt(0).IsEqualTo(polyline.GetPoint3dAt(4)))
                return null;

            var points = new Point3D[4];
            for (int index = 0; index < count; index++)
            {
                // 含圆弧段（凸度非零）的多段线不作为矩形处理。
                if (polyline.GetBulgeAt(index) != 0)
                    return null;
                if (index == 4)
                    continue; // Repeated closing vertex only.
                var point = polyline.GetPoint3dAt(index);
                // Each corner is mapped through the ancestor stack, innermost reference first.
                for (var ancestorIndex = parents.Count - 1; ancestorIndex >= 0; ancestorIndex--)
                    point = point.TransformBy(parents[ancestorIndex].BlockTransform);
                points[index] = point.ToYCTPoint();
            }
            return points;
        }

        // 只返回斜置（非正交）矩形多段线的几何，正交矩形返回 null。
        private static FrameGeometry GetOrientedPolylineGeometry(Polyline polyline, List<BlockReference> parents)
        {
            // Uses the same |sin 2θ| threshold as TryGetExtent, so a rectangle turned by a
            // multiple of 90° returns null and is handled by the extent path instead.
            if (!FrameGeometry.TryFromRectangle(GetClosedPolylinePoints(polyline, parents),
                    out FrameGeometry geometry)
                || !geometry.TryGetXYRotation(out double rotation)
                || Math.Abs(Math.Sin(rotation * 2)) < GEOMETRY_TOLERANCE)
                return null;
            return geometry;
        }

        /// <summary>
        /// Only reached when no extent could be computed. CanInsertFrame matches the axis-aligned
        /// box of the four corners just to learn the scale, and that scale lets
        /// FrameGeometry.TryFromLocalRectangle fit the corners within tolerance; the fitted bounds
        /// are returned, or null when either step fails.
        /// </summary>
        private Rectangle GetTolerantPolylineBounds(Polyline polyline, List<BlockReference> parents,
            Transaction transaction)
        {
            // 仅在启用毫米误差时按顶点容差识别。
            if (!YCTSettings.Instance.SmartFrameEnableWucha)
                return null;
            var points = GetClosedPolylinePoints(polyline, parents);
            if (points == null)
                return null;
            // Here geometry and bounds are the running minimum and maximum points, and Z comes
            // from the first corner. Example: corners (0,0), (420.4,0), (420.4,297.2) and
            // (0,297.2) give (0,0)-(420.4,297.2).
            var geometry = new Point3D(points[0].X, points[0].Y, points[0].Z);
            var bounds = new Point3D(geometry.X, geometry.Y, geometry.Z);
            foreach (var point in points)
            {
                geometry.X = Math.Min(geometry.X, point.X);
                geometry.Y = Math.Min(geometry.Y, point.Y);
                bounds.X = Math.Max(bounds.X, point.X);
                bounds.Y = Math.Max(bounds.Y, point.Y);
            }

            var rectangle = new Rectangle { LeftBottom = geometry, RightTop = bounds };
            if (!CanInsertFrame(polyline, FrameCollection.Instance, transaction, rectangle,
                    out _, out double scale, out _)
                || !FrameGeometry.TryFromLocalRectangle(points, out FrameGeometry toleratedGeometry, scale))
                return null;
            return toleratedGeometry.Bounds;
        }

        /// <summary>
        /// 尝试插入图框
        /// </summary>
        private bool TryInsertFrame(Database db, Transaction tr, Entity entity,
            Extents3d gExtents, double minChangkuanbi, double maxChangkuanbi, double minChangkuan,
             List<FrameBlock> frameBlocks, SortedList<decimal, int> res, ref int readCount, ref int smartReadCount, bool stmartInsertNonStandardFrame, bool pumpMessages, bool insertEntities, FrameGeometry geometry = null)
        {
            // Checks the side ratio, compares the candidate with the existing frames, asks the
            // matcher for a catalog frame, and on success records the frame and drops the existing
            // frames it contains. Returns true only when a frame was added.
            Rectangle bounds = new Rectangle() { LeftBottom = gExtents.MinPoint.ToYCTPoint(), RightTop = gExtents.MaxPoint.ToYCTPoint() };
            // 斜置图框使用其自身的宽高
            var width = geometry == null ? bounds.RightTop.X - bounds.LeftBottom.X : geometry.Width;
            var height = geometry == null ? bounds.RightTop.Y - bounds.LeftBottom.Y : geometry.Height;
            // Short side over long side, so at most 1. Example: 420 by 297 gives 0.707.
            var frameChangkuanbi = Math.Min(width, height) / (double)Math.Max(width, height);
            // The non-standard pass halves the minimum short side before truncating: a minimum of
            // 297 becomes (int)148.5 = 148, while the standard pass uses 297.
            if (Math.Min(width, height) < (int)(minChangkuan / (stmartInsertNonStandardFrame ? 2 : 1))) return false;
            if (frameChangkuanbi < minChangkuanbi) return false;
            // Only the standard pass enforces the maximum ratio, so the non-standard pass accepts
            // shapes closer to square.
            if (!stmartInsertNonStandardFrame && frameChangkuanbi > maxChangkuanbi) return false;

            // 取已有标准图框中最大的比例
            var scale = 1.0d;

            // Existing frames that the candidate fully contains; they are removed only if the
            // candidate is accepted.
            var bigFrameBlockes = new List<FrameBlock>();
            foreach (var frameBlock in frameBlocks)
            {
                var fg = frameBlock.Geometry;
                // The rotated comparison is used when either side is rotated; an axis-aligned
                // candidate is then turned into a FrameGeometry, so both sides are compared as
                // full rectangles, exact edges included.
                bool nsRectPath = geometry != null || (fg.TryGetXYRotation(out double _fgRotPath)
                    && Math.Abs(Math.Sin(_fgRotPath * 2)) >= GEOMETRY_TOLERANCE);
                var fGeo = geometry;
                if (nsRectPath && geometry == null)
                {
                    fGeo = new FrameGeometry(bounds.LeftBottom,
                        new Point3D(bounds.RightTop.X, bounds.LeftBottom.Y, bounds.LeftBottom.Z),
                        new Point3D(bounds.LeftBottom.X, bounds.RightTop.Y, bounds.LeftBottom.Z));
                }
                // Existing frames keep Bounds containment as their compatibility fast path.
                // Rotated frames use their full retained geometry, including exact edges.
                var isContains = nsRectPath ? fGeo.Contains(fg) : bounds.Contains(frameBlock.FrameBounds);
                // Equal means mutual containment on the rotated path and equal bounds otherwise;
                // an identical frame already exists, so the candidate is rejected.
                var isEquals = nsRectPath ? (isContains && fg.Contains(fGeo)) : bounds.Equals(frameBlock.FrameBounds);
                if (isEquals)
                    return false;
                if (isContains)
                {
                    // In the standard pass, any contained frame becomes a removal candidate. In
                    // the non-standard pass, a contained standard frame rejects the candidate, and
                    // only non-standard frames can be replaced.
                    if (!stmartInsertNonStandardFrame)
                        bigFrameBlockes.Add(frameBlock);
                    else
                    {
                        if (!frameBlock.IsStardandFrame)
                            bigFrameBlockes.Add(frameBlock);
                        else
                            return false;
                    }
                }
                else
                {
                    // A partial overlap with any existing frame rejects the candidate.
                    bool isIntersect = nsRectPath ? fGeo.IntersectsWith(fg) : frameBlock.FrameBounds.IntersectsWith(bounds);
                    if (isIntersect)
                        return false;
                }

                // Tracks the largest scale among the standard frames examined before any early
                // return. The non-standard pass uses it for its lower scale limit, max(scale / 20,
                // 0.5): a largest scale of 100 gives 5, and no standard frame gives 0.5.
                if (frameBlock.IsStardandFrame)
                {
                    scale = frameBlock.Scale > scale ? frameBlock.Scale : scale;
                }
            }

            // Rotated candidates are matched on a local box from (0,0) to their own width and
            // height, with rotation forced to 0, because their axis-aligned bounds are larger than
            // the frame itself.
            Rectangle exactBounds = geometry == null ? bounds : new Rectangle { LeftBottom = new Point3D(0, 0, 0), RightTop = new Point3D(width, height, 0) };
            if (stmartInsertNonStandardFrame ? this.CanInsertNonStandardFrame(entity, FrameCollection.Instance, tr, exactBounds, Math.Max(scale / 20, 0.5), out Frame frame, out double _scale, out Rotation rotation, geometry == null ? null : (Rotation?)Rotation.Rotation0)
                : this.CanInsertFrame(entity, FrameCollection.Instance, tr, exactBounds, out frame, out _scale, out rotation, geometry == null ? null : (Rotation?)Rotation.Rotation0, geometry))
            {
                if (pumpMessages) System.Windows.Forms.Application.DoEvents();
                // The insertion point is the corner that GetPosition picks for the matched
                // rotation, or the geometry origin for a rotated frame.
                var position = geometry == null ? GetPosition(bounds, rotation) : geometry.Origin;
                // Insert mode appends a real block reference; read mode only builds the FrameBlock
                // description, with texts read from the drawing.
                var blck = insertEntities ? InsertFrame(entity, position, bounds, frame, _scale, rotation, !stmartInsertNonStandardFrame, tr, db, geometry) : CreateFrameBlock(position, bounds, frame, _scale, rotation, !stmartInsertNonStandardFrame, geometry);
                // 矩形图框，直角旋转视为带角度调整图框
                blck.IsAdjustRotation = geometry == null && rotation != entity.GetYCTRotation();

                frameBlocks.Add(blck);
                // res counts frames per frame ID; readCount and smartReadCount move together with
                // it.
                if (!res.ContainsKey(frame.ID))
                    res.Add(frame.ID, 0);
                res[frame.ID]++;

                readCount++;
                smartReadCount++;

                Logger.Default.DebugFormat("Smart Insert Frame. Name:{0} ; Scale:{1} ; Position:{2} ", frame.DisplayName, _scale, position);

                // 新图框包含已有的小图框时，移除这些小图框
                if (bigFrameBlockes.Count > 0)
                {
                    Logger.Default.DebugFormat("找到更大图幅，移除小图幅：{0}", bigFrameBlockes.Count);
                    // Each contained frame is erased in insert mode and taken out of frameBlocks
                    // and all the counters, and an ID whose count drops to zero leaves res.
                    // Example: with {3:2}, removing one contained frame of ID 3 leaves {3:1}.
                    foreach (var item in bigFrameBlockes)
                    {
                        if (insertEntities)
                            RemoveBlock(db, tr, item.ObjectID);
                        frameBlocks.Remove(item);
                        res[item.Frame.ID]--;
                        readCount--;
                        smartReadCount--;
                        if (res[item.Frame.ID] <= 0)
                            res.Remove(item.Frame.ID);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a FrameBlock without changing the drawing, filling Item, Name, Number and
        /// TuqianSize from texts found in the frame's regions.
        /// </summary>
        private FrameBlock CreateFrameBlock(Point3D position, Rectangle bounds, Frame frame, double scale, Rotation rotation, bool isStandardFrame, FrameGeometry geometry = null)
        {
            double width, length;
            if (geometry != null)
            {
                // For a rotated frame, texts are selected with the geometry and a local box from
                // (0,0) to its width and height, and every region is taken at rotation 0.
                var item = new FrameBlock(geometry, rotation, scale, 0, isStandardFrame) { Frame = frame, FrameBounds = geometry.Bounds, Space = _database.GetCurrentSpaceName() };
                var localBounds = new Rectangle
                {
                    LeftBottom = new Point3D(0, 0, 0),
                    RightTop = new Point3D(geometry.Width, geometry.Height, 0)
                };
                // Item and size regions are given only for standard frames; non-standard frames
                // pass null for them, while the title and number regions are always given.
                item.Item = TextDataHelper.ConvertToOneString(
                    _database.SelectFrameTexts(geometry, localBounds, YCTSettings.Instance.ItemAttName, YCTSettings.Instance.ItemLayerName,
                        isStandardFrame ? frame.GetItemRect(localBounds, Rotation.Rotation0) : null,
                        YCTSettings.Instance.WenziShibieFangshi), Rotation.Rotation0);
                item.Name = TextDataHelper.ConvertToOneString(
                    _database.SelectFrameTexts(geometry, localBounds, YCTSettings.Instance.NameAttName, YCTSettings.Instance.NameLayerName,
                        frame.GetTitleRect(localBounds, Rotation.Rotation0),
                        YCTSettings.Instance.WenziShibieFangshi), Rotation.Rotation0);
                item.Number = TextDataHelper.ConvertToOneString(
                    _database.SelectFrameTexts(geometry, localBounds, YCTSettings.Instance.NumberAttName, YCTSettings.Instance.NumberLayerName,
                        frame.GetNumberRect(localBounds, Rotation.Rotation0),
                        YCTSettings.Instance.WenziShibieFangshi), Rotation.Rotation0);
                item.TuqianSize = TextDataHelper.ConvertToOneString(
                    _database.SelectFrameTexts(geometry, localBounds, YCTSettings.Instance.SizeAttName, YCTSettings.Instance.SizeLayerName,
                        isStandardFrame ? frame.GetSizeRect(localBounds, Rotation.Rotation0) : null,
                        YCTSettings.Instance.WenziShibieFangshi), Rotation.Rotation0);
                return item;
            }
            // Axis-aligned case: the long side and the short side are stored in that order, so a
            // 297 by 420 box is stored as 420 and 297. FrameBounds receives new point objects
            // instead of sharing those of bounds.
            width = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
            length = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
            return new FrameBlock(position, Math.Max(width, length), Math.Min(width, length), rotation, scale, 0, isStandardFrame)
            {
                Frame = frame,
                FrameBounds = new Rectangle { LeftBottom = new Point3D(bounds.LeftBottom.X, bounds.LeftBottom.Y, bounds.LeftBottom.Z), RightTop = new Point3D(bounds.RightTop.X, bounds.RightTop.Y, bounds.RightTop.Z) },
                Space = _database.GetCurrentSpaceName(),
                Item = TextDataHelper.ConvertToOneString(_database.SelectTextsInView(bounds, YCTSettings.Instance.ItemAttName, YCTSettings.Instance.ItemLayerName, isStandardFrame ? frame.GetItemRect(bounds, rotation) : null), rotation),
                Name = TextDataHelper.ConvertToOneString(_database.SelectTextsInView(bounds, YCTSettings.Instance.NameAttName, YCTSettings.Instance.NameLayerName, frame.GetTitleRect(bounds, rotation)), rotation),
                Number = TextDataHelper.ConvertToOneString(_database.SelectTextsInView(bounds, YCTSettings.Instance.NumberAttName, YCTSettings.Instance.NumberLayerName, frame.GetNumberRect(bounds, rotation)), rotation),
                TuqianSize = TextDataHelper.ConvertToOneString(_database.SelectTextsInView(bounds, YCTSettings.Instance.SizeAttName, YCTSettings.Instance.SizeLayerName, isStandardFrame ? frame.GetSizeRect(bounds, rotation) : null), rotation)
            };
        }

        private void RemoveBlock(Database db, Transaction tr, long blockObjectId)
        {
            try
            {
                // The stored ObjectID is a handle value and is turned back into an ObjectId
                // without creating a new one; a null result is logged and the method returns.
                var handle = new Handle(blockObjectId);
                var objId = db.GetObjectId(false, handle, 0);
                if (objId.IsNull)
                {
                    Logger.Default.ErrorFormat("移除小图幅失败：{0}，对象无效", blockObjectId);
                    return;
                }
                using (var obj = tr.GetObject(objId, OpenMode.ForWrite))
                {
                    obj.Erase();
                }
            }
            catch (Exception ex)
            {
                // Failures other than cancellation are only logged, so the new frame still
                // replaces the contained one in memory and in the counts.
                if (ex is OperationCanceledException)
                    throw;
                Logger.Default.ErrorFormat("移除小图幅失败：{0}，{1}", blockObjectId, ex);
            }
        }
        /// <summary>
        /// 图框识别
        /// </summary>
        private List<FrameBlock> GetFrameBlocks(FrameReadProgress frameReadProgress,
            double minChangkuanbi, double maxChangkuanbi, int minChangkuan, out int totle, SortedList<decimal, int> counts, Action<SortedList<decimal, int>> publishCounts)
        {
            // Loads the frame blocks already on the tormetro layer of the current space and counts
            // them per frame ID into counts. totle receives the number of selected blocks, or 0
            // when the selection fails.
            Logger.Default.Debug($"Begin to GetFrameBlocks.");

            List<FrameBlock> frameBlocks = new List<FrameBlock>();
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Editor ed = doc.Editor;
                Database dwg = doc.Database;

                int index = 0;
                int total = 0;
                int dwgCount = 0;
                //只找图层为 tormetro 的块
                var filter = new SelectionFilter(new TypedValue[]{
                    new TypedValue((int)DxfCode.Start,"INSERT"),
                    new TypedValue((int)DxfCode.LayerName,"tormetro"),
                    new TypedValue((int)DxfCode.BlockVisibility, 0), // 只选可见对象
                });
                var result = ed.SelectAll(filter);
                if (result.Status == PromptStatus.OK)
                {
                    using (Transaction tr = dwg.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            dwgCount = result.Value.Count;
                            frameReadProgress?.Invoke(new FrameReadProgressEventArgs(dwgCount * 2, index, total));

                            foreach (var item in result.Value)
                            {
                                index++;
                                try
                                {
                                    using (DBObject obj = tr.GetObject(item.ObjectId, OpenMode.ForRead, true, true))
                                    {
                                        if (obj is BlockReference)
                                        {
                                            #region 图幅块
                                            BlockReference blockRef = obj as BlockReference;
                                            // 只遍历当前空间的图框
                                            if (blockRef.OwnerId != dwg.CurrentSpaceId)
                                                continue;
                                            // The layer is compared again here, ignoring case,
                                            // along with visibility and the state of the
                                            // definition.
                                            if (!blockRef.Visible || blockRef.IsErased || blockRef.BlockTableRecord.IsNull || blockRef.BlockTableRecord.IsErased || (!"tormetro".Equals(blockRef.Layer, StringComparison.OrdinalIgnoreCase)))
                                                continue;
                                            bool hasPolyline = false;
                                            // Blocks without fast extents are skipped.
                                            var xExtents = blockRef.TryGetExtentFast(tr, ref hasPolyline);
                                            Rectangle bounds = null;
                                            if (xExtents != null && xExtents.HasValue)
                                            {
                                                bounds = new Rectangle() { LeftBottom = xExtents.Value.MinPoint.ToYCTPoint(), RightTop = xExtents.Value.MaxPoint.ToYCTPoint() };
                                            }
                                            else
                                                continue;

                                            #region 优化
                                            // Blocks whose short side is below the minimum are
                                            // skipped before the heavier frame test.
                                            var width = bounds.RightTop.X - bounds.LeftBottom.X;
                                            var height = bounds.RightTop.Y - bounds.LeftBottom.Y;

                                            //短边小于最小尺寸的去掉
                                            if (Math.Min(width, height) < minChangkuan)
                                                continue;
                                            #endregion
                                            // IsFrameBlock identifies the catalog frame, scale,
                                            // insertion point, rotation and local bounds of an
                                            // existing block; blocks that do not match are not
                                            // loaded.
                                            if (DwgDatabase.IsFrameBlock(blockRef, FrameCollection.Instance, tr, out Frame frame, out double sal, out Point3D pos, out Rotation rotation, out Rectangle localBounds))
                                            {
                                                if (frameReadProgress != null)
                                                    System.Windows.Forms.Application.DoEvents();

                                                // The block definition's display is normalized
                                                // before its FrameBlock is generated.
                                                Jigger.NormalizeFrameDisplay(tr, blockRef.BlockTableRecord);
                                                var fb = DwgDatabase.GenerateFrameBlock(blockRef, pos, localBounds, frame, sal, rotation, localBounds, tr);
                                                frameBlocks.Add(fb);
                                                // Blocks without a resolved Frame stay in the list
                                                // but are not counted.
                                                if (fb.Frame != null)
                                                {
                                                    decimal sizeKey = fb.Frame.ID;
                                                    counts[sizeKey] = (counts.ContainsKey(sizeKey) ? counts[sizeKey] : 0) + 1;
                                                }
                                                total++;

                                                Logger.Default.DebugFormat("Smart Insert Frame. Name:{0} ; Scale:{1} ; Position:{2} ", frame.DisplayName, sal, pos);
                                            }
                                            #endregion
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (ex is OperationCanceledException)
                                        throw;
                                    // Errors on single blocks, other than cancellation, are logged
                                    // and uploaded, and the loop continues.
                                    Logger.Default.Error(nameof(SmartInsertFrameInternal), ex);
                                    new ExceptionAnalyticsItem(ex).UploadAsync();
                                }
                                finally
                                {
                                    // The progress total is twice the block count; the selection
                                    // index is the position, and the number of loaded blocks is
                                    // the third argument.
                                    frameReadProgress?.Invoke(new FrameReadProgressEventArgs(dwgCount * 2, index, total));
                                    if (frameReadProgress != null && (index % 10 == 0))
                                        System.Windows.Forms.Application.DoEvents();
                                }
                            }
                        }
                        finally
                        {
                            // Committed and published in finally, so the counts of blocks loaded
                            // before a failure still reach the caller.
                            tr.Commit();
                            publishCounts?.Invoke(counts);
                        }
                    }
                }
                // Stays 0 when the selection failed.
                totle = dwgCount;
            }

            Logger.Default.Debug($"End to GetFrameBlocks.");

            return frameBlocks;
        }


        /// <summary>
        /// 判断是否可插入图幅
        /// </summary>
        /// <param name="bounds">区域四个点(屏幕坐标)</param>
        /// <param name="frame">用于插入的图幅对象</param>
        /// <returns></returns>
        public bool CanInsertFrame(Entity entity, FrameCollection frameCollection,Transaction tx, Rectangle bounds, out Frame frame,
            out double scale, out Rotation rotation, Rotation? matchRotation = null, FrameGeometry sourceGeometry = null)
        {
            // Matches bounds against the catalog and returns the best frame with its scale and
            // rotation; on false, frame is null, scale is 1 and rotation is 0.
            frame = null;
            scale = 1;
            rotation = Rotation.Rotation0;

            // 过滤块本身挂载了扩展字典并且存在YCT_FRAME数据的图框
            if (!entity.ExtensionDictionary.IsNull)
            {
                // Errors while reading the dictionary count as no entry, so only a readable
                // YCT_FRAME entry rejects the entity.
                using (var ed = tx.GetObject(entity.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary)
                {
                    var yct_frame = ObjectId.Null;
                    try
                    {
                        if (ed.Contains("YCT_FRAME"))
                            yct_frame = ed.GetAt("YCT_FRAME");
                    }
                    catch
                    {
                        yct_frame = ObjectId.Null;
                    }
                    if (yct_frame != ObjectId.Null)
                        return false;
                }
            }

            var width = bounds.RightTop.X - bounds.LeftBottom.X;
            var height = bounds.RightTop.Y - bounds.LeftBottom.Y;
            var actualWidth = width;
            var actualHeight = height;
            // Sizes are rounded half up to whole units for the scale tests (420.4 becomes 420,
            // 420.5 becomes 421); the unrounded values go to the dimension compatibility check.
            width = (int)(width + 0.5);
            height = (int)(height + 0.5);

            var pBlock = entity as BlockReference;

            // 计算图幅单位旋转角度
            // 图幅旋转角度（0:0°，1:90°，2:180°，3:270°）
             var rotationTemp = Rotation.Rotation0;
            // With automatic rotation, portrait bounds are read as rotation 270 and landscape or
            // square bounds as 0; otherwise the entity's own rotation is used.
            if (YCTSettings.Instance.SmartFrameEnableAdjustRotation)
            {
                if (width < height)
                {
                    rotationTemp = Rotation.Rotation270;
                }
                else
                {
                    rotationTemp = Rotation.Rotation0;
                }
            }
            else
            {
                if (pBlock != null)
                {
                    rotationTemp = pBlock.GetYCTRotation();
                }

                Polyline pl = entity as Polyline;
                if (pl != null)
                {
                    rotationTemp = pl.GetYCTRotation();
                }

                ProxyEntity pe = entity as ProxyEntity;
                if (pe != null)
                {
                    rotationTemp = pe.GetYCTRotation();
                }
            }

            // TryInsertFrame passes Rotation0 for rotated outlines, whose local box is already in
            // the frame's own orientation.
            if (matchRotation != null)
            {
                rotationTemp = (Rotation)matchRotation;
            }

            // 匹配到的比例
            var changkuanbi = 0.0d;

            var frames = frameCollection.ToList();

            // 根据旋转方向排序图幅
            switch (rotationTemp)
            {
                case Rotation.Rotation0:
                case Rotation.Rotation180:
                    {
                        // 优先匹配方向
                        frames = frames
                            .OrderBy(p => p.DirectionMode == DirectionMode.Landscape ? 0 : p.DirectionMode == DirectionMode.Portrait ? 1 : 2)
                            .ToList();
                    }
                    break;
                case Rotation.Rotation90:
                case Rotation.Rotation270:
                    {
                        frames = frames
                            .OrderByDescending(p => p.DirectionMode == DirectionMode.Landscape ? 0 : p.DirectionMode == DirectionMode.Portrait ? 1 : 2)
                            .ToList();
                    }
                    break;
            }

            var frameScaleMode = YCTSettings.Instance.FrameScaleMode;
            var tangentAliases = TangentAliasesEnabled;
            var sortFrames = new List<SortFrame>();
            // With the tolerance setting, each catalog frame is scored allowing about one unit of
            // error; without it, exact integer multiples are required.
            if (YCTSettings.Instance.SmartFrameEnableWucha)
            {
                // 存在毫米误差
                sortFrames = frames.Select(p =>
                {
                    bool isExact = false;
                    int frameScale = 0;
                    double effectiveScale = -1;
                    switch (rotationTemp)
                    {
                        case Rotation.Rotation0:
                        case Rotation.Rotation180:
                            var sz0 = p.Measurement;
                            // A frame is a candidate only if both sides reach at least its size
                            // minus one unit and the orientation agrees. Example: frame 420 by 297
                            // and box 42000 by 29700 give frameScale (int)(100 + 0.5) = 100, and
                            // because 42000 = 100 * 420 the index becomes 10000.
                            if (width - sz0.Width >= -1 && height - sz0.Height >= -1
                                && width < height == sz0.Width < sz0.Height)
                            {
                                // Tolerant exactness: the two side ratios differ by less than 0.5,
                                // and each side divided by the scale is within one unit of the
                                // frame side. Example: 42050 by 29700 on 420 by 297 gives scale
                                // 100 and 420.5 against 420, which passes, but the index stays -1
                                // until the scale lists are checked.
                                frameScale = (int)(height / sz0.Height + 0.5);
                                if (((double)frameScale).CompareTo(height / sz0.Height) == 0
                                    && width == frameScale * sz0.Width)
                                    effectiveScale = 10000;
                                // 选择长边的倍数是1的数值
                                if (Math.Abs(width / sz0.Width - height / sz0.Height) < 0.5
                                    && Math.Abs(width / frameScale - sz0.Width) < 1
                                    && Math.Abs(height / frameScale - sz0.Height) < 1)
                                    isExact = true;
                            }
                            break;
                        case Rotation.Rotation90:
                        case Rotation.Rotation270:
                            var sz1 = p.Measurement;
                            if (width - sz1.Height >= -1 && height - sz1.Width >= -1
                                && width < height == sz1.Width > sz1.Height)
                            {
                                // For 90 and 270 the frame's height is compared with the box width
                                // and its width with the box height, and the scale is taken from
                                // the width.
                                frameScale = (int)(width / sz1.Height + 0.5);
                                if (((double)frameScale).CompareTo(width / sz1.Height) == 0
                                    && height == frameScale * sz1.Width)
                                    effectiveScale = 10000;
                                if (Math.Abs(width / sz1.Height - height / sz1.Width) < 0.5
                                    && Math.Abs(width / frameScale - sz1.Height) < 1
                                    && Math.Abs(height / frameScale - sz1.Width) < 1)
                                    isExact = true;
                            }
                            break;
                    }

                    // Dimension compatibility is checked for each frame; when it reports a series
                    // frame, its acceptance, scale and perfect-variant flag replace the values
                    // computed above.
                    var dimension = FrameDimensionCompatibility.Check(
                        p, actualWidth, actualHeight, rotationTemp,
                        YCTSettings.Instance.SmartFrameEnableWucha, tangentAliases, frameScale);
                    if (dimension.IsSeries)
                    {
                        isExact = dimension.Accepted;
                        frameScale = dimension.Scale;
                        effectiveScale = dimension.PerfectVariant ? 10000 : -1;
                    }

                    // Frames that do not match get index -1 and are filtered out after the Select.
                    if (!isExact)
                        return new SortFrame(-1, 0, rotationTemp, null, null);

                    // Lower index ranks first. A TOP_FRAME key on portrait or rotated sources gets
                    // 9, LEVEL1 scales get 11 and LEVEL2 scales 10002. In Standard mode other
                    // scales keep 10000 or -1. In the other modes they must be divisible by 10 or
                    // 5 as the mode requires, and are ranked by divisibility by 100, 50, 10 and 5,
                    // or else get 100000000 plus the scale.
                    if (effectiveScale != 0)
                    {
                        if (height > width || sourceGeometry != null)
                        {
                            // The key is the display name, a colon and the scale; with the list
                            // shown, only display name A4 at scale 100 matches.
                            var topFrameKey = string.Format("{0}:{1}", p.DisplayName, frameScale);
                            if (TOP_FRAME.Contains(topFrameKey))
                            {
                                effectiveScale = 9;
                                return new SortFrame(effectiveScale, frameScale, rotationTemp, bounds, p) { Dimensions = dimension };
                            }
                        }
                        // Landscape A4 on axis-aligned bounds is excluded: -1 skips the rest of
                        // the chain, and the frame is filtered out.
                        if (sourceGeometry == null && height < width && "A4".Equals(p.DisplayName))
                            effectiveScale = -1;
                        else if (LEVEL1_SCALE.Contains(frameScale))
                            effectiveScale = 11;
                        else if (LEVEL2_SCALE.Contains(frameScale))
                            effectiveScale = 10002;
                        else if (frameScaleMode != FrameScaleMode.Standard)
                        {
                            // Example in Standard10 mode: scale 35 is rejected, 700 gets 10003 and
                            // 120 gets 10005. In Standard5 mode 35 gets 10006 and 37 is rejected;
                            // in any other mode 37 is ranked 100000037.
                            if (frameScaleMode == FrameScaleMode.Standard10)
                            {
                                if (frameScale % 10 != 0)
                                {
                                    effectiveScale = -1;
                                    return new SortFrame(effectiveScale, frameScale, rotationTemp, bounds, p) { Dimensions = dimension };
                                }
                            }
                            else if (frameScaleMode == FrameScaleMode.Standard5 && frameScale % 5 != 0)
                            {
                                effectiveScale = -1;
                                return new SortFrame(effectiveScale, frameScale, rotationTemp, bounds, p) { Dimensions = dimension };
                            }

                            if (frameScale % 100 == 0)
                                effectiveScale = 10003;
                            else if (frameScale % 50 == 0)
                                effectiveScale = 10004;
                            else if (frameScale % 10 == 0)
                                effectiveScale = 10005;
                            else if (frameScale % 5 == 0)
                                effectiveScale = 10006;
                            else
                                effectiveScale = 100000000 + frameScale;
                        }
                    }
                    // Accepted frames are then ordered by index, then by the summed distance
                    // between the box sides and the scaled frame sides, then by the larger frame
                    // short side first.
                    return new SortFrame(effectiveScale, frameScale, rotationTemp, bounds, p) { Dimensions = dimension };
                }).Where(p => p.Index >= 0 && p.Frame != null)
                    .OrderBy(p => p.Index)
                    .ThenBy(p => Math.Abs(Math.Max(width, height) - p.Scale * Math.Max(p.Frame.Measurement.Width, p.Frame.Measurement.Height)) + Math.Abs(Math.Min(width, height) - p.Scale * Math.Min(p.Frame.Measurement.Width, p.Frame.Measurement.Height)))
                    .ThenByDescending(p => Math.Min(p.Frame.Measurement.Width, p.Frame.Measurement.Height)).ToList();
            }
            else
                sortFrames = frames.Select(p =>
                {
                    bool isExact = false;
                    int frameScale = 0;
                    double effectiveScale = -1;

                    switch (rotationTemp)
                    {
                        case Rotation.Rotation0:
                        case Rotation.Rotation180:
                            var sz0 = p.Measurement;
                            if (width - sz0.Width >= -1 && height - sz0.Height >= -1
                                && width < height == sz0.Width < sz0.Height)
                            {
                                // Exactness without tolerance: both side ratios are equal and both
                                // rounded sides divide evenly by the frame sides, so 42000 by
                                // 29700 on 420 by 297 passes and 42050 by 29700 does not.
                                frameScale = (int)(height / sz0.Height + 0.5);
                                if (((double)frameScale).CompareTo(height / sz0.Height) == 0
                                    && width == frameScale * sz0.Width)
                                    effectiveScale = 10000;
                                // 选择长边的倍数是1的数值
                                if (width / sz0.Width == height / sz0.Height
                                    && width % sz0.Width == 0 && height % sz0.Height == 0)
                                    isExact = true;
                            }
                            break;
                        case Rotation.Rotation90:
                        case Rotation.Rotation270:
                            var sz1 = p.Measurement;
                            if (width - sz1.Height >= -1 && height - sz1.Width >= -1
                                && width < height == sz1.Width > sz1.Height)
                            {
                                frameScale = (int)(width / sz1.Height + 0.5);
                                if (((double)frameScale).CompareTo(width / sz1.Height) == 0
                                    && height == frameScale * sz1.Width)
                                    effectiveScale = 10000;
                                if (width / sz1.Height == height / sz1.Width
                                    && width % sz1.Height == 0 && height % sz1.Width == 0)
                                    isExact = true;
                            }
                            break;
                    }

                    var dimension = FrameDimensionCompatibility.Check(
                        p, actualWidth, actualHeight, rotationTemp,
                        YCTSettings.Instance.SmartFrameEnableWucha, tangentAliases, frameScale);
                    if (dimension.IsSeries)
                    {
                        isExact = dimension.Accepted;
                        frameScale = dimension.Scale;
                        effectiveScale = dimension.PerfectVariant ? 10000 : -1;
                    }

                    if (!isExact)
                        return new SortFrame(-1, 0, rotationTemp, null, null);

                    if (effectiveScale != 0)
                    {
                        if (height > width || sourceGeometry != null)
                        {
                            var topFrameKey = string.Format("{0}:{1}", p.DisplayName, frameScale);
                            if (TOP_FRAME.Contains(topFrameKey))
                            {
                                effectiveScale = 9;
                                return new SortFrame(effectiveScale, frameScale, rotationTemp, bounds, p) { Dimensions = dimension };
                            }
                        }
                        if (sourceGeometry == null && height < width && "A4".Equals(p.DisplayName))
                            effectiveScale = -1;
                        else if (LEVEL1_SCALE.Contains(frameScale))
                            effectiveScale = 11;
                        else if (LEVEL2_SCALE.Contains(frameScale))
                            effectiveScale = 10002;
                        else if (frameScaleMode != FrameScaleMode.Standard)
                        {
                            if (frameScaleMode == FrameScaleMode.Standard10)
                            {
                                if (frameScale % 10 != 0)
                                {
                                    effectiveScale = -1;
                                    return new SortFrame(effectiveScale, frameScale, rotationTemp, bounds, p) { Dimensions = dimension };
                                }
                            }
                            else if (frameScaleMode == FrameScaleMode.Standard5 && frameScale % 5 != 0)
                            {
                                effectiveScale = -1;
                                return new SortFrame(effectiveScale, frameScale, rotationTemp, bounds, p) { Dimensions = dimension };
                            }

                            if (frameScale % 100 == 0)
                                effectiveScale = 10003;
                            else if (frameScale % 50 == 0)
                                effectiveScale = 10004;
                            else if (frameScale % 10 == 0)
                                effectiveScale = 10005;
                            else if (frameScale % 5 == 0)
                                effectiveScale = 10006;
                            else
                                effectiveScale = 100000000 + frameScale;
                        }
                    }
                    // Without the tolerance, frames with equal index are ordered only by the
                    // larger frame short side first.
                    return new SortFrame(effectiveScale, frameScale, rotationTemp, bounds, p) { Dimensions = dimension };
                }).Where(p => p.Index >= 0 && p.Frame != null)
                    .OrderBy(p => p.Index)
                    .ThenByDescending(p => Math.Min(p.Frame.Measurement.Width, p.Frame.Measurement.Height)).ToList();

            // 优先取精确匹配；否则在系列图幅中取距离最近且唯一的候选。
            var seriesSortFrames = sortFrames.Where(p => p.Dimensions.Exact).ToList();
            // When any exact dimension matches exist, they replace the list. Otherwise, if an
            // accepted series match exists, only the candidates at the smallest Distance (within
            // 1e-7) stay, and they must all share measurement and scale, or the match is refused
            // as ambiguous.
            if (seriesSortFrames.Count > 0)
                sortFrames = seriesSortFrames;
            else if (sortFrames.Any(p => p.Dimensions.IsSeries && p.Dimensions.Accepted))
            {
                var nearest = sortFrames.OrderBy(p => p.Dimensions.Distance).First().Dimensions.Distance;
                sortFrames = sortFrames.Where(p => Math.Abs(p.Dimensions.Distance - nearest) <= 0.0000001).ToList();
                var first = sortFrames[0];
                if (sortFrames.Any(p => p.Frame.Measurement != first.Frame.Measurement || p.Scale != first.Scale))
                    return false;
            }

            if (sortFrames.Count > 0)
            {
                // The final choice among the remaining candidates can be redirected by the size
                // text in the title block, through GetStardandFrame.
                var frame0 = GetStardandFrame(sortFrames, sourceGeometry);
                frame = frame0.Frame;
                // changkuanbi holds the chosen scale here, and it becomes the scale output.
                changkuanbi = frame0.Scale;
            }
            if (frame == null)
            {
                return false;
            }

            scale = changkuanbi;
            rotation = rotationTemp;
            return true;
        }

        /// <summary>
        /// 判断是否可插入图幅
        /// </summary>
        /// <param name="bounds">区域四个点(屏幕坐标)</param>
        /// <param name="frame">用于插入的图幅对象</param>
        /// <returns></returns>
        public bool CanInsertNonStandardFrame(Entity entity, FrameCollection frameCollection, Transaction tx, Rectangle bounds, double minScale, out Frame frame,
            out double scale, out Rotation rotation, Rotation? matchRotation = null)
        {
            // Fits the bounds to a catalog frame by shape alone: the scale comes from the short
            // sides, and the candidate with the closest side ratio wins, provided its scale is not
            // below minScale.
            frame = null;
            scale = 1;
            rotation = Rotation.Rotation0;

            // 过滤块本身挂载了扩展字典并且存在YCT_FRAME数据的图框
            if (!entity.ExtensionDictionary.IsNull)
            {
                using (var ed = tx.GetObject(entity.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary)
                {
                    var yct_frame = ObjectId.Null;
                    try
                    {
                        if (ed.Contains("YCT_FRAME"))
                            yct_frame = ed.GetAt("YCT_FRAME");
                    }
                    catch
                    {
                        yct_frame = ObjectId.Null;
                    }
                    if (yct_frame != ObjectId.Null)
                        return false;
                }
            }

            var width = bounds.RightTop.X - bounds.LeftBottom.X;
            var height = bounds.RightTop.Y - bounds.LeftBottom.Y;
            width = (int)(width + 0.5);
            height = (int)(height + 0.5);

            var pBlock = entity as BlockReference;

            // 计算图幅单位旋转角度
            // 图幅旋转角度（0:0°，1:90°，2:180°，3:270°）
            Rotation rotationTemp = Rotation.Rotation0;
            if (YCTSettings.Instance.SmartFrameEnableAdjustRotation)
            {
                if (width < height)
                {
                    rotationTemp = Rotation.Rotation270;
                }
                else
                {
                    rotationTemp = Rotation.Rotation0;
                }
            }
            else
            {
                if (pBlock != null)
                {
                    rotationTemp = pBlock.GetYCTRotation();
                }

                Polyline pl = entity as Polyline;
                if (pl != null)
                {
                    rotationTemp = pl.GetYCTRotation();
                }

                ProxyEntity pe = entity as ProxyEntity;
                if (pe != null)
                {
                    rotationTemp = pe.GetYCTRotation();
                }
            }


            // 按长宽匹配的比例
            var frameChangkuanbi = Math.Min(width, height) / (double)Math.Max(width, height);


            if (matchRotation != null)
            {
                rotationTemp = (Rotation)matchRotation;
            }

            // 匹配到的比例
            var changkuanbi = 0.0d;

            var frames = frameCollection.ToList();

            // 根据旋转方向排序图幅
            switch (rotationTemp)
            {
                case Rotation.Rotation0:
                case Rotation.Rotation180:
                    {
                        // 优先匹配方向
                        frames = frames
                            .OrderBy(p => p.DirectionMode == DirectionMode.Landscape ? 0 : p.DirectionMode == DirectionMode.Portrait ? 1 : 2)
                            .ToList();
                    }
                    break;
                case Rotation.Rotation90:
                case Rotation.Rotation270:
                    {
                        frames = frames
                            .OrderByDescending(p => p.DirectionMode == DirectionMode.Landscape ? 0 : p.DirectionMode == DirectionMode.Portrait ? 1 : 2)
                            .ToList();
                    }
                    break;
            }

            var frameScaleMode = YCTSettings.Instance.FrameScaleMode;

            var sortFrames = frames.Select(p =>
            {
                // Scale is the short side over the frame's short side, rounded to two decimals.
                // Example: 1000 by 600 on 420 by 297 gives 600 / 297 = 2.0202, stored as 2.02, and
                // the index is |0.6 - 0.7071|, about 0.107, or -1 when 2.02 is below minScale.
                var frameScale = Math.Min(width, height) / (double)Math.Min(p.Measurement.Width, p.Measurement.Height);
                frameScale = (int)(frameScale * 100 + 0.5) / 100.0;
                return new SortFrame(frameScale < minScale ? -1 : Math.Abs(frameChangkuanbi - Math.Min(p.Measurement.Width, p.Measurement.Height) * 1.0 / Math.Max(p.Measurement.Width, p.Measurement.Height)), frameScale, rotationTemp, bounds, p);
            }).Where(p => p.Index >= 0 && p.Frame != null)
                    .OrderBy(p => p.Index)
                    .ThenByDescending(p => Math.Min(p.Frame.Measurement.Width, p.Frame.Measurement.Height)).ToList();

            // The first candidate after ordering by ratio difference, then by larger short side,
            // is taken; no exact-size or title-block selection happens here.
            if (sortFrames.Count > 0)
            {
                var frame0 = sortFrames[0];
                frame = frame0.Frame;
                changkuanbi = frame0.Scale;
            }
            if (frame == null)
            {
                return false;
            }
            scale = changkuanbi;
            rotation = rotationTemp;
            return true;
        }

        /// <summary>
        /// 选取标准图幅
        /// 
        /// 开启图签图幅修正识别时，按图签中的图幅文字选取
        /// </summary>
        private SortFrame GetStardandFrame(List<SortFrame> frames, FrameGeometry sourceGeometry = null)
        {
            // Applies only when the title-block correction setting is on and several candidates
            // remain. Candidates with listed scales or scales that are multiples of 5 are kept,
            // and if more than one is left, the first whose size text starts with its frame size
            // name is chosen.
            if (YCTSettings.Instance.TuqianTufuXiuzhengShibie)
            {
                if (frames.Count > 1)
                {
                    var frameTemp = frames.Where(p => { return LEVEL1_SCALE.Contains((int)p.Scale) || LEVEL2_SCALE.Contains((int)p.Scale) || p.Scale % 5 == 0; }).ToList();
                    if (frameTemp.Count > 1)
                    {
                        // Without an attribute name for the size text, only frames that define a
                        // size region are checked.
                        if (string.IsNullOrEmpty(YCTSettings.Instance.SizeAttName))
                            frameTemp = frameTemp.Where(p => p.Frame.RelSizeRect != null).ToList();
                        var f = frameTemp.FirstOrDefault(p =>
                        {
                            var tt = p.Frame.GetFrameSize();
                            if (tt == FrameSize.Custom) return false;
                            if (!LEVEL1_SCALE.Contains((int)p.Scale) && !LEVEL2_SCALE.Contains((int)p.Scale) && p.Scale % 5 != 0) return false;

                            // The size text is read from the candidate's own bounds and size
                            // region, through the source geometry when the outline is rotated.
                            string a = TextDataHelper.ConvertToOneString(sourceGeometry == null
                                ? this._database.SelectTextsInView(p.Bounds, YCTSettings.Instance.SizeAttName, YCTSettings.Instance.SizeLayerName, p.Frame.GetSizeRect(p.Bounds, p.Rotation))
                                : this._database.SelectFrameTexts(sourceGeometry, p.Bounds, YCTSettings.Instance.SizeAttName, YCTSettings.Instance.SizeLayerName,
                                    p.Frame.GetSizeRect(p.Bounds, p.Rotation), YCTSettings.Instance.WenziShibieFangshi), p.Rotation);
                            if (string.IsNullOrEmpty(a)) return false;

                            // Prefix test: text that begins with the FrameSize name accepts the
                            // candidate; custom sizes and empty text never do.
                            return a.StartsWith(tt.ToString());
                        });
                        if (f != null)
                            return f;
                    }
                }
            }

            // Default: the first candidate in ranking order.
            return frames[0];
        }


        /// <summary>
        /// Appends the frame block to model space or paper space, depending on which one the editor
        /// is in, on the layer returned by Jigger.GetLayerID, and returns its FrameBlock.
        /// </summary>
        private FrameBlock InsertFrame(Entity entity, Point3D position, Rectangle bounds, Frame frame,
            double scale, Rotation rotation, bool isStardandFrame, Transaction trans, Database db, FrameGeometry geometry = null)
        {
            String spaceName = DwgHelper.InModelSpace() ? BlockTableRecord.ModelSpace : BlockTableRecord.PaperSpace;
            using (BlockTable blockTable = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForWrite, true, true))
            {
                using (BlockTableRecord btr = (BlockTableRecord)trans.GetObject(blockTable[spaceName], OpenMode.ForWrite, true, true))
                {
                    ObjectId pLayerID = Jigger.GetLayerID(db.LayerTableId, trans);
                    double width = 0;
                    double length = 0;
                    // Width and length follow the frame's orientation: at 90 or 270 the box height
                    // becomes the width. Example: a box 29700 wide and 42000 tall at 270 gives
                    // width 42000 and length 29700.
                    if (rotation == Rotation.Rotation0 || rotation == Rotation.Rotation180)
                    {
                        width = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
                        length = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
                    }
                    else
                    {
                        width = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
                        length = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
                    }
                    var localFrameBounds = bounds;
                    // A rotated frame is built in a local box of its own size and then moved and
                    // turned into place.
                    if (geometry != null)
                    {
                        width = geometry.Width;
                        length = geometry.Height;
                        localFrameBounds = new Rectangle
                        {
                            LeftBottom = new Point3D(0, 0, 0),
                            RightTop = new Point3D(width, length, 0)
                        };
                    }
                    var blockRef = Jigger.AppendMyFrame(db, blockTable, btr, pLayerID, entity, localFrameBounds, frame, width, length, rotation, scale, isStardandFrame, trans, out Rectangle frameBounds, false);
                    if (geometry != null)
                    {
                        // 斜置图框按其几何原点和角度放置
                        geometry.TryGetXYRotation(out double angle);
                        // The block's position and rotation are set to the geometry origin and
                        // angle, and the recorded bounds become the geometry's axis-aligned
                        // bounds.
                        blockRef.Position = geometry.Origin.ToACPoint();
                        blockRef.Rotation = angle;
                        frameBounds = geometry.Bounds;
                    }
                    // The FrameBlock keeps the position and bounds computed by the caller,
                    // together with the appended block reference.
                    return DwgDatabase.GenerateFrameBlock(blockRef, position, bounds, frame, scale, rotation, frameBounds, trans);
                }
            }
        }

        private Point3D GetPosition(Rectangle bounds, Rotation rotation)
        {
            // Picks the box corner used as the insertion point for each rotation: lower-left for
            // 0, lower-right for 90, upper-right for 180 and upper-left for 270. Example: box
            // (0,0)-(420,297) at 90 gives (420,0,0).
            switch (rotation)
            {
                case Rotation.Rotation0:
                    return bounds.LeftBottom;
                case Rotation.Rotation90:
                    return new Point3D(bounds.RightTop.X, bounds.LeftBottom.Y, 0);
                case Rotation.Rotation180:
                    return bounds.RightTop;
                case Rotation.Rotation270:
                    return new Point3D(bounds.LeftBottom.X, bounds.RightTop.Y, 0);
                default:
                    return bounds.LeftBottom;
            }
        }

        /// <summary>
        /// One ranked candidate: Index is the sort key (lower is better, negative is rejected) and
        /// Scale the matched scale; the bounds, rotation and catalog frame are kept for the later
        /// size-text check.
        /// </summary>
        private class SortFrame
        {
            /// <summary>
            /// 匹配过程
            /// </summary>
            public FrameDimensionMatch Dimensions;

            public readonly double Index;
            public readonly double Scale;
            public readonly Rectangle Bounds;
            public readonly Frame Frame;
            public readonly Rotation Rotation;

            public SortFrame(double index, double scale, Rotation rotation, Rectangle bounds, Frame frame)
            {
                this.Index = index;
                this.Scale = scale;
                this.Rotation = rotation;
                this.Bounds = bounds;
                this.Frame = frame;
            }
        }

        /// <summary>
        /// Threshold on |sin 2θ| below which a rectangle is treated as axis-aligned.
        /// </summary>
        private const double GEOMETRY_TOLERANCE = 1e-8;

        /// <summary>
        /// Keys of display name and scale that rank above all others (index 9) for portrait or
        /// rotated sources.
        /// </summary>
        internal static string[] TOP_FRAME = new string[] { "A4:100" };

        /// <summary>
        /// Scales ranked 11 by CanInsertFrame and kept by the size-text selection in
        /// GetStardandFrame.
        /// </summary>
        internal static int[] LEVEL1_SCALE = new int[] { 1, 2, 5, 10, 20, 30, 50, 100, 150, 200, 500, 1000, 2000};

        /// <summary>
        /// Scales ranked 10002 by CanInsertFrame, after index 10000 and before the divisibility
        /// ranks of the non-standard modes.
        /// </summary>
        internal static int[] LEVEL2_SCALE = new int[] { 3, 4, 6, 15, 25, 40, 60, 80, 250, 300, 400, 600, 5000, 10000, 20000, 50000, 100000, 200000 };
    }
}
