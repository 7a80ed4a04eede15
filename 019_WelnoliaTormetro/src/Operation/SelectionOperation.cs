/*
 * Tracks the drawing's implied (pickfirst) selection and, for block references on the "tormetro"
 * layer that DwgDatabase.IsFrameBlock accepts as frames, adds marked rectangle outlines to the
 * block definition while they are selected and erases them once deselected. Initialize wires
 * ImpliedSelectionChanged on the active document and document-manager events, so documents created
 * later get the same handler and closed ones lose it. Each selection change is compared with the
 * stored _selectedIDs, and one transaction then removes outlines for deselected frames before
 * adding outlines for selected ones. Outlines are polylines tagged with an extension-dictionary
 * Xrecord, and that tag is how the hide step finds them again.
 */
using System;
using System.Collections.Generic;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.ACAD.Utilities;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using GrxCAD.ApplicationServices;
using GrxCAD.DatabaseServices;
using GrxCAD.EditorInput;
using System.Drawing;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// Used as a lazily created singleton through Instance, so one _selectedIDs list is shared by
    /// every hooked document.
    /// </summary>
    class SelectionOperation
    {
        /// <summary>
        /// Object IDs of the last implied selection seen, kept only as the baseline for the next
        /// comparison; it is not per document, which is why deactivation clears it.
        /// </summary>
        List<ObjectId> _selectedIDs = new List<ObjectId>();

        private static SelectionOperation _instance;
        public static SelectionOperation Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SelectionOperation();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Each handler is removed before it is added, so calling Initialize again leaves a single
        /// subscription rather than duplicates.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // With no drawing open doc is null, so only the document-manager events are wired
                // here.
                Document doc = Application.DocumentManager.MdiActiveDocument;
                try
                {
                    if (doc != null)
                    {
                        // Every subscribe and unsubscribe sits in its own try so one failure does
                        // not stop the remaining hookups.
                        doc.ImpliedSelectionChanged -= Doc_ImpliedSelectionChanged;
                    }
                }
                catch { }

                try
                {
                    if (doc != null)
                    {
                        doc.ImpliedSelectionChanged += Doc_ImpliedSelectionChanged;
                    }
                }
                catch { }

                try
                {
                    Application.DocumentManager.DocumentToBeDestroyed -= DocumentManager_DocumentToBeDestroyed;
                }
                catch { }
                try
                {
                    Application.DocumentManager.DocumentToBeDestroyed += DocumentManager_DocumentToBeDestroyed;
                }
                catch { }
                
                try
                {
                    Application.DocumentManager.DocumentCreated -= DocumentManager_DocumentCreated;
                }
                catch { }
                try
                {
                    Application.DocumentManager.DocumentCreated += DocumentManager_DocumentCreated;
                }
                catch { }

                try
                {
                    Application.DocumentManager.DocumentToBeDeactivated -= DocumentManager_DocumentToBeDeactivated;
                }
                catch { }
                try
                {
                    Application.DocumentManager.DocumentToBeDeactivated += DocumentManager_DocumentToBeDeactivated;
                }
                catch { }
            }
            catch (Exception ex)
            {
                // Errors are logged and reported, so Initialize itself never throws to the caller.
                Logger.Default.Error("选择操作初始化失败", ex);
                (new ExceptionAnalyticsItem(ex, "选择操作初始化", true)).UploadAsync();
            }
        }
        
        /// <summary>
        /// 从指定的图框操作矩形
        /// </summary>
        /// <param name="id"></param>
        public void HideRectInFrame(ObjectId id)
        {
            try
            {
                // The document is locked so the block definition can be modified, then the
                // outlines belonging to the frame with this id are erased.
                var doc = Application.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    using (Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            using (BlockReference bRef = tr.GetObject(id, OpenMode.ForWrite, true, true) as BlockReference)
                            {
                                TryHideNameAndNumberRect(bRef, tr);
                            }
                        }
                        finally
                        {
                            // Committing in finally keeps any erasures made before an exception.
                            tr.Commit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Default.ErrorFormat("Fail to HideRectInFrame:{0}", ex);
                (new ExceptionAnalyticsItem(ex)).UploadAsync();
            }
        }

        /// <summary>
        /// Compares ObjectIds with their own equality operator and hash, giving the dictionary in
        /// FindSelectedAndUnselected set semantics over IDs.
        /// </summary>
        private sealed class ObjectIdComparer : IEqualityComparer<ObjectId>
        {
            internal static readonly ObjectIdComparer Instance = new ObjectIdComparer();
            public bool Equals(ObjectId x, ObjectId y)
            {
                return x == y;
            }

            public int GetHashCode(ObjectId id)
            {
                return id.GetHashCode();
            }
        }

        /// <summary>
        /// Before a document loses focus, outlines for the whole stored selection are erased and
        /// the list is emptied, so the next document's first comparison starts from nothing.
        /// </summary>
        private void DocumentManager_DocumentToBeDeactivated(object sender, DocumentCollectionEventArgs e)
        {
            if (this._selectedIDs.Count > 0)
            {
                bool needUpdate = false;
                // Without a document nothing can be opened, so the stored IDs are simply dropped.
                if (e.Document == null)
                {
                    _selectedIDs.Clear();
                    return;
                }

                var doc = e.Document;
                var ed = doc.Editor;
                try
                {
                    using (doc.LockDocument())
                    {
                        using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                        {
                            try
                            {
                                RemoveRectForUnselectedFrames(this._selectedIDs, tr, out needUpdate);
                            }
                            finally
                            {
                                // Cleared in finally, so even a failed removal resets the
                                // baseline.
                                _selectedIDs.Clear();
                                tr.Commit();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Default.ErrorFormat("Fail to Hide Title and Number Rectangle:{0}", ex);
                    (new ExceptionAnalyticsItem(ex)).UploadAsync();
                }
                finally
                {
                    try
                    {
                        // The screen is redrawn only when at least one outline was actually
                        // erased.
                        if (needUpdate)
                        {
                            Application.UpdateScreen();
                            ed.UpdateScreen();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Default.ErrorFormat("Fail to UpdateScreen:{0}", ex);
                        (new ExceptionAnalyticsItem(ex)).UploadAsync();
                    }
                }

            }
        }

        /// <summary>
        /// Hooks each newly created document; removing first prevents a second subscription if it
        /// was already hooked.
        /// </summary>
        private void DocumentManager_DocumentCreated(object sender, DocumentCollectionEventArgs e)
        {
            try
            {
                e.Document.ImpliedSelectionChanged -= Doc_ImpliedSelectionChanged;
            }
            catch { }

            try
            {
                e.Document.ImpliedSelectionChanged += Doc_ImpliedSelectionChanged;
            }
            catch { }
        }

        /// <summary>
        /// Unhooks the document before it is destroyed.
        /// </summary>
        private void DocumentManager_DocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            try
            {
                e.Document.ImpliedSelectionChanged -= Doc_ImpliedSelectionChanged;
            }
            catch { }
        }
        

        /// <summary>
        /// The active document is used rather than sender. Example: stored [A,B], current [B,C]
        /// gives newSelected [C] and unSelected [A]; because something was deselected, newSelected
        /// becomes [B,C], so A's outlines are erased and B and C are drawn.
        /// </summary>
        private void Doc_ImpliedSelectionChanged(object sender, EventArgs e)
        {
            bool needUpdate = false;
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            try
            {
                using (doc.LockDocument())
                {
                    // Value is null when nothing is selected; the empty array then makes every
                    // stored ID count as deselected.
                    PromptSelectionResult pres = ed.SelectImplied();
                    var curIDs = pres.Value == null ? new ObjectId[] { } : pres.Value.GetObjectIds();

                    //diff : 现场比较: 新的显示拉框，已有的 present 和 unselected
                    List<ObjectId> newSelected, unSelected;
                    this.FindSelectedAndUnselected(curIDs, out newSelected, out unSelected);

                    // The baseline is replaced before drawing, so a failure later still leaves the
                    // current selection as the next comparison's starting point.
                    _selectedIDs.Clear();
                    _selectedIDs.AddRange(curIDs);
                    // Removal clears outlines shared through a block definition, so when frames
                    // were deselected every frame still selected is drawn again.
                    if (unSelected.Count > 0)
                        newSelected = new List<ObjectId>(curIDs);

                    // Removal runs before addition so outlines erased from a shared definition are
                    // added back for frames still selected.
                    using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        bool needUpdateAdd = false;
                        bool needUpdateRemove = false;
                        try
                        {
                            //绘制选中图框的拉框, 取消非选中图框的拉框
                            RemoveRectForUnselectedFrames(unSelected, tr, out needUpdateRemove);
                            AddRectForSelectedFrames(newSelected, tr, out needUpdateAdd);
                        }
                        finally
                        {
                            // Commit runs in finally, keeping whatever changes succeeded before an
                            // exception.
                            tr.Commit();
                            if (needUpdateAdd || needUpdateRemove)
                            {
                                needUpdate = true;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Default.ErrorFormat("Fail to Display Title and Number Rectangle:{0}", ex);
                (new ExceptionAnalyticsItem(ex)).UploadAsync();
            }
            finally
            {
                try
                {
                    if (needUpdate)
                    {
                        Application.UpdateScreen();
                        ed.UpdateScreen();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Default.ErrorFormat("Fail to UpdateScreen:{0}", ex);
                    (new ExceptionAnalyticsItem(ex)).UploadAsync();
                }
            }
        }

        /// <summary>
        /// Splits IDs into newly selected and deselected against _selectedIDs. Example: stored
        /// [A,B], current [B,C,D]; the map holds B, C, D; A is not found so unselected is [A]; B is
        /// removed, leaving C and D, which are added in current order as [C,D].
        /// </summary>
        private void FindSelectedAndUnselected(ObjectId[] currentIDs, out List<ObjectId> selected, out List<ObjectId> unselected)
        {
            selected = new List<ObjectId>();
            unselected = new List<ObjectId>();

            // An empty current selection means everything stored was deselected.
            if (currentIDs.Length == 0)
            {
                //东西取消
                unselected.AddRange(this._selectedIDs);
                return;
            }

            // With nothing stored, every current ID is new.
            if (this._selectedIDs.Count == 0)
            {
                //一开始就选了东西
                selected.AddRange(currentIDs);
                return;
            }

            // The dictionary acts as a set of current IDs; the byte values are never read.
            Dictionary<ObjectId, byte> idsMap = new Dictionary<ObjectId, byte>(currentIDs.Length, ObjectIdComparer.Instance);
            foreach (var id in currentIDs)
            {
                idsMap[id] = 0;
            }

            foreach (var id in _selectedIDs)
            {
                // Remove returns false for an ID absent from the current set, meaning it was
                // deselected; IDs still selected are removed, so only new ones remain.
                if (!idsMap.Remove(id))
                {
                    unselected.Add(id);
                }
            }

            //maintain order
            if (idsMap.Count == 0)
            {
                // Nothing left in the map means no newly selected IDs.
                return;
            }

            // Walking currentIDs instead of the map keeps selected in the selection result's
            // order.
            foreach (var id in currentIDs)
            {
                if (idsMap.ContainsKey(id))
                {
                    selected.Add(id);
                }
            }
        }

        /// <summary>
        /// Only visible, non-erased block references on the "tormetro" layer are considered. ret
        /// becomes true if any frame received rectangles.
        /// </summary>
        private void AddRectForSelectedFrames(List<ObjectId> newSelected, Transaction trans, out bool ret)
        {
            ret = false;

            foreach (var id in newSelected)
            {
                BlockReference block = null;
                try
                {
                    // A read open is enough for the cheap checks; erased, hidden or non-block
                    // objects are skipped.
                    block = trans.GetObject(id, OpenMode.ForRead, true, true) as BlockReference;
                    if (block == null || block.IsErased || !block.Visible)
                    {
                        continue;
                    }

                    // The layer match ignores case, so "Tormetro" or "TORMETRO" also qualify.
                    if ("tormetro".Equals(block.Layer, StringComparison.OrdinalIgnoreCase))
                    {
                        // Reopened for write only after the frame passes the filters.
                        block = trans.GetObject(id, OpenMode.ForWrite, true, true) as BlockReference;
                        if (block == null || !block.IsWriteEnabled) continue;
                        // Existing outlines are cleared first so they are not appended twice.
                        TryHideNameAndNumberRect(block, trans);
                        var result = TryDisplayNameAndNumberRect(block, trans);
                        // ret stays true once any frame gets outlines.
                        ret = ret | result;
                    }
                }
                catch (Exception ex)
                {
                    // Caught per item so one failing frame does not stop the rest.
                    Logger.Default.ErrorFormat("{0}:{1}", nameof(AddRectForSelectedFrames), ex);
                    (new ExceptionAnalyticsItem(ex)).UploadAsync();
                }
                finally
                {
                    block?.Dispose();
                }
            }
        }

        /// <summary>
        /// Outlines live in the block definition, so erasing them for one reference also removes
        /// them from every other reference of the same definition. ret becomes true if any outline
        /// was erased.
        /// </summary>
        private void RemoveRectForUnselectedFrames(List<ObjectId> unSelected, Transaction trans, out bool ret)
        {
            ret = false;
            // Definitions whose outlines were already erased during this loop.
            List<ObjectId> doneBlockRecordIDs = new List<ObjectId>();
            foreach (var id in unSelected)
            {
                BlockReference block = null;
                try
                {
                    // Same filters as the add path: only visible, non-erased block references on
                    // the "tormetro" layer.
                    block = trans.GetObject(id, OpenMode.ForRead, true, true) as BlockReference;
                    if (block == null || block.IsErased || !block.Visible)
                    {
                        continue;
                    }
                    if ("tormetro".Equals(block.Layer, StringComparison.OrdinalIgnoreCase))
                    {
                        block = trans.GetObject(id, OpenMode.ForWrite, true, true) as BlockReference;
                        if (block == null || !block.IsWriteEnabled)
                        {
                            continue;
                        }
                        using (block)
                        {
                            var result = TryHideNameAndNumberRect(block, trans);
                            // Example: A and B both insert definition R; A's pass erases R's
                            // outlines and records R; B's pass finds none, but R is recorded, so B
                            // is flagged to redraw instead of showing stale graphics.
                            if (result)
                            {
                                doneBlockRecordIDs.Add(block.BlockTableRecord);
                            }
                            else if (doneBlockRecordIDs.Contains(block.BlockTableRecord))
                            {
                                block.RecordGraphicsModified(true);
                            }
                            // ret stays true once any frame lost outlines.
                            ret = ret | result;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Caught per item so the remaining frames are still processed.
                    Logger.Default.ErrorFormat("{0}:{1}", nameof(RemoveRectForUnselectedFrames), ex);
                    (new ExceptionAnalyticsItem(ex)).UploadAsync();
                }
                finally
                {
                    block?.Dispose();
                }
            }
        }

        /// <summary>
        /// IsFrameBlock supplies the frame, rotation and small rectangle; up to four rectangles
        /// (title, number, item, size) are computed in block-local coordinates and appended to the
        /// definition, each tagged with its own marker. Returns false when the block is not a
        /// frame.
        /// </summary>
        private bool TryDisplayNameAndNumberRect(BlockReference blockRef, Transaction trans)
        {
            System.Drawing.Color color = DwgHelper.FrameColor;
            Frame frame;
            double factor;
            Core.Geometry.Point3D location;
            Core.Entity.Rotation rotation;
            Core.Geometry.Rectangle smallRectangle;

            var bRet = DwgDatabase.IsFrameBlock(blockRef, FrameCollection.Instance, trans, out frame, out factor, out location, out rotation, out smallRectangle);

            if (bRet)
            {
                // The definition is opened for write because the outlines are appended to it
                // rather than to model space.
                using (var blockTableRecord = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForWrite, true, true) as BlockTableRecord)
                {
                    var nameRect = frame.GetLocalTitleRect(smallRectangle, rotation);
                    // Each rectangle is optional; a null result means the frame defines no such
                    // area and nothing is drawn.
                    if (nameRect != null)
                    {
                        this.AppendRectToBlockRef(nameRect, color, "YCT_NAME_RECT", blockTableRecord, trans);
                    }

                    var numberRect = frame.GetLocalNumberRect(smallRectangle, rotation);
                    if (numberRect != null)
                    {
                        this.AppendRectToBlockRef(numberRect, color, "YCT_NUMBER_RECT", blockTableRecord, trans);
                    }

                    var subRect = frame.GetLocalItemRect(smallRectangle, rotation);
                    if (subRect != null)
                    {
                        this.AppendRectToBlockRef(subRect, color, "YCT_SUB_RECT", blockTableRecord, trans);
                    }

                    var sizeRect = frame.GetLocalSizeRect(smallRectangle, rotation);
                    if (sizeRect != null)
                    {
                        this.AppendRectToBlockRef(sizeRect, color, "YCT_SIZE_RECT", blockTableRecord, trans);
                    }
                    // Flags the reference so it redraws with the changed definition.
                    blockRef.RecordGraphicsModified(true);
                }
            }
            else
            {
                return false;
            }

            return bRet;
        }
        /// <summary>
        /// APPEND A RECTANGEL BASED ON LEFT BOTTOM POINT
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="color"></param>
        /// <param name="marker"></param>
        /// <param name="blockTableRecord"></param>
        /// <param name="trans"></param>
        private void AppendRectToBlockRef(Core.Geometry.Rectangle rect, System.Drawing.Color color, string marker, BlockTableRecord blockTableRecord, Transaction trans)
        {
            // Width and height are absolute corner differences, so they are non-negative whichever
            // way the corners are stored; the polyline starts at LeftBottom.
            var width = Math.Abs(rect.RightTop.X - rect.LeftBottom.X);
            var height = Math.Abs(rect.RightTop.Y - rect.LeftBottom.Y);

            Polyline nameRectLine = DwgHelper.GenerateRectangle(rect.LeftBottom.ToACPoint(), width, height, color);
            blockTableRecord.AppendEntity(nameRectLine);
            // The new polyline must be registered with the transaction so it is committed with it.
            trans.AddNewlyCreatedDBObject(nameRectLine, true);

            // The extension dictionary carries the marker TryHideNameAndNumberRect later looks
            // for.
            nameRectLine.CreateExtensionDictionary();

            using (var extensionDic = trans.GetObject(nameRectLine.ExtensionDictionary, OpenMode.ForWrite, true, true) as DBDictionary)
            {
                var xRecord = new Xrecord();
                var resBuffer = new ResultBuffer();
                // The Xrecord holds the marker as text and is stored under the same key; the hide
                // step checks only the key.
                resBuffer.Add(new TypedValue((int)DxfCode.Text, marker));
                xRecord.Data = resBuffer;
                extensionDic[marker] = xRecord;

                // The Xrecord is also registered with the transaction so it is saved along with
                // its polyline.
                trans.AddNewlyCreatedDBObject(xRecord, true);
            }
        }

        /// <summary>
        /// Scans every entity in the frame's block definition and erases polylines whose extension
        /// dictionary holds any of the four marker keys; returns true if at least one was erased
        /// and false for non-frames.
        /// </summary>
        private bool TryHideNameAndNumberRect(BlockReference blockRef, Transaction trans)
        {
            bool bRet = false;
            System.Drawing.Color color = DwgHelper.FrameColor;
            Frame frame;
            double factor;
            Core.Geometry.Point3D location;
            Core.Entity.Rotation rotation;
            Core.Geometry.Rectangle smallRectangle;

            var bIsFrameBlock = DwgDatabase.IsFrameBlock(blockRef, FrameCollection.Instance, trans, out frame, out factor, out location, out rotation, out smallRectangle);

            if (bIsFrameBlock)
            {
                using (var blockTableRecord = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForWrite, true, true) as BlockTableRecord)
                {
                    // Entities are opened for write up front so a matching polyline can be erased
                    // without reopening.
                    foreach (var id in blockTableRecord)
                    {
                        try
                        {
                            // Non-polyline entities yield null and are skipped.
                            var polyLine = trans.GetObject(id, OpenMode.ForWrite, true, true) as Polyline;
                            if (polyLine != null)
                            {
                                try
                                {
                                    if (polyLine == null) continue;
                                    // Polylines without an extension dictionary cannot carry a
                                    // marker.
                                    if (polyLine.ExtensionDictionary.IsNull) continue;
                                    using (var extensionDic = trans.GetObject(polyLine.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary)
                                    {
                                        if (extensionDic.Contains("YCT_NAME_RECT")
                                        || extensionDic.Contains("YCT_NUMBER_RECT")
                                        || extensionDic.Contains("YCT_SUB_RECT")
                                        || extensionDic.Contains("YCT_SIZE_RECT"))
                                        {
                                            //若干个可能的错误使得引擎出错
                                            //但这些 rect 不应该存在，因此删除没有关系
                                            polyLine.Erase();
                                            // The reference is flagged so the erasure shows on
                                            // screen.
                                            blockRef.RecordGraphicsModified(true);
                                            bRet = true;
                                        }
                                    }
                                }
                                finally
                                {
                                    polyLine.Dispose();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Caught per entity so one bad entity does not stop the scan.
                            Logger.Default.ErrorFormat("{0}:{1}", "TryHideNameAndNumberRect", ex);
                            (new ExceptionAnalyticsItem(ex)).UploadAsync();
                        }
                    }
                }
            }

            return bRet;
        }
    }
}
