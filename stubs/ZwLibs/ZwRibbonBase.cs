// Stand-in for the host's ZwRibbonBase library: a small working replacement for its resource
// center, the only part ZwMigrator calls. A resource library is a .NET resource assembly in the
// resource folder (or the program folder); a string it lacks comes back as its id.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;

namespace ZwRibbonBase
{
    public interface IResource
    {
        string getResourceString(string id);
        object getResourceIcon(string id, Size size);
        object getResourceBitmap(string id, Size size);
    }

    public class ResourceCenter
    {
        private string m_dir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Resources of a language stand in a sub-folder named after it, when there is one.</summary>
        public void SetResourceFilesDirectory(string lang)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, lang ?? string.Empty);
            m_dir = Directory.Exists(dir) ? dir : AppDomain.CurrentDomain.BaseDirectory;
        }

        public IResource CreateResourceLibrary(string dllName, bool isManaged, string baseName)
        {
            return new ResourceLibrary(Path.Combine(m_dir, dllName), baseName);
        }

        private class ResourceLibrary : IResource
        {
            private readonly ResourceManager m_manager;

            public ResourceLibrary(string path, string baseName)
            {
                if (File.Exists(path))
                {
                    try
                    {
                        Assembly asm = Assembly.LoadFile(path);
                        string name = Array.Find(asm.GetManifestResourceNames(), n => n.EndsWith(".resources"));
                        if (name != null) m_manager = new ResourceManager(name.Substring(0, name.Length - ".resources".Length), asm);
                    }
                    catch (Exception) { m_manager = null; }
                }
            }

            private object Get(string id)
            {
                try { return m_manager == null || id == null ? null : m_manager.GetObject(id); }
                catch (MissingManifestResourceException) { return null; }
            }

            public string getResourceString(string id)
            {
                return Get(id) as string ?? id;
            }

            public object getResourceIcon(string id, Size size)
            {
                Icon icon = Get(id) as Icon;
                return icon == null ? null : new Icon(icon, size);
            }

            public object getResourceBitmap(string id, Size size)
            {
                Image img = Get(id) as Image;
                return img == null ? null : new Bitmap(img, size);
            }
        }
    }

    public static class ZwWpfHelp
    {
        public static ResourceCenter m_ResCenter = new ResourceCenter();
    }
}
