using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Welnolia.Tormetro.Views.Window;
using Xunit;

namespace Views.Tests
{
    public class PlotFormTests
    {
        private readonly Fake _printer = new Fake("Interface.IPrinter");
        private readonly Fake _database = new Fake("Interface.IDatabase");
        private readonly List<object> _frames = new List<object>();

        public PlotFormTests()
        {
            Settings.Isolate();
            Core.Set(Core.Get(Core.Type("Entity.YCTSettings"), "Instance"), "IndexBuildRule", Core.Enum("Entity.IndexBuildRule", "Default"));
            _database.Answers["ExtractFrameBlocks"] = args => Typed(_frames);
            _database.Answers["IsCurrentPrintDocument"] = args => true;
            _database.Answers["OpenDwgForPrint"] = args => true;
            _database.Answers["GetCurrentSpaceName"] = args => "Model";
            _database.Answers["GetPlotDevices"] = args => new[] { "YCT_PDF.pc5", "Other.pc5" };
            _database.Answers["GetYctPlotDevices"] = args => new[] { "YCT_PDF.pc5" };
            _database.Answers["GetYctAvaiableDevices"] = args => new[] { "YCT_PDF" };
            _database.Answers["GetStyleSheets"] = args => new[] { "monochrome.ctb" };
        }

