// Stand-in for the CAD host's COM automation objects (namespace ZWCAD, the host's Interop.ZWCAD type library):
// the application, documents, layouts, preferences and menus that the plug-ins reach through COM. The
// implementations work on the stand-in's documents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Host;

namespace ZWCAD
{
    public enum ZcActiveSpace
    {
        zcPaperSpace = 0,
        zcModelSpace = 1,
    }

    public interface CyvovelObject
    {
        string Handle { get; }
        string ObjectName { get; }
        long ObjectID { get; }
    }

    public interface CyvovelBlock : IEnumerable
    {
        string Name { get; }
        int Count { get; }
    }

    public interface CyvovelLayout
    {
        string Name { get; set; }
        bool ModelType { get; }
        int TabOrder { get; set; }
        CyvovelBlock Block { get; }
    }

    public interface CyvovelLayouts : IEnumerable
    {
        int Count { get; }
        CyvovelLayout Item(object index);
    }

    public interface CyvovelSelectionSet : IEnumerable
    {
        string Name { get; }
        int Count { get; }
        CyvovelObject Item(object index);
    }

    public interface CyvovelDocument
    {
        CyvovelSelectionSet ActiveSelectionSet { get; }
        CyvovelSelectionSet PickfirstSelectionSet { get; }
        void Wblock(string fileName, CyvovelSelectionSet selectionSet);
        string Name { get; }
        string FullName { get; }
        string Path { get; }
        ZcActiveSpace ActiveSpace { get; set; }
        CyvovelLayout ActiveLayout { get; set; }
        CyvovelLayouts Layouts { get; }
        bool MSpace { get; set; }
        CyvovelBlock ModelSpace { get; }
        CyvovelBlock PaperSpace { get; }
        bool Saved { get; }
        void SendCommand(string command);
        void SaveAs(string fullFileName, object saveAsType = null, object securityParams = null);
        void Save();
        void Close(object saveChanges = null, object fileName = null);
        void CopyObjects(object objects, object owner, ref object idPairs);
        void Regen(int whichViewports);
    }

    public interface CyvovelDocuments : IEnumerable
    {
        int Count { get; }
        CyvovelDocument Item(object index);
        CyvovelDocument Add(object template = null);
        CyvovelDocument Open(string name, object readOnly = null, object password = null);
        void Close();
    }

    public interface CyvovelPreferencesFiles
    {
        string PrinterConfigPath { get; set; }
        string PrinterDescPath { get; set; }
        string PrinterStyleSheetPath { get; set; }
        string SupportPath { get; set; }
        string TempFilePath { get; set; }
    }

    public interface CyvovelPreferencesDisplay
    {
        uint GraphicsWinModelBackgrndColor { get; set; }
        uint GraphicsWinLayoutBackgrndColor { get; set; }
    }

    public interface CyvovelPreferences
    {
        CyvovelPreferencesFiles Files { get; }
        CyvovelPreferencesDisplay Display { get; }
    }

    public interface CyvovelPopupMenuItem
    {
        string Label { get; set; }
        string Macro { get; set; }
        int Index { get; }
        bool Enable { get; set; }
    }

    public interface CyvovelPopupMenu : IEnumerable
    {
        string Name { get; set; }
        string NameNoMnemonic { get; }
        int Count { get; }
        bool OnMenuBar { get; }
        CyvovelPopupMenuItem Item(object index);
        CyvovelPopupMenuItem AddMenuItem(object index, string label, string macro);
        CyvovelPopupMenuItem AddSeparator(object index);
        CyvovelPopupMenu AddSubMenu(object index, string label);
        void InsertInMenuBar(object index);
        void RemoveFromMenuBar();
    }

    public interface CyvovelPopupMenus : IEnumerable
    {
        int Count { get; }
        CyvovelPopupMenu Item(object index);
        CyvovelPopupMenu Add(string menuName);
        void InsertMenuInMenuBar(string menuName, object index);
        void RemoveMenuFromMenuBar(object index);
    }

    public interface CyvovelMenuGroup
    {
        string Name { get; }
        CyvovelPopupMenus Menus { get; }
    }

    public interface CyvovelMenuGroups : IEnumerable
    {
        int Count { get; }
        CyvovelMenuGroup Item(object index);
    }

    public interface CyvovelMenuBar : IEnumerable
    {
        int Count { get; }
        CyvovelPopupMenu Item(object index);
    }

