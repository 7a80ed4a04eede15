// Stand-in for the host's resource libraries (EvnoTec.ZaldeLix.Windows.Data): the host loads strings and
// icons from native resource DLLs (RibbonIconDark.dll, ZwRibbonControlRes.dll ...), which this machine
// does not have. A library here holds what the host put into it; anything else is not found (null).
using System.Collections.Generic;
using System.Windows.Media;
using Size = System.Drawing.Size;

namespace EvnoTec.ZaldeLix.Windows.Data
{
    public interface IResource
    {
        ImageSource getResourceIcon(string id, Size size);
        string getResourceString(string id);
    }

    public class ZwResourceCenter
    {
        public static ZwResourceCenter Instance { get; } = new ZwResourceCenter();

        private readonly Dictionary<string, ResourceLibrary> m_libraries = new Dictionary<string, ResourceLibrary>();

        /// <summary>One library per DLL file name; later calls for the same file share it.</summary>
        public IResource CreateResourceLibrary(string dllName, bool localized, string name)
        {
            if (!m_libraries.TryGetValue(dllName, out var library))
                m_libraries[dllName] = library = new ResourceLibrary();
            return library;
        }

        internal class ResourceLibrary : IResource
        {
            internal Dictionary<string, string> Strings { get; } = new Dictionary<string, string>();
            internal Dictionary<string, ImageSource> Icons { get; } = new Dictionary<string, ImageSource>();

            public ImageSource getResourceIcon(string id, Size size)
            {
                return id != null && Icons.TryGetValue(id, out var icon) ? icon : null;
            }

            public string getResourceString(string id)
            {
                return id != null && Strings.TryGetValue(id, out var text) ? text : null;
            }
        }
    }

    /// <summary>The host's support resources (ZwSupportRes.dll).</summary>
    public static class SupportResourceUtil
    {
        private static readonly IResource s_library =
            ZwResourceCenter.Instance.CreateResourceLibrary("ZwSupportRes.dll", true, "ZwSupportRes");

        public static string GetString(string id)
        {
            return s_library.getResourceString(id);
        }

        public static ImageSource GetIcon(string id, Size size)
        {
            return s_library.getResourceIcon(id, size);
        }
    }
}
