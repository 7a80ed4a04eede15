/*
 * Checks frame sizes under the two calculation modes and the names, size and ID of a lengthened
 * standard frame. Also checks how a sheet size is classified into a series and extent, and the
 * scale and tolerance of the dimension check.
 */
using System.Drawing;
using Welnolia.Tormetro.Core.Entity;
using Xunit;

namespace Core.Tests
{
    [Collection("CoreData")]
    public class FrameTests
    {
        [Fact]
        public void StandardModeUsesTheFixedTableAndRoundUpComputesTheWidth()
        {
            var settings = YCTSettings.Instance;
            var old = settings.StandardFrameSizeCalcMode;
            try
            {
                settings.StandardFrameSizeCalcMode = FrameSizeCalcMode.Standard;
                int width, height;
                Frame.FrameQuerier.GetSize(FrameSize.A1, FrameExtent.Two, out width, out height);
                // The fixed table gives 1051, and RoundUp gives 1052, consistent with 841 × 1.25 =
                // 1051.25 taken up to the next millimetre.
                Assert.Equal(new Size(1051, 594), new Size(width, height));

                settings.StandardFrameSizeCalcMode = FrameSizeCalcMode.RoundUp;
                Frame.FrameQuerier.GetSize(FrameSize.A1, FrameExtent.Two, out width, out height);
                Assert.Equal(1052, width);
            }
            finally
            {
                settings.StandardFrameSizeCalcMode = old;
            }
        }

        [Fact]
        public void StandardFrameNamesShowTheExtentAsAFraction()
        {
            var frame = new Frame(FrameSize.A3, FrameExtent.Six, DirectionMode.Portrait);
            // Portrait A3 with FrameExtent.Six is 297 wide and 735 = 420 × 1.75 long, matching
            // "+3/4" in the name and "+0.75" in the media name. The ID works out to 3003006.
            Assert.Equal("A3+3/4", frame.DisplayName);
            Assert.Equal("A3+0.75", frame.MediaName);
            Assert.Equal(new Size(297, 735), frame.MeasurementWithDirection);
            Assert.Equal(3 * 1000000 + 3 * 1000 + 6, frame.ID);
        }

        [Fact]
        public void TryClassifyFindsTheSeriesOfALengthenedSheet()
        {
            FrameSize size; FrameExtent extent; FrameRounding rounding;
            // 1261 is 841 × 1.5 rounded down, so 594 × 1261 is classified as A1 with
            // FrameExtent.Four, while 500 × 300 matches no series.
            Assert.True(FrameSizeRules.TryClassify(new Size(594, 1261), out size, out extent, out rounding));
            Assert.Equal(FrameSize.A1, size);
            Assert.Equal(FrameExtent.Four, extent);
            Assert.False(FrameSizeRules.TryClassify(new Size(500, 300), out size, out extent, out rounding));
        }

        [Fact]
        public void DimensionCheckDerivesTheScaleAndAcceptsSmallErrors()
        {
            var frame = new Frame(FrameSize.A3, FrameExtent.Zero);
            // A 42000 × 29700 rectangle over A3's 420 × 297 gives scale 100 exactly.
            var exact = FrameDimensionCompatibility.Check(frame, 42000, 29700, Rotation.Rotation0, false, false, 1);
            Assert.True(exact.Accepted && exact.Exact);
            Assert.Equal(100, exact.Scale);

            // 42150 × 29750 is off by 0.36% and 0.17% from scale 100. It is accepted only when the
            // first boolean argument is true.
            var near = FrameDimensionCompatibility.Check(frame, 42150, 29750, Rotation.Rotation0, true, false, 1);
            Assert.True(near.Accepted);
            Assert.False(FrameDimensionCompatibility.Check(frame, 42150, 29750, Rotation.Rotation0, false, false, 1).Accepted);
            // a portrait rectangle does not fit a landscape frame that is not rotated
            Assert.False(FrameDimensionCompatibility.Check(frame, 29700, 42000, Rotation.Rotation0, true, false, 1).Accepted);
        }
    }
}
