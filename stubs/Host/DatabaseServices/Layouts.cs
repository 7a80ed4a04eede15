// Stand-in for the CAD host's layouts and plot settings (EvnoTec.ZaldeLix.DatabaseServices): PlotSettings,
// Layout, LayoutManager and paper-space Viewport entities.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.Runtime;
using Newtonsoft.Json;

namespace EvnoTec.ZaldeLix.DatabaseServices
{
    public enum PlotPaperUnit
    {
        Inches = 0,
        Millimeters = 1,
        Pixels = 2,
    }

    public enum PlotRotation
    {
        Degrees000 = 0,
        Degrees090 = 1,
        Degrees180 = 2,
        Degrees270 = 3,
    }

    public enum PlotType
    {
        Display = 0,
        Extents = 1,
        Limits = 2,
        View = 3,
        Window = 4,
        Layout = 5,
    }

    public enum StdScaleType
    {
        ScaleToFit = 0,
        StdScale1To128In = 1,
        StdScale1To64In = 2,
        StdScale1To32In = 3,
        StdScale1To16In = 4,
        StdScale3To32In = 5,
        StdScale1To8In = 6,
        StdScale3To16In = 7,
        StdScale1To4In = 8,
        StdScale3To8In = 9,
        StdScale1To2In = 10,
        StdScale3To4In = 11,
        StdScale1To1In = 12,
        StdScale3To1In = 13,
        StdScale6To1In = 14,
        StdScale1To1Ft = 15,
        StdScale1To1 = 16,
        StdScale1To2 = 17,
        StdScale1To4 = 18,
        StdScale1To8 = 19,
        StdScale1To10 = 20,
        StdScale1To16 = 21,
        StdScale1To20 = 22,
        StdScale1To30 = 23,
        StdScale1To40 = 24,
        StdScale1To50 = 25,
        StdScale1To100 = 26,
        StdScale2To1 = 27,
        StdScale4To1 = 28,
        StdScale8To1 = 29,
        StdScale10To1 = 30,
        StdScale100To1 = 31,
        StdScale1000To1 = 32,
    }

    public enum PlotSettingsShadePlotType
    {
        AsDisplayed = 0,
        Wireframe = 1,
        Hidden = 2,
        Rendered = 3,
        VisualStyle = 4,
        RenderPreset = 5,
    }

    public enum ShadePlotResLevel
    {
        Draft = 0,
        Preview = 1,
        Normal = 2,
        Presentation = 3,
        Maximum = 4,
        Custom = 5,
    }

    public struct CustomScale
    {
        [JsonConstructor]
        public CustomScale(double numerator, double denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }
        public double Numerator { get; }
        public double Denominator { get; }
        public double Scale => Denominator == 0 ? 0 : Numerator / Denominator;
    }

    /// <summary>A page setup: device, media, area, scale and rotation. The validator fills them in.</summary>
    public class PlotSettings : DBObject
    {
        [JsonProperty] internal bool IsModelType;
        [JsonProperty] public string PlotSettingsName { get; set; } = "";
        [JsonProperty] public string PlotConfigurationName { get; internal set; } = "None";
        [JsonProperty] public string CanonicalMediaName { get; internal set; } = "";
        [JsonProperty] public Extents2d PlotWindowArea { get; internal set; }
        [JsonProperty] public PlotRotation PlotRotation { get; internal set; }
        [JsonProperty] public PlotType PlotType { get; internal set; } = PlotType.Display;
        [JsonProperty] public bool UseStandardScale { get; internal set; } = true;
        [JsonProperty] public StdScaleType StdScaleType { get; internal set; } = StdScaleType.ScaleToFit;
        [JsonProperty] public CustomScale CustomPrintScale { get; internal set; } = new CustomScale(1, 1);
        [JsonProperty] public bool PlotCentered { get; internal set; }
        [JsonProperty] public PlotPaperUnit PlotPaperUnits { get; internal set; } = PlotPaperUnit.Millimeters;
        [JsonProperty] public string CurrentStyleSheet { get; internal set; } = "";
        [JsonProperty] public Point2d PlotOrigin { get; internal set; }
        [JsonProperty] public Point2d PlotPaperSize { get; internal set; } = new Point2d(210, 297);
        [JsonProperty] public Extents2d PlotPaperMargins { get; internal set; }
        [JsonProperty] public string PlotViewName { get; internal set; } = "";
        [JsonProperty] public bool ScaleLineweights { get; set; }
        [JsonProperty] public bool PrintLineweights { get; set; } = true;
        [JsonProperty] public bool PlotPlotStyles { get; set; } = true;
        [JsonProperty] public bool DrawViewportsFirst { get; set; }
        [JsonProperty] public bool ShowPlotStyles { get; set; }
        [JsonProperty] public bool PlotHidden { get; set; }
        [JsonProperty] public bool PlotTransparency { get; set; }
        [JsonProperty] public bool PlotViewportBorders { get; set; }
        [JsonProperty] public PlotSettingsShadePlotType ShadePlot { get; set; }
        [JsonProperty] public ShadePlotResLevel ShadePlotResLevel { get; set; } = ShadePlotResLevel.Normal;
        [JsonProperty] public short ShadePlotCustomDpi { get; set; } = 300;
        [JsonProperty] internal bool ZoomToPaperOnUpdate;

