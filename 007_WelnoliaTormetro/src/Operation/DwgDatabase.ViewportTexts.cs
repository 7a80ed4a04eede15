/*
 * Reads title text from model space as seen through the paper-space viewports of the current
 * layout. SelectTextsThroughViewports turns each usable viewport into a ViewportTextRead that
 * holds a model-to-paper matrix, its paper rectangle and an optional polygon clip. It then walks
 * every model-space entity once per viewport through the recursive ReadViewportEntity. Each hit is
 * checked against the viewport window in paper space and passed to ReadFrameText, which measures
 * it in the frame's local coordinates and builds a TextData. The whole read runs inside one
 * document lock and one transaction, and the viewports of one mode append to one shared list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Geometry;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.Geometry;
using YCT = Welnolia.Tormetro.Core.Geometry;

namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgDatabase : IDatabase
    {
        private IEnumerable<TextData> SelectTextsThroughViewports(FrameTextSelection frame, FrameTextSelection textArea, string attName, string layerName, WenziShibieFangshi mode)
        {
            var results = new List<TextData>();
            var document = Application.DocumentManager.MdiActiveDocument;
            // An empty list comes back when no document is active, when the database's TileMode
            // flag is set, or when no frame is given; the mode loop below can also fall through to
            // the same empty list.
            if (document == null || document.Database.TileMode || frame == null) return results;
            try
            {
                using (document.LockDocument())
                using (var tr = document.Database.TransactionManager.StartTransaction())
                {
                    var layout = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockPaperSpaceId(document.Database), OpenMode.ForRead);
                    // The paper-space record must be a layout that is not model space; otherwise
                    // nothing is read.
                    if (!layout.IsLayout || layout.Name == BlockTableRecord.ModelSpace) return results;
                    var views = new List<ViewportTextRead>();
                    foreach (ObjectId id in layout)
                    {
                        if (id.IsErased) continue;
                        var viewport = tr.GetObject(id, OpenMode.ForRead) as Viewport;
                        // Viewports numbered 1 are skipped, as are viewports that are switched
                        // off; a zero size or zero view height would make the scale below divide
                        // by zero.
                        if (viewport == null || viewport.Number == 1 || !viewport.On) continue;
                        var center = viewport.CenterPoint;
                        double width = viewport.Width, height = viewport.Height;
                        if (width <= 0 || height <= 0 || viewport.ViewHeight <= 0) continue;
                        // Paper-space corners come from the center plus or minus half the size;
                        // center (200,150), width 100 and height 80 give min (150,110) and max
                        // (250,190).
                        var viewportMin = new YCT.Point3D(center.X - width / 2, center.Y - height / 2, 0);
                        var viewportMax = new YCT.Point3D(center.X + width / 2, center.Y + height / 2, 0);
                        // Only viewports that InWindow accepts against the frame's world bounds,
                        // with a tolerance of 1.0, are read.
                        if (!InWindow(new Extents3d(viewportMin.ToACPoint(), viewportMax.ToACPoint()), frame.WorldBounds.LeftBottom.ToACPoint(), frame.WorldBounds.RightTop.ToACPoint(), 1.0)) continue;
                        // One perspective or depth-clipped viewport stops the whole read with a
                        // warning, even if other viewports were usable, because the flat transform
                        // below cannot map it.
                        if (viewport.PerspectiveOn || viewport.FrontClipOn || viewport.BackClipOn)
                        {
                            ReportViewportText(document, "透视或深度裁剪视口未补读，请设置纸空间页级图名图号。");
                            return results;
                        }
                        YCT.Point3D[] clip = null;
                        // A non-rectangular clip is accepted only as a closed polyline with at
                        // least three vertices and straight segments, stored as its vertex list;
                        // any other boundary ends the read.
                        if (viewport.NonRectClipOn)
                        {
                            var clipId = viewport.NonRectClipEntityId;
                            var boundary = clipId.IsNull ? null : tr.GetObject(viewport.NonRectClipEntityId, OpenMode.ForRead) as Polyline;
                            if (boundary == null || !boundary.Closed || boundary.NumberOfVertices < 3)
                            {
                                ReportViewportText(document, "此视口裁剪边界暂不支持读字，请设置纸空间页级图名图号。");
                                return results;
                            }
                            clip = new YCT.Point3D[boundary.NumberOfVertices];
                            for (int i = 0; i < clip.Length; i++)
                            {
                                // A bulge above 1e-10 marks an arc segment, which the
                                // straight-edge vertex list cannot represent.
                                if (Math.Abs(boundary.GetBulgeAt(i)) > 1e-10)
                                {
                                    ReportViewportText(document, "弧形裁剪视口未补读，请设置纸空间页级图名图号。");
                                    return results;
                                }
                                clip[i] = boundary.GetPoint3dAt(i).ToYCTPoint();
                            }
                        }
                        // viewTransform maps view-plane coordinates to world: first onto the plane
                        // normal to ViewDirection, then moved to ViewTarget, then turned by the
                        // negated twist angle.
                        var viewTransform = Matrix3d.Displacement(viewport.ViewTarget - Point3d.Origin) * Matrix3d.PlaneToWorld(viewport.ViewDirection);
                        viewTransform = Matrix3d.Rotation(-viewport.TwistAngle, viewport.ViewDirection, viewport.ViewTarget) * viewTransform;
                        // Paper units per model unit are height / ViewHeight; a viewport 100 high
                        // showing a view 5000 high gives 0.02.
                        var scale = Matrix3d.Displacement(center - Point3d.Origin) * Matrix3d.Scaling(height / viewport.ViewHeight, Point3d.Origin);
                        // Read right to left, a model point goes into view-plane coordinates, is
                        // shifted so ViewCenter sits at the origin, is scaled, and is then moved
                        // to the viewport center on paper.
                        var transform = scale * Matrix3d.Displacement(new Vector3d(-viewport.ViewCenter.X, -viewport.ViewCenter.Y, 0)) * viewTransform.Inverse();
                        // Rectangle lists the corners counter-clockwise from min. A null layer
                        // setting becomes an empty array, which turns off the allowed-layer filter
                        // in ReadViewportEntity.
                        views.Add(new ViewportTextRead { Transaction = tr, ModelToPaper = transform, Frozen = viewport.GetFrozenLayers(), Clip = clip, Rectangle = new[] { viewportMin, new YCT.Point3D(viewportMax.X, viewportMin.Y, 0), viewportMax, new YCT.Point3D(viewportMin.X, viewportMax.Y, 0) }, AttName = attName, LayerName = layerName, AllowedLayers = (YCTSettings.Instance.SmartTumingtuhaoLayer ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries) });
                    }
                    if (views.Count == 0) return results;
                    var blockTable = (BlockTable)tr.GetObject(document.Database.BlockTableId, OpenMode.ForRead);
                    var model = (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                    // In Blend mode the modes are tried in this order, and the first mode that
                    // finds any text decides the result. Later modes are not tried.
                    foreach (var currentMode in mode == WenziShibieFangshi.Blend ? new[] { WenziShibieFangshi.Att, WenziShibieFangshi.Layer, WenziShibieFangshi.SelectFrame } : new[] { mode })
                    {
                        // SelectFrame mode searches textArea, and the other modes search frame.
                        var area = currentMode == WenziShibieFangshi.SelectFrame ? textArea : frame;
                        // A mode is skipped when its area is missing, or when Att or Layer mode
                        // has no name to match.
                        if (area == null || currentMode == WenziShibieFangshi.Att && string.IsNullOrEmpty(attName) || currentMode == WenziShibieFangshi.Layer && string.IsNullOrEmpty(layerName)) continue;
                        var found = new List<TextData>();
                        foreach (var view in views)
                        {
                            // Viewports proven to lie wholly outside the area are not scanned; an
                            // unproven case is still scanned.
                            if (ViewportOutsideTextArea(view.Rectangle, area)) continue;
                            view.Mode = currentMode;
                            view.Selection = new FrameTextSelection(area, view.ModelToPaper);
                            // Every viewport of this mode appends to the same found list, so hits
                            // from several viewports are combined.
                            view.Texts = found;
                            // Each viewport rescans all of model space, starting at depth 0 with
                            // the identity matrix and no inherited layer.
                            foreach (ObjectId id in model) ReadViewportEntity(id, Matrix3d.Identity, ObjectId.Null, view, 0);
                        }
                        // With no hits, Blend moves on to its next mode; otherwise the loop ends
                        // and the empty result below is returned.
                        if (found.Count == 0) continue;
                        // Attribute and layer modes must yield a single value. Repeats of the same
                        // string, compared by exact case, count as one; any differing string stops
                        // the read with a warning. SelectFrame mode returns every hit.
                        if (currentMode != WenziShibieFangshi.SelectFrame)
                        {
                            string first = found[0].Text;
                            foreach (var text in found)
                            {
                                if (!string.Equals(first, text.Text, StringComparison.Ordinal))
                                {
                                    ReportViewportText(document, "视口内存在多组字段，未自动选取，请设置纸空间页级图名图号。");
                                    return results;
                                }
                            }
                            return new[] { found[0] };
                        }
                        // SelectFrame hits are returned as found, so the same text seen through
                        // two viewports appears twice.
                        return found;
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch also ends the read when a block reference cycle is detected in
                // ReadViewportEntity.
                Core.Common.Logger.Default.Error("读取布局视口字段失败", ex);
                ReportViewportText(document, "视口字段读取未完成，请检查图纸或设置纸空间页级图名图号。");
            }
            return results;
        }

        /// <summary>
        /// Returns true only when the viewport rectangle is proven to lie beyond the area. Bad
        /// input, a tilted local frame, NaN or infinite values, an empty area or any exception
        /// returns false, so the viewport is still scanned.
        /// </summary>
        private static bool ViewportOutsideTextArea(YCT.Point3D[] rectangle, FrameTextSelection area)
        {
            try
            {
                if (rectangle == null || rectangle.Length != 4 || area == null) return false;
                var outsideTransformedAxis = Vector3d.ZAxis.TransformBy(area.WorldToLocal);
                // If the local frame maps the Z axis to anything other than pure Z, the area is
                // tilted and a 2D test is not reliable.
                if (outsideTransformedAxis.X != 0 || outsideTransformedAxis.Y != 0) return false;
                foreach (var value in new[] { outsideTransformedAxis.Z, area.Min.X, area.Min.Y, area.Min.Z, area.Max.X, area.Max.Y, area.Max.Z }) if (double.IsNaN(value) || double.IsInfinity(value)) return false;
                if (area.Min.X >= area.Max.X || area.Min.Y >= area.Max.Y || area.Min.Z > area.Max.Z) return false;
                double minX = double.PositiveInfinity, minY = double.PositiveInfinity, maxX = double.NegativeInfinity, maxY = double.NegativeInfinity;
                foreach (var source in rectangle)
                {
                    if (source == null) return false;
                    var point = source.ToACPoint().TransformBy(area.WorldToLocal);
                    foreach (var value in new[] { point.X, point.Y, point.Z }) if (double.IsNaN(value) || double.IsInfinity(value)) return false;
                    minX = Math.Min(minX, point.X);
                    minY = Math.Min(minY, point.Y);
                    maxX = Math.Max(maxX, point.X);
                    maxY = Math.Max(maxY, point.Y);
                }
                if (minX >= maxX || minY >= maxY) return false;
                var transformedAxis = Vector3d.XAxis.TransformBy(area.WorldToLocal);
                var transformedVertical = Vector3d.YAxis.TransformBy(area.WorldToLocal);
                // The tolerance is 1.0 plus a tiny term that grows with how strongly the local
                // frame scales the axes.
                double xTolerance = 1.0 + 1e-8 * (Math.Abs(transformedAxis.X) + Math.Abs(transformedVertical.X));
                double yTolerance = 1.0 + 1e-8 * (Math.Abs(transformedAxis.Y) + Math.Abs(transformedVertical.Y));
                // If the rectangle spans local X from 201.5 upward and area.Max.X is 200, then
                // 201.5 is above about 201, so the viewport counts as outside.
                return minX > area.Max.X + xTolerance || maxX < area.Min.X - xTolerance || minY > area.Max.Y + yTolerance || maxY < area.Min.Y - yTolerance;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Writes the warning both to the log and to the command line.
        /// </summary>
        private static void ReportViewportText(Document doc, string message) { Core.Common.Logger.Default.Warn(message); doc.Editor.WriteMessage("\n易出图：" + message); }
        /// <summary>
        /// Layer names match case-insensitively; an empty list matches nothing.
        /// </summary>
        private static bool ViewportLayerMatches(string layer, string[] allowed) { foreach (var item in allowed) if (string.Equals(layer, item, StringComparison.OrdinalIgnoreCase)) return true; return false; }
        /// <summary>
        /// Recursively reads one entity. Block references are entered by depth rules, and text that
        /// survives the layer, mode and clip filters is added to view.Texts.
        /// </summary>
        private void ReadViewportEntity(ObjectId id, Matrix3d toModel, ObjectId inheritedLayer, ViewportTextRead view, int depth)
        {
            if (id.IsNull || id.IsErased) return;
            var entity = view.Transaction.GetObject(id, OpenMode.ForRead) as Entity;
            if (entity == null || entity.IsErased || !entity.Visible) return;
            // Entities on layer "0" inside a block take the layer of the reference that holds
            // them; at the top level inheritedLayer is null, so the entity's own layer is used.
            var layerId = entity.Layer == "0" && !inheritedLayer.IsNull ? inheritedLayer : entity.LayerId;
            var layer = (LayerTableRecord)view.Transaction.GetObject(layerId, OpenMode.ForRead);
            // Layers that are off, frozen, or frozen only in this viewport hide the entity.
            if (layer.IsOff || layer.IsFrozen || view.Frozen.Contains(layerId)) return;
            var block = entity as BlockReference;
            // The allowed-layer list filters only top-level entities. In Layer mode it drops only
            // block references that are on neither an allowed layer nor the requested layer, while
            // plain text passes; in the other modes anything off the list is dropped.
            if (depth == 0 && view.AllowedLayers.Length > 0)
            {
                bool allowed = ViewportLayerMatches(layer.Name, view.AllowedLayers);
                if (view.Mode == WenziShibieFangshi.Layer)
                {
                    if (block != null && !allowed && !string.Equals(layer.Name, view.LayerName, StringComparison.OrdinalIgnoreCase)) return;
                }
                else if (!allowed) return;
            }
            if (block != null)
            {
                // A top-level reference is skipped outright when TextType is Block, except in Att
                // mode.
                if (depth == 0 && view.Mode != WenziShibieFangshi.Att && YCTSettings.Instance.TextType == FrameType.Block) return;
                // Unless TextType is BlockBlock, a nested reference is entered only in Att mode,
                // with TextType other than Block, at depth 1, which is one block inside a
                // top-level block.
                if (depth > 0 && YCTSettings.Instance.TextType != FrameType.BlockBlock)
                {
                    if (!(view.Mode == WenziShibieFangshi.Att && YCTSettings.Instance.TextType != FrameType.Block && depth <= 1)) return;
                }
                // BlockPath holds the block records on the current recursion path; a repeat would
                // recurse forever, so the exception ends the read through the outer catch.
                if (view.BlockPath.Contains(block.BlockTableRecord)) throw new InvalidOperationException("循环块参照，无法确认视口字段。");
                view.BlockPath.Add(block.BlockTableRecord);
                try
                {
                    // Attribute references receive the outer toModel and layer inheritance from
                    // this reference; the definition's own entities receive the combined
                    // transform.
                    foreach (ObjectId child in block.AttributeCollection) ReadViewportEntity(child, toModel, layerId, view, depth + 1);
                    var record = (BlockTableRecord)view.Transaction.GetObject(block.BlockTableRecord, OpenMode.ForRead);
                    // Child coordinates pass through this block's transform first and then through
                    // the outer chain.
                    var childBlockTransform = toModel * block.BlockTransform;
                    foreach (ObjectId child in record) ReadViewportEntity(child, childBlockTransform, layerId, view, depth + 1);
                }
                finally { view.BlockPath.RemoveAt(view.BlockPath.Count - 1); }
                return;
            }
            string text = null, attTag = null;
            var position = Point3d.Origin;
            var attribute = entity as AttributeReference;
            var definition = entity as AttributeDefinition;
            var dbText = entity as DBText;
            var mText = entity as MText;
            if (attribute != null)
            {
                if (attribute.Invisible || attribute.Height <= 0) return;
                text = attribute.TextString;
                attTag = attribute.Tag;
                position = attribute.Position;
            }
            else if (definition != null)
            {
                // Only constant attribute definitions are read; non-constant ones are skipped, and
                // their values arrive through the references' attributes.
                if (!definition.Constant || definition.Invisible || definition.Height <= 0) return;
                text = definition.TextString;
                attTag = definition.Tag;
                position = definition.Position;
            }
            else if (dbText != null)
            {
                if (dbText.Height <= 0) return;
                text = dbText.TextString;
                position = dbText.Position;
            }
            else if (mText != null)
            {
                if (mText.TextHeight <= 0) return;
                text = mText.GetText();
                position = mText.Location;
            }
            // Entities of any other type leave text null and stop here, as does empty text.
            if (string.IsNullOrEmpty(text)) return;
            if (view.Mode == WenziShibieFangshi.Att && (attTag == null || !UtilityHelper.EqualsAttName(view.AttName, attTag))) return;
            if (view.Mode == WenziShibieFangshi.Layer && !string.Equals(layer.Name, view.LayerName, StringComparison.OrdinalIgnoreCase))
                return;
            // Text on the "tormetro" layer is excluded from coordinate reading.
            if (view.Mode == WenziShibieFangshi.SelectFrame && "tormetro".Equals(layer.Name, StringComparison.OrdinalIgnoreCase)) return;
            // The copy is moved into paper space so it can be tested against the viewport window
            // and the clip, and it is disposed after the test.
            using (var transformed = entity.GetTransformedCopy(view.ModelToPaper * toModel))
            {
                var extents = TryGetExtent(transformed);
                if (extents != null)
                {
                    var min = extents.Value.MinPoint.ToYCTPoint(); var max = extents.Value.MaxPoint.ToYCTPoint();
                    // The whole extent must fit inside the viewport rectangle and, if there is
                    // one, the clip polygon.
                    if (!ViewportTextClip.ContainsRectangle(view.Rectangle, min, max) || (view.Clip != null && !ViewportTextClip.ContainsRectangle(view.Clip, min, max))) return;
                }
                else
                {
                    // Without extents, only the insertion point is tested.
                    var endpoint = position.TransformBy(view.ModelToPaper * toModel).ToYCTPoint();
                    if (!ViewportTextClip.ContainsPoint(view.Rectangle, endpoint) || (view.Clip != null && !ViewportTextClip.ContainsPoint(view.Clip, endpoint))) return;
                }
            }
            // view.Selection was built from the area and this viewport's ModelToPaper, so
            // ReadFrameText receives the plain model transform.
            var data = ReadFrameText(entity, text, position, view.Selection, toModel);
            if (data != null) view.Texts.Add(data);
        }
        /// <summary>
        /// Multiplies the block transforms in list order and leaves out the last one when
        /// skipCurrent is set; for [A, B] with skipCurrent the result is A, and an empty list gives
        /// identity.
        /// </summary>
        private static Matrix3d TextBlockTransform(List<BlockReference> blocks, bool skipCurrent)
        {
            var transform = Matrix3d.Identity;
            for (int i = 0; i < blocks.Count - (skipCurrent ? 1 : 0); i++)
                transform *= blocks[i].BlockTransform;
            return transform;
        }
        /// <summary>
        /// 读取文字，识别出坐标值
        /// </summary>
        private TextData ReadFrameText(Entity entity, string text, Point3d position, FrameTextSelection selection, Matrix3d toWorld)
        {
            if (entity == null || string.IsNullOrEmpty(text))
                return null;
            // Entity coordinates go through toWorld first and then into the selection's local
            // frame.
            var matrix = selection.WorldToLocal * toWorld;
            using (var copy = entity.GetTransformedCopy(matrix))
            {
                var textPosition = position.TransformBy(matrix);
                double rotation = 0;
                var dbText = copy as DBText;
                var multiText = copy as MText;
                if (dbText != null)
                {
                    // DBText and MText take their position and rotation from the transformed copy;
                    // any other entity keeps the transformed point and rotation 0.
                    textPosition = dbText.Position;
                    rotation = dbText.Rotation;
                }
                else if (multiText != null)
                {
                    textPosition = multiText.Location;
                    rotation = multiText.Rotation;
                }
                var extents = TryGetExtent(copy);
                if (extents != null)
                {
                    double width = Math.Abs(extents.Value.MaxPoint.X - extents.Value.MinPoint.X);
                    double height = Math.Abs(extents.Value.MaxPoint.Y - extents.Value.MinPoint.Y);
                    // Zero-width or zero-height extents, or extents that InWindow rejects against
                    // the selection bounds, yield null.
                    if (width <= 0 || height <= 0 || !InWindow(extents.Value, selection.Min, selection.Max, 1.0))
                        return null;
                    return new TextData()
                    {
                        Text = text,
                        Position = textPosition.ToYCTPoint(),
                        Rotation = DwgHelper.GetLocalRotation(rotation),
                        Width = width,
                        Height = height
                    };
                }
                // Without extents, only the position is tested, and the TextData carries no size
                // or rotation.
                return !InWindow(textPosition, selection.Min, selection.Max, 1.0) ? null : new TextData() { Text = text, Position = textPosition.ToYCTPoint() };
            }
        }
    }
}
