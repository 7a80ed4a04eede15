/*
 * Turns a title-frame block reference into a FrameBlock and fills in its item, size, name and
 * number texts. GenerateFrameBlock works out the frame size in three steps: width and height
 * stored in the reference's extension dictionary, then a single outline rectangle inside the block
 * definition, then the supplied bounds. Its hasLocalDimensions flag reports whether an oriented
 * FrameGeometry was built. GenerateFrameBlockInternal uses that flag to choose between
 * SelectFrameTexts in frame-local coordinates and SelectTextsInView with frameRect and rotation.
 * The SelectTexts pair walks block definitions recursively, keeping a stack of enclosing
 * references so each text's extents and position can be mapped into local coordinates and tested
 * against a window.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;

namespace Welnolia.Tormetro.Operation {
    internal partial class DwgDatabase : IDatabase {
        /// <summary>
        /// Builds the frame block, then fills Item, TuqianSize, Name and Number, each through
        /// TextDataHelper.ConvertToOneString. Without local dimensions, the texts are searched in
        /// frameRect, and the rotation is passed on to both the region getters and the string
        /// conversion.
        /// </summary>
        private FrameBlock GenerateFrameBlockInternal(BlockReference blockRef, Point3D position, Rectangle bounds, Welnolia.Tormetro.Core.Entity.Frame frame, double scale, Rotation rotation, Rectangle frameRect, Transaction trans) {
            FrameBlock generateFrame = GenerateFrameBlock(blockRef, position, bounds, frame, scale, rotation, frameRect, trans, out bool hasLocalDimensions);
            // The local rectangle runs from the origin to the geometry's width and height. For
            // example, a 420 by 297 frame gives (0,0) to (420,297). It is null when no
            // FrameGeometry exists, and in that case only the else branches below use it.
            Rectangle rectangle = hasLocalDimensions ? new Rectangle {
                LeftBottom = new Point3D(),
                RightTop = new Point3D(generateFrame.Geometry.Width, generateFrame.Geometry.Height)
            } : null;
            Rectangle frameGeometryLocalRectangle = rectangle;
            // The item and size texts are limited to their regions only for standard frames. A
            // non-standard frame falls to the else branch even when local dimensions exist, and
            // there it passes a null region, so the whole of frameRect is searched for the
            // configured attribute and layer.
            if (hasLocalDimensions && generateFrame.IsStardandFrame) {
                generateFrame.Item = TextDataHelper.ConvertToOneString(SelectFrameTexts(generateFrame.Geometry, frameGeometryLocalRectangle,
                    YCTSettings.Instance.ItemAttName, YCTSettings.Instance.ItemLayerName, frame.GetItemRect(frameGeometryLocalRectangle)));
                generateFrame.TuqianSize = TextDataHelper.ConvertToOneString(SelectFrameTexts(generateFrame.Geometry, frameGeometryLocalRectangle,
                    YCTSettings.Instance.SizeAttName, YCTSettings.Instance.SizeLayerName, frame.GetSizeRect(frameGeometryLocalRectangle)));
            } else {
                generateFrame.Item = TextDataHelper.ConvertToOneString(SelectTextsInView(frameRect, YCTSettings.Instance.ItemAttName,
                    YCTSettings.Instance.ItemLayerName, generateFrame.IsStardandFrame ? frame.GetItemRect(frameRect, rotation) : null), rotation);
                generateFrame.TuqianSize = TextDataHelper.ConvertToOneString(SelectTextsInView(frameRect, YCTSettings.Instance.SizeAttName,
                    YCTSettings.Instance.SizeLayerName, generateFrame.IsStardandFrame ? frame.GetSizeRect(frameRect, rotation) : null), rotation);
            }
            // The name and number are always taken from their title and number regions, whether or
            // not the frame is standard.
            if (hasLocalDimensions) {
                generateFrame.Name = TextDataHelper.ConvertToOneString(SelectFrameTexts(generateFrame.Geometry, frameGeometryLocalRectangle,
                    YCTSettings.Instance.NameAttName, YCTSettings.Instance.NameLayerName, frame.GetTitleRect(frameGeometryLocalRectangle)));
                generateFrame.Number = TextDataHelper.ConvertToOneString(SelectFrameTexts(generateFrame.Geometry, frameGeometryLocalRectangle,
                    YCTSettings.Instance.NumberAttName, YCTSettings.Instance.NumberLayerName, frame.GetNumberRect(frameGeometryLocalRectangle)));
            } else {
                generateFrame.Name = TextDataHelper.ConvertToOneString(SelectTextsInView(frameRect, YCTSettings.Instance.NameAttName,
                    YCTSettings.Instance.NameLayerName, frame.GetTitleRect(frameRect, rotation)), rotation);
                generateFrame.Number = TextDataHelper.ConvertToOneString(SelectTextsInView(frameRect, YCTSettings.Instance.NumberAttName,
                    YCTSettings.Instance.NumberLayerName, frame.GetNumberRect(frameRect, rotation)), rotation);
            }
            return generateFrame;
        }

        /// <summary>
        /// Public entry point. It discards the hasLocalDimensions flag, so callers get the block
        /// without knowing which sizing path produced it.
        /// </summary>
        public static FrameBlock GenerateFrameBlock(BlockReference blockRef, Point3D position, Rectangle bounds, Welnolia.Tormetro.Core.Entity.Frame frame, double scale, Rotation rotation, Rectangle frameRect, Transaction trans)
            => GenerateFrameBlock(blockRef, position, bounds, frame, scale, rotation, frameRect, trans, out _);

        /// <summary>
        /// Returns a FrameBlock built from an oriented geometry when the stored size or exactly one
        /// outline rectangle is found. Otherwise the block is built from position with the last
        /// width and height seen. The out flag is true only in the first case.
        /// </summary>
        private static FrameBlock GenerateFrameBlock(BlockReference blockRef, Point3D position, Rectangle bounds, Welnolia.Tormetro.Core.Entity.Frame frame, double scale, Rotation rotation, Rectangle frameRect, Transaction trans, out bool hasLocalDimensions) {
            // These are the starting sizes from the bounds. Math.Abs keeps them positive even if
            // the corners are given swapped.
            double width = Math.Abs(bounds.RightTop.X - bounds.LeftBottom.X);
            double height = Math.Abs(bounds.RightTop.Y - bounds.LeftBottom.Y);
            bool resolved = false;
            FrameGeometry resolvedGeometry = null;
            int outlineRectangleCount = 0;
            bool isStandardFrame = true;

            if (!blockRef.ExtensionDictionary.IsNull) {
                using (var frameDict = trans.GetObject(blockRef.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary) {
                    // Only an explicit "False" value, in any letter case, clears the flag. A
                    // missing key, an unreadable value or any other text leaves the frame
                    // standard.
                    if (frameDict.Contains("YCT_IS_STARDAND_FRAME") &&
                        DwgHelper.GetTextValue(trans, frameDict, "YCT_IS_STARDAND_FRAME", out string stardand) &&
                        "False".Equals(stardand, StringComparison.OrdinalIgnoreCase)) {
                        isStandardFrame = false;
                    }

                    // Both keys must exist, be readable and parse with double.TryParse under the
                    // current culture. If any step fails, resolved stays false and the block
                    // definition is scanned instead.
                    if (frameDict.Contains("YCT_FRAME_WIDTH") && frameDict.Contains("YCT_FRAME_HEIGHR") &&
                        DwgHelper.GetTextValue(trans, frameDict, "YCT_FRAME_WIDTH", out string widthString) &&
                        DwgHelper.GetTextValue(trans, frameDict, "YCT_FRAME_HEIGHR", out string heightString) &&
                        double.TryParse(widthString, out double storedWidth) && double.TryParse(heightString, out double storedHeight)) {
                        width = storedWidth;
                        height = storedHeight;
                        resolved = true;
                    }
                }
            }

            if (!resolved) {
                // Scans the block definition for visible polylines to find the frame outline.
                using (var btr = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord) {
                    foreach (var id in btr) {
                        using (var obj = trans.GetObject(id, OpenMode.ForRead, true, true)) {
                            if (obj is Polyline pl && pl.Visible) {
                                // Polylines tagged as number, name, sub or size regions are
                                // skipped, so they can neither count as the outline nor overwrite
                                // the size.
                                if (!IsOutlineRect(pl, trans)) {
                                    continue;
                                }
                                // Only a closed four-vertex polyline with no bulged segments
                                // counts as an outline rectangle, and only if
                                // TryFromLocalRectangle accepts it within 1e-08. Every accepted
                                // rectangle increments the count and replaces resolvedGeometry, so
                                // the last one wins.
                                if (pl.Closed && pl.NumberOfVertices == 4) {
                                    var localPoints = new Point3D[4];
                                    bool hasArc = false;
                                    for (int i = 0; i < localPoints.Length; i++) {
                                        localPoints[i] = pl.GetPoint3dAt(i).ToYCTPoint();
                                        if (pl.GetBulgeAt(i) != 0d) {
                                            hasArc = true;
                                        }
                                    }
                                    FrameGeometry localGeometry;
                                    if (!hasArc && FrameGeometry.TryFromLocalRectangle(localPoints, out localGeometry, 1e-08)) {
                                        resolvedGeometry = localGeometry;
                                        outlineRectangleCount++;
                                    }
                                }
                                // This runs for every visible outline polyline, open ones and ones
                                // with arcs included, so the last polyline scanned sets width and
                                // height. Vertices 0 and 2 are diagonal corners of a rectangle,
                                // and 0.5 is added to the height. For example, corners (0,0) and
                                // (420,297) give 420 by 297.5. A polyline with fewer than three
                                // vertices makes GetPoint3dAt throw, and the catch leaves the
                                // previous values.
                                try {
                                    Point3d firstPoint = pl.GetPoint3dAt(0);
                                    Point3d thirdPoint = pl.GetPoint3dAt(2);
                                    width = Math.Abs(firstPoint.X - thirdPoint.X);
                                    height = Math.Abs(firstPoint.Y - thirdPoint.Y) + 0.5;
                                } catch { }
                            }
                        }
                    }
                }
            }

            FrameGeometry finalGeometry = null;
            if (resolved) {
                // The stored size is in block units. Transforming the origin and the ends of the
                // two axes by BlockTransform carries the reference's insertion point, rotation and
                // scale into the geometry.
                Matrix3d matrix = blockRef.BlockTransform;
                finalGeometry = new FrameGeometry(
                    Point3d.Origin.TransformBy(matrix).ToYCTPoint(),
                    new Point3d(width, 0d, 0d).TransformBy(matrix).ToYCTPoint(),
                    new Point3d(0d, height, 0d).TransformBy(matrix).ToYCTPoint());
            } else if (outlineRectangleCount == 1) {
                // Exactly one outline rectangle is needed. With none, or with two or more, no
                // geometry is built and the fallback constructor is used. The rectangle's origin
                // and its points at (1,0) and (0,1) are mapped by BlockTransform, the same way as
                // the stored-size case.
                Matrix3d matrix = blockRef.BlockTransform;
                var origin = resolvedGeometry.Origin;
                var right = resolvedGeometry.PointAt(1d, 0d);
                var up = resolvedGeometry.PointAt(0d, 1d);
                finalGeometry = new FrameGeometry(
                    new Point3d(origin.X, origin.Y, origin.Z).TransformBy(matrix).ToYCTPoint(),
                    new Point3d(right.X, right.Y, right.Z).TransformBy(matrix).ToYCTPoint(),
                    new Point3d(up.X, up.Y, up.Z).TransformBy(matrix).ToYCTPoint());
            }

            // In the fallback, the larger dimension is passed first and the smaller second,
            // whatever the orientation of the frame.
            var g = finalGeometry != null
                ? new FrameBlock(finalGeometry, rotation, scale, blockRef.ObjectId.Handle.Value, isStandardFrame)
                : new FrameBlock(position, Math.Max(width, height), Math.Min(height, width), rotation, scale, blockRef.ObjectId.Handle.Value, isStandardFrame);
            g.Frame = frame;
            // The space name is read when the block is built. It reflects the layout active at
            // that moment, not necessarily the space that owns blockRef.
            g.Space = GetCurrentSpaceNameEx();
            // With a geometry, the bounds come from it. Otherwise a copy of the supplied bounds is
            // stored, so later changes to the argument don't reach the block.
            g.FrameBounds = finalGeometry != null ? finalGeometry.Bounds : new Rectangle {
                LeftBottom = new Point3D(bounds.LeftBottom.X, bounds.LeftBottom.Y, bounds.LeftBottom.Z),
                RightTop = new Point3D(bounds.RightTop.X, bounds.RightTop.Y, bounds.RightTop.Z)
            };
            hasLocalDimensions = finalGeometry != null;
            return g;
        }

        /// <summary>
        /// Reads the active layout name through the COM application object. When
        /// ACadHelper.NeedInvoke is true, the read is passed to ACadHelper.Invoke. The list lets
        /// the delegate hand back its result. Errors are logged, and if the list is still empty
        /// when checked, "Model" is returned.
        /// </summary>
        public static string GetCurrentSpaceNameEx() {
            List<string> FReslut = new List<string>();
            if (ACadHelper.NeedInvoke) {
                ACadHelper.Invoke(() => {
                   try {
                        FReslut.Add(((AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication).ActiveDocument.ActiveLayout.Name);
                    } catch (Exception ex) {
                        Logger.Default.Error("GetCurrentSpaceName error", ex);
                    }
                });
            } else {
                try       {
                    FReslut.Add(((AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication).ActiveDocument.ActiveLayout.Name);
                }
                catch (Exception ex)
                {
                    Logger.Default.Error("GetCurrentSpaceName error", ex);
                }
            }
            if (FReslut.Count >= 1) {
                return FReslut[0];
            }
            return "Model";
        }

        /// <summary>
        /// A polyline with no extension dictionary counts as an outline. Otherwise it counts only
        /// if none of the four region keys is present.
        /// </summary>
        private static bool IsOutlineRect(Polyline polyline, Transaction trans) {
            if (polyline.ExtensionDictionary.IsNull) {
                return true;
            }

            using (var ext = trans.GetObject(polyline.ExtensionDictionary, OpenMode.ForRead, true, true) as DBDictionary) {
                return !ext.Contains("YCT_NUMBER_RECT")
                    && !ext.Contains("YCT_NAME_RECT")
                    && !ext.Contains("YCT_SUB_RECT")
                    && !ext.Contains("YCT_SIZE_RECT");
            }
        }

        /// <summary>
        /// Reads the frame marker as an Xrecord and returns the first stored frame that
        /// FrameCollection.ResolveStoredFrame finds, taking string entries as decimal keys. It
        /// returns null if the object is not an Xrecord, has no data or nothing resolves. A string
        /// entry that isn't a decimal number makes decimal.Parse throw, and this method does not
        /// catch it.
        /// </summary>
        private static Welnolia.Tormetro.Core.Entity.Frame FindFrame(ObjectId frameMarker, FrameCollection frameCollection, Transaction tr) {
            using (var xrecord = tr.GetObject(frameMarker, OpenMode.ForRead, true, true) as Xrecord) {
                if (xrecord != null && xrecord.Data != null) {
                    var rbEnumerator = xrecord.Data.GetEnumerator();
                    while (rbEnumerator.MoveNext()) {
                        var tv = rbEnumerator.Current;
                        // = 1 字符串
                        if (tv.TypeCode == 1) {
                            var storedFrame = frameCollection.ResolveStoredFrame(decimal.Parse((string)tv.Value));
                            if (storedFrame != null) {
                                return storedFrame;
                            }
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Collects texts from a block reference's definition, and then from its attribute
        /// references. The move counter runs across both loops and feeds the DoEvents pacing.
        /// blockAttributeIds gathers every id visited, including attribute references matched from
        /// attribute definitions, so the second loop does not add them again.
        /// </summary>
        private IEnumerable<TextData> SelectTexts(Point3D leftBottom, Point3D rightTop, BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, FrameTextSelection selection = null) {
            var res = new List<TextData>();
            using (var btr = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord) {
                int move = 0;
                bool comException = false;
                var blockAttributeIds = new List<ObjectId>();
                foreach (var objId in btr) {
                    try {
                        // blockRef is pushed before each child and popped in finally, so an
                        // exception cannot leave it on the stack. Nested references stack up this
                        // way, and the local transforms see the whole chain. Attribute references
                        // in the second loop are processed without blockRef on the stack.
                        blockReferences.Add(blockRef);
                        move++;
                        SelectTexts(leftBottom, rightTop, blockRef, blockReferences, trans, objId, move, res, blockAttributeIds, ref comException, selection);
                    } finally {
                        blockReferences.Remove(blockRef);
                    }
                }
                if (blockRef.AttributeCollection != null) {
                    foreach (ObjectId attId in blockRef.AttributeCollection) {
                        if (!blockAttributeIds.Contains(attId)) {
                            move++;
                            SelectTexts(leftBottom, rightTop, blockRef, blockReferences, trans, attId, move, res, blockAttributeIds, ref comException, selection);
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Reads one entity and appends at most its own text to res, or the texts of a nested
        /// reference. It returns false for entities it skips and true when it reads them or catches
        /// an exception. objID is recorded in objectIds first, even when the entity is then
        /// skipped.
        /// </summary>
        private bool SelectTexts(Point3D leftBottom, Point3D rightTop, BlockReference blockRef, List<BlockReference> blockReferences, Transaction trans, ObjectId objID, int index, List<TextData> res, List<ObjectId> objectIds, ref bool comException, FrameTextSelection selection = null) {
            try {
                objectIds.Add(objID);
                using (var entity = trans.GetObject(objID, OpenMode.ForRead, true, true)) {
                    // Entities on the "tormetro" layer are ignored.
                    if (!(entity is Autodesk.AutoCAD.DatabaseServices.Entity en) || !en.Visible || "tormetro".Equals(en.Layer, StringComparison.OrdinalIgnoreCase)) {
                        return false;
                    }

                    Extents3d? extent = null;
                    string text;
                    Point3d pos;
                    double rotate = 0;
                    Autodesk.AutoCAD.DatabaseServices.Entity textEntity = entity as Autodesk.AutoCAD.DatabaseServices.Entity;
                    bool isContant = false;
                    // An attribute definition takes its text from the matching attribute in
                    // blockRef.AttributeCollection, through FindAttributeText. That attribute's id
                    // is recorded so the outer attribute loop skips it. isContant becomes the
                    // negation of Constant and is passed to every DwgHelper local transform below.
                    // A definition with no match is dropped.
                    if (entity is AttributeDefinition attDef) {
                        try {
                            // A zero or negative height means the text is skipped. If reading the
                            // height throws, the text is kept.
                            if (attDef.Height <= 0) {
                                return false;
                            }
                        } catch { }
                        pos = attDef.Position;
                        rotate = attDef.Rotation;
                        if (FindAttributeText(attDef, blockRef.AttributeCollection, trans, out string attText, out extent, out ObjectId attId, ref rotate)) {
                            objectIds.Add(attId);

                            text = attText;
                            textEntity = trans.GetObject(attId, OpenMode.ForRead, true, true) as Autodesk.AutoCAD.DatabaseServices.Entity;
                            if (textEntity is AttributeReference attRef) {
                                if (attRef.Invisible) {
                                    return false;
                                }
                            }
                            isContant = !attDef.Constant;
                        } else {
                            return false;
                        }
                    } else if (entity is AttributeReference attRef) {
                        if (attRef.Invisible) {
                            return false;
                        }
                        try {
                            if (attRef.Height <= 0) {
                                return false;
                            }
                        } catch { }
                        text = attRef.TextString;
                        extent = attRef.TryGetExtent(trans);
                        pos = attRef.Position;
                        rotate = attRef.Rotation;
                    } else if (entity is DBText dbText) {
                        try {
                            if (dbText.Height <= 0) {
                                return false;
                            }
                        } catch { }
                        text = dbText.TextString;
                        extent = TryGetExtent(dbText);
                        pos = dbText.Position;
                        rotate = dbText.Rotation;
                    } else if (entity is MText mText) {
                        try {
                            if (mText.ActualHeight <= 0 || mText.Width <= 0) {
                                return false;
                            }
                        } catch { }
                        text = mText.GetText();
                        extent = TryGetExtent(mText);
                        pos = mText.Location;
                        rotate = mText.Rotation;
                    } else if (entity is BlockReference blockReferenceChild) {
                        // Nested references are read only when TextType is Secord. They always
                        // return false, because their texts are added through recursion rather
                        // than as this entity.
                        if (YCTSettings.Instance.TextType != FrameType.Secord) {
                            return false;
                        }

                        // With a selection, the child is searched without a window test, and the
                        // selection is passed down.
                        if (selection != null) {
                            res.AddRange(SelectTexts(leftBottom, rightTop, blockReferenceChild, blockReferences, trans, selection));
                            return false;
                        }

                        // Without a selection, the child is searched only if its localized extents
                        // pass InWindow against the window, and the recursion then runs without a
                        // selection.
                        extent = blockReferenceChild.TryGetExtent(trans);
                        if (extent.HasValue) {
                            var localExtents = DwgHelper.GetLocalExtents(extent.Value, blockReferences, isContant);
                            var localMinPoint = localExtents.MinPoint;
                            var localMaxPoint = localExtents.MaxPoint;
                            // Transforming can swap the corners, for example under a mirrored
                            // block where min X ends up larger than max X. Taking per-axis min and
                            // max restores a valid box.
                            Point3d minPoint = new Point3d(Math.Min(localMinPoint.X, localMaxPoint.X), Math.Min(localMinPoint.Y, localMaxPoint.Y), 0);
                            Point3d maxPoint = new Point3d(Math.Max(localMinPoint.X, localMaxPoint.X), Math.Max(localMinPoint.Y, localMaxPoint.Y), 0);
                            if (InWindow(new Extents3d(minPoint, maxPoint), leftBottom.ToACPoint(), rightTop.ToACPoint(), 1)) {
                                res.AddRange(SelectTexts(leftBottom, rightTop, blockReferenceChild, blockReferences, trans));
                            }
                        }
                        return false;
                    } else if (!comException && entity.GetType().FullName.Equals("Autodesk.AutoCAD.DatabaseServices.ImpEntity")) {
                        Autodesk.AutoCAD.DatabaseServices.Entity impEnt = entity as Autodesk.AutoCAD.DatabaseServices.Entity;
                        if (impEnt.Visible) {
                            if (TCHHelper.TryGetText(entity, out string txt, out Point3d txtPos, out _, out comException)) {
                                extent = impEnt.TryGetExtent(trans);
                                pos = txtPos;
                                text = txt;
                            } else {
                                return false;
                            }
                        } else {
                            return false;
                        }
                    } else {
                        return false;
                    }

                    // With a selection, ReadFrameText decides whether the text counts, using the
                    // combined transform of the reference stack. Only non-null results are added.
                    if (selection != null) {
                        TextData textData = ReadFrameText(textEntity, text, pos, selection, TextBlockTransform(blockReferences, isContant));
                        if (textData != null) {
                            res.Add(textData);
                        }
                        return textData != null;
                    }

                    // The localized extents must pass InWindow for the text to be taken. Text with
                    // zero width or height after scaling is dropped.
                    if (extent.HasValue) {
                        var localExtents = DwgHelper.GetLocalExtents(extent.Value, blockReferences, isContant);
                        var localMinPoint = localExtents.MinPoint;
                        var localMaxPoint = localExtents.MaxPoint;
                        Point3d minPoint = new Point3d(Math.Min(localMinPoint.X, localMaxPoint.X), Math.Min(localMinPoint.Y, localMaxPoint.Y), 0);
                        Point3d maxPoint = new Point3d(Math.Max(localMinPoint.X, localMaxPoint.X), Math.Max(localMinPoint.Y, localMaxPoint.Y), 0);
                        if (InWindow(new Extents3d(minPoint, maxPoint), leftBottom.ToACPoint(), rightTop.ToACPoint(), 1)) {
                            // Height is scaled by the Y factor and width by the X factor of the
                            // block.
                            double textHeight = Math.Abs(extent.Value.MaxPoint.Y - extent.Value.MinPoint.Y) * blockRef.ScaleFactors.Y,
                                textWidth = Math.Abs(extent.Value.MaxPoint.X - extent.Value.MinPoint.X) * blockRef.ScaleFactors.X;
                            if (textHeight > 0 && textWidth > 0) {
                                var obj = new TextData {
                                    Text = text,
                                    Position = DwgHelper.GetLocalPoint(pos.ToYCTPoint(), blockReferences, isContant),
                                    Rotation = DwgHelper.GetLocalRotation(rotate, blockReferences, isContant),
                                    Width = textWidth,
                                    Height = textHeight,
                                };
                                // When the rotation value in local coordinates differs in parity
                                // from the entity's own rotation value, width and height are
                                // swapped.
                                if ((int)obj.Rotation % 2 != (int)DwgHelper.GetLocalRotation(rotate) % 2) {
                                    obj.Width = textHeight;
                                    obj.Height = textWidth;
                                }
                                res.Add(obj);
                            }
                        }
                    } else if (InWindow(DwgHelper.GetLocalPoint(pos.ToYCTPoint(), blockReferences, isContant).ToACPoint(), leftBottom.ToACPoint(), rightTop.ToACPoint(), 1)) {
                        res.Add(new TextData {
                            Text = text,
                            Position = DwgHelper.GetLocalPoint(pos.ToYCTPoint(), blockReferences, isContant).ToACPoint().ToYCTPoint()
                        });
                    }
                }
                return true;
            } catch (Exception e) {
                Logger.Default.Error("SelectTexts", e);
                new Welnolia.Tormetro.Core.Analytics.ExceptionAnalyticsItem(e).UploadAsync();
                return true;
            } finally {
                // Every tenth index pumps the Windows message queue through Application.DoEvents.
                // Long scans keep the interface responding, and this runs in finally, so it
                // happens for skipped and failing entities too.
                if (index % 10 == 0) {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
        }

    }
}
