/*
 * Implements the interactive drawing operations behind IJigger: dragging out a rectangle and
 * inserting a frame block reference on the "tormetro" layer, picking a window either in UCS or in
 * a frame's local coordinates, and picking an entity to read an attribute tag or a layer name.
 * Insertion flows from DragRectangle through GetLayerID and AppendMyFrame. AppendMyFrame gets a
 * reusable block definition from GetBlockID, creates a rotated reference, tags it with
 * extension-dictionary records via AddFrameMarker and converts the result with ToYCTRect. The
 * picking methods recurse into nested block references. A shared list holds the chain of enclosing
 * references, and the picked point is tested against each candidate's extents. Each public method
 * locks the active document and runs its own transaction, which it commits in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GrxCAD.Runtime;
using GrxCAD.ApplicationServices;
using GrxCAD.DatabaseServices;
using GrxCAD.GraphicsInterface;
using GrxCAD.EditorInput;
using GrxCAD.Geometry;
using GrxCAD.Colors;

using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Utility;
using ResultBuffer = GrxCAD.DatabaseServices.ResultBuffer;
using Exception = System.Exception;
using System.Drawing;
using System.IO;
using Welnolia.Tormetro.Core.Analytics;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// Stateless apart from the static frame colour, so instances are interchangeable. All database
    /// work happens inside transactions opened by the public methods or passed in by the caller.
    /// </summary>
    internal class Jigger : IJigger
    {
        /// <summary>
        /// Colour given to the "tormetro" layer when GetLayerID has to create it. Because the field
        /// is static, every instance and the static helpers share the value most recently read from
        /// DwgHelper.FrameColor.
        /// </summary>
        private static System.Drawing.Color _frameColor = DwgHelper.FrameColor;

        public Jigger()
        {
            // Re-reads the colour on each construction, so the static field reflects
            // DwgHelper.FrameColor as it was when the latest Jigger was created.
            _frameColor = DwgHelper.FrameColor;
        }

        #region IJigger 成员

        /// <summary>
        /// 每次触发本方法，即绘制一次新的图幅
        /// CMD = YCTINSERT
        /// </summary>
        public JiggerStatus DragRectangle(Point3D startPt, double width, double height, Rotation rotation
    , double scale, Frame frame, out Welnolia.Tormetro.Core.Geometry.Rectangle rect)
        {
            // rect is only set after a successful drag and frame insertion, so it stays null on
            // cancel or error.
            rect = null;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // The document lock is held for the whole drag and transaction because the method
            // writes to the database.
            using (doc.LockDocument())
            {
                Editor ed = doc.Editor;
                Database db = doc.Database;

                Point3d pOrigin = new Point3d(startPt.X, startPt.Y, startPt.Z);

                // The jig rectangle takes the on-screen size, while AppendMyFrame still gets the
                // unswapped width and height. The block definition is always drawn upright, and
                // the reference's rotation turns it to match the dragged shape.
                double w = width, h = height;
                //自定义的图幅 需要在横图时宽高互换 （横的时候长边为 高） 
                if (rotation == Rotation.Rotate90 || rotation == Rotation.Rotate270)
                {
                    // Example: width 297, height 210, Rotate90 gives a jig of w=210, h=297. The
                    // dragged rectangle is tall, which matches the 297 by 210 definition once
                    // turned a quarter turn.
                    w = height;
                    h = width;
                }

                // 初始化自定义jig类
                RectJigger myJigger = new RectJigger(pOrigin, w, h);

                // Runs the interactive jig. RectJigger owns the preview entity in myJigger.Rect,
                // and that entity is read afterwards for its extents and vertices.
                PromptResult pr = ed.Drag(myJigger);
                //拖动成功完成
                try
                {
                    if (pr.Status == PromptStatus.OK)
                    {
                        // The frame goes into whichever space the user is working in, as reported
                        // by DwgHelper.InModelSpace.
                        string modelName = DwgHelper.InModelSpace() ? BlockTableRecord.ModelSpace : BlockTableRecord.PaperSpace;

                        using (Transaction trans = db.TransactionManager.StartTransaction())
                        {
                            try
                            {
                                // Both tables are opened for write with openErased and
                                // forceOpenOnLockedLayer set, so the append works even when the
                                // target layer is locked.
                                using (BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId
                                                    , OpenMode.ForWrite, true, true))
                                using (BlockTableRecord btr = (BlockTableRecord)trans.GetObject(bt[modelName],
                                    OpenMode.ForWrite, true, true))
                                {
                                    // Creates the "tormetro" layer on first use, so the block
                                    // reference below always has a valid layer to sit on.
                                    ObjectId tormetroLayerID = GetLayerID(db.LayerTableId, trans);
                                    using (LayerTableRecord layer = trans.GetObject(tormetroLayerID, OpenMode.ForWrite, true, true) as LayerTableRecord)
                                    {
                                        // A frozen layer would hide the newly inserted frame, so
                                        // it is thawed before inserting.
                                        if (layer.IsFrozen)
                                        {
                                            layer.IsFrozen = false;
                                        }

                                        // The dragged rectangle's extents become the
                                        // LeftBottom/RightTop bounds. AppendMyFrame uses them to
                                        // pick the insertion corner for the given rotation.
                                        var bounds = myJigger.Rect.TryGetExtent(trans).Value;
                                        AppendMyFrame(db, bt, btr, tormetroLayerID, myJigger.Rect
                                            , new Welnolia.Tormetro.Core.Geometry.Rectangle
                                            {
                                                LeftBottom = GeometryConverter.ToYCTPoint(bounds.MinPoint),
                                                RightTop = GeometryConverter.ToYCTPoint(bounds.MaxPoint),
                                            }, frame, width, height, rotation, scale, true, trans, out rect);
                                        // The preview entity is never added to the database, so it
                                        // is disposed here once its geometry has been read. The
                                        // outer finally disposes it again on every other path.
                                        myJigger.Rect?.Dispose();
                                    }
                                }
                            }
                            finally
                            {
                                // Commit runs in finally, so any work done before an exception is
                                // still committed while the exception propagates to the caller.
                                trans.Commit();
                            }
                        }
                        return JiggerStatus.OK;
                    }
                    else if (pr.Status == PromptStatus.Cancel)
                    {
                        return JiggerStatus.Cancel;
                    }
                    else
                    {
                        // Any status other than OK or Cancel, such as a keyword or null input, is
                        // logged and reported as an error rather than a cancel.
                        Logger.Default.ErrorFormat("Jigger status: {0}", pr.Status);
                        return JiggerStatus.Error;
                    }
                }
                finally
                {
                    myJigger.Rect?.Dispose();
                    // Forces a redraw so the jig preview disappears and the new frame shows
                    // immediately.
                    ed.UpdateScreen();
                }
            }
        }

        public bool SelectWindow(string name, Welnolia.Tormetro.Core.Geometry.FrameGeometry geometry, out Welnolia.Tormetro.Core.Geometry.Rectangle rect)
        {
            // Without frame geometry the window is picked in plain UCS/world coordinates by the
            // other overload.
            if (geometry == null)
            {
                return SelectWindow(name, out rect);
            }
            rect = null;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Editor ed = doc.Editor;
                // The frame-to-world matrix maps frame-local points into the drawing. Its inverse
                // is used below to bring the picked point back into frame-local space.
                var matrix = geometry.FrameToWorld();
                // ORTHOMODE is saved and cleared so the second window corner can move freely in
                // both axes; the finally block restores it.
                short origMode = (short)Application.GetSystemVariable("ORTHOMODE");
                WindowJigger myJigger = null;
                try
                {
                    Application.SetSystemVariable("ORTHOMODE", (short)0);
                    PromptPointResult ppr = ed.GetPoint(name + "区域起始点");
                    if (ppr.Status != PromptStatus.OK)
                    {
                        return false;
                    }
                    // GetPoint returns UCS coordinates, so the point is first moved to WCS before
                    // the inverse frame matrix is applied.
                    Point3d p1 = ppr.Value.TransformBy(ed.CurrentUserCoordinateSystem);
                    var startPoint = p1.TransformBy(matrix.Inverse());
                    // Z is dropped so the window lies in the frame's local XY plane. WindowJigger
                    // also gets the matrix, so it can draw the preview in world space.
                    myJigger = new WindowJigger(new Point3d(startPoint.X, startPoint.Y, 0), matrix);
                    PromptResult pr = ed.Drag(myJigger);
                    if (pr.Status != PromptStatus.OK)
                    {
                        return false;
                    }

                    // The result is in frame-local coordinates, not world coordinates, unlike the
                    // UCS overload.
                    rect = myJigger.LocalBounds;

                    return true;
                }
                finally
                {
                    // The nested finally restores ORTHOMODE even if disposing the preview entity
                    // throws.
                    try
                    {
                        myJigger?.Rect.Dispose();
                    }
                    finally {
                        Application.SetSystemVariable("ORTHOMODE", origMode);
                    }
                }
            }
        }

        public bool SelectWindow(string name, out Welnolia.Tormetro.Core.Geometry.Rectangle rect)
        {
            rect = null;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Editor ed = doc.Editor;
                Database db = doc.Database;

                short origMode = (short)Application.GetSystemVariable("ORTHOMODE");

                // ORTHOMODE is changed only when it was on, and restored only in that case, so a
                // value that was already 0 is never written.
                if (origMode != 0)
                {
                    Application.SetSystemVariable("ORTHOMODE", (short)0);
                }
                try
                {
                    PromptPointResult ppr = ed.GetPoint(name + "区域起始点");
                    if (ppr.Status != PromptStatus.OK)
                    {
                        return false;
                    }
                    Point3d p1 = ppr.Value.TransformBy(ed.CurrentUserCoordinateSystem);
                    // No frame matrix here; the zero arguments give the jig a start point only,
                    // and the opposite corner comes from the drag.
                    WindowJigger myJigger = new WindowJigger(new Point3d(p1.X, p1.Y, p1.Z), 0, 0);
                    PromptResult pr = ed.Drag(myJigger);
                    if (pr.Status == PromptStatus.OK)
                    {
                        using (Transaction trans = db.TransactionManager.StartTransaction())
                        {
                            try
                            {
                                // The extents serve only as a fallback. ToYCTRect prefers the
                                // polyline's own corner vertices when the preview entity is a
                                // Polyline.
                                Extents3d polyRectExt = myJigger.Rect.TryGetExtent(trans).Value;

                                rect = ToYCTRect(trans, myJigger.Rect, new Welnolia.Tormetro.Core.Geometry.Rectangle()
                                {
                                    LeftBottom = GeometryConverter.ToYCTPoint(polyRectExt.MinPoint),
                                    RightTop = GeometryConverter.ToYCTPoint(polyRectExt.MaxPoint),
                                });
                                myJigger.Rect?.Dispose();
                                return true;
                            }
                            finally
                            {
                                trans.Commit();
                            }
                        }

                    }
                    // Reached when the drag did not return OK; the preview entity is released and
                    // no rectangle is produced.
                    myJigger.Rect?.Dispose();
                    return false;
                }
                finally
                {
                    if (origMode != 0)
                    {
                        Application.SetSystemVariable("ORTHOMODE", origMode);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when the pick itself fails or is cancelled. Once an entity is picked
        /// the result is true, even if attName ends up empty because nothing matched.
        /// </summary>
        public bool SelectAtt(string name, ref string attName)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Editor ed = doc.Editor;
                PromptEntityOptions peo = new PromptEntityOptions("请选择" + name);
                PromptEntityResult per = ed.GetEntity(peo);
                if (per.Status != PromptStatus.OK)
                    return false;

                ObjectId EntId = per.ObjectId;

                using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        DBObject obj = trans.GetObject(EntId, OpenMode.ForRead, true, true);

                        // An attribute definition picked directly gives its tag. A block reference
                        // is searched at the picked point, and any other entity clears the name.
                        if (obj is AttributeDefinition)
                            attName = (obj as AttributeDefinition).Tag;
                        else if (obj is BlockReference)
                        {
                            string tag;
                            // The search starts with an empty chain of enclosing references; the
                            // recursive overload fills and empties it as it descends.
                            SelectAtt(obj as BlockReference, new List<BlockReference>(), trans, per.PickedPoint, out tag);
                            attName = tag;
                        }
                        else
                            attName = string.Empty;
                    }
                    finally {
                        // Nothing is modified; committing simply ends the read-only transaction.
                        trans.Commit();
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Searches a block reference for the visible attribute under pickedPoint and returns the
        /// first hit. The reference's own attribute references are tried first, then the entities
        /// of its definition. Nested block references whose extents contain the point are searched
        /// recursively. blockReferences is the chain from the outermost picked reference down to
        /// the current one. It is passed to DwgHelper.GetLocalExtents with each extent before the
        /// point test.
        /// </summary>
        private bool SelectAtt(BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, Point3d pickedPoint, out string tag)
        {
            tag = string.Empty;
            string tagTmp = string.Empty;
            // Attribute references carry the instance's actual position, so they are checked
            // before falling back to the definition's contents.
            if (SelectAttInAttributeCollection(blockRef, blockReferences, trans, pickedPoint, out tagTmp))
            {
                tag = tagTmp;
                return true;
            }
            using (BlockTableRecord btr = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                // The current reference joins the chain only while its definition is scanned. The
                // finally block removes it, so siblings and callers see the chain unchanged.
                blockReferences.Add(blockRef);
                try
                {
                    foreach (ObjectId id in btr)
                    {
                        try
                        {
                            using (DBObject obj = trans.GetObject(id, OpenMode.ForRead, true, true))
                            {
                                Extents3d? extents = null;
                                if (obj is AttributeDefinition)
                                {
                                    // Invisible definitions are skipped. A visible one counts only
                                    // if the reference has a matching visible attribute reference,
                                    // and that reference's extents are what get tested.
                                    var attDef = obj as AttributeDefinition;
                                    if (!attDef.Visible)
                                        continue;
                                    if (FindAttributeTag(obj as AttributeDefinition, blockRef.AttributeCollection, trans, out tagTmp, out extents))
                                    {
                                        goto InFrameCheck;
                                    }
                                }
                                else if (obj is BlockReference)
                                {
                                    extents = (obj as BlockReference).TryGetExtent(trans);
                                    if (extents != null && extents.HasValue)
                                    {
                                        var actualBounds = DwgHelper.GetLocalExtents(extents.Value, blockReferences, false);
                                        var min = actualBounds.MinPoint;
                                        var max = actualBounds.MaxPoint;
                                        // Corners are re-ordered with Min/Max so pt1 is always the
                                        // lower-left. The extents are then valid even if the
                                        // converted bounds come back with swapped coordinates.
                                        Point3d pt1 = new Point3d(Math.Min(min.X, max.X), Math.Min(min.Y, max.Y), 0);
                                        Point3d pt2 = new Point3d(Math.Max(min.X, max.X), Math.Max(min.Y, max.Y), 0);
                                        // The picked point is passed as both window corners, which
                                        // makes this a point-in-extents test. The recursion only
                                        // descends into nested blocks that contain the pick.
                                        if (DwgDatabase.InWindow(new Extents3d(pt1, pt2), pickedPoint, pickedPoint)
                                            && SelectAtt(obj as BlockReference, blockReferences, trans, pickedPoint, out tagTmp))
                                        {
                                            tag = tagTmp;
                                            return true;
                                        }
                                    }
                                }

                                // Entities that are neither a matched attribute nor a containing
                                // block reach this continue and are never point-tested.
                                continue;
                            InFrameCheck:
                                if (extents == null || !extents.HasValue)
                                {
                                    continue;
                                }
                                // The last argument tells GetLocalExtents whether the extents
                                // belong to an attribute, here true only for definitions matched
                                // through their attribute references.
                                if (DwgDatabase.InWindow(DwgHelper.GetLocalExtents(extents.Value, blockReferences,
                                        obj is AttributeDefinition), pickedPoint, pickedPoint))
                                {
                                    tag = tagTmp;
                                    return true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one entity is logged and reported, then skipped, so a
                            // single unreadable entity does not abort the whole search.
                            Logger.Default.Error("SelectAtt", ex);
                            new ExceptionAnalyticsItem(ex).UploadAsync();
                            continue;
                        }
                    }
                }
                finally
                {
                    blockReferences.Remove(blockRef);
                }
            }
            return false;
        }

        private bool SelectAttInAttributeCollection(BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, Point3d pickedPoint, out string tag)
        {
            tag = string.Empty;
            // A reference without attributes has nothing to check, so the definition scan in the
            // caller handles it.
            if (blockRef.AttributeCollection == null || blockRef.AttributeCollection.Count < 1)
            {
                return false;
            }
            string tagTmp = string.Empty;
            // The reference is added before its attribute extents are converted, because those
            // extents must be resolved through the reference itself as well.
            blockReferences.Add(blockRef);
            try
            {
                foreach (ObjectId attId in blockRef.AttributeCollection)
                {
                    using (var attRef = trans.GetObject(attId, OpenMode.ForRead, true, true) as AttributeReference)
                    {
                        if (attRef == null || !attRef.Visible)
                        {
                            continue;
                        }

                        // The tag is only returned when the extent test below succeeds; tagTmp is
                        // otherwise overwritten by the next attribute.
                        tagTmp = attRef.Tag;
                        Extents3d? extents = attRef.TryGetExtent(trans);
                        if (extents == null || !extents.HasValue)
                        {
                            continue;
                        }
                        if (DwgDatabase.InWindow(DwgHelper.GetLocalExtents(extents.Value, blockReferences, true), pickedPoint, pickedPoint))
                        {
                            tag = tagTmp;
                            return true;
                        }
                    }
                }
                return false;
            }
            finally
            {
                blockReferences.Remove(blockRef);
            }
        }

        /// <summary>
        /// Links an attribute definition to the instance's data by finding the first visible
        /// attribute reference with the same tag. bounds may still be null when that reference has
        /// no extents, and the caller treats that as a miss. An empty collection gives false with
        /// an empty tag.
        /// </summary>
        private bool FindAttributeTag(AttributeDefinition attDef, AttributeCollection attrList, Transaction tr
            , out string tag, out Extents3d? bounds)
        {
            foreach (ObjectId obj in attrList)
            {
                using (var ent = tr.GetObject(obj, OpenMode.ForRead, true, true) as AttributeReference)
                {
                    if (ent != null && ent.Tag == attDef.Tag && ent.Visible)
                    {
                        tag = ent.Tag;
                        bounds = ent.TryGetExtent(tr);
                        return true;
                    }
                }
            }
            bounds = null;
            tag = string.Empty;
            return false;
        }

        public bool SelectTextLayer(string name, ref string layerName)
        {
            // The ref value passed in is discarded; layerName is empty unless a supported text
            // entity is found.
            layerName = string.Empty;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Editor ed = doc.Editor;
                PromptEntityOptions peo = new PromptEntityOptions("请选择" + name);
                PromptEntityResult per = ed.GetEntity(peo);
                if (per.Status != PromptStatus.OK)
                    return false;

                ObjectId EntId = per.ObjectId;
                using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        DBObject obj = trans.GetObject(EntId, OpenMode.ForRead, true, true);

                        if (obj is AttributeDefinition)
                            layerName = (obj as AttributeDefinition).Layer;
                        else if (obj is DBText)
                            layerName = (obj as DBText).Layer;
                        else if (obj is MText)
                            layerName = (obj as MText).Layer;
                        else if (obj is BlockReference)
                        {
                            string layerTmp;
                            SelectTextLayer(obj as BlockReference, new List<BlockReference>(), trans, per.PickedPoint, out layerTmp);
                            layerName = layerTmp;
                        }
                        else if (obj.GetType().FullName.Equals("GrxCAD.DatabaseServices.ImpEntity") || TCHHelper.IsNativeMutiText(obj))
                        {
                            var ent = obj as Entity;
                            string text;
                            Point3d position;
                            Point3d limits;
                            if (TCHHelper.TryGetText(obj, out text, out position, out limits))
                            {
                                layerName = ent.Layer;
                            }
                        }
                        else
                            layerName = string.Empty;
                    }
                    finally {
                        trans.Commit();
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Same descent as the attribute search, but it looks for any visible text entity under
        /// pickedPoint and returns that entity's layer. Attribute definitions count only through a
        /// matching visible attribute reference; DBText and MText use their own extents. Nested
        /// block references are searched recursively when their extents contain the point. Unlike
        /// the attribute search, there is no separate pass over the reference's attribute
        /// references.
        /// </summary>
        private bool SelectTextLayer(BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, Point3d pickedPoint, out string layerName)
        {
            layerName = string.Empty;
            using (BlockTableRecord btr = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                blockReferences.Add(blockRef);
                // Becomes true once TryGetText reports a leader. From then on, ImpEntity objects
                // in this definition are skipped by type name, while objects TCHHelper recognises
                // as native multi-line text are still checked.
                var findMText = false;
                try
                {
                    foreach (ObjectId id in btr)
                    {
                        try
                        {
                            using (DBObject obj = trans.GetObject(id, OpenMode.ForRead, true, true))
                            {
                                // Non-entity records have no layer or extents, so they are skipped
                                // before any type checks.
                                if (!(obj is Entity))
                                {
                                    continue;
                                }
                                Extents3d? extents = null;
                                if (obj is AttributeDefinition)
                                {
                                    var attDef = obj as AttributeDefinition;
                                    if (!attDef.Visible)
                                    {
                                        continue;
                                    }
                                    string tmp;
                                    if (FindAttributeTag(attDef, blockRef.AttributeCollection, trans, out tmp, out extents))
                                    {
                                        goto InFrameCheck;
                                    }
                                }
                                else if (obj is DBText)
                                {
                                    var dbText = obj as DBText;
                                    if (!dbText.Visible)
                                    {
                                        continue;
                                    }
                                    extents = DwgDatabase.TryGetExtent(dbText);
                                }
                                else if (obj is MText)
                                {
                                    var txt = obj as MText;
                                    if (!txt.Visible)
                                    {
                                        continue;
                                    }
                                    extents = DwgDatabase.TryGetExtent(txt);

                                }
                                else if (obj is BlockReference)
                                {
                                    extents = (obj as BlockReference).TryGetExtent(trans);
                                    if (extents != null && extents.HasValue)
                                    {
                                        var actualBounds = DwgHelper.GetLocalExtents(extents.Value, blockReferences, obj is AttributeDefinition);
                                        var min = actualBounds.MinPoint;
                                        var max = actualBounds.MaxPoint;
                                        Point3d pt1 = new Point3d(Math.Min(min.X, max.X), Math.Min(min.Y, max.Y), 0);
                                        Point3d pt2 = new Point3d(Math.Max(min.X, max.X), Math.Max(min.Y, max.Y), 0);
                                        if (DwgDatabase.InWindow(new Extents3d(pt1, pt2), pickedPoint, pickedPoint)
                                            && SelectTextLayer(obj as BlockReference, blockReferences, trans, pickedPoint, out layerName))
                                        {
                                            return true;
                                        }
                                    }
                                    // Whether or not the nested block contained the point, its own
                                    // extents are never used for a hit; only text inside it can
                                    // match.
                                    continue;
                                }
                                else if ((!findMText && obj.GetType().FullName.Equals("GrxCAD.DatabaseServices.ImpEntity")) || TCHHelper.IsNativeMutiText(obj))
                                {
                                    var ent = obj as Entity;
                                    if (!ent.Visible)
                                    {
                                        continue;
                                    }
                                    string text;
                                    Point3d position;
                                    Point3d limits;
                                    bool isLeader;
                                    var hasText = TCHHelper.TryGetText(obj, out text, out position, out limits, out isLeader);
                                    findMText |= isLeader;
                                    if (hasText)
                                    {
                                        extents = ent.TryGetExtent(trans);
                                        goto InFrameCheck;
                                    }
                                }
                                continue;
                            InFrameCheck:
                                if (extents == null || !extents.HasValue)
                                {
                                    continue;
                                }
                                if (DwgDatabase.InWindow(DwgHelper.GetLocalExtents(extents.Value, blockReferences,
                                        obj is AttributeDefinition), pickedPoint, pickedPoint))
                                {
                                    // For an attribute definition this is the definition's layer,
                                    // not the layer of the matching attribute reference.
                                    layerName = (obj as Entity).Layer;
                                    return true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors on a single entity are logged and reported, and the scan
                            // continues with the next entity.
                            Logger.Default.Error("SelectLayer", ex);
                            new ExceptionAnalyticsItem(ex).UploadAsync();
                            continue;
                        }
                    }
                }
                finally
                {
                    blockReferences.Remove(blockRef);
                }
            }
            return false;
        }


        public bool SelectFrameLayer(string name, ref string layerName)
        {
            layerName = string.Empty;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Editor ed = doc.Editor;
                PromptEntityOptions peo = new PromptEntityOptions("请选择" + name);
                // Frames may sit on a locked layer, so picking from locked layers is allowed here.
                peo.AllowObjectOnLockedLayer = true;
                PromptEntityResult per = ed.GetEntity(peo);
                if (per.Status != PromptStatus.OK)
                    return false;

                ObjectId EntId = per.ObjectId;
                using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        DBObject obj = trans.GetObject(EntId, OpenMode.ForRead, true, true);
                        // Any picked entity gives its layer directly; block references are not
                        // searched inside.
                        if (obj is Entity)
                            layerName = (obj as Entity).Layer;
                    }
                    finally {
                        trans.Commit();
                    }
                }
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Inserts one frame: obtains or creates the block definition for these sizes and scale,
        /// then places a reference on the given layer. The reference's insertion corner and
        /// rotation make it fill bounds, and the frame's parameters are recorded on it. rect is the
        /// dragged rectangle from rectEntity's vertices, or bounds when rectEntity is not a
        /// polyline. The caller must pass tables already opened for write in the same transaction
        /// tr.
        /// </summary>
        public static BlockReference AppendMyFrame(Database db, BlockTable blockTable
            , //已打开的块表对象
            BlockTableRecord btr, //已打开的块表记录对象        
            ObjectId layerID, //图层ID
            Entity rectEntity,
            Welnolia.Tormetro.Core.Geometry.Rectangle bounds,
            Frame frame,
            double width,
            double height,
            Rotation rotation,
            double scale,
            bool isStardandFrame,
            Transaction tr,
            out Welnolia.Tormetro.Core.Geometry.Rectangle rect,
            bool manual = false)
        {
            var blockID = GetBlockID(db, layerID, tr, width, height, scale, frame, manual);
            BlockReference blockRef = new BlockReference(
                ComputeBlockPosition(bounds, rotation), blockID);
            blockRef.LayerId = layerID;

            // The enum's integer value times a quarter turn: a value of 1 gives π/2 radians, that
            // is 90 degrees.
            blockRef.Rotation = (int)rotation * Math.PI / 2.0;

            // 将新的块插入对象添加到模型空间中以使它可见
            btr.AppendEntity(blockRef);

            // 更新数据库
            tr.AddNewlyCreatedDBObject(blockRef, true);

            // Runs after the reference is appended and registered with the transaction, since it
            // creates an extension dictionary on the reference.
            AddFrameMarker(frame.ID, width, height, scale, manual, isStardandFrame, blockRef, tr);

            rect = ToYCTRect(tr, rectEntity, bounds);
            return blockRef;
        }

        /// <summary>
        /// Chooses the corner of bounds where the definition's origin must go so the rotated
        /// rectangle covers bounds. Example: width 297, height 210, Rotate90, bounds
        /// (0,0)-(210,297). Turning the 0..297 by 0..210 definition a quarter turn
        /// counter-clockwise spans x from -210 to 0 and y from 0 to 297. Inserting at (210,0)
        /// therefore lands it exactly on bounds.
        /// </summary>
        static GrxCAD.Geometry.Point3d ComputeBlockPosition(Welnolia.Tormetro.Core.Geometry.Rectangle bounds, Rotation rotation)
        {
            switch (rotation)
            {
                case Rotation.Rotate0: return GeometryConverter.ToACPoint(bounds.LeftBottom);
                case Rotation.Rotate90: return new GrxCAD.Geometry.Point3d(bounds.RightTop.X, bounds.LeftBottom.Y, 0);
                case Rotation.Rotate180: return GeometryConverter.ToACPoint(bounds.RightTop);
                case Rotation.Rotate270: return new GrxCAD.Geometry.Point3d(bounds.LeftBottom.X, bounds.RightTop.Y, 0);
                default: return GeometryConverter.ToACPoint(bounds.LeftBottom);

            }
        }

        /// <summary>
        /// 开启并获取“易出图”图层ID,如果不存在则创建。
        /// </summary>
        /// <param name="layerTableID">图层表的ID。</param>
        /// <param name="tr">“易出图”图层所在的事务。</param>
        /// <returns>ObjectID</returns>
        public static ObjectId GetLayerID(ObjectId layerTableID, Transaction tr)
        {
            ObjectId tormetroLayerID;
            using (LayerTable layerTable = tr.GetObject(layerTableID, OpenMode.ForWrite, true, true) as LayerTable)
            {
                // An existing layer is returned as is, keeping its colour and plot setting; only a
                // newly created layer gets the frame colour.
                if (layerTable.Has("tormetro"))
                {
                    tormetroLayerID = layerTable["tormetro"];
                }
                else
                {
                    LayerTableRecord newLayer = new LayerTableRecord();
                    newLayer.Name = "tormetro";
                    newLayer.Color = GrxCAD.Colors.Color.FromColor(_frameColor);
                    // The layer is non-plottable, so frames on it show on screen but are left out
                    // of plots.
                    newLayer.IsPlottable = false;

                    layerTable.Add(newLayer);
                    tr.AddNewlyCreatedDBObject(newLayer, true);
                    tormetroLayerID = newLayer.Id;
                }
            }
            return tormetroLayerID;
        }

        static ObjectId GetBlockID(Database db, ObjectId layerId, GrxCAD.DatabaseServices.Transaction tr
            , double width, double height, double scale, Frame frame, bool manual = false)
        {
            // Thaws, unlocks, unhides and turns on the layer before the definition is reused or
            // built, so the frame is visible.
            openTormetroLayer(layerId, tr);
            // The name encodes the frame's measured size, the requested width and height, the
            // scale and the frame ID. Identical parameters therefore share one definition, and any
            // difference creates a new one.
            string blockName = string.Format("yct-{0}-{1}-{2}-{3}-{4}-{5}",
                                             frame.Measurement.Width, frame.Measurement.Height,
                                             width, height, scale, frame.ID);
            ObjectId blockID;
            using (BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForWrite, true, true) as BlockTable)
            {
                // 如果“图框”块表记录不存在则创建
                if (bt.Has(blockName))
                {
                    var btrId = bt[blockName];
                    // A reusable definition is first normalised to colour 7 and returned. If
                    // validation fails, control falls through to the block below and a new
                    // definition is created.
                    if (validBlockTableRecord(tr, btrId, ref blockName))
                    {
                        NormalizeFrameDisplay(tr, btrId);
                        return btrId;
                    }
                }
                {
                    BlockTableRecord btr = new BlockTableRecord();
                    btr.Name = blockName;
                    blockID = bt.Add(btr);
                    tr.AddNewlyCreatedDBObject(btr, true);

                    Polyline pline = new Polyline();
                    pline.LayerId = layerId;
                    pline.Closed = true;
                    // Vertices run (0,0), (0,h), (w,h), (w,0), so vertex 1 is the top-left corner
                    // used to place the label. Vertices 0 and 2 are opposite corners, which is
                    // what ToYCTRect relies on.
                    pline.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
                    pline.AddVertexAt(1, new Point2d(0, height), 0, 0, 0);
                    pline.AddVertexAt(2, new Point2d(width, height), 0, 0, 0);
                    pline.AddVertexAt(3, new Point2d(width, 0), 0, 0, 0);
                    pline.ColorIndex = 7;//白色

                    
                    btr.AppendEntity(pline);
                    tr.AddNewlyCreatedDBObject(pline, true);

                    // The size-and-scale label is added only when the setting is on at creation
                    // time. A reused definition keeps whatever label it was built with.
                    if (YCTSettings.Instance.ShowFrameSizeAndScale)
                    {
                        var frameText = CreateFrameText(tr, db, pline, frame, scale);
                        frameText.LayerId = layerId;
                        btr.AppendEntity(frameText);
                        tr.AddNewlyCreatedDBObject(frameText, true);
                    }
                }
            }
            return blockID;
        }

        /// <summary>
        /// 将图幅块定义中 tormetro 图层上的图框线和文字统一设为索引色 7。
        /// </summary>
        internal static void NormalizeFrameDisplay(Transaction tr, ObjectId definitionId)
        {
            BlockTableRecord defRec = (BlockTableRecord)tr.GetObject(definitionId, OpenMode.ForRead);
            // Only definitions built by GetBlockID, whose names start with "yct-", are touched.
            if (!defRec.Name.StartsWith("yct-", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            foreach (ObjectId entId in defRec)
            {
                Entity ent = tr.GetObject(entId, OpenMode.ForRead) as Entity;
                if (ent is Polyline || ent is DBText)
                {
                    // An entity is opened for write only when its colour is not already ACI 7, so
                    // definitions that are already correct are left unmodified.
                    if ("tormetro".Equals(ent.Layer, StringComparison.OrdinalIgnoreCase)
                        && (ent.Color.ColorMethod != ColorMethod.ByAci || ent.ColorIndex != 7))
                    {
                        var w = (Entity)tr.GetObject(entId, OpenMode.ForWrite, false, true);
                        w.ColorIndex = 7;
                    }
                }
            }
        }

        static void openTormetroLayer(ObjectId layerId, Transaction tr)
        {
            // Each layer flag is reset in its own try block, so a failure on one is logged and the
            // others are still attempted. The outer catch keeps a failure to open the layer from
            // stopping the insert.
            try
            {
                using (LayerTableRecord layer = tr.GetObject(layerId, OpenMode.ForWrite, true, true) as LayerTableRecord)
                {
                    try
                    {
                        if (layer.IsFrozen)
                            layer.IsFrozen = false;
                    }
                    catch (Exception ex)
                    {
                        Logger.Default.Error("openTormetroLayer IsFrozen error", ex);
                    }
                    try
                    {
                        if (layer.IsLocked)
                            layer.IsLocked = false;
                    }
                    catch (Exception ex)
                    {
                        Logger.Default.Error("openTormetroLayer IsLocked error", ex);
                    }

                    try
                    {
                        if (layer.IsHidden)
                            layer.IsHidden = false;
                    }
                    catch (Exception ex)
                    {
                        Logger.Default.Error("openTormetroLayer IsHidden error", ex);
                    }
                    try
                    {
                        if (layer.IsOff)
                            layer.IsOff = false;
                    }
                    catch (Exception ex)
                    {
                        Logger.Default.Error("openTormetroLayer IsOff error", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("openTormetroLayer", ex);
            }
        }

        static bool validBlockTableRecord(Transaction tr, ObjectId blockTableRecordId, ref string name)
        {
            try
            {
                // Returns false for an erased record, and the caller then builds a new definition.
                using (BlockTableRecord btr = tr.GetObject(blockTableRecordId, OpenMode.ForWrite, true, true) as BlockTableRecord)
                {
                    return !btr.IsErased;
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("validBlockTableRecord error", ex);
                // If opening the record throws, a timestamp suffix in the form -yyyyMMddHHmmss is
                // added to the name. The new definition is then added under a name different from
                // the existing entry.
                name = name + "-" + DateTime.Now.ToString("yyyyMMddHHmmss");
                return false;
            }
        }

        static DBText CreateFrameText(Transaction tr, Database db, Polyline framePoly, Frame frame, double scale)
        {
            DBText frameText = new DBText();
            // Example: scale 100 gives the label "<DisplayName> 1:100", text height 3000, placed
            // 2000 units above the frame's top-left vertex.
            frameText.TextString = string.Format("{0} 1:{1}", frame.DisplayName, scale);
            frameText.Height = 30 * scale;
            // The colour is copied from the frame polyline, which is set to ACI 7.
            frameText.Color = framePoly.Color;
            try
            {
                frameText.TextStyleId = GetTextStyle(tr, db, frameText.Height, scale);
            }
            catch (Exception e)
            {
                GcadHelper.WriteInfoMessage("设置字体样式失败，图幅名称可能不会显示，请手动设置字体样式后再插入图幅");
                Logger.Default.ErrorFormat("set textstyle error:{0}", e);
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
            var pt2 = framePoly.GetPoint3dAt(1);
            frameText.Position = new GrxCAD.Geometry.Point3d(pt2.X, pt2.Y + 20 * scale, pt2.Z);
            return frameText;
        }

        private static ObjectId GetTextStyle(Transaction trans, Database db, double height, double xscale)
        {
            var textStyleTable = (TextStyleTable)trans.GetObject(db.TextStyleTableId, OpenMode.ForWrite, true, true);

            // Existing styles are tried in a fixed order of names; the first non-erased match
            // wins.
            ObjectId id = GetIdFromSymbolTable(trans, textStyleTable, "宋体");
            if (id == ObjectId.Null)
            {
                id = GetIdFromSymbolTable(trans, textStyleTable, "黑体");
            }
            if (id == ObjectId.Null)
            {
                id = GetIdFromSymbolTable(trans, textStyleTable, "ROMAND");
            }
            if (id == ObjectId.Null)
            {
                id = GetIdFromSymbolTable(trans, textStyleTable, "_ROMAND");
            }
            if (id == ObjectId.Null)
            {
                id = GetIdFromSymbolTable(trans, textStyleTable, "Arial");
            }
            if (id == ObjectId.Null)
            {
                // If none of the named styles exist, the first non-erased style in the table is
                // used.
                foreach (ObjectId textStyle in textStyleTable)
                {
                    if (textStyle != ObjectId.Null && !textStyle.IsErased)
                    {
                        id = textStyle;
                        break;
                    }
                }
            }
            if (id == ObjectId.Null)
            {
                string fontname = "Romand";
                string fn = @"c:\windows\font\roman.fon";
                string bigfn = @"c:\windows\font\roman.fon";
                // Only when the table yields nothing does it create a style from a font file on
                // disk. The roman file is preferred, with Arial regular and bold used when that
                // file is absent; the style gets the given height and width factor.
                if (!File.Exists(fn))
                {
                    fontname = "Arial";
                    fn = @"C:\Windows\Fonts\arial.ttf";
                    bigfn = @"C:\Windows\Fonts\arialbd.ttf";
                }
                if (File.Exists(fn))
                {
                    var tr = new TextStyleTableRecord();
                    tr.Name = fontname;
                    tr.FileName = fn;
                    tr.BigFontFileName = bigfn;
                    tr.TextSize = height;
                    tr.XScale = xscale;
                    textStyleTable.UpgradeOpen();
                    textStyleTable.Add(tr);
                    trans.AddNewlyCreatedDBObject(tr, true);
                    id = tr.ObjectId;
                }
            }
            if (id == ObjectId.Null)
            {
                // The database's current text style is the last resort, so the method always
                // returns some style ID.
                id = db.Textstyle;
            }
            return id;
        }

        private static ObjectId GetIdFromSymbolTable(Transaction trans, SymbolTable st, string key)
        {
            // Only a key the table reports as present is looked at. If the indexer returns an
            // erased entry, the other records are scanned for a non-erased one with the same name,
            // compared case-insensitively.
            if (st.Has(key))
            {
                var id = st[key];
                if (!id.IsErased)
                {
                    return id;
                }
                foreach (ObjectId stId in st)
                {
                    if (!stId.IsErased)
                    {
                        var str = (SymbolTableRecord)trans.GetObject(stId, OpenMode.ForRead, true, true);
                        if (str.Name != null && str.Name.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            return stId;
                        }
                    }
                }
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// 给块实体添加扩展字典记录，记录图幅ID、比例、宽高等信息
        /// </summary>
        private static void AddFrameMarker(decimal frameID, double width, double height, double scale, bool manual, bool isStardandFrame, Entity entity, Transaction tr)
        {
            // Six Xrecords are stored, each holding one text value. Numbers and booleans are
            // written with ToString, so they use the current culture's formatting. Assigning a key
            // that already exists in the dictionary replaces the previous entry.
            entity.CreateExtensionDictionary();
            using (DBDictionary extDict = tr.GetObject(entity.ExtensionDictionary, OpenMode.ForWrite, true, true) as DBDictionary)
            {
                Xrecord xRecordFrame = new Xrecord();
                ResultBuffer resBufFrame = new ResultBuffer();
                resBufFrame.Add(new TypedValue((int)DxfCode.Text, frameID.ToString()));
                xRecordFrame.Data = resBufFrame;
                extDict["YCT_FRAME"] = xRecordFrame;
                tr.AddNewlyCreatedDBObject(xRecordFrame, true);

                Xrecord xRecordScale = new Xrecord();
                ResultBuffer resBufScale = new ResultBuffer();
                resBufScale.Add(new TypedValue((int)DxfCode.Text, scale.ToString()));
                xRecordScale.Data = resBufScale;
                extDict["YCT_FRAME_SCALE"] = xRecordScale;
                tr.AddNewlyCreatedDBObject(xRecordScale, true);

                Xrecord xRecordWidth = new Xrecord();
                ResultBuffer resBufWidth = new ResultBuffer();
                resBufWidth.Add(new TypedValue((int)DxfCode.Text, width.ToString()));
                xRecordWidth.Data = resBufWidth;
                extDict["YCT_FRAME_WIDTH"] = xRecordWidth;
                tr.AddNewlyCreatedDBObject(xRecordWidth, true);

                Xrecord xRecordHeight = new Xrecord();
                ResultBuffer resBufHeight = new ResultBuffer();
                resBufHeight.Add(new TypedValue((int)DxfCode.Text, height.ToString()));
                xRecordHeight.Data = resBufHeight;
                // The key is spelled "YCT_FRAME_HEIGHR", and anything reading the height back must
                // use this exact key.
                extDict["YCT_FRAME_HEIGHR"] = xRecordHeight;
                tr.AddNewlyCreatedDBObject(xRecordHeight, true);

                Xrecord xRecordManual = new Xrecord();
                ResultBuffer resBufManual = new ResultBuffer();
                resBufManual.Add(new TypedValue((int)DxfCode.Text, manual.ToString()));
                xRecordManual.Data = resBufManual;
                extDict["YCT_FRAME_MANUAL"] = xRecordManual;
                tr.AddNewlyCreatedDBObject(xRecordManual, true);

                Xrecord xRecordIsStardand = new Xrecord();
                ResultBuffer resBufIsStardand = new ResultBuffer();
                resBufIsStardand.Add(new TypedValue((int)DxfCode.Text, isStardandFrame.ToString()));
                xRecordIsStardand.Data = resBufIsStardand;
                extDict["YCT_IS_STARDAND_FRAME"] = xRecordIsStardand;
                tr.AddNewlyCreatedDBObject(xRecordIsStardand, true);
            }
        }

        private static Welnolia.Tormetro.Core.Geometry.Rectangle ToYCTRect(Transaction tr, Entity rect, Welnolia.Tormetro.Core.Geometry.Rectangle bounds)
        {
            // For a polyline, vertices 0 and 2 are taken as opposite corners and re-ordered into
            // lower-left and upper-right with Z set to 0. Any other entity falls back to the
            // bounds passed in.
            Polyline pLine = rect as Polyline;
            if (pLine != null)
            {
                var minPoint = pLine.GetPoint3dAt(0);
                var maxPoint = pLine.GetPoint3dAt(2);
                return new Welnolia.Tormetro.Core.Geometry.Rectangle()
                {
                    LeftBottom = new Welnolia.Tormetro.Core.Geometry.Point3D(Math.Min(minPoint.X, maxPoint.X), Math.Min(minPoint.Y, maxPoint.Y), 0),
                    RightTop = new Welnolia.Tormetro.Core.Geometry.Point3D(Math.Max(minPoint.X, maxPoint.X), Math.Max(minPoint.Y, maxPoint.Y), 0),
                };
            }
            return bounds;
        }
    }
}
