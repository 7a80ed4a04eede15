/*
 * Checks SelectRegionForm's title-region picking. Clicking a region button takes the window from a
 * FakeJigger, and OK stores it relative to the frame bounds. The static GetSelectRectByOgignFrame
 * moves a relative region onto a frame of another size, anchored at a corner.
 */
using System.Linq;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Views.Window;
using Xunit;

namespace Views.Tests
{
    public class SelectRegionFormTests
    {
        private static string Corners(Rectangle rect) =>
            string.Format("{0},{1}-{2},{3}", rect.LeftBottom.X, rect.LeftBottom.Y, rect.RightTop.X, rect.RightTop.Y);

        [Fact]
        public void PickedTitleRegionIsStoredRelativeToTheFrame()
        {
            Settings.Isolate();
            // The frame bounds are 100,50 to 200,100, so 100 wide and 50 high. The pick 110,60 to
            // 160,80 becomes (110-100)/100 = 0.1, (60-50)/50 = 0.2, (160-100)/100 = 0.6 and
            // (80-50)/50 = 0.6.
            var jigger = new FakeJigger { Window = Settings.Rect(110, 60, 160, 80) };
            var frames = FrameCollection.Instance;
            var frame = frames.ToArray()[0];
            using (var form = new SelectRegionForm(new FakeDatabase(), jigger, frame, frames, Settings.Rect(100, 50, 200, 100), Rotation.Rotation0))
            {
                form.Show();
                Application.DoEvents();
                Assert.Equal(6, form.Controls.OfType<Button>().Count(b => b.Visible));
                form.Controls.OfType<Button>().First(b => b.Name == "btnRegion0").PerformClick();
                form.Controls.OfType<Button>().First(b => b.Name == "btnOK").PerformClick();

                Assert.False(form.Cancelled);
                Assert.Equal("0.1,0.2-0.6,0.6", Corners(frame.RelTitleRect));
            }
        }

        [Fact]
        public void RegionKeepsItsDistanceToTheAnchorCornerOnALargerFrame()
        {
            // A title block 10 from the right and bottom edges of a 100 x 50 frame stays 10 from them on 300 x 80.
            var rel = Settings.Rect(0.5, 0.2, 0.9, 0.6);
            // On the 100 x 50 frame, rel spans 50,10 to 90,30, which is 40 by 20. With the RB
            // anchor the expected size stays 40 by 20 and the right edge stays 10 in, so x runs
            // from 300-10-40 = 250 to 290 and y from 10 to 30.
            var moved = SelectRegionForm.GetSelectRectByOgignFrame(Settings.Rect(0, 0, 100, 50), rel, FrameTextRectSettingAnthor.RB, Settings.Rect(0, 0, 300, 80));
            Assert.Equal("250,10-290,30", Corners(moved));
        }
    }
}
