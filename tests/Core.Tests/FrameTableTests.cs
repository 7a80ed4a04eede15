/*
 * Covers the frame size table: export to rows, workbook write and read, and import back to frames.
 * Also covers the file-name format, which turns braced variable names into numbered placeholders,
 * and the joining of drawing texts into one string with special codes replaced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welnolia.Tormetro.Core.Entity;
using Xunit;

namespace Core.Tests
{
    [Collection("CoreData")]
    public class FrameTableTests
    {
        [Fact]
        public void SizeTableRoundTripsThroughAWorkbookAndKeepsFrameIdentities()
        {
            var existing = new List<Frame>
            {
                new Frame(FrameSize.A3, FrameExtent.Zero),
                new Frame("旧名", new System.Drawing.Size(500, 300))
            };
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            try
            {
                var rows = FrameSizeTable.Export(existing);
                rows[1].Name = "新名";
                rows.Add(new FrameSizeTable.Row(4, "", 600, 400));
                FrameTableWorkbook.Write(path, rows);

                // Import matches rows back to the existing frames, so both keep their IDs. The
                // nameless row becomes a new frame named from its size, "600mm×400mm".
                var imported = FrameSizeTable.Import(FrameTableWorkbook.Read(path), existing);
                Assert.Equal(3, imported.Count);
                Assert.Equal(existing[0].ID, imported[0].ID);
                Assert.Equal(existing[1].ID, imported[1].ID);
                Assert.Equal("新名", imported[1].DisplayName);
                Assert.Equal("600mm×400mm", imported[2].DisplayName);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SizeTableRejectsBadRowsAndAnEmptyTable()
        {
            var none = new List<Frame>();
            var error = Assert.Throws<InvalidDataException>(() =>
                FrameSizeTable.Import(new[] { new FrameSizeTable.Row(2, "x", 0, 10) }, none));
            Assert.StartsWith("第2行", error.Message);
            // An empty table and a thirteen-character name are both refused.
            Assert.Throws<InvalidDataException>(() => FrameSizeTable.Import(new FrameSizeTable.Row[0], none));
            Assert.Throws<InvalidDataException>(() =>
                FrameSizeTable.Import(new[] { new FrameSizeTable.Row(2, "一个超过十个字符的图幅名称", 500, 300) }, none));

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            try
            {
                // Even a 1 × 1 row survives the workbook round trip, read back as one row with its
                // line number 2 intact.
                FrameTableWorkbook.Write(path, new List<FrameSizeTable.Row> { new FrameSizeTable.Row(2, "a", 1, 1) });
                var rows = FrameTableWorkbook.Read(path).ToList();
                Assert.Single(rows);
                Assert.Equal(2, rows[0].Line);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FileNameRulesTranslateVariableNamesAndRejectBadText()
        {
            var format = new FileNameFormat();
            // Each known variable becomes its index: 图号 → 0, 图名 → 1, 图幅 → 4.
            Assert.True(format.RefreshFormat("{图号}-{图名}({图幅})"));
            Assert.Equal("{0}-{1}({4})", format.Format);
            // A colon, an unknown variable and an unclosed brace all fail, and a failed refresh
            // keeps the previous Format.
            Assert.False(format.RefreshFormat("{图号}:{图名}"));
            Assert.False(format.RefreshFormat("{不存在}"));
            Assert.False(format.RefreshFormat("{图号"));
            Assert.Equal("{0}-{1}({4})", format.Format);

            string path;
            // Paths use the same mapping, with 子项 → 3. A path without variables passes through
            // unchanged, and an unknown variable fails.
            Assert.True(FileNameFormat.GetFormat(@"D:\输出\{子项}", out path));
            Assert.Equal(@"D:\输出\{3}", path);
            Assert.True(FileNameFormat.GetFormat(@"D:\输出", out path));
            Assert.Equal(@"D:\输出", path);
            Assert.False(FileNameFormat.GetFormat(@"D:\{x}", out path));
        }

        [Fact]
        public void TextsAreJoinedRowByRowAndCircledCodesReplaced()
        {
            var settings = YCTSettings.Instance;
            bool old = settings.Tianzhengyuanquanzi;
            try
            {
                settings.Tianzhengyuanquanzi = true;
                var texts = new[]
                {
                    new TextData { Text = "楼^C1^C", Position = new Welnolia.Tormetro.Core.Geometry.Point3D(20, 0, 0), Height = 3 },
                    new TextData { Text = "一号", Position = new Welnolia.Tormetro.Core.Geometry.Point3D(0, 0, 0), Height = 3 },
                    new TextData { Text = "平面图", Position = new Welnolia.Tormetro.Core.Geometry.Point3D(0, -10, 0), Height = 3 }
                };
                // Rows run top to bottom and texts run left to right within a row. So "一号" at x 0
                // precedes "楼^C1^C" at x 20, and "平面图" at y -10 comes last. With the flag on,
                // ^C1^C becomes ①.
                Assert.Equal("一号楼①平面图", TextDataHelper.ConvertToOneString(texts, Rotation.Rotation0));
                Assert.Equal(string.Empty, TextDataHelper.ConvertToOneString(new TextData[0], Rotation.Rotation0));
            }
            finally
            {
                // The settings object is shared, so the flag is restored for later tests.
                settings.Tianzhengyuanquanzi = old;
            }
        }

        [Fact]
        public void PairedSubscriptAndSuperscriptCodesAreReplaced()
        {
            var settings = YCTSettings.Instance;
            bool old = settings.Tianzhengyuanquanzi;
            try
            {
                settings.Tianzhengyuanquanzi = true;
                var text = new TextData { Text = "H^L2^LO m^U2^U", Position = new Welnolia.Tormetro.Core.Geometry.Point3D(0, 0, 0), Height = 3 };
                // ^L…^L turns into the subscript ₂ and ^U…^U into the superscript ².
                Assert.Equal("H₂O m²", TextDataHelper.ConvertToOneString(new[] { text }, Rotation.Rotation0));
            }
            finally
            {
                settings.Tianzhengyuanquanzi = old;
            }
        }
    }
}