        private static IList Typed(List<object> frames)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(Core.Type("Entity.FrameBlock")));
            frames.ForEach(f => list.Add(f));
            return list;
        }

        private PlotForm NewForm()
        {
            var form = (PlotForm)Activator.CreateInstance(typeof(PlotForm), BindingFlags.Public | BindingFlags.Instance, null,
                new[] { _printer.Instance, _database.Instance }, null);
            var handle = form.Handle;
            return form;
        }

        private static object Context() => Core.New("Async.AsyncContext", new Action(() => { }), Core.Get(Core.Type("Async.AsyncManager"), "Instance"));

        [Fact]
        public void ListsTheDrawingsFramesInPrintOrder()
        {
            // Two rows of frames; left-right then top-down numbers the top row first.
            Core.Set(Core.Get(Core.Type("Entity.YCTSettings"), "Instance"), "IndexBuildRule", Core.Enum("Entity.IndexBuildRule", "LRTB"));
            _frames.Add(Core.FrameBlock(500, 0, 420, 297, 1));
            _frames.Add(Core.FrameBlock(0, 0, 420, 297, 2));
            _frames.Add(Core.FrameBlock(0, 400, 420, 297, 3));
            using (var form = NewForm())
            {
                var loaded = Core.Call(form, "ExtractFramesCore", Context(), 0, null, null, Core.Get(form, "_loadState"), 1L, null, true);
                Application.DoEvents();

                Assert.Equal(true, loaded);
                var grid = (DataGridView)Core.Get(form, "dataGridView_paper");
                Assert.Equal(3, grid.Rows.Count);
                Assert.Equal("Selected", grid.Columns[0].Name);
                var ids = grid.Rows.Cast<DataGridViewRow>().Select(r => (long)Core.Get(r.DataBoundItem, "ObjectID")).ToArray();
                Assert.Equal(new long[] { 3, 2, 1 }, ids);
                Assert.True((bool)Core.Get(Core.Get(form, "_loadState"), "FramesLoaded"));
            }
        }

        [Fact]
        public void PrintSendsTheCheckedFramesWithTheirOutputNames()
        {
            _frames.Add(Core.FrameBlock(0, 0, 420, 297, 1));
            _frames.Add(Core.FrameBlock(500, 0, 420, 297, 2));
            Core.Set(_frames[0], "Number", "S-01");
            Core.Set(_frames[0], "Name", "平面图");
            var requests = new List<object>();
            _printer.Answers["Print"] = args => { requests.AddRange(((IList)args[0]).Cast<object>()); return null; };
            using (var form = NewForm())
            {
                Core.Call(form, "ExtractFramesCore", Context(), 0, null, null, Core.Get(form, "_loadState"), 1L, null, true);
                var outDir = Path.Combine(Path.GetTempPath(), "views-tests-" + Guid.NewGuid().ToString("N"));
                ((ComboBox)Core.Get(form, "textBox_outDir")).Text = outDir;
                Core.Call(form, "button_print_Click", null, EventArgs.Empty);

                Assert.Equal(2, requests.Count);
                Assert.Equal(2, Core.Get(form, "PrintedCount"));
                // A frame without number and name falls back to its index in the list (the unnamed frame sorts first).
                Assert.Equal(new[] { Path.Combine(outDir, "1"), Path.Combine(outDir, "S-01_平面图") },
                    requests.Select(r => (string)Core.Get(r, "OutPath")).ToArray());
                Directory.Delete(outDir, true);
            }
        }

        [Fact]
        public void AnUnsafeDocumentCancelsTheRestOfThePrint()
        {
            using (var form = NewForm())
            {
                var first = Core.FrameBlock(0, 0, 420, 297, 1);
                var second = Core.FrameBlock(500, 0, 420, 297, 2);
                var unsafeResult = Core.New("Interface.PrintResultArg", first, Core.Enum("Interface.PrintResultArg+Status", "Fail"));
                Core.Set(unsafeResult, "DocumentStateUnsafe", true);
                _printer.Raise("OnPrindEnd", _printer.Instance, unsafeResult);
                _printer.Raise("OnPrindEnd", _printer.Instance, Core.New("Interface.PrintResultArg", second, "b.pdf"));

                Assert.True((bool)Core.Get(form, "_printCancelled"));
                Assert.Empty((IList)Core.Get(form, "_completedPrintBlocks"));
            }
        }

        [Fact]
        public void SameOutputNamesAreMarkedAsClashes()
        {
            using (var form = NewForm())
            {
                var a = Core.FrameBlock(0, 0, 420, 297, 1);
                var b = Core.FrameBlock(500, 0, 420, 297, 2);
                var c = Core.FrameBlock(1000, 0, 420, 297, 3);
                Core.Set(a, "FileName", "S-01");
                Core.Set(b, "FileName", "s-01");
                Core.Set(c, "FileName", "S-02");
                ((ComboBox)Core.Get(form, "textBox_outDir")).Text = Path.GetTempPath();
                Core.Call(form, "RefreshChongming", Typed(new List<object> { a, b, c }));

                Assert.True((bool)Core.Get(a, "Chongming"));
                Assert.True((bool)Core.Get(b, "Chongming"));
                Assert.False((bool)Core.Get(c, "Chongming"));
            }
        }

        [Fact]
        public void FolderBatchPrintsEachDrawingsFramesAndClosesIt()
        {
            var folder = Path.Combine(Path.GetTempPath(), "views-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.dwg"), "");
            File.WriteAllText(Path.Combine(folder, "b.dwg"), "");
            _frames.Add(Core.FrameBlock(0, 0, 420, 297, 7));
            var smartFrame = new Fake("Interface.ISmartFrame");
            smartFrame.Answers["SmartReadFrameBlocks"] = args => Typed(new List<object>());
            using (var form = NewForm())
            {
                Core.Call(form, "InitFileBatchPrint", folder, smartFrame.Instance);
                var files = (IList)Core.Get(form, "_dwgFilePrintInfos");
                ((ComboBox)Core.Get(form, "textBox_outDir")).Text = Path.Combine(folder, "out");
                File.Delete(Path.Combine(folder, "b.dwg"));
                var printed = 0;
                _printer.Answers["Print"] = args => { printed += ((IList)args[0]).Count; return null; };

                Core.Call(form, "PrintPath");
                for (var wait = DateTime.Now.AddSeconds(30); (bool)Core.Get(form, "_printPathNow") && DateTime.Now < wait;)
                    Application.DoEvents();

                Assert.Equal(1, printed);
                Assert.Equal(1, _database.Calls.Count(c => c == "CloseActiveDwgFile"));
                Assert.Equal(1, (int)Core.Get(files[0], "Total"));
                Assert.True((bool)Core.Get(files[1], "Stop"));
            }
            Directory.Delete(folder, true);
        }
    }
}
