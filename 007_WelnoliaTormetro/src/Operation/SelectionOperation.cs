/*
 * Draws and erases outline polylines inside the block definitions of frame references as the
 * implied (pickfirst) selection changes in open drawings. Initialize attaches the selection
 * handler to the active document and to each document created later. It detaches the handler from
 * documents being destroyed, and on deactivation erases the outlines of the remembered selection.
 * Each selection change compares the new selection with _selectedIDs and filters both sides to
 * frame candidates. Then, in one transaction, it erases outlines for deselected frames and draws
 * them for selected ones. Outlines carry an extension-dictionary entry keyed by a marker string,
 * which is how erasure finds them again, and _selectedIDs is the only state carried from one event
 * to the next.
 */
using System.Collections.Generic;
using System.Drawing;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;
using System;
using EvnoTec.ZaldeLix.ApplicationServices;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Entity;
using Point3D = Welnolia.Tormetro.Core.Geometry.Point3D;
using Rectangle = Welnolia.Tormetro.Core.Geometry.Rectangle;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// Singleton that tracks the last implied selection and, for selected frame blocks on the
    /// tormetro layer, draws marker-tagged outline polylines inside their block definitions, erasing
    /// them on deselection or document deactivation.
    /// </summary>
    class SelectionOperation
    {
        /// <summary>
        /// Created on the first read of Instance and kept in this static field from then on; the
        /// getter does no locking.
        /// </summary>
        private static SelectionOperation _instance;
        /// <summary>
        /// Object ids of the most recent implied selection, replaced as a whole on each selection
        /// change and emptied on deactivation. FindSelectedAndUnselected reads it as the previous
        /// selection, so it must still hold the old ids when that method runs.
        /// </summary>
        private List<ObjectId> _selectedIDs = new List<ObjectId>();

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
        /// Each handler is removed before it is added, so calling Initialize again leaves one
        /// subscription per event rather than duplicates. Each step has its own empty catch, so one
        /// failing hookup does not stop the others. Only the document active at call time is hooked
        /// here; documents opened later are hooked through DocumentCreated.
        /// </summary>
        public void Initialize()
        {
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                try
                {
                    if (doc != null)
                    {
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
                Logger.Default.Error(@"选择操作初始化失败", e);
                new ExceptionAnalyticsItem(e, @"选择操作初始化", true).UploadAsync();
            }

        }

        /// <summary>
        /// Erases the marker outlines of one frame reference outside the selection events, under a
        /// lock on the active document and in a transaction of its own. Commit sits in the finally
        /// block, so erasures already made are saved even when an exception follows; that exception
        /// then reaches the outer catch and is logged.
        /// </summary>
        public void HideRectInFrame(ObjectId id)
        {
            try
            {
                using (Application.DocumentManager.MdiActiveDocument.LockDocument())
                {
                    using (Transaction trans = Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            using (BlockReference blockRef = trans.GetObject(id, OpenMode.ForWrite) as BlockReference)
                            {
                                TryHideNameAndNumberRect(blockRef, trans);
                            }

                            
                        }
                        finally
                        {
                            trans.Commit();
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Logger.Default.ErrorFormat("Fail to HideRectInFrame:{0}", e);
                new ExceptionAnalyticsItem(e, "", false).UploadAsync();
            }

        }


        /// <summary>
        /// When the document loses focus while ids are remembered, every remembered id is treated
        /// as deselected, so the outlines are erased before another document becomes active. A null
        /// document only empties the list. The screen is refreshed only when at least one outline
        /// was erased.
        /// </summary>
        private void DocumentManager_DocumentToBeDeactivated(object sender, DocumentCollectionEventArgs e)
        {
            if (_selectedIDs.Count > 0)
            {
                if (e.Document == null)
                {
                    _selectedIDs.Clear();

                    return;
                }
                var ret = false;
                var doc = e.Document;
                var editor = doc.Editor;
                try
                {
                    using (doc.LockDocument())
                    {
                        var db = doc.Database;
                        // Filtering opens and commits its own read transaction before the write
                        // transaction below is started.
                        var newUnselectedChecked = FilterFrameCandidates(_selectedIDs, db);

                        using (Transaction trans = db.TransactionManager.StartTransaction())
                        {
                            try
                            {

                                RemoveRectForUnselectedFrames(newUnselectedChecked, trans, out ret);
                            }
                            finally
                            {
                                // Emptied in finally so the remembered selection is dropped even
                                // if erasing throws; the next selection change then starts from an
                                // empty previous selection.
                                _selectedIDs.Clear();
                                trans.Commit();
                            }

                        }
                    }

                }
                catch (Exception ex)
                {
                    Logger.Default.ErrorFormat("Fail to Hide Title and Number Rectangle:{0}", ex);
                    new ExceptionAnalyticsItem(ex, "", false).UploadAsync();
                }
                finally
                {
                    try
                    {
                        if (ret)
                        {
                            Application.UpdateScreen();
                            editor.UpdateScreen();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Default.ErrorFormat("Fail to UpdateScreen:{0}", ex);
                        new ExceptionAnalyticsItem(ex, "", false).UploadAsync();
                    }
                }

            }
        }

        /// <summary>
        /// Gives every newly created document the selection handler; the removal first keeps the
        /// handler from being attached twice to one document.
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
        /// Detaches the selection handler from a closing document; no other per-document state is
        /// kept here, so nothing else needs releasing.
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
        /// Runs on every implied-selection change and works on MdiActiveDocument, not on sender.
        /// ret collects whether anything was drawn or erased and drives a single screen refresh in
        /// the finally block.
        /// </summary>
        private void Doc_ImpliedSelectionChanged(object sender, EventArgs e)
        {
            var ret = false;
            var doc = Application.DocumentManager.MdiActiveDocument;
            var editor = doc.Editor;
            try
            {
                using (doc.LockDocument())
                {
                    var selResult = editor.SelectImplied();
                    // A null selection Value means nothing is selected; it becomes an empty array,
                    // so the diff reports every previously selected id as deselected.
                    ObjectId[] ids = selResult.Value == null ? new ObjectId[0] : selResult.Value.GetObjectIds();
                    List<ObjectId> newSelected, oldUnselected;
                    // The diff must run before _selectedIDs is overwritten on the next lines,
                    // because it reads the previous selection from that list.
                    FindSelectedAndUnselected(ids, out newSelected, out oldUnselected);
                    _selectedIDs.Clear();
                    _selectedIDs.AddRange(ids);

                    var db = doc.Database;
                    var newSelectedChecked = FilterFrameCandidates(newSelected, db);
                    var newUnselectedChecked = FilterFrameCandidates(oldUnselected, db);
                    // Removal clears outlines shared through a block definition, so when frames
                    // were deselected every frame still selected is drawn again.
                    if (newUnselectedChecked.Count > 0)
                    {
                        newSelectedChecked = FilterFrameCandidates(new List<ObjectId>(ids), db);
                    }
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        bool add = false, remove = false;
                        try
                        {

                            // Removing runs before adding within one transaction; both outcomes
                            // feed a single screen refresh.
                            RemoveRectForUnselectedFrames(newUnselectedChecked, trans, out remove);
                            AddRectForSelectedFrames(newSelectedChecked, trans, out add);
                        }
                        finally
                        {
                            // Commit in finally keeps whatever was drawn or erased before an
                            // exception, and the flags read just after it decide whether the
                            // screen is refreshed.
                            trans.Commit();

                            if (add || remove)
                            {
                                ret = true;
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Default.ErrorFormat("Fail to Display Title and Number Rectangle:{0}", ex);
                new ExceptionAnalyticsItem(ex, "", false).UploadAsync();
            }
            finally
            {
                try
                {
                    // A refresh is skipped when neither pass changed a block definition, so plain
                    // selections of non-frame objects cost no redraw.
                    if (ret)
                    {
                        Application.UpdateScreen();
                        editor.UpdateScreen();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Default.ErrorFormat("Fail to UpdateScreen:{0}", ex);
                    new ExceptionAnalyticsItem(ex, "", false).UploadAsync();
                }
            }

        }

        /// <summary>
        /// Splits ids into those new since the last event and those no longer selected. Example:
        /// previous {A,B}, current {B,C}: the set starts as {B,C}; A is not found and goes to
        /// unselected, B is removed; {C} remains, so selected is [C]. An empty current selection
        /// marks all previous ids unselected; an empty previous selection marks all current ids
        /// selected.
        /// </summary>
        private void FindSelectedAndUnselected(ObjectId[] currentIDs, out List<ObjectId> selected, out List<ObjectId> unselected)
        {
            selected = new List<ObjectId>();
            unselected = new List<ObjectId>();
            if (currentIDs.Length == 0)
            {
                unselected.AddRange(_selectedIDs);

                return;
            }

            if (_selectedIDs.Count == 0)
            {
                selected.AddRange(currentIDs);

                return;
            }

            // Holds the current ids as a set; the byte values are never read.
            var dict = new Dictionary<ObjectId, byte>(currentIDs.Length, ObjectIdComparer.Instance);
            foreach (var id in currentIDs)
            {
                dict[id] = 0;
            }

            foreach (var id in _selectedIDs)
            {
                // Remove both tests membership and takes the id out, so after this loop the set
                // holds only ids that were not selected before.
                if (!dict.Remove(id))
                {
                    unselected.Add(id);
                }
            }

            // Every current id was already selected, so nothing new needs outlines.
            if (dict.Count == 0)
            {
                return;
            }

            // Walks currentIDs rather than the set so that selected keeps the order of the
            // selection.
            foreach (var id in currentIDs)
            {
                if (dict.ContainsKey(id))
                {
                    selected.Add(id);
                }
            }
        }

        /// <summary>
        /// Keeps only visible, non-erased block references on the tormetro layer (case-insensitive).
        /// An empty input list is returned as-is, not copied.
        /// </summary>
        private List<ObjectId> FilterFrameCandidates(List<ObjectId> ids, Database db)
        {
            if (ids.Count == 0)
            {
                return ids;
            }

            var ret = new List<ObjectId>();
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                foreach (var id in ids)
                {
                    // An id that fails to open is logged and skipped, so one bad id does not drop
                    // the rest of the list.
                    try
                    {
                        using (var blockRef = trans.GetObject(id, OpenMode.ForRead) as BlockReference)
                        {
                            if (blockRef == null || blockRef.IsErased || !blockRef.Visible || !"tormetro".Equals(blockRef.Layer, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                           
                            ret.Add(id);
                            
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Default.ErrorFormat("{0}:{1}", "FilterFrameCandidates", e);
                        new ExceptionAnalyticsItem(e, "", false).UploadAsync();
                    }
                }
                trans.Commit();
            }

            return ret;
        }

        /// <summary>
        /// Sets ret when at least one reference got outlines. After opening each reference for
        /// write it checks again that the reference is writable, not erased, visible and on the
        /// tormetro layer, and silently skips any that fail. Exceptions are logged per id so the
        /// loop goes on, and each reference is disposed in finally.
        /// </summary>
        private void AddRectForSelectedFrames(List<ObjectId> newSelected, Transaction trans, out bool ret)
        {
            ret = false;
            foreach (var id in newSelected)
            {
                BlockReference blockRef = null;
                try
                {
                    blockRef = trans.GetObject(id, OpenMode.ForWrite) as BlockReference;
                    if (blockRef != null && blockRef.IsWriteEnabled && !blockRef.IsErased && blockRef.Visible && "tormetro".Equals(blockRef.Layer, StringComparison.OrdinalIgnoreCase))
                    {
                        // Outlines are appended to the block definition, so every reference to the
                        // same definition shows them too. Existing outlines are cleared first so
                        // they are not appended twice.
                        TryHideNameAndNumberRect(blockRef, trans);
                        var r = TryDisplayNameAndNumberRect(blockRef, trans);
                        ret |= r;


                    }

                }
                catch (Exception e)
                {
                    Logger.Default.ErrorFormat("{0}:{1}", "AddRectForSelectedFrames", e);
                    new ExceptionAnalyticsItem(e, "", false).UploadAsync();
                }
                finally
                {
                    blockRef?.Dispose();
                }

            }
          
        }

        /// <summary>
        /// Several deselected references can share one block definition, and erasing outlines from
        /// that definition clears them for all of them. Example: R1 and R2 both use definition D.
        /// R1 erases D's outlines and records D; R2 then finds nothing to erase, sees D recorded,
        /// and is only flagged for redraw. ret is true when any outline was erased.
        /// </summary>
        private void RemoveRectForUnselectedFrames(List<ObjectId> unSelected, Transaction trans, out bool ret)
        {
            ret = false;
            // Ids of block definitions already stripped of outlines during this call; Contains on
            // a List is a linear scan.
            var refreshedDbs = new List<ObjectId>();
            foreach (var id in unSelected)
            {
                BlockReference blockRef = null;
                try
                {
                    blockRef = trans.GetObject(id, OpenMode.ForWrite) as BlockReference;
                    if (blockRef != null && blockRef.IsWriteEnabled && !blockRef.IsErased && blockRef.Visible && "tormetro".Equals(blockRef.Layer, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            var r = TryHideNameAndNumberRect(blockRef, trans);
                            if (r)
                            {
                                refreshedDbs.Add(blockRef.BlockTableRecord); //更新完图框块，再更新引用块，引用块属性才重新应用
                            }
                            else
                            {
                                if (refreshedDbs.Contains(blockRef.BlockTableRecord)) //更新完图框块，再更新引用块，引用块属性才重新应用
                                {
                                    blockRef.RecordGraphicsModified(true);
                                }
                            }


                            ret |= r;
                        }
                        finally
                        {
                            blockRef.Dispose();
                        }

                    }
                }
                catch (Exception e)
                {
                    Logger.Default.ErrorFormat("{0}:{1}", "RemoveRectForUnselectedFrames", e);
                    new ExceptionAnalyticsItem(e, "", false).UploadAsync();
                }
                finally
                {
                    blockRef?.Dispose();
                }

            }
        }

        /// <summary>
        /// Returns false when DwgDatabase.IsFrameBlock rejects the reference. Otherwise it opens
        /// the reference's block definition for write and appends up to four rectangles, one per
        /// marker, each only if the frame returns a non-null rectangle for the boundary and
        /// viewport rotation. It returns true even when all four are null, since the reference is
        /// still flagged for redraw.
        /// </summary>
        private bool TryDisplayNameAndNumberRect(BlockReference blockRef, Transaction trans)
        {
            var good = false;
            var color = DwgHelper.FrameColor;
            Frame frame;
            double rotation;
            Point3D pointRef;
            Rotation vpRotation;
            Rectangle titleRect, numberRect, boundaryRect;
            if (DwgDatabase.IsFrameBlock(blockRef, FrameCollection.Instance, trans, out frame, out rotation, out pointRef, out vpRotation, out boundaryRect))
            {
                // The outlines go into the shared block definition, not onto the reference, so
                // other references of this definition show them too.
                using (var blockTableRecord = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForWrite) as BlockTableRecord)
                {
                    titleRect = frame.GetLocalTitleRect(boundaryRect, vpRotation);
                    if (titleRect != null)
                    {
                        AppendRectToBlockRef(titleRect, color, "YCT_NAME_RECT", blockTableRecord, trans);

                    }

                    numberRect = frame.GetLocalNumberRect(boundaryRect, vpRotation);
                    if (numberRect != null)
                    {
                        AppendRectToBlockRef(numberRect, color, "YCT_NUMBER_RECT", blockTableRecord, trans);

                    }

                    var itemRect = frame.GetLocalItemRect(boundaryRect, vpRotation);
                    if (itemRect != null)
                    {
                        AppendRectToBlockRef(itemRect, color, "YCT_SUB_RECT", blockTableRecord, trans);

                    }

                    var sizeRect = frame.GetLocalSizeRect(boundaryRect, vpRotation);
                    if (sizeRect != null)
                    {
                        AppendRectToBlockRef(sizeRect, color, "YCT_SIZE_RECT", blockTableRecord, trans);

                    }

                    // Flags the reference for regeneration so the changed definition shows on
                    // screen.
                    blockRef.RecordGraphicsModified(true);
                    good = true;
                }

            }
            else
            {
                return false;
            }

            return good;
        }

        /// <summary>
        /// Draws one marker-tagged rectangle into the definition. LeftBottom becomes the origin,
        /// with width and height taken as absolute differences of the corners. Example: corners
        /// (10,5) and (40,25) give origin (10,5), width 30 and height 20.
        /// </summary>
        private void AppendRectToBlockRef(Rectangle rect, Color color, string marker, BlockTableRecord blockTableRecord, Transaction trans)
        {
            var width = Math.Abs(rect.RightTop.X - rect.LeftBottom.X);
            var height = Math.Abs(rect.RightTop.Y - rect.LeftBottom.Y);
            Polyline polyline = DwgHelper.GenerateRectangle(rect.LeftBottom.ToACPoint(), width, height, color);
            // Appending and registering the polyline with the transaction come before the
            // extension dictionary is created, so the polyline already belongs to the definition
            // and the transaction when the dictionary is attached.
            blockTableRecord.AppendEntity(polyline);
            trans.AddNewlyCreatedDBObject(polyline, true);
            polyline.CreateExtensionDictionary();
            using (var dictionary = trans.GetObject(polyline.ExtensionDictionary, OpenMode.ForWrite) as DBDictionary)
            {
                // The marker serves both as the dictionary key and as a text value in the Xrecord;
                // TryHideNameAndNumberRect tests only the key.
                Xrecord xrecord = new Xrecord();
                ResultBuffer resultBuffer = new ResultBuffer();
                resultBuffer.Add(new TypedValue((int)DxfCode.Text, marker));


                xrecord.Data = resultBuffer;
                dictionary[marker] = xrecord;

                trans.AddNewlyCreatedDBObject(xrecord, true);
            }
        }

        /// <summary>
        /// Scans every entity of the reference's block definition and erases each polyline whose
        /// extension dictionary holds any of the four marker keys, returning true if at least one
        /// was erased. A reference that IsFrameBlock rejects returns false and its definition is
        /// left untouched. Because the definition is shared, this clears the outlines of every
        /// reference to it, not only blockRef. A failure on one entity is logged and the scan goes
        /// on.
        /// </summary>
        private bool TryHideNameAndNumberRect(BlockReference blockRef, Transaction trans)
        {
            var old = false;
            Frame frame;
            double rotation;
            Point3D pointRef;
            Rotation vpRotation;
            Rectangle boundaryRect;
            if (DwgDatabase.IsFrameBlock(blockRef, FrameCollection.Instance, trans, out frame, out rotation, out pointRef, out vpRotation, out boundaryRect))
            {
                using (var bthd = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForWrite) as BlockTableRecord)
                {


                    foreach (var id in bthd)
                    {
                        try
                        {
                            // Entities that are not polylines give null from the cast and fall
                            // through untouched.
                            using (var poly = trans.GetObject(id, OpenMode.ForWrite) as Polyline)
                            {
                                if (poly != null)
                                {
                                    // A polyline without an extension dictionary cannot carry a
                                    // marker, so it is skipped before the dictionary is opened.
                                    if (poly.ExtensionDictionary.IsNull)
                                    {
                                        continue;
                                    }
                                    using (var d = trans.GetObject(poly.ExtensionDictionary, OpenMode.ForRead) as DBDictionary)
                                    {
                                        if (d.Contains("YCT_NAME_RECT") || d.Contains("YCT_NUMBER_RECT") || d.Contains("YCT_SUB_RECT")
                                            || d.Contains("YCT_SIZE_RECT"))
                                        {
                                            poly.Erase();
                                            
                                            blockRef.RecordGraphicsModified(true);
                                            old = true;
                                        }
                                    }
                                }
                            }
                                
                        }
                        catch (Exception e)
                        {
                            Logger.Default.ErrorFormat("TryHideNameAndNumberRect:{0}", e);
                            new ExceptionAnalyticsItem(e, "", false).UploadAsync();
                        }


                    }
                }

            }
            return old;
        }

        /// <summary>
        /// Compares ids with ObjectId's == operator and hashes with its GetHashCode;
        /// FindSelectedAndUnselected uses one shared instance to build its current-selection set.
        /// </summary>
        private sealed class ObjectIdComparer : IEqualityComparer<ObjectId>
        {
            public static readonly ObjectIdComparer Instance = new ObjectIdComparer();

            public bool Equals(ObjectId x, ObjectId y)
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