    public interface CyvovelApplication
    {
        CyvovelDocument ActiveDocument { get; set; }
        CyvovelDocuments Documents { get; }
        CyvovelPreferences Preferences { get; }
        CyvovelMenuBar MenuBar { get; }
        CyvovelMenuGroups MenuGroups { get; }
        string Version { get; }
        string FullName { get; }
        bool Visible { get; set; }
        void ZoomExtents();
        void ZoomAll();
        void Update();
        void Quit();
    }
}

namespace EvnoTec.ZaldeLix.Host
{
    /// <summary>The host's COM application over the stand-in's documents.</summary>
    public class ComApplication : ZWCAD.CyvovelApplication
    {
        public static ComApplication Instance { get; } = new ComApplication();

        private readonly Dictionary<Document, ComDocument> m_documents = new Dictionary<Document, ComDocument>();

        private ComApplication()
        {
            string root = Convert.ToString(Application.GetSystemVariable("ROAMABLEROOTPREFIX"));
            Preferences = new ComPreferences(root);
            MenuGroups = new ComMenuGroups();
            MenuBar = new ComMenuBar();
        }

        internal ComDocument Wrap(Document document)
        {
            if (document == null) return null;
            if (!m_documents.TryGetValue(document, out ComDocument com)) m_documents[document] = com = new ComDocument(document);
            return com;
        }

        public ZWCAD.CyvovelDocument ActiveDocument
        {
            get => Wrap(Application.DocumentManager.MdiActiveDocument);
            set => Application.DocumentManager.MdiActiveDocument = ((ComDocument)value).Document;
        }

        public ZWCAD.CyvovelDocuments Documents => new ComDocuments(this);
        public ComPreferences Preferences { get; }
        ZWCAD.CyvovelPreferences ZWCAD.CyvovelApplication.Preferences => Preferences;
        public ZWCAD.CyvovelMenuBar MenuBar { get; }
        public ZWCAD.CyvovelMenuGroups MenuGroups { get; }
        public string Version => Application.Version.ToString();
        public string FullName => "ZaldeLix";
        public bool Visible { get; set; } = true;

        /// <summary>Fits the current view to the drawing's extents.</summary>
        public void ZoomExtents()
        {
            Document document = Application.DocumentManager.MdiActiveDocument;
            if (document == null) return;
            Database db = document.Database;
            db.UpdateExt(true);
            if (db.Extmax.X < db.Extmin.X) return;
            var view = document.Editor.GetCurrentView();
            view.CenterPoint = new Geometry.Point2d((db.Extmin.X + db.Extmax.X) / 2, (db.Extmin.Y + db.Extmax.Y) / 2);
            view.Width = Math.Max(db.Extmax.X - db.Extmin.X, 1e-6);
            view.Height = Math.Max(db.Extmax.Y - db.Extmin.Y, 1e-6);
            document.Editor.SetCurrentView(view);
        }

        public void ZoomAll() => ZoomExtents();
        public void Update() { }
        /// <summary>
        /// Does nothing here, where the host closes its application.
        /// </summary>
        public void Quit() { }
    }

    public class ComPreferences : ZWCAD.CyvovelPreferences
    {
        internal ComPreferences(string root)
        {
            Files = new ComPreferencesFiles
            {
                PrinterConfigPath = Path.Combine(root, "Plotters"),
                PrinterDescPath = Path.Combine(root, "Plotters", "PMP Files"),
                PrinterStyleSheetPath = Path.Combine(root, "Plotters", "Plot Styles"),
                SupportPath = Path.Combine(root, "Support"),
                TempFilePath = Path.GetTempPath(),
            };
            // An installed host has its plotter folder (the plug-ins copy their plotters into it).
            Directory.CreateDirectory(Files.PrinterConfigPath);
        }

        public ComPreferencesFiles Files { get; }
        ZWCAD.CyvovelPreferencesFiles ZWCAD.CyvovelPreferences.Files => Files;
        public ComPreferencesDisplay Display { get; } = new ComPreferencesDisplay();
        ZWCAD.CyvovelPreferencesDisplay ZWCAD.CyvovelPreferences.Display => Display;
    }

    public class ComPreferencesFiles : ZWCAD.CyvovelPreferencesFiles
    {
        public string PrinterConfigPath { get; set; }
        public string PrinterDescPath { get; set; }
        public string PrinterStyleSheetPath { get; set; }
        public string SupportPath { get; set; }
        public string TempFilePath { get; set; }
    }

