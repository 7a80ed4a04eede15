/*
 * Describes a theme's look as XML. YCTAppearance is the root of a "YCTTheme" document and holds
 * MenuButton and ContextMenuItem entries whose attributes name embedded resource paths and pixel
 * sizes. Setting either array rebuilds a dictionary keyed by Id for lookup. Each entry loads its
 * bitmap or icon lazily from manifest resources on first read and caches it until its path
 * changes, falling back to a blank bitmap or the logo icon when loading fails. Static helpers turn
 * a backslash-separated relative path into a namespace-qualified resource name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

using Welnolia.Tormetro.Views.Properties;

namespace Welnolia.Tormetro.Views
{
    [Serializable]
    [XmlRoot("YCTTheme")]
    public class YCTAppearance
    {
        /// <summary>
        /// Both lookups start empty, so they are usable even when a theme document omits either
        /// array.
        /// </summary>
        public YCTAppearance()
        {
            MenuButtonAppearances = new Dictionary<YCTCommandButtonId, YCTMenuButtonAppearance>();
            ContextMenuItemAppearances = new Dictionary<YCTContextMenuItemId, YCTContextMenuItemAppearance>();
        }

        private YCTMenuButtonAppearance[] _menuButtonAppearanceArray;
        [XmlArray(ElementName="MenuButtons")]
        [XmlArrayItem(typeof(YCTMenuButtonAppearance), ElementName="MenuButton")]
        public YCTMenuButtonAppearance[] MenuButtonAppearanceArray
        {
            get
            {
                return _menuButtonAppearanceArray;
            }

            // Every assignment rebuilds MenuButtonAppearances from the array. Null gives an empty
            // map, and a duplicate Id makes ToDictionary throw; that exception is caught and also
            // leaves the map empty rather than partly filled.
            set
            {
                _menuButtonAppearanceArray = value;
                if (_menuButtonAppearanceArray == null)
                {
                    MenuButtonAppearances = new Dictionary<YCTCommandButtonId, YCTMenuButtonAppearance>();
                    return;
                }

                try
                {
                    MenuButtonAppearances = _menuButtonAppearanceArray.ToDictionary(p => p.Id);
                }
                catch
                {
                    MenuButtonAppearances = new Dictionary<YCTCommandButtonId, YCTMenuButtonAppearance>();
                }
            }
        }

        private YCTContextMenuItemAppearance[] _contextMenuItemAppearanceArray;
        [XmlArray(ElementName = "ContextMenuItems")]
        [XmlArrayItem(typeof(YCTContextMenuItemAppearance), ElementName = "ContextMenuItem")]
        public YCTContextMenuItemAppearance[] ContextMenuItemAppearanceArray
        {
            get
            {
                return _contextMenuItemAppearanceArray;
            }

            // Follows the same rebuild rule as MenuButtonAppearanceArray: a null array or repeated
            // Ids leave ContextMenuItemAppearances empty.
            set
            {
                _contextMenuItemAppearanceArray = value;
                if (_contextMenuItemAppearanceArray == null)
                {
                    ContextMenuItemAppearances = new Dictionary<YCTContextMenuItemId, YCTContextMenuItemAppearance>();
                    return;
                }

                try
                {
                    ContextMenuItemAppearances = _contextMenuItemAppearanceArray.ToDictionary(p => p.Id);
                }
                catch
                {
                    ContextMenuItemAppearances = new Dictionary<YCTContextMenuItemId, YCTContextMenuItemAppearance>();
                }
            }
        }

        /// <summary>
        /// This lookup is filled only by the array setter. XmlIgnore keeps it out of the XML, and
        /// the private setter stops outside code from replacing it.
        /// </summary>
        [XmlIgnore]
        public Dictionary<YCTCommandButtonId, YCTMenuButtonAppearance> MenuButtonAppearances
        {
            get; 
            private set;
        }

        [XmlIgnore]
        public Dictionary<YCTContextMenuItemId, YCTContextMenuItemAppearance> ContextMenuItemAppearances
        {
            get;
            private set;
        }

        internal static Stream GetManifestResource(string path)
        {
            return GetManifestResource(Assembly.GetAssembly(typeof(YCTAppearance)), path);
        }

        /// <summary>
        /// Backslashes become dots, and the YCTAppearance namespace is prefixed unless already
        /// present, so "Images\Print.png" resolves to "Welnolia.Tormetro.Views.Images.Print.png".
        /// GetManifestResourceStream returns null when no resource has that name.
        /// </summary>
        internal static Stream GetManifestResource(Assembly assembly, string path)
        {
            Type type = typeof(YCTAppearance);
            string targetPath = path.Replace('\\', '.');
            if (!targetPath.StartsWith(type.Namespace))
                targetPath = string.Format("{0}.{1}", type.Namespace, targetPath);
            return assembly.GetManifestResourceStream(targetPath);
        }

        /// <summary>
        /// The as cast returns null if the decoded image is not a Bitmap, for example a metafile.
        /// </summary>
        internal static Bitmap GetBitmap(Stream stream)
        {
            return Image.FromStream(stream) as Bitmap;
        }

        internal static Bitmap GetBitmapFromManifestResource(string path)
        {
            return GetBitmapFromManifestResource(Assembly.GetAssembly(typeof(YCTAppearance)), path);
        }

        /// <summary>
        /// A missing resource reaches Image.FromStream as a null stream and throws; callers catch
        /// this to substitute a fallback.
        /// </summary>
        internal static Bitmap GetBitmapFromManifestResource(Assembly assembly, string path)
        {
            return Image.FromStream(GetManifestResource(assembly, path)) as Bitmap;
        }

        /// <summary>
        /// Image.FromFile keeps the file locked for as long as the returned bitmap lives.
        /// </summary>
        internal static Bitmap GetBitmapFromFile(string fileName)
        {
            return Image.FromFile(fileName) as Bitmap;
        }

        internal static Icon GetIconFromManifestResource(string path)
        {
            return GetIconFromManifestResource(Assembly.GetAssembly(typeof(YCTAppearance)), path);
        }

        /// <summary>
        /// Icon's stream constructor throws on a null stream, which the Icon property of
        /// YCTContextMenuItemAppearance turns into its logo fallback.
        /// </summary>
        internal static Icon GetIconFromManifestResource(Assembly assembly, string path)
        {
            return new Icon(GetManifestResource(assembly, path));
        }
    }

    /// <summary>
    /// Represents one MenuButton element. Its Id keys YCTAppearance.MenuButtonAppearances, and its
    /// attributes give resource paths and pixel sizes for a large and a standard image.
    /// </summary>
    [Serializable]
    [XmlType(TypeName="MenuButton")]
    public class YCTMenuButtonAppearance
    {
        [XmlAttribute("Id")]
        public YCTCommandButtonId Id
        {
            get; set;
        }

        private string _largeImagePath;
        private Bitmap _largeImage;
        [XmlAttribute("LargeImage")]
        public string LargeImagePath
        {
            get
            {
                return _largeImagePath;
            }

            set
            {
                // Only a real change drops the cached bitmap. It is disposed so the next
                // LargeImage read reloads from the new path, while assigning the same path keeps
                // the cache.
                if (_largeImagePath != value)
                {
                    _largeImagePath = value;
                    if (_largeImage != null)
                    {
                        _largeImage.Dispose();
                        _largeImage = null;
                    }
                }
            }
        }

        [XmlIgnore]
        public Bitmap LargeImage
        {
            get
            {
                // The image is loaded on first read and cached. Any failure, including a missing
                // resource or a null path, yields an empty bitmap of LargeImageSize, which is then
                // cached too.
                if (_largeImage == null)
                {
                    try
                    {
                        _largeImage = YCTAppearance.GetBitmapFromManifestResource(LargeImagePath);
                    }
                    catch
                    {
                        _largeImage = new Bitmap(LargeImageSize.Width, LargeImageSize.Height);
                    }
                }

                return _largeImage;
            }
        }

        [XmlAttribute("LargeImageWidth")]
        public uint LargeImageWidth
        {
            get; set;
        }

        [XmlAttribute("LargeImageHeight")]
        public uint LargeImageHeight
        {
            get; set;
        }

        /// <summary>
        /// Built by casting the uint attributes to int; this gives the fallback bitmap its
        /// dimensions.
        /// </summary>
        [XmlIgnore]
        public Size LargeImageSize
        {
            get
            {
                return new Size((int)LargeImageWidth, (int)LargeImageHeight);
            }
        }

        private string _standardImagePath;
        private Bitmap _standardImage;
        [XmlAttribute("StandardImage")]
        public string StandardImagePath
        {
            get
            {
                return _standardImagePath;
            }

            set
            {
                // Applies the same cache rule as LargeImagePath to the standard image.
                if(_standardImagePath != value)
                {
                    _standardImagePath = value;
                    if(_standardImage != null)
                    {
                        _standardImage.Dispose();
                        _standardImage = null;
                    }
                }
            }
        }

        [XmlIgnore]
        public Bitmap StandardImage
        {
            get
            {
                // Uses the same lazy load as LargeImage, falling back to an empty bitmap of
                // StandardImageSize.
                if(_standardImage == null)
                {
                    try
                    {
                        _standardImage = YCTAppearance.GetBitmapFromManifestResource(StandardImagePath);
                    }
                    catch
                    {
                        _standardImage = new Bitmap(StandardImageSize.Width, StandardImageSize.Height);
                    }
                }

                return _standardImage;
            }
        }

        [XmlAttribute("StandardImageWidth")]
        public uint StandardImageWidth
        {
            get; set;
        }

        [XmlAttribute("StandardImageHeight")]
        public uint StandardImageHeight
        {
            get; set;
        }

        [XmlIgnore]
        public Size StandardImageSize
        {
            get
            {
                return new Size((int)StandardImageWidth, (int)StandardImageHeight);
            }
        }
    }

    /// <summary>
    /// Represents one ContextMenuItem element, keyed by Id in
    /// YCTAppearance.ContextMenuItemAppearances and naming an embedded icon resource.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "ContextMenuItem")]
    public class YCTContextMenuItemAppearance
    {
        [XmlAttribute("Id")]
        public YCTContextMenuItemId Id
        {
            get; set;
        }

        private string _iconPath;
        private Icon _icon;
        [XmlAttribute("Icon")]
        public string IconPath
        {
            get
            {
                return _iconPath;
            }
            set
            {
                // A changed path disposes the cached icon, so the Icon getter reloads it.
                if (_iconPath != value)
                {
                    _iconPath = value;
                    if (_icon != null)
                    {
                        _icon.Dispose();
                        _icon = null;
                    }
                }
            }
        }

        [XmlIgnore]
        public Icon Icon
        {
            get
            {
                // The icon is loaded once and cached. A failed load falls back to Resources.logo,
                // which is then cached in place of a themed icon.
                if (_icon == null)
                {
                    try
                    {
                        _icon = YCTAppearance.GetIconFromManifestResource(IconPath);
                    }
                    catch
                    {
                        _icon = Resources.logo;
                    }
                }

                return _icon;
            }
        }
    }
}
