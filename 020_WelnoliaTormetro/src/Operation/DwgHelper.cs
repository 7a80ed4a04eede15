/*
 * Finds and measures rectangular outer frames and visible extents of AutoCAD block references, and
 * supplies related helpers: xref detection, a frame color that contrasts with the background,
 * rectangle polylines, Xrecord text lookup and local-to-world point mapping. The frame search
 * walks a block definition and keeps the largest candidate among rectangle-like polylines, nested
 * block results and a rectangle assembled from separate horizontal and vertical lines, then maps
 * the winner by the reference's BlockTransform. When a parent list is supplied, candidates are
 * also tested against XCLIP spatial filters of the enclosing references, and the list is pushed
 * and popped around each recursion so it always holds the current chain. Every database read goes
 * through a transaction supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using system = System;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Common;
using Autodesk.AutoCAD.Geometry;
using Welnolia.Tormetro.Core.Analytics;
using Autodesk.AutoCAD.EditorInput;
using ApplicationService = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.AutoCAD.DatabaseServices.Filters;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// The class has no fields, so the only state a call carries is what the caller passes in: the
    /// transaction, ref flags and parent lists.
    /// </summary>
    internal static class DwgHelper
    {
        /// <summary>
        /// Puts a backquote before every character of the set, so the name is taken literally where
        /// these characters act as wildcard pattern syntax; null or empty input is returned
        /// unchanged.
        /// </summary>
        internal static string EscapeLayerName(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return layerName;
            }

            StringBuilder escaped = new StringBuilder(layerName.Length);
            const string specialChars = "`#@.*?~[],-";
            foreach (char value in layerName)
            {
                // Example: "A-1.B" becomes "A`-1`.B", and a backquote is doubled, so "a`b" becomes
                // "a``b".
                if (specialChars.IndexOf(value) >= 0)
                {
                    escaped.Append('`');
                }

                escaped.Append(value);
            }

            return escaped.ToString();
        }

        /// <summary>
        /// Builds a matrix taking frame-local coordinates to world: a point (x, y, 0) maps to
        /// Origin + x·rightAxis + y·topAxis, with the Z axis set to the cross product of the two
        /// edge directions.
        /// </summary>
        internal static Matrix3d FrameToWorld(FrameGeometry geometry)
        {
            Point3d origin = GeometryConverter.ToACPoint(geometry.Origin);
            Point3d rightPoint = GeometryConverter.ToACPoint(geometry.PointAt(1, 0));
            Point3d topPoint = GeometryConverter.ToACPoint(geometry.PointAt(0, 1));
            // The offset from Origin to PointAt(1, 0) is divided by Width, and the offset to
            // PointAt(0, 1) by Height, so each axis is scaled per unit of the frame's own width or
            // height.
            Vector3d rightAxis = new Vector3d((rightPoint.X - origin.X) / geometry.Width, (rightPoint.Y - origin.Y) / geometry.Width, (rightPoint.Z - origin.Z) / geometry.Width);
            Vector3d topAxis = new Vector3d((topPoint.X - origin.X) / geometry.Height, (topPoint.Y - origin.Y) / geometry.Height, (topPoint.Z - origin.Z) / geometry.Height);
            return Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, origin, rightAxis, topAxis, rightAxis.CrossProduct(topAxis));
        }

        /// <summary>
        /// 外参显示框颜色
        /// </summary>
        public static Color FrameColor
        {
            // Re-reads the display preferences on each access: white when the current space's
            // background is near black, black otherwise, including when the preference read fails.
            get
            {
                if (IsBackgroundNearBlack())
                {
                    return Color.FromArgb(255, 255, 255);
                }
                return Color.FromArgb(0, 0, 0);
            }
        }

        /// <summary>
        /// 加载Xrecord数值
        /// </summary>
        /// <param name="tx"></param>
        /// <param name="extDict"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool GetTextValue(Transaction tx, DBDictionary extDict, string name, out string value)
        {
            // Returns true and the string of the first text-coded entry in the named Xrecord; a
            // missing key, a non-Xrecord object, empty data or no text entry gives false with
            // value null.
            value = null;
            ObjectId id = ObjectId.Null;
            try
            {
                // GetAt throws when the key is absent; the catch turns that, and any other lookup
                // failure, into ObjectId.Null so the method just returns false.
                id = extDict.GetAt(name);
            }
            catch
            {
                id = ObjectId.Null;
            }

            if (id != ObjectId.Null)
            {
                // Opened with openErased and forceOpenOnLockedLayer both true, so an erased
                // Xrecord or one on a locked layer is still read.
                using (Xrecord xRecord = tx.GetObject(id, OpenMode.ForRead, true, true) as Xrecord)
                {
                    if (xRecord != null && xRecord.Data != null)
                    {
                        ResultBufferEnumerator iter = xRecord.Data.GetEnumerator();
                        while (iter.MoveNext())
                        {
                            var item = iter.Current;
                            // Only DxfCode.Text groups count and the loop stops at the first one;
                            // groups with other type codes before it are skipped.
                            if (item.TypeCode == (short)DxfCode.Text)
                            {
                                value = (string)item.Value;
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 判断是外参
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="blockReference"></param>
        /// <returns></returns>
        public static bool IsExternalReference(Transaction tr,BlockReference blockReference)
        {
            // Reads the xref and overlay flags of the referenced definition. Any exception,
            // including the one raised when the opened object is not a BlockTableRecord and the
            // null result is dereferenced, is logged and answered by the COM-based overload.
            try
            {
                using (var btr = tr.GetObject(blockReference.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
                {
                    return btr.IsFromExternalReference || btr.IsFromOverlayReference;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error($"IsExternalReference error",ex);
                return IsExternalReference(blockReference);
            }
        }
        /// <summary>
        /// 判断是外参
        /// </summary>
        /// <param name="blockReference"></param>
        /// <returns></returns>
        public static bool IsExternalReference(BlockReference blockReference)
        {
            try
            {
                // Falls back to the COM wrapper: TypeDescriptor reports the wrapper's interface
                // name, which is compared to the external and overlay reference interfaces. No
                // wrapper, another name, or an exception gives false.
                var blocObj = (blockReference as DBObject).AcadObject;
                if (blocObj != null)
                {
                    var blockClassName = TypeDescriptor.GetClassName(blocObj);
                    // Compared case-insensitively, so a difference in letter case alone does not
                    // change the result.
                    if ("IAcadExternalReference".Equals(blockClassName, StringComparison.OrdinalIgnoreCase)
                        || "IAcadOverlayReference".Equals(blockClassName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error($"IsExternalReference error", ex);
            }
            return false;
        }

        /// <summary>
        /// 获取递归之后的范围
        /// </summary>
        /// <param name="extents"></param>
        /// <param name="blockReferences"></param>
        /// <param name="current">extents已经包含了最后一个块</param>
        /// <returns></returns>
        public static Extents3d GetLocalExtents(Extents3d extents, List<BlockReference> blockReferences, bool current = false)
        {
            // Applies LocalToWCS for each reference from the end of the list back to index 0. With
            // chain [A, B, C] and current false the box goes through C, then B, then A; with
            // current true, C is skipped because the extents already include it. An empty list
            // returns the input.
            Extents3d box = extents;
            for (int i = blockReferences.Count - (current ? 2 : 1); i >= 0; i--)
            {
                box = GeometryConverter.LocalToWCS(box, blockReferences[i]);
            }
            return box;
        }
        /// <summary>
        /// 递归旋转角度求局部旋转角度
        /// </summary>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public static Rotation GetLocalRotation(double rotation)
        {
            // rotation / π · 2 counts quarter turns; it is rounded to the nearest integer
            // (midpoint to even) and reduced into 0..3, where the extra +4 handles the negative
            // remainders C# % gives. Examples: -π/2 → -1 → 3; 3π/4 → 1.5 → 2; 2π → 4 → 0. The
            // result is cast to Rotation by its numeric value.
            return (Rotation)((Math.Round(rotation / Math.PI * 2) % 4 + 4) % 4);
        }
        /// <summary>
        /// 递归旋转角度求局部旋转角度
        /// </summary>
        /// <param name="rotation"></param>
        /// <param name="blockReferences"></param>
        /// <param name="current">extents已经包含了最后一个块</param>
        /// <returns></returns>
        public static Rotation GetLocalRotation(double rotation, List<BlockReference> blockReferences, bool current = false)
        {
            // Adds the Rotation of each reference on the chain, skipping the last when current is
            // true, then snaps the total with the overload above. Example: 0.1 plus chain
            // rotations π/2 and π gives about 4.81 rad, 3.06 quarter turns, which rounds to 3.
            for (int i = blockReferences.Count - (current ? 2 : 1); i >= 0; i--)
            {
                rotation += blockReferences[i].Rotation;
            }
            return GetLocalRotation(rotation);
        }
        /// <summary>
        /// 获取递归之后的点
        /// </summary>
        /// <param name="localPt"></param>
        /// <param name="blockReferences"></param>
        /// <param name="current"></param>
        /// <returns></returns>
        public static Point3D GetLocalPoint(Point3D localPt, List<BlockReference> blockReferences, bool current = false)
        {
            // Maps the point outward one level at a time through GetWCSFromLocal, using the same
            // order and current rule as GetLocalExtents.
            Point3D point = localPt;
            for (int i = blockReferences.Count - (current ? 2 : 1); i >= 0; i--)
            {
                point = GetWCSFromLocal(point, blockReferences[i]);
            }
            return point;
        }

        /// <summary>
        /// 图纸在模型空间
        /// </summary>
        /// <returns></returns>
        public static bool InModelSpace()
        {
            // Database.TileMode is true while the Model tab is active and false on a layout; there
            // must be an active document.
            return ApplicationService.DocumentManager.MdiActiveDocument.Database.TileMode;
        }
        /// <summary>
        /// 限制模型空间黑色背景更改为白色杂物块边框
        /// </summary>
        public static bool IsBackgroundNearBlack()
        {
            try
            {
                // Picks the model or layout background preference according to the active space,
                // then tests whether the color is dark.
                AcadPreferences preferences = (AcadPreferences)ApplicationService.Preferences;
                uint i = 0;
                if (InModelSpace())
                {
                    i = preferences.Display.GraphicsWinModelBackgrndColor;
                }
                else
                {
                    i = preferences.Display.GraphicsWinLayoutBackgrndColor;
                }
                // Splits the packed value into its three low bytes: rc is bits 16–23, gc bits 8–15
                // and bc bits 0–7. Example: 0x213243 gives rc = 0x21 (33), gc = 0x32 (50), bc =
                // 0x43 (67).
                uint rc = i / 256 / 256;
                uint gc = (i - rc * 256 * 256) / 256;
                uint bc = i - rc * 256 * 256 - gc * 256;
                // 判断是否近似于黑色
                uint n = 128;
                // All three bytes must be below 128; the test treats them alike, so the byte order
                // of the packed color does not change the result. 33, 50 and 67 above count as
                // near black.
                return bc < n && gc < n && rc < n;
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error(ex);
                // The exception is logged and the analytics upload is started without waiting for
                // it; the method then falls through to false.
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            return false;
        }

        /// <summary>
        /// 创建矩形
        /// </summary>
        /// <param name="leftBottom"></param>
        /// <param name="xLength"></param>
        /// <param name="yLength"></param>
        /// <returns></returns>
        public static Polyline GenerateRectangle(Point3d leftBottom, double xLength, double yLength, Color color)
        {
            // Four placeholder vertices are added because SetPointAt in the overload below can
            // only move vertices that already exist. The polyline is not added to any database;
            // the caller owns it.
            Polyline polyline = new Polyline(4);
            polyline.AddVertexAt(0, new Point2d(), 0, 0, 0);// 设置pl的大小
            polyline.AddVertexAt(1, new Point2d(), 0, 0, 0);// 设置pl的大小
            polyline.AddVertexAt(2, new Point2d(), 0, 0, 0);// 设置pl的大小
            polyline.AddVertexAt(3, new Point2d(), 0, 0, 0);// 设置pl的大小
            // Converts the System.Drawing color to an AutoCAD color; the overload below changes
            // only vertices and the Closed flag, so the color stays.
            polyline.Color = Autodesk.AutoCAD.Colors.Color.FromColor(color);
            GenerateRectangle(leftBottom, xLength, yLength, polyline);
            return polyline;
        }

        /// <summary>
        /// 创建矩形
        /// </summary>
        /// <param name="leftBottom"></param>
        /// <param name="xLength"></param>
        /// <param name="yLength"></param>
        /// <param name="polyline"></param>
        public static void GenerateRectangle(Point3d leftBottom, double xLength, double yLength, Polyline polyline)
        {
            // Writes corners in the order bottom-left, bottom-right, top-right, top-left, which is
            // counter-clockwise for positive lengths. Example: leftBottom (0, 0), xLength 10,
            // yLength 5 gives (0,0), (10,0), (10,5), (0,5). leftBottom.Z is not used, and the
            // polyline must already have at least four vertices.
            Point2d p0 = new Point2d(leftBottom.X, leftBottom.Y + yLength);
            Point2d p2 = new Point2d(leftBottom.X + xLength, leftBottom.Y);
            Point2d p3 = new Point2d(leftBottom.X + xLength, leftBottom.Y + yLength);
            polyline.SetPointAt(0, new Point2d(leftBottom.X, leftBottom.Y));
            polyline.SetPointAt(1, p2);
            polyline.SetPointAt(2, p3);
            polyline.SetPointAt(3, p0);
            // Closing adds the fourth edge from top-left back to bottom-left without a fifth
            // vertex.
            polyline.Closed = true;
        }

        /// <summary>
        /// 计算块的【有效内容】外框范围
        /// </summary>
        /// <param name="blockRef"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        public static Extents3d? ComputeExtent(BlockReference blockRef, Transaction tran, ref bool hasPolyline)
        {
            // Starts at nesting level 0 with no clip parents, so spatial clips are ignored and no
            // frame geometry is produced.
            return ComputeExtent(blockRef, tran, 0, ref hasPolyline);
        }

        /// <summary>
        /// Entity-based visibility test; entityToLocal maps the entity's coordinates into the
        /// definition space of the last parent when they are not already there.
        /// </summary>
        internal static bool IsFrameEntityVisible(Entity entity, Transaction tran, List<BlockReference> parents, Matrix3d? entityToLocal = null)
        {
            return IsFrameVisible(entity, null, tran, parents, entityToLocal);
        }

        /// <summary>
        /// Same test for an extent that is already known, such as a frame assembled from separate
        /// lines.
        /// </summary>
        private static bool IsFrameExtentVisible(Extents3d extent, Transaction tran, List<BlockReference> parents)
        {
            return IsFrameVisible(null, extent, tran, parents, null);
        }

        /// <summary>
        /// Walks the parent chain from innermost to outermost. At each parent with an enabled XCLIP
        /// filter, the candidate box is expressed in that parent's definition space and tested
        /// against the clip volume; after each level the transform is extended by that parent's
        /// BlockTransform to reach the next outer space.
        /// </summary>
        private static bool IsFrameVisible(Entity entity, Extents3d? original, Transaction tran, List<BlockReference> parents, Matrix3d? entityToLocal)
        {
            // With no chain there is no clip to apply, so everything counts as visible; this is
            // also how callers without clip tracking pass null and skip the test.
            if (parents == null || parents.Count == 0) return true;
            Matrix3d entityToNext = entityToLocal ?? Matrix3d.Identity;
            for (int i = parents.Count - 1; i >= 0; i--)
            {
                BlockReference parent = parents[i];
                // XCLIP boundaries are stored as a SpatialFilter under ACAD_FILTER, then SPATIAL,
                // in the reference's extension dictionary; a reference lacking any link in that
                // path is not clipped.
                if (!parent.ExtensionDictionary.IsNull)
                {
                    var extDict = (DBDictionary)tran.GetObject(parent.ExtensionDictionary, OpenMode.ForRead);
                    if (extDict.Contains("ACAD_FILTER"))
                    {
                        var filterDict = (DBDictionary)tran.GetObject(extDict.GetAt("ACAD_FILTER"), OpenMode.ForRead);
                        if (filterDict.Contains("SPATIAL"))
                        {
                            var spatialFilter = tran.GetObject(filterDict.GetAt("SPATIAL"), OpenMode.ForRead) as SpatialFilter;
                            if (spatialFilter != null && spatialFilter.Definition.Enabled)
                            {
                                // Entity extents are measured only once a clip actually needs them
                                // and then reused for outer parents; if they cannot be measured,
                                // the entity counts as visible.
                                if (!original.HasValue) original = entity.TryGetExtent(tran);
                                if (!original.HasValue) return true;
                                Extents3d candidate = original.Value;
                                candidate.TransformBy(entityToNext);
                                bool inside = spatialFilter.ClipVolumeIntersectsExtents(candidate);
                                // A normal clip hides the candidate when its box does not touch
                                // the clip volume at all; partial overlap keeps it.
                                if (!spatialFilter.Inverted)
                                {
                                    if (!inside) return false;
                                }
                                else
                                {
                                    // An inverted clip hides only what lies wholly inside the
                                    // boundary, so a touching box must also pass IsInsideFrameClip
                                    // before it counts as hidden.
                                    if (inside && IsInsideFrameClip(spatialFilter, candidate)) return false;
                                }
                            }
                        }
                    }
                }

                // 候选进入父块后每次只前进一级。
                entityToNext = parent.BlockTransform * entityToNext;
            }
            return true;
        }

        /// <summary>
        /// True only when the clip polygon covers the box's XY rectangle and each of the box's
        /// eight corners, tested as a point extent, intersects the clip volume.
        /// </summary>
        private static bool IsInsideFrameClip(SpatialFilter filter, Extents3d bounds)
        {
            Point2dCollection clipPoints = filter.Definition.GetPoints();
            // A two-point boundary is a rectangle given by opposite corners and is expanded to
            // four corners in the order p0, (p1.X, p0.Y), p1, (p0.X, p1.Y); other boundaries use
            // their points as they are.
            Point3D[] clipCorners = new Point3D[clipPoints.Count == 2 ? 4 : clipPoints.Count];
            // Matrix products apply right to left: each boundary point is taken from clip space to
            // world, then through the filter's original inverse block transform.
            Matrix3d toClipSpace = filter.OriginalInverseBlockTransform * filter.ClipSpaceToWorldCoordinateSystemTransform;
            for (int index = 0; index < clipCorners.Length; index++)
            {
                Point2d corner = clipPoints.Count == 2
                    ? (index == 0 ? clipPoints[0] : index == 1 ? new Point2d(clipPoints[1].X, clipPoints[0].Y) : index == 2 ? clipPoints[1] : new Point2d(clipPoints[0].X, clipPoints[1].Y))
                    : clipPoints[index];
                clipCorners[index] = GeometryConverter.ToYCTPoint(new Point3d(corner.X, corner.Y, 0).TransformBy(toClipSpace));
            }

            // 裁剪多边形必须完全覆盖候选框。
            Point3D min = GeometryConverter.ToYCTPoint(bounds.MinPoint);
            Point3D max = GeometryConverter.ToYCTPoint(bounds.MaxPoint);
            // An extent that is flat in X or Y is widened by 1e-7 on each side, so a zero-width
            // box still forms a rectangle for the containment test. Example: X from 5 to 5 becomes
            // 5 − 1e-7 to 5 + 1e-7.
            const double area = 1e-7;
            if (max.X - min.X <= area)
            {
                min.X -= area;
                max.X += area;
            }

            if (max.Y - min.Y <= area)
            {
                min.Y -= area;
                max.Y += area;
            }

            // Fails fast when the polygon does not contain the rectangle, before the eight corner
            // tests run.
            if (!ViewportTextClip.ContainsRectangle(clipCorners, min, max)) return false;
            // Bits 0, 1 and 2 of z choose min or max for X, Y and Z, so z = 0..7 visits every
            // corner of the box once.
            for (int z = 0; z < 8; z++)
            {
                Point3d corner = new Point3d((z & 1) == 0 ? bounds.MinPoint.X : bounds.MaxPoint.X,
                    (z & 2) == 0 ? bounds.MinPoint.Y : bounds.MaxPoint.Y,
                    (z & 4) == 0 ? bounds.MinPoint.Z : bounds.MaxPoint.Z);
                if (!filter.ClipVolumeIntersectsExtents(new Extents3d(corner, corner))) return false;
            }

            return true;
        }

        /// <summary>
        /// Pushes blockRef so it is the innermost clip parent while its definition is scanned; the
        /// finally pops it even when an exception escapes, keeping the caller's list unchanged.
        /// </summary>
        internal static Extents3d? ComputeFrameExtent(BlockReference blockRef, Transaction tran, int level, ref bool hasPolyline, List<BlockReference> parents, out FrameGeometry geometry)
        {
            parents.Add(blockRef);
            try
            {
                return ComputeExtent(blockRef, tran, level, ref hasPolyline, parents, out geometry);
            }
            finally { parents.RemoveAt(parents.Count - 1); }
        }

        /// <summary>
        /// 计算块的【有效内容】外框范围
        /// </summary>
        /// <param name="blockRef"></param>
        /// <param name="tran"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        internal static Extents3d? ComputeExtent(BlockReference blockRef, Transaction tran, int level, ref bool hasPolyline)
        {
            // Runs without clip parents; the frame geometry produced is not used.
            FrameGeometry ignored;
            return ComputeExtent(blockRef, tran, level, ref hasPolyline, null, out ignored);
        }

        /// <summary>
        /// Scans the definition of blockRef and keeps the candidate with the strictly largest XY
        /// area; the winner, converted to the space containing blockRef, is returned, or null when
        /// nothing qualifies. When clipParents is null, every clip test passes and geometry stays
        /// null.
        /// </summary>
        private static Extents3d? ComputeExtent(BlockReference blockRef, Transaction tran, int level, ref bool hasPolyline, List<BlockReference> clipParents, out FrameGeometry geometry)
        {
            geometry = null;
            double maxArea = 0;
            Extents3d? results = new Extents3d?();
            Extents3d result = new Extents3d();
            double maxLineWidth = 0, maxLineHeight = 0;// 外边框的宽和高
            // In AccumulateFrameLine slot 0 receives a left vertical line, 2 a right vertical, 1 a
            // top horizontal and 3 a bottom horizontal.
            Line3D[] lines = new Line3D[4];// 0顶边、1左边、2底边、3右边
            BlockTableRecord btr = tran.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
            foreach (ObjectId item in btr)
            {
                // Opened even if erased; erased polylines, lines and blocks are dropped by the
                // IsErased checks below.
                DBObject dbObject = (DBObject)tran.GetObject(item, OpenMode.ForRead, true, true);
                Entity itemEntity = dbObject as Entity;
                if (itemEntity != null)
                {
                    // 只计算【可见图层】上的实体
                    LayerTableRecord layer = (LayerTableRecord)tran.GetObject(itemEntity.LayerId, OpenMode.ForRead);
                    // Entities on off or frozen layers are skipped before any candidate test.
                    if (layer.IsOff || layer.IsFrozen) continue;
                    // Only polylines are clip-tested here; assembled line frames are tested as a
                    // whole below, and nested blocks are tested inside their own recursion.
                    if (itemEntity is Polyline && !IsFrameEntityVisible(itemEntity, tran, clipParents)) continue;
                }

                if (dbObject is Polyline) // 当前块对象是多段线
                {
                    var myItem1 = dbObject as Polyline;
                    if (myItem1.Visible && !myItem1.IsErased) // 只计算【可见】和【未删除】的复线
                    {
                        // Any visible polyline with four or more vertices sets hasPolyline, even
                        // if it is not a rectangle; the flag is never cleared here and is shared
                        // through the whole recursion.
                        if (myItem1.NumberOfVertices >= 4) // 长度大于等于四
                        {
                            // 外框的判定是4条线，连在一起，且长的为同一方向
                            hasPolyline = true;
                            bool isRectangle = false;
                            int count = 0;
                            Point3d[] points = new Point3d[] { Point3d.Origin, Point3d.Origin, Point3d.Origin, Point3d.Origin };// 四条边的端点
                            points[0] = myItem1.GetPoint3dAt(0);
                            Point3d temp = Point3d.Origin;
                            // Walks the vertices keeping points[count] as the corner that starts
                            // the current side. A vertex within 1 unit of that corner in both X
                            // and Y is a duplicate; within 1 in only X or only Y it starts a new
                            // side; otherwise the edge is diagonal and the shape is rejected.
                            for (int i = 1; i < myItem1.NumberOfVertices; i++)// 遍历四条边上的端点
                            {
                                temp = myItem1.GetPoint3dAt(i);
                                if (Math.Abs(temp.X - points[count].X) < 1 && Math.Abs(temp.Y - points[count].Y) < 1)
                                {
                                    continue;
                                }
                                else if (Math.Abs(temp.X - points[count].X) < 1 || Math.Abs(temp.Y - points[count].Y) < 1)// 这种情况表示点还在一条线上
                                {
                                    // count wraps from 3 back to 0, so a fifth vertex closing back
                                    // to the start overwrites points[0]. Reaching index 3 marks a
                                    // rectangle, and a later wrap does not clear it. Example:
                                    // (0,0), (10,0), (10,5), (0,5) fills all four slots.
                                    count++;
                                    if (count == points.Length)
                                    {
                                        count = 0;
                                    }
                                    points[count] = temp;// 移动到另一条边上了，重新记录一个起点
                                    if (count == points.Length - 1)
                                    {
                                        isRectangle = true;
                                    }
                                }
                                else
                                {
                                    // A diagonal edge anywhere rejects the whole polyline, even
                                    // after four corners were found.
                                    isRectangle = false;
                                    break;
                                }
                            }//循环结束来判定

                            // The box is the min and max of the four stored corners; this overload
                            // does not check that sides alternate, so collinear vertices can pass,
                            // but their zero area never beats the starting maxArea of 0.
                            if (isRectangle)
                            {
                                Point3d YCTPointMin = new Point3d(Math.Min(Math.Min(Math.Min(points[0].X, points[1].X), points[2].X), points[3].X), Math.Min(Math.Min(Math.Min(points[0].Y, points[1].Y), points[2].Y), points[3].Y), Math.Min(Math.Min(Math.Min(points[0].Z, points[1].Z), points[2].Z), points[3].Z));
                                Point3d YCTPointMax = new Point3d(Math.Max(Math.Max(Math.Max(points[0].X, points[1].X), points[2].X), points[3].X), Math.Max(Math.Max(Math.Max(points[0].Y, points[1].Y), points[2].Y), points[3].Y), Math.Max(Math.Max(Math.Max(points[0].Z, points[1].Z), points[2].Z), points[3].Z));
                                result = new Extents3d(YCTPointMin, YCTPointMax);
                                double area = (result.MaxPoint.X - result.MinPoint.X) * (result.MaxPoint.Y - result.MinPoint.Y);
                                // Strictly greater: on equal areas the candidate met first is
                                // kept.
                                if (area > maxArea)
                                {
                                    maxArea = area;
                                    results = result;
                                    // Frame geometry is taken from the axis-aligned box only when
                                    // clip tracking is on.
                                    geometry = clipParents == null ? null : FrameGeometryFromExtent(result);
                                }
                            }
                        }
                        else if (clipParents != null && myItem1.NumberOfVertices == 2 && !myItem1.Closed && !myItem1.HasWidth && myItem1.GetBulgeAt(0) == 0)
                        {
                            AccumulateFrameLine(myItem1.GetPoint3dAt(0), myItem1.GetPoint3dAt(1), lines, ref maxLineWidth, ref maxLineHeight);
                        }
                    }
                }
                else if (dbObject is Line) // 当前块对象是直线
                {
                    var myItem1 = dbObject as Line;
                    // Lines are collected in both modes; AccumulateFrameLine drops any that are
                    // not exactly horizontal or vertical.
                    if (myItem1.Visible && !myItem1.IsErased)
                        AccumulateFrameLine(myItem1.StartPoint, myItem1.EndPoint, lines, ref maxLineWidth, ref maxLineHeight);
                }
                else if (level >= 0 && level < 3 && dbObject is BlockReference)
                {
                    var myItem1 = dbObject as BlockReference;
                    if (myItem1.Visible && !myItem1.IsErased)// 只计算【可见】和【未删除】的块
                    {
                        FrameGeometry childGeometry = null;
                        // The child's result comes back already transformed by the child's
                        // BlockTransform, so its area is compared in this definition's space, and
                        // in clip mode its geometry replaces the current one along with it.
                        Extents3d? extents = clipParents == null
                            ? ComputeExtent(dbObject as BlockReference, tran, level + 1, ref hasPolyline)
                            : ComputeFrameExtent(dbObject as BlockReference, tran, level + 1, ref hasPolyline, clipParents, out childGeometry);
                        if (extents != null && extents.HasValue)
                        {
                            double area = (extents.Value.MaxPoint.X - extents.Value.MinPoint.X) * (extents.Value.MaxPoint.Y - extents.Value.MinPoint.Y);
                            if (area > maxArea)
                            {
                                maxArea = area;
                                results = extents.Value;
                                geometry = childGeometry;
                            }
                        }
                    }
                }
            }// 循环结束
            // Both maxima being positive means all four slots were filled. The assembled frame is
            // tried only when no candidate exists yet, or when the longest horizontal and vertical
            // lines are at least as wide and tall as the current candidate.
            if (maxLineWidth > 0 && maxLineHeight > 0 && (!results.HasValue || (maxLineWidth >= Math.Abs(results.Value.MaxPoint.X - results.Value.MinPoint.X) && maxLineHeight >= Math.Abs(results.Value.MaxPoint.Y - results.Value.MinPoint.Y))))
            {
                // Order: 0 and 1 are the left line's bottom and top, 2 and 3 the top line's left
                // and right ends, 4 and 5 the right line's top and bottom, 6 and 7 the bottom
                // line's right and left ends.
                Point3D[] LPoints = { new Point3D(lines[0].Start.X, Math.Min(lines[0].Start.Y, lines[0].End.Y), 0),
                                    new Point3D(lines[0].Start.X, Math.Max(lines[0].Start.Y, lines[0].End.Y), 0),
                                    new Point3D(Math.Min(lines[1].Start.X, lines[1].End.X), lines[1].Start.Y, 0),
                                    new Point3D(Math.Max(lines[1].Start.X, lines[1].End.X), lines[1].Start.Y, 0),

                                    new Point3D(lines[2].Start.X, Math.Max(lines[2].Start.Y, lines[2].End.Y), 0),
                                    new Point3D(lines[2].Start.X, Math.Min(lines[2].Start.Y, lines[2].End.Y), 0),
                                    new Point3D(Math.Max(lines[3].Start.X, lines[3].End.X), lines[3].Start.Y, 0),
                                    new Point3D(Math.Min(lines[3].Start.X, lines[3].End.X), lines[3].Start.Y, 0)};
                // Each corner must close within 1 unit: the horizontal end reaches the vertical
                // line and the vertical end reaches the horizontal line. Example: left x=0 and
                // right x=10 spanning y 0..5, top y=5 and bottom y=0 spanning x 0..10 pass and
                // give (0,0)–(10,5), area 50.
                if (LPoints[2].X <= LPoints[1].X + 1 && LPoints[1].Y >= LPoints[2].Y - 1
                    && LPoints[3].X >= LPoints[4].X - 1 && LPoints[4].Y >= LPoints[3].Y - 1
                    && LPoints[6].X >= LPoints[5].X - 1 && LPoints[5].Y <= LPoints[6].Y + 1
                    && LPoints[7].X <= LPoints[0].X + 1 && LPoints[0].Y <= LPoints[7].Y + 1)// 这里是容差来判定线正交的情况
                {
                    result = new Extents3d(new Point3d(LPoints[0].X, LPoints[7].Y, 0), new Point3d(LPoints[4].X, LPoints[3].Y, 0));
                    double area = (result.MaxPoint.X - result.MinPoint.X) * (result.MaxPoint.Y - result.MinPoint.Y);
                    // The assembled frame must also survive the clip chain as one extent, not line
                    // by line.
                    if (area > maxArea && IsFrameExtentVisible(result, tran, clipParents))
                    {
                        maxArea = area;
                        results = result;
                        geometry = clipParents == null ? null : FrameGeometryFromExtent(result);
                    }
                }
            }
            //results 要考虑块的局部坐标到世界坐标的问题
            if (results.HasValue)
            {
                Extents3d worldExtents = results.Value;
                // Converts the definition-space result into the space containing blockRef, which
                // is what a parent call compares against.
                worldExtents.TransformBy(blockRef.BlockTransform);
                if (geometry != null)
                {
                    // The three defining points are transformed one by one, so a rotated reference
                    // keeps its frame direction in geometry while the returned extents stay a
                    // min/max pair.
                    geometry = new FrameGeometry(GeometryConverter.ToYCTPoint(GeometryConverter.ToACPoint(geometry.Origin).TransformBy(blockRef.BlockTransform)), GeometryConverter.ToYCTPoint(GeometryConverter.ToACPoint(geometry.PointAt(1, 0)).TransformBy(blockRef.BlockTransform)), GeometryConverter.ToYCTPoint(GeometryConverter.ToACPoint(geometry.PointAt(0, 1)).TransformBy(blockRef.BlockTransform)));
                }
                return worldExtents;
            }
            // No polyline, block or line candidate qualified at this level or below.
            return null;
        }

        /// <summary>
        /// Keeps one candidate line per side, preferring longer lines farther out; any line also
        /// updates the running maximum width or height used by the caller's gate.
        /// </summary>
        private static void AccumulateFrameLine(Point3d start, Point3d end, Line3D[] lines, ref double maxLineWidth, ref double maxLineHeight)
        {
            // Axis alignment is tested with exact equality, with no tolerance, so a slightly
            // skewed line is ignored.
            if (start.X != end.X && start.Y != end.Y) return;
            Line3D line = new Line3D { Start = GeometryConverter.ToYCTPoint(start), End = GeometryConverter.ToYCTPoint(end) };
            // A zero-length line also lands here, filling slots 0 and 2 with height 0 without
            // raising maxLineHeight.
            if (line.Start.X == line.End.X)
            {
                double height = Math.Abs(line.Start.Y - line.End.Y);
                maxLineHeight = maxLineHeight < height ? height : maxLineHeight;
                if (lines[0] == null)
                {
                    // The first vertical line fills both slots with separate copies, so later
                    // updates to one slot do not change the other.
                    lines[0] = new Line3D { Start = line.Start, End = line.End };
                    lines[2] = new Line3D { Start = line.Start, End = line.End };
                    return;
                }
                double height0 = Math.Abs(lines[0].Start.Y - lines[0].End.Y);
                double height2 = Math.Abs(lines[2].Start.Y - lines[2].End.Y);
                // A line replaces a slot only when it is at least as tall and not farther inward.
                // Example: x=0 then x=10, both height 5, keeps x=0 in slot 0 and moves slot 2 to
                // x=10.
                if (height >= height0 && line.Start.X <= lines[0].Start.X) { lines[0].Start = line.Start; lines[0].End = line.End; }
                if (height >= height2 && line.Start.X >= lines[2].Start.X) { lines[2].Start = line.Start; lines[2].End = line.End; }
            }
            else if (line.Start.Y == line.End.Y)
            {
                double width = Math.Abs(line.Start.X - line.End.X);
                maxLineWidth = maxLineWidth < width ? width : maxLineWidth;
                if (lines[1] == null)
                {
                    lines[1] = new Line3D { Start = line.Start, End = line.End };
                    lines[3] = new Line3D { Start = line.Start, End = line.End };
                    return;
                }
                double width1 = Math.Abs(lines[1].Start.X - lines[1].End.X);
                double width3 = Math.Abs(lines[3].Start.X - lines[3].End.X);
                // For horizontals, slot 1 prefers higher Y and slot 3 lower Y, under the same
                // not-shorter rule.
                if (width >= width1 && line.Start.Y >= lines[1].Start.Y) { lines[1].Start = line.Start; lines[1].End = line.End; }
                if (width >= width3 && line.Start.Y <= lines[3].Start.Y) { lines[3].Start = line.Start; lines[3].End = line.End; }
            }
        }

        private static FrameGeometry FrameGeometryFromExtent(Extents3d extent)
        {
            // Origin is the min corner, the second point lies along X at max.X and the third along
            // Y at max.Y, all at min.Z.
            Point3d min = extent.MinPoint, max = extent.MaxPoint;
            return new FrameGeometry(GeometryConverter.ToYCTPoint(min), new Point3D(max.X, min.Y, min.Z), new Point3D(min.X, max.Y, min.Z));
        }

        /// <summary>
        /// 计算块递归后有效的显示范围外边框,包含文字
        /// </summary>
        internal static Extents3d? ComputeVisibleExtent(BlockReference blockRef, Transaction tran, ref bool hasHidden, List<BlockReference> clipParents)
        {
            // Starts with an empty path; clipParents must be a non-null list, because it is pushed
            // and popped as a stack and is back to its original contents on return.
            return ComputeVisibleExtent(blockRef, tran, new List<ObjectId>(), ref hasHidden, clipParents);
        }

        private static Extents3d? ComputeVisibleExtent(BlockReference blockRef, Transaction tran, List<ObjectId> path, ref bool hasHidden, List<BlockReference> clipParents)
        {
            // path holds the definitions on the current recursion chain; a definition that appears
            // again is treated as hidden and adds nothing, which stops infinite recursion on
            // self-nesting blocks. The same block placed in sibling branches is still measured
            // each time.
            if (path.Contains(blockRef.BlockTableRecord))
            {
                hasHidden = true;
                return null;
            }
            path.Add(blockRef.BlockTableRecord);
            // blockRef becomes the innermost clip parent while its contents are measured.
            clipParents.Add(blockRef);
            try
            {
            Extents3d? results = new Extents3d?();
            var btr = (BlockTableRecord)tran.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead);
            foreach (ObjectId item in btr)
            {
                // Null or erased ids and non-entity objects are skipped without marking anything
                // hidden.
                if (item.IsNull || item.IsErased) continue;
                var entity = tran.GetObject(item, OpenMode.ForRead) as Entity;
                if (entity == null) continue;
                LayerTableRecord layer = (LayerTableRecord)tran.GetObject(entity.LayerId, OpenMode.ForRead);
                var attrDef = entity as AttributeDefinition;
                // Hidden means: entity not visible, layer off or frozen, an invisible attribute
                // definition, or a non-block entity clipped away. Nested references are not
                // clip-tested here; their contents are, during the recursion. Every skip sets
                // hasHidden.
                if (!entity.Visible || layer.IsOff || layer.IsFrozen || attrDef != null && attrDef.Invisible || !(entity is BlockReference) && !IsFrameEntityVisible(entity, tran, clipParents))
                {
                    hasHidden = true;
                    continue;
                }
                var sub = entity as BlockReference;
                // Leaf entities use TryGetExtent; nested references recurse, and their result is
                // already in this definition's space.
                Extents3d? rc = sub == null ? entity.TryGetExtent(tran) : ComputeVisibleExtent(sub, tran, path, ref hasHidden, clipParents);
                if (rc != null)
                {
                    // The first measurable extent seeds the union; later ones widen it with
                    // AddExtents.
                    if (results == null)
                    {
                        results = rc;
                    }
                    else
                    {
                        var box = results.Value;
                        box.AddExtents(rc.Value);
                        results = box;
                    }
                }
            }

            // 从物体变换结果中得到max和min点及Extents范围
            if (results != null)
            {
                var box = results.Value;
                // Converts the union of the definition contents into the space containing
                // blockRef.
                box.TransformBy(blockRef.BlockTransform);
                results = box;
            }

            // 块属性是独立对象：只要它本身隐藏、关闭、冻结或被裁剪，就排除在范围之外。
            foreach (ObjectId id in blockRef.AttributeCollection)
            {
                if (id.IsNull || id.IsErased) continue;
                var attr = (AttributeReference)tran.GetObject(id, OpenMode.ForRead);
                var attrLayer = (LayerTableRecord)tran.GetObject(attr.LayerId, OpenMode.ForRead);
                // Attribute references belong to the reference, not the definition, so they are
                // merged after the transform; for the clip test they are mapped back by the
                // inverse BlockTransform into the definition space where the innermost clip check
                // starts.
                if (!attr.Visible || attr.Invisible || attrLayer.IsOff || attrLayer.IsFrozen || !IsFrameEntityVisible(attr, tran, clipParents, blockRef.BlockTransform.Inverse()))
                {
                    hasHidden = true;
                    continue;
                }
                var rc = attr.TryGetExtent(tran);
                if (rc != null)
                {
                    if (results == null)
                    {
                        results = rc;
                    }
                    else
                    {
                        var box = results.Value;
                        box.AddExtents(rc.Value);
                        results = box;
                    }
                }
            }
            // Null when nothing inside was visible and measurable.
            return results;
            }
            finally
            {
                // Pops both lists in the same order they were pushed, even when an exception
                // escapes.
                path.RemoveAt(path.Count - 1);
                clipParents.RemoveAt(clipParents.Count - 1);
            }
        }

        /// <summary>
        /// 此外边框存在3种情况，复线、直线、块嵌套
        /// </summary>
        /// <param name="pl"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        public static Extents3d? ComputeExtent(Polyline pl, Transaction tran)
        {
            // Tests one polyline for an axis-aligned rectangle and returns its XY box at Z 0, or
            // null.
            double maxArea = 0;
            Extents3d? results = new Extents3d?();
            Extents3d result = new Extents3d();
            double maxLineWidth = 0, maxLineHeight = 0;//外边框的宽和高
            Line3D[] lines = new Line3D[4];//0顶边、1左边、2底边、3右边
            // Fewer than four vertices falls through and returns null.
            if (pl.NumberOfVertices >= 4)//长度大于等于四
            {
                //外框的判定是4条线，连在一起，且长的为同一方向
                bool isRectangle = false;
                int count = 0;
                Point3d[] points = new Point3d[] { Point3d.Origin, Point3d.Origin, Point3d.Origin, Point3d.Origin };//四条边的端点
                points[0] = pl.GetPoint3dAt(0);
                Point3d temp = Point3d.Origin;
                for (int i = 1; i < pl.NumberOfVertices; i++)//遍历四条边上的端点
                {
                    temp = pl.GetPoint3dAt(i);
                    if (Math.Abs(temp.X - points[count].X) < 1 && Math.Abs(temp.Y - points[count].Y) < 1)
                    {
                        continue;
                    }
                    else if (Math.Abs(temp.X - points[count].X) < 1 || Math.Abs(temp.Y - points[count].Y) < 1)//这种情况表示点还在一条线上
                    {
                        count++;
                        if (count == points.Length)
                        {
                            count = 0;
                        }
                        points[count] = temp;//移动到另一条边上了，重新记录一个起点
                        if (count == points.Length - 1)
                        {
                            isRectangle = true;
                        }
                    }
                    else
                    {
                        isRectangle = false;
                        break;
                    }
                }//循环结束来判定
                // The same vertex walk as the block scan; a diagonal edge or fewer than four
                // distinct sides gives null.
                if (!isRectangle)
                {
                    return null;
                }

                // 四个端点须依次交替沿X、Y轴方向相连
                bool axisCandidate = false;
                // Unlike the block scan, the corners must alternate sides within 2 units, starting
                // either vertical or horizontal. Example: (0,0), (5,0), (10,0), (15,0) fails both
                // patterns and returns null.
                if (Math.Abs(points[0].X - points[1].X) < 2 && Math.Abs(points[1].Y - points[2].Y) < 2
                    && Math.Abs(points[2].X - points[3].X) < 2 && Math.Abs(points[3].Y - points[0].Y) < 2)
                    axisCandidate = true;
                else if (Math.Abs(points[0].Y - points[1].Y) < 2 && Math.Abs(points[1].X - points[2].X) < 2
                    && Math.Abs(points[2].Y - points[3].Y) < 2 && Math.Abs(points[3].X - points[0].X) < 2)
                    axisCandidate = true;
                if (!axisCandidate) return null;

                Point3d YCTPointMin = new Point3d(Math.Min(Math.Min(Math.Min(points[0].X, points[1].X), points[2].X), points[3].X),
                    Math.Min(Math.Min(Math.Min(points[0].Y, points[1].Y), points[2].Y), points[3].Y),
                    Math.Min(Math.Min(Math.Min(points[0].Z, points[1].Z), points[2].Z), points[3].Z));
                Point3d YCTPointMax = new Point3d(Math.Max(Math.Max(Math.Max(points[0].X, points[1].X), points[2].X), points[3].X),
                    Math.Max(Math.Max(Math.Max(points[0].Y, points[1].Y), points[2].Y), points[3].Y),
                    Math.Max(Math.Max(Math.Max(points[0].Z, points[1].Z), points[2].Z), points[3].Z));
                // After conversion the corners are re-sorted into min and max and Z is flattened
                // to 0.
                var leftBottomPoint = GeometryConverter.ToYCTPoint(YCTPointMin);
                var rightTopPoint = GeometryConverter.ToYCTPoint(YCTPointMax);
                result = new Extents3d(
                    new Point3d(Math.Min(leftBottomPoint.X, rightTopPoint.X), Math.Min(leftBottomPoint.Y, rightTopPoint.Y), 0),
                    new Point3d(Math.Max(leftBottomPoint.X, rightTopPoint.X), Math.Max(leftBottomPoint.Y, rightTopPoint.Y), 0));
                double area = (result.MaxPoint.X - result.MinPoint.X) * (result.MaxPoint.Y - result.MinPoint.Y);
                // A zero-area box does not exceed the starting maxArea, so results stays empty and
                // the method returns null.
                if (area > maxArea)
                {
                    maxArea = area;
                    results = result;
                }

                if (maxLineWidth > 0 && maxLineHeight > 0
                    && (!results.HasValue
                    || (maxLineWidth >= Math.Abs(results.Value.MaxPoint.X - results.Value.MinPoint.X)
                    && maxLineHeight >= Math.Abs(results.Value.MaxPoint.Y - results.Value.MinPoint.Y))))
                {
                    //YCT的转换坐标顺序 bottom left->bottom right->top right->top left->顶边
                    Point3D[] LPoints = { new Point3D(lines[0].Start.X, Math.Min(lines[0].Start.Y, lines[0].End.Y), 0),
                                    new Point3D(lines[0].Start.X, Math.Max(lines[0].Start.Y, lines[0].End.Y), 0),
                                    new Point3D(Math.Min(lines[1].Start.X, lines[1].End.X), lines[1].Start.Y, 0),
                                    new Point3D(Math.Max(lines[1].Start.X, lines[1].End.X), lines[1].Start.Y, 0),

                                    new Point3D(lines[2].Start.X, Math.Max(lines[2].Start.Y, lines[2].End.Y), 0),
                                    new Point3D(lines[2].Start.X, Math.Min(lines[2].Start.Y, lines[2].End.Y), 0),
                                    new Point3D(Math.Max(lines[3].Start.X, lines[3].End.X), lines[3].Start.Y, 0),
                                    new Point3D(Math.Min(lines[3].Start.X,lines[3].End.X), lines[3].Start.Y, 0)};
                    if (LPoints[2].X <= LPoints[1].X + 1 && LPoints[1].Y >= LPoints[2].Y - 1
                        && LPoints[3].X >= LPoints[4].X - 1 && LPoints[4].Y >= LPoints[3].Y - 1
                        && LPoints[6].X >= LPoints[5].X - 1 && LPoints[5].Y <= LPoints[6].Y + 1
                        && LPoints[7].X <= LPoints[0].X + 1 && LPoints[0].Y <= LPoints[7].Y + 1)//这里是容差来判定线正交的情况
                    {
                        result = new Extents3d(new Point3d(LPoints[0].X, LPoints[7].Y, 0), new Point3d(LPoints[4].X, LPoints[3].Y, 0));
                        area = (result.MaxPoint.X - result.MinPoint.X) * (result.MaxPoint.Y - result.MinPoint.Y);
                        if (area > maxArea)
                        {
                            maxArea = area;
                            results = result;
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// 把块局部坐标点变换到世界坐标系
        /// 考虑位置参数（不包括比例），index参数，角度参数
        /// </summary>
        /// <param name="localPt"></param>
        /// <param name="blockRef"></param>
        /// <returns></returns>
        public static Point3D GetWCSFromLocal(Point3D localPt, BlockReference blockRef)
        {
            // Maps a local point into the space containing blockRef: the point is scaled
            // component-wise by ScaleFactors, then turned by a quarter-turn rotation about an
            // offset and added to it.
            Scale3d scale = blockRef.ScaleFactors;
            Point3D fixedPoint = GeometryConverter.ToYCTPoint(blockRef.Position);
            // Default offset is Position multiplied component-wise by the scale factors.
            Point3D offsetPoint = new Point3D(fixedPoint.X * scale.X, fixedPoint.Y * scale.Y, fixedPoint.Z * scale.Z);

            Rotation rotation = blockRef.GetYCTRotation();
            Matrix3d matrix3D = (blockRef as Entity).CompoundObjectTransform;
            // A CompoundObjectTransform with a non-zero translation replaces that default offset;
            // a zero or default matrix keeps it.
            Vector3d t = matrix3D != default ? matrix3D.Translation : new Vector3d();
            if (t != new Vector3d())
            {
                offsetPoint = new Point3D(t.X, t.Y, t.Z);
            }


            // 旋转任何情况下是以图块插入点(局部原点)为原点旋转
            Point3D localPoint = new Point3D(localPt.X * scale.X, localPt.Y * scale.Y, localPt.Z * scale.Z);
            // Rotation values other than 90, 180 and 270 use this plain sum, which also adds the
            // offset's Z.
            Point3D pos = localPoint + offsetPoint;
            // Quarter turns rotate the scaled point about the offset, and Z becomes the scaled
            // local Z alone. Example: 90 with offset (100, 50) and local (2, 3) at scale 1 gives
            // (97, 52).
            if (rotation == Rotation.Rotation90)
            {
                // 块插入点作为坐标原点旋转
                pos = new Point3D(offsetPoint.X - localPoint.Y, offsetPoint.Y + localPoint.X, localPoint.Z);
            }
            else if (rotation == Rotation.Rotation270)
            {
                // 块插入点作为坐标原点旋转
                pos = new Point3D(offsetPoint.X + localPoint.Y, offsetPoint.Y - localPoint.X, localPoint.Z);
            }
            else if (rotation == Rotation.Rotation180)
            {
                // 块插入点作为坐标原点旋转
                pos = new Point3D(offsetPoint.X - localPoint.X, offsetPoint.Y - localPoint.Y, localPoint.Z);
            }
            // The result lies in the space containing blockRef; GetLocalPoint feeds it to the next
            // reference out on the chain.
            return pos;
        }
    }
}
