/*
 * Rounds the coordinates of a point, or of both end points of a line, to two decimals in place by
 * formatting each value as "0.00" and parsing it back.
 */
using System;
using Welnolia.Tormetro.Core.Geometry;

namespace Welnolia.Tormetro.Operation
{
    static class DoubleConvert
    {
        public static void TwoDigit(this Line3D line)
        {            
            TwoDigit(line.Start);
            TwoDigit(line.End);
        }

        public static void TwoDigit(this Point3D pt)
        {
            pt.X = Convert.ToDouble(pt.X.ToString("0.00"));
            pt.Y = Convert.ToDouble(pt.Y.ToString("0.00"));
            pt.Z = Convert.ToDouble(pt.Z.ToString("0.00"));
        }
    }
}
