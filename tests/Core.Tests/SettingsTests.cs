/*
 * Checks the persisted settings singleton and the frame collection against their files on disk.
 * Each test deletes or overwrites a file, reloads, and checks what comes back. The settings test
 * calls KillInstance after every file change so the next Instance read loads anew, while the frame
 * tests reload the shared FrameCollection.Instance through ReadFromFile. Tests in the CoreData
 * collection never run in parallel with each other, which matters because they share these files.
 */
using System.IO;
using System.Linq;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Xunit;

namespace Core.Tests
{
    [Collection("CoreData")]
    public class SettingsTests
    {
        [Fact]
        public void SettingsFallBackToDefaultsAndKeepWhatWasSaved()
        {
            File.Delete(PathHelper.GetSettingsPath());
            YCTSettings.KillInstance();
            Assert.Equal(100, YCTSettings.Instance.PaperScale);
            Assert.NotNull(YCTSettings.Instance.PrintSettings.Padding);

            YCTSettings.Instance.PaperScale = 50;
            YCTSettings.Instance.PrintSettings.Padding = new Padding(1, 2, 3, 4);
            YCTSettings.Instance.Save();
            YCTSettings.KillInstance();
            Assert.Equal(50, YCTSettings.Instance.PaperScale);
            Assert.Equal(new Padding(1, 2, 3, 4), YCTSettings.Instance.PrintSettings.Padding);

            // Content that is not JSON must not throw; the next load falls back to the default
            // scale of 100.
            File.WriteAllText(PathHelper.GetSettingsPath(), "{ not json");
            YCTSettings.KillInstance();
            Assert.Equal(100, YCTSettings.Instance.PaperScale);
            // The file is deleted and the instance dropped so that later tests start from
            // defaults.
            File.Delete(PathHelper.GetSettingsPath());
            YCTSettings.KillInstance();
        }

        [Fact]
        public void FramesDefaultToTheStandardSheetsAndRoundTripThroughTheFrameFile()
        {
            File.Delete(PathHelper.GetFramePath());
            var frames = FrameCollection.Instance;
            frames.ReadFromFile();
            // With no frame file, reading is expected to give 38 entries, one of them named
            // a0+1/8.
            Assert.Equal(38, frames.Count());
            Assert.True(frames.ContainsName("a0+1/8"));

            frames.Add(new Frame("自定义", new System.Drawing.Size(500, 300), DirectionMode.Landscape));
            // SaveTextRegions writes the frame file. Clearing and then rereading shows that the
            // custom frame came back from disk with its name and size, making 39 entries.
            frames.SaveTextRegions();
            frames.Clear();
            frames.ReadFromFile();
            Assert.Equal(39, frames.Count());
            Assert.Contains(frames, f => f.DisplayName == "自定义" && f.Measurement == new System.Drawing.Size(500, 300));
            // Deleting the file and rereading leaves the shared instance with its default frames
            // for the tests that follow.
            File.Delete(PathHelper.GetFramePath());
            frames.ReadFromFile();
        }

        [Fact]
        public void StoredFrameIdsWithoutDirectionResolveToTheStandardSheet()
        {
            var frames = FrameCollection.Instance;
            var a2 = frames.First(f => f.DisplayName == "A2");
            Assert.Same(a2, frames.ResolveStoredFrame(a2.ID));
            // An id of 2 * 1000 + 0 resolves to the same A2 object as A2's own ID does, and an
            // unknown id gives null.
            Assert.Same(a2, frames.ResolveStoredFrame(2 * 1000 + 0));
            Assert.Null(frames.ResolveStoredFrame(12345678));

            double min, max, shortest;
            frames.GetChangkuanbi(out min, out max, out shortest);
            Assert.Equal(210, shortest);
            // Both expected ratios put the smaller number over the larger: 841/1189 ≈ 0.707317 and
            // 297/1892 ≈ 0.156977, each compared to six places.
            Assert.Equal(841.0 / 1189, max, 6);
            Assert.Equal(297.0 / 1892, min, 6);
        }
    }
}
