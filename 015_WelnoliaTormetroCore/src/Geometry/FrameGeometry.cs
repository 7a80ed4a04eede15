/*
 * Represents a frame as an origin plus two edge vectors, width and height. Any point is origin +
 * u·widthRatio + v·heightRatio through PointAt, which Corners, Contains and the overlap tests
 * build on. Two factories turn four corner points into a frame. TryFromLocalRectangle handles
 * axis-aligned input and takes the minimum corner as origin. TryFromRectangle handles rotated
 * input and picks one canonical origin and edge direction for any starting corner or winding.
 * Overlap tests run a separating-axis check on the XY projection and ignore Z.
 */
using System;

namespace Welnolia.Tormetro.Core.Geometry
{
    internal sealed class FrameGeometry
    {
        /// <summary>
        /// Origin coordinates; ux..uz is the width edge vector and vx..vz is the height edge
        /// vector, both relative to the origin.
        /// </summary>
        private readonly double x;
        private readonly double y;
        private readonly double z;
        private readonly double ux;
        private readonly double uy;
        private readonly double uz;
        private readonly double vx;
        private readonly double vy;
        private readonly double vz;

        // Width is the edge from origin to widthEnd and height is the edge
        // from origin to heightEnd.
        public FrameGeometry(Point3D origin, Point3D widthEnd, Point3D heightEnd)
        {
            // Edges are stored as given, perpendicular or not; TryGetXYRotation is the test for a
            // flat rectangle.
            if (origin == null || widthEnd == null || heightEnd == null)
            {
                throw new ArgumentNullException("Frame geometry points");
            }
            x = origin.X;
            y = origin.Y;
            z = origin.Z;
            ux = widthEnd.X - x;
            uy = widthEnd.Y - y;
            uz = widthEnd.Z - z;
            vx = heightEnd.X - x;
            vy = heightEnd.Y - y;
            vz = heightEnd.Z - z;
        }

        public Point3D Origin
        {
            get { return PointAt(0, 0); }
        }

        public double Width
        {
            get { return Math.Sqrt(ux * ux + uy * uy + uz * uz); }
        }

        public double Height
        {
            get { return Math.Sqrt(vx * vx + vy * vy + vz * vz); }
        }

        public static bool TryFromLocalRectangle(Point3D[] points,
                                                 out FrameGeometry geometry,
                                                 double tolerance = 1e-8)
        {
            geometry = null;
            if (points == null || points.Length != 4)
            {
                return false;
            }
            // The tolerance is absolute, in drawing units, for the corner and edge checks; the Z
            // flatness check below uses a fixed 1e-8 instead.
            if (double.IsNaN(tolerance) || double.IsInfinity(tolerance) || tolerance <= 0)
            {
                return false;
            }

            double min_x = double.PositiveInfinity, min_y = min_x;
            double max_x = double.NegativeInfinity, max_y = max_x;
            foreach (Point3D point in points)
            {
                if (point == null || double.IsNaN(point.X) || double.IsInfinity(point.X) ||
                    double.IsNaN(point.Y) || double.IsInfinity(point.Y) ||
                    double.IsNaN(point.Z) || double.IsInfinity(point.Z))
                {
                    return false;
                }
                min_x = Math.Min(min_x, point.X);
                max_x = Math.Max(max_x, point.X);
                min_y = Math.Min(min_y, point.Y);
                max_y = Math.Max(max_y, point.Y);
            }

            double width = max_x - min_x, height = max_y - min_y;
            // Rejects sizes whose squares overflow, as well as sides no longer than the tolerance.
            if (double.IsInfinity(width * width) || double.IsInfinity(height * height) ||
                width <= tolerance || height <= tolerance)
            {
                return false;
            }

            int corners = 0;
            for (int i = 0; i < 4; ++i)
            {
                Point3D current = points[i], next = points[(i + 1) % 4];
                if (Math.Abs(current.Z - points[0].Z) > 1e-8)
                {
                    return false;
                }
                // Each point must lie on a bounding-box corner: x_side and y_side are 0 for the
                // minimum and 1 for the maximum.
                int x_side = Math.Abs(current.X - min_x) <= tolerance ? 0 :
                    Math.Abs(current.X - max_x) <= tolerance ? 1 : -1;
                int y_side = Math.Abs(current.Y - min_y) <= tolerance ? 0 :
                    Math.Abs(current.Y - max_y) <= tolerance ? 1 : -1;
                if (x_side < 0 || y_side < 0)
                {
                    return false;
                }
                // The bit index x_side + 2*y_side gives each of the four corners its own bit. A
                // repeated corner is therefore caught, and four accepted points fill all four
                // bits.
                int bit = 1 << (x_side + 2 * y_side);
                if ((corners & bit) != 0)
                {
                    return false;
                }
                corners |= bit;

                // Consecutive points must share exactly one coordinate, so the order runs around
                // the perimeter instead of across a diagonal.
                bool horizontal = Math.Abs(current.X - next.X) <= tolerance;
                bool vertical = Math.Abs(current.Y - next.Y) <= tolerance;
                if (horizontal == vertical)
                {
                    return false;
                }
            }

            // Input order and winding are dropped: the origin is the minimum corner, width runs
            // along +X and height runs along +Y. Example: (0,0),(0,5),(10,5),(10,0) gives width 10
            // and height 5.
            geometry = new FrameGeometry(new Point3D(min_x, min_y, points[0].Z),
                                         new Point3D(max_x, min_y, points[0].Z),
                                         new Point3D(min_x, max_y, points[0].Z));
            return true;
        }

