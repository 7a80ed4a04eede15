// Stand-in for the host's ZcUd library (the customization-file database): a small working
// replacement. A CUIX file is a zip of XML parts; a part may name partial CUIX files through
// <PartialCuiFile FileName="..."/> elements. The tree-node types are only named by ZwMigrator.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;

namespace ZcUd
{
    public enum FilerStatus { kFileOk = 0, Success = kFileOk, kFileNotFound, kFileBad, kFileAccessErr }

    public interface ICuiTreeNode { }
    public class CustSection : ICuiTreeNode { }
    public class RibbonRoot : ICuiTreeNode { }
    public class ToolbarRoot : ICuiTreeNode { }
    public class AcceleratorRoot : ICuiTreeNode { }
    public class QuickAccessToolbarRoot : ICuiTreeNode { }
    public class PopMenuRoot : ICuiTreeNode { }
    public class ImageMenuRoot : ICuiTreeNode { }
    public class WorkspaceRoot : ICuiTreeNode { }
    public class MenuGroup : ICuiTreeNode { }
    public class ToolboxRoot : ICuiTreeNode { }

    public class Database
    {
        public const string sPartialTag = "PartialCuiFile";
        public const string sFileNameAttr = "FileName";

        private readonly Dictionary<string, byte[]> m_parts = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public string CuixFilePathName { get; private set; }

        /// <summary>Full paths of the partial CUIX files this one names (relative names are
        /// taken from its own folder).</summary>
        public List<string> PartialCuixFiles { get; } = new List<string>();

        public IEnumerable<string> PartNames { get { return m_parts.Keys; } }

        public FilerStatus Open(string path)
        {
            CuixFilePathName = path;
            m_parts.Clear();
            PartialCuixFiles.Clear();
            if (!File.Exists(path)) return FilerStatus.kFileNotFound;
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(path))
                {
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        using (var ms = new MemoryStream())
                        using (Stream s = e.Open())
                        {
                            s.CopyTo(ms);
                            m_parts[e.FullName] = ms.ToArray();
                        }
                    }
                }
            }
            catch (InvalidDataException) { return FilerStatus.kFileBad; }
            catch (IOException) { return FilerStatus.kFileAccessErr; }
            catch (UnauthorizedAccessException) { return FilerStatus.kFileAccessErr; }

            string dir = Path.GetDirectoryName(path);
            foreach (var part in m_parts.Where(p => p.Key.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)))
            {
                var xml = new XmlDocument();
                try { using (var ms = new MemoryStream(part.Value)) xml.Load(ms); }
                catch (XmlException) { continue; }
                foreach (XmlElement pe in xml.GetElementsByTagName(sPartialTag))
                {
                    string name = pe.GetAttribute(sFileNameAttr);
                    if (string.IsNullOrEmpty(name)) continue;
                    string full = Path.IsPathRooted(name) ? name : Path.Combine(dir ?? string.Empty, name);
                    if (!PartialCuixFiles.Contains(full, StringComparer.OrdinalIgnoreCase)) PartialCuixFiles.Add(full);
                }
            }
            return FilerStatus.kFileOk;
        }

        /// <summary>Adds the parts of another database that this one lacks; returns how many.</summary>
        public int MergeFrom(Database other)
        {
            int added = 0;
            foreach (var part in other.m_parts)
            {
                if (m_parts.ContainsKey(part.Key)) continue;
                m_parts[part.Key] = part.Value;
                added++;
            }
            return added;
        }

        public FilerStatus SaveAs(string path)
        {
            try
            {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                using (var fs = new FileStream(path, FileMode.Create))
                using (var zip = new ZipArchive(fs, ZipArchiveMode.Create))
                {
                    foreach (var part in m_parts)
                        using (Stream s = zip.CreateEntry(part.Key).Open())
                            s.Write(part.Value, 0, part.Value.Length);
                }
                CuixFilePathName = path;
                return FilerStatus.kFileOk;
            }
            catch (IOException) { return FilerStatus.kFileAccessErr; }
            catch (UnauthorizedAccessException) { return FilerStatus.kFileAccessErr; }
        }
    }
}
