/*
 * Static helpers for GrxCAD drawings. They escape layer names, pick a frame colour from the editor
 * background, read xrecord text, and map points, rotations and extents through a list of nested
 * block references. Most of the code searches a block definition for its frame. The search keeps
 * the largest-area axis-aligned rectangle found among polylines, box-shaped sets of straight
 * lines, and nested block references up to a fixed depth. The result is then moved into the
 * owner's space with the block transform. ComputeVisibleExtent instead unions every visible entity
 * and attribute. The parents and clipParents lists act as a shared stack: each recursive step
 * appends the current reference and removes it in a finally block, so index 0 is the outermost
 * reference.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GrxCAD.ApplicationServices;
using GrxCAD.Interop.Common;
using GrxCAD.DatabaseServices;
using GrxCAD.DatabaseServices.TemplateDescriptors;
using GrxCAD.EditorInput;
using GrxCAD.Geometry;
using GrxCAD.Runtime;
using GrxCAD.Colors;
using GrxCAD.Interop;
using Welnolia.Tormetro.Core.Entity;
using ErrorStatus = GrxCAD.Runtime.ErrorStatus;
using Exception = System.Exception;
using Welnolia.Tormetro.Core.Geometry;
using Polyline = GrxCAD.DatabaseServices.Polyline;
using Color = System.Drawing.Color;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Analytics;

namespace Welnolia.Tormetro.Operation
{
    static class DwgHelper
    {
        /// <summary>
        /// Puts a backquote before every character found in the set `#@.*?~[],- and copies all
        /// other characters unchanged. Null or empty input is returned as is. Example: "A.B*"
        /// becomes "A`.B`*", and a backquote becomes two backquotes.
        /// </summary>
        internal static string EscapeLayerName(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return layerName;
            }

            var result = new StringBuilder(layerName.Length);
            foreach (char c in layerName)
            {
                if ("`#@.*?~[],-".IndexOf(c) >= 0)
                {
                    result.Append('`');
                }
                result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Builds a matrix that sends world axes to the frame's axes. A point (x, y, 0) lands at
        /// origin + x·xAxis + y·yAxis. Each axis is the offset from the origin to PointAt(1,0) or
        /// PointAt(0,1), divided by Width or Height. Example: origin (10,20,0), PointAt(1,0) =
        /// (110,20,0) and Width 100 give xAxis (1,0,0), so x = 100 maps onto that corner.
        /// </summary>
        internal static Matrix3d FrameToWorld(FrameGeometry geometry)
        {
            var origin = GeometryConverter.ToACPoint(geometry.Origin);
            var xPoint = GeometryConverter.ToACPoint(geometry.PointAt(1, 0));
            var yPoint = GeometryConverter.ToACPoint(geometry.PointAt(0, 1));
            var xAxis = new Vector3d((xPoint.X - origin.X) / geometry.Width, (xPoint.Y - origin.Y) / geometry.Width, (xPoint.Z - origin.Z) / geometry.Width);
            var yAxis = new Vector3d((yPoint.X - origin.X) / geometry.Height, (yPoint.Y - origin.Y) / geometry.Height, (yPoint.Z - origin.Z) / geometry.Height);
            // The Z axis is the cross product of the two derived axes, so it is perpendicular to
            // the frame plane.
            return Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, origin, xAxis, yAxis, xAxis.CrossProduct(yAxis));
        }

        /// <summary>
        /// Picks white when the active model or layout background has all three channels below 128,
        /// and black otherwise. This includes the case where the background could not be read.
        /// </summary>
        public static Color FrameColor
        {
            get
            {
                if (IsBackgroundNearBlack()) return Color.FromArgb(255, 255, 255);
                else return Color.FromArgb(0, 0, 0);
            }
        }

        /// <summary>
        /// Looks up the named entry in an extension dictionary. If it is an Xrecord, copies the
        /// value of its first DxfCode.Text item into value and returns true. A missing entry, a
        /// non-Xrecord object or an Xrecord with no text item gives false with value left null.
        /// </summary>
        public static bool GetTextValue(Transaction tx, DBDictionary extDict, string name, out string value)
        {
            value = null;
            var dictionaryEntryId = ObjectId.Null;
            try
            {
                // GetAt throws when the key is absent. The catch turns that into ObjectId.Null, so
                // a missing key is handled like any other miss.
                dictionaryEntryId = extDict.GetAt(name);
            }
            catch
            {
                dictionaryEntryId = ObjectId.Null;
            }
            if (dictionaryEntryId != ObjectId.Null)
            {
                // Opens with openErased and forceOpenOnLockedLayer both true, so erased entries
                // and entries on locked layers are still read.
                using (var xrecord = tx.GetObject(dictionaryEntryId, OpenMode.ForRead, true, true) as Xrecord)
                {
                    if (xrecord != null && xrecord.Data != null)
                    {
                        var xrecordDataIterator = xrecord.Data.GetEnumerator();
                        while (xrecordDataIterator.MoveNext())
                        {
                            var typedValue = xrecordDataIterator.Current;
                            // Only the first text item is returned; later text items in the same
                            // record are ignored.
                            if ((int)typedValue.TypeCode == (int)DxfCode.Text)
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
        /// True when the referenced block definition comes from an attached or overlaid external
        /// drawing. Any exception, including a null cast result, is logged and reported as false.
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
            catch (Exception e)
            {
                Logger.Default.Error("IsExternalReference error", e);
            }
            return false;
        }
        /// <summary>
        /// Moves an extent outward through the chain of block references. It applies LocalToWCS for
        /// each reference from the end of the list back to index 0. With current set, the last
        /// entry is left out. Example: three references and current = false transform through
        /// indexes 2, 1, 0. An empty list returns the extent unchanged.
        /// </summary>
        public static Extents3d GetLocalExtents(Extents3d extents, List<BlockReference> blockReferences, bool current = false)
        {
            var result = extents;
            for (int j = blockReferences.Count - (current ? 2 : 1); j >= 0; j--)
            {
                result = GeometryConverter.LocalToWCS(result, blockReferences[j]);
            }
            return result;
        }

        /// <summary>
        /// Rounds an angle in radians to the nearest quarter turn and folds it into 0..3. The extra
        /// +4 and % 4 keep negative angles in range. Example: -π/2 gives -1, and (-1 % 4 + 4) % 4 =
        /// 3. An angle of 2π gives 4, which folds to 0.
        /// </summary>
        public static Rotation GetLocalRotation(double rotation)
        {
            return (Rotation)(((int)Math.Round(rotation / Math.PI * 2.0) % 4 + 4) % 4);
        }

        /// <summary>
        /// Adds the rotations of the references in the chain, walking from the end of the list to
        /// index 0 and skipping the last entry when current is set. The total is then snapped to a
        /// quarter turn by the overload above.
        /// </summary>
        public static Rotation GetLocalRotation(double rotation, List<BlockReference> blockReferences, bool current = false)
        {
            for (int i = blockReferences.Count - (current ? 2 : 1); i >= 0; i--)
            {
                rotation += blockReferences[i].Rotation;
            }
            return GetLocalRotation(rotation);
        }

        /// <summary>
        /// Maps a point outward through the reference chain with GetWCSFromLocal, in the same
        /// end-to-start order and with the same current rule as GetLocalExtents.
        /// </summary>
        public static Point3D GetLocalPoint(Point3D localPt, List<BlockReference> blockReferences, bool current = false)
        {
            var point = localPt;
            for (int i = blockReferences.Count - (current ? 2 : 1); i >= 0; i--)
            {
                point = GetWCSFromLocal(point, blockReferences[i]);
            }
            return point;
        }

        public static bool InModelSpace()
        {
            // TileMode is true while the model tab is active, which decides which background
            // colour preference applies.
            return GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.TileMode;
        }

        /// <summary>
        /// Reads the model or layout background colour and reports whether its red, green and blue
        /// parts are all below 128. On any exception it logs and uploads the error, then returns
        /// false.
        /// </summary>
        public static bool IsBackgroundNearBlack()
        {
            try
            {
                var pref = (GcadPreferences)GrxCAD.ApplicationServices.Application.Preferences;

                uint color = 0x0;

                if (InModelSpace())
                {
                    color = pref.Display.GraphicsWinModelBackgrndColor;
                }
                else
                {
                    color = pref.Display.GraphicsWinLayoutBackgrndColor;
                }

                // The colour is split as if blue sat in the third byte and red in the lowest byte.
                // Example: 0x00204060 gives B = 0x20, G = 0x40, R = 0x60, all below 128, so the
                // result is true.
                uint B = color / 256 / 256;
                var G = (color - B * 256 * 256) / 256;
                var R = color - B * 256 * 256 - G * 256;
                var halfColor = 128;
                return R < halfColor && G < halfColor && B < halfColor;
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            return false;
        }

        /// <summary>
        /// Creates a closed four-vertex polyline with the given System.Drawing colour converted to
        /// a CAD colour. The vertex positions are filled in by the overload below.
        /// </summary>
        public static Polyline GenerateRectangle(Point3d leftBottom, double xLength, double yLength, Color color)
        {
            var polyline = new Polyline(4);
            // Placeholder vertices are added first because the overload below only moves existing
            // vertices with SetPointAt and never adds any.
            polyline.AddVertexAt(0, new Point2d(), 0, 0, 0);
            polyline.AddVertexAt(1, new Point2d(), 0, 0, 0);
            polyline.AddVertexAt(2, new Point2d(), 0, 0, 0);
            polyline.AddVertexAt(3, new Point2d(), 0, 0, 0);
            polyline.Color = GrxCAD.Colors.Color.FromColor(color);
            GenerateRectangle(leftBottom, xLength, yLength, polyline);
            return polyline;
        }

        /// <summary>
        /// Rewrites the first four vertices of an existing polyline into an axis-aligned box.
        /// Order: bottom-left, bottom-right, top-right, top-left. Example: leftBottom (0,0),
        /// xLength 10, yLength 5 give (0,0), (10,0), (10,5), (0,5). The Z of leftBottom is not
        /// used, and the polyline needs at least four vertices.
        /// </summary>
        public static void GenerateRectangle(Point3d leftBottom, double xLength, double yLength, Polyline polyline)
        {
            var topLeft = new Point2d(leftBottom.X, leftBottom.Y + yLength);
            var bottomRight = new Point2d(leftBottom.X + xLength, leftBottom.Y);
            var topRight = new Point2d(leftBottom.X + xLength, leftBottom.Y + yLength);
            polyline.SetPointAt(0, new Point2d(leftBottom.X, leftBottom.Y));
            polyline.SetPointAt(1, bottomRight);
            polyline.SetPointAt(2, topRight);
            polyline.SetPointAt(3, topLeft);
            // Closing the polyline draws the fourth edge from top-left back to bottom-left without
            // a fifth vertex.
            polyline.Closed = true;
        }

        /// <summary>
        /// Entry point for the plain frame search. It starts at nesting level 0 and passes no
        /// parent list, so no FrameGeometry is produced.
        /// </summary>
        public static Extents3d? ComputeExtent(BlockReference blockRef, Transaction tran, ref bool hasPolyline)
        {
            return ComputeExtent(blockRef, tran, 0, ref hasPolyline);
        }

        internal static bool IsFrameEntityVisible(Entity entity, Transaction tran, List<BlockReference> parents, Matrix3d? entityToLocal = null)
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
        /// Frame search that also yields FrameGeometry. It appends blockRef to parents for the
        /// duration of the recursive search.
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
                // Removing the last entry in finally restores the caller's chain even when the
                // search throws, so the stack stays balanced across recursion.
                parents.RemoveAt(parents.Count - 1);
            }
        }

        /// <summary>
        /// Same search without a parent list. The geometry output is discarded.
        /// </summary>
        internal static Extents3d? ComputeExtent(BlockReference blockRef, Transaction tran, int level, ref bool hasPolyline)
        {
            FrameGeometry geometry;
            return ComputeExtent(blockRef, tran, level, ref hasPolyline, null, out geometry);
        }

        /// <summary>
        /// Scans the block definition of blockRef for the largest-area frame candidate and returns
        /// its extent in the owner's space, or null when none is found. Candidates are axis-aligned
        /// rectangular polylines, a box assembled from separate straight lines, and frames found
        /// inside nested block references. When clipParents is set, the FrameGeometry of the
        /// winning candidate is carried along.
        /// </summary>
        static Extents3d? ComputeExtent(BlockReference blockRef, Transaction tran, int level, ref bool hasPolyline, List<BlockReference> clipParents, out FrameGeometry geometry)
        {
            geometry = null;
            double areaSize = 0.0;
            Extents3d? result = null;
            var extent = new Extents3d();
            double maxLineWidth = 0.0;
            double maxLineHeight = 0.0;
            // Four slots filled by AccumulateFrameLine: 0 holds the leftmost long vertical line, 1
            // the highest horizontal, 2 the rightmost vertical and 3 the lowest horizontal.
            Line3D[] lines = new Line3D[4];
            using (BlockTableRecord btr = tran.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                foreach (ObjectId id in btr)
                {
                    DBObject ent = tran.GetObject(id, OpenMode.ForRead, true, true);
                    Entity entity = ent as Entity;
                    if (entity != null)
                    {
                        using (LayerTableRecord layer = (LayerTableRecord)tran.GetObject(entity.LayerId, OpenMode.ForRead))
                        {
                            // Entities on layers that are off or frozen are skipped entirely,
                            // whatever their type.
                            if (layer.IsOff || layer.IsFrozen)
                                continue;
                        }
                        //if frame, check if visible
                        if (ent is Polyline && !IsFrameEntityVisible(entity, tran, clipParents))
                        {
                            continue;
                        }
                    }
                    if (ent is Polyline)
                    {
                        Polyline pl = ent as Polyline;
                        if (pl.Visible && !pl.IsErased)
                        {
                            //Check if the pl is rectangle
                            if (pl.NumberOfVertices >= 4)
                            {
                                bool isRectangle = false;
                                //Check if is a rectangle
                                int index = 0;
                                // Holds up to four corners. Each corner is the point where the
                                // walk turns along the other axis.
                                var vertexes = new Point3d[4] { Point3d.Origin, Point3d.Origin, Point3d.Origin, Point3d.Origin };
                                vertexes[0] = pl.GetPoint3dAt(0);
                                Point3d wcsPoint = Point3d.Origin;
                                for (int i = 1; i < pl.NumberOfVertices; i++)
                                {
                                    wcsPoint = pl.GetPoint3dAt(i);

                                    //Check if the new point has the same x or y with the pre point
                                    if (Math.Abs(wcsPoint.X - vertexes[index].X) < 1.0 && Math.Abs(wcsPoint.Y - vertexes[index].Y) < 1.0)
                                    {
                                        continue;
                                    }
                                    else if (Math.Abs(wcsPoint.X - vertexes[index].X) < 1.0 || Math.Abs(wcsPoint.Y - vertexes[index].Y) < 1.0)
                                    {
                                        // A vertex within 1 unit on exactly one axis continues
                                        // along an axis-parallel edge and becomes the next corner.
                                        // The index wraps after the fourth corner, so a closing
                                        // vertex overwrites corner 0.
                                        index++;
                                        //Loop the vertexes array
                                        if (index == vertexes.Length)
                                        {
                                            index = 0;
                                        }
                                        vertexes[index] = wcsPoint;
                                        if (index == vertexes.Length - 1)
                                        {
                                            // Reaching the fourth corner marks the shape as a
                                            // rectangle. A later wrap keeps the flag because it is
                                            // only cleared on a diagonal edge.
                                            isRectangle = true;
                                        }
                                    }
                                    else
                                    {
                                        // Any vertex off both axes means a slanted edge, so the
                                        // polyline is rejected.
                                        isRectangle = false;
                                        break;
                                    }
                                }

                                //Get minwcs and maxwcs
                                if (isRectangle)
                                {
                                    // The extent is the box around the four corners. Example:
                                    // corners (0,0), (10,0), (10,5), (0,5) give min (0,0,0), max
                                    // (10,5,0) and area 50.
                                    Point3d minwcs = new Point3d(Math.Min(Math.Min(Math.Min(vertexes[0].X, vertexes[1].X), vertexes[2].X), vertexes[3].X),
                                         Math.Min(Math.Min(Math.Min(vertexes[0].Y, vertexes[1].Y), vertexes[2].Y), vertexes[3].Y),
                                         Math.Min(Math.Min(Math.Min(vertexes[0].Z, vertexes[1].Z), vertexes[2].Z), vertexes[3].Z));
                                    Point3d maxwcs = new Point3d(Math.Max(Math.Max(Math.Max(vertexes[0].X, vertexes[1].X), vertexes[2].X), vertexes[3].X),
                                         Math.Max(Math.Max(Math.Max(vertexes[0].Y, vertexes[1].Y), vertexes[2].Y), vertexes[3].Y),
                                         Math.Max(Math.Max(Math.Max(vertexes[0].Z, vertexes[1].Z), vertexes[2].Z), vertexes[3].Z));
                                    extent = new Extents3d(minwcs, maxwcs);
                                    double currentAreaSize = (extent.MaxPoint.X - extent.MinPoint.X) * (extent.MaxPoint.Y - extent.MinPoint.Y);
                                    // Strictly greater means that of two equal-area candidates the
                                    // one met first is kept.
                                    if (currentAreaSize > areaSize)
                                    {
                                        areaSize = currentAreaSize;
                                        result = extent;
                                        // Geometry is only built in the frame search that has a
                                        // parent list; the plain search leaves it null.
                                        geometry = clipParents == null ? null : FrameGeometryFromExtent(extent);
                                    }
                                }
                            }
                            else if (clipParents != null && pl.NumberOfVertices == 2 && !pl.Closed && !pl.HasWidth && pl.GetBulgeAt(0) == 0)
                            {
                                AccumulateFrameLine(pl.GetPoint3dAt(0), pl.GetPoint3dAt(1), lines, ref maxLineWidth, ref maxLineHeight);
                            }
                        }
                    }
                    else if (ent is Line)
                    {
                        Line l = ent as Line;
                        if (l.Visible && !l.IsErased)
                        {
                            AccumulateFrameLine(l.StartPoint, l.EndPoint, lines, ref maxLineWidth, ref maxLineHeight);
                        }
                    }
                    else if (level >= 0 && level < 3 && ent is BlockReference)
                    {
                        BlockReference br = ent as BlockReference;
                        if (br.Visible && !br.IsErased)
                        {
                            Extents3d? brExtent;
                            FrameGeometry brGeometry = null;
                            // The recursive call returns an extent already transformed by the
                            // child's BlockTransform. It can therefore be compared directly with
                            // candidates found in this definition.
                            brExtent = clipParents == null ? ComputeExtent(ent as BlockReference, tran, level + 1, ref hasPolyline) : ComputeFrameExtent(ent as BlockReference, tran, level + 1, ref hasPolyline, clipParents, out brGeometry);
                            if (brExtent != null && brExtent.HasValue)
                            {
                                double currentAreaSize = (brExtent.Value.MaxPoint.X - brExtent.Value.MinPoint.X) * (brExtent.Value.MaxPoint.Y - brExtent.Value.MinPoint.Y);
                                if (currentAreaSize > areaSize)
                                {
                                    areaSize = currentAreaSize;
                                    result = brExtent.Value;
                                    geometry = brGeometry;
                                }
                            }
                        }
                    }
                }
            }

            // Tries to assemble a frame from loose lines when both a vertical and a horizontal
            // line were seen. This is only done when no rectangle was found, or when the longest
            // lines span at least the width and height of the current best candidate.
            if (maxLineWidth > 0 && maxLineHeight > 0)
            {
                if (!result.HasValue || (maxLineWidth >= Math.Abs(result.Value.MaxPoint.X - result.Value.MinPoint.X) && maxLineHeight >= Math.Abs(result.Value.MaxPoint.Y - result.Value.MinPoint.Y)))
                {
                    // The eight points are the ends of the four slot lines, taken in order: left
                    // bottom and top, upper-line left and right ends, right top and bottom,
                    // lower-line right and left ends.
                    Point3D[] linesPoints = new Point3D[] { new Point3D(lines[0].Start.X, Math.Min(lines[0].Start.Y, lines[0].End.Y), 0), new Point3D(lines[0].Start.X, Math.Max(lines[0].Start.Y, lines[0].End.Y), 0),
                        new Point3D(Math.Min(lines[1].Start.X, lines[1].End.X), lines[1].Start.Y, 0), new Point3D(Math.Max(lines[1].Start.X, lines[1].End.X), lines[1].Start.Y, 0),
                        new Point3D(lines[2].Start.X, Math.Max(lines[2].Start.Y, lines[2].End.Y), 0), new Point3D(lines[2].Start.X, Math.Min(lines[2].Start.Y, lines[2].End.Y), 0),
                        new Point3D(Math.Max(lines[3].Start.X, lines[3].End.X), lines[3].Start.Y, 0), new Point3D(Math.Min(lines[3].Start.X, lines[3].End.X), lines[3].Start.Y, 0)};
                    // Checks that each pair of neighbouring lines meets within 1 unit at its
                    // corner. Example: left x = 0 over y 0..50, top y = 50 over x 0..100, right x
                    // = 100 over y 0..50 and bottom y = 0 over x 0..100 pass, giving an extent
                    // from (0,0) to (100,50).
                    if (linesPoints[2].X <= linesPoints[1].X + 1 && linesPoints[1].Y >= linesPoints[2].Y - 1 &&
                        linesPoints[3].X >= linesPoints[4].X - 1 && linesPoints[4].Y >= linesPoints[3].Y - 1 &&
                        linesPoints[6].X >= linesPoints[5].X - 1 && linesPoints[5].Y <= linesPoints[6].Y + 1 &&
                        linesPoints[7].X <= linesPoints[0].X + 1 && linesPoints[0].Y <= linesPoints[7].Y + 1)
                    {
                        // The box takes the left line's X, the lower line's Y, the right line's X
                        // and the upper line's Y, with Z set to 0.
                        extent = new Extents3d(new Point3d(linesPoints[0].X, linesPoints[7].Y, 0), new Point3d(linesPoints[4].X, linesPoints[3].Y, 0));
                        double currentAreaSize = (extent.MaxPoint.X - extent.MinPoint.X) * (extent.MaxPoint.Y - extent.MinPoint.Y);
                        if (currentAreaSize > areaSize && IsFrameExtentVisible(extent, tran, clipParents))
                        {
                            areaSize = currentAreaSize;
                            result = extent;
                            geometry = clipParents == null ? null : FrameGeometryFromExtent(extent);
                        }
                    }
                }
            }
            if (result.HasValue)
            {
                Extents3d tmpResult = result.Value;
                // Moves the winner from the block definition's coordinates into the coordinates
                // where blockRef is inserted.
                tmpResult.TransformBy(blockRef.BlockTransform);
                if (geometry != null)
                {
                    // The geometry is rebuilt from its origin and its two axis points, each passed
                    // through the same block transform, so it stays consistent with the
                    // transformed extent.
                    geometry = new FrameGeometry(GeometryConverter.ToYCTPoint(GeometryConverter.ToACPoint(geometry.Origin).TransformBy(blockRef.BlockTransform)),
                        GeometryConverter.ToYCTPoint(GeometryConverter.ToACPoint(geometry.PointAt(1, 0)).TransformBy(blockRef.BlockTransform)),
                        GeometryConverter.ToYCTPoint(GeometryConverter.ToACPoint(geometry.PointAt(0, 1)).TransformBy(blockRef.BlockTransform)));
                }
                return tmpResult;
            }
            return null;
        }

        /// <summary>
        /// Collects exactly horizontal or exactly vertical segments into the four frame slots and
        /// tracks the longest horizontal width and vertical height seen. No tolerance is applied
        /// here; any segment whose ends differ in both X and Y is ignored.
        /// </summary>
        static void AccumulateFrameLine(Point3d start, Point3d end, Line3D[] lines, ref double maxLineWidth, ref double maxLineHeight)
        {
            if (start.X != end.X && start.Y != end.Y)
            {
                return;
            }
            var line = new Line3D { Start = GeometryConverter.ToYCTPoint(start), End = GeometryConverter.ToYCTPoint(end) };
            // A segment whose ends share X is vertical. A zero-length segment also takes this
            // branch, with height 0.
            if (line.Start.X == line.End.X)
            {
                var lineHeight = Math.Abs(line.Start.Y - line.End.Y);
                maxLineHeight = maxLineHeight < lineHeight ? lineHeight : maxLineHeight;
                // The first vertical segment seeds both the left and the right slot, each with its
                // own Line3D.
                if (lines[0] == null)
                {
                    lines[0] = new Line3D { Start = line.Start, End = line.End };
                    lines[2] = new Line3D { Start = line.Start, End = line.End };
                }
                else
                {
                    var maxLeftLineHeight = Math.Abs(lines[0].Start.Y - lines[0].End.Y);
                    var maxRightLineHeight = Math.Abs(lines[2].Start.Y - lines[2].End.Y);
                    // A vertical segment replaces the left slot only if it is at least as long as
                    // the current left line and no further right. The right slot is replaced under
                    // the mirrored rule, so one segment can update both slots.
                    if (lineHeight >= maxLeftLineHeight && line.Start.X <= lines[0].Start.X)
                    {
                        lines[0].Start = line.Start;
                        lines[0].End = line.End;
                    }
                    if (lineHeight >= maxRightLineHeight && line.Start.X >= lines[2].Start.X)
                    {
                        lines[2].Start = line.Start;
                        lines[2].End = line.End;
                    }
                }
            }
            else if (line.Start.Y == line.End.Y)
            {
                var lineWidth = Math.Abs(line.Start.X - line.End.X);
                maxLineWidth = maxLineWidth < lineWidth ? lineWidth : maxLineWidth;
                if (lines[1] == null)
                {
                    lines[1] = new Line3D { Start = line.Start, End = line.End };
                    lines[3] = new Line3D { Start = line.Start, End = line.End };
                }
                else
                {
                    var maxBottomLineWidth = Math.Abs(lines[1].Start.X - lines[1].End.X);
                    var maxTopLineWidth = Math.Abs(lines[3].Start.X - lines[3].End.X);
                    // A horizontal segment replaces slot 1 if it is at least as long and not
                    // lower, and replaces slot 3 if it is at least as long and not higher.
                    if (lineWidth >= maxBottomLineWidth && line.Start.Y >= lines[1].Start.Y)
                    {
                        lines[1].Start = line.Start;
                        lines[1].End = line.End;
                    }
                    if (lineWidth >= maxTopLineWidth && line.Start.Y <= lines[3].Start.Y)
                    {
                        lines[3].Start = line.Start;
                        lines[3].End = line.End;
                    }
                }
            }
        }

        /// <summary>
        /// Turns an extent into FrameGeometry with the origin at the min corner, the X point at
        /// (max.X, min.Y) and the Y point at (min.X, max.Y), all at min.Z.
        /// </summary>
        static FrameGeometry FrameGeometryFromExtent(Extents3d extent)
        {
            var min = extent.MinPoint;
            var max = extent.MaxPoint;
            return new FrameGeometry(GeometryConverter.ToYCTPoint(min), new Point3D(max.X, min.Y, min.Z), new Point3D(min.X, max.Y, min.Z));
        }

        /// <summary>
        /// Unions the extents of everything visible in blockRef, including nested blocks and
        /// attributes, and sets hasHidden whenever something is skipped. clipParents must be a
        /// non-null list because the recursion appends to it.
        /// </summary>
        internal static Extents3d? ComputeVisibleExtent(BlockReference blockRef, Transaction tran, ref bool hasHidden, List<BlockReference> clipParents)
        {
            return ComputeVisibleExtent(blockRef, tran, new List<ObjectId>(), ref hasHidden, clipParents);
        }

        /// <summary>
        /// path holds the block definition ids currently being expanded and guards against a
        /// definition that contains itself.
        /// </summary>
        static Extents3d? ComputeVisibleExtent(BlockReference blockRef, Transaction tran, List<ObjectId> path, ref bool hasHidden, List<BlockReference> clipParents)
        {
            // A definition already on the path is not expanded again; it is reported as hidden
            // with no extent.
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
                BlockTableRecord btr = (BlockTableRecord)tran.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead);
                foreach (ObjectId id in btr)
                {
                    if (id.IsNull || id.IsErased)
                    {
                        continue;
                    }

                    Entity ent = tran.GetObject(id, OpenMode.ForRead) as Entity;
                    if (ent == null)
                    {
                        continue;
                    }

                    LayerTableRecord tableRecord = (LayerTableRecord)tran.GetObject(ent.LayerId, OpenMode.ForRead);
                    AttributeDefinition attr = ent as AttributeDefinition;
                    // Entities that are invisible, on an off or frozen layer, or invisible
                    // attribute definitions are skipped and flagged as hidden. Non-block entities
                    // also pass through the frame visibility check.
                    if (!ent.Visible || tableRecord.IsOff || tableRecord.IsFrozen || (attr != null && attr.Invisible)
                        || (!(ent is BlockReference) && !IsFrameEntityVisible(ent, tran, clipParents)))
                    {
                        hasHidden = true;
                        continue;
                    }
                    var child = ent as BlockReference;
                    // Plain entities give their own extent; a nested reference recurses with the
                    // same path and parent stack.
                    var tmpResult = child == null ? DBObjectExtension.TryGetExtent(ent, tran) : ComputeVisibleExtent(child, tran, path, ref hasHidden, clipParents);

                    if (tmpResult != null)
                    {
                        if (result == null)
                        {
                            // The first extent found starts the union; later ones widen it with
                            // AddExtents.
                            result = tmpResult;
                        }
                        else
                        {
                            Extents3d tmpExtent = result.Value;
                            tmpExtent.AddExtents(tmpResult.Value);
                            result = tmpExtent;
                        }
                    }
                }

                if (result != null)
                {
                    Extents3d tmp = result.Value;
                    // The union of the definition's contents is moved into the owner's space
                    // before attributes are added.
                    tmp.TransformBy(blockRef.BlockTransform);
                    result = tmp;
                }
                // Attribute references of this insert are merged after the transform, so their
                // extents are used unchanged.
                var attributes = blockRef.AttributeCollection;
                foreach (ObjectId id in attributes)
                {
                    if (id.IsNull || id.IsErased)
                    {
                        continue;
                    }

                    AttributeReference ent = (AttributeReference)tran.GetObject(id, OpenMode.ForRead);
                    LayerTableRecord tableRecord = (LayerTableRecord)tran.GetObject(ent.LayerId, OpenMode.ForRead);
                    // The inverse block transform is passed so the visibility check can relate the
                    // attribute to the block definition's coordinates.
                    if (!ent.Visible || ent.Invisible || tableRecord.IsOff || tableRecord.IsFrozen || !IsFrameEntityVisible(ent, tran, clipParents, blockRef.BlockTransform.Inverse()))
                    {
                        hasHidden = true;
                        continue;
                    }
                    var tmpResult = DBObjectExtension.TryGetExtent(ent, tran);

                    if (tmpResult != null)
                    {
                        if (result == null)
                        {
                            result = tmpResult;
                        }
                        else
                        {
                            Extents3d tmpExtent = result.Value;
                            tmpExtent.AddExtents(tmpResult.Value);
                            result = tmpExtent;
                        }
                    }
                }

                return result;
            }
            finally
            {
                // Both stacks are popped in finally so the path and the parent chain stay balanced
                // even if an object fails to open.
                path.RemoveAt(path.Count - 1);
                clipParents.RemoveAt(clipParents.Count - 1);
            }
        }

        /// <summary>
        /// Tests a single polyline and returns its box when it is an axis-aligned rectangle;
        /// otherwise it returns null. Fewer than four vertices also give null.
        /// </summary>
        public static Extents3d? ComputeExtent(Polyline pl, Transaction tran)
        {
            double areaSize = 0.0;
            Extents3d? result = null;
            var extent = new Extents3d();
            double maxLineWidth = 0.0;
            double maxLineHeight = 0.0;
            Line3D[] lines = new Line3D[4];

            //Check if the pl is rectangle
            if (pl.NumberOfVertices >= 4)
            {
                bool isRectangle = false;
                //Check if is a rectangle
                int index = 0;
                var vertexes = new Point3d[4] { Point3d.Origin, Point3d.Origin, Point3d.Origin, Point3d.Origin };
                vertexes[0] = pl.GetPoint3dAt(0);
                Point3d wcsPoint = Point3d.Origin;
                for (int i = 1; i < pl.NumberOfVertices; i++)
                {
                    wcsPoint = pl.GetPoint3dAt(i);

                    //Check if the new point has the same x or y with the pre point
                    if (Math.Abs(wcsPoint.X - vertexes[index].X) < 1.0 && Math.Abs(wcsPoint.Y - vertexes[index].Y) < 1.0)
                    {
                        continue;
                    }
                    else if (Math.Abs(wcsPoint.X - vertexes[index].X) < 1.0 || Math.Abs(wcsPoint.Y - vertexes[index].Y) < 1.0)
                    {
                        index++;
                        //Loop the vertexes array
                        if (index == vertexes.Length)
                        {
                            index = 0;
                        }
                        vertexes[index] = wcsPoint;
                        if (index == vertexes.Length - 1)
                        {
                            isRectangle = true;
                        }
                    }
                    else
                    {
                        isRectangle = false;
                        break;
                    }
                }
                if (!isRectangle)
                {
                    return null;
                }

                bool isValid = false;
                // The corners must alternate between vertical and horizontal edges within 2 units,
                // in either starting direction. Example: (0,0), (0,5), (10,5), (10,0) pass the
                // first test because corners 0 and 1 share X, corners 1 and 2 share Y, and so on.
                if (Math.Abs(vertexes[0].X - vertexes[1].X) < 2.0 && Math.Abs(vertexes[1].Y - vertexes[2].Y) < 2.0 && Math.Abs(vertexes[2].X - vertexes[3].X) < 2.0 && Math.Abs(vertexes[3].Y - vertexes[0].Y) < 2.0)
                {
                    isValid = true;
                }
                else if (Math.Abs(vertexes[0].Y - vertexes[1].Y) < 2.0 && Math.Abs(vertexes[1].X - vertexes[2].X) < 2.0 && Math.Abs(vertexes[2].Y - vertexes[3].Y) < 2.0 && Math.Abs(vertexes[3].X - vertexes[0].X) < 2.0)
                {
                    isValid = true;
                }
                if (!isValid)
                {
                    return null;
                }

                //Get minwcs and maxwcs
                Point3d minwcs = new Point3d(Math.Min(Math.Min(Math.Min(vertexes[0].X, vertexes[1].X), vertexes[2].X), vertexes[3].X),
                     Math.Min(Math.Min(Math.Min(vertexes[0].Y, vertexes[1].Y), vertexes[2].Y), vertexes[3].Y),
                     Math.Min(Math.Min(Math.Min(vertexes[0].Z, vertexes[1].Z), vertexes[2].Z), vertexes[3].Z));
                Point3d maxwcs = new Point3d(Math.Max(Math.Max(Math.Max(vertexes[0].X, vertexes[1].X), vertexes[2].X), vertexes[3].X),
                     Math.Max(Math.Max(Math.Max(vertexes[0].Y, vertexes[1].Y), vertexes[2].Y), vertexes[3].Y),
                     Math.Max(Math.Max(Math.Max(vertexes[0].Z, vertexes[1].Z), vertexes[2].Z), vertexes[3].Z));
                // The min and max corners are converted to the core point type and re-sorted per
                // axis, and Z is dropped to 0, so MinPoint ≤ MaxPoint on X and Y whatever the
                // conversion does.
                var yctMinwcs = GeometryConverter.ToYCTPoint(minwcs);
                var yctMaxwcs = GeometryConverter.ToYCTPoint(maxwcs);
                extent = new Extents3d(new Point3d(Math.Min(yctMinwcs.X, yctMaxwcs.X), Math.Min(yctMinwcs.Y, yctMaxwcs.Y), 0),
                    new Point3d(Math.Max(yctMinwcs.X, yctMaxwcs.X), Math.Max(yctMinwcs.Y, yctMaxwcs.Y), 0));
                double currentAreaSize = (extent.MaxPoint.X - extent.MinPoint.X) * (extent.MaxPoint.Y - extent.MinPoint.Y);
                if (currentAreaSize > areaSize)
                {
                    areaSize = currentAreaSize;
                    result = extent;
                }
                if (maxLineWidth > 0 && maxLineHeight > 0)
                {
                    if (!result.HasValue || (maxLineWidth >= Math.Abs(result.Value.MaxPoint.X - result.Value.MinPoint.X) && maxLineHeight >= Math.Abs(result.Value.MaxPoint.Y - result.Value.MinPoint.Y)))
                    {
                        Point3D[] linesPoints = new Point3D[] { new Point3D(lines[0].Start.X, Math.Min(lines[0].Start.Y, lines[0].End.Y), 0), new Point3D(lines[0].Start.X, Math.Max(lines[0].Start.Y, lines[0].End.Y), 0),
                        new Point3D(Math.Min(lines[1].Start.X, lines[1].End.X), lines[1].Start.Y, 0), new Point3D(Math.Max(lines[1].Start.X, lines[1].End.X), lines[1].Start.Y, 0),
                        new Point3D(lines[2].Start.X, Math.Max(lines[2].Start.Y, lines[2].End.Y), 0), new Point3D(lines[2].Start.X, Math.Min(lines[2].Start.Y, lines[2].End.Y), 0),
                        new Point3D(Math.Max(lines[3].Start.X, lines[3].End.X), lines[3].Start.Y, 0), new Point3D(Math.Min(lines[3].Start.X, lines[3].End.X), lines[3].Start.Y, 0)};
                        if (linesPoints[2].X <= linesPoints[1].X + 1 && linesPoints[1].Y >= linesPoints[2].Y - 1 &&
                            linesPoints[3].X >= linesPoints[4].X - 1 && linesPoints[4].Y >= linesPoints[3].Y - 1 &&
                            linesPoints[6].X >= linesPoints[5].X - 1 && linesPoints[5].Y <= linesPoints[6].Y + 1 &&
                            linesPoints[7].X <= linesPoints[0].X + 1 && linesPoints[0].Y <= linesPoints[7].Y + 1)
                        {
                            extent = new Extents3d(new Point3d(linesPoints[0].X, linesPoints[7].Y, 0), new Point3d(linesPoints[4].X, linesPoints[3].Y, 0));
                            currentAreaSize = (extent.MaxPoint.X - extent.MinPoint.X) * (extent.MaxPoint.Y - extent.MinPoint.Y);
                            if (currentAreaSize > areaSize)
                            {
                                areaSize = currentAreaSize;
                                result = extent;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps a point from a block's definition into its owner's space. The point is scaled per
        /// axis, turned by a whole number of quarter turns and then offset by the insertion point.
        /// </summary>
        public static Point3D GetWCSFromLocal(Point3D localPt, BlockReference blockRef)
        {
            //Scale after that rotate
            var scaleFactors = blockRef.ScaleFactors;
            var positionVector = GeometryConverter.ToYCTPoint(blockRef.Position);
            // The insertion point is already in the owner's coordinates, so it is not scaled by
            // the block's own scale factors.
            var posVector = new Point3D(positionVector.X, positionVector.Y, positionVector.Z);
            var rotation = blockRef.GetYCTRotation();
            var compoundObjectTransform = ((Entity)blockRef).CompoundObjectTransform;
            // A non-default CompoundObjectTransform with a non-zero translation supplies the
            // offset instead of Position.
            var blockPositionAtWCS = compoundObjectTransform == default(Matrix3d) ? default(Vector3d) : compoundObjectTransform.Translation;
            if (blockPositionAtWCS != default(Vector3d))
            {
                posVector = new Point3D(blockPositionAtWCS.X, blockPositionAtWCS.Y, blockPositionAtWCS.Z);
            }

            //Rotated and add
            var scaleLocalPt = new Point3D(localPt.X * scaleFactors.X, localPt.Y * scaleFactors.Y, localPt.Z * scaleFactors.Z);
            var newPt = scaleLocalPt + posVector;
            // Example for a quarter turn with scale 1: local (2,1,0) and position (100,50,0) give
            // (100 − 1, 50 + 2) = (99,52). Level3 turns the other way and Level2 negates both
            // axes. Any other rotation value just adds the offset.
            if (rotation == Rotation.Level1)
            {
                newPt = new Point3D(posVector.X - scaleLocalPt.Y, posVector.Y + scaleLocalPt.X, scaleLocalPt.Z);
            }
            else if (rotation == Rotation.Level3)
            {
                newPt = new Point3D(posVector.X + scaleLocalPt.Y, posVector.Y - scaleLocalPt.X, scaleLocalPt.Z);
            }
            else if (rotation == Rotation.Level2)
            {
                newPt = new Point3D(posVector.X - scaleLocalPt.X, posVector.Y - scaleLocalPt.Y, scaleLocalPt.Z);
            }
            return newPt;
        }
    }
}
