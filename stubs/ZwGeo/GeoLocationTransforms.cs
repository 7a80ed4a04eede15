// Stand-in for the host's GIS library: the transforms of a drawing's geolocation (GeoLocationData
// of the host stand-in), done through the coordinate systems of this library.
using System;
using EvnoTec.ZaldeLix.Geometry;

namespace EvnoTec.ZaldeLix.DatabaseServices
{
    public static class GeoLocationTransforms
    {
        /// <summary>
        /// Rebuilds the drawing-to-system matrix from the design and reference points, north and
        /// units: a point p goes to reference + rotation(p - design) * scale, with scale the
        /// metres of one drawing unit over the metres of one system unit (1 for a geographic
        /// system, whose drawing units are degrees).
        /// </summary>
        public static void UpdateTransformationMatrix(this GeoLocationData location)
        {
            GeoCoordinateSystem cs = GeoCoordinateSystem.Create(location.CoordinateSystem);
            double scale = cs == null || cs.Type != GeoCSType.Projection ? 1 : location.HorizontalUnitsScale / cs.UnitScale;
            double angle = Math.PI / 2 - location.NorthDirection.Angle;
            double c = Math.Cos(angle) * scale, s = Math.Sin(angle) * scale;
            Point3d design = location.DesignPoint, reference = location.ReferencePoint;
            location.TransformationMatrix = new[]
            {
                c, -s, reference.X - (c * design.X - s * design.Y),
                s, c, reference.Y - (s * design.X + c * design.Y),
            };
        }

        /// <summary>A drawing point in longitude, latitude and height.</summary>
        public static Point3d TransformToLonLatAlt(this GeoLocationData location, Point3d point)
        {
            if (location.TransformationMatrix == null)
            {
                location.UpdateTransformationMatrix();
            }
            double[] m = location.TransformationMatrix;
            var inSystem = new Point3d(m[0] * point.X + m[1] * point.Y + m[2], m[3] * point.X + m[4] * point.Y + m[5], point.Z);
            Point3d lonLat = Transform(location.CoordinateSystem, "4326", inSystem);
            return new Point3d(lonLat.X, lonLat.Y, (point.Z - location.DesignPoint.Z) * location.VerticalUnitsScale + location.ReferencePoint.Z);
        }

        /// <summary>A point in longitude, latitude and height as a drawing point.</summary>
        public static Point3d TransformFromLonLatAlt(this GeoLocationData location, Point3d lonLatAlt)
        {
            if (location.TransformationMatrix == null)
            {
                location.UpdateTransformationMatrix();
            }
            double[] m = location.TransformationMatrix;
            Point3d q = Transform("4326", location.CoordinateSystem, lonLatAlt);
            double dx = q.X - m[2], dy = q.Y - m[5];
            double det = m[0] * m[4] - m[1] * m[3];
            return new Point3d((m[4] * dx - m[1] * dy) / det, (m[0] * dy - m[3] * dx) / det,
                (lonLatAlt.Z - location.ReferencePoint.Z) / location.VerticalUnitsScale + location.DesignPoint.Z);
        }

        /// <summary>The point in the target system; throws when the pair cannot be transformed.</summary>
        private static Point3d Transform(string source, string target, Point3d point)
        {
            GeoCoordinateSystemTransformer transformer = GeoCoordinateSystemTransformer.Create(source, target);
            if (transformer == null)
            {
                throw new EvnoTec.ZaldeLix.Runtime.Exception(EvnoTec.ZaldeLix.Runtime.ErrorStatus.InvalidInput, "no transform between the coordinate systems");
            }
            return transformer.transformPoint(point);
        }
    }
}
