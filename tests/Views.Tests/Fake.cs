/*
 * Provides test doubles for the host interfaces the screens use, plus helpers the screen tests
 * share. FakeDatabase and FakePrinter are configured through public fields before a form is built.
 * The database answers from those fields, and the printer passes each batch print to a delegate
 * and lets a test raise the end-of-print event itself. FakeJigger answers a window pick with a
 * preset rectangle, and FakeSmartFrame finds nothing. Settings isolates the settings path and
 * builds frame blocks and rectangles, while Screen reaches a form's private fields and methods by
 * reflection so tests can drive handlers without clicking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Welnolia.Tormetro.Core.Async;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;

namespace Views.Tests
{
    /// <summary>
    /// Test double of the CAD host's drawing (007 implements it against the host): answers from its fields, else
    /// with an empty value; counts the drawings it closes.
    /// </summary>
    internal class FakeDatabase : IDatabase
    {
        /// <summary>
        /// ExtractFrameBlocks hands out a new list on each call, so a caller that reorders or
        /// removes items leaves Frames as set. The FrameBlock objects themselves are shared.
        /// </summary>
        public List<FrameBlock> Frames = new List<FrameBlock>();
        /// <summary>
        /// Answer of IsCurrentPrintDocument for any request.
        /// </summary>
        public bool CurrentPrintDocument;
        /// <summary>
        /// Answer of OpenDwgForPrint for any file name, so when true a batch print goes on whatever
        /// the file holds.
        /// </summary>
        public bool OpensForPrint;
        public string SpaceName = string.Empty;
        /// <summary>
        /// The device and style lists are returned as set; the empty defaults mean no devices and
        /// no styles.
        /// </summary>
        public string[] PlotDevices = new string[0];
        public string[] YctPlotDevices = new string[0];
        public string[] YctAvaiableDevices = new string[0];
        public string[] StyleSheets = new string[0];
        public int ClosedDwgFiles;

        /// <summary>
        /// Null here; the region-selection tests pass a FakeJigger to the form directly.
        /// </summary>
        public IJigger GetJigger() => null;
        public IPrintOrderDisplay CreatePrintOrderDisplay() => null;
        public IEnumerable<TextData> SelectFrameTexts(FrameGeometry geometry, Rectangle localFrame, string attName, string layerName, Rectangle localTextBounds, WenziShibieFangshi mode) => new TextData[0];
        public Point3D ScreenToWCS(System.Drawing.Point pt) => null;
        public IEnumerable<TextData> SelectTextsInView(Rectangle frameBound, string attName, string layerName, Rectangle textBound) => new TextData[0];
        public IEnumerable<TextData> SelectTextsInViewByTextBound(Rectangle textBound) => new TextData[0];
        public IEnumerable<TextData> SelectTextsInViewByAttName(Rectangle frameBound, string attName) => new TextData[0];
        public IEnumerable<TextData> SelectTextsInViewByLayerName(Rectangle frameBound, string layerName) => new TextData[0];
        public IEnumerable<string> GetStyleSheets() => StyleSheets;
        public IEnumerable<string> GetYctAvaiableDevices() => YctAvaiableDevices;
        public IEnumerable<string> GetPlotDevices() => PlotDevices;
        public IEnumerable<string> GetYctPlotDevices() => YctPlotDevices;
        /// <summary>
        /// The device list passed in is ignored, and the same YctPlotDevices come back.
        /// </summary>
        public IEnumerable<string> GetYctPlotDevices(IEnumerable<string> allDevices) => YctPlotDevices;
        public void RunCommand(string command) { }
        public int CleanFrame() => 0;
        /// <summary>
        /// All three overloads ignore their filters and progress arguments and return a copy of
        /// Frames.
        /// </summary>
        public IEnumerable<FrameBlock> ExtractFrameBlocks(FrameCollection frameCollection, AsyncContext context, FrameReadProgress frameReadProgress) => new List<FrameBlock>(Frames);
        public IEnumerable<FrameBlock> ExtractFrameBlocks(List<string> spaceNames, FrameCollection frameCollection, AsyncContext context, FrameReadProgress frameReadProgress) => new List<FrameBlock>(Frames);
        public IEnumerable<FrameBlock> ExtractFrameBlocks(FrameCollection frameCollection, Dictionary<string, List<long>> idDic, AsyncContext context, FrameReadProgress frameReadProgress) => new List<FrameBlock>(Frames);
        public IUserInteraction CreateUserInteraction(System.Windows.Forms.Control control) => null;
        public void FocusOnObject(long id) { }
        /// <summary>
        /// Extra frame data is not kept: reads give an empty string and writes are dropped.
        /// </summary>
        public string GetFrameExData(long frameObjID, string dataKey) => string.Empty;
        public void SetFrameExData(long frameObjID, string dataKey, string dataVal) { }
        public void InsertFrameTable(FrameBlock[] frameBlocks, CatalogSetting catalogSetting) { }
        public string[] GetLayers() => new string[0];
        public string[] GetAttTags() => new string[0];
        public IEnumerable<int> GetStandardScaleLevel1() => new int[0];
        public IEnumerable<int> GetStandardScaleLevel2() => new int[0];
        public void SwitchHighlight(long oldObjectId, long newObjectId) { }
        public void SetFrameName(long objectId) { }
        public Rectangle GetCurrentViewBounds() => null;
        public IntPtr GetApplicationMainWindowHandle() => IntPtr.Zero;
        /// <summary>
        /// All five space queries answer false, while GetCurrentSpaceName reports SpaceName.
        /// </summary>
        public bool IsPaperSpace() => false;
        public bool IsInModel() => false;
        public bool IsInLayout() => false;
        public bool IsInLayoutPaper() => false;
        public bool IsInLayoutViewport() => false;
        public string GetCurrentSpaceName() => SpaceName;
        public List<string> GetAllSpaceNames() => new List<string>();
        public List<string> GetPrintRangeSpaceNames() => new List<string>();
        public void SwitchToSpaceAndZoomAll(string spaceName) { }
        public bool OpenDwgForPrint(string fullFileName, BatchDrawingOpen request = null) => OpensForPrint;
        public bool IsCurrentPrintDocument(BatchDrawingOpen request) => CurrentPrintDocument;
        public void CloseActiveDwgFile(BatchDrawingOpen request = null) => ClosedDwgFiles++;
    }

    /// <summary>
    /// Test double of the host's plotter: hands each batch of plot requests to OnPrint.
    /// </summary>
    internal class FakePrinter : IPrinter
    {
        /// <summary>
        /// Defaults to doing nothing, so tests that don't look at print requests need not set it.
        /// </summary>
        public Action<List<PlotRequest>> OnPrint = requests => { };

        /// <summary>
        /// Raised only through RaisePrintEnd.
        /// </summary>
        public event OnPrintEndEventHandler OnPrindEnd;
        public event EventHandler<EventArgs> OnBatchPrintEnd;

        /// <summary>
        /// Raises the end event as if a print had finished; with no handler attached, nothing
        /// happens.
        /// </summary>
        public void RaisePrintEnd(PrintResultArg arg) => OnPrindEnd?.Invoke(this, arg);

        public void Print(FrameBlock frameBlock, string deviceName, string styleSheet, string outPath) { }
        public void SplitDwg(List<PlotRequest> frameBlock, Func<bool> canceled) { }
        /// <summary>
        /// Only this list overload reaches OnPrint; the single-frame Print, SplitDwg and Preview do
        /// nothing.
        /// </summary>
        public void Print(List<PlotRequest> frameBlock, string deviceName, string styleSheet, BatchDrawingOpen opening = null) => OnPrint(frameBlock);
        public void Preview(List<PlotRequest> frameBlock, string deviceName, string styleSheet) { }
        public string getDwgFileName() => string.Empty;
        public string getDwgName() => string.Empty;
        public string ComputeExt(string deviceName) => string.Empty;
    }

    /// <summary>
    /// Test double of the host's picking: a window pick gives Window (none when it is null).
    /// </summary>
    internal class FakeJigger : IJigger
    {
        public Rectangle Window;

        /// <summary>
        /// Finishes at once with no rectangle.
        /// </summary>
        public JiggerStatus DragRectangle(Point3D startPt, double width, double height, Rotation rotation, double scale, Frame frame, out Rectangle rect)
        {
            rect = null;
            return JiggerStatus.Finish;
        }

        /// <summary>
        /// Hands back the preset rectangle object itself and reports whether one was set.
        /// </summary>
        public bool SelectWindow(string name, out Rectangle rect)
        {
            rect = Window;
            return Window != null;
        }

        /// <summary>
        /// The frame geometry is ignored.
        /// </summary>
        public bool SelectWindow(string name, FrameGeometry geometry, out Rectangle rect) => SelectWindow(name, out rect);
        /// <summary>
        /// Attribute and layer picks always fail and leave the ref value unchanged.
        /// </summary>
        public bool SelectAtt(string name, ref string attName) => false;
        public bool SelectTextLayer(string name, ref string layerName) => false;
        public bool SelectFrameLayer(string name, ref string layerName) => false;
    }

    /// <summary>
    /// Test double of the host's frame recognition: finds no frames.
    /// </summary>
    internal class FakeSmartFrame : ISmartFrame
    {
        public bool RecognizeNonStandard { get; set; }
        public IDatabase Database => null;
        /// <summary>
        /// Returns null rather than an empty count list; SmartReadFrameBlocks gives an empty list.
        /// </summary>
        public SortedList<decimal, int> SmartInsertFrame(FrameReadProgress onFrameReadProgress, SortedList<decimal, int> committedCounts = null) => null;
        public List<FrameBlock> SmartReadFrameBlocks(FrameReadProgress onFrameReadProgress) => new List<FrameBlock>();
        public void Print() { }
    }

    /// <summary>
    /// FrameBlock spans from (x, y) to (x + width, y + height), so FrameBlock(500, 0, 420, 297, 1)
    /// covers 500,0 to 920,297 and takes the first of the default frames.
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// Keeps the settings and frame files of the tests apart from a real installation's.
        /// </summary>
        public static void Isolate() => PathHelper.SetProductName("Tormetro.Views.Tests");

        /// <summary>
        /// A frame block of the given frame size at the given place, as the host's reader would give it.
        /// </summary>
        public static FrameBlock FrameBlock(double x, double y, double width, double height, long id, string space = "Model") =>
            new FrameBlock(new Point3D(x, y, 0.0), width, height, Rotation.Rotation0, 1.0, id, true)
            {
                Space = space,
                FrameBounds = Rect(x, y, x + width, y + height),
                Frame = FrameCollection.CreateDefaultFrames()[0],
            };

        /// <summary>
        /// LeftBottom takes the first pair and RightTop the second, both at Z 0, with no
        /// reordering.
        /// </summary>
        public static Rectangle Rect(double x1, double y1, double x2, double y2) =>
            new Rectangle { LeftBottom = new Point3D(x1, y1, 0.0), RightTop = new Point3D(x2, y2, 0.0) };
    }

    /// <summary>
    /// Reaches a screen's private fields and handlers by name.
    /// </summary>
    internal static class Screen
    {
        /// <summary>
        /// Private instance members only, so statics and private members declared on base classes
        /// are not found.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// A field name that is not found gives a null FieldInfo and so a NullReferenceException.
        /// The value is cast to T without any conversion.
        /// </summary>
        public static T Get<T>(object form, string field) => (T)form.GetType().GetField(field, Private).GetValue(form);

        public static object Call(object form, string method, params object[] args)
        {
            try
            {
                // Picks the first private method with that name and as many parameters as
                // arguments, so overloads are told apart only by count, and the arguments must fit
                // that method's parameter types.
                return form.GetType().GetMethods(Private).First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(form, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the exception raised inside the method with its own stack trace, so a
                // test fails on the real error instead of on the reflection wrapper.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
