/*
 * Converts between AutoCAD geometry and the project's own point, line and text types, and maps
 * points between a block reference's local coordinates and world coordinates. Local-to-world
 * mapping first scales a point by the block's scale factors. It then turns the point by one of
 * four quarter-turn rotations and offsets it by the translation of the block's compound transform.
 * The extents overload applies this to both corners and re-sorts them.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Linq;
using EntityType = Welnolia.Tormetro.Core.Entity;
using GeometryType = Welnolia.Tormetro.Core.Geometry;

namespace Welnolia.Tormetro.Operation
{
    internal static class GeometryConverter
    {
        public static GeometryType.Point3D ToYCTPoint(this Point3d acPt)
        {
            return new GeometryType.Point3D(acPt.X, acPt.Y, acPt.Z);
        }

        public static Point3d ToACPoint(this GeometryType.Point3D nbPt)
        {
            return new Point3d(nbPt.X, nbPt.Y, nbPt.Z);
        }

        /// <summary>
        /// Undoes offset and scale only, with no rotation: (12,8,0) with origin (10,10,0) and scale
        /// (2,2,1) gives (1,-1,0). A zero scale component yields infinity or NaN, since these are
        /// doubles.
        /// </summary>
        public static Point3d ToLocal(this Point3d pt, Point3d origin, Scale3d scaleFactor)
        {
            return new Point3d((pt.X - origin.X) / scaleFactor.X, (pt.Y - origin.Y) / scaleFactor.Y, (pt.Z - origin.Z) / scaleFactor.Z);
        }

        public static Extents3d LocalToWCS(this Extents3d extents, BlockReference blockRef)
        {
            var minPoint = extents.MinPoint.ToYCTPoint().LocalToWCS(blockRef).ToACPoint();
            var maxPoint = extents.MaxPoint.ToYCTPoint().LocalToWCS(blockRef).ToACPoint();

            // A rotation can swap which corner is smaller, so the coordinates are re-sorted. For
            // example, CounterClock90 with scale 1 and translation (10,10) maps min (0,0) to
            // (10,10) and max (2,1) to (9,12), giving (9,10)-(10,12). Z is fixed at 0.
            var left = new Point3d(Math.Min(minPoint.X, maxPoint.X), Math.Min(minPoint.Y, maxPoint.Y), 0);
            var right = new Point3d(Math.Max(minPoint.X, maxPoint.X), Math.Max(minPoint.Y, maxPoint.Y), 0);

            return new Extents3d(left, right);
        }

        public static GeometryType.Point3D LocalToWCS(this GeometryType.Point3D local, BlockReference blockRef)
        {
            var scale = blockRef.ScaleFactors;
            var rotaiton = blockRef.GetYCTRotation();

            var wcs = new GeometryType.Point3D(blockRef.CompoundObjectTransform.Translation.X, blockRef.CompoundObjectTransform.Translation.Y, blockRef.CompoundObjectTransform.Translation.Z);
            // Scaling is applied before rotation, so each factor acts along the block's own axes.
            var localWCS = new GeometryType.Point3D(local.X * scale.X, local.Y * scale.Y, local.Z * scale.Z);

            switch (rotaiton)
            {
                case EntityType.Rotation.Normal:
                    return new GeometryType.Point3D(wcs.X + localWCS.X, wcs.Y + localWCS.Y, wcs.Z + localWCS.Z);
                case EntityType.Rotation.CounterClock90:
                    // A counterclockwise quarter turn maps (x,y) to (-y,x); Z is never rotated,
                    // only scaled and offset.
                    return new GeometryType.Point3D(wcs.X - localWCS.Y, wcs.Y + localWCS.X, wcs.Z + localWCS.Z);
                case EntityType.Rotation.Clock180:
                    return new GeometryType.Point3D(wcs.X - localWCS.X, wcs.Y - localWCS.Y, wcs.Z + localWCS.Z);
                case EntityType.Rotation.CounterClock270:
                    return new GeometryType.Point3D(wcs.X + localWCS.Y, wcs.Y - localWCS.X, wcs.Z + localWCS.Z);
                default:
                    // Any rotation other than these four quarter turns throws rather than being
                    // approximated.
                    throw new ArgumentOutOfRangeException("Invalid rotation.");
            }
        }

        public static GeometryType.Point3D WCSToLocal(this GeometryType.Point3D pt, GeometryType.Point3D origin)
        {
            // A pure offset with no scale or rotation, unlike LocalToWCS.
            return new GeometryType.Point3D(pt.X - origin.X, pt.Y - origin.Y, pt.Z - origin.Z);
        }

        public static GeometryType.Line3D ToYCTLine(this Line line)
        {
            return new GeometryType.Line3D 
            { Start = line.StartPoint.ToYCTPoint(), End = line.EndPoint.ToYCTPoint()};
        }

        public static EntityType.TextData ToYCTText(this DBText text)
        {
            var newText = new EntityType.TextData { Text = text.TextString, Position = text.Position.ToYCTPoint() };
            return newText;
        }

        public static EntityType.TextData ToYCTText(this MText text)
        {
            // MText takes Location and GetText, where DBText uses Position and TextString.
            var newText = new EntityType.TextData { Text = text.GetText(), Position = text.Location.ToYCTPoint() };
            return newText;
        }
    }
}
