/*
 * Axis-aligned rectangle given by two corners, assumed ordered so that LeftBottom is at or below
 * and left of RightTop; nothing here enforces that order. Contains counts shared edges as inside.
 * IntersectsWith shrinks both rectangles by one unit per side before testing.
 */
using System.Drawing;


namespace Welnolia.Tormetro.Core.Geometry
{
    class Rectangle
    {
        /// <summary>
        /// 左下点
        /// </summary>
        public Point3D LeftBottom { get; set; }
        /// <summary>
        /// 右上点
        /// </summary>
        public Point3D RightTop { get; set; }

        /// <summary>
        /// 是否包含
        /// </summary>
        /// <param name="rectangle"></param>
        /// <returns></returns>
        public bool Contains(Rectangle rectangle)
        {
            if (rectangle.LeftBottom.X < LeftBottom.X ||
                    rectangle.LeftBottom.Y < LeftBottom.Y)
            {
                return false;
            }
            if (rectangle.RightTop.X > RightTop.X ||
                rectangle.RightTop.Y > RightTop.Y)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 是否相交
        /// </summary>
        /// <param name="rectangle"></param>
        /// <returns></returns>
        public bool IntersectsWith(Rectangle rectangle)
        {
            //因为线的原因 X可能会缩小1个单位
            var r1 = new RectangleF((float)LeftBottom.X + 1, (float)LeftBottom.Y + 1, (float)(RightTop.X - LeftBottom.X) - 2, (float)(RightTop.Y - LeftBottom.Y) - 2);
            // Values are narrowed to float, so near 1,000,000 the step between representable
            // coordinates is 0.0625.
            var r2 = new RectangleF((float)rectangle.LeftBottom.X + 1, (float)rectangle.LeftBottom.Y + 1, (float)(rectangle.RightTop.X - rectangle.LeftBottom.X) - 2, (float)(rectangle.RightTop.Y - rectangle.LeftBottom.Y) - 2);
            // RectangleF.IntersectsWith uses strict comparisons, so shrunk rectangles that only
            // touch do not intersect.
            return r1.IntersectsWith(r2);
        }

        public override bool Equals(object obj)
        {
            if (base.Equals(obj)) return true;
            if (!(obj is Rectangle)) return false;
            var temp = obj as Rectangle;
            // Corners compare through Point3D.Equals, which is exact in X, Y and Z.
            return object.Equals(temp.LeftBottom, LeftBottom) && object.Equals(temp.RightTop, RightTop);
        }

        public override string ToString()
        {
            return string.Format("LeftBottom{0},RightTop{1}", LeftBottom, RightTop);
        }
    }
}
