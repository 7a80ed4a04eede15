/*
 * Converts points, lines and text between the CAD API types and the Core types, and maps
 * block-local coordinates into world coordinates. The extents overload of LocalToWCS sends both
 * corners through the point overload and then rebuilds an axis-aligned box. The point overload
 * reads scale, quarter-turn rotation and translation from the block reference.
 */
using System;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;

namespace Welnolia.Tormetro.Operation
{
    static class GeometryConverter
    {
        public static Point3D ToYCTPoint(this GrxCAD.Geometry.Point3d acPt)
        {
            return new Point3D(acPt.X, acPt.Y, acPt.Z);
        }
        public static GrxCAD.Geometry.Point3d ToACPoint(this Point3D nbPt)
        {
            return new GrxCAD.Geometry.Point3d(nbPt.X, nbPt.Y, nbPt.Z);
        }
        /// <summary>
        /// Subtracts the origin and divides each axis by its scale. For example, pt (12, 8, 0) with
        /// origin (2, 2, 0) and scale (2, 2, 1) gives (5, 3, 0). A zero scale component yields an
        /// infinite or NaN coordinate.
        /// </summary>
        public static GrxCAD.Geometry.Point3d ToLocal(this GrxCAD.Geometry.Point3d pt,
            GrxCAD.Geometry.Point3d origin, GrxCAD.Geometry.Scale3d scaleFactor)
        {
            return new GrxCAD.Geometry.Point3d((pt.X - origin.X)/scaleFactor.X,
                (pt.Y - origin.Y)/scaleFactor.Y,
                (pt.Z - origin.Z)/scaleFactor.Z);
        }

        /// <summary>
        /// Rotation can leave the mapped min corner above the mapped max, so each component is
        /// reordered, and Z is set to 0. For example, local box (0,0)-(2,1) under ROTATE90 with
        /// translation (10,0) and unit scale maps to (10,0) and (9,2), giving the box (9,0)-(10,2).
        /// </summary>
        public static GrxCAD.DatabaseServices.Extents3d LocalToWCS(this GrxCAD.DatabaseServices.Extents3d extents,
            GrxCAD.DatabaseServices.BlockReference blockRef)
        {
            var yctMin = extents.MinPoint.ToYCTPoint().LocalToWCS(blockRef).ToACPoint();
            var yctMax = extents.MaxPoint.ToYCTPoint().LocalToWCS(blockRef).ToACPoint();
            var minPoint =
                new GrxCAD.Geometry.Point3d(Math.Min(yctMin.X, yctMax.X), Math.Min(yctMin.Y, yctMax.Y), 0);
            var maxPoint =
                new GrxCAD.Geometry.Point3d(Math.Max(yctMin.X, yctMax.X), Math.Max(yctMin.Y, yctMax.Y), 0);
            return new GrxCAD.DatabaseServices.Extents3d(minPoint, maxPoint);
        }
        /// <summary>
        /// Scales the local point per axis, applies the quarter turn from GetYCTRotation, then adds
        /// the translation. Any other rotation value throws ArgumentOutOfRangeException.
        /// </summary>
        public static Point3D LocalToWCS(this Point3D local,
            GrxCAD.DatabaseServices.BlockReference blockRef)
        {
            var scaleFactor = blockRef.ScaleFactors;
            var basePt = blockRef.Position.ToYCTPoint();
            var insertPt = new Point3D(basePt.X*scaleFactor.X,
                basePt.Y*scaleFactor.Y,
                basePt.Z*scaleFactor.Z);
            var rotate = blockRef.GetYCTRotation();

            // The offset added in every case below is the translation part of
            // CompoundObjectTransform.
            insertPt = new Point3D(
                blockRef.CompoundObjectTransform.Translation.X,
                blockRef.CompoundObjectTransform.Translation.Y,
                blockRef.CompoundObjectTransform.Translation.Z);
            var wcs = new Point3D(local.X*scaleFactor.X,
                local.Y*scaleFactor.Y,
                local.Z*scaleFactor.Z);
            switch (rotate)
            {
                case Rotation.ROTATE0:
                    return new Point3D(insertPt.X + wcs.X,
                       insertPt.Y + wcs.Y,
                       insertPt.Z + wcs.Z);
                // A counterclockwise quarter turn maps (x, y) to (-y, x), so a scaled offset of
                // (3, 1) becomes (-1, 3). Z is only translated in every case.
                case Rotation.ROTATE90:
                    return new Point3D(insertPt.X - wcs.Y,
                       insertPt.Y + wcs.X,
                       insertPt.Z + wcs.Z);
                case Rotation.ROTATE180:
                    return new Point3D(insertPt.X - wcs.X,
                       insertPt.Y - wcs.Y,
                       insertPt.Z + wcs.Z);
                // Maps (x, y) to (y, -x), so a scaled offset of (3, 1) becomes (1, -3).
                case Rotation.ROTATE270:
                    return new Point3D(insertPt.X + wcs.Y,
                       insertPt.Y - wcs.X,
                       insertPt.Z + wcs.Z);
                default:
                    throw new ArgumentOutOfRangeException("Invalid rotation.");
            }
        }

        /// <summary>
        /// Subtracts the origin only, with no scale or rotation, so it undoes LocalToWCS only for
        /// unrotated, unscaled blocks whose origin is the translation.
        /// </summary>
        public static Point3D WCSToLocal(this Point3D pt, Point3D origin)
        {
            return new Point3D(pt.X - origin.X,
                pt.Y - origin.Y,
                pt.Z - origin.Z);
        }

        public static Line3D ToYCTLine(this GrxCAD.DatabaseServices.Line line)
        {
            return new Line3D()
            {
                Start = line.StartPoint.ToYCTPoint(),
                End = line.EndPoint.ToYCTPoint()
            };
        }
        public static TextData ToYCTText(this GrxCAD.DatabaseServices.DBText text)
        {
            return new TextData()
            {
                Text = text.TextString,
                Position = text.Position.ToYCTPoint()
            };
        }
        /// <summary>
        /// MText reads its string through GetText and its point from Location, while DBText above
        /// uses TextString and Position.
        /// </summary>
        public static TextData ToYCTText(this GrxCAD.DatabaseServices.MText text)
        {
            return new TextData()
            {
                Text = text.GetText(),
                Position = text.Location.ToYCTPoint()
            };
        }
    }
}
