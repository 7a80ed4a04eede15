/*
 * Builds frame records for title-block references in a drawing and measures text extents through a
 * native call for older hosts. GenerateFrameBlockInternal calls the private GenerateFrameBlock to
 * get the frame's size and placement, then reads the item, size, name and number texts. It reads
 * them in block-local coordinates when a frame geometry was found, and otherwise in the rotated
 * view rectangle. The frame's size comes from extension-dictionary metadata first, then from a
 * single outline rectangle inside the block definition, then from polyline corner points or the
 * passed bounds. All database reads go through the caller's transaction.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Interop;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.DotNetPart;
using Rectangle = Welnolia.Tormetro.Core.Geometry.Rectangle;
using Frame = Welnolia.Tormetro.Core.Entity.Frame;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Common;


namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// Measures a DBText by describing an unrotated copy at the origin to the native text-box
        /// call, then moving the returned box to the text's real position and rotation.
        /// </summary>
        private static Extents3d MeasureLegacyText(DBText text)
        {
            Database previousDatabase = HostApplicationServices.WorkingDatabase;
            Database textDatabase = text.TextStyle.Database;
            double[] minimum = new double[3];
            double[] maximum = new double[3];
            try
            {
                // The working database is switched to the text's own database before the native
                // call and restored in the finally block, even when the call throws.
                HostApplicationServices.WorkingDatabase = textDatabase;
                using (Transaction transaction = textDatabase.TransactionManager.StartTransaction())
                {
                    TextStyleTableRecord style =
                        (TextStyleTableRecord)transaction.GetObject(text.TextStyle, OpenMode.ForRead);
                    // The DXF-style definition keeps the text's string, style name, height, width
                    // factor and oblique. It places the text at the origin with zero rotation and
                    // default alignment, so the measured box is local to the text.
                    using (ResultBuffer textDefinition = new ResultBuffer(
                        new TypedValue(0, "TEXT"),
                        new TypedValue(1, text.TextString),
                        new TypedValue(7, style.Name),
                        new TypedValue(10, Point3d.Origin),
                        new TypedValue(40, text.Height),
                        new TypedValue(41, text.WidthFactor),
                        new TypedValue(50, 0d),
                        new TypedValue(51, text.Oblique),
                        new TypedValue(71, (short)0),
                        new TypedValue(72, (short)0),
                        new TypedValue(73, (short)0)))
                    {
                        int result = NativeTextBox(textDefinition.UnmanagedObject, minimum, maximum);
                        // Any result other than 5100 is treated as failure, and no extents are
                        // returned.
                        if (result != 5100)
                        {
                            throw new InvalidOperationException("旧版CAD无法测量文字范围");
                        }
                    }
                }
            }
            finally
            {
                HostApplicationServices.WorkingDatabase = previousDatabase;
            }

            // Each axis must be finite with minimum not above maximum, otherwise the box is
            // rejected before any transform is applied.
            for (int index = 0; index < 3; index++)
            {
                if (double.IsNaN(minimum[index]) || double.IsInfinity(minimum[index]) ||
                    double.IsNaN(maximum[index]) || double.IsInfinity(maximum[index]) ||
                    minimum[index] > maximum[index])
                {
                    throw new InvalidOperationException("旧版CAD返回无效文字范围");
                }
            }

            // The matrix product applies the rotation about the origin first and the displacement
            // to text.Position second.
            Matrix3d transform = Matrix3d.Displacement(text.Position - Point3d.Origin) *
                                 Matrix3d.Rotation(text.Rotation, Vector3d.ZAxis, Point3d.Origin);
            // Four corners of the local box are transformed and gathered into axis-aligned
            // extents. For example, a 10 by 2 box rotated 90° has corners (0,0), (0,10), (-2,10)
            // and (-2,0), giving x from -2 to 0 and y from 0 to 10 before the shift.
            Point3d firstPoint = new Point3d(minimum[0], minimum[1], minimum[2]).TransformBy(transform);
            Extents3d extents = new Extents3d(firstPoint, firstPoint);
            extents.AddPoint(new Point3d(maximum[0], minimum[1], minimum[2]).TransformBy(transform));
            extents.AddPoint(new Point3d(maximum[0], maximum[1], maximum[2]).TransformBy(transform));
            extents.AddPoint(new Point3d(minimum[0], maximum[1], maximum[2]).TransformBy(transform));
            return extents;
        }

        /// <summary>
        /// Fills the frame's Item, TuqianSize, Name and Number fields after the geometry is built.
        /// The out flag chooses between local-coordinate and view-based text search.
        /// </summary>
        private FrameBlock GenerateFrameBlockInternal(BlockReference blockRef, Point3D position, Rectangle bounds,
            Frame frame, double scale, Rotation rotation, Rectangle frameRect, Transaction trans)
        {
            bool hasLocalDimensions;
            FrameBlock frameBlock = GenerateFrameBlock(blockRef, position, bounds, frame, scale, rotation, frameRect, trans,
                out hasLocalDimensions);
            // With a known geometry, text regions are measured in the frame's own axes, from (0,0)
            // to (Width, Height), so block rotation and scale don't affect them.
            Rectangle frameRectLocal = hasLocalDimensions
                ? new Rectangle
                {
                    LeftBottom = new Point3D(),
                    RightTop = new Point3D(frameBlock.Geometry.Width, frameBlock.Geometry.Height)
                }
                : null;
            // Item and size are searched in local coordinates only for standard frames with
            // geometry. Every other case falls back to the view search below.
            if (hasLocalDimensions && frameBlock.IsStardandFrame)
            {
                frameBlock.Item = SelectFrameTexts(frameBlock.Geometry, frameRectLocal,
                    YCTSettings.Instance.ItemAttName, YCTSettings.Instance.ItemLayerName, frame.GetItemRect(frameRectLocal))
                    .ConvertToOneString();
                frameBlock.TuqianSize = SelectFrameTexts(frameBlock.Geometry, frameRectLocal,
                        YCTSettings.Instance.SizeAttName, YCTSettings.Instance.SizeLayerName,
                        frame.GetSizeRect(frameRectLocal))
                    .ConvertToOneString();
            }
            else
            {
                // In the view search, a non-standard frame passes null instead of an item or size
                // region.
                frameBlock.Item = SelectTextsInView(frameRect,
                    YCTSettings.Instance.ItemAttName,
                    YCTSettings.Instance.ItemLayerName,
                    frameBlock.IsStardandFrame ? frame.GetItemRect(frameRect, rotation) : null)
                    .ConvertToOneString(rotation);
                frameBlock.TuqianSize = SelectTextsInView(frameRect,
                    YCTSettings.Instance.SizeAttName,
                    YCTSettings.Instance.SizeLayerName,
                    frameBlock.IsStardandFrame ? frame.GetSizeRect(frameRect, rotation) : null)
                    .ConvertToOneString(rotation);
            }
            // Name and number are read for every frame, standard or not. Only the coordinate
            // system depends on whether geometry was found.
            if (hasLocalDimensions)
            {
                frameBlock.Name = SelectFrameTexts(frameBlock.Geometry, frameRectLocal,
                    YCTSettings.Instance.NameAttName, YCTSettings.Instance.NameLayerName,
                    frame.GetTitleRect(frameRectLocal))
                    .ConvertToOneString();
                frameBlock.Number = SelectFrameTexts(frameBlock.Geometry, frameRectLocal,
                    YCTSettings.Instance.NumberAttName, YCTSettings.Instance.NumberLayerName,
                    frame.GetNumberRect(frameRectLocal))
                    .ConvertToOneString();
            }
            else
            {
                frameBlock.Name = SelectTextsInView(frameRect,
                    YCTSettings.Instance.NameAttName,
                    YCTSettings.Instance.NameLayerName,
                    frame.GetTitleRect(frameRect, rotation))
                    .ConvertToOneString(rotation);
                frameBlock.Number = SelectTextsInView(frameRect,
                    YCTSettings.Instance.NumberAttName,
                    YCTSettings.Instance.NumberLayerName,
                    frame.GetNumberRect(frameRect, rotation))
                    .ConvertToOneString(rotation);
            }

            return frameBlock;
        }

        /// <summary>
        /// Public wrapper that discards the geometry flag for callers that only need the
        /// FrameBlock.
        /// </summary>
        public static FrameBlock GenerateFrameBlock(BlockReference blockRef, Point3D position, Rectangle bounds,
            Frame frame, double scale, Rotation rotation, Rectangle frameRect, Transaction trans)
        {
            bool hasLocalDimensions;
            return GenerateFrameBlock(blockRef, position, bounds, frame, scale, rotation, frameRect, trans, out hasLocalDimensions);
        }

        private static FrameBlock GenerateFrameBlock(BlockReference blockRef, Point3D position, Rectangle bounds,
            Frame frame, double scale, Rotation rotation, Rectangle frameRect, Transaction trans,
            out bool hasLocalDimensions)
        {
            // The starting size is the absolute span of the passed bounds. Metadata or outline
            // polylines below may replace it.
            double blockWidth = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
            double blockHeight = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
            bool hasMetadata = false;
            FrameGeometry rectangleGeometry = null;
            int rectangleCount = 0;
            bool standardFrame = true;

            // Standard-frame status is true unless the extension dictionary holds
            // YCT_IS_STARDAND_FRAME with the text "False", compared case-insensitively.
            if (!blockRef.ExtensionDictionary.IsNull)
            {
                using (DBDictionary extensionDictionary = trans.GetObject(
                    blockRef.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary)
                {
                    if (extensionDictionary.Contains("YCT_IS_STARDAND_FRAME") &&
                        DwgHelper.GetTextValue(trans, extensionDictionary, "YCT_IS_STARDAND_FRAME", out string standardText) &&
                        "False".Equals(standardText, StringComparison.OrdinalIgnoreCase))
                    {
                        standardFrame = false;
                    }

                    // Metadata counts only if both YCT_FRAME_WIDTH and YCT_FRAME_HEIGHR exist, can
                    // be read as text and parse as doubles. If any step fails, hasMetadata stays
                    // false.
                    if (extensionDictionary.Contains("YCT_FRAME_WIDTH") &&
                        extensionDictionary.Contains("YCT_FRAME_HEIGHR") &&
                        DwgHelper.GetTextValue(trans, extensionDictionary, "YCT_FRAME_WIDTH", out string widthText) &&
                        DwgHelper.GetTextValue(trans, extensionDictionary, "YCT_FRAME_HEIGHR", out string heightText) &&
                        double.TryParse(widthText, out double width) &&
                        double.TryParse(heightText, out double height))
                    {
                        blockWidth = width;
                        blockHeight = height;
                        hasMetadata = true;
                    }
                }
            }

            // Without metadata, every visible polyline in the block definition that passes
            // IsOutlineRect is examined.
            if (!hasMetadata)
            {
                using (BlockTableRecord blockTableRecord = trans.GetObject(
                    blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
                {
                    foreach (ObjectId entityId in blockTableRecord)
                    {
                        using (DBObject dbObject = trans.GetObject(entityId, OpenMode.ForRead, true, true))
                        {
                            if (dbObject is Polyline polyline && polyline.Visible)
                            {
                                if (!IsOutlineRect(polyline, trans)) continue;
                                // A candidate rectangle must be closed, have exactly four
                                // vertices, all with zero bulge, and be accepted by
                                // TryFromLocalRectangle. The last accepted one is kept and
                                // counted.
                                if (polyline.Closed && polyline.NumberOfVertices == 4)
                                {
                                    var vertices = new Point3D[4];
                                    bool isLinear = true;
                                    for (int index = 0; index < vertices.Length; index++)
                                    {
                                        vertices[index] = GeometryConverter.ToYCTPoint(polyline.GetPoint3dAt(index));
                                        if (polyline.GetBulgeAt(index) != 0) isLinear = false;
                                    }

                                    if (isLinear && FrameGeometry.TryFromLocalRectangle(vertices, out FrameGeometry candidate))
                                    {
                                        rectangleGeometry = candidate;
                                        rectangleCount++;
                                    }
                                }

                                // Each visible outline polyline, closed or not, overwrites the
                                // size from its first and third points, so the last one wins. For
                                // corners (0,0) and (420,297), width is 420 and height 297.5. A
                                // polyline too short to have a third point throws, and the earlier
                                // size is kept.
                                try
                                {
                                    var firstPoint = polyline.GetPoint3dAt(0);
                                    var thirdPoint = polyline.GetPoint3dAt(2);
                                    blockWidth = Math.Abs(firstPoint.X - thirdPoint.X);
                                    blockHeight = Math.Abs(firstPoint.Y - thirdPoint.Y) + 0.5d;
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
            // Metadata sizes are in block units. The origin, (width,0) and (0,height) are pushed
            // through BlockTransform, so the insert's position, rotation and scale carry into the
            // geometry.
            if (hasMetadata)
            {
                Matrix3d transform = blockRef.BlockTransform;
                geometry = new FrameGeometry(
                    GeometryConverter.ToYCTPoint(Point3d.Origin.TransformBy(transform)),
                    GeometryConverter.ToYCTPoint(new Point3d(blockWidth, 0, 0).TransformBy(transform)),
                    GeometryConverter.ToYCTPoint(new Point3d(0, blockHeight, 0).TransformBy(transform)));
            }
            else if (rectangleCount == 1)
            {
                // The rectangle's origin and its unit-parameter ends along both edges are mapped
                // from block space to world space.
                Matrix3d transform = blockRef.BlockTransform;
                Point3D origin = rectangleGeometry.Origin;
                Point3D xEnd = rectangleGeometry.PointAt(1, 0);
                Point3D yEnd = rectangleGeometry.PointAt(0, 1);
                geometry = new FrameGeometry(
                    GeometryConverter.ToYCTPoint(new Point3d(origin.X, origin.Y, origin.Z).TransformBy(transform)),
                    GeometryConverter.ToYCTPoint(new Point3d(xEnd.X, xEnd.Y, xEnd.Z).TransformBy(transform)),
                    GeometryConverter.ToYCTPoint(new Point3d(yEnd.X, yEnd.Y, yEnd.Z).TransformBy(transform)));
            }

            // Without geometry, width is the longer side and height the shorter, and FrameBounds
            // is copied from the passed bounds. With geometry, the bounds come from the geometry
            // itself.
            FrameBlock frameBlock = geometry == null
                ? new FrameBlock(position, Math.Max(blockWidth, blockHeight), Math.Min(blockHeight, blockWidth),
                    rotation, scale, blockRef.ObjectId.Handle.Value, standardFrame)
                {
                    Frame = frame,
                    Space = GetCurrentSpaceNameEx(),
                    FrameBounds = new Rectangle
                    {
                        LeftBottom = new Point3D(bounds.LeftBottom.X, bounds.LeftBottom.Y, bounds.LeftBottom.Z),
                        RightTop = new Point3D(bounds.RightTop.X, bounds.RightTop.Y, bounds.RightTop.Z)
                    }
                }
                : new FrameBlock(geometry, rotation, scale, blockRef.ObjectId.Handle.Value, standardFrame)
                {
                    Frame = frame,
                    Space = GetCurrentSpaceNameEx(),
                    FrameBounds = geometry.Bounds
                };
            // The flag is true exactly when a geometry was built from metadata or a single outline
            // rectangle.
            hasLocalDimensions = geometry != null;
            return frameBlock;
        }

        /// <summary>
        /// Returns the active layout's name, or "Model" if the lookup failed and nothing was added.
        /// </summary>
        public static string GetCurrentSpaceNameEx()
        {
            List<string> currentSpaceName = new List<string>();
            // When ACadHelper.NeedInvoke is set, the lookup runs through ACadHelper.Invoke. The
            // list lets the lambda hand its result back to this method.
            if (ACadHelper.NeedInvoke)
            {
                ACadHelper.Invoke(() =>
                {
                    try
                    {
                        currentSpaceName.Add(((AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication).ActiveDocument.ActiveLayout.Name);
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged and swallowed, so this method does not throw for a
                        // missing document or layout.
                        Logger.Default.Error("GetCurrentSpaceName error", ex);
                    }
                });
            }
            else
            {
                try
                {
                    currentSpaceName.Add(((AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication).ActiveDocument.ActiveLayout.Name);
                }
                catch (Exception ex)
                {
                    Logger.Default.Error("GetCurrentSpaceName error", ex);
                }
            }

            return currentSpaceName.Count < 1 ? "Model" : currentSpaceName[0];
        }

        /// <summary>
        /// A polyline counts as the frame outline unless its extension dictionary marks it as a
        /// number, name, sub or size region. A polyline without a dictionary always counts.
        /// </summary>
        private static bool IsOutlineRect(Polyline polyline, Transaction trans)
        {
            if (polyline.ExtensionDictionary.IsNull) return true;
            using (DBDictionary extensionDictionary = trans.GetObject(
                polyline.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary)
            {
                return !extensionDictionary.Contains("YCT_NUMBER_RECT") &&
                       !extensionDictionary.Contains("YCT_NAME_RECT") &&
                       !extensionDictionary.Contains("YCT_SUB_RECT") &&
                       !extensionDictionary.Contains("YCT_SIZE_RECT");
            }
        }

        /// <summary>
        /// Returns the first frame that the collection resolves from a string entry of the Xrecord,
        /// or null if the record is missing, empty or nothing resolves.
        /// </summary>
        private static Frame FindFrame(ObjectId frameMarker, FrameCollection frameCollection, Transaction tr)
        {
            using (Xrecord record = tr.GetObject(frameMarker, OpenMode.ForRead, true, true) as Xrecord)
            {
                if (record != null && record.Data != null)
                {
                    foreach (TypedValue value in record.Data)
                    {
                        // Only type-code 1 entries are considered. Each one is parsed as a
                        // decimal, and decimal.Parse throws on text that is not a number.
                        if (value.TypeCode != 1) continue;

                        Frame frame = frameCollection.ResolveStoredFrame(decimal.Parse((string)value.Value));
                        if (frame != null)
                        {
                            return frame;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Collects texts from the block definition's entities and then from the reference's
        /// attributes, all passed to the per-entity overload with a shared list, index counter and
        /// overflow flag.
        /// </summary>
        private IEnumerable<TextData> SelectTexts(Point3D leftBottom, Point3D rightTop,
            BlockReference blockRef, List<BlockReference> blockReferences,
            Transaction trans, FrameTextSelection selection = null)
        {
            List<TextData> textList = new List<TextData>();
            using (BlockTableRecord blockTableRecord = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                int entityIndex = 0;
                bool textOverflow = false;
                List<ObjectId> nestedAttributeIds = new List<ObjectId>();
                foreach (ObjectId objectId in blockTableRecord)
                {
                    try
                    {
                        // The reference is pushed onto blockReferences for each entity and popped
                        // in finally. The list therefore holds the current nesting path only while
                        // that entity is processed, even if it throws.
                        blockReferences.Add(blockRef);
                        entityIndex++;
                        SelectTexts(leftBottom, rightTop, blockRef, blockReferences, trans, objectId, entityIndex, textList,
                            nestedAttributeIds, ref textOverflow, selection);
                    }
                    finally
                    {
                        blockReferences.Remove(blockRef);
                    }
                }

                // Attributes are processed after the definition's entities, continuing the same
                // index. Any id already recorded in nestedAttributeIds is skipped so it is not
                // collected twice.
                if (blockRef.AttributeCollection != null)
                {
                    foreach (ObjectId objectId in blockRef.AttributeCollection)
                    {
                        if (nestedAttributeIds.Contains(objectId)) continue;

                        entityIndex++;
                        SelectTexts(leftBottom, rightTop, blockRef, blockReferences, trans, objectId, entityIndex, textList,
                            nestedAttributeIds, ref textOverflow, selection);
                    }
                }
            }

            return textList;
        }
    }
}
