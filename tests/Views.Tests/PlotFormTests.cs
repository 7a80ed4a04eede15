/*
 * Drives PlotForm with a FakePrinter and a FakeDatabase built fresh for each test, reaching its
 * private handlers and fields through Screen. The constructor isolates the settings path and
 * resets the shared index rule, and NewForm builds the form and creates its window handle without
 * showing it. Most tests first run ExtractFramesCore to fill the paper grid from the database's
 * frames, then call a click handler and check the grid, the requests the printer received or the
 * form's fields. The batch test instead lists a folder of drawings and pumps messages until the
 * form's _printPathNow flag clears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Views.Window;
using Xunit;

namespace Views.Tests
{
    public class PlotFormTests
    {
        private readonly FakePrinter _printer = new FakePrinter();
        /// <summary>
        /// These answers let printing go ahead: the open drawing counts as the print document,
        /// opening succeeds and one device is in both device lists.
        /// </summary>
        private readonly FakeDatabase _database = new FakeDatabase
        {
            CurrentPrintDocument = true,
            OpensForPrint = true,
            SpaceName = "Model",
            PlotDevices = new[] { "YCT_PDF.pc5", "Other.pc5" },
            YctPlotDevices = new[] { "YCT_PDF.pc5" },
            YctAvaiableDevices = new[] { "YCT_PDF" },
            StyleSheets = new[] { "monochrome.ctb" },
        };

        public PlotFormTests()
        {
            Settings.Isolate();
            // YCTSettings.Instance is shared, so the rule that one test sets to LRTB is put back
            // to Default before every test.
            YCTSettings.Instance.IndexBuildRule = IndexBuildRule.Default;
        }

        private PlotForm NewForm()
        {
            var form = new PlotForm(_printer, _database);
            // Reading Handle forces the window handle to be created while the form stays hidden.
            var handle = form.Handle;
            return form;
        }

        /// <summary>
        /// A context whose action does nothing, for calling ExtractFramesCore directly.
        /// </summary>
        private static AsyncContext Context() => new AsyncContext(new Action(() => { }), AsyncManager.Instance);

        /// <summary>
        /// The argument count must match ExtractFramesCore for Screen.Call to find it. The form's
        /// own _loadState is passed in so FramesLoaded can be checked on it afterwards.
        /// </summary>
        private static object ExtractFrames(PlotForm form) =>
            Screen.Call(form, "ExtractFramesCore", Context(), 0, null, null, Screen.Get<FrameLoadState>(form, "_loadState"), 1L, null, true);

        [Fact]
        public void ListsTheDrawingsFramesInPrintOrder()
        {
            // Two rows of frames; left-right then top-down numbers the top row first.
            YCTSettings.Instance.IndexBuildRule = IndexBuildRule.LRTB;
            // Frames 1 and 2 share y 0 and frame 3 sits at y 400. The top row gives 3, then the
            // bottom row left to right gives 2 at x 0 and 1 at x 500, hence 3, 2, 1.
            _database.Frames.Add(Settings.FrameBlock(500, 0, 420, 297, 1));
            _database.Frames.Add(Settings.FrameBlock(0, 0, 420, 297, 2));
            _database.Frames.Add(Settings.FrameBlock(0, 400, 420, 297, 3));
            using (var form = NewForm())
            {
                var loaded = ExtractFrames(form);
                // Runs pending window messages before the grid is read.
                Application.DoEvents();

                Assert.Equal(true, loaded);
                var grid = Screen.Get<DataGridView>(form, "dataGridView_paper");
                Assert.Equal(3, grid.Rows.Count);
                // The first grid column is the check column named Selected.
                Assert.Equal("Selected", grid.Columns[0].Name);
                var ids = grid.Rows.Cast<DataGridViewRow>().Select(r => ((FrameBlock)r.DataBoundItem).ObjectID).ToArray();
                Assert.Equal(new long[] { 3, 2, 1 }, ids);
                Assert.True(Screen.Get<FrameLoadState>(form, "_loadState").FramesLoaded);
            }
        }

        [Fact]
        public void MovingTheTopRowsUpOrTheBottomRowsDownKeepsTheirOrder()
        {
            // Three frames in one row at x 500, 1000 and 1500, with ids 1 to 3.
            for (var i = 1; i <= 3; i++)
                _database.Frames.Add(Settings.FrameBlock(500 * i, 0, 420, 297, i));
            using (var form = NewForm())
            {
                ExtractFrames(form);
                var grid = Screen.Get<DataGridView>(form, "dataGridView_paper");
                long[] Ids() => grid.Rows.Cast<DataGridViewRow>().Select(r => ((FrameBlock)r.DataBoundItem).ObjectID).ToArray();
                var order = Ids();

                grid.ClearSelection();
                // The first two rows can go no higher, so moving them up is expected to leave the
                // order unchanged; the same holds below for the last two rows moved down.
                grid.Rows[0].Selected = grid.Rows[1].Selected = true;
                Screen.Call(form, "btnUp_Click", null, EventArgs.Empty);
                Assert.Equal(order, Ids());

                grid.ClearSelection();
                grid.Rows[1].Selected = grid.Rows[2].Selected = true;
                Screen.Call(form, "btnDown_Click", null, EventArgs.Empty);
                Assert.Equal(order, Ids());
            }
        }

        [Fact]
        public void PrintSendsTheCheckedFramesWithTheirOutputNames()
        {
            _database.Frames.Add(Settings.FrameBlock(0, 0, 420, 297, 1));
            _database.Frames.Add(Settings.FrameBlock(500, 0, 420, 297, 2));
            // Only the frame at x 0 gets a number and a name, and its expected output name is
            // number, underscore, name.
            _database.Frames[0].Number = "S-01";
            _database.Frames[0].Name = "平面图";
            var requests = new List<PlotRequest>();
            // Collects every request passed to the printer's list Print.
            _printer.OnPrint = requests.AddRange;
            using (var form = NewForm())
            {
                ExtractFrames(form);
                var outDir = Path.Combine(Path.GetTempPath(), "views-tests-" + Guid.NewGuid().ToString("N"));
                // The output folder is typed into textBox_outDir, which is a ComboBox. The folder
                // doesn't exist yet, and the Directory.Delete below needs the print to have
                // created it.
                Screen.Get<ComboBox>(form, "textBox_outDir").Text = outDir;
                Screen.Call(form, "button_print_Click", null, EventArgs.Empty);

                Assert.Equal(2, requests.Count);
                Assert.Equal(2, form.PrintedCount);
                // A frame without number and name falls back to its index in the list (the unnamed frame sorts first).
                Assert.Equal(new[] { Path.Combine(outDir, "1"), Path.Combine(outDir, "S-01_平面图") },
                    requests.Select(r => r.OutPath).ToArray());
                Directory.Delete(outDir, true);
            }
        }

        [Fact]
        public void AnUnsafeDocumentCancelsTheRestOfThePrint()
        {
            using (var form = NewForm())
            {
                var first = Settings.FrameBlock(0, 0, 420, 297, 1);
                var second = Settings.FrameBlock(500, 0, 420, 297, 2);
                // The form is expected to listen to the printer's end event from construction. The
                // first end is a failure that marks the document unsafe and cancels printing; the
                // second is a success that must then not be recorded as completed.
                _printer.RaisePrintEnd(new PrintResultArg(first, PrintResultArg.Status.Fail) { DocumentStateUnsafe = true });
                _printer.RaisePrintEnd(new PrintResultArg(second, "b.pdf"));

                Assert.True(Screen.Get<bool>(form, "_printCancelled"));
                Assert.Empty(Screen.Get<List<FrameBlock>>(form, "_completedPrintBlocks"));
            }
        }

        [Fact]
        public void SameOutputNamesAreMarkedAsClashes()
        {
            using (var form = NewForm())
            {
                var a = Settings.FrameBlock(0, 0, 420, 297, 1);
                var b = Settings.FrameBlock(500, 0, 420, 297, 2);
                var c = Settings.FrameBlock(1000, 0, 420, 297, 3);
                // S-01 and s-01 differ only in letter case and are expected to clash, while S-02
                // stays unmarked.
                a.FileName = "S-01";
                b.FileName = "s-01";
                c.FileName = "S-02";
                // An output folder is set before the clash check runs.
                Screen.Get<ComboBox>(form, "textBox_outDir").Text = Path.GetTempPath();
                Screen.Call(form, "RefreshChongming", new List<FrameBlock> { a, b, c });

                Assert.True(a.Chongming);
                Assert.True(b.Chongming);
                Assert.False(c.Chongming);
            }
        }

        [Fact]
        public void FolderBatchPrintsEachDrawingsFramesAndClosesIt()
        {
            // Two empty drawing files; the fake database opens any file, so their content does not
            // matter.
            var folder = Path.Combine(Path.GetTempPath(), "views-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.dwg"), "");
            File.WriteAllText(Path.Combine(folder, "b.dwg"), "");
            // Each opened drawing yields this single frame, id 7.
            _database.Frames.Add(Settings.FrameBlock(0, 0, 420, 297, 7));
            using (var form = NewForm())
            {
                // InitFileBatchPrint lists both drawings. b.dwg is then removed, so only a.dwg is
                // printed and closed, and the entry for b.dwg ends with Stop set.
                form.InitFileBatchPrint(folder, new FakeSmartFrame());
                var files = Screen.Get<List<DwgFilePrintInfo>>(form, "_dwgFilePrintInfos");
                Screen.Get<ComboBox>(form, "textBox_outDir").Text = Path.Combine(folder, "out");
                File.Delete(Path.Combine(folder, "b.dwg"));
                var printed = 0;
                _printer.OnPrint = requests => printed += requests.Count;

                Screen.Call(form, "PrintPath");
                // Pumps messages until _printPathNow clears or 30 seconds pass.
                for (var wait = DateTime.Now.AddSeconds(30); Screen.Get<bool>(form, "_printPathNow") && DateTime.Now < wait;)
                    Application.DoEvents();

                Assert.Equal(1, printed);
                Assert.Equal(1, _database.ClosedDwgFiles);
                Assert.Equal(1, files[0].Total);
                Assert.True(files[1].Stop);
            }
            // Removed only after the form is disposed.
            Directory.Delete(folder, true);
        }
    }
}
