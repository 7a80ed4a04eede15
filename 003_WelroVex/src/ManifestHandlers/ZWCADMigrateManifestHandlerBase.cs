namespace WelroVex.ManifestHandlers
{
    using System.Collections.Generic;
    using ZwXML;
    using ManifastItemHandler = WelroVex.MigrateManifastReader.ManifastItemHandler;

    /// <summary>
    /// Base of the manifest handlers: keeps the begin-element and element-line handlers by path,
    /// finds them through the path comparer, falls back to the default handlers given at
    /// construction, forwards the progress callbacks to the progress service, and remembers
    /// which files were already handled so each is copied once.
    /// </summary>
    public abstract class ZWCADMigrateManifestHandlerBase : IMigrateManifestHandler
    {
        private readonly IXMLPathComparer m_comparer;
        private readonly ManifastItemHandler m_defaultBegin;
        private readonly ManifastItemHandler m_defaultLine;
        private readonly Dictionary<XMLPath, ManifastItemHandler> m_beginHandlers = new Dictionary<XMLPath, ManifastItemHandler>();
        private readonly Dictionary<XMLPath, ManifastItemHandler> m_lineHandlers = new Dictionary<XMLPath, ManifastItemHandler>();

        /// <summary>Files already handled, by lower-case full name.</summary>
        protected Dictionary<string, string> FileHandled = new Dictionary<string, string>();

        protected ZWCADMigrateManifestHandlerBase(IXMLPathComparer comparer, ProgressService progressSvc,
            ManifastItemHandler hBegin, ManifastItemHandler hLine)
        {
            m_comparer = comparer;
            ProgressSvc = progressSvc;
            m_defaultBegin = hBegin;
            m_defaultLine = hLine;
        }

        protected ZWCADMigrateManifestHandlerBase()
        {
        }

        protected ProgressService ProgressSvc { get; set; }

        public abstract void InitializeHandlers();

        public virtual ZaldeLixVer CurrentVersion { get { return ZwMigratorApp.GetMigApp().CurrentVersion; } }

        public virtual ZaldeLixVer FromVersion { get { return ZwMigratorApp.GetMigApp().FromVersion; } }

        /// <summary>A path the migration map does not name (null) gets no handler.</summary>
        public void AddElmBeginHandler(XMLPath xpath, ManifastItemHandler handler)
        {
            if (xpath != null && handler != null)
                m_beginHandlers[xpath] = handler;
        }

        public void AddElmLineHandler(XMLPath xpath, ManifastItemHandler handler)
        {
            if (xpath != null && handler != null)
                m_lineHandlers[xpath] = handler;
        }

        public ManifastItemHandler BeginElementHandler(XMLPath xPath)
        {
            return Find(m_beginHandlers, xPath) ?? m_defaultBegin;
        }

        public ManifastItemHandler ElementLineHandler(XMLPath xPath)
        {
            return Find(m_lineHandlers, xPath) ?? m_defaultLine;
        }

        private ManifastItemHandler Find(Dictionary<XMLPath, ManifastItemHandler> dic, XMLPath xPath)
        {
            if (m_comparer != null)
                return m_comparer.FindHandler(dic, xPath);
            foreach (KeyValuePair<XMLPath, ManifastItemHandler> pair in dic)
                if (pair.Key.IsEqualTo(xPath))
                    return pair.Value;
            return null;
        }

        public ManifastItemHandler DefaultBeginElementHandler { get { return m_defaultBegin; } }

        public ManifastItemHandler DefaultElementLineHandler { get { return m_defaultLine; } }

        public DelegateCancelProcedure ProcedureInfoCallback
        {
            get { return ProgressSvc == null ? null : ProgressSvc.ProcedureInfoCallback; }
            set { if (ProgressSvc != null) ProgressSvc.ProcedureInfoCallback = value; }
        }

        public DelegateMigrateDone ProcedureFinishedCallback
        {
            get { return ProgressSvc == null ? null : ProgressSvc.ProcedureDoneCallback; }
            set { if (ProgressSvc != null) ProgressSvc.ProcedureDoneCallback = value; }
        }

        /// <summary>The file's name while it is not handled yet; null once it is.</summary>
        protected virtual string GetUnhandledFileName(string file)
        {
            if (string.IsNullOrEmpty(file) || FileHandled.ContainsKey(file.ToLower()))
                return null;
            return file;
        }

        protected virtual void RecordFileHandled(string file)
        {
            if (!string.IsNullOrEmpty(file))
                FileHandled[file.ToLower()] = file;
        }
    }
}
