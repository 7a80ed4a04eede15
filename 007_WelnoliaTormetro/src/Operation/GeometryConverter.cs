/*
 * Converts points, lines and texts between the ZaldeLix drawing types and the Tormetro core types,
 * and maps points from a block reference's local space to world coordinates. Point conversions
 * copy X, Y and Z one to one, and the line and text converters build on them. LocalToWCS scales a
 * local point, then applies one of four quarter-turn rotations around the translation of the
 * block's compound transform; the extent overload runs both corners through it.
 */
using AcBr = EvnoTec.ZaldeLix.DatabaseServices.BlockReference;
using YctPoint = Welnolia.Tormetro.Core.Geometry.Point3D;
using AcPoint = EvnoTec.ZaldeLix.Geometry.Point3d;
using EvnoTec.ZaldeLix.DatabaseServices;
using Welnolia.Tormetro.Core.Geometry;
using System;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Common;
using EvnoTec.ZaldeLix.Geometry;

namespace Welnolia.Tormetro.Operation
{
    internal static class GeometryConverter
    {
        public static YctPoint ToYCTPoint(this AcPoint acPt)
        {
            return new YctPoint(acPt.X, acPt.Y, acPt.Z);
        }

        public static AcPoint ToACPoint(this YctPoint nbPt)
        {
            return new AcPoint(nbPt.X, nbPt.Y, nbPt.Z);
        }

        /// <summary>
        /// Subtracts the origin and divides each axis by its scale, e.g. (12,8,0) with origin
        /// (2,2,0) and scale (2,2,1) gives (5,3,0).
        /// </summary>
        public static AcPoint ToLocal(this AcPoint pt, AcPoint origin, Scale3d scaleFactor)
        {
            return new AcPoint((pt.X - origin.X)/scaleFactor.X, (pt.Y - origin.Y)/scaleFactor.Y, (pt.Z - origin.Z)/scaleFactor.Z);
        }

        public static Extents3d LocalToWCS(this Extents3d extents, AcBr blockRef)
        {
            var min = LocalToWCS(extents.MinPoint.ToYCTPoint(), blockRef).ToACPoint();
            var max = LocalToWCS(extents.MaxPoint.ToYCTPoint(), blockRef).ToACPoint();

            // Rotation can swap corners, so each axis is re-sorted into min and max and Z is
            // flattened to 0; e.g. Rotation180, translation (10,10), scale 1 maps local
            // (0,0)-(2,1) to (10,10) and (8,9), giving (8,9)-(10,10).
            var minPt = new AcPoint(Math.Min(min.X, max.X), Math.Min(min.Y, max.Y), 0);
            var maxPt = new AcPoint(Math.Max(min.X, max.X), Math.Max(min.Y, max.Y), 0);

            return new Extents3d(minPt, maxPt);
        }

        public static YctPoint LocalToWCS(this YctPoint local, AcBr blockRef)
        {
            var scale = blockRef.ScaleFactors;
            YctPoint pt = blockRef.Position.ToYCTPoint();
            YctPoint basePt = new YctPoint(pt.X * scale.X, pt.Y * scale.Y, pt.Z * scale.Z);
            var rotation = blockRef.GetYCTRotation();
            Vector3d trans = blockRef.CompoundObjectTransform.Translation;

            // The compound transform's translation is the origin every rotation case below adds
            // to.
            basePt = new YctPoint(trans.X, trans.Y, trans.Z);
            YctPoint sPt = new YctPoint(local.X * scale.X, local.Y * scale.Y, local.Z * scale.Z);

            // Only quarter turns are handled and Z is added unrotated; e.g. Rotation90 maps scaled
            // (1,0) to base plus (0,1). Any other value throws.
            switch (rotation)
            {
                case Rotation.Rotation0:
                    return new YctPoint(basePt.X + sPt.X, basePt.Y + sPt.Y, basePt.Z + sPt.Z);
                case Rotation.Rotation90:
                    return new YctPoint(basePt.X - sPt.Y, basePt.Y + sPt.X, basePt.Z + sPt.Z);
                case Rotation.Rotation180:
                    return new YctPoint(basePt.X - sPt.X, basePt.Y - sPt.Y, basePt.Z + sPt.Z);
                case Rotation.Rotation270:
                    return new YctPoint(basePt.X + sPt.Y, basePt.Y - sPt.X, basePt.Z + sPt.Z);
                default:
                    throw new ArgumentOutOfRangeException("Invalid rotation.");
            }
        }

        public static YctPoint WCSToLocal(this YctPoint pt, YctPoint origin)
        {
            return new YctPoint(pt.X - origin.X, pt.Y - origin.Y, pt.Z - origin.Z);
        }

        public static Line3D ToYCTLine(this Line line)
        {
            return new Line3D
            {
                Start = line.StartPoint.ToYCTPoint(),
                End = line.EndPoint.ToYCTPoint()
            };
        }

        public static TextData ToYCTText(this DBText text)
        {
            return new TextData
            {
                Text = text.TextString,
                Position = text.Position.ToYCTPoint()
            };
        }

        /// <summary>
        /// The text comes from GetText and the position from Location, where the DBText overload
        /// uses Position.
        /// </summary>
        public static TextData ToYCTText(this MText text)
        {
            return new TextData
            {
                Text = text.GetText(),
                Position = text.Location.ToYCTPoint()
            };
        }
    }
}
