/*
 * Builds FrameBlock objects from block references in the drawing and fills their item, size, name
 * and number fields by collecting text entities. GenerateFrameBlock finds the frame's size and
 * model-space geometry from extension-dictionary entries on the reference, or from a single
 * outline polyline in the block definition, and otherwise falls back to the passed bounds and
 * position. GenerateFrameBlockInternal then reads each field either in the frame's own unrotated
 * coordinates, when that geometry was found, or from the view rectangle. SelectTexts walks a block
 * definition and then the reference's attributes, recursing into nested blocks. The list of
 * enclosing block references acts as a stack, so positions and extents can be mapped back through
 * every level. Results go into one shared list, and a list of visited ids keeps attributes from
 * being read twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using EvnoTec.ZaldeLix.ApplicationServices;
using G = Welnolia.Tormetro.Core.Geometry;
using Point3D = Welnolia.Tormetro.Core.Geometry.Point3D;
using EvnoTec.ZaldeLix.EditorInput;
using Welnolia.Tormetro.Core.Common;

#pragma warning disable CS0618 // "BlockReference.BlockScaleFactors" 已过时:"该属性不再受支持，将返回预支持的值，当块参照被动态块更改时，将返回错误值。请改用 ScaleFactors 或 GetBlockTransform。"
#pragma warning disable CS0618 // "BlockReference.BlockRotation" 已过时:""BlockRotation" 不适用于动态块。使用 BlockTransform 得到正确的块参照实例转换。"
namespace Welnolia.Tormetro.Operation
{
    partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// Creates the frame block, then fills four text fields, choosing a reading path for each.
        /// When local geometry was found (isSucced), texts are selected in the frame's own
        /// coordinates with Rotation0, because that geometry already removes the reference's
        /// rotation. Otherwise they are selected in frameRect using the passed rotation.
        /// </summary>
        private FrameBlock GenerateFrameBlockInternal(BlockReference blockRef, Point3D position, Rectangle bounds, Frame frame, double scale, Rotation rotation, Rectangle frameRect, Transaction trans)
        {
            FrameBlock frameBlock = GenerateFrameBlock(blockRef, position, bounds, frame, scale, rotation, frameRect, trans, out bool isSucced);

            // The local rectangle starts at the origin and takes the geometry's size. For example,
            // 420 × 297 gives (0,0)-(420,297). It stays null when no geometry was found, and then
            // it is never read.
            Rectangle mathRect = null;
            if (isSucced)
            {
                mathRect = new Rectangle();
                mathRect.LeftBottom = new Point3D();
                mathRect.RightTop = new Point3D(frameBlock.Geometry.Width, frameBlock.Geometry.Height, 0);
            }
            Rectangle mathRectBase = mathRect;
            // Item and size use the local path only when local geometry exists and the frame is
            // standard. A non-standard frame with local geometry still takes the view path.
            if (isSucced && frameBlock.IsStardandFrame)
            {
                frameBlock.Item = TextDataHelper.ConvertToOneString(SelectFrameTexts(frameBlock.Geometry, mathRectBase,
                    YCTSettings.Instance.ItemAttName, YCTSettings.Instance.ItemLayerName, frame.GetItemRect(mathRectBase, Rotation.Rotation0)),
                    Rotation.Rotation0);
                frameBlock.TuqianSize = TextDataHelper.ConvertToOneString(SelectFrameTexts(frameBlock.Geometry, mathRectBase,
                    YCTSettings.Instance.SizeAttName, YCTSettings.Instance.SizeLayerName, frame.GetSizeRect(mathRectBase, Rotation.Rotation0)),
                    Rotation.Rotation0);
            }
            else
            {
                // For a non-standard frame, null is passed in place of the item or size
                // sub-rectangle, so only frameRect bounds the selection.
                frameBlock.Item = TextDataHelper.ConvertToOneString(SelectTextsInView(frameRect,
                YCTSettings.Instance.ItemAttName, YCTSettings.Instance.ItemLayerName, frameBlock.IsStardandFrame ? frame.GetItemRect(frameRect, rotation) : null), rotation);

                frameBlock.TuqianSize = TextDataHelper.ConvertToOneString(SelectTextsInView(frameRect,
                    YCTSettings.Instance.SizeAttName, YCTSettings.Instance.SizeLayerName, frameBlock.IsStardandFrame ? frame.GetSizeRect(frameRect, rotation) : null), rotation);
            }

            // Unlike item and size, name and number depend only on isSucced, and they always pass
            // their sub-rectangle, whether or not the frame is standard.
            if (isSucced)
            {
                frameBlock.Name = TextDataHelper.ConvertToOneString(SelectFrameTexts(frameBlock.Geometry, mathRectBase,
                    YCTSettings.Instance.NameAttName, YCTSettings.Instance.NameLayerName, frame.GetTitleRect(mathRectBase, Rotation.Rotation0)),
                    Rotation.Rotation0);

                frameBlock.Number = TextDataHelper.ConvertToOneString(SelectFrameTexts(frameBlock.Geometry, mathRectBase,
                    YCTSettings.Instance.NumberAttName, YCTSettings.Instance.NumberLayerName, frame.GetNumberRect(mathRectBase, Rotation.Rotation0)),
                    Rotation.Rotation0);
            }
            else
            {
                frameBlock.Name = TextDataHelper.ConvertToOneString(SelectTextsInView(frameRect,
                    YCTSettings.Instance.NameAttName, YCTSettings.Instance.NameLayerName, frame.GetTitleRect(frameRect, rotation)), rotation);

                frameBlock.Number = TextDataHelper.ConvertToOneString(SelectTextsInView(frameRect,
                    YCTSettings.Instance.NumberAttName, YCTSettings.Instance.NumberLayerName, frame.GetNumberRect(frameRect, rotation)), rotation);
            }
            return frameBlock;
        }
        /// <summary>
        /// Public entry that discards the flag telling whether model-space geometry was built.
        /// </summary>
        public static FrameBlock GenerateFrameBlock(BlockReference blockRef, Point3D position, Rectangle bounds, Frame frame, double scale, Rotation rotation, Rectangle frameRect, Transaction trans)
        {
            return GenerateFrameBlock(blockRef, position, bounds, frame, scale, rotation, frameRect, trans, out _);
        }

        /// <summary>
        /// hasLocalDimensions is true exactly when boundsInModel was built, either from dictionary
        /// sizes or from exactly one outline rectangle. Width and height start from bounds:
        /// (10,20)-(430,317) gives 420 × 297, and later steps may override them.
        /// </summary>
        private static FrameBlock GenerateFrameBlock(BlockReference blockRef, Point3D position, Rectangle bounds, Frame frame, double scale, Rotation rotation, Rectangle frameRect, Transaction trans, out bool hasLocalDimensions)
        {
            double width = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
            double height = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
            bool sizeUpdated = false;
            Core.Geometry.FrameGeometry localGeometry = null;
            int localRectangleCount = 0;
            bool isStandardFrame = true;

            // The reference's extension dictionary can mark the frame non-standard: the text must
            // equal "False" in any letter case. It can also supply an explicit size.
            if (!blockRef.ExtensionDictionary.IsNull)
            {
                using (DBDictionary extDict = trans.GetObject(blockRef.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary)
                {
                    if (extDict.Contains("YCT_IS_STARDAND_FRAME") &&
                        DwgHelper.GetTextValue(trans, extDict, "YCT_IS_STARDAND_FRAME", out var standardValue) &&
                        "False".Equals(standardValue, StringComparison.OrdinalIgnoreCase))
                    {
                        isStandardFrame = false;
                    }

                    // Both size keys must exist, be readable as text and parse as doubles
                    // (double.TryParse uses the current culture). If any check fails, the size is
                    // left unchanged and sizeUpdated stays false.
                    if (extDict.Contains("YCT_FRAME_WIDTH") &&
                        extDict.Contains("YCT_FRAME_HEIGHR") &&
                        DwgHelper.GetTextValue(trans, extDict, "YCT_FRAME_WIDTH", out var widthValue) &&
                        DwgHelper.GetTextValue(trans, extDict, "YCT_FRAME_HEIGHR", out var heightValue) &&
                        double.TryParse(widthValue, out var parsedWidth) &&
                        double.TryParse(heightValue, out var parsedHeight))
                    {
                        width = parsedWidth;
                        height = parsedHeight;
                        sizeUpdated = true;
                    }
                }
            }

            // Without a stored size, visible polylines in the block definition that are not tagged
            // as sub-rectangles are examined. Each of them may change width and height, so the
            // last one in definition order decides.
            if (!sizeUpdated)
            {
                using (BlockTableRecord blockDef = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
                {
                    foreach (ObjectId id in blockDef)
                    {
                        using (DBObject dbObj = trans.GetObject(id, OpenMode.ForRead, true, true))
                        {
                            if (dbObj is Polyline polyline && polyline.Visible)
                            {
                                if (!IsOutlineRect(polyline, trans))
                                    continue;

                                // Only closed four-vertex polylines with no arc segments that
                                // TryFromLocalRectangle accepts are counted. If more than one
                                // qualifies, localGeometry holds the last one, but the count of
                                // two or more means it is not used below.
                                if (polyline.Closed && polyline.NumberOfVertices == 4)
                                {
                                    Point3D[] vertices = new Point3D[4];
                                    bool noBulge = true;
                                    for (int i = 0; i < vertices.Length; i++)
                                    {
                                        vertices[i] = GeometryConverter.ToYCTPoint(polyline.GetPoint3dAt(i));
                                        if (polyline.GetBulgeAt(i) != 0)
                                            noBulge = false;
                                    }

                                    if (noBulge && Core.Geometry.FrameGeometry.TryFromLocalRectangle(vertices, out var geometry))
                                    {
                                        localGeometry = geometry;
                                        localRectangleCount++;
                                    }
                                }

                                // Vertices 0 and 2 are taken as opposite corners, and 0.5 is added
                                // to the height. For example, (0,0) and (420,297) give 420 ×
                                // 297.5. A polyline with fewer than three vertices makes
                                // GetPoint3dAt throw, and the catch keeps the earlier width and
                                // height.
                                try
                                {
                                    var min = polyline.GetPoint3dAt(0);
                                    var max = polyline.GetPoint3dAt(2);
                                    width = Math.Abs(min.X - max.X);
                                    height = Math.Abs(min.Y - max.Y) + 0.5;
                                }
                                catch { }
                            }
                        }
                    }
                }
            }

            // The block-local origin, the x-edge end (width,0) and the y-edge end (0,height) are
            // mapped by BlockTransform, so the reference's insertion, scale, rotation and
            // mirroring carry into the model geometry. For example, width 420, height 297, scale
            // 2, no rotation and insertion (100,0) give (100,0), (940,0) and (100,594).
            Core.Geometry.FrameGeometry boundsInModel = null;
            if (sizeUpdated)
            {
                Matrix3d transform = blockRef.BlockTransform;
                boundsInModel = new Core.Geometry.FrameGeometry(
                    GeometryConverter.ToYCTPoint(Point3d.Origin.TransformBy(transform)),
                    GeometryConverter.ToYCTPoint(new Point3d(width, 0, 0).TransformBy(transform)),
                    GeometryConverter.ToYCTPoint(new Point3d(0, height, 0).TransformBy(transform)));
            }
            else if (localRectangleCount == 1)
            {
                Matrix3d transform = blockRef.BlockTransform;
                var localPoint = localGeometry.Origin;
                var localX = localGeometry.PointAt(1, 0);
                var localY = localGeometry.PointAt(0, 1);

                boundsInModel = new Core.Geometry.FrameGeometry(
                    GeometryConverter.ToYCTPoint(new Point3d(localPoint.X, localPoint.Y, localPoint.Z).TransformBy(transform)),
                    GeometryConverter.ToYCTPoint(new Point3d(localX.X, localX.Y, localX.Z).TransformBy(transform)),
                    GeometryConverter.ToYCTPoint(new Point3d(localY.X, localY.Y, localY.Z).TransformBy(transform)));
            }

            FrameBlock frameBlock;
            if (boundsInModel != null)
            {
                frameBlock = new FrameBlock(boundsInModel, rotation, scale, blockRef.ObjectId.Handle.Value, isStandardFrame);
            }
            else
            {
                // Fallback built from the passed position, with the longer side first and the
                // shorter second. For example, width 297 and height 420 pass 420 and 297.
                frameBlock = new FrameBlock(position, Math.Max(width, height), Math.Min(height, width), rotation, scale, blockRef.ObjectId.Handle.Value, isStandardFrame);
            }
            frameBlock.Frame = frame;
            frameBlock.Space = GetCurrentSpaceNameEx();
            // Without model geometry, the bounds are copied into new points, so the frame block
            // does not share the caller's rectangle objects.
            frameBlock.FrameBounds = boundsInModel != null
                ? boundsInModel.Bounds
                : new Rectangle
                {
                    LeftBottom = new Point3D(bounds.LeftBottom.X, bounds.LeftBottom.Y, bounds.LeftBottom.Z),
                    RightTop = new Point3D(bounds.RightTop.X, bounds.RightTop.Y, bounds.RightTop.Z)
                };
            hasLocalDimensions = boundsInModel != null;
            return frameBlock;
        }

        /// <summary>
        /// When called off the CAD thread, the read is marshalled through CyvovelHelper.Invoke, and
        /// the list collects the result from the lambda. Any failure is logged and "Model" is
        /// returned.
        /// </summary>
        public static string GetCurrentSpaceNameEx()
        {
            // The list lets the lambda hand its result back. It stays empty when reading the
            // layout name throws.
            List<string> data = new List<string>();
            if (CyvovelHelper.NeedInvoke)
            {
                CyvovelHelper.Invoke(() =>
                {
                    try
                    {
                        data.Add(((ZWCAD.CyvovelApplication)Application.CyvovelApplication).ActiveDocument.ActiveLayout.Name);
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
                    data.Add(((ZWCAD.CyvovelApplication)Application.CyvovelApplication).ActiveDocument.ActiveLayout.Name);
                }
                catch (Exception ex)
                {
                    Logger.Default.Error("GetCurrentSpaceName error", ex);
                }
            }

            if (data.Count >= 1)
            {
                return data[0];
            }
            return "Model";
        }

        /// <summary>
        /// A polyline without an extension dictionary counts as the frame outline. One that has a
        /// dictionary counts only if none of the four marker keys is present.
        /// </summary>
        private static bool IsOutlineRect(Polyline polyline, Transaction trans)
        {
            if (polyline.ExtensionDictionary.IsNull)
                return true;

            using (DBDictionary extDict = trans.GetObject(polyline.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary)
            {
                return !extDict.Contains("YCT_NUMBER_RECT") &&
                    !extDict.Contains("YCT_NAME_RECT") &&
                    !extDict.Contains("YCT_SUB_RECT") &&
                    !extDict.Contains("YCT_SIZE_RECT");
            }
        }

        /// <summary>
        /// Returns the first frame that the collection resolves from a text-typed value in the
        /// Xrecord. It returns null when the record is missing, has no data, or nothing resolves. A
        /// text value that is not a decimal number makes decimal.Parse throw, and this method does
        /// not catch it.
        /// </summary>
        private static Frame FindFrame(ObjectId frameMarker, FrameCollection frameCollection, Transaction tr)
        {
            using (Xrecord xrec = tr.GetObject(frameMarker, OpenMode.ForRead, true, true) as Xrecord)
            {
                if (xrec != null && xrec.Data != null)
                {
                    var enu = xrec.Data.GetEnumerator();
                    while (enu.MoveNext())
                    {
                        TypedValue value = enu.Current;
                        if (value.TypeCode == (int)DxfCode.Text)
                        {
                            var frame = frameCollection.ResolveStoredFrame(decimal.Parse((string)value.Value));
                            if (frame != null)
                                return frame;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Collects texts from one block reference into a new list. Before each definition entity
        /// is read, blockRef is pushed onto blockReferences, and the finally removes it. Nested
        /// calls therefore see the chain of enclosing references from outermost to current. index
        /// counts the entities visited and paces message pumping.
        /// </summary>
        private IEnumerable<TextData> SelectTexts(Point3D leftBottom, Point3D rightTop, BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, FrameTextSelection selection = null)
        {
            List<TextData> res = new List<TextData>();
            using (BlockTableRecord btr = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                // comException belongs to this level. Once a text read reports a COM failure,
                // later entities of that special type in the same block are skipped unless they
                // are native multi-line text.
                int index = 0;
                bool comException = false;
                List<ObjectId> objectIds = new List<ObjectId>();
                foreach (ObjectId objID in btr)
                {
                    try
                    {
                        blockReferences.Add(blockRef);
                        index++;
                        SelectTexts(leftBottom, rightTop, blockRef, blockReferences, trans, objID, index, res, objectIds, ref comException, selection);
                    }
                    finally
                    {
                        blockReferences.Remove(blockRef);
                    }
                }

                // Attribute references already handled through their definitions were recorded in
                // objectIds and are skipped here. The rest are read without blockRef on the stack,
                // so their coordinates are mapped only through the outer references.
                if (blockRef.AttributeCollection != null)
                {
                    foreach (ObjectId attID in blockRef.AttributeCollection)
                    {
                        if (!objectIds.Contains(attID))
                        {
                            index++;
                            SelectTexts(leftBottom, rightTop, blockRef, blockReferences, trans, attID, index, res, objectIds, ref comException, selection);
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Reads one object and adds any matching text to res. It returns false when the object is
        /// skipped or handled by recursion, and true otherwise, including after a logged exception.
        /// </summary>
        private bool SelectTexts(Point3D leftBottom, Point3D rightTop, BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, ObjectId objID, int index, List<TextData> res, List<ObjectId> objectIds, ref bool comException, FrameTextSelection selection = null)
        {
            try
            {
                // The id is recorded before any filtering, so even a skipped object is not read
                // again by the attribute pass.
                objectIds.Add(objID);
                using (DBObject obj = trans.GetObject(objID, OpenMode.ForRead, true, true))
                {
                    // Non-entities, invisible entities and entities on the "tormetro" layer
                    // (matched in any letter case) yield nothing.
                    if (!(obj is EvnoTec.ZaldeLix.DatabaseServices.Entity) ||
                        !(obj as EvnoTec.ZaldeLix.DatabaseServices.Entity).Visible ||
                        "tormetro".Equals((obj as EvnoTec.ZaldeLix.DatabaseServices.Entity).Layer, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                    Extents3d? ext = null;
                    string str;
                    Point3d dbTextPos;
                    double rotation = 0;
                    EvnoTec.ZaldeLix.DatabaseServices.Entity ent = obj as EvnoTec.ZaldeLix.DatabaseServices.Entity;
                    bool applyInverseBlockTransform = false;
                    // An attribute definition yields text only when FindAttributeText finds its
                    // value on blockRef. That reference's id is recorded so the caller's attribute
                    // pass does not add the same text a second time. The found reference becomes
                    // ent for the selection path.
                    if (obj is AttributeDefinition attDef)
                    {
                        try
                        {
                            // If reading the height throws, the catch lets the entity through.
                            // Only a height that is read and is zero or less drops it.
                            if (attDef.Height <= 0)
                            {
                                return false;
                            }
                        }
                        catch { }
                        dbTextPos = attDef.Position;
                        rotation = attDef.Rotation;
                        if (FindAttributeText(attDef, blockRef.AttributeCollection, trans, out string ss, out ext, out ObjectId attValueID, ref rotation))
                        {
                            objectIds.Add(attValueID);
                            ent = trans.GetObject(attValueID, OpenMode.ForRead, true, true) as EvnoTec.ZaldeLix.DatabaseServices.Entity;
                            if (ent is AttributeReference attValueTest && attValueTest.Invisible)
                            {
                                return false;
                            }

                            str = ss;
                            // 属性定义除了块内文字，还需要保留所在动态块的变换。
                            applyInverseBlockTransform = !attDef.Constant;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (obj is AttributeReference attValue)
                    {
                        if (attValue.Invisible)
                        {
                            return false;
                        }
                        try
                        {
                            if (attValue.Height <= 0)
                            {
                                return false;
                            }
                        }
                        catch { }
                        str = attValue.TextString;
                        ext = DBObjectExtension.TryGetExtent(attValue, trans);
                        dbTextPos = attValue.Position;
                        rotation = attValue.Rotation;
                    }
                    else if (obj is DBText text)
                    {
                        try
                        {
                            if (text.Height <= 0)
                            {
                                return false;
                            }
                        }
                        catch { }
                        str = text.TextString;
                        ext = TryGetExtent(text);
                        dbTextPos = text.Position;
                        rotation = text.Rotation;
                    }
                    else if (obj is MText mtext)
                    {
                        try
                        {
                            if (mtext.ActualHeight <= 0 || mtext.Width <= 0)
                            {
                                return false;
                            }
                        }
                        catch { }
                        str = mtext.GetText();
                        ext = TryGetExtent(mtext);
                        dbTextPos = mtext.Location;
                        rotation = mtext.Rotation;
                    }
                    else if (obj is BlockReference block)
                    {
                        if (YCTSettings.Instance.TextType != FrameType.BlockBlock)
                        {
                            return false;
                        }
                        // With a selection, the nested block is always entered, and the selection
                        // decides each text.
                        if (selection != null)
                        {
                            res.AddRange(SelectTexts(leftBottom, rightTop, block, blockReferences, trans, selection));
                            return false;
                        }
                        ext = DBObjectExtension.TryGetExtent(block, trans);
                        if (ext.HasValue && ext.HasValue)
                        {
                            // Without a selection, the nested block is entered only when its
                            // extents, mapped through the stack, fall inside the window. The
                            // recursion passes no selection.
                            Extents3d worldExt = DwgHelper.GetLocalExtents(ext.Value, blockReferences, applyInverseBlockTransform);
                            Point3d min = worldExt.MinPoint;
                            // 句柄包围盒已经是局部坐标；不要再转成世界坐标后二次变换，否则旋转/缩放块内容时坐标会错位。
                            Point3d localMin = new Point3d(Math.Min(min.X, worldExt.MaxPoint.X), Math.Min(min.Y, worldExt.MaxPoint.Y), 0);
                            Point3d localMax = new Point3d(Math.Max(min.X, worldExt.MaxPoint.X), Math.Max(min.Y, worldExt.MaxPoint.Y), 0);
                            if (InWindow(new Extents3d(localMin, localMax), GeometryConverter.ToACPoint(leftBottom), GeometryConverter.ToACPoint(rightTop)))
                            {
                                res.AddRange(SelectTexts(leftBottom, rightTop, block, blockReferences, trans));
                            }
                        }
                        return false;
                    }
                    else if (obj.GetType().FullName.Equals("EvnoTec.ZwCAD.DatabaseServices.ImpEntity"))
                    {
                        if (!comException || TCHHelper.IsNativeMutiText(obj))
                        {
                            EvnoTec.ZaldeLix.DatabaseServices.Entity test = obj as EvnoTec.ZaldeLix.DatabaseServices.Entity;
                            if (test.Visible)
                            {
                                bool bxx = TCHHelper.TryGetText(
                                    obj,
                                    out string ss, out Point3d cc, out Point3d dd,
                                    out bool isComException);
                                // A COM failure is remembered, so later objects of this type in
                                // the same block are filtered by the check above.
                                comException = comException || isComException;
                                if (bxx)
                                {
                                    ext = DBObjectExtension.TryGetExtent(test, trans);
                                    dbTextPos = cc; str = ss;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }

                    // With a selection, ReadFrameText decides whether the entity counts, using a
                    // transform built from the current stack. The window and size checks below are
                    // not applied.
                    if (selection != null)
                    {
                        TextData selectedFrameText = ReadFrameText(ent, str, dbTextPos, selection, TextBlockTransform(blockReferences, applyInverseBlockTransform));
                        if (selectedFrameText != null)
                        {
                            res.Add(selectedFrameText);
                        }
                        return selectedFrameText != null;
                    }

                    // The extents are mapped through the stack, and min and max are rebuilt per
                    // axis with z flattened to 0, because rotation or mirroring can swap corners.
                    // For example, mapped points (10,5) and (2,1) give (2,1)-(10,5).
                    if (ext.HasValue && ext.HasValue)
                    {
                        Extents3d worldExt = DwgHelper.GetLocalExtents(ext.Value, blockReferences, applyInverseBlockTransform);
                        Point3d min = worldExt.MinPoint;
                        Point3d localMin = new Point3d(Math.Min(min.X, worldExt.MaxPoint.X), Math.Min(min.Y, worldExt.MaxPoint.Y), 0);
                        Point3d localMax = new Point3d(Math.Max(min.X, worldExt.MaxPoint.X), Math.Max(min.Y, worldExt.MaxPoint.Y), 0);
                        if (InWindow(new Extents3d(localMin, localMax), GeometryConverter.ToACPoint(leftBottom), GeometryConverter.ToACPoint(rightTop)))
                        {
                            // Scale Y is applied to the height and scale X to the width. Both must
                            // end up positive or the text is dropped.
                            double height = Math.Abs(ext.Value.MaxPoint.Y - ext.Value.MinPoint.Y) * blockRef.ScaleFactors.Y;
                            // Only the innermost reference's scale factors are used, on the
                            // unmapped extents. For example, 30 × 5 at scale 2 gives width 60 and
                            // height 10. A mirrored X scale of -2 gives -60, and the text is
                            // dropped.
                            double width = Math.Abs(ext.Value.MaxPoint.X - ext.Value.MinPoint.X) * blockRef.ScaleFactors.X;
                            if (height > 0 && width > 0)
                            {
                                TextData td = new TextData()
                                {
                                    Text = str,
                                    Position = DwgHelper.GetLocalPoint(GeometryConverter.ToYCTPoint(dbTextPos), blockReferences, applyInverseBlockTransform),
                                    Rotation = DwgHelper.GetLocalRotation(rotation, blockReferences, applyInverseBlockTransform),
                                    Width = width,
                                    Height = height
                                };
                                // 只切换显示/排序用的宽高方向；实际还原角度来自上面已还原到块外的 Rotation。
                                if ((int)td.Rotation % 2 != (int)DwgHelper.GetLocalRotation(rotation) % 2)
                                {
                                    td.Width = height;
                                    td.Height = width;
                                }
                                res.Add(td);
                            }
                        }
                    }
                    else
                    {
                        // Without extents, only the mapped insertion point is tested against the
                        // window. The result carries just the text and the position, with no size
                        // or rotation.
                        Point3d p = GeometryConverter.ToACPoint(DwgHelper.GetLocalPoint(GeometryConverter.ToYCTPoint(dbTextPos), blockReferences, applyInverseBlockTransform));
                        if (InWindow(p, GeometryConverter.ToACPoint(leftBottom), GeometryConverter.ToACPoint(rightTop)))
                        {
                            res.Add(new TextData()
                            {
                                Text = str,
                                Position = GeometryConverter.ToYCTPoint(p)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error on one object is logged and reported, and the scan continues with the
                // next id.
                Logger.Default.Error("SelectTexts", ex);
                var analytics = new Core.Analytics.ExceptionAnalyticsItem(ex);
                analytics.UploadAsync();
            }
            finally
            {
                // This runs on every exit, including early returns. At every tenth index, DoEvents
                // processes pending Windows messages, so the UI stays responsive during long
                // scans.
                if (index % 10 == 0)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            return true;
        }
    }
}
#pragma warning restore CS0618 // "BlockReference.BlockRotation" 已过时:""BlockRotation" 不适用于动态块。使用 BlockTransform 得到正确的块参照实例转换。"
#pragma warning restore CS0618 // "BlockReference.BlockScaleFactors" 已过时:"该属性不再受支持，将返回预支持的值，当块参照被动态块更改时，将返回错误值。请改用 ScaleFactors 或 GetBlockTransform。"
