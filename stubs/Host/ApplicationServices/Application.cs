// Stand-in for the CAD host application (EvnoTec.ZaldeLix.ApplicationServices): the open documents, system
// variables, the main window (a hidden window, there only to own the plug-in's windows) and the host's COM
// application; there is no drawing window.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.Host;
using EvnoTec.ZaldeLix.Runtime;
using EvnoTec.ZaldeLix.Windows.Data;

namespace EvnoTec.ZaldeLix.ApplicationServices.Core
{
    public static partial class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>Raised when the host has nothing else to do.</summary>
        public static event EventHandler Idle;

        public static event SystemVariableChangedEventHandler SystemVariableChanged;

        public static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);

        public static Version Version { get; } = new Version(24, 0);

        public static MainWindow MainWindow { get; } = new MainWindow();

        /// <summary>The variable's value; the drawing's own variables come from the active drawing.</summary>
        public static object GetSystemVariable(string name)
        {
            Database db = DocumentManager.MdiActiveDocument?.Database;
            if (db != null)
                switch (name.ToUpperInvariant())
                {
                    case "CTAB": return db.CurrentLayoutName;
                    case "TILEMODE": return (short)(db.TileMode ? 1 : 0);
                    case "CVPORT": return (short)(db.TileMode ? 2 : 1);
                    case "PSTYLEMODE": return (short)(db.PlotStyleMode ? 1 : 0);
                    case "INSUNITS": return (short)db.Insunits;
                    case "DWGNAME": return System.IO.Path.GetFileName(DocumentManager.MdiActiveDocument.Name);
                    case "DWGPREFIX":
                        string folder = System.IO.Path.GetDirectoryName(db.Filename);
                        return string.IsNullOrEmpty(folder) ? Environment.CurrentDirectory + System.IO.Path.DirectorySeparatorChar : folder + System.IO.Path.DirectorySeparatorChar;
                }
            return ApplicationServices.Application.UIBindings.SystemVariables[name].Value;
        }

        public static void SetSystemVariable(string name, object value)
        {
            Database db = DocumentManager.MdiActiveDocument?.Database;
            switch (db == null ? "" : name.ToUpperInvariant())
            {
                case "CTAB":
                    LayoutManager.Current.CurrentLayout = Convert.ToString(value);
                    break;
                case "TILEMODE":
                    db.TileMode = Convert.ToInt32(value) != 0;
                    break;
                case "PSTYLEMODE":
                    db.PlotStyleMode = Convert.ToInt32(value) != 0;
                    break;
                default:
                    ApplicationServices.Application.UIBindings.SystemVariables[name].Value = value;
                    break;
            }
            SystemVariableChanged?.Invoke(null, new SystemVariableChangedEventArgs(name, true));
        }

        /// <summary>The stand-in has no screen: a modal window is not shown and counts as cancelled.</summary>
        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window formToShow) => ShowModalWindow(formToShow);

        public static bool? ShowModalWindow(System.Windows.Window formToShow)
        {
            HostCommandLine.Output.WriteLine("[window] " + formToShow?.Title);
            return false;
        }

        public static void ShowModelessWindow(System.Windows.Window formToShow) => HostCommandLine.Output.WriteLine("[window] " + formToShow?.Title);

        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.Form formToShow)
        {
            HostCommandLine.Output.WriteLine("[dialog] " + formToShow?.Text);
            return System.Windows.Forms.DialogResult.Cancel;
        }

        public static void ShowAlertDialog(string message) => HostCommandLine.Output.WriteLine("[alert] " + message);

        public static void UpdateScreen() { }
    }
}

