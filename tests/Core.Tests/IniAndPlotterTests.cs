/*
 * Checks UtilityHelper's INI reading, writing and section removal. Also checks that
 * ZwPlotterConfig.SavePmp rewrites the paper list with one entry per frame in FrameCollection.
 */
using System;
using System.IO;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Plotter;
using Xunit;

namespace Core.Tests
{
    [Collection("CoreData")]
    public class IniAndPlotterTests
    {
        [Fact]
        public void IniValuesAreWrittenReadAndRemovedBySectionWithoutTouchingTheRest()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
            try
            {
                File.WriteAllLines(path, new[] { "; comment", "[Meta]", "name=old", "[Other]", "keep=1" });
                // Section and key names match without regard to case, so "meta"/"NAME" updates
                // name=old in place. A new key joins the existing section, and an unknown section
                // is created.
                UtilityHelper.WriteIni("meta", "NAME", "new", path);
                UtilityHelper.WriteIni("Meta", "added", "2", path);
                UtilityHelper.WriteIni("Fresh", "k", "v", path);
                Assert.Equal("new", UtilityHelper.ReadIni("Meta", "name", null, path));
                Assert.Equal("2", UtilityHelper.ReadIni("Meta", "added", null, path));
                Assert.Equal("v", UtilityHelper.ReadIni("Fresh", "k", null, path));
                // A missing key returns the default passed in.
                Assert.Equal("fallback", UtilityHelper.ReadIni("Meta", "missing", "fallback", path));

                // Removing Meta must leave the other section and the leading comment line
                // untouched.
                UtilityHelper.DeleteIniSection("Meta", path);
                Assert.Null(UtilityHelper.ReadIni("Meta", "name", null, path));
                Assert.Equal("1", UtilityHelper.ReadIni("Other", "keep", null, path));
                Assert.Equal("; comment", File.ReadAllLines(path)[0]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ZwPaperListGetsOneEntryPerFrameWithThePaddingAdded()
        {
            string pmp = Path.Combine(Path.GetTempPath(), "YCT_PDF." + Guid.NewGuid().ToString("N") + ".pmp");
            try
            {
                // The file starts with five user entries and a stale paper_name9 that the save
                // must not keep.
                File.WriteAllLines(pmp, new[] { "[Meta]", "userdef_num=5", "[user]", "paper_name9=stale" });
                var frames = FrameCollection.Instance;
                ZwPlotterConfig.SavePmp(pmp, frames, new Padding(5, 5, 5, 5));

                int count = int.Parse(UtilityHelper.ReadIni("Meta", "userdef_num", null, pmp));
                Assert.Equal(System.Linq.Enumerable.Count(frames), count);
                Assert.NotEqual("stale", UtilityHelper.ReadIni("user", "paper_name9", null, pmp));
                // Entry numbers follow the frames' order in the collection, so A3's index finds
                // its entry.
                int a3 = System.Linq.Enumerable.ToList(frames).FindIndex(f => f.DisplayName == "A3");
                Assert.Equal("YCT A3 (420.00 x 297.00 mm)", UtilityHelper.ReadIni("user", "paper_local_name" + a3, null, pmp));
                // Padding of 5 on each side makes size_x 420 + 5 + 5 = 430 and puts urx at 420 + 5
                // = 425.
                Assert.Equal("430.000000", UtilityHelper.ReadIni("user", "size_x" + a3, null, pmp));
                Assert.Equal("425.000000", UtilityHelper.ReadIni("user", "urx" + a3, null, pmp));
            }
            finally
            {
                File.Delete(pmp);
            }
        }
    }
}
