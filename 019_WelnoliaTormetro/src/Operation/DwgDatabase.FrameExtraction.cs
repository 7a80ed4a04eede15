/*
 * Finds title-frame block references in the active drawing and turns each match into a FrameBlock,
 * and also offers smaller helpers for reading drawing data. InternalExtractFrameBlocks picks one
 * of three sources: every visible INSERT in each named space, a stored selection, or handle lists
 * keyed by space name. Every path goes through a per-space method that switches to that space,
 * opens one transaction, tests each reference with IsFrameBlock and builds matches with
 * GenerateFrameBlockInternal. Each per-space pass locks the active document and reports progress
 * through the optional FrameReadProgress callback, and it stops early when context.NeedStop is
 * set. The other helpers read an Xrecord string from a frame's extension dictionary, collect
 * model-space block references, resolve attribute text, and map a 1–9 location code to a table
 * cell alignment.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using GrxCAD.DatabaseServices;
using GrxCAD.EditorInput;
using GrxCAD.Geometry;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Algorithm.Wall;
using Application = GrxCAD.ApplicationServices.Application;

using Welnolia.Tormetro.Views;

namespace Welnolia.Tormetro.Operation
{
    partial class DwgDatabase :IDatabase
    {
        /// <summary>
        /// Reads a string stored under dataKey in the extension dictionary of the block reference
        /// whose handle value is frameObjID. A missing dictionary, key, record or string entry
        /// gives an empty string, while a handle that does not resolve or an object that is not a
        /// block reference throws ArgumentException.
        /// </summary>
        public string GetFrameExData(long frameObjID,string dataKey)
        {
            GrxCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                GrxCAD.DatabaseServices.Database db = doc.Database;
                Handle handle = new Handle(frameObjID);
                // Passing false means a handle that is not in the database resolves to a null
                // ObjectId rather than a new one, which the next check turns into an exception.
                ObjectId objID = db.GetObjectId(false, handle, 0);
                if (objID.IsNull)
                    throw new ArgumentException("Invalid frame object id.");
                using (Transaction tran = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // The third argument opens the object even if it is erased, so data can
                        // still be read from an erased frame reference.
                        using (BlockReference frameRef = tran.GetObject(objID, OpenMode.ForRead, true) as BlockReference)
                        {
                            if (frameRef == null)
                                throw new ArgumentException("The object is not BlockReference.");

                            //数开图框加密数据
                            ObjectId extensionDictionaryId = frameRef.ExtensionDictionary;
                            if (extensionDictionaryId.IsNull)
                                return string.Empty;

                            using (DBDictionary extDic = tran.GetObject(frameRef.ExtensionDictionary, OpenMode.ForRead) as DBDictionary)
                            {
                                if (!extDic.Contains(dataKey))
                                    return string.Empty;

                                ObjectId recordId = (ObjectId)extDic[dataKey];
                                if (recordId.IsNull)
                                    return string.Empty;

                                using (Xrecord record = tran.GetObject(recordId, OpenMode.ForRead) as Xrecord)
                                {
                                    if (record == null)
                                        return string.Empty;

                                    // Group code 1 holds a primary text string in DXF, so the
                                    // first such entry is returned and any later ones are ignored.
                                    foreach (TypedValue tv in record.Data)
                                    {
                                        if (tv.TypeCode == 1)
                                            return (string)tv.Value;
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The transaction is committed in the finally block, so it is closed on
                        // every early return and on every exception thrown above.
                        tran.Commit();
                    }
                }
            }
            // Reached only when the Xrecord exists but holds no group-code-1 entry, or when the
            // opened record is not an Xrecord at all.
            return string.Empty;
        }
        /// <summary>
        /// Builds a TextData only when the text falls inside the window between leftBottom and
        /// rightTop. When extents are known, the whole box is tested and its size is recorded.
        /// Otherwise only the insertion point is tested, and Height and Width keep their defaults.
        /// </summary>
        private bool TryGetTextData(Extents3d? extents, Point3d position,string textStr, Point3D leftBottom, Point3D rightTop, out TextData result)
        {
            if (extents != null && extents.HasValue)
            {
                if (InWindow(extents.Value, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                {
                    // Size comes from the bounding box. For example, extents from (10,5) to (40,8)
                    // give Height 3 and Width 30, whatever the text's rotation.
                    double height = Math.Abs(extents.Value.MaxPoint.Y - extents.Value.MinPoint.Y);
                    double widht = Math.Abs(extents.Value.MaxPoint.X - extents.Value.MinPoint.X);
                    result = new TextData
                    {
                        Text = textStr,
                        Position = position.ToYCTPoint(),
                        Height = height,
                        Width = widht
                    };

                    return true;
                }
            }
            else
            {
                if (InWindow(position, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                {
                    result = new TextData
                    {
                        Text = textStr,
                        Position = position.ToYCTPoint()
                    };

                    return true;
                }
            }

            // The out value is always assigned, so callers can test the bool return alone.
            result = null;
            return false;
        }
        /// <summary>
        /// 提取图框
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private IEnumerable<FrameBlock> InternalExtractFrameBlocks(List<string> spaceNames, FrameCollection frameCollection,
            Dictionary<string, List<long>> idDics,
            AsyncContext context, FrameReadProgress frameReadProgress)
        {
            //分析文件内全部的图幅
            if (_analyzerAll &&
                _analyzerObjectIds == null &&
                idDics == null)
            {
                // Whole-file mode applies only when neither a stored selection nor a handle
                // dictionary is present. If either one exists, it wins even when _analyzerAll is
                // set.
                return InternalExtractAllFrameBlocks(spaceNames, frameCollection, context, frameReadProgress);
            }

            //分析选择集的图幅
            if (_analyzerObjectIds != null)
            {
                var fb = new List<FrameBlock>();
                foreach (var kv in _analyzerObjectIds)
                {
                    var spaceNamesTemp = new List<string> { kv.Key };

                    fb.AddRange(InternalExtractSelectionsFrameBlocks(spaceNamesTemp, frameCollection, kv.Value, context, frameReadProgress));
                }

                return fb;
            }

            //分析指定图幅句柄
            if (idDics != null)
            {
                var fb = new List<FrameBlock>();
                foreach (var kv in idDics)
                {
                    ObjectId[] objIds;
                    // Handles are resolved under a short document lock of their own. The lock is
                    // released before the selection pass starts, and that pass takes its own lock.
                    GrxCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
                    using (doc.LockDocument())
                    {
                        GrxCAD.DatabaseServices.Database db = doc.Database;

                        objIds = kv.Value.Select(id =>
                        {
                            Handle handle = new Handle(id);
                            ObjectId objID = db.GetObjectId(false, handle, 0);
                            // A handle that does not resolve or that points at an erased object
                            // becomes ObjectId.Null. The Where filter then drops it, so only live
                            // ids reach the selection pass.
                            if (objID == ObjectId.Null || objID.IsErased)
                                return ObjectId.Null;
                            else
                                return objID;
                        }).Where(id => id != ObjectId.Null).ToArray();

                        // When every handle under one key fails to resolve, that key is skipped;
                        // frames gathered for other keys are kept and later keys are still read.
                        if (objIds.Length == 0)
                            continue;
                    }

                    var spaceNamesTemp = new List<string> { kv.Key };

                    fb.AddRange(InternalExtractSelectionsFrameBlocks(spaceNamesTemp, frameCollection, objIds, context, frameReadProgress));
                }

                return fb;
            }

            //以下是默认行为（分析存在图框的布局空间）
            {
                // With no selection and no handle dictionary, this path behaves exactly like the
                // whole-file mode above.
                return InternalExtractAllFrameBlocks(spaceNames, frameCollection, context, frameReadProgress);
            }


        }

        /// <summary>
        /// Runs the single-space extraction for each name in turn and joins the results in that
        /// order. Before each space, progress is reported as (space name, space count, 1-based
        /// position). With three spaces, the callback receives positions 1, 2 and 3.
        /// </summary>
        private IEnumerable<FrameBlock> InternalExtractAllFrameBlocks(List<string> spaceNames, FrameCollection frameCollection,
            AsyncContext context, FrameReadProgress frameReadProgress)
        {
            var fb = new List<FrameBlock>();
            var total = 0;
 
            foreach (var spaceName in spaceNames)
            {
                total++;

                if (frameReadProgress != null)
                {
                    frameReadProgress(new FrameReadProgressEventArgs(spaceName, spaceNames.Count, total));
                }

                fb.AddRange(InternalExtractAllFrameBlocks(spaceName, frameCollection, context, frameReadProgress));
            }

            return fb;
        }

        private IEnumerable<FrameBlock> InternalExtractAllFrameBlocks(string spaceName, FrameCollection frameCollection,
            AsyncContext context, FrameReadProgress frameReadProgress)
        {
            // The GUID tags every log line of this pass, so the begin, per-item and end entries of
            // one space can be matched in a shared log.
            var guid = System.Guid.NewGuid().ToString();
            Logger.Default.Debug("Begin to extract all frame blocks." + guid);

            if (! string.IsNullOrEmpty(spaceName))
            {
                // Switching makes the named space current, and the OwnerId test below keeps only
                // references owned by the current space. The switch therefore decides which
                // space's frames are collected. An empty name leaves the current space as it is.
                SwitchToSpaceAndZoomAll(spaceName);
            }
            
            var list = new List<FrameBlock>();
            var doc = Application.DocumentManager.MdiActiveDocument;

            int currentIndex = 0;
            int successIndex = 0;
            int total = 0;
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                Editor editor = doc.Editor;

                // The filter asks only for visible INSERT entities. When FixedFrameLayer is off,
                // "*" accepts any layer.
                SelectionFilter filter = new SelectionFilter(
                      new TypedValue[] {
                        new TypedValue((Int32)DxfCode.Start, "INSERT"),
                        new TypedValue((Int32)DxfCode.LayerName, YCTSettings.Instance.FixedFrameLayer ? "tormetro" : "*"),
                        new TypedValue((Int32)DxfCode.Visibility, 0)
                      });

                //搜索所有图块
                PromptSelectionResult selRes = editor.SelectAll(filter);
                // Any status other than OK, such as nothing being found, skips the transaction, so
                // an empty list is returned along with the final progress report.
                if (selRes.Status == PromptStatus.OK)
                {
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            total = selRes.Value.Count;

                            if (frameReadProgress != null)
                            {
                                // An initial report of (total, 0, 0) lets the listener size its
                                // progress display before any item is read.
                                frameReadProgress(new FrameReadProgressEventArgs(total, currentIndex, successIndex));
                            }

                            foreach (SelectedObject sel in selRes.Value)
                            {
                                // Cancellation is checked both before and after each item, so at
                                // most one item is processed after the flag is raised.
                                if (context.NeedStop)
                                    break;

                                Logger.Default.DebugFormat("begin read frame blocks " + guid);

                                // currentIndex counts every selected object, including ones that
                                // are skipped or fail. successIndex counts only frames that were
                                // built, so with 25 selected and 4 frames found the last report is
                                // (25, 25, 4).
                                currentIndex++;

                                try
                                {
                                    using (DBObject dbObj = trans.GetObject(sel.ObjectId, OpenMode.ForRead))
                                    {
                                        if (dbObj is BlockReference blockRef)
                                        {
                                            // This double-checks that the reference belongs to the
                                            // space made current above and is still visible and
                                            // not erased. Failing references are skipped without a
                                            // progress report, because continue jumps past the
                                            // reporting at the end of the loop body.
                                            if (blockRef.OwnerId != db.CurrentSpaceId || !blockRef.Visible || blockRef.IsErased)
                                                continue;

                                            // With FixedFrameLayer set, the selection filter asks
                                            // for the "tormetro" layer, and this check compares
                                            // ignoring case.
                                            if (YCTSettings.Instance.FixedFrameLayer &&
                                                "tormetro".Equals(blockRef.Layer, StringComparison.OrdinalIgnoreCase) == false)
                                                continue;

                                            // IsFrameBlock decides whether the reference matches a
                                            // frame in frameCollection and, if so, returns the
                                            // matched frame with its scale, position, rotation and
                                            // outline region, which are then handed to
                                            // GenerateFrameBlockInternal.
                                            if (IsFrameBlock(blockRef, frameCollection, trans, out Frame frame, out double scale, out Point3D position, out var rotation, out var circumRegion))
                                            {
                                                //告诉绘图机要生成一个图框
                                                 FrameBlock fblock = GenerateFrameBlockInternal(blockRef, position, circumRegion, frame, scale, rotation, circumRegion, trans);
                                                 list.Add(fblock);
                                                successIndex++;

                                                Logger.Default.DebugFormat("Frame blocks. Name:{0} ; Number:{1} " + guid, fblock.Name, fblock.Number);

                                                // DoEvents pumps pending Windows messages after each
                                                // frame is found, so the UI keeps updating during a
                                                // long scan.
                                                System.Windows.Forms.Application.DoEvents();
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Default.Error("InternalExtractFrameBlocks" + guid, ex);
                                    var analyzerException = new ExceptionAnalyticsItem(ex, "InternalExtractFrameBlocks");
                                    analyzerException.UploadAsync();
                                }


                                Logger.Default.DebugFormat("end read frame blocks " + guid);


                                if (context.NeedStop)
                                    break;

                                if (frameReadProgress != null)
                                {
                                    frameReadProgress(new FrameReadProgressEventArgs(total, currentIndex, successIndex));
                                }

                                // Messages are also pumped every tenth object, such as the 10th,
                                // 20th and 30th, so the UI stays responsive even when few frames
                                // match.
                                if (currentIndex % 10 == 0)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                            }
                        }
                        finally
                        {
                            // The transaction is committed whether the loop ends normally, breaks
                            // on cancellation or throws.
                            trans.Commit();
                        }
                    }
                }
            }
            
            // When cancelled, the frames found so far are returned and the final progress report
            // is skipped.
            if (context.NeedStop)
                return list;

            if (frameReadProgress != null)
            {
                frameReadProgress(new FrameReadProgressEventArgs(total, currentIndex, successIndex));
            }

            Logger.Default.Debug("End to extract all frame blocks." + guid);

            return list;
        }
        
        /// <summary>
        /// 根据选择集分析图框
        /// </summary>
        /// <param name="frameCollection"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private IEnumerable<FrameBlock> InternalExtractSelectionsFrameBlocks(List<string> spaceNames, FrameCollection frameCollection,
            ObjectId[] objectIds,
            AsyncContext context, FrameReadProgress frameReadProgress)
        {
            var fb = new List<FrameBlock>();
            var total = 0;

            foreach (var spaceName in spaceNames)
            {
                total++;

                if (frameReadProgress != null)
                {
                    frameReadProgress(new FrameReadProgressEventArgs(spaceName, spaceNames.Count, total));
                }

                fb.AddRange(InternalExtractSelectionsFrameBlocks(spaceName, frameCollection, objectIds, context, frameReadProgress));
            }

            return fb;
        }

        /// <summary>
        /// Analyses only the given ObjectIds within one space. Unlike the whole-space pass, it
        /// makes no OwnerId check against the current space and uses no selection filter, so the
        /// FixedFrameLayer test below is the only layer check. objectIds must be non-null, because
        /// its length sets the progress total.
        /// </summary>
        private IEnumerable<FrameBlock> InternalExtractSelectionsFrameBlocks(string spaceName, FrameCollection frameCollection, 
            ObjectId[] objectIds,
            AsyncContext context, FrameReadProgress frameReadProgress)
        {
            var guid = System.Guid.NewGuid().ToString();
            Logger.Default.Debug("Begin to extract selections frame blocks." + guid);

            if (!string.IsNullOrEmpty(spaceName))
            {
                SwitchToSpaceAndZoomAll(spaceName);
            }
            
            var list = new List<FrameBlock>();
            var doc = Application.DocumentManager.MdiActiveDocument;

            int currentIndex = 0;
            int successIndex = 0;
            int total = 0;
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                Editor editor = doc.Editor;

                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // The total is the number of ids passed in, so ids that turn out not to be
                        // block references still count toward currentIndex.
                        total = objectIds.Length;

                        if (frameReadProgress != null)
                        {
                            frameReadProgress(new FrameReadProgressEventArgs(total, currentIndex, successIndex));
                        }

                        foreach (var objId in objectIds)
                        {
                            if (context.NeedStop)
                                break;

                            Logger.Default.DebugFormat("begin read frame blocks " + guid);

                            currentIndex++;
                            
                            try
                            {
                                using (DBObject dbObj = trans.GetObject(objId, OpenMode.ForRead))
                                {
                                    if (dbObj is BlockReference blockRef)
                                    {
                                        // Hidden or erased references are skipped, and as in the
                                        // whole-space pass, continue also skips the progress
                                        // report for that item.
                                        if (!blockRef.Visible || blockRef.IsErased)
                                            continue;

                                        if (YCTSettings.Instance.FixedFrameLayer &&
                                            "tormetro".Equals(blockRef.Layer, StringComparison.OrdinalIgnoreCase) == false)
                                            continue;

                                        if (blockRef != null && IsFrameBlock(blockRef, frameCollection, trans, out Frame frame, out double scale, out Point3D position, out var rotation,out var circumRegion))
                                        {
                                            // Here messages are pumped before the frame block is
                                            // built, not after.
                                            System.Windows.Forms.Application.DoEvents();

                                            //告诉绘图机要生成一个图框
                                            var fblock = GenerateFrameBlockInternal(blockRef, position, circumRegion, frame, scale, rotation, circumRegion, trans);
                                            list.Add(fblock);
                                            successIndex++;
                                            Logger.Default.DebugFormat("Frame blocks. Name:{0} ; Number:{1} " + guid, fblock.Name, fblock.Number);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Default.Error("InternalExtractFrameBlocks" + guid, ex);
                                var analyzerException = new ExceptionAnalyticsItem(ex, "InternalExtractFrameBlocks");
                                analyzerException.UploadAsync();
                            }

                            Logger.Default.DebugFormat("end read frame blocks " + guid);

                            // On cancellation the loop breaks and the frames found so far are
                            // returned. Unlike the whole-space pass, there is no closing progress
                            // report after the loop.
                            if (context.NeedStop)
                                break;

                            if (frameReadProgress != null)
                            {
                                frameReadProgress(new FrameReadProgressEventArgs(total, currentIndex, successIndex));
                            }

                            if (currentIndex % 10 == 0)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                        }
                    }
                    finally
                    {
                        trans.Commit();
                    }
                }
            }

            Logger.Default.Debug("End to extract selections frame blocks." + guid);

            return list;
        }

        /// <summary>
        /// Collects every visible, non-erased block reference in the layouts marked as model type.
        /// Entries that are not block references are skipped because the as cast gives null.
        /// </summary>
        public IEnumerable<BlockReference> FindAllBlockReference()
        {
            var brs = new List<BlockReference>();
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        DBDictionary layouts = trans.GetObject(db.LayoutDictionaryId, OpenMode.ForRead) as DBDictionary;
                        foreach (DBDictionaryEntry item in layouts)
                        {
                            var layout = trans.GetObject(item.Value, OpenMode.ForRead) as Layout;
                            // Only model-type layouts are read, so block references placed in
                            // paper-space layouts are not returned.
                            if (layout.ModelType == true)
                            {
                                BlockTableRecord blockRecord = trans.GetObject(layout.BlockTableRecordId, OpenMode.ForRead) as BlockTableRecord;
                                foreach (var objId in blockRecord)
                                {
                                    BlockReference blockRef = trans.GetObject(objId, OpenMode.ForRead) as BlockReference;
                                    // The references are returned after their transaction has been
                                    // committed, so callers read them inside a transaction of their
                                    // own, which takes them over and keeps them open.
                                    if (blockRef != null && blockRef.Visible && !blockRef.IsErased)
                                        brs.Add(blockRef);
                                }
                            }                            
                        }
                    }
                    finally
                    {
                        trans.Commit();
                    }
                }
            }
            return brs;
        }

        /// <summary>
        /// Resolves the displayed text for one attribute definition of a block. The text comes from
        /// the definition itself when it is constant, and otherwise from the first visible
        /// attribute reference with the same tag. text, bounds and textObjectId are reset on entry,
        /// but rotation is passed by ref and keeps the caller's value when no match is found.
        /// </summary>
        public bool FindAttributeText(AttributeDefinition attDef, AttributeCollection attrList, Transaction tr, out string text, out Extents3d? bounds, out ObjectId textObjectId, ref double rotation)
        {
            bounds = null;
            text = string.Empty;
            textObjectId = ObjectId.Null;

            // A constant attribute has no per-reference copy, so its text, extents and rotation
            // are read from the definition. It counts as found only when it is visible and not
            // flagged Invisible.
            if (attDef.Constant)
            {
                if (!attDef.Visible || attDef.Invisible)
                    return false;
                
                text = attDef.TextString;
                bounds = TryGetExtent(attDef);
                rotation = attDef.Rotation;
                textObjectId = attDef.ObjectId;
                return true;
            }
            else
            {
                // Tags are compared with ordinary string equality, so the match is case-sensitive.
                // The first visible reference with a matching tag wins.
                foreach (ObjectId attId in attrList)
                {
                    using (AttributeReference attRef = tr.GetObject(attId, OpenMode.ForRead) as AttributeReference)
                    {
                        if (attRef != null && attRef.Tag == attDef.Tag && attRef.Visible)
                        {
                            
                            text = attRef.TextString;
                            bounds = attRef.TryGetExtent(tr);
                            rotation = attRef .Rotation;
                            textObjectId = attId;
                            return true;
                        }

                    }
                }
            }
            // Also returned for a non-constant definition when attrList holds no visible reference
            // with that tag.
            return false;
        }

        /// <summary>
        /// Starts an editor user-interaction session for the given control on the active document
        /// and wraps it in the IUserInteraction adapter UserInteraction.
        /// </summary>
        public IUserInteraction CreateUserInteraction(System.Windows.Forms.Control control)
        {
            var acUserInteraction = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.StartUserInteraction(control);
            return new UserInteraction(acUserInteraction);
        }
        /// <summary>
        /// Maps a location code to a cell alignment on a 3×3 grid, read row by row from the top:
        /// 1–3 are top left/center/right, 4–6 middle and 7–9 bottom. For example, 6 gives
        /// MiddleRight.
        /// </summary>
        CellAlignment GetCellAlignmentFromLocaltion(int location, TableStyle tableStyle, RowType rowType)
        {
            switch (location)
            {
                case 1:
                    return CellAlignment.TopLeft;
                case 2:
                    return CellAlignment.TopCenter;

                case 3:
                    return CellAlignment.TopRight;

                case 4:
                    return CellAlignment.MiddleLeft;

                case 5:
                    return CellAlignment.MiddleCenter;

                case 6:
                    return CellAlignment.MiddleRight;

                case 7:
                    return CellAlignment.BottomLeft;

                case 8:
                    return CellAlignment.BottomCenter;

                case 9:
                    return CellAlignment.BottomRight;

                default:
                    // Any other code, such as 0 or 10, falls back to the alignment that tableStyle
                    // defines for rowType.
                    return tableStyle.Alignment(rowType);
            }
        }
    }
}