namespace EvnoTec.ZaldeLix.ApplicationServices
{
    public static partial class Application
    {
        static Application()
        {
            foreach (var pair in new Dictionary<string, object>
            {
                { "VERLAN", "zh-CN" }, { "LOCALE", "CHS" }, { "PRODUCT", "ZWCAD" }, { "ACADVER", "24.0" }, { "OSMODE", (short)0 },
                { "FILEDIA", (short)1 }, { "ORTHOMODE", (short)0 }, { "PROXYNOTICE", (short)1 }, { "CMDECHO", (short)1 }, { "BACKGROUNDPLOT", (short)0 }, { "LWDISPLAY", (short)0 },
                { "MCTSTATE", (short)0 }, { "MCTTSTATE", (short)0 }, { "PICKFIRST", (short)1 },
                // The host's per-user folder: <AppData>/EVNOTEC/<product>/20<major version>/<language>/, holding Plotters.
                { "ROAMABLEROOTPREFIX", System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EVNOTEC", "ZWCAD", "20" + Core.Application.Version.Major, "zh-CN") + System.IO.Path.DirectorySeparatorChar },
            })
            {
                if (UIBindings.SystemVariables[pair.Key].Value == null) UIBindings.SystemVariables[pair.Key].Value = pair.Value;
            }
        }

        public static UIBindings UIBindings { get; } = new UIBindings();

        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        public static DocumentWindowCollection DocumentWindowCollection { get; } = new DocumentWindowCollection();
        public static MainWindow MainWindow => Core.Application.MainWindow;
        public static Version Version => Core.Application.Version;

        /// <summary>The host's COM application object (ZWCAD.CyvovelApplication).</summary>
        public static object CyvovelApplication => ComApplication.Instance;
        public static object AcadApplication => ComApplication.Instance;

        /// <summary>The host's options (ZWCAD.CyvovelPreferences), read with late binding.</summary>
        public static object Preferences => ComApplication.Instance.Preferences;

        public static object MenuBar => ComApplication.Instance.MenuBar;
        public static object MenuGroups => ComApplication.Instance.MenuGroups;

        /// <summary>Help topics opened so far (the host opens its help viewer).</summary>
        public static List<string> HelpTopics { get; } = new List<string>();

        public static void InvokeHelp(object source, string topic) => HelpTopics.Add(topic);

        public static event SystemVariableChangedEventHandler SystemVariableChanged
        {
            add => Core.Application.SystemVariableChanged += value;
            remove => Core.Application.SystemVariableChanged -= value;
        }

        public static event EventHandler Idle
        {
            add => Core.Application.Idle += value;
            remove => Core.Application.Idle -= value;
        }

        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);
        public static void SetSystemVariable(string name, object value) => Core.Application.SetSystemVariable(name, value);
        public static IntPtr GetMainOwner() => MainWindow.Handle;
        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window formToShow) => Core.Application.ShowModalWindow(owner, formToShow);
        public static bool? ShowModalWindow(System.Windows.Window formToShow) => Core.Application.ShowModalWindow(formToShow);
        public static void ShowModelessWindow(System.Windows.Window formToShow) => Core.Application.ShowModelessWindow(formToShow);
        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.Form formToShow) => Core.Application.ShowModalDialog(formToShow);
        public static void ShowAlertDialog(string message) => Core.Application.ShowAlertDialog(message);
        public static void UpdateScreen() => Core.Application.UpdateScreen();

        private static readonly Dictionary<RXClass, List<Windows.ContextMenuExtension>> s_contextMenus = new Dictionary<RXClass, List<Windows.ContextMenuExtension>>();

        /// <summary>Context menus shown on right-click of objects of the class.</summary>
        public static void AddObjectContextMenuExtension(RXClass runtimeClass, Windows.ContextMenuExtension extension)
        {
            if (!s_contextMenus.TryGetValue(runtimeClass, out var list)) s_contextMenus[runtimeClass] = list = new List<Windows.ContextMenuExtension>();
            list.Add(extension);
        }

        public static void RemoveObjectContextMenuExtension(RXClass runtimeClass, Windows.ContextMenuExtension extension)
        {
            if (s_contextMenus.TryGetValue(runtimeClass, out var list)) list.Remove(extension);
        }

        public static void AddDefaultContextMenuExtension(Windows.ContextMenuExtension extension) => AddObjectContextMenuExtension(RXObject.GetClass(typeof(object)), extension);
        public static void RemoveDefaultContextMenuExtension(Windows.ContextMenuExtension extension) => RemoveObjectContextMenuExtension(RXObject.GetClass(typeof(object)), extension);

        public static IReadOnlyList<Windows.ContextMenuExtension> GetObjectContextMenuExtensions(RXClass runtimeClass) =>
            s_contextMenus.TryGetValue(runtimeClass, out var list) ? list : new List<Windows.ContextMenuExtension>();
    }

    /// <summary>
    /// The host's main window: a hidden window of the stand-in's own over the screen (as the host's maximised
    /// one), made when first asked for, that the plug-in's windows take as owner.
    /// </summary>
    public class MainWindow
    {
        private System.Windows.Forms.Form m_window;

        public IntPtr Handle => (m_window ?? (m_window = new System.Windows.Forms.Form
        {
            Text = Text,
            ShowInTaskbar = false,
            StartPosition = System.Windows.Forms.FormStartPosition.Manual,
            Bounds = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea,
        })).Handle;
        public string Text { get; set; } = "ZaldeLix";
        public bool Visible { get; set; } = true;
    }

    public delegate void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e);

    public class SystemVariableChangedEventArgs : EventArgs
    {
        public SystemVariableChangedEventArgs(string name, bool changed)
        {
            Name = name;
            Changed = changed;
        }

        public string Name { get; }
        public bool Changed { get; }
    }

    public enum DocumentLockMode
    {
        NotLocked = 0,
        Write = 4,
        ProtectedAutoWrite = 20,
        Read = 32,
        ExclusiveWrite = 64,
    }

    public class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }

    public class DocumentWindow
    {
        public IntPtr Handle { get; set; }
        public string Text { get; set; }
        public bool Docked { get; set; } = true;
    }

    public delegate void MultiDocWindowFloatedEventHandler(object sender, DocumentWindowFloatedEventArgs e);
    public delegate void MultiDocWindowDockedEventHandler(object sender, DocumentWindowDockedEventArgs e);

    public class DocumentWindowFloatedEventArgs : EventArgs { }
    public class DocumentWindowDockedEventArgs : EventArgs { }

    public class DocumentWindowCollection : IEnumerable
    {
        public event MultiDocWindowFloatedEventHandler DocumentWindowFloated;
        public event MultiDocWindowDockedEventHandler DocumentWindowDocked;
        public int Count => Core.Application.DocumentManager.Count;
        public IEnumerator GetEnumerator() => Core.Application.DocumentManager.Cast<Document>().Select(d => d.Window).GetEnumerator();
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName) { GlobalCommandName = globalCommandName; }
        public string GlobalCommandName { get; }
    }

    public class Document : IDisposable
    {
        public Document(string name, Database database)
        {
            Name = name;
            Database = database;
            Editor = new Editor(this);
            Window = new DocumentWindow { Text = name };
        }

        public string Name { get; internal set; }
        public Database Database { get; }
        public Editor Editor { get; }
        public DocumentWindow Window { get; set; }
        public TransactionManager TransactionManager => Database.TransactionManager;
        public bool IsActive => Core.Application.DocumentManager.MdiActiveDocument == this;
        /// <summary>
        /// Always false here, even for a drawing opened with forReadOnly set. The host reports a
        /// read-only open as read-only.
        /// </summary>
        public bool IsReadOnly => false;
        public bool IsNamedDrawing => !string.IsNullOrEmpty(Database.Filename);
        public Hashtable UserData { get; } = new Hashtable();
        public string CommandInProgress { get; internal set; } = "";

        public event CommandEventHandler CommandWillStart;
        public event CommandEventHandler CommandEnded;
        public event CommandEventHandler CommandCancelled;
        public event CommandEventHandler CommandFailed;
        public event EventHandler ImpliedSelectionChanged;
        public event EventHandler BeginDocumentClose;

        /// <summary>
        /// Both overloads lock nothing and ignore the mode, command names and promptIfFails. In the
        /// host, the lock keeps other work out of the document until it is disposed, and writing to
        /// a drawing without a lock from outside a command fails. Here it does not.
        /// </summary>
        public DocumentLock LockDocument() => new DocumentLock();
        public DocumentLock LockDocument(DocumentLockMode lockMode, string globalCommandName, string localCommandName, bool promptIfFails) => new DocumentLock();

        /// <summary>Queues the text for the host's command line; the runner executes it after the current command.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            if (Core.Application.DocumentManager.MdiActiveDocument != this) Core.Application.DocumentManager.MdiActiveDocument = this;
            HostCommandLine.PendingCommands.Enqueue(command);
        }

        public object GetAcadDocument() => ComApplication.Instance.ActiveDocument;

        public void CloseAndDiscard() => Core.Application.DocumentManager.Close(this);

        public void CloseAndSave(string fileName)
        {
            Database.SaveAs(fileName, DwgVersion.Current);
            Core.Application.DocumentManager.Close(this);
        }

        internal void RaiseCommandWillStart(string name) { CommandInProgress = name; CommandWillStart?.Invoke(this, new CommandEventArgs(name)); }
        internal void RaiseCommandEnded(string name) { CommandInProgress = ""; CommandEnded?.Invoke(this, new CommandEventArgs(name)); }
        internal void RaiseCommandCancelled(string name) { CommandInProgress = ""; CommandCancelled?.Invoke(this, new CommandEventArgs(name)); }
        internal void RaiseCommandFailed(string name) { CommandInProgress = ""; CommandFailed?.Invoke(this, new CommandEventArgs(name)); }
        internal void RaiseImpliedSelectionChanged() => ImpliedSelectionChanged?.Invoke(this, EventArgs.Empty);
        internal void RaiseBeginDocumentClose() => BeginDocumentClose?.Invoke(this, EventArgs.Empty);

        public void Dispose() { }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);
    public delegate void DocumentDestroyedEventHandler(object sender, DocumentDestroyedEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentDestroyedEventArgs : EventArgs
    {
        public DocumentDestroyedEventArgs(string fileName) { FileName = fileName; }
        public string FileName { get; }
    }

    /// <summary>The open documents; closing one raises DocumentToBeDestroyed, then DocumentDestroyed.</summary>
    public class DocumentCollection : IEnumerable
    {
        private readonly List<Document> m_documents = new List<Document>();
        private Document m_active;
        private int m_untitled;

        public Document MdiActiveDocument
        {
            get => m_active;
            set
            {
                if (m_active == value) return;
                if (m_active != null) DocumentToBeDeactivated?.Invoke(this, new DocumentCollectionEventArgs(m_active));
                if (value != null) DocumentToBeActivated?.Invoke(this, new DocumentCollectionEventArgs(value));
                m_active = value;
                HostApplicationServices.WorkingDatabase = value?.Database;
                if (value != null) DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(value));
            }
        }

        public Document CurrentDocument => m_active;
        public int Count => m_documents.Count;
        public bool DocumentActivationEnabled { get; set; } = true;
        /// <summary>
        /// Always false here, as if every caller ran in a document's command context. The host
        /// gives true for code running in the application context.
        /// </summary>
        public bool IsApplicationContext => false;

        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentToBeActivated;
        public event DocumentCollectionEventHandler DocumentActivated;
        public event DocumentCollectionEventHandler DocumentToBeDeactivated;
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;
        public event DocumentDestroyedEventHandler DocumentDestroyed;

        /// <summary>Adds an open document and makes it the active one.</summary>
        public void Add(Document document)
        {
            m_documents.Add(document);
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(document));
            MdiActiveDocument = document;
        }

        /// <summary>A new drawing (the template, a stand-in drawing file, when given).</summary>
        public Document Add(string templateFileName)
        {
            var database = new Database(string.IsNullOrEmpty(templateFileName), false);
            if (!string.IsNullOrEmpty(templateFileName)) database.ReadDwgFile(templateFileName, System.IO.FileShare.Read, true, null);
            var document = new Document("Drawing" + (++m_untitled) + ".dwg", database);
            Add(document);
            return document;
        }

        /// <summary>Opens a stand-in drawing file (JSON).</summary>
        public Document Open(string fileName) => Open(fileName, false, null);
        public Document Open(string fileName, bool forReadOnly) => Open(fileName, forReadOnly, null);

        public Document Open(string fileName, bool forReadOnly, string password)
        {
            // forReadOnly is ignored, so the drawing opens writable, where the host opens it
            // read-only.
            var database = new Database(false, false);
            database.ReadDwgFile(fileName, System.IO.FileShare.Read, true, password);
            var document = new Document(System.IO.Path.GetFullPath(fileName), database);
            Add(document);
            return document;
        }

        public void Close(Document document)
        {
            document.RaiseBeginDocumentClose();
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(document));
            m_documents.Remove(document);
            if (m_active == document)
                MdiActiveDocument = m_documents.Count > 0 ? m_documents[m_documents.Count - 1] : null;
            DocumentDestroyed?.Invoke(this, new DocumentDestroyedEventArgs(document.Name));
        }

        public Document GetDocument(Database database) => m_documents.FirstOrDefault(d => d.Database == database);

        public IEnumerator GetEnumerator() => m_documents.ToList().GetEnumerator();
    }
}
