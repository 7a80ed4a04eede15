/*
 * Runs the interactive AutoCAD steps for placing frames: it drags a frame rectangle and inserts it
 * as a block reference, drags selection windows, and picks attributes or layers from entities the
 * user clicks, including entities nested inside block references. Every public entry point locks
 * the active document, prompts through its Editor, and reads or writes inside one transaction that
 * is committed in a finally block. Frame insertion runs DragRectangle → AppendMyFrame →
 * GetLayerID/GetBlockID → AddFrameMarker → ToYCTRect. Reused block definitions get their colors
 * reset by NormalizeFrameDisplay. The nested pickers push each block reference they enter onto a
 * shared list and remove it on the way out, so the list always holds the current nesting path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Welnolia.Tormetro.DotNetPart;

using DrawingColor =  System.Drawing.Color;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common.Message;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// Has no instance state: each method takes the active document when it is called, and the only
    /// field is the static frame color shared with the static helpers.
    /// </summary>
    class Jigger : IJigger
    {
        public Jigger()
        {
            // Re-reads the frame color each time an instance is created, so a GetLayerID call
            // after construction uses the current DwgHelper value when it creates the layer.
            _frameColor = DwgHelper.FrameColor;
        }

        /// <summary>
        /// Static because GetLayerID is static; it is read only when the tormetro layer does not
        /// exist yet and is being created.
        /// </summary>
        private static DrawingColor _frameColor = DwgHelper.FrameColor;
        /// <summary>
        /// Lets the user drag a frame of the given size into place, then inserts it as a frame
        /// block in the current space; rect receives the placed rectangle only on OK. Returns OK,
        /// Cancel, or Error for any other prompt status.
        /// </summary>
        public JiggerStatus DragRectangle(Point3D startPt, double width, double height, Rotation rotation, double scale, Frame frame, out Rectangle rect)
        {
            rect = null;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            //锁定文档，以免用户试图在Acad绘图,以免发生异类
            using (DocumentLock docLock = doc.LockDocument())
            {
                Editor ed = doc.Editor;
                Database db = doc.Database;
                Point3d pt = new Point3d(startPt.X, startPt.Y, startPt.Z);
                var w = width;
                var h = height;
                // A quarter-turn rotation swaps the footprint the user drags. Example: width 420,
                // height 297 with Rotation.Right gives a jig 297 wide and 420 tall. The unswapped
                // width and height still go to AppendMyFrame, because the block is drawn at its
                // own size and then rotated.
                if (rotation == Rotation.Right || rotation == Rotation.Left)
                {
                    w = height;
                    h = width;
                }
                RectJigger jig = new RectJigger(pt, w, h);
                // Blocks until the user accepts or cancels the drag; jig.Rect holds the final
                // dragged entity that both the extents and ToYCTRect rely on.
                PromptResult pr = ed.Drag(jig);
                try
                {
                    if (pr.Status == PromptStatus.OK)
                    {
                        // The frame goes into whichever space DwgHelper reports as current, so a
                        // frame dragged in a layout lands in paper space.
                        string sName = DwgHelper.InModelSpace() ? BlockTableRecord.ModelSpace : BlockTableRecord.PaperSpace;
                        using (Transaction trans = db.TransactionManager.StartTransaction())
                        {
                            try
                            {
                                //获取块表
                                using (BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForWrite, true, true) as BlockTable)
                                {
                                    using (BlockTableRecord btr = trans.GetObject(bt[sName], OpenMode.ForWrite, true, true) as BlockTableRecord)
                                    {
                                        // Looked up or created before the block is built, so the
                                        // block reference, its outline and its text all share the
                                        // tormetro layer.
                                        var layerID = GetLayerID(db.LayerTableId, trans);
                                        // .Value throws if no extents can be computed; the
                                        // exception leaves through the finally blocks, so the
                                        // transaction still commits and the jig entity is still
                                        // disposed.
                                        var bounds = jig.Rect.TryGetExtent(trans).Value;
                                        // Passes isStardandFrame = true and manual = true, so the
                                        // markers written on the new reference record a standard
                                        // frame placed by dragging.
                                        AppendMyFrame(db,bt,btr, layerID, jig.Rect, new Rectangle { LeftBottom = GeometryConverter.ToYCTPoint(bounds.MinPoint), RightTop = GeometryConverter.ToYCTPoint(bounds.MaxPoint) }, frame, width, height,rotation, scale, true, trans, out rect, true);
                                        jig.Rect?.Dispose();
                                    }
                                }
                            }
                            finally
                            {
                                // Commit sits in finally, so whatever was appended before an
                                // exception is kept rather than rolled back.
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
                        // Any status other than OK or Cancel (for example None or Error) is logged
                        // with its value and reported as Error.
                        Logger.Default.ErrorFormat("Jigger status: {0}", pr.Status);
                        return JiggerStatus.Error;
                    }
                }
                finally
                {
                    // Runs on every exit path, including after the dispose inside the OK branch,
                    // so the jig entity is always released and the screen redrawn.
                    jig.Rect?.Dispose();
                    ed.UpdateScreen();
                }
            }
        }

        /// <summary>
        /// Picks a window relative to a frame: the first point is taken in UCS, and both it and the
        /// dragged window are expressed in the frame's local coordinates. rect is the jig's
        /// LocalBounds on success. A null geometry falls back to the plain world-space overload.
        /// </summary>
        public bool SelectWindow(string name, FrameGeometry geometry, out Rectangle rect)
        {
            if (geometry == null)
                return SelectWindow(name, out rect);

            rect = null;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            //锁定文档，以免用户试图在Acad绘图,以免发生异类
            using (DocumentLock docLock = doc.LockDocument())
            {
                var ed = doc.Editor;
                // Matrix from frame-local to world coordinates; its inverse maps picked world
                // points into the frame.
                var geotoWorld = DwgHelper.FrameToWorld(geometry);
                // Saved before it is forced off so the finally block can put back the user's
                // value.
                var orthomode = (short)Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("ORTHOMODE");
                WindowJigger jig = null;
                try
                {
                    // Orthogonal mode is turned off so the second corner can be dragged diagonally
                    // away from the first.
                    Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("ORTHOMODE", (short)0);  //关正交设置
                    PromptPointResult ppr = ed.GetPoint(name + "区域起始点");
                    if (ppr.Status != PromptStatus.OK)
                        return false;
                    // GetPoint returns UCS coordinates; this converts them to world coordinates
                    // before the frame mapping is applied.
                    var p1ucs = ppr.Value.TransformBy(ed.CurrentUserCoordinateSystem);
                    // Example: if the frame's world origin sits at (1000,500) with no rotation, a
                    // world point (1200,700) becomes (200,200) in frame space.
                    var p1frame = p1ucs.TransformBy(geotoWorld.Inverse());
                    // Z is dropped so the window lies in the frame's plane; the jig keeps the
                    // matrix to map its local rectangle back to world for display.
                    jig = new WindowJigger(new Point3d(p1frame.X,p1frame.Y,0),geotoWorld);
                    PromptResult pr = ed.Drag(jig);
                    if (pr.Status != PromptStatus.OK)
                        return false;
                    // Unlike the other overload, no transaction is needed here because the jig
                    // already tracks its bounds in local coordinates.
                    rect = jig.LocalBounds;
                    return true;
                }
                finally
                {
                    try
                    {
                        // Disposal sits in its own try so that ORTHOMODE is restored even if
                        // disposing throws.
                        jig?.Rect?.Dispose();
                    }
                    finally
                    {
                        // Restored unconditionally to the saved value, even when it was already
                        // zero.
                        Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("ORTHOMODE", orthomode);
                    }
                }
            }
        }

        /// <summary>
        /// Picks a window in world coordinates: the first point comes from GetPoint, the second
        /// from dragging a WindowJigger, and rect is the normalized lower-left/upper-right
        /// rectangle.
        /// </summary>
        public bool SelectWindow(string name, out Rectangle rect)
        {
            rect = null;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            //锁定文档，以免用户试图在Acad绘图,以免发生异类
            using (DocumentLock docLock = doc.LockDocument())
            {
                Editor ed = doc.Editor;
                Database db = doc.Database;

                var orthomode = (short)Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("ORTHOMODE");
                // Changed only when the mode is on, which matches the restore in finally that also
                // runs only when it was on.
                if (orthomode != 0)
                    Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("ORTHOMODE", (short)0);

                try
                {
                    PromptPointResult ppr = ed.GetPoint(name + "区域起始点");
                    if (ppr.Status != PromptStatus.OK)
                        return false;

                    // Converts the picked UCS point to world coordinates, which is the space the
                    // jig draws in.
                    var test = ppr.Value.TransformBy(ed.CurrentUserCoordinateSystem);
                    Point3d pt = new Point3d(test.X, test.Y, test.Z);
                    // Starts as a zero-size window anchored at the first point; dragging sets the
                    // opposite corner.
                    WindowJigger jig = new WindowJigger(pt, 0, 0);

                    PromptResult pr = ed.Drag(jig);
                    if (pr.Status == PromptStatus.OK)
                    {
                        using (Transaction trans = db.TransactionManager.StartTransaction())
                        {
                            try
                            {
                                // The extents are only a fallback: ToYCTRect prefers the
                                // polyline's own corner vertices when jig.Rect is a Polyline.
                                var bounds = jig.Rect.TryGetExtent(trans).Value;
                                rect = ToYCTRect(trans, jig.Rect, new Rectangle { LeftBottom = GeometryConverter.ToYCTPoint(bounds.MinPoint), RightTop = GeometryConverter.ToYCTPoint(bounds.MaxPoint) }); 
                                jig.Rect?.Dispose();
                            }
                            finally
                            {
                                trans.Commit();
                            }
                        }
                        return true;
                    }
                    else
                    {
                        jig.Rect?.Dispose();
                        return false;
                    }
                }
                finally
                {
                    // Leaves ORTHOMODE alone when it was already off, since it was never changed.
                    if (orthomode != 0) //开了才恢复
                        Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("ORTHOMODE", orthomode);
                }
            }
        }


        /// <summary>
        /// 选择属性名
        /// </summary>
        public bool SelectAtt(string name, ref string attName)
        {
            // Returns false only when the pick is not accepted. After a successful pick it returns
            // true even when no attribute is found, in which case attName is set to an empty
            // string.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            //锁定文档，以免用户试图在Acad绘图,以免发生异类
            using (DocumentLock docLock = doc.LockDocument())
            {
                Editor ed = doc.Editor;
                PromptEntityOptions opt = new PromptEntityOptions("请选择"+ name);
                PromptEntityResult per = ed.GetEntity(opt); //提示并获取对象
                if (per.Status != PromptStatus.OK)
                    return false;
                var id = per.ObjectId;
                using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        var obj = trans.GetObject(id, OpenMode.ForRead, true, true);
                        // A picked attribute definition gives its tag directly; a block reference
                        // is searched for the attribute under the pick point; anything else clears
                        // attName.
                        if (obj is AttributeDefinition)
                        {
                            attName = (obj as AttributeDefinition).Tag;
                        }
                        else if (obj is BlockReference)
                        {
                            // The result of the search is ignored; the out tag is empty when
                            // nothing matched, so attName becomes empty in that case.
                            SelectAtt(obj as BlockReference, new List<BlockReference>(), trans, per.PickedPoint, out string tag);
                            attName = tag;
                        }
                        else
                            attName = string.Empty;
                    }
                    finally
                    {
                        trans.Commit();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Depth-first search for the visible attribute under pickedPoint inside blockRef. The
        /// reference's own attribute instances are checked first, then the entities of its
        /// definition; nested references are entered only when their extents contain the pick.
        /// blockReferences holds the chain of references being walked and is restored before
        /// returning.
        /// </summary>
        private bool SelectAtt(BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, Point3d pickedPoint, out string tag)
        {
            tag = string.Empty;

            // Attribute references on this reference win over anything in the definition, so an
            // instance attribute overlapping a nested block is chosen first.
            if (SelectAttInAttributeCollection(blockRef, blockReferences, trans, pickedPoint, out string tag1))
            {
                tag = tag1;
                return true;
            }

            using (BlockTableRecord btr = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                // Pushes this reference so GetLocalExtents sees the full nesting path while this
                // level is searched; the finally block pops it even when a match returns early.
                blockReferences.Add(blockRef);
                try
                {
                    // Each entity is read inside its own try, so one unreadable entity is logged
                    // and skipped instead of ending the whole search.
                    foreach (var id in btr)
                    {
                        try
                        {
                            using (var obj = trans.GetObject(id, OpenMode.ForRead, true, true))
                            {
                                Extents3d? bounds = null;
                                if (obj is AttributeDefinition)
                                {
                                    var attDef = obj as AttributeDefinition;
                                    // Invisible definitions are skipped, so hidden attributes can
                                    // never be selected by clicking.
                                    if (!attDef.Visible)
                                        continue;
                                    // The extents come from the matching attribute reference on
                                    // this instance, not from the definition, so the test uses
                                    // where the value is actually drawn.
                                    if (FindAttributeTag(obj as AttributeDefinition, blockRef.AttributeCollection, trans, out tag1, out bounds)==false)
                                        continue;
                                }
                                else if (obj is BlockReference)
                                {
                                    var blockRef1 = obj as BlockReference;

                                    // A nested reference whose extents cannot be computed is
                                    // skipped entirely.
                                    bounds = blockRef1.TryGetExtent(trans);
                                    if (bounds.HasValue)
                                    {
                                        var localBounds = DwgHelper.GetLocalExtents(bounds.Value, blockReferences, false);
                                        var p1 = localBounds.MinPoint;
                                        var p2 = localBounds.MaxPoint;
                                        // The local extents are rebuilt from component-wise min
                                        // and max with Z set to 0, because transforming through
                                        // rotated or mirrored references can swap the corners.
                                        // Example: corners (10,5) and (2,8) become (2,5) and
                                        // (10,8).
                                        var fixedBounds = new Extents3d(new Point3d(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), 0), new Point3d(Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y), 0));
                                        // The picked point is passed as both window corners, so
                                        // only a nested block whose local extents enclose the pick
                                        // is searched further.
                                        if (DwgDatabase.InWindow(fixedBounds, pickedPoint, pickedPoint, 1)) //进入下一级
                                        {
                                            // Recursion shares the same list, which is why the
                                            // nested call pushes and pops its own entry.
                                            if (SelectAtt(blockRef1, blockReferences, trans, pickedPoint, out tag1))
                                            {
                                                tag = tag1;
                                                return true;
                                            }
                                        }
                                        // A nested block that does not yield a match does not end
                                        // the search; the remaining siblings are still checked.
                                        continue; //继续后面的了
                                    }
                                    else
                                        continue; //继续后面的了
                                }
                                else
                                    continue;

                                // Only attribute definitions reach this point; a matching
                                // reference without computable extents is skipped.
                                if (bounds != null)
                                    _ = bounds.Value;
                                else
                                    continue;
                                // The final argument tells GetLocalExtents whether the extents
                                // belong to an attribute; it is true here because only attribute
                                // definitions reach this test.
                                if (DwgDatabase.InWindow(DwgHelper.GetLocalExtents(bounds.Value, blockReferences, (obj is AttributeDefinition)), pickedPoint, pickedPoint, 1))
                                {
                                    tag = tag1;
                                    return true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logged and uploaded as analytics; the loop then moves on to the next
                            // entity id.
                            Logger.Default.Error("SelectAtt", ex);
                            new ExceptionAnalyticsItem(ex).UploadAsync();
                            //有些是不能遍历出来的
                        }
                    }
                }
                finally
                {
                    // Pops this level so the caller's list is the same as before the call.
                    blockReferences.Remove(blockRef);
                }
            }
            return false;
        }


        /// <summary>
        /// Checks only the attribute references attached to blockRef. It returns the tag of the
        /// first visible one whose local extents enclose pickedPoint, or false when there are none
        /// or none match. It pushes blockRef while testing so the extents are mapped through this
        /// reference too.
        /// </summary>
        private bool SelectAttInAttributeCollection(BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, Point3d pickedPoint, out string tag)
        {
            tag = string.Empty;
            // Returns early when there are no attributes, before anything is pushed onto the list.
            if (blockRef.AttributeCollection == null || blockRef.AttributeCollection.Count < 1)
                return false;
            var result = string.Empty;
            blockReferences.Add(blockRef);
            try
            {
                foreach (var id in blockRef.AttributeCollection)
                {
                    using (var att = trans.GetObject((ObjectId)id, OpenMode.ForRead, true, true) as AttributeReference)
                    {
                        if (att == null || !att.Visible)
                            continue;
                        // The tag is read before the extents check, but it is copied to the out
                        // value only when the pick test passes.
                        result = att.Tag;
                        var bounds = att.TryGetExtent(trans);
                        if (bounds.HasValue)
                            _ = bounds.Value;
                        else
                            continue;
                        // References without extents were skipped above, so Value is safe here.
                        if (DwgDatabase.InWindow(DwgHelper.GetLocalExtents(bounds.Value, blockReferences, true), pickedPoint, pickedPoint, 1))
                        {
                            tag = result;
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
        /// 查找与属性定义对应的可见属性引用
        /// </summary>
        private bool FindAttributeTag(AttributeDefinition attDef, AttributeCollection attrList, Transaction tr, out string tag, out Extents3d? bounds)
        {
            // Pairs a definition with an instance attribute by tag and returns the first visible
            // match. Duplicate tags on one reference therefore resolve to the earliest one in the
            // collection.
            foreach (ObjectId attIdCompare in attrList)
            {
                using (AttributeReference attCompare = tr.GetObject(attIdCompare, OpenMode.ForRead, true, true) as AttributeReference)
                {
                    // A null result means the id did not open as an AttributeReference; such
                    // entries are skipped.
                    if (attCompare != null && attCompare.Tag == attDef.Tag && attCompare.Visible)
                    {
                        tag = attCompare.Tag;
                        bounds = attCompare.TryGetExtent(tr);
                        return true;
                    }
                }
            }
            // No visible reference with this tag: the outs are reset so callers skip the
            // definition.
            bounds = null;
            tag = String.Empty;
            return false;
        }

        /// <summary>
        /// 选择文字图层
        /// </summary>
        public bool SelectTextLayer(string name, ref string layerName)
        {
            // Cleared first, so the caller's value never survives a failed or cancelled pick.
            layerName = string.Empty;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            //锁定文档，以免用户试图在Acad绘图,以免发生异类
            using (DocumentLock docLock = doc.LockDocument())
            {
                Editor ed = doc.Editor;
                PromptEntityOptions opt = new PromptEntityOptions("请选择" + name);
                // Locked layers are allowed because the user is only choosing a layer name, not
                // editing the entity.
                opt.AllowObjectOnLockedLayer = true;
                PromptEntityResult per = ed.GetEntity(opt); //提示并获取对象
                if (per.Status != PromptStatus.OK)
                    return false;
                var id = per.ObjectId;
                using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        var obj = trans.GetObject(id, OpenMode.ForRead, true, true);
                        // Each directly picked text type reports its own layer. A block reference
                        // is searched for the text under the pick. An ImpEntity goes through
                        // TCHHelper. Any other entity gives an empty name but still returns true.
                        if (obj is AttributeDefinition)
                        {
                            var test = obj as AttributeDefinition;
                            layerName = test.Layer;
                            return true;
                        }
                        else if(obj is DBText)
                        {
                            var text= obj as DBText;
                            layerName = text.Layer;
                            return true;
                        }
                        else if (obj is MText)
                        {
                            var text = obj as MText;
                            layerName = text.Layer;
                            return true;
                        }
                        else if (obj is BlockReference)
                        {
                            // The nested search result is ignored; layer stays empty when no text
                            // lies under the pick.
                            SelectTextLayer(obj as BlockReference, new List<BlockReference>(), trans, per.PickedPoint, out string layer);
                            layerName = layer;
                            return true;
                        }
                        else if (obj.GetType().FullName.Equals("Autodesk.AutoCAD.DatabaseServices.ImpEntity"))
                        {
                            // ImpEntity is matched by its full type name. The layer is taken only
                            // when TCHHelper.TryGetText succeeds; otherwise an empty name is
                            // returned, still with true.
                            Entity entity = obj as Entity;
                            if (TCHHelper.TryGetText(obj, out string text, out Point3d pos1, out Point3d pos2))
                            {
                                layerName = entity.Layer;
                                return true;
                            }
                            else
                            {
                                layerName = string.Empty;
                                return true;
                            }
                        }  
                        else
                        {
                            layerName = string.Empty;
                            return true;
                        }
                    }
                    finally
                    {
                        trans.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Same nested walk as the attribute search, but it accepts any visible attribute, DBText,
        /// MText or ImpEntity text under pickedPoint and reports that entity's layer. For an
        /// attribute definition this is the definition's layer, not the instance attribute's layer.
        /// </summary>
        private bool SelectTextLayer(BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, Point3d pickedPoint, out string layerName)
        {
            layerName = string.Empty;
            using (BlockTableRecord btr = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                blockReferences.Add(blockRef);

                // Set through TryGetText's extra out value; once it is true, later ImpEntity
                // objects in this definition are not examined.
                bool hasTCHText = false;
                try
                {
                    foreach (var id in btr)
                    {
                        try
                        {
                            using (var obj = trans.GetObject(id, OpenMode.ForRead, true, true))
                            {
                                // Non-entity records in the definition carry no layer or extents
                                // and are skipped.
                                if (!(obj is Entity))
                                    continue;
                                Extents3d? bounds = null;
                                if (obj is AttributeDefinition)
                                {
                                    var attDef = obj as AttributeDefinition;
                                    if (!attDef.Visible)
                                        continue;
                                    if (FindAttributeTag(obj as AttributeDefinition, blockRef.AttributeCollection, trans, out string tag, out bounds)==false)
                                        continue;
                                }
                                else if (obj is DBText)
                                {
                                    var text = obj as DBText;
                                    if (!text.Visible)
                                        continue;
                                    // DBText and MText extents are taken through DwgDatabase
                                    // without the transaction, unlike the other branches.
                                    bounds = DwgDatabase.TryGetExtent(text);
                                }
                                else if (obj is MText)
                                {
                                    var text = obj as MText;
                                    if (!text.Visible)
                                        continue;
                                    bounds = DwgDatabase.TryGetExtent(text);
                                }
                                else if (obj is BlockReference)
                                {
                                    var blockRef1 = obj as BlockReference;
                                    bounds = blockRef1.TryGetExtent(trans);
                                    if (bounds.HasValue)
                                    {
                                        // Same corner normalization as the attribute search, so a
                                        // pick inside a mirrored nested block still matches.
                                        var localBounds = DwgHelper.GetLocalExtents(bounds.Value, blockReferences, (obj is AttributeDefinition));
                                        var p1 = localBounds.MinPoint;
                                        var p2 = localBounds.MaxPoint;
                                        var fixedBounds = new Extents3d(new Point3d(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), 0), new Point3d(Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y), 0));
                                        if (DwgDatabase.InWindow(fixedBounds, pickedPoint, pickedPoint, 1)) //进入下一级
                                        {
                                            // On a match the nested call has already set
                                            // layerName, and it is returned unchanged.
                                            if (SelectTextLayer(obj as BlockReference, blockReferences, trans, pickedPoint, out layerName))
                                            {
                                                return true;
                                            }
                                        }
                                        continue; //继续后面的了
                                    }
                                    else
                                        continue; //继续后面的了
                                }
                                else if (hasTCHText==false && obj.GetType().FullName.Equals("Autodesk.AutoCAD.DatabaseServices.ImpEntity"))
                                {
                                    // Visibility is checked before calling TryGetText, so hidden
                                    // ImpEntity objects never set the flag.
                                    var impEntity = obj as Entity;
                                    if (!impEntity.Visible)
                                        continue;
                                    if (TCHHelper.TryGetText(obj, out string result, out Point3d pos1, out Point3d pos2,out hasTCHText))
                                    {
                                        bounds = impEntity.TryGetExtent(trans);
                                    }
                                    else
                                        continue;
                                    //继续后面的了
                                }  
                                else
                                    continue;

                                if (bounds != null) 
                                    _ = bounds.Value;
                                else
                                    continue;
                                // Every candidate that reaches here is mapped through the whole
                                // nesting path before the pick test.
                                if (DwgDatabase.InWindow(DwgHelper.GetLocalExtents(bounds.Value, blockReferences, (obj is AttributeDefinition)), pickedPoint, pickedPoint, 1))
                                {
                                    // The first entity in definition order that passes the test
                                    // wins, so overlapping texts resolve to the earlier one.
                                    layerName = (obj as Entity).Layer;
                                    return true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Default.Error("SelectTextLayer", ex);
                            new ExceptionAnalyticsItem(ex).UploadAsync();
                            //有些是不能遍历出来的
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

        /// <summary>
        /// Reports the layer of whatever entity is picked, with no nesting search. It returns false
        /// only when the pick is not accepted; a non-entity object gives an empty name.
        /// </summary>
        public bool SelectFrameLayer(string name, ref string layerName)
        {
            layerName = string.Empty;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            //锁定文档，以免用户试图在Acad绘图,以免发生异类
            using (DocumentLock docLock = doc.LockDocument())
            {
                Editor ed = doc.Editor;
                PromptEntityOptions opt = new PromptEntityOptions("请选择" + name);
                opt.AllowObjectOnLockedLayer = true;
                PromptEntityResult per = ed.GetEntity(opt); //提示并获取对象
                if (per.Status != PromptStatus.OK)
                    return false;
                var id = per.ObjectId;
                using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        var obj = trans.GetObject(id, OpenMode.ForRead, true, true);
                        if (obj is Entity)
                        {
                            layerName = (obj as Entity).Layer;
                        }
                        else
                        {
                            layerName = string.Empty;
                        }
                    }
                    finally
                    {
                        trans.Commit();
                    }
                }
            }
            // Reached only after a successful pick, even if layerName ended up empty.
            return true;
        }

        /// <summary>
        /// 绘制图框
        /// </summary>
        public static BlockReference AppendMyFrame(Database db, BlockTable blockTable, BlockTableRecord btr, ObjectId layerID, Entity rectEntity, Rectangle bounds, Frame frame, double width, double height, Rotation rotation, double scale, bool isStardandFrame, Autodesk.AutoCAD.DatabaseServices.Transaction tr, out Rectangle rect, bool manual = false)
        {
            // Gets a shared block definition for this size, scale and frame, creating it if
            // needed, so repeated inserts of the same frame reuse one definition.
            ObjectId blockId = GetBlockID(db,  layerID, tr, width, height, scale, frame, manual);
            // The insertion corner depends on rotation so that the rotated block still covers
            // bounds.
            var blockRef = new BlockReference(ComputeBlockPosition(bounds, rotation), blockId);
            blockRef.LayerId = layerID;
            // The integer value of rotation is taken as a number of quarter turns. Example: a
            // value of 1 gives PI/2, a 90° counter-clockwise turn about the insertion point.
            blockRef.Rotation = ((int)rotation) * Math.PI / 2;
            btr.AppendEntity(blockRef);
            tr.AddNewlyCreatedDBObject(blockRef, true);
            // The frame id, size, scale and flags are stored on the reference itself, so they can
            // be read back from any inserted frame.
            AddFrameMarker(frame.ID, width, height, scale, manual, isStardandFrame, blockRef, tr);
            // The returned rectangle comes from the dragged entity's vertices when it is a
            // polyline, otherwise from bounds.
            rect = ToYCTRect(tr, rectEntity, bounds);
            return blockRef;
        }

        /// <summary>
        /// 根据旋转方向计算图框块的插入点
        /// </summary>
        private static Autodesk.AutoCAD.Geometry.Point3d ComputeBlockPosition(Rectangle bounds, Rotation rotation)
        {
            // The block's outline runs from (0,0) to (width,height) and is rotated about its
            // insertion point, so each rotation needs the corner that the rotated outline grows
            // from. Example: for 90° the outline extends left and up from the insertion point, so
            // the lower-right corner of bounds is used.
            switch (rotation)
            {
                case Rotation.None:
                    // 0度旋转：左下角
                    return GeometryConverter.ToACPoint(bounds.LeftBottom);

                case Rotation.Right:
                    // 旋转90度：右下角
                    return new Autodesk.AutoCAD.Geometry.Point3d(
                        bounds.RightTop.X,
                        bounds.LeftBottom.Y,
                        0);

                // A half turn makes the outline extend left and down from the insertion point, so
                // the upper-right corner is used.
                case Rotation.Reverse:
                    // 180度：右上角
                    return GeometryConverter.ToACPoint(bounds.RightTop);

                // Three quarter turns make the outline extend right and down from the insertion
                // point, so the upper-left corner is used.
                case Rotation.Left:
                    // 旋转270度：左上角
                    return new Autodesk.AutoCAD.Geometry.Point3d(
                        bounds.LeftBottom.X,
                        bounds.RightTop.Y,
                        0);
                // Any other rotation value is treated like no rotation.
                default:
                    return GeometryConverter.ToACPoint(bounds.LeftBottom);
            }
        }

        /// <summary>
        /// 获取或创建图框图层
        /// </summary>
        public static ObjectId GetLayerID(ObjectId layerTableID, Autodesk.AutoCAD.DatabaseServices.Transaction tr)
        {
            // Opened for write because the layer may have to be added.
            using (LayerTable lt = tr.GetObject(layerTableID, OpenMode.ForWrite, true, true) as LayerTable)
            {
                // An existing tormetro layer is returned as it is, without resetting its color or
                // plot setting.
                if (lt.Has("tormetro"))
                {
                    return lt["tormetro"];
                }
                else
                {
                    LayerTableRecord ltr = new LayerTableRecord();

                    ltr.Name = "tormetro";
                    ltr.Color = Autodesk.AutoCAD.Colors.Color.FromColor(_frameColor);
                    // Frame outlines on this layer are excluded from plotting.
                    ltr.IsPlottable = false;
                    lt.Add(ltr);
                    tr.AddNewlyCreatedDBObject(ltr, true);
                    return ltr.Id;
                }
            }
        }

        /// <summary>
        /// 获取或创建图框块
        /// </summary>
        private static ObjectId GetBlockID(Database db, ObjectId layerId, Autodesk.AutoCAD.DatabaseServices.Transaction tr, double width, double height, double scale, Frame frame, bool manual = false)
        {
            //修正图层问题
            openTormetroLayer(layerId, tr);
            // The name encodes every input that affects the drawn content, so different sizes,
            // scales or frames never share a definition. Example: measurement 420×297, width 420,
            // height 297, scale 100, frame ID 5 gives "yct-420-297-420-297-100-5".
            var blockName = $"yct-{frame.Measurement.Width}-{frame.Measurement.Height}-{width}-{height}-{scale}-{frame.ID}";
            using (BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForWrite, true, true) as BlockTable)
            {
                if (bt.Has(blockName))
                {
                    var id = bt[blockName];
                    // Validation opens the record for write. If that throws, blockName receives a
                    // timestamp suffix, so the new definition created below does not clash with
                    // the unusable one.
                    if (validBlockTableRecord(tr, id, ref blockName))
                    {
                        // Reused definitions get their outline and text colors reset before being
                        // returned.
                        NormalizeFrameDisplay(tr, id);
                        return id;
                    }
                }

                //创建块表记录
                BlockTableRecord btr = new BlockTableRecord();
                btr.Name = blockName;
                var _blockID = bt.Add(btr);
                tr.AddNewlyCreatedDBObject(btr, true);


                //绘制表框线
                var polyline = new Polyline();
                // The outline is a closed rectangle from the origin to (width,height), so the
                // definition's base point is its lower-left corner, the corner that
                // ComputeBlockPosition relies on.
                polyline.LayerId = layerId;
                polyline.Closed = true;
                polyline.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
                polyline.AddVertexAt(1, new Point2d(0, height), 0, 0, 0);
                polyline.AddVertexAt(2, new Point2d(width, height), 0, 0, 0);
                polyline.AddVertexAt(3, new Point2d(width, 0), 0, 0, 0);
                // Color index 7 matches the value NormalizeFrameDisplay enforces on reused
                // definitions.
                polyline.ColorIndex = 7;
                btr.AppendEntity(polyline);
                tr.AddNewlyCreatedDBObject(polyline, true);

                // 新增文本实体
                if (YCTSettings.Instance.ShowFrameSizeAndScale)
                {
                    // The label is added only while the setting is on, so a definition created
                    // with the setting off stays without text even after it is turned on.
                    var text = CreateFrameText(tr, db, polyline, frame, scale);
                    text.LayerId = layerId; // 统一使用图框图层
                    btr.AppendEntity(text);
                    tr.AddNewlyCreatedDBObject(text, true);
                }

                // The newly added definition's id, returned even when no text was added.
                return _blockID;
            }
        }

        /// <summary>
        /// 将已存在的图框块中位于图框图层的外框线和文字颜色规范为索引色7
        /// </summary>
        internal static void NormalizeFrameDisplay(Transaction tr, ObjectId definitionId)
        {
            // Only definitions whose name starts with "yct-" (case-insensitive) are changed, so
            // blocks from elsewhere are left alone.
            var idef = (BlockTableRecord)tr.GetObject(definitionId, OpenMode.ForRead);
            if (!idef.Name.StartsWith("yct-", StringComparison.OrdinalIgnoreCase))
                return;

            foreach (ObjectId entId in idef)
            {
                var e = tr.GetObject(entId, OpenMode.ForRead) as Entity;
                // Only outlines and single-line text on the tormetro layer are touched; other
                // entities keep their colors.
                if (e is Polyline || e is DBText)
                {
                    if (!"tormetro".Equals(e.Layer, StringComparison.OrdinalIgnoreCase))
                        continue;

                    // 将颜色固定为索引色7
                    if (e.Color.ColorMethod != Autodesk.AutoCAD.Colors.ColorMethod.ByAci
                        || e.ColorIndex != 7)
                    {
                        // Opened for write only when the color actually differs, which avoids
                        // write-opening entities that already comply.
                        var writable = tr.GetObject(entId, OpenMode.ForWrite, false, true) as Entity;
                        writable.ColorIndex = 7;
                    }
                }
            }
        }

        /// <summary>
        /// 确保图框图层可见可操作
        /// </summary>
        private static void openTormetroLayer(ObjectId layerId, Autodesk.AutoCAD.DatabaseServices.Transaction tr)
        {
            // Clears frozen, locked, hidden and off on the frame layer so new frame geometry can
            // be added to it and seen. Each flag has its own try, so a failure on one is logged
            // and the rest are still cleared.
            try
            {
                using (var layer = tr.GetObject(layerId, OpenMode.ForWrite, true, true) as LayerTableRecord)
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
                // Covers a failure to open the layer record; the method never throws to
                // GetBlockID.
                Logger.Default.Error("openTormetroLayer", ex);
            }


        }

        /// <summary>
        /// 验证块表记录是否可以打开并进行写入
        /// </summary>
        private static bool validBlockTableRecord(Autodesk.AutoCAD.DatabaseServices.Transaction tr, ObjectId blockTableRecordId, ref string name)
        {
            // A definition counts as usable only if it opens for write and is not erased. An
            // exception returns false and changes the caller's name.
            try
            {
                using (var blockTableRecord = tr.GetObject(blockTableRecordId, OpenMode.ForWrite, true, true) as BlockTableRecord)
                {
                    return !blockTableRecord.IsErased;
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("validBlockTableRecord error", ex);
                // Appends a second-resolution timestamp, so each failed validation leads to a
                // differently named definition.
                name = name + "-" + DateTime.Now.ToString("yyyyMMddHHmmss");
                return false;
            }
        }
        #region 图框文字
        /// <summary>
        /// 创建图框比例尺文本
        /// </summary>
        private static DBText CreateFrameText(Autodesk.AutoCAD.DatabaseServices.Transaction tr, Database db,
                                            Polyline framePoly,
                                            Frame frame,
                                            double scale)
        {
            // Builds the label "DisplayName 1:scale" for a frame outline. The caller appends it to
            // the definition.
            var text = new DBText();
            text.TextString = $"{frame.DisplayName} 1:{scale}"; // 直接使用Frame传值
            // Height grows with scale so the printed size stays the same. Example: scale 100 gives
            // a text height of 3000.
            text.Height = 30 * scale;
            // Copies the outline's color, which is already index 7 when GetBlockID calls this.
            text.Color = framePoly.Color;
            // 获取或创建文字样式
            try
            {
                // A failed style lookup is reported to the user and logged, and the text keeps its
                // default style.
                text.TextStyleId = GetTextStyle(tr, db, text.Height,scale);
            }
            catch (Exception ex)
            {

                ACadHelper.WriteInfoMessage("设置字体样式失败，图幅名称可能不会显示，请手动设置字体样式后再插入图幅");
                Logger.Default.ErrorFormat("set textstyle error:{0}", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            // 设置文字位置（图框左上角上方）
            var startPt = framePoly.GetPoint3dAt(1);
            // Vertex 1 is (0,height), the outline's top-left corner, so the label sits 20×scale
            // above it. Example: scale 100 puts it 2000 units above the frame.
            text.Position = new Point3d(
                startPt.X,
                startPt.Y + 20 * scale,
                startPt.Z
            );
            return text;
        }
        private static ObjectId GetTextStyle(
                                            Transaction trans,
                                            Database db,
                                            double height, double xscale)
        {
            // Opened for write because a new style may be added later in this method.
            var textStyleTable = trans.GetObject(db.TextStyleTableId,
                                                OpenMode.ForWrite, true, true) as TextStyleTable;

            // 尝试多个字体优先级
            var id = GetIdFromSymbolTable(trans, textStyleTable, "宋体");
            // Named styles are tried in a fixed order, the first existing one wins, and no style
            // is created when any of them exists.
            if (id == ObjectId.Null)
                id = GetIdFromSymbolTable(trans, textStyleTable, "黑体");
            if (id == ObjectId.Null)
                id = GetIdFromSymbolTable(trans, textStyleTable, "ROMAND");
            if (id == ObjectId.Null)
                id = GetIdFromSymbolTable(trans, textStyleTable, "_ROMAND");
            if (id == ObjectId.Null)
                id = GetIdFromSymbolTable(trans, textStyleTable, "Arial");
            if (id == ObjectId.Null)
            {
                // With none of the named styles present, the first non-erased style in the table
                // is used.
                foreach (ObjectId objId in textStyleTable)
                {
                    if (objId != ObjectId.Null && !objId.IsErased)
                    {
                        id = objId;
                        break;
                    }
                }
            }

            if (id == ObjectId.Null)
            {

                //首先看英文的有没有
                var name = "Romand";
                // A style is created only when the table has no usable style; Arial is the second
                // choice when the first font file is missing.
                var fontPath = @"c:\windows\font\roman.fon";
                var bigFontPath = @"c:\windows\font\roman.fon";
                if (!File.Exists(fontPath))
                {
                    name = @"Arial";
                    fontPath = @"C:\Windows\Fonts\arial.ttf";
                    bigFontPath = @"C:\Windows\Fonts\arialbd.ttf";
                }
                // If neither font file exists, no style is created and the database's current text
                // style is used below.
                if (File.Exists(fontPath))
                {
                    var style = new TextStyleTableRecord();
                    style.Name = name;
                    style.FileName = fontPath;
                    style.BigFontFileName = bigFontPath;
                    style.TextSize= height;
                    style.XScale = xscale;

                    // Makes sure the table is open for write before Add; the style's height and
                    // width factor come from the caller's text height and scale.
                    textStyleTable.UpgradeOpen();
                    textStyleTable.Add(style);
                    trans.AddNewlyCreatedDBObject(style, true);
                    id = style.ObjectId;
                }
            }
            // Last resort: the database's current text style.
            if (id == ObjectId.Null)
                id = db.Textstyle;
            return id;
        }

        /// <summary>
        /// Looks up key in a symbol table and returns a non-erased record id, or ObjectId.Null when
        /// key is absent.
        /// </summary>
        private static ObjectId GetIdFromSymbolTable(
                                    Transaction trans,
                                    SymbolTable st,
                                    string key)
        {
            if (st.Has(key))
            {
                ObjectId id = st[key];
                // When the indexer returns an erased record, the table is scanned for a live
                // record whose name matches case-insensitively.
                if (!id.IsErased) return id;

                // This scan is reached only when Has(key) is true, so a key the table does not
                // report is never searched for by name.
                foreach (ObjectId symbolId in st)
                {
                    if (!symbolId.IsErased)
                    {
                        var record = (SymbolTableRecord)trans.GetObject(
                                        symbolId,
                                        OpenMode.ForRead, true, true);
                        if (record.Name != null &&
                            record.Name.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            return symbolId;
                        }
                    }
                }
            }
            return ObjectId.Null;
        }
        #endregion

        /// <summary>
        /// Tags a frame block reference with six single-value Xrecords in its extension dictionary.
        /// Each value is stored as text produced by ToString, so doubles follow the current culture
        /// and the booleans read "True" or "False".
        /// </summary>
        private static void AddFrameMarker(decimal frameID, double width, double height, double scale, bool manual, bool isStardandFrame, Entity entity, Autodesk.AutoCAD.DatabaseServices.Transaction tr)
        {
            // Makes sure the entity has an extension dictionary before it is opened below. The
            // entity must already be in the database, which is why AppendMyFrame appends the
            // reference first.
            entity.CreateExtensionDictionary();
            using (DBDictionary dic = tr.GetObject(entity.ExtensionDictionary, OpenMode.ForWrite, true, true) as DBDictionary)
            {
                // Each key gets a new Xrecord, which must also be registered with the transaction.
                var xrecord = new Xrecord();
                var buffer = new ResultBuffer();
                // Stored as text, so readers must parse the id back into a decimal.
                buffer.Add(new TypedValue((int)DxfCode.Text, frameID.ToString()));
                xrecord.Data = buffer;
                dic["YCT_FRAME"] = xrecord;
                tr.AddNewlyCreatedDBObject(xrecord, true);

                xrecord = new Xrecord();
                buffer = new ResultBuffer();
                buffer.Add(new TypedValue((int)DxfCode.Text, scale.ToString()));
                xrecord.Data = buffer;
                dic["YCT_FRAME_SCALE"] = xrecord;
                tr.AddNewlyCreatedDBObject(xrecord, true);

                xrecord = new Xrecord();
                buffer = new ResultBuffer();
                buffer.Add(new TypedValue((int)DxfCode.Text, width.ToString()));
                xrecord.Data = buffer;
                dic["YCT_FRAME_WIDTH"] = xrecord;
                tr.AddNewlyCreatedDBObject(xrecord, true);

                xrecord = new Xrecord();
                buffer = new ResultBuffer();
                buffer.Add(new TypedValue((int)DxfCode.Text, height.ToString()));
                xrecord.Data = buffer;
                // Readers must use this key exactly as it is spelled here.
                dic["YCT_FRAME_HEIGHR"] = xrecord;
                tr.AddNewlyCreatedDBObject(xrecord, true);

                xrecord = new Xrecord();
                buffer = new ResultBuffer();
                // Records whether the frame was placed by dragging; DragRectangle passes true.
                buffer.Add(new TypedValue((int)DxfCode.Text, manual.ToString()));
                xrecord.Data = buffer;
                dic["YCT_FRAME_MANUAL"] = xrecord;
                tr.AddNewlyCreatedDBObject(xrecord, true);

                //是否是标准图框
                xrecord = new Xrecord();
                buffer = new ResultBuffer();
                // Records the isStardandFrame argument given to AppendMyFrame.
                buffer.Add(new TypedValue((int)DxfCode.Text, isStardandFrame.ToString()));
                xrecord.Data = buffer;
                dic["YCT_IS_STARDAND_FRAME"] = xrecord;
                tr.AddNewlyCreatedDBObject(xrecord, true);
            }
        }

        /// <summary>
        /// Prefers the dragged polyline's own corners over the computed extents and normalizes them
        /// to lower-left/upper-right at Z 0. Any other entity type, including null, returns bounds
        /// unchanged.
        /// </summary>
        private static Rectangle ToYCTRect(Transaction tr, Entity rect, Rectangle bounds)
        {
            var polyline = rect as Polyline;
            if (polyline != null)
            {
                // Vertices 0 and 2 are taken as opposite corners of the rectangle. Example:
                // (50,80) and (10,20) give LeftBottom (10,20) and RightTop (50,80).
                var p1 = polyline.GetPoint3dAt(0);
                var p2 = polyline.GetPoint3dAt(2);
                return new Rectangle
                {
                    LeftBottom = new Point3D(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), 0),
                    RightTop = new Point3D(Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y), 0)
                };
            }
            else
            {
                return bounds;
            }
        }
    }
}
