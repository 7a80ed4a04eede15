/*
 * Shows and removes outline rectangles around the title, number, sub-item and size areas of frame
 * block references as the pickfirst selection changes. Initialize hooks document events. Each
 * ImpliedSelectionChanged compares the new selection with the remembered _selectedIDs and splits
 * it into newly selected and newly unselected IDs. In one transaction it then appends marked
 * polylines to, or erases them from, the block definitions of those references. Because the
 * outlines live in a shared block definition, removal skips definitions still used by a selected
 * reference. Deactivating a document erases the outlines for everything remembered and empties the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Database;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using Exception = System.Exception;
using Rectangle = Welnolia.Tormetro.Core.Geometry.Rectangle;

namespace Welnolia.Tormetro.Operation
{
    class SelectionOperation
    {
        private static SelectionOperation _instance;
        /// <summary>
        /// Created on first access and reused afterwards, so the event subscriptions and
        /// _selectedIDs all belong to this one instance.
        /// </summary>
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
        /// IDs of the implied selection as last read by Doc_ImpliedSelectionChanged. It is the
        /// baseline for the next comparison and is emptied when a document is deactivated.
        /// </summary>
        private List<ObjectId> _selectedIDs = new List<ObjectId>();

        /// <summary>
        /// Each handler is removed before it is added, so calling this more than once still leaves
        /// one subscription per event; removing a handler that was never added does nothing. Each
        /// step has its own try so that one failure does not skip the rest.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // Only the active document's selection event is hooked here; documents created
                // later are hooked by DocumentManager_DocumentCreated.
                Document doc = Application.DocumentManager.MdiActiveDocument;

                try
                {
                    if (doc != null)
                        doc.ImpliedSelectionChanged -= Doc_ImpliedSelectionChanged;

                }
                catch
                {
                }

                try
                {
                    if (doc != null)
                        doc.ImpliedSelectionChanged += Doc_ImpliedSelectionChanged;
                }
                catch
                {
                }

                try
                {
                    Application.DocumentManager.DocumentToBeDestroyed -= DocumentManager_DocumentToBeDestroyed;
                }
                catch
                {
                }

                try
                {
                    Application.DocumentManager.DocumentToBeDestroyed += DocumentManager_DocumentToBeDestroyed;
                }
                catch
                {
                }

                try
                {
                    Application.DocumentManager.DocumentCreated -= DocumentManager_DocumentCreated;
                }
                catch
                {
                }

                try
                {
                    Application.DocumentManager.DocumentCreated += DocumentManager_DocumentCreated;
                }
                catch
                {
                }

                try
                {
                    Application.DocumentManager.DocumentToBeDeactivated -= DocumentManager_DocumentToBeDeactivated;
                }
                catch
                {
                }
                try
                {
                    Application.DocumentManager.DocumentToBeDeactivated += DocumentManager_DocumentToBeDeactivated;
                }
                catch
                {
                }
            }
            catch (Exception e)
            {
                Logger.Default.Error("选择操作初始化失败", e);
                new ExceptionAnalyticsItem(e, "选择操作初始化", true).UploadAsync();
            }
        }

        /// <summary>
        /// Erases the outline rectangles of one block reference in the active document and commits
        /// only when at least one was found. Any exception, including one from having no active
        /// document, is logged and not rethrown.
        /// </summary>
        public void HideRectInFrame(ObjectId id)
        {
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                // Writing to the drawing from outside a command, as here or from an event, needs
                // the document lock.
                using (DocumentLock docLock = doc.LockDocument())
                {
                    using (Transaction trans = doc.TransactionManager.StartTransaction())
                    {
                        using (BlockReference br = trans.GetObject(id, OpenMode.ForWrite, true, true) as BlockReference)
                        {
                            // Without Commit the transaction is rolled back when disposed, so
                            // nothing changes when no outline was found.
                            if (TryHideNameAndNumberRect(br, trans))
                                trans.Commit();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Default.ErrorFormat("Fail to HideRectInFrame:{0}", e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
        }

        /// <summary>
        /// When the user switches away from a document, erases the outlines of every remembered
        /// selection in that document and then forgets the selection.
        /// </summary>
        private void DocumentManager_DocumentToBeDeactivated(object sender, DocumentCollectionEventArgs e)
        {
            if (_selectedIDs.Count != 0)
            {
                // With no document to work in, the remembered IDs are simply dropped without
                // touching any drawing.
                if (e.Document == null)
                {
                    _selectedIDs.Clear();
                    return;
                }
                Boolean newlyDisplayOrErase = false;

                Document doc = e.Document;
                Editor ed = doc.Editor;
                try
                {
                    using (DocumentLock docLock = doc.LockDocument())
                    {
                        using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                        {
                            try
                            {
                                // unSelected is the same list as _selectedIDs, so
                                // RemoveRectForUnselectedFrames finds no reference that stays
                                // selected and keeps no block definition.
                                var unSelected = _selectedIDs;
                                RemoveRectForUnselectedFrames(unSelected, trans, out newlyDisplayOrErase);
                            }
                            finally
                            {
                                // Cleared in finally so the list is empty even if removal throws.
                                // The commit happens only when something was erased; otherwise
                                // disposing the transaction discards it.
                                _selectedIDs.Clear();
                                if (newlyDisplayOrErase)
                                    trans.Commit();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Default.ErrorFormat("Fail to Hide Title and Number Rectangle:{0}", ex);
                    new ExceptionAnalyticsItem(ex).UploadAsync();
                }
                finally
                {
                    try
                    {
                        // Redraws only after a committed change, refreshing both the application
                        // window and the editor.
                        if (newlyDisplayOrErase)
                        {
                            Application.UpdateScreen();
                            ed.UpdateScreen();
                        }
                    }
                    catch (Exception e2)
                    {
                        Logger.Default.ErrorFormat("Fail to UpdateScreen:{0}", e2);
                        new ExceptionAnalyticsItem(e2).UploadAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Hooks every newly created document. The removal first keeps the handler from being
        /// attached twice.
        /// </summary>
        private void DocumentManager_DocumentCreated(object sender, DocumentCollectionEventArgs e)
        {
            try
            {
                e.Document.ImpliedSelectionChanged -= Doc_ImpliedSelectionChanged;
            }
            catch
            {

            }
            try
            {
                e.Document.ImpliedSelectionChanged += Doc_ImpliedSelectionChanged;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Unhooks the closing document so its selection event no longer reaches this instance.
        /// </summary>
        private void DocumentManager_DocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            try
            {
                e.Document.ImpliedSelectionChanged -= Doc_ImpliedSelectionChanged;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reads the current implied selection and diffs it against _selectedIDs. Then, in one
        /// transaction, it adds outlines for newly selected frames and erases them for dropped
        /// ones, redrawing the screen only if either step changed something.
        /// </summary>
        private void Doc_ImpliedSelectionChanged(object sender, EventArgs e)
        {
            Boolean newlyDisplayOrErase = false;
            // Works on the active document rather than on sender.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            try
            {
                using (doc.LockDocument())
                {
                    PromptSelectionResult psr = ed.SelectImplied();
                    ObjectId[] currentIDs;
                    // With an empty pickfirst set, Value is null. The empty array then makes
                    // FindSelectedAndUnselected treat everything remembered as unselected.
                    if (psr.Value == null)
                    {
                        currentIDs = new ObjectId[0];
                    }
                    else
                    {
                        currentIDs = psr.Value.GetObjectIds();
                    }

                    FindSelectedAndUnselected(currentIDs, out var selected, out var unselected);
                    // _selectedIDs is replaced before the transaction so that
                    // RemoveRectForUnselectedFrames sees the new selection when it works out which
                    // block definitions are still in use.
                    _selectedIDs.Clear();
                    _selectedIDs.AddRange(currentIDs);

                    using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                    {
                        Boolean newlyDisplay = false;
                        Boolean newlyErase = false;
                        try
                        {
                            AddRectForSelectedFrames(selected, trans, out newlyDisplay);
                            RemoveRectForUnselectedFrames(unselected, trans, out newlyErase);
                        }
                        finally
                        {
                            // Commit runs in finally, so changes made before an exception are
                            // still saved when either flag is set. The outer flag carries the
                            // result to the redraw below.
                            if (newlyDisplay || newlyErase)
                            {
                                newlyDisplayOrErase = true;
                                trans.Commit();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Default.ErrorFormat("Fail to Display Title and Number Rectangle:{0}", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                try
                {
                    if (newlyDisplayOrErase)
                    {
                        Application.UpdateScreen();
                        ed.UpdateScreen();
                    }
                }
                catch (Exception e2)
                {
                    Logger.Default.ErrorFormat("Fail to UpdateScreen:{0}", e2);
                    new ExceptionAnalyticsItem(e2).UploadAsync();
                }
            }

        }

        /// <summary>
        /// Splits IDs into newly selected and dropped, relative to _selectedIDs. Example:
        /// remembered {A, B}, current {B, C}. The map starts as {B, C}; A is not found and goes to
        /// unselected, while B is removed from the map. The map keeps C, so selected is [C].
        /// </summary>
        private void FindSelectedAndUnselected(ObjectId[] currentIDs, out List<ObjectId> selected, out List<ObjectId> unselected)
        {
            selected = new List<ObjectId>();
            unselected = new List<ObjectId>();
            // An empty current selection means everything remembered was dropped.
            if (currentIDs.Length == 0)
            {
                unselected.AddRange(_selectedIDs);
                return;
            }

            // With nothing remembered, everything current is new.
            if (_selectedIDs.Count == 0)
            {
                selected.AddRange(currentIDs);
                return;
            }

            // The byte values are never read; the dictionary only serves as a set of the current
            // IDs.
            Dictionary<ObjectId, byte> currentIDMap = new Dictionary<ObjectId, byte>(currentIDs.Length, ObjectIdComparer.Instance);
            foreach (var item in currentIDs)
            {
                currentIDMap[item] = 0;
            }

            foreach (var item in _selectedIDs)
            {
                // Removing the remembered IDs from the map leaves only the IDs that were not
                // selected before.
                if (!currentIDMap.Remove(item))
                {
                    unselected.Add(item);
                }
            }

            // Every current ID was already selected, so selected stays empty.
            if (currentIDMap.Count == 0)
            {
                return;
            }

            // Walking currentIDs rather than the map keeps the editor's order. An ID listed twice
            // in currentIDs is added twice.
            foreach (var item in currentIDs)
            {
                if (currentIDMap.ContainsKey(item))
                {
                    selected.Add(item);
                }
            }

            return;
        }

        /// <summary>
        /// Draws outlines for each newly selected frame reference. ret becomes true once any
        /// reference received them. Errors are logged per ID, so one bad entity does not stop the
        /// rest.
        /// </summary>
        private void AddRectForSelectedFrames(List<ObjectId> newSelected, Transaction trans, out Boolean ret)
        {
            ret = false;
            foreach (var id in newSelected)
            {
                BlockReference br = null;
                try
                {
                    // openErased is true, so erased objects also open and must be rejected by the
                    // IsErased check below. Anything that is not a block reference yields null and
                    // is skipped.
                    br = trans.GetObject(id, OpenMode.ForRead, true, true) as BlockReference;
                    if (br != null)
                    {
                        // Only visible, non-erased references on the tormetro layer are treated as
                        // frames. The object is opened for read first, so other entities are never
                        // opened for write.
                        if (!br.IsErased && br.Visible && "tormetro".Equals(br.Layer, StringComparison.OrdinalIgnoreCase))
                        {
                            // Reopened for write in the same transaction to raise the open mode
                            // only for qualifying frames.
                            br = trans.GetObject(id, OpenMode.ForWrite, true, true) as BlockReference;
                            if (br == null || !br.IsWriteEnabled)
                            {
                                continue;
                            }
                            // Existing outlines are cleared first so they are not appended twice.
                            TryHideNameAndNumberRect(br, trans);
                            // TryDisplayNameAndNumberRect returns true whenever IsFrameBlock
                            // recognizes the block, even if every area rectangle was null and
                            // nothing was added.
                            Boolean hadRect = TryDisplayNameAndNumberRect(br, trans);
                            ret = ret || hadRect;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Default.ErrorFormat("{0}:{1}", nameof(AddRectForSelectedFrames), e);
                    new ExceptionAnalyticsItem(e).UploadAsync();
                }
                finally
                {
                    br?.Dispose();
                }
            }
        }

        /// <summary>
        /// Erases the outlines of references that left the selection. ret is true if any outline
        /// was erased.
        /// </summary>
        private void RemoveRectForUnselectedFrames(List<ObjectId> unSelected, Transaction trans, out Boolean ret)
        {
            ret = false;
            List<ObjectId> displayTitleBlocks = new List<ObjectId>();
            // Block definitions still used by a reference that stays selected keep their outlines.
            HashSet<ObjectId> keptBlocks = new HashSet<ObjectId>(ObjectIdComparer.Instance);
            // Collects the block definition of each remembered reference that is not in
            // unSelected.
            foreach (var keptId in _selectedIDs)
            {
                if (unSelected.Contains(keptId)) continue;
                using (var keptRef = trans.GetObject(keptId, OpenMode.ForRead, true, true) as BlockReference)
                {
                    if (keptRef != null) keptBlocks.Add(keptRef.BlockTableRecord);
                }
            }
            foreach (var id in unSelected)
            {
                BlockReference br = null;
                try
                {
                    br = trans.GetObject(id, OpenMode.ForRead, true, true) as BlockReference;
                    if (br != null)
                    {
                        // A definition in keptBlocks is skipped, because erasing its outlines
                        // would also remove them from the selected reference that shares it.
                        if (!br.IsErased && br.Visible && "tormetro".Equals(br.Layer, StringComparison.OrdinalIgnoreCase)
                            && !keptBlocks.Contains(br.BlockTableRecord))
                        {
                            br = trans.GetObject(id, OpenMode.ForWrite, true, true) as BlockReference;
                            if (br == null || !br.IsWriteEnabled)
                            {
                                continue;
                            }
                            try
                            {
                                // Example: references R1 and R2 of definition D both leave the
                                // selection. R1 erases D's outlines and records D. R2 then finds
                                // nothing left to erase, but D is in the list, so R2 is only
                                // flagged for redraw to clear the stale outline from the screen.
                                Boolean hadRect = TryHideNameAndNumberRect(br, trans);
                                if (hadRect)
                                {
                                    displayTitleBlocks.Add(br.BlockTableRecord);
                                }
                                else if (displayTitleBlocks.Contains(br.BlockTableRecord))
                                {
                                    br.RecordGraphicsModified(true);
                                }
                                ret = ret || hadRect;
                            }
                            finally
                            {
                                br.Dispose();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Default.ErrorFormat("{0}:{1}", nameof(RemoveRectForUnselectedFrames), e);
                    new ExceptionAnalyticsItem(e).UploadAsync();
                }
                finally
                {
                    br?.Dispose();
                }
            }
        }

        /// <summary>
        /// Appends up to four outlines to the reference's block definition, one per frame area, and
        /// skips any area whose rectangle is null. Returns true whenever IsFrameBlock recognizes
        /// the block, and false otherwise.
        /// </summary>
        private Boolean TryDisplayNameAndNumberRect(BlockReference blockRef, Transaction trans)
        {
            // 框的颜色
            Color color = DwgHelper.FrameColor;
            if (DwgDatabase.IsFrameBlock(blockRef, FrameCollection.Instance, trans, out Frame frame, out _,
                out _, out Rotation rotation, out Rectangle frameRect))
            {
                using (BlockTableRecord currentBtr = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForWrite, true, true) as BlockTableRecord)
                {
                    Rectangle rectTitle = frame.GetLocalTitleRect(frameRect, rotation);
                    if (rectTitle != null)
                    {
                        // These marker strings are the keys TryHideNameAndNumberRect looks for. A
                        // new marker added here must also be added to that check, or its outline
                        // is never erased.
                        AppendRectToBlockRef(rectTitle, color, "YCT_NAME_RECT", currentBtr, trans);
                    }

                    Rectangle rectNumber = frame.GetLocalNumberRect(frameRect, rotation);
                    if (rectNumber != null)
                    {
                        AppendRectToBlockRef(rectNumber, color, "YCT_NUMBER_RECT", currentBtr, trans);
                    }

                    Rectangle rectSubTitle = frame.GetLocalItemRect(frameRect, rotation);
                    if (rectSubTitle != null)
                    {
                        AppendRectToBlockRef(rectSubTitle, color, "YCT_SUB_RECT", currentBtr, trans);
                    }

                    Rectangle rectSize = frame.GetLocalSizeRect(frameRect, rotation);
                    if (rectSize != null)
                    {
                        AppendRectToBlockRef(rectSize, color, "YCT_SIZE_RECT", currentBtr, trans);
                    }
                    blockRef.RecordGraphicsModified(true);// 强制刷新，否则删除显示属性后，属性框不会马上消失
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a rectangle polyline from the lower-left corner and the absolute width and
        /// height, appends it, and tags it with an xrecord keyed by marker. Example: LeftBottom
        /// (10, 5) and RightTop (40, 20) give width 30 and height 15, passed to GenerateRectangle
        /// with corner (10, 5).
        /// </summary>
        private void AppendRectToBlockRef(Rectangle rect, Color color, String marker, BlockTableRecord blockTableRecord, Transaction trans)
        {
            double width = Math.Abs(rect.RightTop.X - rect.LeftBottom.X);
            double height = Math.Abs(rect.RightTop.Y - rect.LeftBottom.Y);
            Polyline pl = DwgHelper.GenerateRectangle(GeometryConverter.ToACPoint(rect.LeftBottom), width, height, color);
            blockTableRecord.AppendEntity(pl);
            // The polyline is appended and registered with the transaction first, because an
            // extension dictionary can only be created on an object that is already in the
            // database.
            trans.AddNewlyCreatedDBObject(pl, true);
            pl.CreateExtensionDictionary();
            using (var rectXDict = trans.GetObject(pl.ExtensionDictionary, OpenMode.ForWrite, true, true) as DBDictionary)
            {
                Xrecord record = new Xrecord();
                ResultBuffer buffer = new ResultBuffer();
                // The marker is stored both as the entry key and as its text value; removal only
                // checks the key.
                buffer.Add(new TypedValue((int)DxfCode.Text, marker));
                record.Data = buffer;

                rectXDict.SetAt(marker, record);
                trans.AddNewlyCreatedDBObject(record, true);
            }
        }

        /// <summary>
        /// Erases every polyline in the reference's block definition whose extension dictionary
        /// holds one of the four marker keys, and returns true if at least one was erased. Nothing
        /// happens unless IsFrameBlock recognizes the block. A failure on one entity is logged and
        /// the scan goes on.
        /// </summary>
        private Boolean TryHideNameAndNumberRect(BlockReference blockRef, Transaction trans)
        {
            Boolean ret = false;
            // 框的颜色
            var color = DwgHelper.FrameColor;
            if (DwgDatabase.IsFrameBlock(blockRef, FrameCollection.Instance, trans, out Frame frame, out _,
                out _, out _, out Rectangle frameRect))
            {
                using (BlockTableRecord currentBtr = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForWrite, true, true) as BlockTableRecord)
                {
                    foreach (var objId in currentBtr)
                    {
                        try
                        {
                            Polyline pl = trans.GetObject(objId, OpenMode.ForWrite, true, true) as Polyline;
                            if (pl != null)
                            {
                                try
                                {
                                    if (pl == null) continue;
                                    // A polyline without an extension dictionary cannot carry a
                                    // marker.
                                    if (pl.ExtensionDictionary.IsNull) continue;
                                    using (var rectXDict = trans.GetObject(pl.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary)
                                    {
                                        if (rectXDict.Contains("YCT_NAME_RECT")
                                            || rectXDict.Contains("YCT_NUMBER_RECT")
                                            || rectXDict.Contains("YCT_SUB_RECT")
                                            || rectXDict.Contains("YCT_SIZE_RECT"))
                                        {
                                            pl.Erase();
                                            // The reference is flagged for redraw so the erased
                                            // outline disappears from the screen.
                                            blockRef.RecordGraphicsModified(true);
                                            ret = true;
                                        }
                                    }
                                }
                                finally
                                {
                                    pl.Dispose();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Default.ErrorFormat("{0}:{1}", nameof(TryHideNameAndNumberRect), e);
                            new ExceptionAnalyticsItem(e).UploadAsync();
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Supplies equality and hashing from ObjectId's own operator and hash code to the
        /// dictionary and set that key on IDs.
        /// </summary>
        private sealed class ObjectIdComparer : IEqualityComparer<ObjectId>
        {
            public static readonly ObjectIdComparer Instance = new ObjectIdComparer();

            public Boolean Equals(ObjectId x, ObjectId y)
            {
                return x == y;
            }

            public int GetHashCode(ObjectId id)
            {
                return id.GetHashCode();
            }
        }
    }
}
