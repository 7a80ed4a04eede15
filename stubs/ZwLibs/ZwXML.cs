// Stand-in for the host's ZwXML library: a small working replacement with only the members that
// ZwMigrator and EvviBex call. A Document is a tree of Elements (tag = Class, plus Name, Id,
// attributes and a text value); it is filled by a deserializer and walked element by element
// into an ISerializer's callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZwXML
{
    public static class Constan
    {
        public static readonly string s_strPathSpliter = "\\";
    }

    public enum TerminalType { Stream, MicrosoftWindows }

    /// <summary>A path of names from the document root down to an element.</summary>
    public class XMLPath
    {
        private List<string> m_parts = new List<string>();

        public XMLPath() { }

        public XMLPath(string path) { SetPath(path); }

        private XMLPath(IEnumerable<string> parts) { m_parts.AddRange(parts); }

        public int Depth { get { return m_parts.Count; } }

        public void SetPath(string path)
        {
            m_parts.Clear();
            if (string.IsNullOrEmpty(path)) return;
            m_parts.AddRange(path.Split(new[] { Constan.s_strPathSpliter[0] }, StringSplitOptions.RemoveEmptyEntries));
        }

        public string GetAt(int index)
        {
            return (index >= 0 && index < m_parts.Count) ? m_parts[index] : null;
        }

        public XMLPath RemoveFirst() { return new XMLPath(m_parts.Skip(1)); }

        public XMLPath RemoveLast() { return new XMLPath(m_parts.Take(Math.Max(0, m_parts.Count - 1))); }

        public XMLPath Append(string name) { return new XMLPath(m_parts.Concat(new[] { name })); }

        /// <summary>Registry names are not case sensitive, so neither is the comparison.</summary>
        public bool IsEqualTo(XMLPath other)
        {
            if (other == null || other.Depth != Depth) return false;
            for (int i = 0; i < m_parts.Count; i++)
                if (!string.Equals(m_parts[i], other.m_parts[i], StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }

        public override string ToString() { return string.Join(Constan.s_strPathSpliter, m_parts); }
    }

    public class Element
    {
        internal Element(Document doc, string cls, string id, string name, string value, Element parent)
        {
            Doc = doc;
            Class = cls;
            Id = id;
            Name = name;
            Value = value;
            Parent = parent;
        }

        public Document Doc { get; }
        public string Class { get; }
        public string Id { get; }
        public string Name { get; }
        public string Value { get; set; }
        public Element Parent { get; }
        public Dictionary<string, string> Attributs { get; } = new Dictionary<string, string>();
        public Dictionary<string, Element> SubElements { get; } = new Dictionary<string, Element>();

        /// <summary>The path the document's validator gives this element; null when the
        /// validator does not place elements of this class.</summary>
        public XMLPath Path { get { return Doc.Validator.PathOf(this); } }

        public void SetAttribut(string key, string value) { Attributs[key] = value; }

        public void RemoveAllSubElement() { SubElements.Clear(); }
    }

    /// <summary>Decides where the elements of a document stand (their paths).</summary>
    public interface IValidatorFactory
    {
        XMLPath PathOf(Element elm);
    }

    /// <summary>Fills a document from some source.</summary>
    public interface IDeserializer
    {
        void Fill(Document doc);
    }

    public interface ISerializer
    {
        bool IsWritingStarted { get; }
        Encoding Encoding { get; set; }
        TerminalType Terminal { get; }
        bool IsContainer { get; }
        bool OutputID { get; set; }
        void Flush();
        void Close();
        Document.BeginDocumentCallbacker BeginDocumentDelegate();
        Document.EndDocumentCallbacker EndDocumentDelegate();
        Document.BeginElementCallbacker BeginElementCallbacker();
        Document.ValueCallbacker ValueDelegate();
        Document.EndElementCallbacker EndElementDelegate();
        Document.ElementLineCallbacker ElementLineDelegate();
    }

    public class Document : IDisposable
    {
        public delegate void BeginDocumentCallbacker(Document doc, object udata);
        public delegate void EndDocumentCallbacker(Document doc, object udata);
        public delegate bool BeginElementCallbacker(Element elm, object udata);
        public delegate void ValueCallbacker(string value, object udata);
        public delegate void EndElementCallbacker(bool bElmWasBypassed, Element elm, object udata);
        public delegate void ElementLineCallbacker(Element elm, object udata);

        // The document itself takes id 1; its elements count on from 2.
        private int m_lastId = 1;

        public Document(IValidatorFactory validatorFactory)
        {
            Validator = validatorFactory;
        }

        public IValidatorFactory Validator { get; }
        public Element Root { get; private set; }

        public string GenerateReasonableId()
        {
            return (++m_lastId).ToString();
        }

        public Element AddElement(string cls, string id, string name, string value, Element parent)
        {
            return AddElement(cls, id, name, null, value, parent);
        }

        public Element AddElement(string cls, string id, string name, Dictionary<string, string> attrs, string value, Element parent)
        {
            int given;
            if (string.IsNullOrEmpty(id)) id = GenerateReasonableId();
            else if (int.TryParse(id, out given) && given > m_lastId) m_lastId = given;   // ids read back stay unique
            Element elm = new Element(this, cls, id, name, value, parent);
            if (attrs != null)
                foreach (var kv in attrs) elm.Attributs[kv.Key] = kv.Value;
            if (parent == null)
                Root = elm;
            else
                parent.SubElements[id] = elm;
            return elm;
        }

        /// <summary>Adds an element carrying one named attribute besides the others given.</summary>
        public Element AddElement(string cls, string id, string name, string attrName, string attrValue,
            Dictionary<string, string> attrs, string value, Element parent)
        {
            Element elm = AddElement(cls, id, name, attrs, value, parent);
            if (!string.IsNullOrEmpty(attrName)) elm.Attributs[attrName] = attrValue;
            return elm;
        }

        public Element GetElementById(string id)
        {
            return All().FirstOrDefault(e => e.Id == id);
        }

        public Element GetElementByName(string name, bool recursive, string cls)
        {
            IEnumerable<Element> scope = recursive ? All() : (Root == null ? Enumerable.Empty<Element>() : new[] { Root }.Concat(Root.SubElements.Values));
            return scope.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase)
                && (cls == null || e.Class == cls));
        }

        private IEnumerable<Element> All()
        {
            if (Root == null) yield break;
            var stack = new Stack<Element>();
            stack.Push(Root);
            while (stack.Count > 0)
            {
                Element e = stack.Pop();
                yield return e;
                foreach (Element sub in e.SubElements.Values.Reverse()) stack.Push(sub);
            }
        }

        /// <summary>Equal when both trees hold the same classes, names, values and attributes, child
        /// elements matched by their class and name whatever their order; ids are compared only
        /// when asked.</summary>
        public bool ContentEqualTo(Document other, bool compareIds)
        {
            if (other == null) return false;
            return SameElement(Root, other.Root, compareIds);
        }

        private static bool SameElement(Element a, Element b, bool compareIds)
        {
            if (a == null || b == null) return a == b;
            if (a.Class != b.Class || (a.Name ?? "") != (b.Name ?? "") || (a.Value ?? "") != (b.Value ?? "")) return false;
            if (compareIds && a.Id != b.Id) return false;
            if (a.Attributs.Count != b.Attributs.Count) return false;
            foreach (var kv in a.Attributs)
            {
                string v;
                if (!b.Attributs.TryGetValue(kv.Key, out v) || v != kv.Value) return false;
            }
            if (a.SubElements.Count != b.SubElements.Count) return false;
            return a.SubElements.Values.All(x => SameElement(x, b.SubElements.Values.FirstOrDefault(y => y.Class == x.Class && (y.Name ?? "") == (x.Name ?? "")), compareIds));
        }

        public void Deserialize(IDeserializer deserializer)
        {
            Root = null;
            m_lastId = 1;
            deserializer.Fill(this);
        }

        /// <summary>Walks the tree into the serializer: an element that has sub-elements when it
        /// is reached is a begin/end pair around them (the begin callback may drop them, or
        /// refuse the element); one without is an element line.</summary>
        public void Serialize(ISerializer serializer)
        {
            serializer.BeginDocumentDelegate()(this, serializer);
            if (Root != null) Walk(Root, serializer);
            serializer.EndDocumentDelegate()(this, serializer);
            serializer.Flush();
            // A serializer that is no container holds this one document only: it is done.
            if (!serializer.IsContainer)
                serializer.Close();
        }

        private void Walk(Element elm, ISerializer serializer)
        {
            if (elm.SubElements.Count == 0)
            {
                serializer.ElementLineDelegate()(elm, serializer);
                return;
            }
            if (!serializer.BeginElementCallbacker()(elm, serializer))
                return;
            if (!string.IsNullOrEmpty(elm.Value))
                serializer.ValueDelegate()(elm.Value, serializer);
            foreach (Element sub in elm.SubElements.Values.ToList())
                Walk(sub, serializer);
            serializer.EndElementDelegate()(false, elm, serializer);
        }

        public void Dispose()
        {
            Root = null;
        }
    }
}
