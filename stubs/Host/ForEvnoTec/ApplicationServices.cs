// Stand-in for the host application and its documents (EvnoTec.ZaldeLix.ApplicationServices), as far as the UI
// library (002) calls them. Called members only; partial so the host stand-in can complete them (if it defines
// these types itself, this file gives way and the members 002 calls move there).
using System;
using System.Collections;
using System.Collections.Generic;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Windows.Data;

namespace EvnoTec.ZaldeLix.ApplicationServices
{
    public static partial class Application
    {
        public static UIBindings UIBindings { get; } = new UIBindings();

        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        /// <summary>Help topics opened so far (the host opens its help viewer).</summary>
        public static List<string> HelpTopics { get; } = new List<string>();

        public static void InvokeHelp(object source, string topic)
        {
            HelpTopics.Add(topic);
        }
    }

    public partial class Document
    {
        public Document(string name, Database database)
        {
            Name = name;
            Database = database;
        }

        public string Name { get; }
        public Database Database { get; }
        public DocumentWindow Window { get; set; }
    }

    public partial class DocumentWindow
    {
        public IntPtr Handle { get; set; }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public delegate void DocumentDestroyedEventHandler(object sender, DocumentDestroyedEventArgs e);

    public partial class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public partial class DocumentDestroyedEventArgs : EventArgs
    {
        public DocumentDestroyedEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }

    /// <summary>The open documents; closing one raises DocumentToBeDestroyed, then DocumentDestroyed.</summary>
    public partial class DocumentCollection : IEnumerable
    {
        private readonly List<Document> m_documents = new List<Document>();

        public Document MdiActiveDocument { get; set; }
        public int Count => m_documents.Count;
        public bool DocumentActivationEnabled { get; set; } = true;

        public event DocumentCollectionEventHandler DocumentToBeDestroyed;
        public event DocumentDestroyedEventHandler DocumentDestroyed;

        public void Add(Document document)
        {
            m_documents.Add(document);
            MdiActiveDocument = document;
        }

        public void Close(Document document)
        {
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(document));
            m_documents.Remove(document);
            if (MdiActiveDocument == document)
                MdiActiveDocument = m_documents.Count > 0 ? m_documents[m_documents.Count - 1] : null;
            DocumentDestroyed?.Invoke(this, new DocumentDestroyedEventArgs(document.Name));
        }

        public IEnumerator GetEnumerator() => m_documents.GetEnumerator();
    }
}

namespace EvnoTec.ZaldeLix.ApplicationServices.Core
{
    public static partial class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>Raised when the host has nothing else to do.</summary>
        public static event EventHandler Idle;

        public static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);

        public static object GetSystemVariable(string name)
        {
            return ApplicationServices.Application.UIBindings.SystemVariables[name].Value;
        }

        public static void SetSystemVariable(string name, object value)
        {
            ApplicationServices.Application.UIBindings.SystemVariables[name].Value = value;
        }
    }
}
