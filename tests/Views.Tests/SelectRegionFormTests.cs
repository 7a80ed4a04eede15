using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Welnolia.Tormetro.Views.Window;
using Xunit;

namespace Views.Tests
{
    public class SelectRegionFormTests
    {
        private static string Corners(object rect) =>
            string.Format("{0},{1}-{2},{3}", Core.Get(Core.Get(rect, "LeftBottom"), "X"), Core.Get(Core.Get(rect, "LeftBottom"), "Y"),
                Core.Get(Core.Get(rect, "RightTop"), "X"), Core.Get(Core.Get(rect, "RightTop"), "Y"));

        [Fact]
        public void PickedTitleRegionIsStoredRelativeToTheFrame()
        {
            Settings.Isolate();
            var jigger = new Fake("Interface.IJigger");
            jigger.Answers["SelectWindow"] = args => { args[args.Length - 1] = Core.Rect(110, 60, 160, 80); return true; };
            var frames = Core.Get(Core.Type("Entity.FrameCollection"), "Instance");
            var frame = Core.Call(frames, "ToArray") is Array all ? all.GetValue(0) : null;
            var form = (SelectRegionForm)Activator.CreateInstance(typeof(SelectRegionForm), BindingFlags.Public | BindingFlags.Instance, null,
                new[] { new Fake("Interface.IDatabase").Instance, jigger.Instance, frame, frames, Core.Rect(100, 50, 200, 100), Core.Enum("Entity.Rotation", "Rotation0") }, null);
            using (form)
            {
                form.Show();
                Application.DoEvents();
                Assert.Equal(6, form.Controls.OfType<Button>().Count(b => b.Visible));
                form.Controls.OfType<Button>().First(b => b.Name == "btnRegion0").PerformClick();
                form.Controls.OfType<Button>().First(b => b.Name == "btnOK").PerformClick();

                Assert.False(form.Cancelled);
                Assert.Equal("0.1,0.2-0.6,0.6", Corners(Core.Get(frame, "RelTitleRect")));
            }
        }

        [Fact]
        public void RegionKeepsItsDistanceToTheAnchorCornerOnALargerFrame()
        {
            // A title block 10 from the right and bottom edges of a 100 x 50 frame stays 10 from them on 300 x 80.
            var rel = Core.Rect(0.5, 0.2, 0.9, 0.6);
            var moved = Core.Call(typeof(SelectRegionForm), "GetSelectRectByOgignFrame", Core.Rect(0, 0, 100, 50), rel,
                Core.Enum("Entity.FrameTextRectSettingAnthor", "RB"), Core.Rect(0, 0, 300, 80));
            Assert.Equal("250,10-290,30", Corners(moved));
        }
    }
}
