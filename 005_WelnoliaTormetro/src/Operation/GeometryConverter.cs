using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Welnolia.Tormetro.Core.Entity;
using Line3D = Welnolia.Tormetro.Core.Geometry.Line3D;
using Point3D = Welnolia.Tormetro.Core.Geometry.Point3D;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// Extension methods for geometry objects in AutoCAD.
    /// </summary>
    static class GeometryConverter
    {
        /// <summary>
        /// Converts Autocad Point3D to Custom Point3D.
        /// </summary>
        /// <param name="acPt"></param>
        /// <returns></returns>
        public static Point3D ToYCTPoint(this
            Point3d acPt)
        {
            return new Point3D(acPt.X, acPt.Y, acPt.Z);
        }

        /// <summary>
        /// Converts Custom Point3D to Autocad Point3D.
        /// </summary>
        /// <param name="nbPt"></param>
        /// <returns></returns>
        public static Point3d ToACPoint(this
            Point3D nbPt)
        {
            return new Point3d(nbPt.X, nbPt.Y, nbPt.Z);
        }

        /// <summary>
        /// Calculate local coordinates of WCS
        /// </summary>
        /// <param name="pt">Point to be desired</param>
        /// <param name="origin">Origin of local</param>
        /// <param name="scaleFactor">Scale factor of block</param>
        /// <returns></returns>
        public static Point3d ToLocal(this Point3d pt, Point3d origin, Scale3d scaleFactor)
        {
            // Each axis is offset first and then divided by that axis's scale. A zero scale
            // component yields infinity or NaN rather than an exception.
            return new Point3d((pt.X - origin.X) / scaleFactor.X, (pt.Y - origin.Y) / scaleFactor.Y,
                (pt.Z - origin.Z) / scaleFactor.Z);
        }

        /// <summary>
        /// Calculate extents of WCS based on block's local coordinates
        /// </summary>
        /// <param name="extents"></param>
        /// <param name="blockRef"></param>
        /// <returns></returns>
        public static Extents3d LocalToWCS(this Extents3d extents, BlockReference blockRef)
        {
            // 计算WCS范围近似值，先假设是没有旋转过的，只有位移、缩放，再用最小外接矩形计算。
            var minPt = LocalToWCS(extents.MinPoint.ToYCTPoint(), blockRef).ToACPoint();
            // Only the two opposite corners are mapped. With a quarter-turn rotation they swap
            // roles, so the min/max below rebuilds a valid box. Z is dropped to 0.
            var maxPt = LocalToWCS(extents.MaxPoint.ToYCTPoint(), blockRef).ToACPoint();
            // Example: local (0,0)-(10,5) at Rot90, scale 1, origin (100,0) maps to (100,0) and
            // (95,10), which gives min (95,0) and max (100,10).
            var newMinPt = new Point3d(Math.Min(minPt.X, maxPt.X), Math.Min(minPt.Y, maxPt.Y), 0);
            var newMaxPt = new Point3d(Math.Max(minPt.X, maxPt.X), Math.Max(minPt.Y, maxPt.Y), 0);
            return new Extents3d(newMinPt, newMaxPt);
        }

        /// <summary>
        /// Calculate WCS of local point.
        /// Since the local rotate operation will not change the coordinates of the origin of local,
        /// that means in the process of transformation from local coordinates to WCS,
        /// the rotate operation can be treat as directly rotate the vector from origin of local coordinate to local point.
        /// </summary>
        /// <param name="local"></param>
        /// <param name="blockRef"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static Point3D LocalToWCS(this Point3D local, BlockReference blockRef)
        {
            var scale = blockRef.ScaleFactors;
            var rot = blockRef.GetYCTRotation();
            var translation = blockRef.CompoundObjectTransform.Translation;
            // Only the translation of the compound transform is used as the origin. Scale and
            // rotation come from the separate properties above.
            var origin = new Point3D(translation.X, translation.Y, translation.Z);
            // Scaling is applied in the block's local axes before rotation, so non-uniform scales
            // follow the block's own X and Y.
            var scaled = new Point3D(local.X * scale.X, local.Y * scale.Y, local.Z * scale.Z);

            switch (rot)
            {
                // Scale & Move only
                case Rotation.None:
                    return new Point3D(origin.X + scaled.X, origin.Y + scaled.Y, origin.Z + scaled.Z);
                // Rotate 90°
                case Rotation.Rot90:
                    // A quarter turn counter-clockwise maps (x,y) to (-y,x). Example: scaled (2,1)
                    // with origin (10,10) gives (9,12).
                    return new Point3D(origin.X - scaled.Y, origin.Y + scaled.X, origin.Z + scaled.Z);
                // Rotate 180°
                case Rotation.Rot180:
                    return new Point3D(origin.X - scaled.X, origin.Y - scaled.Y, origin.Z + scaled.Z);
                // Rotate 270°
                case Rotation.Rot270:
                    // A three-quarter turn maps (x,y) to (y,-x). Z is never rotated in any case.
                    return new Point3D(origin.X + scaled.Y, origin.Y - scaled.X, origin.Z + scaled.Z);
                default:
                    // Any rotation other than the four right angles is rejected instead of
                    // approximated, so callers must handle this exception.
                    throw new ArgumentOutOfRangeException("Invalid rotation.");
            }
        }

        /// <summary>
        /// Calculate local coordinates of WCS
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
        public static Point3D WCSToLocal(this Point3D pt, Point3D origin)
        {
            // Translation only. Unlike ToLocal, no scale or rotation is removed.
            return new Point3D(pt.X - origin.X, pt.Y - origin.Y, pt.Z - origin.Z);
        }

        /// <summary>
        /// Converts Autocad Line to Custom Line3D.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public static Line3D ToYCTLine(this
            Line line)
        {
            return new Line3D
            {
                Start = line.StartPoint.ToYCTPoint(),
                End = line.EndPoint.ToYCTPoint()
            };
        }

        /// <summary>
        /// Converts Autocad DBText to Custom TextData.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static TextData ToYCTText(this
            DBText text)
        {
            return new TextData
            {
                Text = text.TextString,
                Position = text.Position.ToYCTPoint()
            };
        }

        /// <summary>
        /// Converts Autocad MText to Custom TextData.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static TextData ToYCTText(this
            MText text)
        {
            return new TextData
            {
                Text = text.GetText(),
                Position = text.Location.ToYCTPoint()
            };
        }

    }
}
