/*
 * Collects the text on one layer inside a block's definition, walking each entity of its block
 * table record and descending into nested block references. Each call pushes its reference onto
 * the shared blockReferences list and removes it in a finally, so nested calls and the DwgHelper
 * conversions see the chain of enclosing references. Without a FrameTextSelection, a text counts
 * when its localized extents overlap the leftBottom–rightTop window, or when its localized
 * position lies in the window if it has no extents. With a FrameTextSelection, each found text
 * goes to ReadFrameText and this method makes no window test. FrameTextSelection holds the matrix
 * and bounds used in that mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welnolia.Tormetro.Core;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;

using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Helper;
using GrxCAD.ApplicationServices;
using GrxCAD.DatabaseServices;
using GrxCAD.EditorInput;
using GrxCAD.Geometry;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using GrxCAD.Colors;
using Extents3d = GrxCAD.DatabaseServices.Extents3d;
using Polyline = GrxCAD.DatabaseServices.Polyline;
namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgDatabase : IDatabase
    {
        /// <summary>
        /// Immutable selection area. Min and Max are its corners in its own local coordinates,
        /// WorldToLocal maps a point of the drawing being read into those coordinates, and
        /// WorldBounds is an axis-aligned world box around the area.
        /// </summary>
        private sealed class FrameTextSelection
        {
            internal readonly Matrix3d WorldToLocal;
            internal readonly Point3d Min;
            internal readonly Point3d Max;
            internal readonly Rectangle WorldBounds;

            internal FrameTextSelection(Rectangle worldBounds)
            {
                // For a plain world rectangle the local and world coordinates coincide, so the
                // matrix is the identity and Min and Max are the rectangle's own corners.
                WorldToLocal = Matrix3d.Identity;
                Min = GeometryConverter.ToACPoint(worldBounds.LeftBottom);
                Max = GeometryConverter.ToACPoint(worldBounds.RightTop);
                WorldBounds = worldBounds;
            }

            internal FrameTextSelection(FrameTextSelection paper, Matrix3d modelToPaper)
            {
                // The product applies right to left: a model point is first taken to paper by
                // modelToPaper, then into the paper selection's local frame. The area and bounds
                // stay those of the paper selection.
                WorldToLocal = paper.WorldToLocal * modelToPaper;
                Min = paper.Min;
                Max = paper.Max;
                WorldBounds = paper.WorldBounds;
            }

            internal FrameTextSelection(FrameGeometry geometry, Rectangle localBounds)
            {
                var frameToWorld = DwgHelper.FrameToWorld(geometry);
                // Inverting the frame-to-world matrix gives the map from world into the frame's
                // local coordinates, where localBounds is expressed.
                WorldToLocal = frameToWorld.Inverse();
                Min = GeometryConverter.ToACPoint(localBounds.LeftBottom);
                Max = GeometryConverter.ToACPoint(localBounds.RightTop);
                // All four local corners are taken to world and the per-axis minimum and maximum
                // are kept, because a rotated frame's corners lose their min/max order. For
                // example, a 90° rotation about the origin takes (0,0),(10,0),(10,5),(0,5) to
                // (0,0),(0,10),(-5,10),(-5,0), giving world bounds (-5,0)–(0,10).
                var corners = new[] { Min, new Point3d(Max.X, Min.Y, 0), Max, new Point3d(Min.X, Max.Y, 0) };
                // Both accumulators are seeded from the transformed Min. Min is also the first
                // corner, so the seed never widens the box.
                var bounds = GeometryConverter.ToYCTPoint(Min.TransformBy(frameToWorld));
                var upper = GeometryConverter.ToYCTPoint(Min.TransformBy(frameToWorld));
                foreach (var point in corners)
                {
                    var transformed = point.TransformBy(frameToWorld);
                    bounds.X = Math.Min(bounds.X, transformed.X);
                    bounds.Y = Math.Min(bounds.Y, transformed.Y);
                    bounds.Z = Math.Min(bounds.Z, transformed.Z);
                    upper.X = Math.Max(upper.X, transformed.X);
                    upper.Y = Math.Max(upper.Y, transformed.Y);
                    upper.Z = Math.Max(upper.Z, transformed.Z);
                }
                WorldBounds = new Rectangle { LeftBottom = bounds, RightTop = upper };
            }
        }

        /// <summary>
        /// Mutable holder of per-read state. Only BlockPath is created up front; every other field
        /// stays null or default until assigned, and ModelToPaper starts as default(Matrix3d), not
        /// Matrix3d.Identity.
        /// </summary>
        private sealed class ViewportTextRead
        {
            internal Transaction Transaction;
            internal readonly List<ObjectId> BlockPath = new List<ObjectId>();
            internal Matrix3d ModelToPaper;
            internal FrameTextSelection Selection;
            internal ObjectIdCollection Frozen;
            internal Point3D[] Rectangle;
            internal Point3D[] Clip;
            internal string AttName;
            internal string LayerName;
            internal string[] AllowedLayers;
            internal WenziShibieFangshi Mode;
            internal List<TextData> Texts;
        }

        /// <summary>
        /// Returns the texts of blockRef's definition whose layer equals layerName, ignoring case.
        /// Results of nested references are appended to the same list at the point where each
        /// reference is met, so the order follows the definition's entity order.
        /// </summary>
        private IEnumerable<TextData> SelectTextsUseLayer(Point3D leftBottom, Point3D rightTop, GrxCAD.DatabaseServices.BlockReference blockRef, List<GrxCAD.DatabaseServices.BlockReference> blockReferences, GrxCAD.DatabaseServices.Transaction trans, string layerName, FrameTextSelection selection = null)
        {
            var texts = new List<TextData>();
            // Both openErased and forceOpenOnLockedLayer are passed as true, so the definition
            // opens for read even from a locked layer.
            using (var btr = trans.GetObject(blockRef.BlockTableRecord, GrxCAD.DatabaseServices.OpenMode.ForRead, true, true) as GrxCAD.DatabaseServices.BlockTableRecord)
            {
                // Pushed before the walk and removed in the outer finally, so nested calls see
                // this reference in the chain and the caller's list is restored even when the walk
                // throws.
                blockReferences.Add(blockRef);
                try
                {
                    int i = 0;
                    // Local to each call, not shared with nested calls. Once TryGetText reports a
                    // multi-text for any entity here, later ImpEntity objects are read only if
                    // IsNativeMutiText accepts them.
                    bool hasMuti = false;
                    foreach (GrxCAD.DatabaseServices.ObjectId id in btr)
                    {
                        // Counted before the try, so skipped entities also count. The finally runs
                        // even on continue and yields to the Windows message loop on every tenth
                        // entity (10, 20, 30, …).
                        i++;
                        try
                        {
                            using (GrxCAD.DatabaseServices.DBObject dbObj = trans.GetObject(id, GrxCAD.DatabaseServices.OpenMode.ForRead, true, true))
                            {
                                if (!(dbObj is GrxCAD.DatabaseServices.Entity) || !(dbObj as GrxCAD.DatabaseServices.Entity).Visible) { continue; }

                                GrxCAD.DatabaseServices.Extents3d? exts = null;
                                string s = null;
                                GrxCAD.Geometry.Point3d center = default(GrxCAD.Geometry.Point3d);
                                double rotation = 0;
                                GrxCAD.DatabaseServices.Entity textEntity = dbObj as GrxCAD.DatabaseServices.Entity;
                                // Set to true only for a non-constant attribute, whose text,
                                // extents and entity come from the reference's AttributeReference
                                // rather than from the definition. The flag is passed to the
                                // DwgHelper conversions and to TextBlockTransform.
                                bool isInBlock = false;
                                if (dbObj is GrxCAD.DatabaseServices.AttributeDefinition)
                                {
                                    GrxCAD.DatabaseServices.AttributeDefinition attdef = dbObj as GrxCAD.DatabaseServices.AttributeDefinition;
                                    // Visibility and layer are checked on the definition, not on
                                    // the attribute reference.
                                    if (!attdef.Visible || !layerName.Equals(attdef.Layer, StringComparison.OrdinalIgnoreCase)) { continue; }
                                    // If Height throws, the empty catch swallows it and the
                                    // attribute is kept, not skipped.
                                    try { if (attdef.Height <= 0) { continue; } } catch { }          //Must be wrapped by try-catch, as DBText.Height may throw if too many CJK-characters are included.
                                    center = attdef.Position;
                                    rotation = attdef.Rotation;
                                    string attName;
                                    GrxCAD.DatabaseServices.ObjectId attId;
                                    // rotation is passed by ref and may be replaced. When no
                                    // attribute text is found, the definition is skipped.
                                    if (FindAttributeText(attdef, blockRef.AttributeCollection, trans, out attName, out exts, out attId, ref rotation))
                                    {
                                        s = attName;
                                        isInBlock = !attdef.Constant;
                                        textEntity = trans.GetObject(attId, GrxCAD.DatabaseServices.OpenMode.ForRead, true, true) as GrxCAD.DatabaseServices.Entity;
                                        // The reference's own Invisible flag is checked after the
                                        // definition's Visible check, so either one hides the
                                        // attribute.
                                        if (textEntity is GrxCAD.DatabaseServices.AttributeReference && ((GrxCAD.DatabaseServices.AttributeReference)textEntity).Invisible)
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                        continue;
                                }
                                else if (dbObj is GrxCAD.DatabaseServices.DBText)
                                {
                                    GrxCAD.DatabaseServices.DBText text = dbObj as GrxCAD.DatabaseServices.DBText;
                                    if (!text.Visible || !layerName.Equals(text.Layer, StringComparison.OrdinalIgnoreCase)) { continue; }
                                    // As with attributes, a throwing Height leaves the text in.
                                    try { if (text.Height <= 0) { continue; } } catch { }          //Must be wrapped by try-catch, as DBText.Height may throw if too many CJK-characters are included.
                                    s = text.TextString;
                                    exts = TryGetExtent(text);
                                    center = text.Position;
                                    rotation = text.Rotation;
                                }
                                else if (dbObj is GrxCAD.DatabaseServices.MText)
                                {
                                    GrxCAD.DatabaseServices.MText mtext = dbObj as GrxCAD.DatabaseServices.MText;
                                    if (!mtext.Visible || !layerName.Equals(mtext.Layer, StringComparison.OrdinalIgnoreCase)) { continue; }
                                    // MText is dropped when either its actual height or its actual
                                    // width is not positive; a throw keeps it.
                                    try { if (mtext.ActualHeight <= 0 || mtext.ActualWidth <= 0) { continue; } } catch { }          //Must be wrapped by try-catch, as MText.ActualHeight may throw if too many CJK-characters are included.
                                    s = mtext.GetText();
                                    exts = TryGetExtent(mtext);
                                    center = mtext.Location;
                                    rotation = mtext.Rotation;
                                }
                                else if (dbObj is GrxCAD.DatabaseServices.BlockReference)
                                {
                                    // Nested references are followed only when the TextType
                                    // setting is FrameType.Block. Otherwise the reference and
                                    // everything inside it are skipped.
                                    if (YCTSettings.Instance.TextType != FrameType.Block) { continue; }
                                    GrxCAD.DatabaseServices.BlockReference br = dbObj as GrxCAD.DatabaseServices.BlockReference;
                                    if (selection != null)
                                    {
                                        // In frame mode the nested definition is read whole with
                                        // the selection passed on, and ReadFrameText decides for
                                        // each text.
                                        texts.AddRange(SelectTextsUseLayer(leftBottom, rightTop, br, blockReferences, trans, layerName, selection));
                                        continue;
                                    }
                                    exts = br.TryGetExtent(trans);
                                    if (exts.HasValue && exts.HasValue)
                                    {
                                        // The nested reference's extents are taken into the
                                        // chain's local space, then re-sorted per axis with Z
                                        // dropped. This gives the overlap test a 2D box with min ≤
                                        // max in whatever order the corners come back. Only an
                                        // overlapping reference is descended into, and then
                                        // without a selection.
                                        var localExts = DwgHelper.GetLocalExtents(exts.Value, blockReferences);
                                        var a = localExts.MinPoint;
                                        var b = localExts.MaxPoint;
                                        var min = new GrxCAD.Geometry.Point3d(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), 0);
                                        var max = new GrxCAD.Geometry.Point3d(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), 0);
                                        if (InWindow(new GrxCAD.DatabaseServices.Extents3d(min, max), GeometryConverter.ToACPoint(leftBottom), GeometryConverter.ToACPoint(rightTop)))
                                        {
                                            texts.AddRange(SelectTextsUseLayer(leftBottom, rightTop, br, blockReferences, trans, layerName));
                                        }
                                    }
                                    continue;
                                }
                                else if ((!hasMuti && dbObj.GetType().FullName.Equals("GrxCAD.DatabaseServices.ImpEntity")) || TCHHelper.IsNativeMutiText(dbObj))
                                {
                                    GrxCAD.DatabaseServices.Entity prouduction = dbObj as GrxCAD.DatabaseServices.Entity;
                                    if (!prouduction.Visible || !layerName.Equals(prouduction.Layer, StringComparison.OrdinalIgnoreCase)) { continue; }
                                    string value;
                                    GrxCAD.Geometry.Point3d position;
                                    GrxCAD.Geometry.Point3d extents;
                                    bool _hasMuti;
                                    var flag = TCHHelper.TryGetText(dbObj, out value, out position, out extents, out _hasMuti);
                                    hasMuti = hasMuti || _hasMuti;
                                    if (flag)
                                    {
                                        exts = prouduction.TryGetExtent(trans);
                                        center = position;
                                        s = value;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else { continue; }

                                // Null or empty text is dropped in both modes.
                                if (string.IsNullOrEmpty(s)) { continue; }

                                if (selection != null)
                                {
                                    // A null result from ReadFrameText means the text was not
                                    // selected. The transform passed in is built from the chain as
                                    // it stands at this depth.
                                    var selectedText = ReadFrameText(textEntity, s, center, selection, TextBlockTransform(blockReferences, isInBlock));
                                    if (selectedText != null) { texts.Add(selectedText); }
                                    continue;
                                }

                                if (exts != null && exts.HasValue)
                                {
                                    // Same per-axis re-sort as for nested references, here with
                                    // isInBlock passed through.
                                    var localExts = DwgHelper.GetLocalExtents(exts.Value, blockReferences, isInBlock);
                                    var a = localExts.MinPoint;
                                    var b = localExts.MaxPoint;
                                    var min = new GrxCAD.Geometry.Point3d(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), 0);
                                    var max = new GrxCAD.Geometry.Point3d(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), 0);
                                    if (InWindow(new GrxCAD.DatabaseServices.Extents3d(min, max), GeometryConverter.ToACPoint(leftBottom), GeometryConverter.ToACPoint(rightTop)))
                                    {
                                        // Size comes from the unlocalized extents scaled only by
                                        // this reference's own X and Y scale factors, not by those
                                        // of outer references. For example, extents 2 high under
                                        // ScaleFactors.Y 3 give a height of 6. A zero width or
                                        // height drops the text.
                                        double height = Math.Abs(exts.Value.MaxPoint.Y - exts.Value.MinPoint.Y) * blockRef.ScaleFactors.Y;
                                        double width = Math.Abs(exts.Value.MaxPoint.X - exts.Value.MinPoint.X) * blockRef.ScaleFactors.X;
                                        if (height > 0 && width > 0)
                                        {
                                            var textData = new TextData
                                            {
                                                Text = s,
                                                Position = DwgHelper.GetLocalPoint(GeometryConverter.ToYCTPoint(center), blockReferences, isInBlock),
                                                Rotation = DwgHelper.GetLocalRotation(rotation, blockReferences, isInBlock),
                                                Width = width,
                                                Height = height
                                            };
                                            // Width and height are swapped when the truncated
                                            // localized rotation and the truncated rotation of the
                                            // entity alone differ in parity. For example, 3.2
                                            // against 0.4 gives 1 ≠ 0 and swaps. C# % keeps the
                                            // sign, so -1.5 (→ -1) against 1.2 (→ 1) also counts
                                            // as different.
                                            if ((int)textData.Rotation % 2 != (int)DwgHelper.GetLocalRotation(rotation) % 2)
                                            {
                                                textData.Width = height;
                                                textData.Height = width;
                                            }
                                            texts.Add(textData);
                                        }
                                    }
                                }
                                else
                                {
                                    // Without extents only the insertion point is tested. The
                                    // stored TextData then holds just the text and the localized
                                    // position, leaving Rotation, Width and Height at their
                                    // defaults.
                                    var pos = GeometryConverter.ToACPoint(DwgHelper.GetLocalPoint(GeometryConverter.ToYCTPoint(center), blockReferences, isInBlock));
                                    if (InWindow(pos, GeometryConverter.ToACPoint(leftBottom), GeometryConverter.ToACPoint(rightTop)))
                                    {
                                        texts.Add(new TextData { Text = s, Position = GeometryConverter.ToYCTPoint(pos) });
                                    }
                                }
                            }
                            continue;
                        }
                        catch (Exception ex)
                        {
                            // A failure on one entity is logged and reported, and the walk goes on
                            // with the next entity. Failures inside a nested call are caught by
                            // that call's own loop and never reach this one.
                            Logger.Default.Error(nameof(SelectTextsUseLayer), ex);
                            new ExceptionAnalyticsItem(ex, "", false).UploadAsync();
                            continue;
                        }
                        finally
                        {
                            if (i % 10 == 0) { System.Windows.Forms.Application.DoEvents(); }
                        }
                    }
                }
                finally
                {
                    blockReferences.Remove(blockRef);
                }
            }
            return texts;
        }

        /// <summary>
        /// Returns GeometricExtents only when Bounds has a value. Any exception gives null, which
        /// sends the caller to the position-only test.
        /// </summary>
        public static GrxCAD.DatabaseServices.Extents3d? TryGetExtent(GrxCAD.DatabaseServices.Entity entity)
        {
            //Must be wrapped by try-catch, as DBText.Height may throw
            //if too many CJK-characters are included.
            try { return entity.Bounds.HasValue ? entity.GeometricExtents : (GrxCAD.DatabaseServices.Extents3d?)null; } catch { return null; }
        }

        /// <summary>
        /// Overlap test, not containment: the box counts when any part of it, even just an edge,
        /// touches the window. For example, x from 5 to 15 against a window from 10 to 20 passes,
        /// while a box ending at x 8 fails.
        /// </summary>
        public static bool InWindow(GrxCAD.DatabaseServices.Extents3d extents, GrxCAD.Geometry.Point3d leftBottom, GrxCAD.Geometry.Point3d rightTop, double tolerance = 1)
        {
            if (extents.MinPoint.X > rightTop.X) { return false; }
            if (extents.MaxPoint.X < leftBottom.X) { return false; }
            if (extents.MinPoint.Y > rightTop.Y) { return false; }
            if (extents.MaxPoint.Y < leftBottom.Y) { return false; }
            return true;
        }

        /// <summary>
        /// Containment test for a single point, with each bound compared through DoubleLargerEqual
        /// or DoubleLessEqual using the tolerance, which defaults to 1.
        /// </summary>
        private bool InWindow(GrxCAD.Geometry.Point3d pos, GrxCAD.Geometry.Point3d leftBottom, GrxCAD.Geometry.Point3d rightTop, double tolerance = 1)
        {
            return pos.X.DoubleLargerEqual(leftBottom.X, tolerance) && pos.X.DoubleLessEqual(rightTop.X, tolerance)
                && pos.Y.DoubleLargerEqual(leftBottom.Y, tolerance) && pos.Y.DoubleLessEqual(rightTop.Y, tolerance);
        }
    }
}
