/*
 * Lets the user pick areas and entities in the active drawing and inserts frame blocks that carry
 * frame settings. DragRectangle drags an outline. It then inserts a block reference on the
 * "tormetro" layer, on top of a definition that GetBlockID reuses or builds, and AddFrameMarker
 * tags that reference with Xrecords. SelectWindow returns a dragged rectangle, either in world
 * coordinates or in the local space of a frame. SelectAtt, SelectTextLayer and SelectFrameLayer
 * resolve a picked entity to an attribute tag or a layer name. For block references they recurse
 * into the block definitions and keep a shared list of the enclosing references. Every public
 * entry point locks the active document and does its database work inside a transaction that it
 * commits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Geo = Welnolia.Tormetro.Core.Geometry;
using CyvovelApp = EvnoTec.ZaldeLix.ApplicationServices.Application;
using CyvovelDb = EvnoTec.ZaldeLix.DatabaseServices;
using CyvovelEd = EvnoTec.ZaldeLix.EditorInput;
using CyvovelGeo = EvnoTec.ZaldeLix.Geometry;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// Each public method works on whatever document is active when it is called, so one instance
    /// can serve several documents. The instance holds no state of its own; only the static frame
    /// colour is shared.
    /// </summary>
    class Jigger : Core.Interface.IJigger
    {
        /// <summary>
        /// Shared by every instance, and read only when GetLayerID has to create the layer.
        /// Changing it later does not recolour a layer that already exists.
        /// </summary>
        static System.Drawing.Color _frameColor = DwgHelper.FrameColor;
        /// <summary>
        /// Each new instance reads the current frame colour into the shared static field. A layer
        /// created afterwards uses the colour that was current when the newest Jigger was
        /// constructed.
        /// </summary>
        public Jigger()
        {            
            _frameColor = DwgHelper.FrameColor;
        }

        /// <summary>
        /// Returns Finish only after the user has confirmed the drag and the frame block has been
        /// committed. On Cancel, and on any other prompt status, rect stays null. width and height
        /// are the frame's size before rotation, and scale and frame are passed on to the block
        /// definition and its markers.
        /// </summary>
        public Core.Interface.JiggerStatus DragRectangle(Geo.Point3D startPt,
            double width,
            double height,
            Core.Entity.Rotation rotation,
            double scale,
            Core.Entity.Frame frame,
            out Geo.Rectangle rect)
        {
            // Set to null first so that each early return leaves the out value defined; only the
            // Finish path fills it.
            rect = null;
            // The lock is held across the drag and the transaction, because the method writes to
            // the block table and the layer.
            var doc = CyvovelApp.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                var ed = doc.Editor;
                var db = doc.Database;
                var start = new CyvovelGeo.Point3d(startPt.X, startPt.Y, startPt.Z);
                double rectWidth = width;
                double rectHeight = height;
                // Rotation90 and Rotation270 turn the frame a quarter turn, so the dragged outline swaps sides:
                // a 420 x 297 frame drags as 297 x 420. The unswapped width and height still go to
                // AppendMyFrame, because the block is drawn unrotated and then turned.
                if (rotation == Core.Entity.Rotation.Rotation90 || rotation == Core.Entity.Rotation.Rotation270)
                {
                    rectWidth = height;
                    rectHeight = width;
                }
                // The jigger receives the swapped, on-screen size. Its Rect entity becomes the
                // source of both the extents and the rectangle that is returned.
                var jigger = new RectJigger(start, rectWidth, rectHeight);
                // Drag blocks until the user confirms or cancels. The try/finally starts after it,
                // so the finally still disposes the jigger's Rect whatever the status turns out to
                // be.
                var ret = ed.Drag(jigger);
                try
                {
                    // Only an OK status writes to the database. Nothing is inserted on Cancel or
                    // on an error status.
                    if (ret.Status == CyvovelEd.PromptStatus.OK)
                    {
                        // The frame goes into whichever space is current, model or paper, so that
                        // it lands where the user dragged it.
                        var spaceName = DwgHelper.InModelSpace() ? CyvovelDb.BlockTableRecord.ModelSpace 
                            : CyvovelDb.BlockTableRecord.PaperSpace;
                        using (var tr = db.TransactionManager.StartTransaction())
                        {
                            using (var bt = (CyvovelDb.BlockTable)tr.GetObject(db.BlockTableId, CyvovelDb.OpenMode.ForWrite))
                            using (var btr = (CyvovelDb.BlockTableRecord)tr.GetObject(bt[spaceName],
                                CyvovelDb.OpenMode.ForWrite))
                            {
                                // Finds the "tormetro" layer or creates it inside this same
                                // transaction. A layer created here disappears again if the
                                // transaction is not committed.
                                var layerId = GetLayerID(db.LayerTableId, tr);
                                using (var layer = tr.GetObject(layerId, CyvovelDb.OpenMode.ForWrite)
                                    as CyvovelDb.LayerTableRecord)
                                {
                                    // A frozen layer would hide the new frame, so the layer is
                                    // thawed before the block is appended.
                                    if (layer.IsFrozen)
                                        layer.IsFrozen = false;
                                    // The extents of the dragged outline give the bounds that
                                    // ComputeBlockPosition uses to pick the insertion corner.
                                    // box.Value is read without a check, so this path expects the
                                    // outline to have extents.
                                    var box = jigger.Rect.TryGetExtent(tr);                                    
                                    // The insertion is marked as a standard frame (true) with
                                    // manual left at its default. rect is filled from the dragged
                                    // outline, or from the extents if the outline is not a
                                    // polyline.
                                    var blockReference = AppendMyFrame(db, bt, btr, layerId, jigger.Rect,
                                        new Geo.Rectangle
                                        {
                                            LeftBottom = box.Value.MinPoint.ToYCTPoint(),
                                            RightTop = box.Value.MaxPoint.ToYCTPoint()
                                        }, 
                                        frame, width, height, rotation, scale, true, tr, out rect);
                                    jigger.Rect?.Dispose();                                    
                                }
                            }
                            // Commit makes the block reference, its markers and any new layer or
                            // definition permanent together.
                            tr.Commit();
                        }
                        return Core.Interface.JiggerStatus.Finish;
                    }
                    else if(ret.Status == CyvovelEd.PromptStatus.Cancel)
                    {
                        return Core.Interface.JiggerStatus.Cancel;
                    }
                    else
                    {
                        // Any status other than OK or Cancel is logged and reported as Error.
                        Core.Common.Logger.Default.ErrorFormat("Jigger status: {0}", ret.Status);
                        return Core.Interface.JiggerStatus.Error;
                    }
                }
                finally
                {
                    // Runs on every exit path and frees the jigger's temporary outline entity.
                    // UpdateScreen then clears any drag graphics that are left on screen.
                    jigger.Rect?.Dispose();
                    ed.UpdateScreen();
                }
            }
        }
        /// <summary>
        /// With frame geometry, the window is picked in the frame's local coordinates and rect
        /// holds local bounds. A null geometry falls through to the world-coordinate overload
        /// below.
        /// </summary>
        public bool SelectWindow(string name, Geo.FrameGeometry geometry, out Geo.Rectangle rect)
        {
            if(geometry == null)
            {
                return SelectWindow(name, out rect);
            }
            rect = null;
            var doc = CyvovelApp.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                var ed = doc.Editor;
                var frameToWorld = DwgHelper.FrameToWorld(geometry);
                // The user's ortho setting is saved here so that the finally block can put it back
                // after the forced reset.
                var orthoModeOn = (short)CyvovelApp.GetSystemVariable("ORTHOMODE");
                WindowJigger jigger = null;
                try
                {
                    // Ortho is turned off so that the second corner can move in both axes. Unlike
                    // the other overload, this one always writes 0 and always restores the saved
                    // value.
                    CyvovelApp.SetSystemVariable("ORTHOMODE", (short)0);
                    // The prompt text is the caller's name followed by a fixed suffix.
                    CyvovelEd.PromptPointResult srcPs = ed.GetPoint(name + "区域起始点");
                    if (srcPs.Status != CyvovelEd.PromptStatus.OK)
                    {
                        return false;
                    }
                    // GetPoint returns UCS coordinates. Converting them to world coordinates first
                    // keeps the next step right when the UCS is not the world system.
                    var jiggerStart = srcPs.Value.TransformBy(ed.CurrentUserCoordinateSystem);
                    // The inverse of frame-to-world maps the world point into the frame's own
                    // space. The Z value is then dropped to 0, so the drag happens in the frame's
                    // plane.
                    var localStart = jiggerStart.TransformBy(frameToWorld.Inverse());
                    jigger = new WindowJigger(new CyvovelGeo.Point3d(localStart.X, localStart.Y, 0),
                        frameToWorld);
                    var ret = ed.Drag(jigger);
                    if (ret.Status != CyvovelEd.PromptStatus.OK)
                    {
                        return false;
                    } 
                    // LocalBounds comes from the jigger's state after the drag. No transaction is
                    // needed here, because nothing is read from the database.
                    rect = jigger.LocalBounds;
                    return true;
                }
                finally
                {
                    // The jigger is null if the first prompt failed, so both accesses use
                    // null-conditional operators.
                    jigger?.Rect?.Dispose();
                    CyvovelApp.SetSystemVariable("ORTHOMODE", orthoModeOn);
                }
            }
        }
        /// <summary>
        /// Returns a world-coordinate rectangle. It is false if either prompt is not OK, and rect
        /// then stays null.
        /// </summary>
        public bool SelectWindow(string name, out Geo.Rectangle rect)
        {            
            rect = null;
            var doc = CyvovelApp.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                var ed = doc.Editor;
                var db = doc.Database;
                // The system variable is written only when ortho was on, so a drawing where ortho
                // is already off is left untouched.
                var orthoModeOn = (short)CyvovelApp.GetSystemVariable("ORTHOMODE");                
                if (orthoModeOn != 0)
                {
                    CyvovelApp.SetSystemVariable("ORTHOMODE", (short)0);
                }
                try
                {
                    CyvovelEd.PromptPointResult srcPs = ed.GetPoint(name + "区域起始点");
                    if (srcPs.Status != CyvovelEd.PromptStatus.OK)
                    {
                        return false;
                    }
                    var start = srcPs.Value.TransformBy(ed.CurrentUserCoordinateSystem);
                    // The window starts at the picked world point with a size of zero, and the
                    // drag grows it from there.
                    var jigger = new WindowJigger(new CyvovelGeo.Point3d(start.X, start.Y, start.Z), 0, 0);
                    var ret = ed.Drag(jigger);
                    if (ret.Status == CyvovelEd.PromptStatus.OK)
                    {
                        using (var tr = db.TransactionManager.StartTransaction())
                        {
                            // Extents are read before the outline is converted. If the outline is
                            // not a polyline, ToYCTRect falls back to this box.
                            var box = jigger.Rect.TryGetExtent(tr);
                            // For a polyline outline, vertices 0 and 2 give the corners,
                            // normalised with min and max. Dragging up-left therefore still yields
                            // LeftBottom below and to the left of RightTop.
                            rect = ToYCTRect(tr, jigger.Rect, 
                                new Geo.Rectangle
                                {
                                    LeftBottom = box.Value.MinPoint.ToYCTPoint(),
                                    RightTop = box.Value.MaxPoint.ToYCTPoint()
                                });
                            jigger.Rect?.Dispose();
                            tr.Commit();
                        }
                        return true;
                    }
                    jigger.Rect?.Dispose();
                    return false;
                }
                finally
                {
                    // The saved value is restored under the same condition it was cleared under,
                    // so the two writes always come in pairs.
                    if (orthoModeOn != 0)
                    {
                        CyvovelApp.SetSystemVariable("ORTHOMODE", orthoModeOn);
                    }
                }
            }
        }
        /// <summary>
        /// Returns false only when the entity prompt is not OK. Any successful pick returns true,
        /// even if no tag was found; attName is then empty.
        /// </summary>
        public bool SelectAtt(string name, ref string attName)
        { 
            var doc = CyvovelApp.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                var ed = doc.Editor;
                CyvovelEd.PromptEntityOptions ceo = new CyvovelEd.PromptEntityOptions("请选择" + name);
                var per = ed.GetEntity(ceo);
                if (per.Status != CyvovelEd.PromptStatus.OK)
                {
                    return false;
                }
                var objId = per.ObjectId;            
                using (var tr = doc.Database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // Opened with openErased true and forceOpenOnLockedLayer true, so the
                        // picked object can be read even on a locked layer.
                        var ent = tr.GetObject(objId, CyvovelDb.OpenMode.ForRead, true, true);                                       
                        if (ent is CyvovelDb.AttributeDefinition)
                        {
                            // For a bare attribute definition this takes its tag, as the block
                            // reference path does.
                            attName = (ent as CyvovelDb.AttributeDefinition).Tag;
                        }
                        else if (ent is CyvovelDb.BlockReference)
                        {
                            // The search starts with an empty list of enclosing references and
                            // uses the raw picked point. A miss leaves tag empty, and attName is
                            // overwritten with it.
                            SelectAtt(ent as CyvovelDb.BlockReference, new List<CyvovelDb.BlockReference>(), tr, per.PickedPoint, out var tag);
                            attName = tag;
                        }
                        else
                        {
                            // Any other picked entity type clears attName rather than keeping the
                            // value the caller passed in.
                            attName = string.Empty;
                        }
                    }
                    finally
                    {
                        // The transaction only reads, but it is committed in finally so that it
                        // ends the same way whether or not the body throws.
                        tr.Commit();
                    }
                }           
            }
            // Reaching this line means the pick succeeded, so the caller has to test attName for
            // emptiness to tell a hit from a miss.
            return true;
        }
        /// <summary>
        /// Depth-first search for the visible attribute under pickedPoint. It tries blockRef's own
        /// attribute references, then walks the definition's entities and recurses into nested
        /// references that contain the point. blockReferences holds the chain of references
        /// enclosing the current level, and it is restored on every exit.
        /// </summary>
        private bool SelectAtt(CyvovelDb.BlockReference blockRef,
            List<CyvovelDb.BlockReference> blockReferences,
            CyvovelDb.Transaction trans, CyvovelGeo.Point3d pickedPoint, out string tag)
        {
            tag = string.Empty;
            string attTag = string.Empty;            
            // Attribute references sit directly on blockRef, so they are checked before the
            // definition is walked. A hit there ends the search at once.
            if(SelectAttInAttributeCollection(blockRef, blockReferences, trans, pickedPoint, out attTag))
            {
                tag = attTag;
                return true;
            }            
            using (var btr = trans.GetObject(blockRef.BlockTableRecord,
                    CyvovelDb.OpenMode.ForRead, true, true) as CyvovelDb.BlockTableRecord)
            {
                // blockRef is pushed while its definition is walked, so extents computed for its
                // children take the whole nesting chain into account. The finally pops it even
                // after an early return.
                blockReferences.Add(blockRef);
                try
                {
                    foreach (CyvovelDb.ObjectId objId in btr)
                    {
                        try // 限制异常捕获范围到单个对象处理
                        {
                            using (var ent = trans.GetObject(objId, CyvovelDb.OpenMode.ForRead, true, true))
                            {
                                CyvovelDb.Extents3d? ext = null; // 每次迭代初始化
                                // A definition's attribute definition counts only through the
                                // matching visible attribute reference on blockRef. Its extents
                                // and tag come from that reference, not from the definition.
                                if (ent is CyvovelDb.AttributeDefinition attDef)
                                {
                                    if (!attDef.Visible)
                                        continue;
                                    if (!FindAttributeTag(attDef,
                                        blockRef.AttributeCollection, trans, out attTag, out ext))
                                    {
                                        continue;
                                    }
                                }
                                else if(ent is CyvovelDb.BlockReference)
                                {
                                    // A nested reference is tested against its own extents in the
                                    // enclosing chain before the method recurses. Branches that
                                    // cannot contain the point are pruned this way.
                                    var sbRef = ent as CyvovelDb.BlockReference;
                                    ext = sbRef.TryGetExtent(trans);
                                    if (ext.HasValue)
                                    {
                                        // Called with false because this is a nested block
                                        // reference, not an attribute. The attribute paths pass
                                        // true.
                                        var local = DwgHelper.GetLocalExtents(ext.Value, blockReferences, false);
                                        var minPt = local.MinPoint;
                                        var maxPt = local.MaxPoint;
                                        // Min and max put the corners back in order after the
                                        // mapping. If the mapped corners came back as (10,5) and
                                        // (2,8), the box becomes (2,5)-(10,8).
                                        var leftBottom = new CyvovelGeo.Point3d(Math.Min(minPt.X, maxPt.X), Math.Min(minPt.Y, maxPt.Y), 0);
                                        var rightTop = new CyvovelGeo.Point3d(Math.Max(minPt.X, maxPt.X), Math.Max(minPt.Y, maxPt.Y), 0);
                                        // The picked point serves as both window corners with
                                        // tolerance 1, which amounts to a point-in-box test. &&
                                        // means the method recurses only when the box contains the
                                        // point.
                                        if (DwgDatabase.InWindow(new CyvovelDb.Extents3d(leftBottom, rightTop),
                                            pickedPoint, pickedPoint, 1)
                                            && SelectAtt(sbRef, blockReferences, trans, pickedPoint, out attTag))
                                        {
                                            tag = attTag;
                                            return true;
                                        }
                                    }
                                    // A nested reference that does not yield a tag is skipped. The
                                    // shared hit test below is for attribute definitions only.
                                    continue;
                                }
                                else
                                {
                                    continue;
                                }
                                // Reached only for attribute definitions that had a matching
                                // reference. A null extent means the attribute cannot be hit.
                                if (ext == null)
                                    continue;
                                CyvovelDb.Extents3d item = ext.Value;
                                
                                // attTag was set by FindAttributeTag for this same entity, so the
                                // tag that is returned matches the extents that were tested.
                                if (DwgDatabase.InWindow(DwgHelper.GetLocalExtents(item, blockReferences,
                                    ent is CyvovelDb.AttributeDefinition),
                                    pickedPoint, pickedPoint, 1))
                                {
                                    tag = attTag;
                                    return true;
                                }
                            }
                        }
                        catch (Exception ex) // 捕获单个对象错误
                        {
                            // A failure on one entity is logged and uploaded, and the loop carries
                            // on with the next entity instead of giving up on the block.
                            Core.Common.Logger.Default.Error("SelectAtt", ex);
                            new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
                        }
                    }
                }
                finally
                {
                    // Pops blockRef so that the caller's chain is the same as before this level
                    // ran.
                    blockReferences.Remove(blockRef);
                }
            }
            // Nothing at this level or below contains the point, so false is returned with tag
            // still empty.
            return false;
        }
        /// <summary>
        /// 遍历块属性集合进行选择
        /// </summary>
        private bool SelectAttInAttributeCollection(CyvovelDb.BlockReference blockRef,
            List<CyvovelDb.BlockReference> blockReferences,
            CyvovelDb.Transaction trans, CyvovelGeo.Point3d pickedPoint, out string tag)
        {
            tag = string.Empty;
            // A reference that has no attributes skips the push and pop and returns false straight
            // away.
            if (blockRef.AttributeCollection == null || blockRef.AttributeCollection.Count < 1)
                return false;
            string attTag = string.Empty;
            // blockRef is pushed so that its attribute extents are mapped with it as the innermost
            // level. The finally pops it on every return.
            blockReferences.Add(blockRef);
            try
            {
                foreach (CyvovelDb.ObjectId attId in blockRef.AttributeCollection)
                {
                    using (var attReference = trans.GetObject(attId, CyvovelDb.OpenMode.ForRead, true, true)
                        as CyvovelDb.AttributeReference)
                    {
                        // Anything that is not an attribute reference, and any attribute that is
                        // not visible, cannot be selected and is skipped.
                        if (attReference == null || !attReference.Visible)
                            continue;
                        // The tag is recorded before the extent check but returned only on a hit.
                        // A miss leaves the out value empty.
                        attTag = attReference.Tag;
                        var ext = attReference.TryGetExtent(trans);
                        if (ext == null)
                            continue;
                        CyvovelDb.Extents3d item = ext.Value;

                        // The extents are checked with the attribute flag set to true, and the
                        // check is the same point-in-box test with tolerance 1.
                        if (DwgDatabase.InWindow(DwgHelper.GetLocalExtents(item, blockReferences, true),
                            pickedPoint, pickedPoint, 1))
                        {
                            tag = attTag;
                            return true;
                        }
                    }
                }
            }
            finally
            {
                // Pops blockRef so that SelectAtt can push it again for its own walk of the
                // definition.
                blockReferences.Remove(blockRef);
            }        
            return false;
        }
        /// <summary>
        /// Matches a definition to a reference by exact, case-sensitive Tag equality and takes the
        /// first visible match. Both out values are cleared when nothing matches.
        /// </summary>
        private bool FindAttributeTag(CyvovelDb.AttributeDefinition attDef,
            CyvovelDb.AttributeCollection attrList, CyvovelDb.Transaction tr,
            out string tag, out CyvovelDb.Extents3d? bounds)
        {
            foreach (CyvovelDb.ObjectId id in attrList)
            {
                using (var attRef = tr.GetObject(id, CyvovelDb.OpenMode.ForRead, true, true) as CyvovelDb.AttributeReference)
                {
                    if (attRef != null && (attRef.Tag == attDef.Tag) && attRef.Visible)
                    {
                        tag = attRef.Tag;
                        // bounds can still be null if the reference has no extents, and callers
                        // then skip the attribute even though true was returned.
                        bounds = attRef.TryGetExtent(tr);
                        return true;
                    }
                }
            }
            bounds = null;
            tag = string.Empty;
            return false;
        }
        /// <summary>
        /// Resolves the picked entity to the layer of the text it represents. Plain text entities
        /// give their own layer, and block references are searched for the text under the pick.
        /// Returns false only when the prompt is not OK.
        /// </summary>
        public bool SelectTextLayer(string name, ref string layerName)
        {
            // Cleared first, so every path that finds nothing leaves an empty layer name.
            layerName = string.Empty;
            var doc = CyvovelApp.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                var ed = doc.Editor;
                CyvovelEd.PromptEntityOptions ceo = new CyvovelEd.PromptEntityOptions("请选择" + name);
                var per = ed.GetEntity(ceo);
                if (per.Status != CyvovelEd.PromptStatus.OK)
                {
                    return false;
                }
                var objId = per.ObjectId;
                using (var tr = doc.Database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // The object is opened even if it is erased or sits on a locked layer, so
                        // its layer can be read in either case.
                        var ent = tr.GetObject(objId, CyvovelDb.OpenMode.ForRead, true, true);
                        if (ent is CyvovelDb.AttributeDefinition)
                        {
                            layerName = (ent as CyvovelDb.AttributeDefinition).Layer;
                        }
                        else if (ent is CyvovelDb.DBText)
                        {
                            layerName = (ent as CyvovelDb.DBText).Layer;
                        }
                        else if (ent is CyvovelDb.MText)
                        {
                            layerName = (ent as CyvovelDb.MText).Layer;
                        }
                        else if (ent is CyvovelDb.BlockReference)
                        {
                            // The out parameter is named tag, but it receives the layer of the
                            // text hit inside the block, or an empty string on a miss.
                            SelectTextLayer(ent as CyvovelDb.BlockReference, new List<CyvovelDb.BlockReference>(), 
                                tr, per.PickedPoint, out var tag);
                            layerName = tag;
                        }
                        else if(ent.GetType().FullName.Equals("EvnoTec.ZwCAD.DatabaseServices.ImpEntity")
                            && TCHHelper.TryGetText(ent, out string text, out var start, out var end))
                        {
                            // This branch matches by full type name, because the entity is not one
                            // of the typed classes above. Its layer is used only if
                            // TCHHelper.TryGetText reports text for it.
                            layerName = (ent as CyvovelDb.Entity).Layer;
                        }
                        else
                        {
                            layerName = string.Empty;
                        }
                    }
                    finally
                    {
                        tr.Commit();
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Same depth-first walk as the private SelectAtt, but it looks for text, multiline text,
        /// attribute or special text entities under the pick and returns the layer of the first
        /// hit. Nested references return the layer found below them directly.
        /// </summary>
        private bool SelectTextLayer(CyvovelDb.BlockReference blockRef, List<CyvovelDb.BlockReference> blockReferences, 
            CyvovelDb.Transaction trans, CyvovelGeo.Point3d pickedPoint, out string layerName)
        {
            layerName = string.Empty;
            using (var btr = trans.GetObject(blockRef.BlockTableRecord,
                     CyvovelDb.OpenMode.ForRead, true, true) as CyvovelDb.BlockTableRecord)
            {
                blockReferences.Add(blockRef);
                // Becomes true once TryGetText flags one special entity as the first text. After
                // that, further special entities in this definition are checked only if
                // IsNativeMutiText is true for them.
                bool FirstText = false;
                try
                {
                    foreach (CyvovelDb.ObjectId objId in btr)
                    {
                        try // 限制异常捕获范围到单个对象处理
                        {
                            using (var ent = trans.GetObject(objId, CyvovelDb.OpenMode.ForRead, true, true))
                            {
                                // Non-entity objects in the definition carry no layer, so they are
                                // skipped before any casts.
                                if (!(ent is CyvovelDb.Entity))
                                    continue;
                                CyvovelDb.Extents3d? ext = null; // 每次迭代初始化
                                if (ent is CyvovelDb.AttributeDefinition attDef)
                                {
                                    if (!attDef.Visible)
                                        continue;
                                    // The tag is not used here. The call only confirms that a
                                    // matching visible attribute reference exists and supplies its
                                    // extents.
                                    if (!FindAttributeTag(attDef,
                                        blockRef.AttributeCollection, trans, out string tag, out ext))
                                    {
                                        continue;
                                    }
                                }
                                else if (ent is CyvovelDb.DBText dbText)
                                {
                                    if (!dbText.Visible)
                                        continue;
                                    // Text extents come from DwgDatabase.TryGetExtent, not from
                                    // the transaction-based overload used for block references.
                                    ext = DwgDatabase.TryGetExtent(dbText);
                                }
                                else if (ent is CyvovelDb.MText mText)
                                {
                                    if (!mText.Visible)
                                        continue;
                                    ext = DwgDatabase.TryGetExtent(mText);
                                }
                                else if (ent is CyvovelDb.BlockReference subRef)
                                {
                                    // A nested reference is pruned by its ordered local box in the
                                    // same way as in SelectAtt. On a hit, layerName comes straight
                                    // from the recursive call.
                                    ext = subRef.TryGetExtent(trans);
                                    if (ext.HasValue)
                                    {
                                        var local = DwgHelper.GetLocalExtents(ext.Value, blockReferences, false);
                                        var minPt = local.MinPoint;
                                        var maxPt = local.MaxPoint;
                                        var leftBottom = new CyvovelGeo.Point3d(Math.Min(minPt.X, maxPt.X), Math.Min(minPt.Y, maxPt.Y), 0);
                                        var rightTop = new CyvovelGeo.Point3d(Math.Max(minPt.X, maxPt.X), Math.Max(minPt.Y, maxPt.Y), 0);
                                        if (DwgDatabase.InWindow(new CyvovelDb.Extents3d(leftBottom, rightTop),
                                            pickedPoint, pickedPoint, 1)
                                            && SelectTextLayer(subRef, blockReferences, trans, pickedPoint, out layerName))
                                        {
                                            return true;
                                        }
                                    }
                                    continue;
                                }
                                else if (ent.GetType().FullName.Equals("EvnoTec.ZwCAD.DatabaseServices.ImpEntity"))
                                {
                                    // Special entities are processed until one reports first text.
                                    // After that, only those IsNativeMutiText accepts get through.
                                    if(!FirstText || TCHHelper.IsNativeMutiText(ent))
                                    {
                                        var entity = ent as CyvovelDb.Entity;
                                        if (!entity.Visible)
                                            continue;
                                        bool isFirstText = false;
                                        // isFirstText is ORed into FirstText before found is
                                        // checked. A first-text entity with no text found
                                        // therefore still shuts out the later ones.
                                        bool found = TCHHelper.TryGetText(ent, out string text,
                                            out var start, out var end, out isFirstText);
                                        FirstText |= isFirstText;
                                        if (!found)
                                            continue;
                                        ext = entity.TryGetExtent(trans);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                                if (ext == null)
                                    continue;
                                CyvovelDb.Extents3d item = ext.Value;                                
                                // The attribute flag is true only for attribute definitions. For
                                // those, the extents were taken from the matching reference.
                                if (DwgDatabase.InWindow(DwgHelper.GetLocalExtents(item, blockReferences, 
                                    ent is CyvovelDb.AttributeDefinition),
                                    pickedPoint, pickedPoint, 1))
                                {
                                    // The layer reported is the layer of the definition entity
                                    // that was hit, not that of any attribute reference.
                                    layerName = (ent as CyvovelDb.Entity).Layer;
                                    return true;
                                }
                            }
                        }
                        catch (Exception ex) // 捕获单个对象错误
                        {
                            // A failing entity is logged and uploaded, and the walk continues.
                            Core.Common.Logger.Default.Error("SelectLayer", ex);
                            new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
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
        /// Reports the layer of any picked entity, without looking inside blocks. Returns false
        /// only when the prompt is not OK.
        /// </summary>
        public bool SelectFrameLayer(string name, ref string layerName)
        {
            layerName = string.Empty;
            var doc = CyvovelApp.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                var ed = doc.Editor;
                CyvovelEd.PromptEntityOptions ceo = new CyvovelEd.PromptEntityOptions("请选择" + name);
                // The frame layer may be locked, so picks on locked layers are allowed here.
                ceo.AllowObjectOnLockedLayer = true;
                var per = ed.GetEntity(ceo);
                
                if (per.Status != CyvovelEd.PromptStatus.OK)
                {
                    return false;
                }
                var objId = per.ObjectId;
                using (var tr = doc.Database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        var ent = tr.GetObject(objId, CyvovelDb.OpenMode.ForRead, true, true);                    
                        // An object that is not an entity leaves layerName empty, but the method
                        // still returns true.
                        if (ent is CyvovelDb.Entity entity)
                        {
                            layerName = entity.Layer;
                        }
                    }
                    finally
                    {
                        tr.Commit();
                    }
                }
            }
            return true;
        }
        #region Public helper methods        
        /// <summary>
        /// Inserts one frame at bounds. The definition comes from GetBlockID and the reference is
        /// placed by ComputeBlockPosition and turned by rotation, then tagged by AddFrameMarker.
        /// The caller owns the transaction and must commit it, and btr must already be open for
        /// write.
        /// </summary>
        public static CyvovelDb.BlockReference AppendMyFrame(CyvovelDb.Database db,
            CyvovelDb.BlockTable blockTable,
            CyvovelDb.BlockTableRecord btr,
            CyvovelDb.ObjectId layerID,
            CyvovelDb.Entity rectEntity,
            Geo.Rectangle bounds,
            Core.Entity.Frame frame,
            double width,
            double height,
            Core.Entity.Rotation rotation,
            double scale,
            bool isStardandFrame,
            CyvovelDb.Transaction tr,
            out Geo.Rectangle rect,
            bool manual = false)
        {
            // Definitions are shared by every insertion with the same size, scale and frame ID, so
            // nothing is redrawn when one is reused.
            var btrId = GetBlockID(db, layerID, tr, width, height, scale, frame, manual);           
            // The insertion point depends on rotation, because the block's local origin ends up at
            // a different corner of bounds after the turn.
            var blockRef = new CyvovelDb.BlockReference(ComputeBlockPosition(bounds, rotation), btrId);
            blockRef.LayerId = layerID;
            // The enum's integer value is multiplied by a quarter turn in radians. A value of 2,
            // for example, gives π.
            blockRef.Rotation = (int)rotation * Math.PI / 2;
            // The reference must be appended to the space and registered with the transaction
            // before it gets an extension dictionary in AddFrameMarker.
            btr.AppendEntity(blockRef);
            tr.AddNewlyCreatedDBObject(blockRef, true);
            // The markers go on the block reference, so each insertion carries its own copy of the
            // settings.
            AddFrameMarker(frame.ID, width, height, scale, manual, isStardandFrame, blockRef, tr);
            // rect is derived from rectEntity's corners, with bounds as the fallback. It does not
            // depend on the block that was inserted.
            rect = ToYCTRect(tr, rectEntity, bounds);
            return blockRef;
        }
        /// <summary>
        /// The definition outline runs from (0,0) to (width,height), and a turn moves it around the
        /// insertion point. Each case puts the local origin at the corner that keeps the turned
        /// outline inside bounds.
        /// </summary>
        private static CyvovelGeo.Point3d ComputeBlockPosition(Geo.Rectangle bounds, Core.Entity.Rotation rotation)
        {
            switch (rotation)
            {
                // With no turn, the outline extends right and up from the origin, so the origin is
                // bounds' left-bottom corner.
                case Core.Entity.Rotation.Rotation0:
                    return bounds.LeftBottom.ToACPoint();
                // A quarter turn counterclockwise sends the width upward and the height leftward.
                // For bounds (0,0)-(297,420), the origin is therefore (297,0).
                case Core.Entity.Rotation.Rotation90:
                    return new CyvovelGeo.Point3d(bounds.RightTop.X, bounds.LeftBottom.Y, 0);
                // A half turn sends the outline left and down from the origin, so the origin is
                // the right-top corner.
                case Core.Entity.Rotation.Rotation180:
                    return bounds.RightTop.ToACPoint();
                // Three quarter turns send the width downward and the height to the right, so the
                // origin is the left-top corner.
                case Core.Entity.Rotation.Rotation270:
                    return new CyvovelGeo.Point3d(bounds.LeftBottom.X, bounds.RightTop.Y, 0);
                // An unknown rotation falls back to the unturned placement.
                default:
                    return bounds.LeftBottom.ToACPoint();
            }
        }
        /// <summary>
        /// Finds the "tormetro" layer or creates it, non-printing and in the frame colour. Later
        /// colour changes do not touch an existing layer.
        /// </summary>
        public static CyvovelDb.ObjectId GetLayerID(CyvovelDb.ObjectId layerTableID, CyvovelDb.Transaction tr)
        {
            // The table is opened for write because a new layer may be added. An existing layer is
            // returned unchanged.
            using (var lt = tr.GetObject(layerTableID, CyvovelDb.OpenMode.ForWrite, true, true) as CyvovelDb.LayerTable)
            {
                if (lt.Has("tormetro"))
                {
                    return lt["tormetro"];
                }              
                // The new layer takes the shared frame colour at the moment of creation.
                var rec = new CyvovelDb.LayerTableRecord();
                rec.Name = "tormetro";
                rec.Color = EvnoTec.ZaldeLix.Colors.Color.FromColor(_frameColor);
                // The layer does not plot, so frames drawn on it show on screen but not in plotted
                // output.
                rec.IsPlottable = false;
                lt.Add(rec);
                tr.AddNewlyCreatedDBObject(rec, true);                           
                return rec.Id;
            }
        }
        /// <summary>
        /// Returns the ID of a block definition holding a closed width×height outline, plus a size
        /// and scale label if the settings ask for one. A definition with the same name is reused
        /// when it is still valid.
        /// </summary>
        private static CyvovelDb.ObjectId GetBlockID(CyvovelDb.Database db, CyvovelDb.ObjectId layerId, CyvovelDb.Transaction tr, double width, double height, double scale,
            Core.Entity.Frame frame,bool manual = false)
        {
            // The layer is made usable before any entity is placed on it, including in the reuse
            // case.
            openTormetroLayer(layerId, tr);
            // The name joins the frame's measurement, the requested size, the scale and the frame
            // ID. Width 420, height 297, scale 100 and ID 5, with a measurement of 420×297, give
            // "yct-420-297-420-297-100-5". Any change in these values creates a separate
            // definition.
            string id = $"yct-{frame.Measurement.Width}-{frame.Measurement.Height}-{width}-{height}-{scale}-{frame.ID}";
            using (var bt = tr.GetObject(db.BlockTableId, CyvovelDb.OpenMode.ForWrite, true, true) as CyvovelDb.BlockTable)
            {
                // An existing name is reused only if validBlockTableRecord accepts it. If that
                // check throws, id picks up a time suffix, so the record created next gets a fresh
                // name.
                if (bt.Has(id))
                {
                    var oid = bt[id];
                    if (validBlockTableRecord(tr, oid, ref id))
                    {
                        // Reused frame entities may have been modified by users (e.g. setting color to red)
                        NormalizeFrameDisplay(tr, oid);
                        return oid;
                    }
                }
                // A new definition is added to the table and registered before entities are
                // appended to it.
                var btr = new CyvovelDb.BlockTableRecord();
                btr.Name = id;
                var btrId = bt.Add(btr);
                tr.AddNewlyCreatedDBObject(btr, true);
                var poly = new CyvovelDb.Polyline();
                poly.LayerId = layerId;
                poly.Closed = true;
                // The vertices run counterclockwise from the origin: (0,0), (0,h), (w,h), (w,0).
                // Vertex 1 is the top-left corner that CreateFrameText anchors to.
                poly.AddVertexAt(0, new CyvovelGeo.Point2d(0, 0), 0, 0, 0);
                poly.AddVertexAt(1, new CyvovelGeo.Point2d(0, height), 0, 0, 0);
                poly.AddVertexAt(2, new CyvovelGeo.Point2d(width, height), 0, 0, 0);
                poly.AddVertexAt(3, new CyvovelGeo.Point2d(width, 0), 0, 0, 0);
                // The outline gets explicit colour index 7, the same value NormalizeFrameDisplay
                // puts back on a reused definition.
                poly.ColorIndex = 7;
                btr.AppendEntity(poly);
                tr.AddNewlyCreatedDBObject(poly, true);
                // The label is added only when a new definition is built. A reused definition
                // keeps whatever label it already had.
                if (Core.Entity.YCTSettings.Instance.ShowFrameSizeAndScale)
                {
                    var text = CreateFrameText(tr, db, poly, frame, scale);
                    text.LayerId = layerId;
                    btr.AppendEntity(text);
                    tr.AddNewlyCreatedDBObject(text, true);
                }                              
                return btrId;
            }           
        }

        /// <summary>
        /// Reset any user-modified color on yct-* block table record entities back to color index 7.
        /// </summary>
        internal static void NormalizeFrameDisplay(CyvovelDb.Transaction tr, CyvovelDb.ObjectId definitionId)
        {
            // Opened for read, so a definition whose entities are already correct is never opened
            // for write.
            var btr = (CyvovelDb.BlockTableRecord)tr.GetObject(definitionId, CyvovelDb.OpenMode.ForRead);
            // Only frame definitions are touched, matched by a case-insensitive prefix. Any other
            // definition is left as it is.
            if (!btr.Name.StartsWith("yct-", System.StringComparison.OrdinalIgnoreCase)) return;

            foreach (CyvovelDb.ObjectId entId in btr)
            {
                var ent = tr.GetObject(entId, CyvovelDb.OpenMode.ForRead) as CyvovelDb.Entity;
                if (ent is CyvovelDb.Polyline || ent is CyvovelDb.DBText)
                {
                    // Only touch frame-owned entities (layer "tormetro")
                    if (string.Equals(ent.Layer, "tormetro", System.StringComparison.OrdinalIgnoreCase))
                    {
                        // An entity is rewritten only if its colour is not index 7 by ACI.
                        // ByLayer, ByBlock and true colours all count as changed and are reset.
                        if (!(ent.Color.ColorMethod == EvnoTec.ZaldeLix.Colors.ColorMethod.ByAci && ent.ColorIndex == 7))
                        {
                            // The entity is reopened for write even on a locked layer, since
                            // forceOpenOnLockedLayer is true.
                            var writeEnt = (CyvovelDb.Entity)tr.GetObject(entId, CyvovelDb.OpenMode.ForWrite, false, true);
                            writeEnt.ColorIndex = 7;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Thaws, unlocks, unhides and turns on the frame layer. Each change sits in its own try,
        /// so one failing setting does not stop the rest. Errors are only logged, and the caller
        /// goes on.
        /// </summary>
        private static void openTormetroLayer(CyvovelDb.ObjectId layerId, CyvovelDb.Transaction tr)
        {
            try
            {
                using (var lt = tr.GetObject(layerId, CyvovelDb.OpenMode.ForWrite, true, true) as CyvovelDb.LayerTableRecord)
                {
                    // 图纸使用了冻结图层打开失败问题
                    try
                    {
                        if (lt.IsFrozen)
                            lt.IsFrozen = false;
                    }
                    catch (Exception ex)
                    {
                        Core.Common.Logger.Default.Error("openTormetroLayer IsFrozen error", ex);
                    }

                    // 引用块锁定图层打开失败问题
                    try
                    {
                        if (lt.IsLocked)
                            lt.IsLocked = false;
                    }
                    catch (Exception ex)
                    {
                        Core.Common.Logger.Default.Error("openTormetroLayer IsLocked error", ex);
                    }

                    // 关闭图层打开失败问题
                    try
                    {
                        if (lt.IsHidden)
                            lt.IsHidden = false;
                    }
                    catch (Exception ex)
                    {
                        Core.Common.Logger.Default.Error("openTormetroLayer IsHidden error", ex);
                    }

                    try
                    {
                        if (lt.IsOff)
                            lt.IsOff = false;
                    }
                    catch (Exception ex)
                    {
                        Core.Common.Logger.Default.Error("openTormetroLayer IsOff error", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches a failure to open the layer record itself, and GetBlockID then goes on
                // without these changes.
                Core.Common.Logger.Default.Error("openTormetroLayer", ex);
            }
        }
        
        /// <summary>
        /// Returns true for a live record. On an exception the record is treated as unusable, and
        /// name gets a time suffix so that a new definition will not clash with it.
        /// </summary>
        private static bool validBlockTableRecord(CyvovelDb.Transaction tr,
            CyvovelDb.ObjectId blockTableRecordId, ref string name)
        {
            try
            {
                using (var btr = tr.GetObject(blockTableRecordId, CyvovelDb.OpenMode.ForWrite, true, true) as CyvovelDb.BlockTableRecord)
                {
                    // A record that is erased but still present returns false without renaming.
                    return !btr.IsErased;
                }
            }
            catch (Exception ex)
            {
                Core.Common.Logger.Default.Error("validBlockTableRecord error", ex);
                // The suffix is the local time down to the second, for example "-" followed by
                // year, month, day, hours, minutes and seconds as digits.
                name = name + "-" + DateTime.Now.ToString("yyyyMMddHHmmss");
                // 可能存在块表记录在模型空间和布局上未全部删除的情况，此时该块表记录已经不可用，所以需要换个名称重新创建
                return false;
            }
        }

        /// <summary>
        /// Builds the size and scale label for a new definition. The caller must append it and set
        /// its layer.
        /// </summary>
        private static CyvovelDb.DBText CreateFrameText(CyvovelDb.Transaction tr, CyvovelDb.Database db,
            CyvovelDb.Polyline framePoly,
            Core.Entity.Frame frame,
            double scale)
        {
            var txt = new CyvovelDb.DBText();
            // Display name and scale, for example "A3 1:100".
            txt.TextString = $"{frame.DisplayName} 1:{scale}";
            // Height and offset grow with scale. At scale 100 the text is 3000 units high and sits
            // 2000 units above the outline's top-left corner.
            txt.Height = 30 * scale;
            txt.Color = framePoly.Color;
            try
            {
                // If no usable style can be found or created, the error is reported to the user
                // and logged, and the text keeps its default style.
                txt.TextStyleId = GetTextStyle(tr, db, txt.Height, scale); // 可能字体不存在
            }
            catch (Exception ex)
            {
                CyvovelHelper.WriteInfoMessage("设置字体样式失败，图幅名称可能不会显示，请手动设置字体样式后再插入图幅");
                Core.Common.Logger.Default.ErrorFormat("set textstyle error:{0}", ex);
                new Core.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
            }            
            // Vertex 1 is (0,height), so the label sits above the top-left corner of the frame.
            var pt = framePoly.GetPoint3dAt(1);
            txt.Position = new CyvovelGeo.Point3d(pt.X, pt.Y + 20 * scale, pt.Z);
            return txt;
        }

        /// <summary>
        /// Picks a text style by fallback. It tries fixed style names in order, then any live style
        /// in the table, then a new style built from a font file, and last the database's current
        /// style.
        /// </summary>
        private static CyvovelDb.ObjectId GetTextStyle(CyvovelDb.Transaction trans, CyvovelDb.Database db,
            double height, double xscale)
        {
            // 文字样式在当前不以工程设置为准
            var st = (CyvovelDb.TextStyleTable)trans.GetObject(db.TextStyleTableId, CyvovelDb.OpenMode.ForWrite, true, true);

            // Each name lookup also handles a record that is erased but still present; see
            // GetIdFromSymbolTable.
            var textStyleId = GetIdFromSymbolTable(trans, st, "宋体");
            if (textStyleId == CyvovelDb.ObjectId.Null)
            {
                textStyleId = GetIdFromSymbolTable(trans, st, "黑体");
            }
            if (textStyleId == CyvovelDb.ObjectId.Null)
            {
                textStyleId = GetIdFromSymbolTable(trans, st, "ROMAND");
            }
            if (textStyleId == CyvovelDb.ObjectId.Null)
            {
                textStyleId = GetIdFromSymbolTable(trans, st, "_ROMAND");
            }
            if (textStyleId == CyvovelDb.ObjectId.Null)
            {
                textStyleId = GetIdFromSymbolTable(trans, st, "Arial");
            }
            if(textStyleId == CyvovelDb.ObjectId.Null)
            {
                // Failing all the named styles, the first non-erased style in the table is used,
                // whatever its name.
                foreach (CyvovelDb.ObjectId id in st)
                {
                    if (id != CyvovelDb.ObjectId.Null && !id.IsErased)
                    {
                        textStyleId = id;
                        break;
                    }
                }
            }
            // A new style is created only when the table has no live style at all.
            if(textStyleId == CyvovelDb.ObjectId.Null)
            {
                var textStyleName = "Romand";
                string shxFile = "c:\\windows\\font\\roman.fon", BigFontFile = "c:\\windows\\font\\roman.fon";
                // If the first font file is missing, a second fixed file and name are tried.
                if (!File.Exists(shxFile)) // win7可能没有fon文件
                {
                    textStyleName = "Arial";
                    shxFile = "C:\\Windows\\Fonts\\arial.ttf";
                    BigFontFile = "C:\\Windows\\Fonts\\arialbd.ttf";
                }
                // If neither font file exists, nothing is created and the database's current style
                // is used below.
                if (File.Exists(shxFile))
                {                    
                    CyvovelDb.TextStyleTableRecord textStyleTableRecord = new CyvovelDb.TextStyleTableRecord();
                    textStyleTableRecord.Name = textStyleName;
                    textStyleTableRecord.FileName = shxFile;
                    textStyleTableRecord.BigFontFileName = BigFontFile;
                    textStyleTableRecord.TextSize = height;
                    textStyleTableRecord.XScale = xscale;
                    // The style's text size and X scale come from the label height and scale, so
                    // they match the label it was created for.
                    st.UpgradeOpen();
                    st.Add(textStyleTableRecord);
                    trans.AddNewlyCreatedDBObject(textStyleTableRecord, true);
                    textStyleId = textStyleTableRecord.ObjectId;
                }
            }
            // Last resort: the current style of the database. The method returns that ID even if
            // it is null.
            if (textStyleId == CyvovelDb.ObjectId.Null)
            {
                textStyleId = db.Textstyle;
            }
            return textStyleId;
        }

        /// <summary>
        /// Returns the ID for key, or ObjectId.Null. A missing key returns Null without scanning
        /// the table.
        /// </summary>
        private static CyvovelDb.ObjectId GetIdFromSymbolTable(CyvovelDb.Transaction trans, CyvovelDb.SymbolTable st, string key)
        {
            if (st.Has(key))
            {
                var id = st[key];
                // The indexer can return an erased record. When it does, the table is searched for
                // a live record of the same name.
                if (!id.IsErased)
                {
                    return id;
                }
                // The match is case-insensitive, so a live "arial" record can stand in for an
                // erased "Arial".
                foreach (CyvovelDb.ObjectId id0 in st)
                {
                    if (!id0.IsErased)
                    {
                        var record = trans.GetObject(id0, CyvovelDb.OpenMode.ForRead, true, true) as CyvovelDb.SymbolTableRecord;
                        if (record.Name != null && record.Name.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            return id0;
                        }
                    }
                }
            }
            return CyvovelDb.ObjectId.Null;
        }

        /// <summary>
        /// Adds an extension dictionary to the frame reference, holding six Xrecords, each with one
        /// text value. These are the frame ID, scale, width, height, the manual flag and the
        /// standard-frame flag.
        /// </summary>
        private static void AddFrameMarker(decimal frameID,
            double width,
            double height,
            double scale, bool manual,
            bool isStardandFrame,
            CyvovelDb.Entity entity, CyvovelDb.Transaction tr)
        {
            // The dictionary is created before it is opened. This needs the entity to be already
            // in the database, which AppendMyFrame ensures.
            entity.CreateExtensionDictionary();
            using (var dict = tr.GetObject(entity.ExtensionDictionary, CyvovelDb.OpenMode.ForWrite, true, true) as CyvovelDb.DBDictionary)
            {
                var xrec = new CyvovelDb.Xrecord();
                var buf = new CyvovelDb.ResultBuffer();
                // Values are stored as strings through ToString, which uses the current culture
                // for the numbers. Anything that reads them back has to parse them the same way.
                buf.Add(new CyvovelDb.TypedValue((int)CyvovelDb.DxfCode.Text, frameID.ToString()));
                xrec.Data = buf;
                dict["YCT_FRAME"] = xrec;
                tr.AddNewlyCreatedDBObject(xrec, true);

                xrec = new CyvovelDb.Xrecord();
                buf = new CyvovelDb.ResultBuffer();
                buf.Add(new CyvovelDb.TypedValue((int)CyvovelDb.DxfCode.Text, scale.ToString()));
                xrec.Data = buf;
                dict["YCT_FRAME_SCALE"] = xrec;
                tr.AddNewlyCreatedDBObject(xrec, true);

                xrec = new CyvovelDb.Xrecord();
                buf = new CyvovelDb.ResultBuffer();
                buf.Add(new CyvovelDb.TypedValue((int)CyvovelDb.DxfCode.Text, width.ToString()));
                xrec.Data = buf;
                dict["YCT_FRAME_WIDTH"] = xrec;
                tr.AddNewlyCreatedDBObject(xrec, true);

                xrec = new CyvovelDb.Xrecord();
                buf = new CyvovelDb.ResultBuffer();
                buf.Add(new CyvovelDb.TypedValue((int)CyvovelDb.DxfCode.Text, height.ToString()));
                xrec.Data = buf;
                // The key is spelled as it is here, and readers have to use exactly this string.
                dict["YCT_FRAME_HEIGHR"] = xrec;
                tr.AddNewlyCreatedDBObject(xrec, true);

                xrec = new CyvovelDb.Xrecord();
                buf = new CyvovelDb.ResultBuffer();
                // Booleans are stored as "True" or "False".
                buf.Add(new CyvovelDb.TypedValue((int)CyvovelDb.DxfCode.Text, manual.ToString()));
                xrec.Data = buf;
                dict["YCT_FRAME_MANUAL"] = xrec;
                tr.AddNewlyCreatedDBObject(xrec, true);

                xrec = new CyvovelDb.Xrecord();
                buf = new CyvovelDb.ResultBuffer();
                buf.Add(new CyvovelDb.TypedValue((int)CyvovelDb.DxfCode.Text, isStardandFrame.ToString()));
                xrec.Data = buf;
                dict["YCT_IS_STARDAND_FRAME"] = xrec;
                tr.AddNewlyCreatedDBObject(xrec, true);
            }

        }
        /// <summary>
        /// A polyline's vertices 0 and 2 give opposite corners, and min and max put them in order.
        /// Corners (5,9) and (1,3) give (1,3)-(5,9) at Z 0.
        /// </summary>
        private static Geo.Rectangle ToYCTRect(CyvovelDb.Transaction tr, CyvovelDb.Entity rect, Geo.Rectangle bounds)
        {
            var pl = rect as CyvovelDb.Polyline;
            if (pl != null)
            {
                var pt1 = pl.GetPoint3dAt(0);
                var pt2 = pl.GetPoint3dAt(2);
                return new Geo.Rectangle
                {
                    LeftBottom = new Geo.Point3D(Math.Min(pt1.X, pt2.X), Math.Min(pt1.Y, pt2.Y), 0),
                    RightTop = new Geo.Point3D(Math.Max(pt1.X, pt2.X), Math.Max(pt1.Y, pt2.Y), 0)
                };
            }
            // Any other entity type returns bounds as it is.
            return bounds;
        }
        #endregion
    }
}
