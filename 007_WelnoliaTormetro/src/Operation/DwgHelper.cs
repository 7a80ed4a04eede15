/*
 * Finds rectangular frame outlines inside block references and maps their extents, points and
 * rotations from nested block space into the space of the outermost reference. ComputeExtent walks
 * a block definition and keeps the largest-area candidate, choosing among near-rectilinear
 * polylines of four or more vertices, the results of recursing into nested references, and a
 * rectangle assembled from the longest axis-parallel lines gathered by AccumulateFrameLine. Each
 * result is moved into the parent's space by the reference's BlockTransform before the caller
 * compares it. A parents list acts as a stack that is pushed before and popped after each
 * recursion, and FrameGeometry is tracked only when that list is supplied. ComputeVisibleExtent
 * instead unions the extents of every visible entity, and further helpers read settings, xrecord
 * text and the display background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;

using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Geometry;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// Stateless helpers; every database method reads objects through the caller's open Transaction
    /// and never commits or disposes it.
    /// </summary>
    static class DwgHelper
    {
        /// <summary>
        /// Puts a backtick before every character found in the set. The backtick is itself in the
        /// set, so existing backticks are doubled: "A-1" becomes "A`-1" and "a`b" becomes "a``b".
        /// Null or empty input is returned as is.
        /// </summary>
        internal static string EscapeLayerName(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return layerName;
            var stb = new StringBuilder(layerName.Length);
            foreach (var c in layerName)
            {
                if ("`#@.*?~[],-".IndexOf(c) >= 0) stb.Append('`');
                stb.Append(c);
            }
            return stb.ToString();
        }

        /// <summary>
        /// Builds the transform from frame coordinates to world coordinates. The corner points at
        /// (1,0) and (0,1) give the axis directions, and dividing by Width and Height scales them
        /// per drawing unit. With origin (10,20), PointAt(1,0) at (110,20) and Width 100, xAxis is
        /// (1,0,0). The Z axis is the cross product, so it follows the frame's orientation.
        /// </summary>
        internal static EvnoTec.ZaldeLix.Geometry.Matrix3d FrameToWorld(FrameGeometry geometry)
        {
            var origin = geometry.Origin.ToACPoint();
            var pxInWcs = geometry.PointAt(1, 0).ToACPoint();
            var pyInWcs = geometry.PointAt(0, 1).ToACPoint();
            var xAxis = new Vector3d((pxInWcs.X - origin.X) / geometry.Width, (pxInWcs.Y - origin.Y) / geometry.Width, (pxInWcs.Z - origin.Z) / geometry.Width);
            var yAxis = new Vector3d((pyInWcs.X - origin.X) / geometry.Height, (pyInWcs.Y - origin.Y) / geometry.Height, (pyInWcs.Z - origin.Z) / geometry.Height);
            return Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
                origin, xAxis, yAxis, xAxis.CrossProduct(yAxis)
                );
        }

        /// <summary>
        /// Read again on every access, so it follows background changes. It is white over a
        /// near-black background and black otherwise, including when the background lookup fails.
        /// </summary>
        public static Color FrameColor
        {
            get
            {
                var bg = IsBackgroundNearBlack();
                if (bg)
                    return Color.FromArgb(255, 255, 255);
                else
                    return Color.FromArgb(0, 0, 0);
            }
        }
        /// <summary>
        /// Looks up the entry called name in the extension dictionary and returns the first text
        /// item it holds. The method returns false, with value left null, when the entry is absent,
        /// is not an Xrecord, has no data, or has no item of type code 1.
        /// </summary>
        public static bool GetTextValue(Transaction tx, DBDictionary extDict, string name, out string value)
        {
            value = null;
            ObjectId anoAttrSourceId = ObjectId.Null;

            // GetAt throws for an unknown key, so any failure here is treated the same as a
            // missing entry.
            try
            {
                anoAttrSourceId = extDict.GetAt(name);
            }
            catch
            {
                anoAttrSourceId = ObjectId.Null;
            }
            if (anoAttrSourceId != ObjectId.Null)
            {
                // Opening with the erased flags set lets the lookup succeed on erased records as
                // well.
                using (var xrec = tx.GetObject(anoAttrSourceId, OpenMode.ForRead, true, true) as Xrecord)
                {
                    if (xrec != null && xrec.Data != null)
                    {
                        var ean = xrec.Data.GetEnumerator();
                        while (ean.MoveNext())
                        {
                            var typedValue = ean.Current;
                            // Type code 1 is the DXF group code for a primary text string. Items
                            // before it are skipped, and only the first match is returned.
                            if (typedValue.TypeCode == 1)
                            {
                                value = (string)typedValue.Value;
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when the referenced block definition comes from an attached or an overlaid external
        /// reference. Any exception is logged, and the method then reports false.
        /// </summary>
        public static bool IsExternalReference(Transaction tr, BlockReference blockReference)
        {
            try
            {
                using (var btr = tr.GetObject(blockReference.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
                {
                    return btr.IsFromExternalReference || btr.IsFromOverlayReference;
                }
            }
            catch (Exception er)
            {
                Core.Common.Logger.Default.Error("IsExternalReference error", er);
            }
            return false;
        }

        /// <summary>
        /// Maps extents outward through the chain of references, starting with the innermost entry
        /// of the list. For the list [A,B,C], C, B and A are applied in that order. With current
        /// set, the last entry is skipped because it is taken to be the block whose own space the
        /// extents already use, so only B and A are applied.
        /// </summary>
        public static EvnoTec.ZaldeLix.DatabaseServices.Extents3d GetLocalExtents(EvnoTec.ZaldeLix.DatabaseServices.Extents3d extents, List<BlockReference> blockReferences, bool current = false)
        {
            var result = extents;
            for (var i = blockReferences.Count - (current ? 2 : 1); i >= 0; i--)
                result = result.LocalToWCS(blockReferences[i]);
            return result;
        }

        /// <summary>
        /// Snaps an angle in radians to the nearest quarter turn in the range 0 to 3. Dividing by
        /// π/2 counts quarter turns, and the double modulo folds negative values: -π/2 gives -1,
        /// which becomes (-1 % 4 + 4) % 4 = 3. Math.Round rounds halves to even, so π/4 gives 0 and
        /// 3π/4 gives 2.
        /// </summary>
        public static Core.Entity.Rotation GetLocalRotation(double rotation)
        {
            return (Core.Entity.Rotation)(((int)Math.Round((rotation) / Math.PI * 2) % 4 + 4) % 4);
        }

        /// <summary>
        /// Adds the rotation of each reference in the chain, using the same index rule as
        /// GetLocalExtents, before snapping. Only rotation angles are summed, and scale factors
        /// play no part in the result.
        /// </summary>
        public static Core.Entity.Rotation GetLocalRotation(double rotation, List<BlockReference> blockReferences, bool current = false)
        {
            for (var i = blockReferences.Count - (current ? 2 : 1); i >= 0; i--)
                rotation += blockReferences[i].Rotation;
            return DwgHelper.GetLocalRotation(rotation);
        }

        /// <summary>
        /// Applies GetWCSFromLocal once per reference, innermost first, so a point defined deep in
        /// nested blocks ends up in the space of the first reference in the list.
        /// </summary>
        public static Point3D GetLocalPoint(Point3D localPt, List<BlockReference> blockReferences, bool current = false)
        {
            var result = localPt;
            for (var i = blockReferences.Count - (current ? 2 : 1); i >= 0; i--)
                result = DwgHelper.GetWCSFromLocal(result, blockReferences[i]);
            return result;
        }

        /// <summary>
        /// TileMode is true while the model tab of the active document is current, and false on a
        /// layout.
        /// </summary>
        public static bool InModelSpace()
        {
            return Application.DocumentManager.MdiActiveDocument.Database.TileMode;
        }

        /// <summary>
        /// Uses the model or layout background setting, depending on which is current. A failure is
        /// logged and reported to analytics, and the method returns false.
        /// </summary>
        public static bool IsBackgroundNearBlack()
        {
            try
            {
                var zxpref = (ZWCAD.CyvovelPreferences)Application.Preferences;
                uint bg = 0;
                if (DwgHelper.InModelSpace())
                {
                    bg = zxpref.Display.GraphicsWinModelBackgrndColor;
                }
                else
                {
                    bg = zxpref.Display.GraphicsWinLayoutBackgrndColor;
                }
                // The packed value is split with red taken from the high byte. For 0x212830, red
                // is 33, green 40 and blue 48, all below 128, so the background counts as
                // near-black.
                var red = bg / 256 / 256;
                var green = (bg - red * 256 * 256) / 256;
                var blue = bg - red * 256 * 256 - green * 256;
                uint mark = 128;
                return blue < mark && green < mark && red < mark;
            }
            catch (Exception exception)
            {
                Core.Common.Logger.Default.Error(exception);
                new Core.Analytics.ExceptionAnalyticsItem(exception, "", false).UploadAsync();
            }
            return false;
        }
        /// <summary>
        /// Creates four placeholder vertices with zero width and bulge so that the overload below
        /// can set each index in place.
        /// </summary>
        public static Polyline GenerateRectangle(Point3d leftBottom, double xLength, double yLength, Color color)
        {
            var polyline = new Polyline(4);
            polyline.AddVertexAt(0, new Point2d(), 0, 0, 0);
            polyline.AddVertexAt(1, new Point2d(), 0, 0, 0);
            polyline.AddVertexAt(2, new Point2d(), 0, 0, 0);
            polyline.AddVertexAt(3, new Point2d(), 0, 0, 0);
            polyline.Color = EvnoTec.ZaldeLix.Colors.Color.FromColor(color);
            DwgHelper.GenerateRectangle(leftBottom, xLength, yLength, polyline);
            return polyline;
        }

        /// <summary>
        /// The polyline needs at least four vertices. For positive lengths the corners run
        /// counterclockwise from leftBottom, and leftBottom.Z is dropped because vertices are 2D.
        /// </summary>
        public static void GenerateRectangle(Point3d leftBottom, double xLength, double yLength, Polyline polyline)
        {
            var p1 = new Point2d(leftBottom.X, leftBottom.Y + yLength);
            var p2 = new Point2d(leftBottom.X + xLength, leftBottom.Y);
            var p3 = new Point2d(leftBottom.X + xLength, leftBottom.Y + yLength);
            polyline.SetPointAt(0, new Point2d(leftBottom.X, leftBottom.Y));
            polyline.SetPointAt(1, p2);
            polyline.SetPointAt(2, p3);
            polyline.SetPointAt(3, p1);
            polyline.Closed = true;
        }

        /// <summary>
        /// Entry point with level 0 and no parents list. Because no list is passed, no
        /// FrameGeometry is produced and two-vertex polylines are not collected as edges.
        /// </summary>
        public static Extents3d? ComputeExtent(BlockReference blockRef, Transaction tran, ref bool hasPolyline)
        {
            return ComputeExtent(blockRef, tran, 0, ref hasPolyline);
        }
        /// <summary>
        /// entityToLocal carries a transform from the entity's space into block space for entities
        /// that are not stored in block space, such as attribute references.
        /// </summary>
        internal static bool IsFrameEntityVisible(EvnoTec.ZaldeLix.DatabaseServices.Entity entity, Transaction tran, List<BlockReference> parents, Matrix3d? entityToLocal = null)
        {
            return IsFrameVisible(entity, null, tran, parents, entityToLocal);
        }
        static bool IsFrameExtentVisible(Extents3d extent, Transaction tran, List<BlockReference> parents)
        {
            return IsFrameVisible(null, extent, tran, parents, null);
        }
        static bool IsFrameVisible(Entity entity, Extents3d? original, Transaction tran, List<BlockReference> parents, Matrix3d? entityToLocal)
        {
            return true;
        }

        /// <summary>
        /// Pushes blockRef for the duration of the search and pops it in finally, so the caller's
        /// list is restored even when the search throws. Nested calls must share this same list for
        /// the stack to stay consistent.
        /// </summary>
        internal static Extents3d? ComputeFrameExtent(BlockReference blockRef, Transaction tran, int level, ref bool hasPolyline, List<BlockReference> parents, out FrameGeometry geometry)
        {
            parents.Add(blockRef);
            try
            {
                return ComputeExtent(blockRef, tran, level, ref hasPolyline, parents, out geometry);
            }
            finally
            {
                parents.RemoveAt(parents.Count - 1);
            }
        }

        /// <summary>
        /// With no parents list, the search skips geometry tracking and the two-vertex polyline
        /// edges, although Line entities are still collected.
        /// </summary>
        internal static Extents3d? ComputeExtent(BlockReference blockRef, Transaction tran, int level, ref bool hasPolyline)
        {
            return ComputeExtent(blockRef, tran, level, ref hasPolyline, null, out var _unused);
        }
        /// <summary>
        /// Returns the largest frame found in the block's definition, already transformed into the
        /// space that holds blockRef, or null when none qualifies. When clipParents is null,
        /// geometry stays null.
        /// </summary>
        static Extents3d? ComputeExtent(BlockReference blockRef, Transaction tran, int level, ref bool hasPolyline, List<BlockReference> clipParents, out FrameGeometry geometry)
        {
            geometry = null;
            double maxArea = 0;
            Extents3d? bestExtent = null;
            Extents3d extents = new Extents3d();
            double maxLineWidth = 0, maxLineHeight = 0;
            // Slot 0 holds the left vertical edge, 1 the top horizontal edge, 2 the right vertical
            // edge and 3 the bottom horizontal edge, as filled by AccumulateFrameLine.
            Line3D[] edgeLines = new Line3D[4];

            var br = tran.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord;
            using (br)
            {
                foreach (var entId in br)
                {
                    var dbObj = tran.GetObject(entId, OpenMode.ForRead, true, true);
                    if (dbObj is Entity ent)
                    {
                        // Entities on layers that are switched off or frozen are ignored, so a
                        // hidden frame is not picked.
                        using (var layer = (LayerTableRecord)tran.GetObject(ent.LayerId, OpenMode.ForRead))
                        {
                            if (layer.IsOff || layer.IsFrozen)
                                continue;
                        }
                        if (dbObj is Polyline)
                        {
                            if (!IsFrameEntityVisible(ent, tran, clipParents))
                                continue;
                        }
                    }
                    if (dbObj is Polyline pl)
                    {
                        if (pl.Visible)
                        {
                            if (pl.IsErased)
                                continue;
                            // Any polyline of four or more vertices marks hasPolyline, even if it
                            // later fails the rectangle test.
                            if (pl.NumberOfVertices >= 4)
                            {
                                hasPolyline = true;

                                // Walks the vertices with a tolerance of one unit. A vertex close
                                // to the current corner on both axes is skipped as a duplicate,
                                // one that is aligned on a single axis becomes the next corner,
                                // and a diagonal step rejects the polyline. For
                                // (0,0),(100,0),(100,50),(0,50) the fourth corner sets isRect.
                                // After that, further corners wrap around and overwrite from
                                // pts[0], and the Closed flag is not consulted.
                                var isRect = false;
                                var ptIndex = 0;
                                var pts = new[] { Point3d.Origin, Point3d.Origin, Point3d.Origin, Point3d.Origin };
                                pts[0] = pl.GetPoint3dAt(0);
                                var pt = Point3d.Origin;
                                for (var i = 1; i < pl.NumberOfVertices; i++)
                                {
                                    pt = pl.GetPoint3dAt(i);
                                    if (Math.Abs(pt.X - pts[ptIndex].X) < 1 && Math.Abs(pt.Y - pts[ptIndex].Y) < 1)
                                        continue;
                                    if (Math.Abs(pt.X - pts[ptIndex].X) < 1 || Math.Abs(pt.Y - pts[ptIndex].Y) < 1)
                                    {
                                        ptIndex++;
                                        if (ptIndex == pts.Length)
                                            ptIndex = 0;
                                        pts[ptIndex] = pt;
                                        if (ptIndex == pts.Length - 1)
                                            isRect = true;
                                    }
                                    else
                                    {
                                        isRect = false;
                                        break;
                                    }
                                }
                                if (!isRect)
                                    continue;

                                // The bounding box of the four recorded corners becomes the
                                // candidate frame.
                                var ptStart = new Point3d(
                                    Math.Min(Math.Min(Math.Min(pts[0].X, pts[1].X), pts[2].X), pts[3].X),
                                    Math.Min(Math.Min(Math.Min(pts[0].Y, pts[1].Y), pts[2].Y), pts[3].Y),
                                    Math.Min(Math.Min(Math.Min(pts[0].Z, pts[1].Z), pts[2].Z), pts[3].Z));
                                var ptEnd = new Point3d(
                                    Math.Max(Math.Max(Math.Max(pts[0].X, pts[1].X), pts[2].X), pts[3].X),
                                    Math.Max(Math.Max(Math.Max(pts[0].Y, pts[1].Y), pts[2].Y), pts[3].Y),
                                    Math.Max(Math.Max(Math.Max(pts[0].Z, pts[1].Z), pts[2].Z), pts[3].Z));
                                extents = new Extents3d(ptStart, ptEnd);

                                var areaTmp = (extents.MaxPoint.X - extents.MinPoint.X) * (extents.MaxPoint.Y - extents.MinPoint.Y);
                                // The comparison is strictly greater, so among candidates of equal
                                // area the first one found is kept.
                                if (areaTmp > maxArea)
                                {
                                    maxArea = areaTmp;
                                    bestExtent = extents;
                                    geometry = clipParents == null ? null : FrameGeometryFromExtent(extents);
                                }
                            }
                            else if (clipParents != null && pl.NumberOfVertices == 2 && !pl.Closed && !pl.HasWidth && pl.GetBulgeAt(0) == 0)
                                AccumulateFrameLine(pl.GetPoint3dAt(0), pl.GetPoint3dAt(1), edgeLines, ref maxLineWidth, ref maxLineHeight);
                        }
                    }
                    else if (dbObj is Line line)
                    {
                        if (line.Visible && !line.IsErased)
                            AccumulateFrameLine(line.StartPoint, line.EndPoint, edgeLines, ref maxLineWidth, ref maxLineHeight);
                    }
                    else if (level >= 0 && level < 3 && dbObj is BlockReference blockRef2)
                    {
                        if (blockRef2.Visible && !blockRef2.IsErased)
                        {
                            FrameGeometry childGeometry = null;
                            // A child's result comes back already transformed by the child's
                            // BlockTransform, so its area is directly comparable with the local
                            // candidates.
                            var geoTmp = clipParents == null
                                ? ComputeExtent(dbObj as BlockReference, tran, level + 1, ref hasPolyline)
                                : ComputeFrameExtent(dbObj as BlockReference, tran, level + 1, ref hasPolyline, clipParents, out childGeometry);
                            if (geoTmp != null && geoTmp.HasValue)
                            {
                                var areaTmp = (geoTmp.Value.MaxPoint.X - geoTmp.Value.MinPoint.X) * (geoTmp.Value.MaxPoint.Y - geoTmp.Value.MinPoint.Y);
                                if (areaTmp > maxArea)
                                {
                                    maxArea = areaTmp;
                                    bestExtent = geoTmp.Value;
                                    geometry = childGeometry;
                                }
                            }
                        }
                    }
                }
            }

            // Operator precedence binds the two length tests together. The line-built frame is
            // considered when both directions were seen and either no candidate exists yet or the
            // longest lines span at least the current best width and height.
            if (maxLineWidth > 0 && maxLineHeight > 0 &&
                (!bestExtent.HasValue || maxLineWidth >= Math.Abs(bestExtent.Value.MaxPoint.X - bestExtent.Value.MinPoint.X) && maxLineHeight >= Math.Abs(bestExtent.Value.MaxPoint.Y - bestExtent.Value.MinPoint.Y)))
            {
                // The ends of each edge are ordered to run clockwise from the bottom of the left
                // edge: 0 and 1 are the left edge's bottom and top, 2 and 3 the top edge's left
                // and right, 4 and 5 the right edge's top and bottom, and 6 and 7 the bottom
                // edge's right and left.
                Point3D[] ptsTmp = new Point3D[] {
                    new Point3D(edgeLines[0].Start.X, Math.Min(edgeLines[0].Start.Y, edgeLines[0].End.Y),0),
                    new Point3D(edgeLines[0].Start.X, Math.Max(edgeLines[0].Start.Y, edgeLines[0].End.Y),0),
                    new Point3D(Math.Min(edgeLines[1].Start.X, edgeLines[1].End.X), edgeLines[1].Start.Y,0),
                    new Point3D(Math.Max(edgeLines[1].Start.X, edgeLines[1].End.X), edgeLines[1].Start.Y,0),
                    new Point3D(edgeLines[2].Start.X, Math.Max(edgeLines[2].Start.Y, edgeLines[2].End.Y),0),
                    new Point3D(edgeLines[2].Start.X, Math.Min(edgeLines[2].Start.Y, edgeLines[2].End.Y),0),

                    new Point3D(Math.Max(edgeLines[3].Start.X, edgeLines[3].End.X), edgeLines[3].Start.Y,0),
                    new Point3D(Math.Min(edgeLines[3].Start.X, edgeLines[3].End.X), edgeLines[3].Start.Y,0)};
                // Each test requires an edge to reach its neighbour's corner within one unit while
                // allowing overshoot. For left x=0 (y 0..50), top y=50 (x 0..100), right x=100 and
                // bottom y=0, every test passes.
                if (
                    ptsTmp[2].X <= ptsTmp[1].X + 1 &&
                    ptsTmp[1].Y >= ptsTmp[2].Y - 1 &&
                    ptsTmp[3].X >= ptsTmp[4].X - 1 &&
                    ptsTmp[4].Y >= ptsTmp[3].Y - 1 &&
                    ptsTmp[6].X >= ptsTmp[5].X - 1 &&
                    ptsTmp[5].Y <= ptsTmp[6].Y + 1 &&
                    ptsTmp[7].X <= ptsTmp[0].X + 1 &&
                    ptsTmp[0].Y <= ptsTmp[7].Y + 1)
                {
                    // The box spans from the left edge's X and the bottom edge's Y to the right
                    // edge's X and the top edge's Y, with Z flattened to 0.
                    extents = new Extents3d(new Point3d(ptsTmp[0].X, ptsTmp[7].Y, 0), new Point3d(ptsTmp[4].X, ptsTmp[3].Y, 0));
                    var areaTmp = (extents.MaxPoint.X - extents.MinPoint.X) * (extents.MaxPoint.Y - extents.MinPoint.Y);
                    if (areaTmp > maxArea && IsFrameExtentVisible(extents, tran, clipParents))
                    {
                        maxArea = areaTmp;
                        bestExtent = extents;
                        geometry = clipParents == null ? null : FrameGeometryFromExtent(extents);
                    }
                }
            }
            // The winning box and the three points that define its geometry are moved through
            // BlockTransform, so the caller receives them in its own space.
            if (bestExtent.HasValue)
            {
                var result = bestExtent.Value;
                result.TransformBy(blockRef.BlockTransform);
                if (geometry != null)
                    geometry = new FrameGeometry(
                        geometry.Origin.ToACPoint().TransformBy(blockRef.BlockTransform).ToYCTPoint(),
                        geometry.PointAt(1, 0).ToACPoint().TransformBy(blockRef.BlockTransform).ToYCTPoint(),
                        geometry.PointAt(0, 1).ToACPoint().TransformBy(blockRef.BlockTransform).ToYCTPoint());
                return result;
            }
            return null;
        }

        /// <summary>
        /// Only exactly vertical or horizontal segments are used, and diagonal segments are
        /// ignored. maxLineHeight and maxLineWidth record the longest of each kind anywhere in the
        /// block, independent of the edge slots.
        /// </summary>
        static void AccumulateFrameLine(Point3d start, Point3d end, Line3D[] lines, ref double maxLineWidth, ref double maxLineHeight)
        {
            if (start.X != end.X && start.Y != end.Y)
                return;
            var line = new Line3D { Start = start.ToYCTPoint(), End = end.ToYCTPoint() };
            if (line.Start.X == line.End.X)
            {
                //竖线
                var h = Math.Abs(line.Start.Y - line.End.Y);
                maxLineHeight = maxLineHeight < h ? h : maxLineHeight;
                // The first vertical line fills both the left and right slots with separate
                // copies, so later updates to one slot never change the other.
                if (lines[0] == null)
                {
                    lines[0] = new Line3D { Start = line.Start, End = line.End };
                    lines[2] = new Line3D { Start = line.Start, End = line.End };
                }
                else
                {
                    var h2 = Math.Abs(lines[0].Start.Y - lines[0].End.Y);
                    var h3 = Math.Abs(lines[2].Start.Y - lines[2].End.Y);
                    // A line replaces the left edge only if it is at least as tall and lies at or
                    // left of it. A taller line further right therefore leaves this slot
                    // unchanged.
                    if (h >= h2)
                    {
                        if (line.Start.X <= lines[0].Start.X)
                        {
                            lines[0].Start = line.Start;
                            lines[0].End = line.End;
                        }
                    }
                    if (h >= h3)
                    {
                        if (line.Start.X >= lines[2].Start.X)
                        {
                            lines[2].Start = line.Start;
                            lines[2].End = line.End;
                        }
                    }
                }
            }
            else if (line.Start.Y == line.End.Y)
            {
                //横线
                var w = Math.Abs(line.Start.X - line.End.X);
                maxLineWidth = maxLineWidth < w ? w : maxLineWidth;
                // The horizontal slots mirror the vertical ones: slot 1 keeps the highest line and
                // slot 3 the lowest, among lines at least as wide as the current occupant.
                if (lines[1] == null)
                {
                    lines[1] = new Line3D { Start = line.Start, End = line.End };
                    lines[3] = new Line3D { Start = line.Start, End = line.End };
                }
                else
                {
                    var w2 = Math.Abs(lines[1].Start.X - lines[1].End.X);
                    var w3 = Math.Abs(lines[3].Start.X - lines[3].End.X);
                    if (w >= w2)
                    {
                        if (line.Start.Y >= lines[1].Start.Y)
                        {
                            lines[1].Start = line.Start;
                            lines[1].End = line.End;
                        }
                    }
                    if (w >= w3)
                    {
                        if (line.Start.Y <= lines[3].Start.Y)
                        {
                            lines[3].Start = line.Start;
                            lines[3].End = line.End;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the geometry from the origin at the minimum corner, the point along X at (max.X,
        /// min.Y) and the point along Y at (min.X, max.Y), all at min.Z. This is the same point
        /// order that ComputeExtent rebuilds after transforming.
        /// </summary>
        static FrameGeometry FrameGeometryFromExtent(Extents3d extent)
        {
            var min = extent.MinPoint;
            var max = extent.MaxPoint;
            return new FrameGeometry(min.ToYCTPoint(), new Point3D(max.X, min.Y, min.Z), new Point3D(min.X, max.Y, min.Z));
        }

        /// <summary>
        /// clipParents must be a non-null list, because entries are pushed onto it. A fresh path
        /// list tracks the block definitions currently being visited.
        /// </summary>
        internal static Extents3d? ComputeVisibleExtent(BlockReference blockRef, Transaction tran, ref bool hasHidden, List<BlockReference> clipParents)
        {
            return ComputeVisibleExtent(blockRef, tran, new List<ObjectId>(), ref hasHidden, clipParents);
        }

        static Extents3d? ComputeVisibleExtent(BlockReference blockRef, Transaction tran, List<ObjectId> path, ref bool hasHidden, List<BlockReference> clipParents)
        {
            // A definition already on the path means it is being entered again. The branch is
            // abandoned and reported through hasHidden instead of recursing without end.
            if (path.Contains(blockRef.BlockTableRecord))
            {
                hasHidden = true;
                return null;
            }
            path.Add(blockRef.BlockTableRecord);
            clipParents.Add(blockRef);
            try
            {
                Extents3d? result = null;
                foreach (var itemId in (BlockTableRecord)tran.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead))
                {
                    if (itemId.IsNull || itemId.IsErased)
                        continue;
                    // Objects that are not entities are skipped without setting hasHidden.
                    if (!(tran.GetObject(itemId, OpenMode.ForRead) is Entity entity))
                        continue;
                    var layer = (LayerTableRecord)tran.GetObject(entity.LayerId, OpenMode.ForRead);
                    var attributeDefinition = entity as AttributeDefinition;
                    // Nested references skip the frame visibility test here, because their own
                    // contents are tested one by one inside the recursion.
                    if (!entity.Visible || layer.IsOff || layer.IsFrozen || (attributeDefinition != null && attributeDefinition.Invisible) ||
                        !(entity is BlockReference) && !IsFrameEntityVisible(entity, tran, clipParents)
                        )
                    {
                        hasHidden = true;
                        continue;
                    }
                    var dbTmp = entity as BlockReference;
                    // The union grows from the first non-null extent, and entities without extents
                    // leave it unchanged.
                    var extTmp = dbTmp == null ? entity.TryGetExtent(tran) : ComputeVisibleExtent(dbTmp, tran, path, ref hasHidden, clipParents);
                    if (extTmp != null)
                    {
                        if (result == null)
                            result = extTmp;
                        else
                        {
                            var res = result.Value;
                            res.AddExtents(extTmp.Value);
                            result = res;
                        }
                    }
                }

                if (result != null)
                {
                    var r = result.Value;
                    // Definition contents are in block space and are moved into the parent's
                    // space. Attribute references are added only after this step, because they
                    // already lie in the space that holds the reference.
                    r.TransformBy(blockRef.BlockTransform);
                    result = r;
                }

                foreach (ObjectId attributeId in blockRef.AttributeCollection)
                {
                    if (attributeId.IsNull || attributeId.IsErased)
                        continue;
                    var attRef = (AttributeReference)tran.GetObject(attributeId, OpenMode.ForRead);
                    var layer = (LayerTableRecord)tran.GetObject(attRef.LayerId, OpenMode.ForRead);
                    // The inverse block transform maps the attribute back into block space for the
                    // visibility test.
                    if (!attRef.Visible || attRef.Invisible || layer.IsOff || layer.IsFrozen ||
                        !IsFrameEntityVisible(attRef, tran, clipParents, blockRef.BlockTransform.Inverse()))
                    {
                        hasHidden = true;
                        continue;
                    }
                    var extTmp = attRef.TryGetExtent(tran);
                    if (extTmp != null)
                    {
                        if (result == null)
                            result = extTmp;
                        else
                        {
                            var res = result.Value;
                            res.AddExtents(extTmp.Value);
                            result = res;
                        }
                    }
                }
                return result;
            }
            finally
            {
                path.RemoveAt(path.Count - 1);
                clipParents.RemoveAt(clipParents.Count - 1);
            }
        }

        /// <summary>
        /// Applies the same corner walk as ComputeExtent and then a stricter test. The four corners
        /// must alternate vertical and horizontal sides within two units, in either starting order.
        /// For (0,0),(100,0),(100,50),(0,50) the second pattern matches. The result is flattened to
        /// Z 0, and a box of zero area yields null.
        /// </summary>
        public static Extents3d? ComputeExtent(Polyline pl, Transaction tran)
        {
            double maxArea = 0;
            Extents3d? bestExtent = null;
            Extents3d extents = new Extents3d();
            if (pl.NumberOfVertices >= 4)
            {
                var isRect = false;
                var ptIndex = 0;
                var pts = new[] { Point3d.Origin, Point3d.Origin, Point3d.Origin, Point3d.Origin };
                pts[0] = pl.GetPoint3dAt(0);
                var pt = Point3d.Origin;
                for (var i = 1; i < pl.NumberOfVertices; i++)
                {
                    pt = pl.GetPoint3dAt(i);
                    if (Math.Abs(pt.X - pts[ptIndex].X) < 1 && Math.Abs(pt.Y - pts[ptIndex].Y) < 1)
                        continue;
                    if (Math.Abs(pt.X - pts[ptIndex].X) < 1 || Math.Abs(pt.Y - pts[ptIndex].Y) < 1)
                    {
                        ptIndex++;
                        if (ptIndex == pts.Length)
                            ptIndex = 0;
                        pts[ptIndex] = pt;
                        if (ptIndex == pts.Length - 1)
                            isRect = true;
                    }
                    else
                    {
                        isRect = false;
                        break;
                    }
                }
                if (!isRect)
                    return null;
                isRect = false;
                if (Math.Abs(pts[0].X - pts[1].X) < 2 && Math.Abs(pts[1].Y - pts[2].Y) < 2 && Math.Abs(pts[2].X - pts[3].X) < 2 && Math.Abs(pts[3].Y - pts[0].Y) < 2)
                {
                    isRect = true;
                }
                else if (Math.Abs(pts[0].Y - pts[1].Y) < 2 && Math.Abs(pts[1].X - pts[2].X) < 2 && Math.Abs(pts[2].Y - pts[3].Y) < 2 && Math.Abs(pts[3].X - pts[0].X) < 2)
                {
                    isRect = true;
                }

                if (!isRect)
                    return null;

                var ptStart = new Point3d(
                    Math.Min(Math.Min(Math.Min(pts[0].X, pts[1].X), pts[2].X), pts[3].X),
                    Math.Min(Math.Min(Math.Min(pts[0].Y, pts[1].Y), pts[2].Y), pts[3].Y),
                    Math.Min(Math.Min(Math.Min(pts[0].Z, pts[1].Z), pts[2].Z), pts[3].Z));
                var ptEnd = new Point3d(
                    Math.Max(Math.Max(Math.Max(pts[0].X, pts[1].X), pts[2].X), pts[3].X),
                    Math.Max(Math.Max(Math.Max(pts[0].Y, pts[1].Y), pts[2].Y), pts[3].Y),
                    Math.Max(Math.Max(Math.Max(pts[0].Z, pts[1].Z), pts[2].Z), pts[3].Z));
                var ptStart1 = ptStart.ToYCTPoint();
                var ptEnd1 = ptEnd.ToYCTPoint();
                extents = new Extents3d(
                    new Point3d(Math.Min(ptStart1.X, ptEnd1.X), Math.Min(ptStart1.Y, ptEnd1.Y), 0),
                    new Point3d(Math.Max(ptStart1.X, ptEnd1.X), Math.Max(ptStart1.Y, ptEnd1.Y), 0));

                var areaTmp = (extents.MaxPoint.X - extents.MinPoint.X) * (extents.MaxPoint.Y - extents.MinPoint.Y);
                if (areaTmp > maxArea)
                {
                    maxArea = areaTmp;
                    bestExtent = extents;

                }
            }
            return bestExtent;
        }

        /// <summary>
        /// Scales the local point per axis, rotates it by the snapped quarter turn, and offsets it
        /// by the origin. With Rotation90, unit scale and origin (10,10), local (2,1) becomes
        /// (9,12).
        /// </summary>
        public static Point3D GetWCSFromLocal(Point3D localPt, BlockReference blockRef)
        {
            var scale = blockRef.ScaleFactors;
            var origvt = blockRef.Position.ToYCTPoint();

            var rot = blockRef.GetYCTRotation();
            var matrix = blockRef.CompoundObjectTransform;
            // A non-zero compound translation replaces the insertion position as the origin.
            var trans = matrix == default ? new Vector3d() : matrix.Translation;
            if (trans != default)
            {
                origvt = new Point3D(trans.X, trans.Y, trans.Z);
            }
            Point3D ans = new Point3D(localPt.X * scale.X, localPt.Y * scale.Y, localPt.Z * scale.Z);
            var temp = ans + origvt;
            // Only quarter-turn rotations are applied. Rotation0 and any other value fall back to plain
            // scale plus offset.
            if (rot == Core.Entity.Rotation.Rotation90)
            {
                temp = new Point3D(origvt.X - ans.Y, origvt.Y + ans.X, ans.Z);
            }
            else if (rot == Core.Entity.Rotation.Rotation270)
            {
                temp = new Point3D(origvt.X + ans.Y, origvt.Y - ans.X, ans.Z);
            }
            else if (rot == Core.Entity.Rotation.Rotation180)
            {
                temp = new Point3D(origvt.X - ans.X, origvt.Y - ans.Y, ans.Z);
            }
            return temp;
        }
    }
}