        public static bool TryFromRectangle(Point3D[] points,
                                            out FrameGeometry geometry)
        {
            geometry = null;
            if (points == null || points.Length != 4)
            {
                return false;
            }
            foreach (Point3D point in points)
            {
                if (point == null ||
                    double.IsInfinity(point.X) || double.IsNaN(point.X) ||
                    double.IsInfinity(point.Y) || double.IsNaN(point.Y) ||
                    double.IsInfinity(point.Z) || double.IsNaN(point.Z))
                {
                    return false;
                }
            }

            // Points 0, 1 and 3 are taken as the origin and its two neighbours; the rotation test
            // then requires both edges to be flat in Z and perpendicular.
            var oriented = new FrameGeometry(points[0], points[1], points[3]);
            double angle;
            if (!oriented.TryGetXYRotation(out angle))
            {
                return false;
            }
            var expected = oriented.PointAt(1, 1);
            // Point 2 must sit at the fourth corner within a tolerance relative to the longer
            // side, e.g. 1e-7 for a 10-unit side.
            double tolerance = Math.Max(oriented.Width, oriented.Height) * 1e-8;
            if (Math.Abs(expected.X - points[2].X) > tolerance ||
                Math.Abs(expected.Y - points[2].Y) > tolerance ||
                Math.Abs(expected.Z - points[2].Z) > tolerance)
            {
                return false;
            }

            // Rotate equivalent side/orientation choices to one representation.
            int first = oriented.Width > oriented.Height ? 0 :
                oriented.Width < oriented.Height ? 1 : SquareFirstEdge(points);
            // first indexes the start of a long edge: 0 for p0→p1 and 1 for p1→p2.
            var a = points[first];
            var b = points[(first + 1) % 4];
            // If that edge points toward -X, or toward -Y when it is vertical, start at the
            // opposite corner instead, which reverses its direction.
            if (b.X < a.X || (b.X == a.X && b.Y < a.Y))
            {
                first = (first + 2) % 4;
            }
            a = points[first];
            b = points[(first + 1) % 4];
            var c = points[(first + 3) % 4];
            // Positive local handedness means CCW in plan.
            double signed_area = (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
            // A clockwise corner triple is rebuilt from c, with width edge c→(first+2), which is
            // parallel to a→b, and height edge c→a; this turns it counterclockwise. Example:
            // (0,0),(10,0),(10,5),(0,5) and the clockwise (0,0),(0,5),(10,5),(10,0) both give
            // origin (0,0), width to (10,0) and height to (0,5).
            geometry = signed_area < 0 ?
                new FrameGeometry(c, points[(first + 2) % 4], a) :
                new FrameGeometry(a, b, c);
            return true;
        }

        // For equal sides, picks the edge whose +X-facing direction has the greater X, then the
        // greater Y, so every starting corner picks the same edge direction.
        private static int SquareFirstEdge(Point3D[] points)
        {
            double ex = points[1].X - points[0].X, ey = points[1].Y - points[0].Y;
            double fx = points[2].X - points[1].X, fy = points[2].Y - points[1].Y;
            // Each edge is flipped to face +X, or +Y when vertical, so the edges compare by
            // direction and not by starting corner. Example: a square with edges (1,1) and (-1,1)
            // flips the second to (1,-1); X ties at 1, and Y 1 > -1 picks edge 0.
            if (ex < 0 || (ex == 0 && ey < 0)) { ex = -ex; ey = -ey; }
            if (fx < 0 || (fx == 0 && fy < 0)) { fx = -fx; fy = -fy; }
            return ex > fx || (ex == fx && ey > fy) ? 0 : 1;
        }

        public bool TryGetXYRotation(out double radians)
        {
            radians = 0;
            double width = Width;
            double height = Height;
            // Rejects non-finite or near-zero edges and a non-finite origin before any division by
            // width or height.
            if (double.IsNaN(width) || double.IsInfinity(width) ||
                width <= 1e-8 ||
                double.IsNaN(height) || double.IsInfinity(height) ||
                height <= 1e-8 ||
                double.IsNaN(x) || double.IsInfinity(x) ||
                double.IsNaN(y) || double.IsInfinity(y) ||
                double.IsNaN(z) || double.IsInfinity(z))
            {
                return false;
            }
            // Each edge may rise in Z by at most 1e-8 of its length, and the cosine between the
            // edges must be within 1e-8 of zero.
            if (Math.Abs(uz) > width * 1e-8 ||
                Math.Abs(vz) > height * 1e-8 ||
                Math.Abs((ux / width) * (vx / height) +
                         (uy / width) * (vy / height)) > 1e-8)
            {
                return false;
            }
            // Angle of the width edge in the XY plane, in -π..π; e.g. a width edge of (0,3) gives
            // π/2.
            radians = Math.Atan2(uy, ux);
            return true;
        }

        public Point3D PointAt(double widthRatio, double heightRatio)
        {
            // Ratios outside 0..1 extrapolate beyond the frame; (1,1) is the corner opposite the
            // origin.
            return new Point3D(x + ux * widthRatio + vx * heightRatio,
                               y + uy * widthRatio + vy * heightRatio,
                               z + uz * widthRatio + vz * heightRatio);
        }

        public Point3D[] Corners
        {
            get
            {
                // The order is origin, width end, opposite corner, height end, so neighbours in
                // the array share an edge, which HasSeparatingEdge relies on.
                return new[] {
                    PointAt(0, 0), PointAt(1, 0), PointAt(1, 1), PointAt(0, 1),
                };
            }
        }

        public bool Contains(FrameGeometry other)
        {
            var boundary = Corners;
            // Frames are parallelograms and thus convex, so if all four corners are inside or on
            // the boundary, the whole frame is too.
            foreach (Point3D point in other.Corners)
            {
                if (!ViewportTextClip.ContainsPoint(boundary, point))
                {
                    return false;
                }
            }
            return true;
        }

        public bool IntersectsWith(FrameGeometry other)
        {
            // A frame with a side of 2 or less would vanish after the one-unit inset on each side.
            if (Width <= 2 || Height <= 2 || other.Width <= 2 || other.Height <= 2)
            {
                return false;
            }
            // Shrink both frames by one unit on every side so frames that
            // only touch do not count as intersecting.
            var inset_a = InsetCorners();
            var inset_b = other.InsetCorners();
            return !HasSeparatingEdge(inset_a, inset_b, false) &&
                !HasSeparatingEdge(inset_b, inset_a, false);
        }

        // Touching boundaries count, covering text on an edge or vertex of a
        // candidate frame.
        public bool Overlaps(FrameGeometry other)
        {
            var first = Corners;
            var second = other.Corners;
            return !HasSeparatingEdge(first, second, true) &&
                !HasSeparatingEdge(second, first, true);
        }

        private Point3D[] InsetCorners()
        {
            // One unit as a fraction of each side; e.g. width 10 gives 0.1, so the inset spans 1
            // to 9 along that edge.
            double width_ratio = 1 / Width;
            double height_ratio = 1 / Height;
            return new[] {
                PointAt(width_ratio, height_ratio),
                PointAt(1 - width_ratio, height_ratio),
                PointAt(1 - width_ratio, 1 - height_ratio),
                PointAt(width_ratio, 1 - height_ratio),
            };
        }

        private static bool HasSeparatingEdge(Point3D[] first, Point3D[] second,
                                               bool includeBoundary)
        {
            // Only edges 0→1 and 1→2 are tried, because the other two are parallel to them and
            // give the same axes; callers test both frames.
            for (int i = 0; i < 2; ++i)
            {
                var start = first[i];
                var end = first[i + 1];
                // (dy, -dx) is a normal to the edge; projections onto it use X and Y only.
                double normal_x = end.Y - start.Y;
                double normal_y = start.X - end.X;

                double first_low = double.PositiveInfinity;
                double first_high = double.NegativeInfinity;
                double second_low = first_low;
                double second_high = first_high;
                foreach (Point3D point in first)
                {
                    double projection = (point.X - start.X) * normal_x +
                        (point.Y - start.Y) * normal_y;
                    first_low = Math.Min(first_low, projection);
                    first_high = Math.Max(first_high, projection);
                }
                foreach (Point3D point in second)
                {
                    double projection = (point.X - start.X) * normal_x +
                        (point.Y - start.Y) * normal_y;
                    second_low = Math.Min(second_low, projection);
                    second_high = Math.Max(second_high, projection);
                }
                // With includeBoundary, projections that merely touch still count as overlapping;
                // without it, touching separates the frames.
                bool separated = includeBoundary ?
                    first_high < second_low || second_high < first_low :
                    first_high <= second_low || second_high <= first_low;
                if (separated)
                {
                    return true;
                }
            }
            return false;
        }

        public Rectangle Bounds
        {
            get
            {
                Point3D[] corners = Corners;
                var left_bottom = corners[0];
                // This is a separate instance from corners[0]: the loop mutates left_bottom in
                // place, and sharing one point would mix minimum and maximum.
                var right_top = PointAt(0, 0);
                for (int i = 1; i < corners.Length; ++i)
                {
                    left_bottom.X = Math.Min(left_bottom.X, corners[i].X);
                    left_bottom.Y = Math.Min(left_bottom.Y, corners[i].Y);
                    left_bottom.Z = Math.Min(left_bottom.Z, corners[i].Z);
                    right_top.X = Math.Max(right_top.X, corners[i].X);
                    right_top.Y = Math.Max(right_top.Y, corners[i].Y);
                    right_top.Z = Math.Max(right_top.Z, corners[i].Z);
                }
                return new Rectangle { LeftBottom = left_bottom, RightTop = right_top };
            }
        }
    }
}