    public class ComPreferencesDisplay : ZWCAD.CyvovelPreferencesDisplay
    {
        public uint GraphicsWinModelBackgrndColor { get; set; } = 0x212830;
        public uint GraphicsWinLayoutBackgrndColor { get; set; } = 0xFFFFFF;
    }

    public class ComDocuments : ZWCAD.CyvovelDocuments
    {
        private readonly ComApplication m_application;
        internal ComDocuments(ComApplication application) { m_application = application; }

        private List<Document> All => Application.DocumentManager.Cast<Document>().ToList();
        public int Count => Application.DocumentManager.Count;
        public ZWCAD.CyvovelDocument Item(object index) => m_application.Wrap(index is string name ? All.First(d => string.Equals(Path.GetFileName(d.Name), name, StringComparison.OrdinalIgnoreCase)) : All[Convert.ToInt32(index)]);
        public ZWCAD.CyvovelDocument Add(object template = null) => m_application.Wrap(Application.DocumentManager.Add(template as string));
        /// <summary>
        /// readOnly is ignored, so the drawing opens writable, where the host opens it read-only.
        /// </summary>
        public ZWCAD.CyvovelDocument Open(string name, object readOnly = null, object password = null) => m_application.Wrap(Application.DocumentManager.Open(name, false, password as string));
        public void Close() { foreach (Document document in All) Application.DocumentManager.Close(document); }
        public IEnumerator GetEnumerator() => All.Select(m_application.Wrap).GetEnumerator();
    }

    public class ComDocument : ZWCAD.CyvovelDocument
    {
        internal ComDocument(Document document) { Document = document; }
        internal Document Document { get; }
        private Database Db => Document.Database;

        public string Name => System.IO.Path.GetFileName(Document.Name);
        public string FullName => string.IsNullOrEmpty(Db.Filename) ? "" : Db.Filename;
        public string Path => System.IO.Path.GetDirectoryName(FullName) ?? "";
        /// <summary>
        /// Always true here, even after edits. The host gives false while the drawing has unsaved
        /// changes, so code that saves only unsaved drawings finds nothing to save here.
        /// </summary>
        public bool Saved => true;

        public ZWCAD.ZcActiveSpace ActiveSpace
        {
            get => Db.TileMode ? ZWCAD.ZcActiveSpace.zcModelSpace : ZWCAD.ZcActiveSpace.zcPaperSpace;
            set
            {
                if (value == ZWCAD.ZcActiveSpace.zcModelSpace) WithDatabase(() => LayoutManager.Current.CurrentLayout = "Model");
                else if (Db.TileMode) WithDatabase(() => LayoutManager.Current.CurrentLayout = Layouts.Cast<ZWCAD.CyvovelLayout>().First(l => !l.ModelType).Name);
            }
        }

        /// <summary>Runs the action with this document's database as the working one.</summary>
        private void WithDatabase(Action action)
        {
            Database previous = HostApplicationServices.WorkingDatabase;
            HostApplicationServices.WorkingDatabase = Db;
            try { action(); }
            finally { HostApplicationServices.WorkingDatabase = previous; }
        }

        public ZWCAD.CyvovelLayout ActiveLayout
        {
            get => new ComLayout((Layout)((DBDictionary)Db.LayoutDictionaryId.Target).GetAt(Db.CurrentLayoutName).Target);
            set => WithDatabase(() => LayoutManager.Current.CurrentLayout = value.Name);
        }

