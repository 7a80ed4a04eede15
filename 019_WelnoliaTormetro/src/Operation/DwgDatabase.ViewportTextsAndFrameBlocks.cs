/*
 * Collects text that is visible in a viewport, converts text into a frame's local coordinates, and
 * builds FrameBlock records for drawing-frame block references. ReadViewportEntity walks an entity
 * and, through block references, its attributes and block contents, filtering by layer state, mode
 * settings and clip region; surviving text goes to ReadFrameText, and the result is appended to
 * the shared ViewportTextRead state. GenerateFrameBlockInternal calls GenerateFrameBlock for size
 * and optional oriented geometry, then fills the item, size, name and number fields. It uses
 * SelectFrameTexts when oriented geometry exists and SelectTextsInView otherwise. All database
 * reads go through the transaction passed in by the caller.
 */
using GrxCAD.DatabaseServices;
using GrxCAD.Geometry;
using GrxCAD.ApplicationServices;
using System;
using System.Collections.Generic;
using System.Linq;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using TextData = Welnolia.Tormetro.Core.Entity.TextData;

namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// Reads one entity and, for block references, everything under it. toModel maps the
        /// entity's coordinates to model space, inheritedLayer is the layer of the enclosing
        /// reference, and depth is 0 for entities read directly. Accepted text is added to
        /// view.Texts. view.BlockPath holds the block definitions on the current recursion path.
        /// </summary>
        private void ReadViewportEntity(
            ObjectId id,
            Matrix3d toModel,
            ObjectId inheritedLayer,
            DwgDatabase.ViewportTextRead view,
            int depth)
        {
            // Null or erased ids return quietly, so stale ids from an attribute collection end the
            // call without an exception.
            if (id.IsNull || id.IsErased)
                return;

            Entity entity = view.Transaction.GetObject(id, OpenMode.ForRead) as Entity;
            // A failed cast, an erased object or an invisible entity stops here, before any layer
            // lookup.
            if (entity == null || entity.IsErased || !entity.Visible)
                return;

            // Entities on layer "0" take the enclosing reference's layer, as CAD displays them.
            // When inheritedLayer is null, the entity's own layer is used even if it is "0".
            ObjectId effectiveLayer = (entity.Layer == "0" && !inheritedLayer.IsNull)
                ? inheritedLayer
                : entity.LayerId;
            LayerTableRecord layer = (LayerTableRecord)view.Transaction.GetObject(effectiveLayer, OpenMode.ForRead);
            // An off, frozen or viewport-frozen layer hides the entity. A block reference that
            // returns here is never entered, so nothing inside it is read.
            if (layer.IsOff || layer.IsFrozen || view.Frozen.Contains(effectiveLayer))
                return;

            BlockReference blockReference = entity as BlockReference;
            bool layerIsDirectlyAllowed = false;
            // The allowed-layer filter runs only at depth 0 and only when the list is non-empty.
            // In TucengXuanze mode only block references are filtered: one passes if its layer is
            // allowed or equals view.LayerName. In other modes any top-level entity on a
            // non-allowed layer is rejected.
            if (depth == 0 && view.AllowedLayers.Length > 0)
            {
                layerIsDirectlyAllowed = ViewportLayerMatches(layer.Name, view.AllowedLayers);
                if (view.Mode == WenziShibieFangshi.TucengXuanze)
                {
                    if (blockReference != null)
                    {
                        if (!layerIsDirectlyAllowed
                            && !string.Equals(layer.Name, view.LayerName, StringComparison.OrdinalIgnoreCase))
                        {
                            return;
                        }
                    }
                }
                else if (!layerIsDirectlyAllowed)
                {
                    return;
                }
            }

            if (blockReference != null)
            {
                // Top-level block references are not entered outside PresetFuzzy when the
                // configured TextType is General.
                if (depth == 0 && view.Mode != WenziShibieFangshi.PresetFuzzy &&
                    YCTSettings.Instance.TextType == FrameType.General)
                {
                    return;
                }
                // Nested references are entered when TextType is All, or in PresetFuzzy with a
                // TextType other than General at depth 1 only. Example: PresetFuzzy and a TextType
                // that is neither All nor General; a reference at depth 1 is entered, one at depth
                // 2 returns.
                if (depth > 0 && YCTSettings.Instance.TextType != FrameType.All &&
                    (view.Mode != WenziShibieFangshi.PresetFuzzy ||
                     YCTSettings.Instance.TextType == FrameType.General || depth > 1))
                {
                    return;
                }
                // A block definition already on the path means a reference contains itself.
                // Throwing stops the read instead of recursing without end.
                if (view.BlockPath.Contains(blockReference.BlockTableRecord))
                    throw new InvalidOperationException("循环块参照，无法确认视口字段。");

                // The push is paired with the pop in finally, so the path stays correct when a
                // nested read throws.
                view.BlockPath.Add(blockReference.BlockTableRecord);
                try
                {
                    // Attribute references belong to the reference's owning space, so they keep
                    // the parent's toModel. The definition's contents below get the block
                    // transform appended.
                    foreach (ObjectId attributeId in blockReference.AttributeCollection)
                        ReadViewportEntity(attributeId, toModel, effectiveLayer, view, depth + 1);

                    BlockTableRecord block = (BlockTableRecord)view.Transaction.GetObject(
                        blockReference.BlockTableRecord,
                        OpenMode.ForRead);
                    // Block-local points go through this reference's BlockTransform first and then
                    // the outer chain toModel.
                    Matrix3d childToModel = toModel * blockReference.BlockTransform;
                    foreach (ObjectId childId in block)
                        ReadViewportEntity(childId, childToModel, effectiveLayer, view, depth + 1);
                }
                finally
                {
                    view.BlockPath.RemoveAt(view.BlockPath.Count - 1);
                }
                return;
            }

            // Gets the text, the attribute tag (for attributes only) and the insertion point from
            // the four supported text kinds. Any other entity type leaves text null and is
            // rejected by the empty-text check below.
            string text = null;
            string tag = null;
            Point3d textPosition = Point3d.Origin;
            AttributeReference attributeReference = entity as AttributeReference;
            AttributeDefinition attributeDefinition = entity as AttributeDefinition;
            DBText dbText = entity as DBText;
            MText mText = entity as MText;
            if (attributeReference != null)
            {
                // Invisible or zero-height attribute references are not read.
                if (attributeReference.Invisible || attributeReference.Height <= 0)
                    return;
                text = attributeReference.TextString;
                tag = attributeReference.Tag;
                textPosition = attributeReference.Position;
            }
            else if (attributeDefinition != null)
            {
                // Only constant attribute definitions are read here. The values of other
                // attributes come from the attribute references read through AttributeCollection.
                if (!attributeDefinition.Constant || attributeDefinition.Invisible ||
                    attributeDefinition.Height <= 0)
                    return;
                text = attributeDefinition.TextString;
                tag = attributeDefinition.Tag;
                textPosition = attributeDefinition.Position;
            }
            else if (dbText != null)
            {
                if (dbText.Height <= 0)
                    return;
                text = dbText.TextString;
                textPosition = dbText.Position;
            }
            else if (mText != null)
            {
                if (mText.TextHeight <= 0)
                    return;
                // MText content is taken through Extension.GetText, not through a raw property.
                text = Extension.GetText(mText);
                textPosition = mText.Location;
            }

            // Rejects empty text and, by mode, text whose attribute tag does not match in
            // PresetFuzzy, text not on the configured layer in layer-selection mode, and text on
            // layer "tormetro" in autoCAD mode.
            if (string.IsNullOrEmpty(text) ||
                view.Mode == WenziShibieFangshi.PresetFuzzy &&
                (tag == null || !UtilityHelper.EqualsAttName(view.AttName, tag)) ||
                view.Mode == WenziShibieFangshi.TucengXuanze &&
                !string.Equals(layer.Name, view.LayerName, StringComparison.OrdinalIgnoreCase) ||
                (view.Mode == WenziShibieFangshi.autoCAD &&
                 "tormetro".Equals(layer.Name, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            // Transforming by ModelToPaper * toModel puts the copy in the viewport's paper
            // coordinates. The copy is disposed after the test, so the database entity is not
            // changed.
            using (Entity candidate = entity.GetTransformedCopy(view.ModelToPaper * toModel))
            {
                // When an extent exists, the whole box must lie inside the viewport rectangle and,
                // if a clip is set, inside the clip, so partly visible text is rejected. With no
                // extent, only the transformed insertion point is tested.
                Extents3d? bounds = TryGetExtent(candidate);
                if (bounds != null)
                {
                    Point3D minPoint = GeometryConverter.ToYCTPoint(bounds.Value.MinPoint);
                    Point3D maxPoint = GeometryConverter.ToYCTPoint(bounds.Value.MaxPoint);
                    if (!ViewportTextClip.ContainsRectangle(view.Rectangle, minPoint, maxPoint) ||
                        view.Clip != null && !ViewportTextClip.ContainsRectangle(view.Clip, minPoint, maxPoint))
                    {
                        return;
                    }
                }
                else
                {
                    Point3D transformed = GeometryConverter.ToYCTPoint(
                        textPosition.TransformBy(view.ModelToPaper * toModel));
                    if (!ViewportTextClip.ContainsPoint(view.Rectangle, transformed) ||
                        view.Clip != null && !ViewportTextClip.ContainsPoint(view.Clip, transformed))
                    {
                        return;
                    }
                }
            }

            // ReadFrameText gets the original entity and toModel, not the paper copy, so the
            // result is in the local system of view.Selection. A null result, for text outside the
            // selection window, adds nothing.
            TextData data = ReadFrameText(entity, text, textPosition, view.Selection, toModel);
            if (data != null)
                view.Texts.Add(data);
        }

        /// <summary>
        /// Multiplies the BlockTransform values of the nesting chain, outermost first. skipCurrent
        /// leaves off the last entry. Example: blocks [A, B, C] with skipCurrent gives
        /// A.BlockTransform * B.BlockTransform. An empty list gives identity, because a count of 0
        /// or -1 skips the loop.
        /// </summary>
        private static Matrix3d TextBlockTransform(
            List<BlockReference> blocks,
            bool skipCurrent)
        {
            Matrix3d result = Matrix3d.Identity;
            int count = blocks.Count - (skipCurrent ? 1 : 0);
            for (int i = 0; i < count; i++)
                result *= blocks[i].BlockTransform;
            return result;
        }

        /// <summary>
        /// Builds a TextData in the frame-local system of selection. toWorld maps entity
        /// coordinates to world, then WorldToLocal maps world to local. Returns null for null
        /// input, empty text, a degenerate extent, or text outside the selection window.
        /// </summary>
        private TextData ReadFrameText(
            Entity entity,
            string text,
            Point3d position,
            FrameTextSelection selection,
            Matrix3d toWorld)
        {
            if (entity == null || string.IsNullOrEmpty(text))
                return null;
            Matrix3d textToLocal = selection.WorldToLocal * toWorld;

            using (Entity candidate = entity.GetTransformedCopy(textToLocal))
            {
                // The passed insertion point is the default. For DBText and MText, the transformed
                // copy's own position and rotation are used instead, and these already include the
                // rotation of textToLocal.
                Point3d localPosition = position.TransformBy(textToLocal);
                double localRotation = 0;
                DBText dbText = candidate as DBText;
                MText mText = candidate as MText;
                if (dbText != null)
                {
                    localPosition = dbText.Position;
                    localRotation = dbText.Rotation;
                }
                else if (mText != null)
                {
                    localPosition = mText.Location;
                    localRotation = mText.Rotation;
                }

                // Width and height are the sides of the local axis-aligned extent. A zero-size
                // extent, or one that InWindow rejects against the selection window with 1.0 as
                // its last argument, gives null.
                Extents3d? extent = TryGetExtent(candidate);
                if (extent != null)
                {
                    double width = Math.Abs(extent.Value.MaxPoint.X - extent.Value.MinPoint.X);
                    double height = Math.Abs(extent.Value.MaxPoint.Y - extent.Value.MinPoint.Y);
                    if (width <= 0 || height <= 0 ||
                        !InWindow(extent.Value, selection.Min, selection.Max, 1.0))
                    {
                        return null;
                    }

                    return new TextData
                    {
                        Text = text,
                        Position = GeometryConverter.ToYCTPoint(localPosition),
                        Rotation = DwgHelper.GetLocalRotation(localRotation),
                        Width = width,
                        Height = height
                    };
                }

                // Without an extent, only the insertion point is tested, and the TextData leaves
                // Rotation, Width and Height at their defaults.
                if (!InWindow(localPosition, selection.Min, selection.Max, 1.0))
                    return null;
                return new TextData
                {
                    Text = text,
                    Position = GeometryConverter.ToYCTPoint(localPosition)
                };
            }
        }

        /// <summary>
        /// Builds the frame block, then fills Item, TuqianSize, Name and Number by joining the
        /// texts selected for each region into one string.
        /// </summary>
        private FrameBlock GenerateFrameBlockInternal(BlockReference blockRef,
                                                      Point3D position,
                                                      Rectangle bounds,
                                                      Frame frame,
                                                      double scale,
                                                      Rotation rotation,
                                                      Rectangle frameRect,
                                                      Transaction trans)
        {
            FrameBlock frameBlock = GenerateFrameBlock(blockRef, position, bounds, frame,
                scale, rotation, frameRect, trans, out bool hasLocalDimensions);

            // The rectangle runs from the origin to the geometry's width and height, so it is the
            // frame in its own axes. The Get*Rect calls use Rotation.R0 because local coordinates
            // are already unrotated.
            Rectangle localFrameRect = hasLocalDimensions
                ? new Rectangle
                {
                    LeftBottom = new Point3D(),
                    RightTop = new Point3D(frameBlock.Geometry.Width, frameBlock.Geometry.Height, 0)
                }
                : null;

            // Item and size use local selection only for standard frames with geometry. Otherwise
            // view selection runs, and for non-standard frames the region argument is null.
            if (hasLocalDimensions && frameBlock.IsStardandFrame)
            {
                frameBlock.Item = TextDataHelper.ConvertToOneString(SelectFrameTexts(
                        frameBlock.Geometry,
                        localFrameRect,
                        YCTSettings.Instance.ItemAttName,
                        YCTSettings.Instance.ItemLayerName,
                        frame.GetItemRect(localFrameRect, Rotation.R0)),
                    Rotation.R0);
                frameBlock.TuqianSize = TextDataHelper.ConvertToOneString(SelectFrameTexts(
                        frameBlock.Geometry,
                        localFrameRect,
                        YCTSettings.Instance.SizeAttName,
                        YCTSettings.Instance.SizeLayerName,
                        frame.GetSizeRect(localFrameRect, Rotation.R0)),
                    Rotation.R0);
            }
            else
            {
                frameBlock.Item = TextDataHelper.ConvertToOneString(SelectTextsInView(frameRect,
                    YCTSettings.Instance.ItemAttName,
                    YCTSettings.Instance.ItemLayerName,
                    frameBlock.IsStardandFrame ? frame.GetItemRect(frameRect, rotation) : null), rotation);
                frameBlock.TuqianSize = TextDataHelper.ConvertToOneString(SelectTextsInView(frameRect,
                    YCTSettings.Instance.SizeAttName,
                    YCTSettings.Instance.SizeLayerName,
                    frameBlock.IsStardandFrame ? frame.GetSizeRect(frameRect, rotation) : null), rotation);
            }

            // Name and number are read for every frame: in local coordinates when geometry exists,
            // otherwise within frameRect using the given rotation.
            if (hasLocalDimensions)
            {
                frameBlock.Name = TextDataHelper.ConvertToOneString(SelectFrameTexts(
                        frameBlock.Geometry,
                        localFrameRect,
                        YCTSettings.Instance.NameAttName,
                        YCTSettings.Instance.NameLayerName,
                        frame.GetTitleRect(localFrameRect, Rotation.R0)),
                    Rotation.R0);
                frameBlock.Number = TextDataHelper.ConvertToOneString(SelectFrameTexts(
                        frameBlock.Geometry,
                        localFrameRect,
                        YCTSettings.Instance.NumberAttName,
                        YCTSettings.Instance.NumberLayerName,
                        frame.GetNumberRect(localFrameRect, Rotation.R0)),
                    Rotation.R0);
            }
            else
            {
                frameBlock.Name = TextDataHelper.ConvertToOneString(SelectTextsInView(frameRect,
                    YCTSettings.Instance.NameAttName,
                    YCTSettings.Instance.NameLayerName,
                    frame.GetTitleRect(frameRect, rotation)), rotation);
                frameBlock.Number = TextDataHelper.ConvertToOneString(SelectTextsInView(frameRect,
                    YCTSettings.Instance.NumberAttName,
                    YCTSettings.Instance.NumberLayerName,
                    frame.GetNumberRect(frameRect, rotation)), rotation);
            }

            return frameBlock;
        }

        /// <summary>
        /// Public entry that drops the hasLocalDimensions flag.
        /// </summary>
        public static FrameBlock GenerateFrameBlock(BlockReference blockRef,
                                                    Point3D position,
                                                    Rectangle bounds,
                                                    Frame frame,
                                                    double scale,
                                                    Rotation rotation,
                                                    Rectangle frameRect,
                                                    Transaction trans)
        {
            return GenerateFrameBlock(blockRef, position, bounds, frame, scale,
                rotation, frameRect, trans, out bool hasLocalDimensions);
        }

        /// <summary>
        /// Finds the frame's size and, when possible, its oriented geometry. Stored dimensions in
        /// the extension dictionary take priority, then a scan of the block definition for outline
        /// polylines, then the passed bounds. hasLocalDimensions is true exactly when geometry was
        /// built.
        /// </summary>
        private static FrameBlock GenerateFrameBlock(BlockReference blockRef,
                                                     Point3D position,
                                                     Rectangle bounds,
                                                     Frame frame,
                                                     double scale,
                                                     Rotation rotation,
                                                     Rectangle frameRect,
                                                     Transaction trans,
                                                     out bool hasLocalDimensions)
        {
            // The starting size comes from the passed bounds and is replaced by stored or
            // outline-derived values.
            double width = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
            double height = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
            bool hasStoredDimensions = false;
            FrameGeometry localGeometry = null;
            int outlineCount = 0;
            bool isStardandFrame = true;
            if (!blockRef.ExtensionDictionary.IsNull)
            {
                using (DBDictionary extensionDictionary = trans.GetObject(blockRef.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary)
                {
                    string standardText;
                    // The frame counts as standard unless the text stored under the key is
                    // "False", compared without case. A missing key or any other value keeps it
                    // standard.
                    if (extensionDictionary.Contains("YCT_IS_STARDAND_FRAME") &&
                        DwgHelper.GetTextValue(trans, extensionDictionary, "YCT_IS_STARDAND_FRAME", out standardText) &&
                        "False".Equals(standardText, StringComparison.OrdinalIgnoreCase))
                    {
                        isStardandFrame = false;
                    }
                    string widthText, heightText;
                    double storedWidth, storedHeight;
                    // Both keys must exist, both values must be read, and both must parse as
                    // doubles (current culture). If any step fails, the stored size is ignored and
                    // the outline scan runs.
                    if (extensionDictionary.Contains("YCT_FRAME_WIDTH") &&
                        extensionDictionary.Contains("YCT_FRAME_HEIGHR") &&
                        DwgHelper.GetTextValue(trans, extensionDictionary, "YCT_FRAME_WIDTH", out widthText) &&
                        DwgHelper.GetTextValue(trans, extensionDictionary, "YCT_FRAME_HEIGHR", out heightText) &&
                        double.TryParse(widthText, out storedWidth) &&
                        double.TryParse(heightText, out storedHeight))
                    {
                        width = storedWidth;
                        height = storedHeight;
                        hasStoredDimensions = true;
                    }
                }
            }

            if (!hasStoredDimensions)
            {
                // Each visible polyline that IsOutlineRect accepts is examined. It counts as an
                // outline only if it is closed, has 4 straight segments, and TryFromLocalRectangle
                // accepts it at tolerance 1e-08. When several match, the last one is kept in
                // localGeometry.
                using (BlockTableRecord block = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
                {
                foreach (ObjectId entityId in block)
                {
                    using (DBObject entity = trans.GetObject(entityId, OpenMode.ForRead, true, true))
                    {
                        if (entity is Polyline polyline && polyline.Visible && IsOutlineRect(polyline, trans))
                        {
                            if (polyline.Closed && polyline.NumberOfVertices == 4)
                            {
                                Point3D[] boundary = new Point3D[4];
                                bool linear = true;
                                for (int boundaryIndex = 0; boundaryIndex < boundary.Length; boundaryIndex++)
                                {
                                    boundary[boundaryIndex] = GeometryConverter.ToYCTPoint(polyline.GetPoint3dAt(boundaryIndex));
                                    if (polyline.GetBulgeAt(boundaryIndex) != 0)
                                        linear = false;
                                }

                                if (linear && FrameGeometry.TryFromLocalRectangle(boundary, out FrameGeometry polylineGeometry, 1e-08))
                                {
                                    localGeometry = polylineGeometry;
                                    outlineCount++;
                                }
                            }

                            // 没有保存的图框尺寸时，用封闭轮廓估算宽高。
                            try
                            {
                                // Vertices 0 and 2 are opposite corners of a four-sided outline,
                                // and 0.5 is added to the height. Example: (0,0) and (420,297)
                                // give width 420 and height 297.5. This runs for every accepted
                                // polyline, so the last one sets the size. If a vertex index is
                                // missing, the exception is caught and the earlier size stays.
                                Point3d lb = polyline.GetPoint3dAt(0);
                                Point3d rt = polyline.GetPoint3dAt(2);
                                width = Math.Abs(lb.X - rt.X);
                                height = Math.Abs(lb.Y - rt.Y) + 0.5;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                }
            }

            FrameGeometry geometry = null;
            // The local points (0,0), (width,0) and (0,height) are mapped through BlockTransform,
            // so the reference's scale and rotation carry into the world geometry.
            if (hasStoredDimensions)
            {
                Matrix3d toWcs = blockRef.BlockTransform;
                geometry = new FrameGeometry(
                    GeometryConverter.ToYCTPoint(Point3d.Origin.TransformBy(toWcs)),
                    GeometryConverter.ToYCTPoint(new Point3d(width, 0, 0).TransformBy(toWcs)),
                    GeometryConverter.ToYCTPoint(new Point3d(0, height, 0).TransformBy(toWcs)));
            }
            else if (outlineCount == 1)
            {
                Matrix3d toWcs = blockRef.BlockTransform;
                Point3D origin = localGeometry.Origin;
                Point3D x = localGeometry.PointAt(1, 0);
                Point3D y = localGeometry.PointAt(0, 1);
                geometry = new FrameGeometry(
                    GeometryConverter.ToYCTPoint(new Point3d(origin.X, origin.Y, origin.Z).TransformBy(toWcs)),
                    GeometryConverter.ToYCTPoint(new Point3d(x.X, x.Y, x.Z).TransformBy(toWcs)),
                    GeometryConverter.ToYCTPoint(new Point3d(y.X, y.Y, y.Z).TransformBy(toWcs)));
            }

            // Without geometry, the block is built from position, with the longer side as width
            // and the shorter as height. Example: 297.5 by 420 becomes 420 by 297.5.
            FrameBlock frameBlock = geometry != null
                ? new FrameBlock(geometry, rotation, scale, blockRef.ObjectId.Handle.Value, isStardandFrame)
                : new FrameBlock(position, Math.Max(width, height),
                    Math.Min(height, width), rotation, scale,
                    blockRef.ObjectId.Handle.Value, isStardandFrame);
            frameBlock.Frame = frame;
            // The space name is the active layout at the time of the call, not necessarily the
            // space that owns blockRef.
            frameBlock.Space = DwgDatabase.GetCurrentSpaceNameEx();
            // The bounds come from the geometry, or else from new copies of the passed corners, so
            // later changes to the FrameBlock do not touch the caller's rectangle.
            frameBlock.FrameBounds = geometry != null ? geometry.Bounds : new Rectangle
            {
                LeftBottom = new Point3D(bounds.LeftBottom.X, bounds.LeftBottom.Y, bounds.LeftBottom.Z),
                RightTop = new Point3D(bounds.RightTop.X, bounds.RightTop.Y, bounds.RightTop.Z)
            };
            hasLocalDimensions = geometry != null;

            return frameBlock;
        }

        /// <summary>
        /// 获取当前空间名称
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentSpaceNameEx()
        {
            // The list acts as a slot the invoked lambda can fill. If it stays empty, the lookup
            // failed and "Model" is returned.
            var res = new List<string>();

            // When NeedInvoke is set, the COM lookup runs through GcadHelper.Invoke. In both
            // branches errors are logged and not thrown.
            if (GcadHelper.NeedInvoke)
            {
                // 进行强制调用
                GcadHelper.Invoke(() =>
                {
                    try
                    {
                        res.Add(((GrxCAD.Interop.GcadApplication)GrxCAD.ApplicationServices.Application.AcadApplication).ActiveDocument.ActiveLayout.Name);
                    }
                    catch (Exception ex)
                    {
                        Logger.Default.Error("GetCurrentSpaceName error", ex);
                    }
                });
            }
            else
            {
                try
                {
                    res.Add(((GrxCAD.Interop.GcadApplication)GrxCAD.ApplicationServices.Application.AcadApplication).ActiveDocument.ActiveLayout.Name);
                }
                catch (Exception ex)
                {
                    Logger.Default.Error("GetCurrentSpaceName error", ex);
                }
            }

            if (res.Count < 1)
            {
                return "Model";
            }

            return res[0];
        }

        /// <summary>
        /// 判断一个ploy1ine是否是外边线，通过是否带有扩展自定义属性进行判断
        /// </summary>
        /// <param name="polyline"></param>
        /// <returns></returns>
        private static bool IsOutlineRect(Polyline polyline, Transaction trans)
        {
            // A polyline with no extension dictionary is an outline candidate. One with a
            // dictionary is rejected only when it holds one of the four region marker keys.
            if (polyline.ExtensionDictionary.IsNull)
            {
                return true;
            }

            using (var dic = trans.GetObject(polyline.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary)
            {
                return !dic.Contains("YCT_NUMBER_RECT") &&
                       !dic.Contains("YCT_NAME_RECT") &&
                       !dic.Contains("YCT_SUB_RECT") &&
                       !dic.Contains("YCT_SIZE_RECT");
            }
        }

        private static Frame FindFrame(ObjectId frameMarker, FrameCollection frameCollection, Transaction tr)
        {
            // The object at frameMarker is read as an Xrecord, and its text-coded entries are
            // parsed as decimals (decimal.Parse throws on non-numeric text). The first entry that
            // ResolveStoredFrame maps to a frame is returned. Null means the object is not an
            // Xrecord, has no data, or no entry resolved.
            using (Xrecord xr = tr.GetObject(frameMarker, OpenMode.ForRead, true, true) as Xrecord)
            {
                if (xr != null && xr.Data != null)
                {
                    ResultBufferEnumerator enumerator = xr.Data.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        TypedValue item = enumerator.Current;
                        if (item.TypeCode == (int)DxfCode.Text)
                        {
                            Frame frame = frameCollection.ResolveStoredFrame(decimal.Parse((string)item.Value));
                            if (frame != null)
                                return frame;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// 筛选视图中的文本
        /// </summary>
        /// <param name="leftBottom"></param>
        /// <param name="rightTop"></param>
        /// <param name="blockRef"></param>
        private IEnumerable<TextData> SelectTexts(Point3D leftBottom, Point3D rightTop,
            BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans,
            FrameTextSelection selection = null)
        {
            // Collects text from blockRef's block definition into selectTexts, and the recursive
            // overload fills that list. seen and hitLimit are shared across all calls started
            // here.
            List<TextData> selectTexts = new List<TextData>();
            using (BlockTableRecord blockEntity = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                int depth = 0;
                bool hitLimit = false;
                List<ObjectId> seen = new List<ObjectId>();

                foreach (ObjectId objId in blockEntity)
                {
                    try
                    {
                        // blockRef is added to the chain around each child call and removed
                        // afterwards, so the recursive call sees it as the innermost reference and
                        // the caller's list is left as it was.
                        blockReferences.Add(blockRef);
                        // depth is one counter for both loops; it grows by one for each child and
                        // each attribute visited, and is passed as it stands.
                        depth++;
                        SelectTexts(leftBottom, rightTop, blockRef, blockReferences, trans,
                            objId, depth, selectTexts, seen, ref hitLimit, selection);
                    }
                    finally
                    {
                        blockReferences.Remove(blockRef);
                    }
                }

                // Attribute references are visited after the definition's contents, skipping ids
                // already in seen. These calls do not add blockRef to blockReferences.
                if (blockRef.AttributeCollection != null)
                {
                    foreach (object item in blockRef.AttributeCollection)
                    {
                        ObjectId objId = (ObjectId)item;
                        if (!seen.Contains(objId))
                        {
                            depth++;
                            SelectTexts(leftBottom, rightTop, blockRef, blockReferences, trans,
                                objId, depth, selectTexts, seen, ref hitLimit, selection);
                        }
                    }
                }
            }
            return selectTexts;
        }
    }
}
