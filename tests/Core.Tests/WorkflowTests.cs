/*
 * Covers four pieces of workflow support through their public calls: the batch drawing-open
 * handshake, polygon clipping for viewport text, the background job manager and plotter media
 * naming. One BatchDrawingOpen instance is walked through defer, retry, confirm and a late failure
 * to show that the first outcome sticks. A second instance, given no outcome, shows that waiting
 * reports a cancel message. The job test uses real threads, so it waits on an event and polls with
 * bounded sleeps instead of assuming timing.
 */
using System;
using System.Drawing;
using System.Threading;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Plotter;
using Xunit;

namespace Core.Tests
{
    public class WorkflowTests
    {
        [Fact]
        public void BatchOpenKeepsTheFirstOutcomeAndRefusesAnEmptySpace()
        {
            var open = new BatchDrawingOpen("/tmp/a.dwg");
            // Path matching ignores case, but a bare file name does not match the full path.
            Assert.True(open.Matches("/TMP/A.DWG"));
            Assert.False(open.Matches("a.dwg"));
            open.Defer();
            // After Defer, only the first StartRetry succeeds.
            Assert.True(open.StartRetry());
            Assert.False(open.StartRetry());
            // An empty space name is refused with InvalidDataException, and the refusal does not
            // count as the outcome, since the next Confirm still succeeds.
            Assert.Throws<System.IO.InvalidDataException>(() => open.Confirm(new object(), ""));
            Assert.True(open.Confirm("doc", "Model"));
            // Fail after a successful Confirm is ignored: Error stays null and WaitForDocument
            // returns true even though its predicate returns false.
            open.Fail("late");
            Assert.Null(open.Error);
            Assert.True(open.WaitForDocument(_ => false));

            var cancelled = new BatchDrawingOpen("/tmp/b.dwg");
            // With no outcome set, waiting fails and sets Error to the cancel message, even though
            // the predicate returns true.
            Assert.False(cancelled.WaitForDocument(_ => true));
            Assert.Equal("已取消开图", cancelled.Error);
        }

        [Fact]
        public void ViewportClipTestsPointsAndRectanglesAgainstAPolygon()
        {
            var square = new[] { new Point3D(0, 0, 0), new Point3D(10, 0, 0), new Point3D(10, 10, 0), new Point3D(0, 10, 0) };
            Assert.True(ViewportTextClip.ContainsPoint(square, new Point3D(5, 5, 0)));
            Assert.False(ViewportTextClip.ContainsPoint(square, new Point3D(11, 5, 0)));
            Assert.True(ViewportTextClip.ContainsRectangle(square, new Point3D(1, 1, 0), new Point3D(9, 9, 0)));
            // The rectangle from (5,5) to (15,15) overhangs the 10 by 10 square, so it is not
            // contained but does intersect it; the one from (20,20) to (30,30) lies wholly
            // outside.
            Assert.False(ViewportTextClip.ContainsRectangle(square, new Point3D(5, 5, 0), new Point3D(15, 15, 0)));
            Assert.True(ViewportTextClip.IntersectsRectangle(square, new Point3D(5, 5, 0), new Point3D(15, 15, 0)));
            Assert.False(ViewportTextClip.IntersectsRectangle(square, new Point3D(20, 20, 0), new Point3D(30, 30, 0)));
        }

        [Fact]
        public void BackgroundJobRunsUntilAskedToStop()
        {
            var manager = new AsyncManager();
            var started = new ManualResetEvent(false);
            Action<AsyncContext> job = context =>
            {
                started.Set();
                while (!context.NeedStop) Thread.Sleep(10);
            };
            var running = manager.BeginInvoke(job);
            // The job sets the event once it runs, so IsRunning is only checked after the job has
            // really started; the 5000 ms bound keeps a hung start from blocking the test.
            Assert.True(started.WaitOne(5000));
            Assert.True(manager.IsRunning(job));
            // The loop ends only when NeedStop turns true, so completion shows that the stop
            // request reached the job's context.
            manager.StopInvoke(job);
            // The job's context leaves the list in the completion callback, which runs just after IsCompleted turns true.
            for (int i = 0; i < 500 && manager.IsRunning(job); i++) Thread.Sleep(10);
            // The poll gives up after 500 rounds of 10 ms, about five seconds, so these asserts
            // still run even if the context never leaves the list.
            Assert.True(running.IsCompleted);
            Assert.False(manager.IsRunning(job));
        }

        [Fact]
        public void GeneratedMediaNamesMatchOnTheirSizeSuffix()
        {
            string name = PlotterConfigHelper.GetRasterMediaName("A3", new Size(420, 297));
            Assert.Equal("YCT A3 (420.00 x 297.00 mm) [Raster]", name);
            // Matching ignores the middle name and the case of the trailing tag, but a name
            // without the leading prefix does not match.
            Assert.True(PlotterConfigHelper.MatchesGeneratedMediaSize("YCT other (420.00 x 297.00 mm) [raster]", name));
            Assert.False(PlotterConfigHelper.MatchesGeneratedMediaSize("other (420.00 x 297.00 mm) [Raster]", name));
            // "a4.landscape" is expected to give width 297 and height 210, and an unknown name
            // gives SizeF.Empty.
            Assert.Equal(new SizeF(297, 210), PlotterConfigHelper.GetPaperSize("a4.landscape"));
            Assert.Equal(SizeF.Empty, PlotterConfigHelper.GetPaperSize("unknown"));
        }
    }
}