        public ZWCAD.CyvovelLayouts Layouts => new ComLayouts(Db);
        /// <summary>
        /// A plain stored value here, so setting it switches no viewport. In the host it moves work
        /// between paper space and the model space of a paper-space viewport.
        /// </summary>
        public bool MSpace { get; set; }
        public ZWCAD.CyvovelBlock ModelSpace => new ComBlock((BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(Db).Target);
        public ZWCAD.CyvovelBlock PaperSpace => new ComBlock((BlockTableRecord)SymbolUtilityServices.GetBlockPaperSpaceId(Db).Target);

        public ZWCAD.CyvovelSelectionSet ActiveSelectionSet => new ComSelectionSet("CURRENT", Document.Editor.PreviousSelection);
        public ZWCAD.CyvovelSelectionSet PickfirstSelectionSet => new ComSelectionSet("PICKFIRST", Document.Editor.ImpliedSelection);

        /// <summary>Writes the selected objects to a new drawing file.</summary>
        public void Wblock(string fileName, ZWCAD.CyvovelSelectionSet selectionSet)
        {
            var ids = new ObjectIdCollection(((ComSelectionSet)selectionSet).Ids);
            using (Database target = Db.Wblock(ids, Geometry.Point3d.Origin)) target.SaveAs(fileName, DwgVersion.Current);
        }

        public void SendCommand(string command) => Document.SendStringToExecute(command, true, false, true);
        /// <summary>
        /// saveAsType and securityParams are ignored, so the file is always written in the current
        /// version's format, where the host writes the format asked for.
        /// </summary>
        public void SaveAs(string fullFileName, object saveAsType = null, object securityParams = null) => Db.SaveAs(fullFileName, DwgVersion.Current);
        public void Save() => Db.SaveAs(Db.Filename, DwgVersion.Current);

        public void Close(object saveChanges = null, object fileName = null)
        {
            if (saveChanges is bool save && save) Db.SaveAs(fileName as string ?? Db.Filename, DwgVersion.Current);
            Application.DocumentManager.Close(Document);
        }

        /// <summary>Copies the objects (CyvovelObject of another document) into the owner block.</summary>
        public void CopyObjects(object objects, object owner, ref object idPairs)
        {
            var target = ((ComBlock)owner).Record;
            foreach (ComObject item in (IEnumerable)objects)
            {
                var copy = (Entity)item.Target.Clone();
                target.AppendEntity(copy);
                copy.ImportFrom(item.Target.Database);
            }
        }

        /// <summary>
        /// Does nothing here, where the host regenerates the drawing's display.
        /// </summary>
        public void Regen(int whichViewports) { }
    }

    public class ComLayouts : ZWCAD.CyvovelLayouts
    {
        private readonly Database m_database;
        internal ComLayouts(Database database) { m_database = database; }
        private List<Layout> All => ((DBDictionary)m_database.LayoutDictionaryId.Target).Select(e => (Layout)e.Value.Target).OrderBy(l => l.TabOrder).ToList();
        public int Count => All.Count;
        public ZWCAD.CyvovelLayout Item(object index) => new ComLayout(index is string name ? All.First(l => l.LayoutName == name) : All[Convert.ToInt32(index)]);
        public IEnumerator GetEnumerator() => All.Select(l => new ComLayout(l)).GetEnumerator();
    }

    public class ComLayout : ZWCAD.CyvovelLayout
    {
        internal ComLayout(Layout layout) { Layout = layout; }
        internal Layout Layout { get; }
        public string Name { get => Layout.LayoutName; set => Layout.LayoutName = value; }
        public bool ModelType => Layout.ModelType;
        public int TabOrder { get => Layout.TabOrder; set => Layout.TabOrder = value; }
        public ZWCAD.CyvovelBlock Block => new ComBlock((BlockTableRecord)Layout.BlockTableRecordId.Target);
    }

    public class ComBlock : ZWCAD.CyvovelBlock
    {
        internal ComBlock(BlockTableRecord record) { Record = record; }
        internal BlockTableRecord Record { get; }
        public string Name => Record.Name;
        public int Count => Record.Count();
        public IEnumerator GetEnumerator() => Record.Select(id => new ComObject(id.Target)).GetEnumerator();
    }

    /// <summary>A database object seen through COM.</summary>
    public class ComObject : ZWCAD.CyvovelObject
    {
        internal ComObject(DBObject target) { Target = target; }
        internal DBObject Target { get; }
        public string Handle => Target.Handle.ToString();
        public string ObjectName => Target.GetRXClass().Name;
        public long ObjectID => Target.HandleValue;
    }

    public class ComSelectionSet : ZWCAD.CyvovelSelectionSet
    {
        internal ComSelectionSet(string name, ObjectId[] ids) { Name = name; Ids = ids; }
        internal ObjectId[] Ids { get; }
        public string Name { get; }
        public int Count => Ids.Length;
        public ZWCAD.CyvovelObject Item(object index) => new ComObject(Ids[Convert.ToInt32(index)].Target);
        public IEnumerator GetEnumerator() => Ids.Select(id => new ComObject(id.Target)).GetEnumerator();
    }

    public class ComMenuItem : ZWCAD.CyvovelPopupMenuItem
    {
        internal ComMenuItem(ComPopupMenu parent) { Parent = parent; }
        internal ComPopupMenu Parent { get; }
        public string Label { get; set; } = "";
        public string Macro { get; set; } = "";
        public int Index => Parent.Items.IndexOf(this);
        public bool Enable { get; set; } = true;
    }

