/*
 * Tests points and axis-aligned rectangles against a polygon in the XY plane, with an absolute
 * tolerance of 1e-8 that puts near-boundary points inside. Each entry point first runs Validate,
 * which drops a closing duplicate vertex and returns the count the other helpers walk. An invalid
 * polygon makes every test return false. Z only has to be finite.
 */
using System;

namespace Welnolia.Tormetro.Core.Geometry
{
    internal static class ViewportTextClip
    {
        internal const double Tolerance = 1e-8;

        // Interior or boundary.
        internal static bool ContainsPoint(Point3D[] boundary, Point3D point)
        {
            int count;
            // Also false for an invalid boundary or a non-finite point, so false does not prove
            // the point is outside.
            return IsFinite(point) && Validate(boundary, out count) &&
                Contains(boundary, count, point);
        }

        // All four rectangle corners are inside or on the boundary and no
        // boundary edge crosses the rectangle's interior.
        internal static bool ContainsRectangle(Point3D[] boundary, Point3D min, Point3D max)
        {
            int count;
            // The rectangle must be wider and taller than 2×Tolerance, so shrinking it by
            // Tolerance in CrossesInterior leaves a real interior.
            if (!IsFinite(min) || !IsFinite(max) || !Validate(boundary, out count) ||
                !Finite(max.X - min.X) || !Finite(max.Y - min.Y) ||
                max.X - min.X <= 2 * Tolerance || max.Y - min.Y <= 2 * Tolerance)
            {
                return false;
            }
            if (!Contains(boundary, count, min) || !Contains(boundary, count, max) ||
                !Contains(boundary, count, new Point3D(min.X, max.Y, min.Z)) ||
                !Contains(boundary, count, new Point3D(max.X, min.Y, min.Z)))
            {
                return false;
            }
            // Corners alone are not enough for a concave boundary: a notch can reach into the
            // rectangle between corners that are inside, which this edge test catches.
            for (int i = 0; i < count; ++i)
            {
                if (CrossesInterior(boundary[i], boundary[(i + 1) % count], min, max))
                {
                    return false;
                }
            }
            return true;
        }

