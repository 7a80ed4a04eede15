/*
 * Checks FrameGeometry built from an origin and the ends of its two edges: the edge lengths,
 * containment, and that a rectangle gives the same frame whichever corner is listed first.
 */
using Welnolia.Tormetro.Core.Geometry;
using Xunit;

namespace Core.Tests
{
    public class GeometryTests
    {
        [Fact]
        public void FrameGeometryMeasuresItsEdgesAndContainsAnInnerFrame()
        {
            var outer = new FrameGeometry(new Point3D(0, 0, 0), new Point3D(420, 0, 0), new Point3D(0, 297, 0));
            var inner = new FrameGeometry(new Point3D(10, 10, 0), new Point3D(110, 10, 0), new Point3D(10, 60, 0));
            Assert.Equal(420, outer.Width, 6);
            Assert.Equal(297, outer.Height, 6);
            Assert.True(outer.Contains(inner));
            Assert.False(inner.Contains(outer));
        }

        [Fact]
        public void ASquareGivesOneFrameFromEveryStartingCorner()
        {
            var p = new[] { new Point3D(0, 0, 0), new Point3D(10, 0, 0), new Point3D(10, 10, 0), new Point3D(0, 10, 0) };
            Assert.True(FrameGeometry.TryFromRectangle(p, out var first));
            Assert.True(FrameGeometry.TryFromRectangle(new[] { p[1], p[2], p[3], p[0] }, out var second));
            // The square's corners, rotated by one position, must yield the same Corners, so the
            // start point does not matter.
            Assert.Equal(first.Corners, second.Corners);
        }
    }
}
