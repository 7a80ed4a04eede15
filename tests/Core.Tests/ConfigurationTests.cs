/*
 * Checks the profile library: creating, previewing and switching settings profiles, and detecting
 * unsaved changes. Also checks the zip helper's round trip, its handling of an entry that climbs
 * out of the target folder, and the wording of operation error messages.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Common.Utility;
using Welnolia.Tormetro.Core.Entity;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// The shared CoreData fixture supplies the temporary product folders. Tests in one collection
    /// never run at the same time, which matters because they change the YCTSettings singleton.
    /// </summary>
    [Collection("CoreData")]
    public class ConfigurationTests
    {
        [Fact]
        public void ProfilesAreCreatedSwitchedAndCarryTheirOwnSettings()
        {
            // What the plug-in's start does once the licence has passed: it reads and saves the frame library, whose
            // save reads the settings and so writes them when there are none yet.
            FrameCollection.Instance.ReadFromFile();
            FrameCollection.Instance.Save();
            // Once the save has written settings, the index must name a current profile to copy
            // from.
            ConfigurationLibrary.EnsureCurrent();
            string first = ConfigurationLibrary.ReadIndex().Current;
            Assert.NotNull(first);

            var edits = YCTSettings.CreateDefault();
            edits.PaperScale = 25;
            // The new profile is based on the current one plus the edited settings, which Preview
            // reads back without switching.
            ConfigurationLibrary.Create("测试配置", first, edits);
            Assert.Contains("测试配置", ConfigurationLibrary.ReadIndex().Profiles);
            Assert.Equal(25, ConfigurationLibrary.Preview("测试配置").PaperScale);

            ConfigurationLibrary.Switch("测试配置");
            Assert.Equal("测试配置", ConfigurationLibrary.ReadIndex().Current);
            Assert.Equal(25, YCTSettings.Instance.PaperScale);
            // Right after a switch the live settings equal the saved profile. Changing PaperScale
            // to 30 makes HasActiveChanges report a difference.
            Assert.False(ConfigurationLibrary.HasActiveChanges());
            YCTSettings.Instance.PaperScale = 30;
            Assert.True(ConfigurationLibrary.HasActiveChanges());

            // Switching back reloads the first profile, so the unsaved 30 is dropped. An unknown
            // profile and the reserved Windows device name COM1 are both rejected with
            // ArgumentException.
            ConfigurationLibrary.Switch(first);
            Assert.Equal(first, ConfigurationLibrary.ReadIndex().Current);
            Assert.NotEqual(30, YCTSettings.Instance.PaperScale);
            Assert.Throws<ArgumentException>(() => ConfigurationLibrary.Switch("不存在"));
            Assert.Throws<ArgumentException>(() => ConfigurationLibrary.ValidateName("COM1"));
        }

        [Fact]
        public void ZipRoundTripsAFolderAndRefusesEntriesOutsideTheTarget()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string source = Path.Combine(root, "source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "sub", "a.txt"), "内容");
            try
            {
                string zip = Path.Combine(root, "a.zip");
                ZipHelper.ZipDirectory(zip, source);
                ZipHelper.UnZipFile(zip, Path.Combine(root, "out"));
                Assert.Equal("内容", File.ReadAllText(Path.Combine(root, "out", "sub", "a.txt")));

                string evil = Path.Combine(root, "evil.zip");
                using (var stream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(evil)))
                {
                    // The entry name starts with "../", so extracting to out2 would put the file
                    // in root if it were not kept inside the target.
                    stream.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("../escaped.txt"));
                    stream.Write(new byte[] { 1 }, 0, 1);
                }
                ZipHelper.UnZipFile(evil, Path.Combine(root, "out2"));
                Assert.False(File.Exists(Path.Combine(root, "escaped.txt")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void OperationErrorsNameTheSystemReasonOrPointToTheLog()
        {
            // With no system reason, the caller's text gets a pointer to the log and support
            // appended. With a Win32Exception inside, the text is followed by "：" and the reason.
            Assert.Equal("保存失败，请查看日志或联系技术支持。", ExceptionHelper.GetOperationErrorMessage(new InvalidOperationException(), "保存失败"));
            string message = ExceptionHelper.GetOperationErrorMessage(new IOException("x", new Win32Exception(5)), "保存失败");
            Assert.StartsWith("保存失败：", message);
        }
    }
}
