/*
 * Reads a manifest through ZwXML's Document callbacks and sends each element to the handler that
 * IMigrateManifestHandler returns for its XMLPath, passing along the migrate context. The
 * *Delegate methods wrap static callbacks. Each static callback checks that udata is a
 * MigrateManifastReader and forwards to the matching instance method. BeginDocument needs a
 * non-null manifest handler and keeps the document until EndDocument clears it. Paths for which
 * the handler returns nothing go to DefaultHandler, which does nothing unless a caller replaces
 * it.
 */
using System;
using System.Text;
using ZwBase;
using ZwXML;

namespace WelroVex
{
    /// <summary>
    /// A xml serializer to read xml by document api.
    /// </summary>
    public partial class MigrateManifastReader : ISerializer, IDisposable
    {
        /// <summary>
        /// The signature every per-item action follows: the context, the element being read and
        /// that element's path.
        /// </summary>
        public delegate void ManifastItemHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath);
        /// <summary>
        /// Supplies the handlers, one lookup for element starts and one for element lines.
        /// </summary>
        private IMigrateManifestHandler m_manifestHandler = null;
        private ZwXML.Document m_document = null;
        private ZaldeLixMigrateContext m_migCtx = null;

        /// <summary>
        /// Starts as a handler that does nothing, so unknown manifest items are passed over
        /// quietly.
        /// </summary>
        private ManifastItemHandler m_defaultHandler = new ManifastItemHandler(DefaultManifestHandler);
        public MigrateManifastReader(ZaldeLixMigrateContext ctx, IMigrateManifestHandler handler)
        {
            m_migCtx = ctx;
            m_manifestHandler = handler;
        }

        public ManifastItemHandler DefaultHandler
        {
            get { return m_defaultHandler; }
            // Assigning null keeps the current handler, so DefaultHandler is never null when it is
            // invoked.
            set { m_defaultHandler = (value == null) ? m_defaultHandler : value; }
        }

