/*
 * Reads title-block text for a drawing frame, first from the frame's own space and, when that
 * finds nothing, by looking through the viewports of the active paper-space layout into model
 * space. SelectFrameTexts picks the strategy for each recognition mode.
 * SelectTextsThroughViewports builds one ViewportTextRead per usable viewport, holding its
 * model-to-paper matrix and clip outline. ReadViewportEntity then walks model space recursively
 * through block references, filtering by layer, mode and viewport clip, and ReadFrameText turns
 * each hit into TextData in frame-local coordinates. One shared ViewportTextRead carries the
 * transaction, mode, selection, block path and candidate list through the recursion, so its fields
 * must be set before each walk. Unsupported viewports and ambiguous results are reported to the
 * user and yield an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcDb = Autodesk.AutoCAD.DatabaseServices;
using AcGe = Autodesk.AutoCAD.Geometry;
using YCTCore = Welnolia.Tormetro.Core;
using AcEx = Autodesk.AutoCAD.Runtime.Exception;
using YCTCoreCommon = Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro.Operation
{
    // <summary>
    // 图纸数据库操作类
    // </summary>
    internal partial class DwgDatabase : YCTCore.Interface.IDatabase
    {
        /// <summary>
        /// Returns the frame texts for one recognition mode. FRAME reads the text-bounds area
        /// directly and falls back to viewports only when that finds nothing. ATTNAME, LAYERNAME
        /// and COM read inside the frame's world bounds. COM tries attribute name, then layer name,
        /// then the text-bounds area, and stops at the first step that yields text. In every mode
        /// an empty result leads to the viewport read, which gets a text-area selection only when
        /// localTextBounds is not null.
        /// </summary>
        public IEnumerable<YCTCore.Entity.TextData> SelectFrameTexts(FrameGeometry geometry,
                                                                     Rectangle localFrame,
                                                                     string attName,
                                                                     string layerName,
                                                                     Rectangle localTextBounds,
                                                                     YCTCore.Entity.WenziShibieFangshi mode)
        {
            if (mode == YCTCore.Entity.WenziShibieFangshi.FRAME)
            {
                var modelTexts = new List<YCTCore.Entity.TextData>(SelectFrameTexts(geometry, localTextBounds));
                return modelTexts.Count > 0
                    ? modelTexts
                    : SelectTextsThroughViewports(new FrameTextSelection(geometry, localFrame),
                    localTextBounds == null ? null : new FrameTextSelection(geometry, localTextBounds), attName, layerName, mode);
            }
            var frame = new FrameTextSelection(geometry, localFrame);
            var texts = new List<YCTCore.Entity.TextData>();
            if (mode == YCTCore.Entity.WenziShibieFangshi.ATTNAME || mode == YCTCore.Entity.WenziShibieFangshi.COM)
            {
                texts.AddRange(SelectTextsInViewByAttName(frame.WorldBounds, attName, frame));
            }
            // The && binds tighter than ||, so LAYERNAME always runs this step, while COM runs it
            // only when the attribute-name step found nothing.
            if (mode == YCTCore.Entity.WenziShibieFangshi.LAYERNAME ||
                mode == YCTCore.Entity.WenziShibieFangshi.COM && texts.Count == 0)
            {
                texts.AddRange(SelectTextsInViewByLayerName(frame.WorldBounds, layerName, frame));
            }
            if (mode == YCTCore.Entity.WenziShibieFangshi.COM && texts.Count == 0)
            {
                texts.AddRange(SelectFrameTexts(geometry, localTextBounds));
            }
            if (texts.Count == 0)
            {
                texts.AddRange(SelectTextsThroughViewports(frame, localTextBounds == null ? null : new FrameTextSelection(geometry, localTextBounds), attName, layerName, mode));
            }
            return texts;
        }
        /// <summary>
        /// Reads texts from model space as seen through the viewports of the current layout that
        /// overlap the frame. It needs an active document with paper space current; otherwise, or
        /// when no viewport qualifies, the list stays empty. Every failure is logged, reported on
        /// the command line and turned into an empty result rather than a throw. This includes an
        /// exception and a cyclic block.
        /// </summary>
        private IEnumerable<YCTCore.Entity.TextData> SelectTextsThroughViewports(FrameTextSelection frame,
            FrameTextSelection textArea,
            string attName,
            string layerName,
            YCTCore.Entity.WenziShibieFangshi mode)
        {
            var texts = new List<YCTCore.Entity.TextData>();
            var doc = Application.DocumentManager.MdiActiveDocument;
            // TileMode true means model space is current, so there are no layout viewports to look
            // through.
            if (doc == null || doc.Database.TileMode || frame == null) { return texts; }
            try
            {
                // The document lock and the single transaction stay open for the whole walk,
                // because each ViewportTextRead keeps this transaction and uses it to open
                // model-space objects later.
                using (doc.LockDocument())
                using (var tr = doc.Database.TransactionManager.StartTransaction())
                {
                    var layoutBlock = (BlockTableRecord)tr.GetObject(doc.Database.PaperSpaceId, OpenMode.ForRead);
                    if (!layoutBlock.IsLayout || layoutBlock.Name == BlockTableRecord.ModelSpace) { return texts; }
                    var views = new List<ViewportTextRead>();
                    foreach (ObjectId id in layoutBlock)
                    {
                        if (id.IsErased) continue;
                        // Viewport number 1 is the layout's own paper-space viewport, not a window
                        // onto model space, so it is skipped along with viewports that are off.
                        var vp = tr.GetObject(id, OpenMode.ForRead) as AcDb.Viewport; if (vp == null || vp.Number == 1 || !vp.On) { continue; }
                        var center = vp.CenterPoint; var width = vp.Width;var height = vp.Height;
                        // A zero size or view height would make the scale below divide by zero or
                        // collapse the view.
                        if (width <= 0 ||height <= 0 || vp.ViewHeight <= 0) { continue; }
                        var minCorner = new Point3D(center.X - width / 2d,center.Y - height / 2d,0);
                        var maxCorner = new Point3D(center.X + width / 2d,center.Y + height / 2d,0);
                        // Only viewports whose paper rectangle passes InWindow against the frame's
                        // world bounds, with a tolerance of 1, are kept.
                        if (!InWindow(new Extents3d(GeometryConverter.ToACPoint(minCorner),
                                                    GeometryConverter.ToACPoint(maxCorner)),
                                      GeometryConverter.ToACPoint(frame.WorldBounds.LeftBottom),
                                      GeometryConverter.ToACPoint(frame.WorldBounds.RightTop),
                                      1d))
                        { continue; }
                        // Perspective and front/back clipping cannot be expressed by the affine
                        // matrix built below, so one such viewport overlapping the frame ends the
                        // whole read, not just that viewport.
                        if (vp.PerspectiveOn || vp.FrontClipOn || vp.BackClipOn)
                        {
                            ReportViewportText(doc, "透视或深度裁剪视口未补读，请设置纸空间页级图名图号。");
                            return texts;
                        }
                        Point3D[] clip = null;
                        // A non-rectangular clip is accepted only as a closed polyline with at
                        // least three vertices and straight segments. Its vertices become an extra
                        // clip polygon in paper coordinates.
                        if (vp.NonRectClipOn)
                        {
                            var clipId=vp.NonRectClipEntityId;
                            var clipPolyline = clipId.IsNull ? null : tr.GetObject(vp.NonRectClipEntityId, OpenMode.ForRead) as Polyline;
                            if (clipPolyline == null || !clipPolyline.Closed || clipPolyline.NumberOfVertices < 3)
                            {
                                ReportViewportText(doc, "此视口裁剪边界暂不支持读字，请设置纸空间页级图名图号。");
                                return texts;
                            }
                            clip = new Point3D[clipPolyline.NumberOfVertices];
                            for (var i = 0; i < clip.Length; i++)
                            {
                                // Any non-zero bulge means an arc segment, which a vertex polygon
                                // cannot represent, so the read stops.
                                if (Math.Abs(clipPolyline.GetBulgeAt(i)) > 1e-10)
                                {
                                    ReportViewportText(doc, "弧形裁剪视口未补读，请设置纸空间页级图名图号。");
                                    return texts;
                                }
                                clip[i] = GeometryConverter.ToYCTPoint(clipPolyline.GetPoint3dAt(i));
                            }
                        }
                        // modelView maps view-plane coordinates to model space and undoes the
                        // twist angle about the view target. The view plane has its origin at the
                        // view target and its axes taken from the view direction.
                        var modelView = Matrix3d.Displacement(vp.ViewTarget - Point3d.Origin) *
                            Matrix3d.PlaneToWorld(vp.ViewDirection);
                        modelView = Matrix3d.Rotation(-vp.TwistAngle, vp.ViewDirection, vp.ViewTarget) * modelView;
                        // toPaper reads right to left: take the model point into view coordinates,
                        // shift so the view centre is the origin, scale by paper height over view
                        // height, then move to the viewport centre. For example, a 100-unit-high
                        // viewport showing a view height of 1000 scales by 0.1, so a point 500
                        // units right of the view centre lands 50 units right of the viewport
                        // centre.
                        var toPaper = Matrix3d.Displacement(center - Point3d.Origin) *
                            Matrix3d.Scaling(height / vp.ViewHeight, Point3d.Origin) *
                            Matrix3d.Displacement(new Vector3d(-vp.ViewCenter.X, -vp.ViewCenter.Y, 0)) *
                            modelView.Inverse();
                        // Rectangle lists the four paper corners counter-clockwise from the lower
                        // left. AllowedLayers splits the configured layer setting on '|' and drops
                        // empty entries, so an empty or missing setting gives an empty array and
                        // turns off the top-level layer filter.
                        views.Add(new ViewportTextRead
                        {
                            Transaction = tr, ModelToPaper = toPaper, Frozen = vp.GetFrozenLayers(), Clip = clip,
                            Rectangle = new[] { minCorner, new Point3D(maxCorner.X, minCorner.Y, 0), maxCorner, new Point3D(minCorner.X, maxCorner.Y, 0) },
                            AttName = attName,LayerName = layerName,
                            AllowedLayers = (YCTCore.Entity.YCTSettings.Instance.SmartTumingtuhaoLayer ?? string.Empty)
                                .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)});
                    }
                    if (views.Count == 0) { return texts; }
                    var modelBtr = (BlockTableRecord)tr.GetObject(
                        ((BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead))[
                        BlockTableRecord.ModelSpace], OpenMode.ForRead);
                    // COM tries attribute name, layer name and then frame area, in that order. The
                    // first pass that yields candidates decides the result, and later passes never
                    // run.
                    foreach (var passMode in mode == YCTCore.Entity.WenziShibieFangshi.COM
                        ? new[] { YCTCore.Entity.WenziShibieFangshi.ATTNAME, YCTCore.Entity.WenziShibieFangshi.LAYERNAME,
                            YCTCore.Entity.WenziShibieFangshi.FRAME }
                        : new[] { mode })
                    {
                        // FRAME passes use the text-bounds selection, while name-based passes use
                        // the whole frame, so FRAME is skipped when no text bounds were given.
                        var area = passMode == YCTCore.Entity.WenziShibieFangshi.FRAME ? textArea : frame;
                        if (area == null) { continue; }
                        if (passMode == YCTCore.Entity.WenziShibieFangshi.ATTNAME && string.IsNullOrEmpty(attName)) { continue; }
                        if (passMode == YCTCore.Entity.WenziShibieFangshi.LAYERNAME && string.IsNullOrEmpty(layerName)) {continue;}
                        // One candidate list is shared by every viewport in a pass, so text seen
                        // through two overlapping viewports is added once per viewport.
                        var candidates = new List<YCTCore.Entity.TextData>();
                        foreach (var view in views)
                        {
                            // A viewport whose rectangle provably lies wholly outside the area is
                            // not walked. When the test cannot decide, it returns false and the
                            // viewport is walked.
                            if (ViewportOutsideTextArea(view.Rectangle,area))
                            {
                                continue;
                            }
                            // Mode, selection and candidate list are written into the view before
                            // the walk, because ReadViewportEntity reads them from there rather
                            // than taking them as arguments.
                            view.Mode = passMode;
                            view.Selection = new FrameTextSelection(area, view.ModelToPaper);
                            view.Texts = candidates;
                            // Each model-space entity starts at depth 0 with the identity
                            // transform and no inherited layer.
                            foreach (ObjectId id in modelBtr) { ReadViewportEntity(id, Matrix3d.Identity, ObjectId.Null, view, 0); }
                        }
                        if (candidates.Count == 0) { continue; }
                        // In name-based passes every candidate must carry the same text, compared
                        // ordinally. Two hits both reading "A-01" return a single TextData, while
                        // "A-01" and "A-02" are reported as ambiguous and give an empty result.
                        if (passMode != YCTCore.Entity.WenziShibieFangshi.FRAME)
                        {
                            var first = candidates[0].Text;
                            foreach (var text in candidates)
                            {
                                if (string.Equals(first,
                                                  text.Text,
                                                  StringComparison.Ordinal)) { continue; }
                                ReportViewportText(doc, "视口内存在多组字段，未自动选取，请设置纸空间页级图名图号。");
                                return texts;
                            }
                            return new[] { candidates[0] };
                        }
                        // FRAME passes return all candidates without the same-text check.
                        return candidates;
                    }
                }
            }
            catch (Exception ex)
            {
                // The InvalidOperationException thrown for cyclic block references also ends up
                // here.
                YCTCoreCommon.Logger.Default.Error("读取布局视口字段失败", ex);
                ReportViewportText(doc, "视口字段读取未完成，请检查图纸或设置纸空间页级图名图号。");
            }
            return texts;
        }
        /// <summary>
        /// Returns true only when the viewport's paper rectangle, projected into the area's local
        /// frame, provably lies beyond the area's bounds by more than a tolerance. Every doubtful
        /// case returns false, so the viewport is still walked. These cases are a null input, a
        /// tilted local plane, a non-finite value, a degenerate box and an exception.
        /// </summary>
        private static bool ViewportOutsideTextArea(Point3D[] rectangle, FrameTextSelection area)
        {
            try
            {
                if (rectangle == null || rectangle.Length != 4 || area == null) { return false; }
                var normal = Vector3d.ZAxis.TransformBy(area.WorldToLocal);
                // A Z axis that picks up X or Y components means the local plane is tilted against
                // paper space, so an XY box comparison would not hold.
                if (normal.X != 0 || normal.Y != 0) { return false; }
                foreach (var value in new[] { normal.Z,area.Min.X,area.Min.Y,area.Min.Z,area.Max.X,area.Max.Y,area.Max.Z })
                {
                    if (double.IsNaN(value) || double.IsInfinity(value)) { return false; }
                }
                if (area.Min.X >= area.Max.X || area.Min.Y >= area.Max.Y || area.Min.Z > area.Max.Z)
                { return false; }
                var minX = double.PositiveInfinity;
                var minY = double.PositiveInfinity;
                var maxX = double.NegativeInfinity;
                var maxY = double.NegativeInfinity;
                foreach (var corner in rectangle)
                {
                    if (corner == null) { return false; }
                    var local = GeometryConverter.ToACPoint(corner).TransformBy(area.WorldToLocal);
                    foreach (var value in new[] { local.X,local.Y,local.Z })
                    {
                        if (double.IsNaN(value) || double.IsInfinity(value)) { return false; }
                    }
                    minX = Math.Min(minX,local.X); minY = Math.Min(minY,local.Y);
                    maxX = Math.Max(maxX,local.X); maxY = Math.Max(maxY,local.Y);
                }
                if (minX >= maxX || minY >= maxY) { return false; }
                var axisX = Vector3d.XAxis.TransformBy(area.WorldToLocal);
                var axisY = Vector3d.YAxis.TransformBy(area.WorldToLocal);
                // The tolerance is one unit plus a tiny share of the axis scale. With an identity
                // transform, axisX is (1,0,0) and axisY is (0,1,0), so tolX and tolY are both 1 +
                // 1e-8. A viewport whose left edge lies 1.5 past area.Max.X counts as outside; one
                // 0.5 past does not.
                var tolX = 1 + 1e-8*(Math.Abs(axisX.X)+Math.Abs(axisY.X));
                var tolY = 1 + 1e-8*(Math.Abs(axisX.Y)+Math.Abs(axisY.Y));
                return minX > area.Max.X + tolX || maxX < area.Min.X - tolX ||
                    minY > area.Max.Y + tolY || maxY < area.Min.Y - tolY;
            }
            catch (Exception) { return false; }
        }
        /// <summary>
        /// Writes the message both to the log as a warning and to the command line, on a new line
        /// with a fixed prefix.
        /// </summary>
        private static void ReportViewportText(Document doc, string message)
        {
            Logger.Default.Warn(message);
            doc.Editor.WriteMessage("\n易出图：" + message);
        }
        /// <summary>
        /// Exact match ignoring case; an empty list never matches.
        /// </summary>
        private static bool ViewportLayerMatches(string layer, string[] allowed)
        {
            foreach (var name in allowed)
            {
                if (string.Equals(layer, name, StringComparison.OrdinalIgnoreCase)) { return true; }
            }
            return false;
        }
        /// <summary>
        /// Visits one entity and adds matching texts to view.Texts. For block references it
        /// recurses into the attributes and the definition's entities. toModel maps the entity's
        /// own coordinates to model space. inheritedLayer is the effective layer of the enclosing
        /// block reference. depth counts block nesting from 0 at model space.
        /// </summary>
        private void ReadViewportEntity(ObjectId id, Matrix3d toModel, ObjectId inheritedLayer, ViewportTextRead view, int depth)
        {
            if (id.IsNull || id.IsErased) { return; }
            var entity = view.Transaction.GetObject(id, OpenMode.ForRead) as Entity;
            if (entity == null || entity.IsErased || !entity.Visible) { return; }
            // Entities on layer 0 inside a block take the effective layer of the enclosing
            // reference, so the visibility and layer matching below use that layer.
            var layerId = entity.Layer == "0" && !inheritedLayer.IsNull ? inheritedLayer : entity.LayerId;
            var layer = (LayerTableRecord)view.Transaction.GetObject(layerId, OpenMode.ForRead);
            // Layers that are off or frozen globally, or frozen in this viewport, are invisible
            // through it, so they are skipped together with any block contents.
            if (layer.IsOff || layer.IsFrozen || view.Frozen.Contains(layerId)) { return; }
            var block = entity as BlockReference;
            // The allowed-layer filter applies only to top-level entities. In LAYERNAME mode it
            // drops only block references that are neither on an allowed layer nor on the target
            // layer, leaving loose text to the layer test further down. In the other modes any
            // top-level entity off the allowed layers is dropped.
            if (depth == 0 && view.AllowedLayers.Length > 0)
            {
                var inAllowed = ViewportLayerMatches(layer.Name, view.AllowedLayers);
                if (view.Mode == YCTCore.Entity.WenziShibieFangshi.LAYERNAME)
                {
                    if (block != null && !inAllowed &&
                        !string.Equals(layer.Name, view.LayerName, StringComparison.OrdinalIgnoreCase))
                    { return; }
                }
                else if (!inAllowed) { return; }
            }
            if (block != null)
            {
                // Which blocks are opened depends on TextType. With GONGCHENGIMG, only ATTNAME
                // passes open top-level blocks. Nested blocks are opened under PLOTHOUSE, or in
                // ATTNAME passes outside GONGCHENGIMG down to depth 1 only. For example, a block
                // nested in a top-level block arrives at depth 1 and is opened in an ATTNAME pass
                // under any TextType except GONGCHENGIMG.
                if (depth == 0 && view.Mode != YCTCore.Entity.WenziShibieFangshi.ATTNAME &&
                    YCTCore.Entity.YCTSettings.Instance.TextType == YCTCore.Entity.FrameType.GONGCHENGIMG) { return; }
                if (depth > 0 && YCTCore.Entity.YCTSettings.Instance.TextType != YCTCore.Entity.FrameType.PLOTHOUSE &&
                    !(view.Mode == YCTCore.Entity.WenziShibieFangshi.ATTNAME &&
                      YCTCore.Entity.YCTSettings.Instance.TextType != YCTCore.Entity.FrameType.GONGCHENGIMG &&
                      depth <= 1)) { return; }
                // BlockPath holds the definitions on the current recursion path. Meeting one again
                // means a block contains itself, and the exception ends the whole read. The
                // finally removes the entry, so sibling references to the same block are not
                // mistaken for cycles.
                if (view.BlockPath.Contains(block.BlockTableRecord)) { throw new InvalidOperationException("循环块参照，无法确认视口字段。"); }
                view.BlockPath.Add(block.BlockTableRecord);
                try
                {
                    // Attribute references get the outer toModel rather than the block transform,
                    // because they sit in the space of the reference, not of the definition.
                    foreach (ObjectId attId in block.AttributeCollection)
                    {
                        ReadViewportEntity(attId, toModel, layerId, view, depth + 1);
                    }
                    var def = (BlockTableRecord)view.Transaction.GetObject(block.BlockTableRecord, OpenMode.ForRead);
                    // Definition entities need the reference's BlockTransform applied after the
                    // outer transform to reach model space.
                    var childModel = toModel * block.BlockTransform;
                    foreach (ObjectId childId in def)
                    {
                        ReadViewportEntity(childId, childModel, layerId, view, depth + 1);
                    }
                }
                finally { view.BlockPath.RemoveAt(view.BlockPath.Count - 1); }
                return;
            }
            string text=null,tag=null; var position=Point3d.Origin;
            // AttributeReference and AttributeDefinition derive from DBText, so they are tested
            // first; otherwise they would be read as plain text without a tag.
            var attr=entity as AttributeReference; var attDef=entity as AttributeDefinition;
            var dbText=entity as DBText; var mText=entity as MText;
            if (attr != null)
            {
                if (attr.Invisible || attr.Height <= 0) {return;} text=attr.TextString; tag=attr.Tag; position=attr.Position;
            }
            else if (attDef != null)
            {
                // Only constant attribute definitions are read, since their value is shown
                // directly from the definition.
                if (!attDef.Constant || attDef.Invisible || attDef.Height <= 0) {return;}
                text=attDef.TextString; tag=attDef.Tag; position=attDef.Position;
            }
            else if (dbText != null)
            {
                if (dbText.Height <= 0) return; text=dbText.TextString; position=dbText.Position;
            }
            else if (mText != null)
            {
                if (mText.TextHeight <= 0) return; text=Extension.GetText(mText); position=mText.Location;
            }
            // Other entity types leave text null and stop here.
            if (string.IsNullOrEmpty(text)) { return; }
            // ATTNAME passes keep only attributes whose tag matches through
            // UtilityHelper.EqualsAttName, so plain DBText and MText are never taken.
            if (view.Mode == YCTCore.Entity.WenziShibieFangshi.ATTNAME &&
                (tag == null || !UtilityHelper.EqualsAttName(view.AttName, tag))) { return; }
            // LAYERNAME compares the effective layer, which for layer-0 entities inside blocks is
            // the inherited one.
            if (view.Mode == YCTCore.Entity.WenziShibieFangshi.LAYERNAME &&
                !string.Equals(layer.Name, view.LayerName, StringComparison.OrdinalIgnoreCase)) { return; }
            // Texts on the "tormetro" layer are excluded from FRAME reads.
            if (view.Mode == YCTCore.Entity.WenziShibieFangshi.FRAME &&
                "tormetro".Equals(layer.Name, StringComparison.OrdinalIgnoreCase)) { return; }
            // The copy moved into paper space is tested against the viewport outline and, when
            // present, the clip polygon. ContainsRectangle must accept the whole extents box. When
            // no extents are available, only the insertion point is tested.
            using (var transformed = entity.GetTransformedCopy(view.ModelToPaper * toModel))
            {
                var extent = GetFrameTextExtent(transformed);
                if (extent.HasValue)
                {
                    var min = GeometryConverter.ToYCTPoint(extent.Value.MinPoint);
                    var max = GeometryConverter.ToYCTPoint(extent.Value.MaxPoint);
                    if (!ViewportTextClip.ContainsRectangle(view.Rectangle, min, max) ||
                        view.Clip != null && !ViewportTextClip.ContainsRectangle(view.Clip, min, max))
                    {
                        return;
                    }
                }
                else
                {
                    var point = GeometryConverter.ToYCTPoint(position.TransformBy(view.ModelToPaper * toModel));
                    if (!ViewportTextClip.ContainsPoint(view.Rectangle, point) ||
                        view.Clip != null && !ViewportTextClip.ContainsPoint(view.Clip, point)) { return; }
                }
                // ReadFrameText gets the original entity with toModel, and the selection built for
                // this view maps it into frame coordinates.
                var data=ReadFrameText(entity, text, position, view.Selection, toModel);
                if (data != null) { view.Texts.Add(data); }
            }
        }
        /// <summary>
        /// Composes the block transforms in list order, leaving out the last one when skipCurrent
        /// is set. With two blocks and skipCurrent true, the result is just the first block's
        /// transform.
        /// </summary>
        private static Matrix3d TextBlockTransform(List<BlockReference> blocks, bool skipCurrent)
        {
            var result = Matrix3d.Identity;
            for (var i = 0; i < blocks.Count - (skipCurrent ? 1 : 0); i++) { result *= blocks[i].BlockTransform; }
            return result;
        }
        /// <summary>
        /// Null means no extents could be obtained, and callers then fall back to the insertion
        /// point.
        /// </summary>
        private Extents3d? GetFrameTextExtent(Entity entity)
        {
            return TryGetExtent(entity);
        }
        /// <summary>
        /// Converts one text entity into TextData in the selection's local coordinates. It returns
        /// null when the text is empty or falls outside the selection window, with a tolerance of
        /// 1. toWorld maps the entity's coordinates into the space that selection.WorldToLocal
        /// expects.
        /// </summary>
        private YCTCore.Entity.TextData ReadFrameText(Entity entity, string text, Point3d position, FrameTextSelection selection, Matrix3d toWorld)
        {
            if (entity == null || string.IsNullOrEmpty(text)) { return null; }
            var toLocal = selection.WorldToLocal * toWorld;
            using (var local = entity.GetTransformedCopy(toLocal))
            {
                var point = position.TransformBy(toLocal);
                var rotation = 0d;
                var dbText = local as DBText; var mText = local as MText;
                // For DBText, including attributes, and for MText, the transformed copy's own
                // insertion point and rotation replace the passed position.
                if (dbText != null) { point = dbText.Position; rotation = dbText.Rotation; }
                else if (mText != null) { point = mText.Location; rotation = mText.Rotation; }
                var extent = GetFrameTextExtent(local);
                if (extent.HasValue)
                {
                    var width = Math.Abs(extent.Value.MaxPoint.X - extent.Value.MinPoint.X);
                    var height = Math.Abs(extent.Value.MaxPoint.Y - extent.Value.MinPoint.Y);
                    // Zero-width or zero-height extents are rejected. Otherwise the extents box,
                    // not the insertion point, decides whether the text lies in the window.
                    if (width <= 0 || height <= 0 || !InWindow(extent.Value, selection.Min, selection.Max, 1d)) { return null; }
                    return new YCTCore.Entity.TextData
                    {
                        Text = text, Position = GeometryConverter.ToYCTPoint(point),
                        Rotation = DwgHelper.GetLocalRotation(rotation), Width = width, Height = height
                    };
                }
                // Without extents only the insertion point is tested, and the result carries no
                // rotation or size.
                if (!InWindow(point, selection.Min, selection.Max, 1d)) { return null; }
                return new YCTCore.Entity.TextData { Text = text, Position = GeometryConverter.ToYCTPoint(point) };
            }
        }
    }
}