    /// <summary>A pull-down menu; the menu bar shows the ones inserted into it.</summary>
    public class ComPopupMenu : ZWCAD.CyvovelPopupMenu
    {
        internal readonly List<ComMenuItem> Items = new List<ComMenuItem>();

        internal ComPopupMenu(string name) { Name = name; }

        public string Name { get; set; }
        public string NameNoMnemonic => Name.Replace("&", "");
        public int Count => Items.Count;
        public bool OnMenuBar => ComMenuBar.Shown.Contains(this);

        private static int Position(object index, int count) => Math.Max(0, Math.Min(count, Convert.ToInt32(index)));

        public ZWCAD.CyvovelPopupMenuItem Item(object index) => Items[Convert.ToInt32(index)];

        public ZWCAD.CyvovelPopupMenuItem AddMenuItem(object index, string label, string macro)
        {
            var item = new ComMenuItem(this) { Label = label, Macro = macro };
            Items.Insert(Position(index, Items.Count), item);
            return item;
        }

        public ZWCAD.CyvovelPopupMenuItem AddSeparator(object index) => AddMenuItem(index, "", "");
        /// <summary>
        /// The new submenu is not added to this menu's items, and index is ignored. The host
        /// inserts it at index as an item of this menu.
        /// </summary>
        public ZWCAD.CyvovelPopupMenu AddSubMenu(object index, string label) => new ComPopupMenu(label);

        public void InsertInMenuBar(object index)
        {
            if (OnMenuBar) return;
            ComMenuBar.Shown.Insert(Position(index, ComMenuBar.Shown.Count), this);
        }

        public void RemoveFromMenuBar() => ComMenuBar.Shown.Remove(this);
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class ComPopupMenus : ZWCAD.CyvovelPopupMenus
    {
        internal readonly List<ComPopupMenu> Menus = new List<ComPopupMenu>();
        public int Count => Menus.Count;
        public ZWCAD.CyvovelPopupMenu Item(object index) => index is string name ? Menus.First(m => m.Name == name) : Menus[Convert.ToInt32(index)];

        public ZWCAD.CyvovelPopupMenu Add(string menuName)
        {
            var menu = new ComPopupMenu(menuName);
            Menus.Add(menu);
            return menu;
        }

        public void InsertMenuInMenuBar(string menuName, object index) => ((ComPopupMenu)Item(menuName)).InsertInMenuBar(index);
        public void RemoveMenuFromMenuBar(object index) => ComMenuBar.Shown.RemoveAt(Convert.ToInt32(index));
        public IEnumerator GetEnumerator() => Menus.GetEnumerator();
    }

    public class ComMenuGroup : ZWCAD.CyvovelMenuGroup
    {
        internal ComMenuGroup(string name) { Name = name; }
        public string Name { get; }
        public ComPopupMenus Menus { get; } = new ComPopupMenus();
        ZWCAD.CyvovelPopupMenus ZWCAD.CyvovelMenuGroup.Menus => Menus;
    }

    /// <summary>The host's menu groups: its main group with the standard pull-down menus.</summary>
    public class ComMenuGroups : ZWCAD.CyvovelMenuGroups
    {
        private readonly List<ComMenuGroup> m_groups = new List<ComMenuGroup>();

        internal ComMenuGroups()
        {
            var main = new ComMenuGroup("ZWCAD");
            foreach (string name in new[] { "&File", "&Edit", "&View", "&Insert", "F&ormat", "&Tools", "&Draw", "Dimensio&n", "&Modify", "&Window", "&Help" })
            {
                var menu = (ComPopupMenu)main.Menus.Add(name);
                menu.InsertInMenuBar(ComMenuBar.Shown.Count);
            }
            m_groups.Add(main);
        }

        public int Count => m_groups.Count;
        public ZWCAD.CyvovelMenuGroup Item(object index) => index is string name ? m_groups.First(g => g.Name == name) : m_groups[Convert.ToInt32(index)];
        public IEnumerator GetEnumerator() => m_groups.GetEnumerator();
    }

    public class ComMenuBar : ZWCAD.CyvovelMenuBar
    {
        internal static readonly List<ComPopupMenu> Shown = new List<ComPopupMenu>();
        public int Count => Shown.Count;
        public ZWCAD.CyvovelPopupMenu Item(object index) => Shown[Convert.ToInt32(index)];
        public IEnumerator GetEnumerator() => Shown.ToList().GetEnumerator();
    }
}