        // A rectangle corner inside the boundary, a boundary vertex inside the
        // rectangle or any meeting edges count as an intersection.
        internal static bool IntersectsRectangle(Point3D[] boundary, Point3D min, Point3D max)
        {
            int count;
            // Unlike ContainsRectangle, this accepts rectangles of zero width or zero height.
            if (!IsFinite(min) || !IsFinite(max) || !Validate(boundary, out count) ||
                min.X > max.X || min.Y > max.Y)
            {
                return false;
            }
            var corners = new[] {
                min, new Point3D(max.X, min.Y, min.Z), max, new Point3D(min.X, max.Y, min.Z)
            };
            foreach (Point3D corner in corners)
            {
                if (Contains(boundary, count, corner))
                {
                    return true;
                }
            }
            for (int i = 0; i < count; ++i)
            {
                Point3D start = boundary[i], end = boundary[(i + 1) % count];
                // A boundary vertex within the rectangle covers a polygon lying wholly inside it;
                // the edge checks below cover crossings where neither shape has a vertex inside
                // the other.
                if (start.X >= min.X - Tolerance && start.X <= max.X + Tolerance &&
                    start.Y >= min.Y - Tolerance && start.Y <= max.Y + Tolerance)
                {
                    return true;
                }
                for (int j = 0; j < corners.Length; ++j)
                {
                    if (SegmentsMeet(start, end, corners[j], corners[(j + 1) % corners.Length]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool Validate(Point3D[] boundary, out int count)
        {
            count = boundary == null ? 0 : boundary.Length;
            if (count < 3)
            {
                return false;
            }
            for (int i = 0; i < count; ++i)
            {
                if (!IsFinite(boundary[i]))
                {
                    return false;
                }
            }
            // A closing vertex that repeats the first one is dropped before
            // validating the simple topology.
            if (Near(boundary[0], boundary[count - 1]))
            {
                // count now excludes the repeated closing vertex, and callers use this count
                // rather than boundary.Length.
                --count;
            }
            if (count < 3)
            {
                return false;
            }
            double min_x = boundary[0].X, max_x = min_x;
            double min_y = boundary[0].Y, max_y = min_y;
            for (int i = 0; i < count; ++i)
            {
                // Adjacent vertices must differ, including the wrap from last to first, so that no
                // edge has zero length.
                if (Near(boundary[i], boundary[(i + 1) % count]))
                {
                    return false;
                }
                min_x = Math.Min(min_x, boundary[i].X);
                max_x = Math.Max(max_x, boundary[i].X);
                min_y = Math.Min(min_y, boundary[i].Y);
                max_y = Math.Max(max_y, boundary[i].Y);
            }
            double size = Math.Max(max_x - min_x, max_y - min_y);
            // Coordinate differences are at most size, so cross products stay within about
            // 2·size²; the 4·size² check keeps them finite.
            if (!Finite(4 * size * size) || size <= Tolerance)
            {
                return false;
            }
            double signed_area = 0;
            // The fan sum from vertex 0 gives twice the signed area. E.g. the crossed
            // quadrilateral (0,0),(1,1),(1,0),(0,1) gives -1 + 1 = 0 and is rejected.
            for (int i = 1; i < count - 1; ++i)
            {
                signed_area += Cross(boundary[0], boundary[i], boundary[i + 1]);
            }
            if (!Finite(signed_area) || Math.Abs(signed_area) <= Tolerance * size)
            {
                return false;
            }
            for (int first = 0; first < count; ++first)
            {
                for (int second = first + 1; second < count; ++second)
                {
                    // Skips adjacent edge pairs, including the last edge with the first, because
                    // they share a vertex and would always meet.
                    if (second == first + 1 ||
                        (first == 0 && second == count - 1))
                    {
                        continue;
                    }
                    if (SegmentsMeet(boundary[first],
                                     boundary[(first + 1) % count],
                                     boundary[second],
                                     boundary[(second + 1) % count]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static bool Contains(Point3D[] boundary, int count, Point3D point)
        {
            double min_x = boundary[0].X, max_x = min_x;
            double min_y = boundary[0].Y, max_y = min_y;
            for (int i = 1; i < count; ++i)
            {
                min_x = Math.Min(min_x, boundary[i].X);
                max_x = Math.Max(max_x, boundary[i].X);
                min_y = Math.Min(min_y, boundary[i].Y);
                max_y = Math.Max(max_y, boundary[i].Y);
            }
            // Quick rejection using the boundary's bounding box, widened by Tolerance.
            if (point.X < min_x - Tolerance || point.X > max_x + Tolerance ||
                point.Y < min_y - Tolerance || point.Y > max_y + Tolerance)
            {
                return false;
            }
            bool inside = false;
            for (int i = 0; i < count; ++i)
            {
                Point3D a = boundary[i], b = boundary[(i + 1) % count];
                if (OnSegment(a, b, point))
                {
                    return true;
                }
                // Even-odd ray cast toward +X. The half-open Y test counts a vertex on the ray
                // once and skips horizontal edges, so b.Y - a.Y is never zero in the division.
                // Example: for the square (0,0),(2,0),(2,2),(0,2) and point (1,1), only edge
                // (2,0)→(2,2) crosses to the right of x=1, so the point is inside.
                if ((a.Y > point.Y) != (b.Y > point.Y) &&
                    point.X < a.X + (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y))
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        private static bool CrossesInterior(Point3D a, Point3D b, Point3D min, Point3D max)
        {
            // Liang–Barsky clipping of a→b, with t from 0 to 1, against the rectangle shrunk by
            // Tolerance; the midpoint of the clipped span is then checked to be strictly inside.
            double low = 0, high = 1;
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double left = min.X + Tolerance, right = max.X - Tolerance;
            double bottom = min.Y + Tolerance, top = max.Y - Tolerance;
            if (!ClipAxis(a.X, dx, left, right, ref low, ref high) ||
                !ClipAxis(a.Y, dy, bottom, top, ref low, ref high))
            {
                return false;
            }
            double t = low + (high - low) / 2;
            double x = a.X + t * dx, y = a.Y + t * dy;
            return x > left && x < right && y > bottom && y < top;
        }

        private static bool ClipAxis(double origin, double direction,
                                     double min, double max,
                                     ref double low, ref double high)
        {
            // A segment parallel to this axis is kept only if it lies between the slab's sides; an
            // edge running along the rectangle's side sits just outside the shrunk slab.
            if (direction == 0)
            {
                return origin >= min && origin <= max;
            }
            double t0 = (min - origin) / direction;
            double t1 = (max - origin) / direction;
            low = Math.Max(low, Math.Min(t0, t1));
            high = Math.Min(high, Math.Max(t0, t1));
            // Strict, so a segment that touches the shrunk rectangle at only one parameter value
            // does not count.
            return low < high;
        }

        private static bool SegmentsMeet(Point3D a, Point3D b, Point3D c, Point3D d)
        {
            int ab_c = Side(a, b, c), ab_d = Side(a, b, d);
            int cd_a = Side(c, d, a), cd_b = Side(c, d, b);
            // A proper crossing needs strict straddling both ways; collinear or touching cases
            // come from the endpoint-on-segment checks.
            return (ab_c * ab_d < 0 && cd_a * cd_b < 0) ||
                (ab_c == 0 && OnSegment(a, b, c)) || (ab_d == 0 && OnSegment(a, b, d)) ||
                (cd_a == 0 && OnSegment(c, d, a)) || (cd_b == 0 && OnSegment(c, d, b));
        }

        private static int Side(Point3D a, Point3D b, Point3D point)
        {
            double cross = Cross(a, b, point);
            // The tolerance scales with |dx|+|dy| of a→b, so the zero band is about 1e-8 to 1.4e-8
            // units from the line. A zero-length a→b gives scale 0 and cross 0, so Side returns 0.
            double scale = Tolerance * (Math.Abs(b.X - a.X) + Math.Abs(b.Y - a.Y));
            return cross > scale ? 1 : (cross < -scale ? -1 : 0);
        }

        private static bool OnSegment(Point3D a, Point3D b, Point3D point)
        {
            return Side(a, b, point) == 0 &&
                point.X >= Math.Min(a.X, b.X) - Tolerance &&
                point.X <= Math.Max(a.X, b.X) + Tolerance &&
                point.Y >= Math.Min(a.Y, b.Y) - Tolerance &&
                point.Y <= Math.Max(a.Y, b.Y) + Tolerance;
        }

        private static double Cross(Point3D a, Point3D b, Point3D point)
        {
            // Positive when the point is left of a→b, negative when it is right.
            return (b.X - a.X) * (point.Y - a.Y) - (b.Y - a.Y) * (point.X - a.X);
        }

        private static bool Near(Point3D a, Point3D b)
        {
            // Compares X and Y only.
            return Math.Abs(a.X - b.X) <= Tolerance && Math.Abs(a.Y - b.Y) <= Tolerance;
        }

        private static bool IsFinite(Point3D point)
        {
            return point != null &&
                Finite(point.X) && Finite(point.Y) && Finite(point.Z);
        }

        private static bool Finite(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }
    }
}