        public PlotSettings(bool modelType) { IsModelType = modelType; }

        public bool ModelType => IsModelType;

        /// <summary>The plot scale in effect: custom, or the standard one (scale to fit gives 1:1 here).</summary>
        public double PlotScale => UseStandardScale ? StandardScale(StdScaleType) : CustomPrintScale.Scale;

        internal static double StandardScale(StdScaleType type)
        {
            switch (type)
            {
                case StdScaleType.StdScale1To2: return 0.5;
                case StdScaleType.StdScale1To4: return 0.25;
                case StdScaleType.StdScale1To8: return 0.125;
                case StdScaleType.StdScale1To10: return 0.1;
                case StdScaleType.StdScale1To16: return 1.0 / 16;
                case StdScaleType.StdScale1To20: return 0.05;
                case StdScaleType.StdScale1To30: return 1.0 / 30;
                case StdScaleType.StdScale1To40: return 0.025;
                case StdScaleType.StdScale1To50: return 0.02;
                case StdScaleType.StdScale1To100: return 0.01;
                case StdScaleType.StdScale2To1: return 2;
                case StdScaleType.StdScale4To1: return 4;
                case StdScaleType.StdScale8To1: return 8;
                case StdScaleType.StdScale10To1: return 10;
                case StdScaleType.StdScale100To1: return 100;
                case StdScaleType.StdScale1000To1: return 1000;
                default: return 1;
            }
        }

        /// <summary>Adds this page setup to the database's plot settings dictionary under its name.</summary>
        public void AddToPlotSettingsDictionary(Database towhichDb)
        {
            var dictionary = (DBDictionary)towhichDb.PlotSettingsDictionaryId.Target;
            dictionary.SetAt(PlotSettingsName, this);
        }

        /// <summary>Copies the page setup of another plot settings or layout (not a layout's own data).</summary>
        public override void CopyFrom(RXObject source)
        {
            if (!(source is PlotSettings other)) throw new Runtime.Exception(ErrorStatus.InvalidInput);
            foreach (var property in typeof(PlotSettings).GetProperties().Where(p => p.CanWrite && p.DeclaringType == typeof(PlotSettings)))
                property.SetValue(this, property.GetValue(other));
            ZoomToPaperOnUpdate = other.ZoomToPaperOnUpdate;
        }
    }

    public class Layout : PlotSettings
    {
        [JsonProperty] internal string Name;
        [JsonProperty] internal long BlockHandle;
        [JsonProperty] public int TabOrder { get; set; }
        [JsonProperty] public bool TabSelected { get; set; }
        [JsonProperty] public Point2d Limits { get; set; }
        [JsonProperty] public bool Annotative { get; set; }

        public Layout() : base(false) { }

        internal void SetModelType(bool modelType) => IsModelType = modelType;

        public string LayoutName
        {
            get => Name;
            set => Name = value;
        }

        public ObjectId BlockTableRecordId
        {
            get => new ObjectId(ContextDatabase, BlockHandle);
            set => BlockHandle = value.HandleValue;
        }

