/*
 * Converts points between world coordinates and fractions of a rectangle measured from its
 * LeftBottom corner; WCSToRelative and RelativeToWCS undo each other, and Frame maps its stored
 * relative rectangles through RelativeToWCS.
 */
using System;
using Welnolia.Tormetro.Core.Geometry;

namespace Welnolia.Tormetro.Core.Entity
{
    internal static class GeometryExtension
    {
        /// <summary>
        ///     WCS转图框相对图框
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static Point3D WCSToRelative(this Point3D pt, Rectangle rect)
        {
            // Example: rect (100,50)-(500,250) and point (300,100) give (0.5,0.25); Z is dropped,
            // and a zero-width or zero-height rect divides by zero.
            var point = new Point3D(
                (pt.X - rect.LeftBottom.X)/Math.Abs(rect.RightTop.X - rect.LeftBottom.X),
                (pt.Y - rect.LeftBottom.Y)/Math.Abs(rect.RightTop.Y - rect.LeftBottom.Y),
                0);
            return point;
        }

        /// <summary>
        ///     图框相对WCS
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static Point3D RelativeToWCS(this Point3D pt, Rectangle rect)
        {
            var point = new Point3D(
                pt.X*Math.Abs(rect.RightTop.X - rect.LeftBottom.X) + rect.LeftBottom.X,
                pt.Y*Math.Abs(rect.RightTop.Y - rect.LeftBottom.Y) + rect.LeftBottom.Y,
                0);
            return point;
        }
    }
}