        private static void DefaultManifestHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath) {    }
        #region ISerializer Members

        /// <summary>
        /// This serializer only reads, so it reports that writing never started.
        /// </summary>
        public bool IsWritingStarted
        {
            get { return false; }
        }

        /// <summary>
        /// Always reports Unicode. Assigned values are dropped.
        /// </summary>
        public System.Text.Encoding Encoding
        {
            get
            {
                return System.Text.Encoding.Unicode;
            }
            set
            {
                // nothing to do here.
            }
        }

        public TerminalType Terminal
        {
            get
            {
                return TerminalType.Stream;
            }
        }

        public bool IsContainer
        {
            get { return false;  }
        }

        /// <summary>
        /// Always false. The setter ignores what it is given.
        /// </summary>
        public bool OutputID
        {
            get
            {
                return false;
            }
            set
            {
                //do nothing
            }
        }
        #endregion

        #region  callback delegate
        /// <summary>
        /// Nothing is buffered or opened, so these have no work to do.
        /// </summary>
        public void Flush() { }
        public void Close() { }

        public Document.BeginDocumentCallbacker BeginDocumentDelegate()
        {
            return new Document.BeginDocumentCallbacker(BeginDocumentCallbacker);
        }

        public Document.EndDocumentCallbacker EndDocumentDelegate()
        {
            return new Document.EndDocumentCallbacker(EndDocumentCallbacker);
        }

        public Document.BeginElementCallbacker BeginElementCallbacker()
        {
            // Written with the class name because this instance method has the same name as the
            // static one. The delegate type picks the static overload that takes two arguments.
            return new Document.BeginElementCallbacker(MigrateManifastReader.BeginElementCallbacker);
        }

        public Document.ValueCallbacker ValueDelegate()
        {
            return new Document.ValueCallbacker(ValueCallbacker);
        }

        public Document.EndElementCallbacker EndElementDelegate()
        {
            return new Document.EndElementCallbacker(EndElementCallbacker);
        }

        public Document.ElementLineCallbacker ElementLineDelegate()
        {
            return new Document.ElementLineCallbacker(ElementLineCallbacker);
        }

        /// <summary>
        /// The static callbacks all follow the same rule: a null argument or a udata that is not
        /// this reader type throws InvalidArgException instead of being ignored.
        /// </summary>
        public static void BeginDocumentCallbacker(Document doc, object udata)
        {
            if (doc == null || udata == null)
                throw new InvalidArgException("", "BeginDocumentCallbacker", "null document, or user data");
            MigrateManifastReader s = udata as MigrateManifastReader;
            if (s == null)
                throw new InvalidArgException("", "BeginDocumentCallbacker", "mismatched type of Serializer 'udata'");
            s.BeginDocument(doc);
        }

        public static void EndDocumentCallbacker(Document doc, object udata)
        {
            if (doc == null || udata == null)
                throw new InvalidArgException("", "EndDocumentCallbacker", "null document, or user data");
            MigrateManifastReader s = udata as MigrateManifastReader;
            if (s == null)
                throw new InvalidArgException("", "EndDocumentCallbacker", "mismatched type of Serializer 'udata'");
            s.EndDocument( doc);
        }
        public static bool BeginElementCallbacker(Element elm, object udata)
        {
            if (elm == null || udata == null)
                throw new InvalidArgException("", "BeginElementCallbacker", "null element, or user data");
            MigrateManifastReader s = udata as MigrateManifastReader;
            if (s == null)
                throw new InvalidArgException("", "BeginElementCallbacker", "mismatched type of Serializer 'udata'");
            return s.BeginElement(elm);
        }

        /// <summary>
        /// The value itself may be null. Only udata is checked.
        /// </summary>
        public static void ValueCallbacker(string value, object udata)
        {
            if (udata == null)
                throw new InvalidArgException("", "ValueCallbacker", "null user data");
            MigrateManifastReader s = udata as MigrateManifastReader;
            if (s == null)
                throw new InvalidArgException("", "ValueCallbacker", "mismatched type of Serializer 'udata'");
            s.Value(value);
        }

        public static void EndElementCallbacker(bool bElmWasBypassed, Element elm, object udata)
        {
            if (elm == null || udata == null)
                throw new InvalidArgException("", "EndElementCallbacker", "null element, or user data");
            MigrateManifastReader s = udata as MigrateManifastReader;
            if (s == null)
                throw new InvalidArgException("", "EndElementCallbacker", "mismatched type of Serializer 'udata'");
            s.EndElement(bElmWasBypassed, elm);
        }

        public static void ElementLineCallbacker(Element elm, object udata)
        {
            if (elm == null || udata == null)
                throw new InvalidArgException("", "ElementLineCallbacker", "null element, or user data");
            MigrateManifastReader s = udata as MigrateManifastReader;
            if (s == null)
                throw new InvalidArgException("", "ElementLineCallbacker", "mismatched type of Serializer 'udata'");
            s.ElementLine(elm);
        }
        #endregion

        #region callback implementation
        // Single atom callback handler, in a module, there should only be one instance of document be callbacked.
        public void BeginDocument(ZwXML.Document doc)
        {
            // A reader built without a manifest handler fails here, at the start of the document,
            // with a LogicalException.
            if (m_manifestHandler == null)
                throw new LogicalException(GetType().FullName, "BeginDocument", "null manifest handler");
            m_document = doc;
        }
        public void EndDocument(ZwXML.Document doc)
        {
            // Drops the reference to the document once reading ends.
            m_document = null;
        }
        public bool BeginElement(ZwXML.Element elm)
        {
            // Not calling EndElement if return false.
            if (elm == null)
                throw new InvalidArgException(GetType().FullName, "BeginElement", "null element");
            // If the XPath is not null, we should continue to deserializing
            XMLPath xPath = elm.Path;
            // An element with no path returns false, which, as the comment above says, means no
            // EndElement call for it.
            if (xPath == null)
                return false;
            // Searching handler
            ManifastItemHandler handler = m_manifestHandler.BeginElementHandler(xPath);
            // The handler decides which items are supported. Anything it does not support goes to
            // DefaultHandler.
            if (handler == null) // case that current migrator doesn't support this item
                DefaultHandler(m_migCtx, elm, xPath);
            else
                handler(m_migCtx, elm, xPath);
            // True tells the document to keep reading this element.
            return true;
        }
        public void Value(string value)
        {
        }
        public void EndElement(bool bElmWasBypassed, Element elm)
        {
        }

        public void ElementLine(Element elm)
        {
            if (elm == null)
                throw new InvalidArgException(GetType().FullName, "ElementLine", "null element");
            XMLPath xPath = elm.Path;
            if (xPath == null)
                return;
            // Unlike BeginElement, this method checks the manifest handler itself before using it.
            if (m_manifestHandler == null)
                throw new LogicalException(GetType().FullName, "ElementLine", "null manifest handler");
            // Element lines use ElementLineHandler, a separate lookup from the one used for
            // element starts.
            ManifastItemHandler handler = m_manifestHandler.ElementLineHandler(xPath);
            if (handler == null) // case that current migrator doesn't support this item
                DefaultHandler(m_migCtx, elm, xPath);
            else
                handler(m_migCtx, elm, xPath);
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// The reader owns no resources, so disposing does nothing beyond the usual pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion
    }
}
