/*
 * Finds title-frame blocks in the active drawing and reads data attached to them. The extraction
 * entry point picks one of three sources: every visible INSERT in each named space, per-space
 * ObjectId arrays held in the analyzer field, or per-space handle lists passed in, which are first
 * resolved to ObjectIds. Each path ends in a per-space worker that switches space, opens one
 * transaction, tests each block reference with IsFrameBlock and builds a FrameBlock for each
 * match. Workers report progress through the optional callback, check the context's stop flag
 * around each object, and pump Windows messages so the host stays responsive. Smaller helpers read
 * an Xrecord text value, build TextData inside a window, find attribute text, list model-space
 * block references and map a location code to a cell alignment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.GraphicsInterface;
using EvnoTec.ZaldeLix.Runtime;
using Application = EvnoTec.ZaldeLix.ApplicationServices.Application;
using ZwBrush = EvnoTec.ZaldeLix.GraphicsInterface.Brush;
using ZwBrushes = EvnoTec.ZaldeLix.GraphicsInterface.Brushes;

namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// Returns the first DXF Text value of the Xrecord stored under dataKey in the frame's
        /// extension dictionary. frameObjID is read as a handle value, not an ObjectId. The result
        /// is an empty string when there is no extension dictionary, the key is absent, the entry
        /// id is null, the entry is not an Xrecord, or the Xrecord holds no text. An
        /// ArgumentException is thrown when the handle does not resolve or the object is not a
        /// BlockReference.
        /// </summary>
        public string GetFrameExData(long frameObjID, string dataKey)
        {
            var document = Application.DocumentManager.MdiActiveDocument;
            // The lock covers both the handle lookup and the transaction, so every read below
            // happens while the document is locked.
            using (document.LockDocument())
            {
                var adb = document.Database;
                var handle = new Handle(frameObjID);
                // The false argument asks for no new id to be made for an unknown handle; an
                // unresolved handle leaves a null id, which the next check turns into an
                // ArgumentException.
                var blockReferenceObjectId = adb.GetObjectId(false, handle, 0);
                if (blockReferenceObjectId.IsNull)
                {
                    throw new ArgumentException("Invalid frame object id.");
                }

                using (var transaction = document.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // The "as" cast yields null for any other object type, and that is
                        // rejected below. The throw sits inside the try, so the finally still
                        // commits the transaction.
                        using (var blockReference = transaction.GetObject(blockReferenceObjectId, OpenMode.ForRead) as BlockReference)
                        {
                            if (blockReference == null)
                            {
                                throw new ArgumentException("The object is not BlockReference.");
                            }

                            var exId = blockReference.ExtensionDictionary;
                            if (exId.IsNull)
                            {
                                // A frame with no extension dictionary simply has no attached
                                // data, so this is not treated as an error.
                                return string.Empty;
                            }

                            using (var extensionDictionary = transaction.GetObject(blockReference.ExtensionDictionary, OpenMode.ForRead) as DBDictionary)
                            {
                                if (!extensionDictionary.Contains(dataKey))
                                {
                                    return string.Empty;
                                }

                                // The dictionary indexer returns an object, so the entry id is
                                // cast back to ObjectId before it is opened.
                                var dataId = (ObjectId)extensionDictionary[dataKey];
                                if (dataId.IsNull)
                                {
                                    return string.Empty;
                                }

                                using (var xrecord = transaction.GetObject(dataId, OpenMode.ForRead) as Xrecord)
                                {
                                    if (xrecord == null)
                                    {
                                        return string.Empty;
                                    }

                                    // Only the first entry with the Text type code counts; other
                                    // type codes are skipped. When none matches, control falls
                                    // through to the empty string at the end.
                                    foreach (var tv in xrecord.Data)
                                    {
                                        if (tv.TypeCode == (int)DxfCode.Text)
                                        {
                                            return (string)tv.Value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Committing in finally ends the read transaction the same way on each
                        // early return and when an exception propagates.
                        transaction.Commit();
                    }
                }
            }

            // Reached only when the Xrecord exists but contains no Text entry.
            return string.Empty;
        }


        /// <summary>
        /// With extents, the window test uses the text's bounds, and Height and Width are the
        /// absolute Y and X spans; for example, extents (10,5)-(40,8) give Height 3 and Width 30.
        /// Without extents, only the insertion point is tested and Height and Width stay unset.
        /// Position is always the given insertion point. On a miss, result is null and false is
        /// returned.
        /// </summary>
        private bool TryGetTextData(Extents3d? extents, Point3d position, string textStr, Point3D leftBottom, Point3D rightTop
            , out TextData result)
        {
            if (extents.HasValue && extents.HasValue)
            {
                if (InWindow(extents.Value, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                {
                    var height = Math.Abs(extents.Value.MaxPoint.Y - extents.Value.MinPoint.Y);
                    var width = Math.Abs(extents.Value.MaxPoint.X - extents.Value.MinPoint.X);
                    result = new TextData()
                    {
                        Text = textStr,
                        Position = position.ToYCTPoint(),
                        Height = height,
                        Width = width
                    };
                    return true;
                }
            }
            else
            {
                if (InWindow(position, leftBottom.ToACPoint(), rightTop.ToACPoint(), 1))
                {
                    result = new TextData()
                    {
                        Text = textStr,
                        Position = position.ToYCTPoint()
                    };
                    return true;
                }
            }

            result = null;
            return false;
        }

        /// <summary>
        /// The branch order fixes precedence. Analyzer ids win over idDics, and idDics win over the
        /// plain scan. When neither id source is set, the full scan runs whatever the value of
        /// _analyzerAll. Each id-based branch handles one space per dictionary entry and
        /// concatenates results in enumeration order.
        /// </summary>
        private IEnumerable<FrameBlock> InternalExtractFrameBlocks(List<string> spaceNames, FrameCollection frameCollection
            , Dictionary<string, List<long>> idDics, AsyncContext context, FrameReadProgress frameReadProgress)
        {
            if (_analyzerAll && _analyzerObjectIds == null && idDics == null)
            {
                return InternalExtractAllFrameBlocks(spaceNames, frameCollection, context, frameReadProgress);
            }
            if (_analyzerObjectIds != null)
            {
                var result = new List<FrameBlock>();
                foreach (var item in _analyzerObjectIds)
                {
                    // Each analyzer entry is treated as a one-space list: the key is the space
                    // name and the value holds that space's object ids.
                    result.AddRange(InternalExtractSelectionsFrameBlocks(new List<string>() { item.Key }, frameCollection, item.Value, context, frameReadProgress));
                }
                return result;
            }
            if (idDics != null)
            {
                var result = new List<FrameBlock>();
                foreach (var dic in idDics)
                {
                    ObjectId[] selections;
                    // The lock is held only while handles are resolved. It is released before
                    // extraction, which locks the document again itself.
                    var document = Application.DocumentManager.MdiActiveDocument;
                    using (document.LockDocument())
                    {
                        var database = document.Database;
                        // Each long is a handle. Unknown handles and erased objects are dropped;
                        // for example, handles [A, B erased, C unknown] leave only A's id.
                        selections = dic.Value
                            .Select(id =>
                            {
                                var handle = new Handle(id);
                                var objId = database.GetObjectId(false, handle, 0);
                                if (objId == ObjectId.Null || objId.IsErased)
                                {
                                    return ObjectId.Null;
                                }
                                else
                                {
                                    return objId;
                                }
                            })
                            .Where(id => id != ObjectId.Null)
                            .ToArray();

                        // An empty selection for a space skips only that space, keeping frames
                        // already gathered and moving on to the spaces after it.
                        if (selections.Length == 0)
                            continue;
                    }
                    // Because the space list has one item, the per-space progress event here
                    // always reports space 1 of 1.
                    result.AddRange(InternalExtractSelectionsFrameBlocks(new List<string>() { dic.Key }, frameCollection, selections, context, frameReadProgress));
                }
                return result;
            }
            return InternalExtractAllFrameBlocks(spaceNames, frameCollection, context, frameReadProgress);
        }

        /// <summary>
        /// Walks the named spaces in order. Before each one it reports the space name, the total
        /// count and a 1-based index, then it appends that space's frames. An empty list returns an
        /// empty result without touching the drawing.
        /// </summary>
        private IEnumerable<FrameBlock> InternalExtractAllFrameBlocks(List<string> spaceNames, FrameCollection frameCollection, AsyncContext context, FrameReadProgress frameReadProgress)
        {
            List<FrameBlock> result = new List<FrameBlock>();
            var index = 0;
            foreach (var spaceName in spaceNames)
            {
                index++;
                frameReadProgress?.Invoke(new FrameReadProgressEventArgs(spaceName, spaceNames.Count, index));
                result.AddRange(InternalExtractAllFrameBlocks(spaceName, frameCollection, context, frameReadProgress));
            }

            return result;
        }
        /// <summary>
        /// Reads every visible block reference in one space, on the frame layer only when
        /// FixedFrameLayer is set, and keeps those that match a frame in frameCollection; a stop
        /// request ends the loop early and returns what was found so far.
        /// </summary>
        private IEnumerable<FrameBlock> InternalExtractAllFrameBlocks(string spaceName, FrameCollection frameCollection, AsyncContext context, FrameReadProgress frameReadProgress)
        {
            // A fresh GUID tags every log line of this run, so lines from separate runs can be
            // told apart.
            var number = Guid.NewGuid().ToString();
            Logger.Default.Debug("Begin to extract all frame blocks." + number);
            if (string.IsNullOrEmpty(spaceName) == false)
            {
                // Only a non-empty name switches space; otherwise the current space is scanned.
                SwitchToSpaceAndZoomAll(spaceName);
            }
            List<FrameBlock> result = new List<FrameBlock>();

            //获取当前文档和数据库
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // These counters live outside the lock so the final progress report after it can use
            // them. They stay 0 when the selection fails.
            var all = 0;
            var index = 0;
            var validBlockCount = 0;
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;

                // 创建选择过滤器
                SelectionFilter filter = new SelectionFilter(new TypedValue[]
                {
                    new TypedValue((int)DxfCode.Start, "INSERT"),
                    new TypedValue((int)DxfCode.LayerName, YCTSettings.Instance.FixedFrameLayer ? "tormetro" : "*"),
                    new TypedValue((int)DxfCode.Visibility, 0)       // 仅可见图块
                });
                // 选择模型空间中的所有块参照
                PromptSelectionResult psr = ed.SelectAll(filter);
                // Any status other than OK skips the transaction, leaving an empty result, and the
                // final progress report shows zeros.
                if (psr.Status == PromptStatus.OK)
                {
                    using (var transaction = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            all = psr.Value.Count;
                            // The first report gives the total with nothing processed and nothing
                            // found yet.
                            frameReadProgress?.Invoke(new FrameReadProgressEventArgs(all, index, validBlockCount));
                            foreach (SelectedObject selecteObject in psr.Value)
                            {
                                // Stop is checked before and after each object. Breaking still
                                // commits in finally, and the method then returns before the final
                                // progress event and the end log.
                                if (context.NeedStop)
                                {
                                    break;
                                }
                                Logger.Default.DebugFormat("begin read frame blocks " + number);
                                index++;
                                try
                                {
                                    using (var dbObject = transaction.GetObject(selecteObject.ObjectId, OpenMode.ForRead))
                                    {
                                        if (dbObject is BlockReference _blockReference)
                                        {
                                            // The owner check keeps only references in the space
                                            // made current above. Each continue disposes the
                                            // object but skips the per-item progress report, the
                                            // later stop check and the every-tenth message pump
                                            // for that item.
                                            if (_blockReference.OwnerId != db.CurrentSpaceId) continue;
                                            if (!_blockReference.Visible || _blockReference.IsErased) continue;
                                            // The layer name is compared case-insensitively,
                                            // repeating the filter's layer condition on the opened
                                            // object.
                                            if (YCTSettings.Instance.FixedFrameLayer && !"tormetro".Equals(_blockReference.Layer, StringComparison.OrdinalIgnoreCase)) continue;
                                            // A FrameBlock is built only when IsFrameBlock
                                            // matches, using the frame, scale, center, rotation
                                            // and rectangle it returns.
                                            if (IsFrameBlock(_blockReference, frameCollection, transaction, out var frame, out var scale, out var center, out var frameRotation, out var frameRect))
                                            {
                                                var fb = GenerateFrameBlockInternal(_blockReference, center, frameRect, frame, scale, frameRotation, frameRect, transaction);
                                                result.Add(fb);
                                                validBlockCount++;
                                                Logger.Default.DebugFormat("Frame blocks. Name:{0} ; Number:{1} " + number, fb.Name, fb.Number);
                                                // Messages are pumped after each found frame, in
                                                // addition to every tenth object.
                                                System.Windows.Forms.Application.DoEvents();
                                            }

                                        }
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    // A failure on one object is logged and uploaded, and the loop
                                    // then goes on to the next object, so one bad block does not
                                    // end the scan.
                                    Logger.Default.Error("InternalExtractFrameBlocks" + number, ex);
                                    AnalyticsItemBase ai = new ExceptionAnalyticsItem(ex, "InternalExtractFrameBlocks");
                                    ai.UploadAsync();
                                }

                                Logger.Default.DebugFormat("end read frame blocks " + number);
                                if (context.NeedStop)
                                {
                                    break;
                                }
                                frameReadProgress?.Invoke(new FrameReadProgressEventArgs(all, index, validBlockCount));
                                // Pumps messages on index 10, 20, 30 and so on, counting every
                                // object read, including ones that did not match.
                                if (index % 10 == 0)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                            }
                        }
                        finally
                        {
                            transaction.Commit();
                        }
                    }
                }
            }
            // After a stop, the partial result is returned without the final progress event or the
            // end log.
            if (context.NeedStop)
            {
                return result;
            }
            frameReadProgress?.Invoke(new FrameReadProgressEventArgs(all, index, validBlockCount));
            Logger.Default.Debug("End to extract all frame blocks." + number);
            return result;
        }

        /// <summary>
        /// Same per-space loop as the full scan, but the same objectIds array is passed for every
        /// space in the list.
        /// </summary>
        private IEnumerable<FrameBlock> InternalExtractSelectionsFrameBlocks(List<string> spaceNames, FrameCollection frameCollection, ObjectId[] objectIds, AsyncContext context, FrameReadProgress frameReadProgress)
        {
            List<FrameBlock> result = new List<FrameBlock>();
            var index = 0;
            foreach (var spaceName in spaceNames)
            {
                index++;
                frameReadProgress?.Invoke(new FrameReadProgressEventArgs(spaceName, spaceNames.Count, index));
                result.AddRange(InternalExtractSelectionsFrameBlocks(spaceName, frameCollection, objectIds, context, frameReadProgress));
            }

            return result;
        }

        /// <summary>
        /// Unlike the full scan, there is no owner-space check, so a given id from any space is
        /// accepted if it passes the visibility, layer and IsFrameBlock tests. After a stop it
        /// still writes the end log, and there is never a final progress event after the loop.
        /// </summary>
        private IEnumerable<FrameBlock> InternalExtractSelectionsFrameBlocks(string spaceName, FrameCollection frameCollection, ObjectId[] objectIds
            , AsyncContext context, FrameReadProgress frameReadProgress)
        {
            var number = Guid.NewGuid().ToString();
            Logger.Default.Debug("Begin to extract selections frame blocks." + number);
            if (string.IsNullOrEmpty(spaceName) == false)
            {
                SwitchToSpaceAndZoomAll(spaceName);
            }
            List<FrameBlock> result = new List<FrameBlock>();

            //获取当前文档和数据库
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                var index = 0;
                var validBlockCount = 0;
                using (var transaction = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // The total is the number of ids given, so skipped non-frame objects still
                        // count toward progress.
                        var all = objectIds.Length;
                        frameReadProgress?.Invoke(new FrameReadProgressEventArgs(all, index, validBlockCount));
                        foreach (var objectId in objectIds)
                        {
                            if (context.NeedStop)
                            {
                                break;
                            }
                            Logger.Default.DebugFormat("begin read frame blocks " + number);
                            index++;
                            try
                            {
                                using (var dbObject = transaction.GetObject(objectId, OpenMode.ForRead))
                                {
                                    if (dbObject is BlockReference _blockReference)
                                    {
                                        if (!_blockReference.Visible || _blockReference.IsErased) continue;
                                        if (YCTSettings.Instance.FixedFrameLayer && !"tormetro".Equals(_blockReference.Layer, StringComparison.OrdinalIgnoreCase)) continue;
                                        if (_blockReference != null && IsFrameBlock(_blockReference, frameCollection, transaction, out var frame, out var scale, out var center, out var frameRotation, out var frameRect))
                                        {
                                            // Messages are pumped before each frame block is
                                            // built, as well as every tenth object below.
                                            System.Windows.Forms.Application.DoEvents();
                                            var fb = GenerateFrameBlockInternal(_blockReference, center, frameRect, frame, scale, frameRotation, frameRect, transaction);
                                            result.Add(fb);
                                            validBlockCount++;
                                            Logger.Default.DebugFormat("Frame blocks. Name:{0} ; Number:{1} " + number, fb.Name, fb.Number);
                                        }

                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                Logger.Default.Error("InternalExtractFrameBlocks" + number, ex);
                                AnalyticsItemBase ai = new ExceptionAnalyticsItem(ex, "InternalExtractFrameBlocks");
                                ai.UploadAsync();
                            }

                            Logger.Default.DebugFormat("end read frame blocks " + number);
                            if (context.NeedStop)
                            {
                                break;
                            }
                            frameReadProgress?.Invoke(new FrameReadProgressEventArgs(all, index, validBlockCount));
                            if (index % 10 == 0)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                        }
                    }
                    finally
                    {
                        transaction.Commit();
                    }
                }
            }
            Logger.Default.Debug("End to extract selections frame blocks." + number);
            return result;
        }

        /// <summary>
        /// Collects block references only from layouts whose ModelType is set, so paper-space
        /// layouts are passed over. Each reference is opened for read, checked, and kept only if it
        /// is visible and not erased.
        /// </summary>
        public IEnumerable<BlockReference> FindAllBlockReference()
        {
            List<BlockReference> bfs = new List<BlockReference>();
            //获取当前文档和数据库
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Database db = doc.Database;


                //以读模式开始事务
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        DBDictionary dbLayouts = tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead) as DBDictionary;
                        tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
                        foreach (DBDictionaryEntry item in dbLayouts)
                        {
                            Layout layout = tr.GetObject(item.Value, OpenMode.ForRead) as Layout;
                            if (layout.ModelType)
                            {
                                BlockTableRecord btr = tr.GetObject(layout.BlockTableRecordId, OpenMode.ForRead) as BlockTableRecord;
                                foreach (ObjectId id in btr)
                                {
                                    // The true argument opens erased objects too; the IsErased
                                    // check then drops them. Non-block entities become null
                                    // through the cast.
                                    BlockReference br = tr.GetObject(id, OpenMode.ForRead, true) as BlockReference;
                                    if (br != null)
                                    {
                                        if(br.Visible && !br.IsErased)
                                        bfs.Add(br);
                                    }

                                }
                            }
                        }
                    }
                    finally
                    {
                        tr.Commit();
                    }

                }

            }
            // The references were opened in a nested transaction, so they stay open only while
            // the caller's own transaction, which takes them over at the commit, is open.
            return bfs;
        }

        /// <summary>
        /// Finds the visible text for one attribute definition, either from the definition itself
        /// or from the matching reference in attrList. On a false return, text is empty, bounds and
        /// textObjectId are null, and rotation keeps the caller's value because it is passed by
        /// ref.
        /// </summary>
        public bool FindAttributeText(AttributeDefinition attDef, AttributeCollection attrList, Transaction tr, out string text, out Extents3d? bounds, out ObjectId textObjectId, ref double rotation)
        {
            //是否提取不可见属性 Invisible
            bounds = null;
            text = string.Empty;
            textObjectId = ObjectId.Null;
            // A constant attribute takes its text, bounds, rotation and id from the definition
            // itself, without looking for a reference.
            if (attDef.Constant)
            {
                // A constant definition that is not visible, or that carries the Invisible flag,
                // gives false with the default outputs.
                if (!attDef.Visible || attDef.Invisible) return false;
                text = attDef.TextString;
                bounds = TryGetExtent(attDef);
                rotation = attDef.Rotation;
                textObjectId = attDef.ObjectId;
                return true;
            }

            // The first reference whose Tag equals the definition's tag under the case-sensitive
            // string == operator, and which is visible, wins. Its Invisible flag is not checked
            // here.
            foreach (ObjectId arId in attrList)
            {
                // Opening with true also reads erased references. Ids that are not attribute
                // references cast to null and are skipped.
                using (var attrApp = tr.GetObject(arId, OpenMode.ForRead, true) as AttributeReference)
                {
                    if (attrApp != null && attrApp.Tag == attDef.Tag && attrApp.Visible)
                    {
                        text = attrApp.TextString;
                        bounds = attrApp.TryGetExtent(tr);
                        rotation = attrApp.Rotation;
                        textObjectId = arId;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Starts an editor user interaction for the given control on the document that is active
        /// at the time of the call, and wraps it in UserInteraction.
        /// </summary>
        public IUserInteraction CreateUserInteraction(System.Windows.Forms.Control control)
        {
            var document = Application.DocumentManager.MdiActiveDocument;
            var zwUserInteraction = document.Editor.StartUserInteraction(control);
            return new UserInteraction(zwUserInteraction);
        }

        /// <summary>
        /// Location codes run row by row: 1 to 3 are top, 4 to 6 are middle and 7 to 9 are bottom,
        /// each going left, center, right. For example, 6 gives MiddleRight. Any other value, such
        /// as 0 or 10, falls back to the table style's alignment for rowType.
        /// </summary>
        private CellAlignment GetCellAlignmentFromLocaltion(int location, TableStyle tableStyle, RowType rowType)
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
                    return tableStyle.Alignment(rowType);
            }
        }
    }
}