        public Extents3d Extents => (BlockTableRecordId.Target as BlockTableRecord)?.ComputeExtents(Matrix3d.Identity) ?? new Extents3d();
        public Point3d Limmin => Point3d.Origin;
        public Point3d Limmax => new Point3d(PlotPaperSize.X, PlotPaperSize.Y, 0);

        /// <summary>The ids of the layout's viewports, the overall paper viewport first.</summary>
        public ObjectIdCollection GetViewports()
        {
            var block = BlockTableRecordId.Target as BlockTableRecord;
            var ids = block == null ? new List<ObjectId>() : block.LiveEntities.OfType<Viewport>().OrderBy(v => v.Number).Select(v => v.ObjectId).ToList();
            return new ObjectIdCollection(ids);
        }

        public void Initialize() { }
    }

    /// <summary>The layouts of the working database.</summary>
    public class LayoutManager
    {
        public static LayoutManager Current { get; } = new LayoutManager();

        public event EventHandler<LayoutEventArgs> LayoutSwitched;

        private static Database Db => HostApplicationServices.WorkingDatabase ?? throw new Runtime.Exception(ErrorStatus.NoLayout, "no working database");
        private static DBDictionary Layouts => (DBDictionary)Db.LayoutDictionaryId.Target;

        public string CurrentLayout
        {
            get => Db.CurrentLayoutName;
            set => SetCurrentLayout(value);
        }

        public int LayoutCount => Layouts.Count;

        public ObjectId GetLayoutId(string name) => Layouts.Contains(name) ? Layouts.GetAt(name) : ObjectId.Null;
        public bool LayoutExists(string name) => Layouts.Contains(name);

        public void SetCurrentLayout(string newname)
        {
            if (!Layouts.Contains(newname)) throw new Runtime.Exception(ErrorStatus.NoLayout, newname);
            Db.CurrentLayoutName = ((Layout)Layouts.GetAt(newname).Target).LayoutName;
            LayoutSwitched?.Invoke(this, new LayoutEventArgs(newname, Layouts.GetAt(newname)));
        }

        public void SetCurrentLayoutId(ObjectId layoutId) => SetCurrentLayout(((Layout)layoutId.Target).LayoutName);

        /// <summary>A new paper-space layout with its own block and overall viewport.</summary>
        public ObjectId CreateLayout(string newLayoutName)
        {
            Database db = Db;
            if (Layouts.Contains(newLayoutName)) throw new Runtime.Exception(ErrorStatus.DuplicateKey, newLayoutName);
            var blocks = (BlockTable)db.BlockTableId.Target;
            int n = 0;
            while (blocks.Has("*Paper_Space" + n)) n++;
            var block = new BlockTableRecord { Name = "*Paper_Space" + n };
            ObjectId blockId = blocks.Add(block);
            var layout = new Layout { LayoutName = newLayoutName, TabOrder = Layouts.Count };
            layout.BlockTableRecordId = blockId;
            ObjectId id = Layouts.SetAt(newLayoutName, layout);
            block.LayoutId = id;
            block.AppendEntity(new Viewport { Number = 1 });
            return id;
        }

        /// <summary>A copy of a layout's page setup and paper-space entities under a new name.</summary>
        public void CopyLayout(string copyname, string newname)
        {
            var source = (Layout)GetLayoutId(copyname).Target ?? throw new Runtime.Exception(ErrorStatus.NoLayout, copyname);
            ObjectId id = CreateLayout(newname);
            var layout = (Layout)id.Target;
            layout.CopyFrom(source);
            var sourceBlock = (BlockTableRecord)source.BlockTableRecordId.Target;
            var block = (BlockTableRecord)layout.BlockTableRecordId.Target;
            foreach (Entity entity in block.LiveEntities.ToList()) { entity.Erase(); }
            foreach (Entity entity in sourceBlock.LiveEntities.Where(e => !(e is AttributeReference)).ToList())
            {
                var copy = (Entity)entity.Clone();
                block.AppendEntity(copy);
                copy.ImportFrom(entity.Database);
            }
        }

