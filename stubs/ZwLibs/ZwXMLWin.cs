// Stand-in for the host's ZwXMLWin library: a small working replacement with only the members
// that ZwMigrator and EvviBex call. It reads a registry key into a ZwXML document, reads and
// writes documents as XML files (tag = element class, attributes ID and Name, then the element's
// own attributes, text = value), and gives the path rules of registry documents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using ZwWinBase;
using ZwXML;

namespace ZwXMLWin
{
    /// <summary>
    /// Helpers and classes that move ZwXML documents to and from the Windows registry and XML
    /// files. SystemRegisterDeserializer walks a registry key depth first into Registry, Entry and
    /// Item elements. XMLFileDeserializer rebuilds elements from an XmlDocument. XMLSerializerBase
    /// turns the Document.Serialize callbacks into XML text through an IOutputer, and for
    /// XMLFileSerializer that outputer opens its file only on the first write. The validator
    /// factories give element paths, and the registry one gives them only to elements of those
    /// three classes.
    /// </summary>
    public static class Rules
    {
        public static string EntityRefToPunctuaton(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return s.Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&");
        }

        public static string PunctuatonToEntityRef(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "&apos;").Replace("\"", "&quot;");
        }
    }

    /// <summary>Paths of plain documents: every element stands under its name (or its class
    /// when it has no name).</summary>
    public class ValidatorFactory : IValidatorFactory
    {
        public virtual XMLPath PathOf(Element elm)
        {
            if (elm == null) return null;
            string part = PartOf(elm);
            if (elm.Parent == null) return new XMLPath(part);
            XMLPath parent = elm.Parent.Path;
            if (parent == null) return null;
            return string.IsNullOrEmpty(part) ? parent : parent.Append(part);
        }

        protected virtual string PartOf(Element elm)
        {
            return string.IsNullOrEmpty(elm.Name) ? elm.Class : elm.Name;
        }
    }

    /// <summary>Paths of registry documents: only the root key, its sub-keys and their values
    /// have paths (key names, then the value name); other elements hung under them have none.</summary>
    public class SystemRegistryValidatorFactory : ValidatorFactory
    {
        public override XMLPath PathOf(Element elm)
        {
            if (elm == null) return null;
            if (elm.Class != SystemRegisterDeserializer.s_strRootCls && elm.Class != SystemRegisterDeserializer.s_strEntry
                && elm.Class != SystemRegisterDeserializer.s_strItem)
                return null;
            return base.PathOf(elm);
        }

        /// <summary>The unnamed (default) value of a key stands at the key's own path.</summary>
        protected override string PartOf(Element elm)
        {
            return elm.Name;
        }
    }

    public static class SystemRegistryElementValidator
    {
        // Characters a registry name may hold that an element path may not.
        public static readonly string sGt = "&gt;";
        public static readonly string sLt = "&lt;";
        public static readonly string sLeftSlash = "&#47;";
    }

    /// <summary>Reads a registry key, its values and its sub-keys into a document.</summary>
    public class SystemRegisterDeserializer : IDeserializer, IDisposable
    {
        public static readonly string s_strRootCls = "Registry";
        public static readonly string s_strEntry = "Entry";
        public static readonly string s_strItem = "Item";
        public static readonly string s_strAttType = "Type";
        public static readonly string s_strAttCount = "ValueCount";
        public static readonly string s_strAttPath = "Path";
        public static readonly string s_strBinarySpliter = ",";
        public static readonly string s_strMutiStringSpliter = "|";
        public static readonly char s_cSpliter = '\\';

        private RegistryKey m_key;
        private readonly List<ZwEnvironmentVarHandle> m_handles = new List<ZwEnvironmentVarHandle>();

        public SystemRegisterDeserializer(RegistryKey key)
        {
            m_key = key;
        }

        public void AddEnviromentVarHandle(ZwEnvironmentVarHandle handle)
        {
            if (handle != null) m_handles.Add(handle);
        }

        private string Expand(string s)
        {
            foreach (var h in m_handles) s = h.Replace(s);
            return s;
        }

        private static string NameOf(string s)
        {
            if (s == null) return s;
            return s.Replace(">", SystemRegistryElementValidator.sGt).Replace("<", SystemRegistryElementValidator.sLt)
                .Replace("/", SystemRegistryElementValidator.sLeftSlash);
        }

        public void Fill(Document doc)
        {
            if (m_key == null) return;
            string name = m_key.Name.Substring(m_key.Name.LastIndexOf(s_cSpliter) + 1);
            Element root = doc.AddElement(s_strRootCls, null, NameOf(name), null, null);
            root.SetAttribut(s_strAttPath, m_key.Name);
            FillKey(doc, m_key, root);
        }

        private void FillKey(Document doc, RegistryKey key, Element elm)
        {
            foreach (string valueName in key.GetValueNames())
            {
                RegistryValueKind kind = key.GetValueKind(valueName);
                object data = key.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                var attrs = new Dictionary<string, string> { { s_strAttType, kind.ToString() } };
                string text;
                switch (kind)
                {
                    case RegistryValueKind.Binary:
                    case RegistryValueKind.None:
                        byte[] bytes = data as byte[] ?? new byte[0];
                        attrs[s_strAttCount] = bytes.Length.ToString();
                        text = string.Join(s_strBinarySpliter, bytes.Select(b => b.ToString("X2")));
                        break;
                    case RegistryValueKind.MultiString:
                        string[] lines = (data as string[] ?? new string[0]).Select(Expand).ToArray();
                        attrs[s_strAttCount] = lines.Count(l => l != string.Empty).ToString();
                        text = string.Join(s_strMutiStringSpliter, lines);
                        break;
                    case RegistryValueKind.String:
                    case RegistryValueKind.ExpandString:
                        text = Expand(Convert.ToString(data));
                        break;
                    default:
                        text = Convert.ToString(data);
                        break;
                }
                doc.AddElement(s_strItem, null, NameOf(valueName), attrs, text, elm);
            }
            foreach (string subName in key.GetSubKeyNames())
            {
                using (RegistryKey sub = key.OpenSubKey(subName))
                {
                    if (sub == null) continue;
                    Element subElm = doc.AddElement(s_strEntry, null, NameOf(subName), null, null, elm);
                    FillKey(doc, sub, subElm);
                }
            }
        }

        public void Dispose() { m_key = null; }
    }

    /// <summary>Reads an XML file written by XMLFileSerializer (or any XML) into a document.</summary>
    public class XMLFileDeserializer : IDeserializer, IDisposable
    {
        private readonly string m_path;

        public XMLFileDeserializer(string path) { m_path = path; }

        public void Fill(Document doc)
        {
            var xml = new XmlDocument();
            xml.Load(m_path);
            if (xml.DocumentElement != null) Add(doc, xml.DocumentElement, null);
        }

        private static void Add(Document doc, XmlElement node, Element parent)
        {
            string id = node.HasAttribute(XMLSerializerBase.sIdAttr) ? node.GetAttribute(XMLSerializerBase.sIdAttr) : null;
            string name = node.HasAttribute(XMLSerializerBase.sNameAttr) ? node.GetAttribute(XMLSerializerBase.sNameAttr) : null;
            var attrs = new Dictionary<string, string>();
            foreach (XmlAttribute a in node.Attributes)
                if (a.Name != XMLSerializerBase.sIdAttr && a.Name != XMLSerializerBase.sNameAttr) attrs[a.Name] = a.Value;
            var text = new StringBuilder();
            foreach (XmlNode child in node.ChildNodes)
                if (child is XmlText || child is XmlCDataSection || child is XmlSignificantWhitespace) text.Append(child.Value);
            Element elm = doc.AddElement(node.Name, id, name, attrs, text.Length == 0 ? null : text.ToString(), parent);
            foreach (XmlNode child in node.ChildNodes)
                if (child is XmlElement) Add(doc, (XmlElement)child, elm);
        }

        public void Dispose() { }
    }

    public interface IOutputer
    {
        Encoding Encoding { get; set; }
        void OutputString(string str);
        void Flush();
        void Close();
    }

    public abstract class OutputBase : IOutputer
    {
        public abstract Encoding Encoding { get; set; }
        public abstract void OutputString(string str);
        public abstract void Flush();
        public abstract void Close();
    }

    /// <summary>Writes a document as XML text to its outputer.</summary>
    public abstract class XMLSerializerBase : ISerializer
    {
        internal static readonly string sIdAttr = "ID";
        internal static readonly string sNameAttr = "Name";

        protected abstract IOutputer Writer { get; }
        public abstract TerminalType Terminal { get; }
        public abstract bool IsContainer { get; }
        public abstract Encoding Encoding { get; set; }
        public bool IsWritingStarted { get; private set; }
        public bool OutputID { get; set; } = true;

        public virtual void Flush() { Writer.Flush(); }
        public virtual void Close() { Writer.Close(); }

        private void Out(string s)
        {
            IsWritingStarted = true;
            Writer.OutputString(s);
        }

        private static string Esc(string s)
        {
            if (s == null) return string.Empty;
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                switch (c)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append("&quot;"); break;
                    case '\r': sb.Append("&#13;"); break;
                    case '\n': sb.Append("&#10;"); break;
                    case '\t': sb.Append("&#9;"); break;
                    default:
                        if (c < 0x20) sb.Append("&#").Append((int)c).Append(';');
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        private string Open(Element elm)
        {
            var sb = new StringBuilder("<").Append(elm.Class ?? "Element");
            if (OutputID && elm.Id != null) sb.Append(' ').Append(sIdAttr).Append("=\"").Append(Esc(elm.Id)).Append('"');
            if (elm.Name != null) sb.Append(' ').Append(sNameAttr).Append("=\"").Append(Esc(elm.Name)).Append('"');
            foreach (var kv in elm.Attributs)
                sb.Append(' ').Append(kv.Key).Append("=\"").Append(Esc(kv.Value)).Append('"');
            return sb.ToString();
        }

        public Document.BeginDocumentCallbacker BeginDocumentDelegate()
        {
            return (doc, u) => Out("<?xml version=\"1.0\" encoding=\"" + (Encoding ?? Encoding.UTF8).WebName + "\"?>\r\n");
        }

        public Document.EndDocumentCallbacker EndDocumentDelegate()
        {
            return (doc, u) => { };
        }

        public Document.BeginElementCallbacker BeginElementCallbacker()
        {
            return (elm, u) => { Out(Open(elm) + ">"); return true; };
        }

        public Document.ValueCallbacker ValueDelegate()
        {
            return (value, u) => Out(Esc(value));
        }

        public Document.EndElementCallbacker EndElementDelegate()
        {
            return (bypassed, elm, u) => Out("</" + (elm.Class ?? "Element") + ">\r\n");
        }

        public Document.ElementLineCallbacker ElementLineDelegate()
        {
            return (elm, u) =>
            {
                if (string.IsNullOrEmpty(elm.Value)) Out(Open(elm) + "/>\r\n");
                else Out(Open(elm) + ">" + Esc(elm.Value) + "</" + (elm.Class ?? "Element") + ">\r\n");
            };
        }
    }

    /// <summary>Writes a document to an XML file.</summary>
    public class XMLFileSerializer : XMLSerializerBase, IDisposable
    {
        private readonly FileOutputer m_out;

        public XMLFileSerializer(string path) : this(Encoding.UTF8, path) { }

        public XMLFileSerializer(Encoding encoding, string path)
        {
            m_out = new FileOutputer(path, encoding);
        }

        protected override IOutputer Writer { get { return m_out; } }
        public override TerminalType Terminal { get { return TerminalType.Stream; } }
        public override bool IsContainer { get { return false; } }
        public override Encoding Encoding { get { return m_out.Encoding; } set { m_out.Encoding = value; } }

        public void Dispose() { m_out.Close(); }

        private class FileOutputer : OutputBase
        {
            private readonly string m_path;
            private StreamWriter m_writer;

            public FileOutputer(string path, Encoding encoding)
            {
                m_path = path;
                Encoding = encoding ?? Encoding.UTF8;
            }

            public override Encoding Encoding { get; set; }

            public override void OutputString(string str)
            {
                if (m_writer == null) m_writer = new StreamWriter(m_path, false, Encoding);
                m_writer.Write(str);
            }

            public override void Flush() { if (m_writer != null) m_writer.Flush(); }

            public override void Close()
            {
                if (m_writer != null) m_writer.Dispose();
                m_writer = null;
            }
        }
    }
}
