/*
 * Checks that an out-of-range coordinate is clamped into range and then counts as validated.
 */
using BelbeRio.ViewModel.GeoLocationWindow;
using Xunit;

namespace BelbeRio.Tests
{
    public class GeoLocationRangeTests
    {
        [Fact]
        public void OutOfRangeLocationIsClampedBeforeTheDialogOpens()
        {
            var input = new LatitudeAndLongitude { Longitude = 181, Latitude = -91 };
            Assert.False(input.IsLongitudeInRange());

            // Each value is clamped to its bound: 181 becomes 180 and -91 becomes -90.
            input.ConverToInRange();

            Assert.Equal(180, input.Longitude);
            Assert.Equal(-90, input.Latitude);
            Assert.True(input.IsValidated);
        }
    }
}