        public void DeleteLayout(string delname)
        {
            if (string.Equals(delname, "Model", StringComparison.OrdinalIgnoreCase)) throw new Runtime.Exception(ErrorStatus.InvalidInput, "model layout");
            var layout = (Layout)GetLayoutId(delname).Target ?? throw new Runtime.Exception(ErrorStatus.NoLayout, delname);
            if (string.Equals(CurrentLayout, delname, StringComparison.OrdinalIgnoreCase))
                CurrentLayout = Layouts.Select(e => e.Key).First(k => !string.Equals(k, delname, StringComparison.OrdinalIgnoreCase) && !string.Equals(k, "Model", StringComparison.OrdinalIgnoreCase) || k == "Model");
            var block = (BlockTableRecord)layout.BlockTableRecordId.Target;
            foreach (Entity entity in block.LiveEntities.ToList()) entity.Erase();
            block.Erase();
            Layouts.Remove(delname);
            layout.Erase();
        }

        public void RenameLayout(string oldName, string newName)
        {
            var layout = (Layout)GetLayoutId(oldName).Target ?? throw new Runtime.Exception(ErrorStatus.NoLayout, oldName);
            Layouts.SetName(oldName, newName);
            bool current = string.Equals(CurrentLayout, oldName, StringComparison.OrdinalIgnoreCase);
            layout.LayoutName = newName;
            if (current) Db.CurrentLayoutName = newName;
        }
    }

    public class LayoutEventArgs : EventArgs
    {
        public LayoutEventArgs(string name, ObjectId id) { Name = name; Id = id; }
        public string Name { get; }
        public ObjectId Id { get; }
    }

    /// <summary>A paper-space viewport: a window of the paper showing model space at a scale.</summary>
    public class Viewport : Entity
    {
        [JsonProperty] public Point3d CenterPoint { get; set; }
        [JsonProperty] public double Width { get; set; } = 420;
        [JsonProperty] public double Height { get; set; } = 297;
        [JsonProperty] public Point2d ViewCenter { get; set; }
        [JsonProperty] public double ViewHeight { get; set; } = 297;
        [JsonProperty] public Point3d ViewTarget { get; set; }
        [JsonProperty] public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;
        [JsonProperty] public double TwistAngle { get; set; }
        [JsonProperty] public int Number { get; set; } = 2;
        [JsonProperty] public bool On { get; set; } = true;
        [JsonProperty] public bool Locked { get; set; }
        [JsonProperty] public bool PerspectiveOn { get; set; }
        [JsonProperty] public bool FrontClipOn { get; set; }
        [JsonProperty] public bool BackClipOn { get; set; }
        [JsonProperty] public bool NonRectClipOn { get; set; }
        [JsonProperty] internal long ClipHandle;
        [JsonProperty] internal List<long> FrozenLayers = new List<long>();
        [JsonProperty] public StandardScaleType StandardScale { get; set; } = StandardScaleType.CustomScale;

        public ObjectId NonRectClipEntityId
        {
            get => new ObjectId(ContextDatabase, ClipHandle);
            set => ClipHandle = value.HandleValue;
        }

        /// <summary>Paper units per drawing unit.</summary>
        public double CustomScale
        {
            get => ViewHeight == 0 ? 1 : Height / ViewHeight;
            set => ViewHeight = value == 0 ? ViewHeight : Height / value;
        }

        public ObjectIdCollection GetFrozenLayers() => new ObjectIdCollection(FrozenLayers.Select(h => new ObjectId(ContextDatabase, h)));
        public void FreezeLayersInViewport(IEnumerator layerIds) { while (layerIds.MoveNext()) FrozenLayers.Add(((ObjectId)layerIds.Current).HandleValue); }
        public void ThawLayersInViewport(IEnumerator layerIds) { while (layerIds.MoveNext()) FrozenLayers.Remove(((ObjectId)layerIds.Current).HandleValue); }
        public void UpdateDisplay() { }

        internal override IEnumerable<Point3d> OutlinePoints() =>
            TextMetrics.Box(CenterPoint, 0, Width, Height, Width / 2, Height / 2);

        public override void TransformBy(Matrix3d transform)
        {
            double scale = transform.GetScale();
            CenterPoint = CenterPoint.TransformBy(transform);
            Width *= scale;
            Height *= scale;
        }
    }

    public enum StandardScaleType
    {
        ScaleToFit = 0,
        CustomScale = 1,
        Scale1To1 = 2,
    }
}
