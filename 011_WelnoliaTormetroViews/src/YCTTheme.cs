/*
 * Describes a per-theme appearance for menu buttons and context menu items as XML-serializable
 * classes, and tracks which theme is active. YCTThemeManager deserializes one YCTAppearance for
 * each YCTTheme value from an embedded XML resource. Each appearance turns its deserialized arrays
 * into lookups keyed by Id when the arrays are assigned. Images and icons load lazily from
 * embedded resources by path and stay cached until the path changes. Registered items have
 * ApplyTheme called whenever the theme changes or update is called.
 */
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Welnolia.Tormetro.DotNetPart.Linq;
using Welnolia.Tormetro.Views.Properties;
using System.Drawing;
using System.Collections.Generic;
using System;

namespace Welnolia.Tormetro.Views
{
    [Serializable]
    [XmlRoot("YCTTheme")]
    public class YCTAppearance
    {
        private YCTMenuButtonAppearance[] _menuButtonAppearanceArray;
        private YCTContextMenuItemAppearance[] _contextMenuItemAppearanceArray;

        [XmlArray(ElementName = "MenuButtons")]
        [XmlArrayItem(typeof(YCTMenuButtonAppearance), ElementName = "MenuButton")]
        public YCTMenuButtonAppearance[] MenuButtonAppearanceArray
        {
            get
            {
                return _menuButtonAppearanceArray;
            }
            // Assigning the array, as XmlSerializer does, rebuilds MenuButtonAppearances. A
            // duplicate Id or a null element makes ToDictionary throw, and then the whole lookup
            // is empty, not just the bad entry, although the array still holds every element.
            set
            {
                _menuButtonAppearanceArray = value;
                if (_menuButtonAppearanceArray == null)
                {
                    MenuButtonAppearances = new Dictionary<YCTCommandButtonId, YCTMenuButtonAppearance>();
                }
                else
                {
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
        }

        [XmlArray(ElementName = "ContextMenuItems")]
        [XmlArrayItem(typeof(YCTContextMenuItemAppearance), ElementName = "ContextMenuItem")]
        public YCTContextMenuItemAppearance[] ContextMenuItemAppearanceArray
        {
            get
            {
                return _contextMenuItemAppearanceArray;
            }
            // Same rule as for the menu button array: a duplicate Id or a null element leaves
            // ContextMenuItemAppearances empty.
            set
            {
                _contextMenuItemAppearanceArray = value;
                if (_contextMenuItemAppearanceArray == null)
                {
                    ContextMenuItemAppearances = new Dictionary<YCTContextMenuItemId, YCTContextMenuItemAppearance>();
                }
                else
                {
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
        }

        /// <summary>
        /// Starts empty, so an appearance whose XML has no such section still yields an empty
        /// lookup rather than null.
        /// </summary>
        [XmlIgnore]
        public Dictionary<YCTCommandButtonId, YCTMenuButtonAppearance> MenuButtonAppearances { get; private set; } = new Dictionary<YCTCommandButtonId, YCTMenuButtonAppearance>();
        [XmlIgnore]
        public Dictionary<YCTContextMenuItemId, YCTContextMenuItemAppearance> ContextMenuItemAppearances { get; private set; } = new Dictionary<YCTContextMenuItemId, YCTContextMenuItemAppearance>();

        internal static Stream GetManifestResource(string path)
        {
            return GetManifestResource(Assembly.GetAssembly(typeof(YCTAppearance)), path);
        }

        /// <summary>
        /// Maps a relative path to a manifest resource name. Backslashes become dots, and the
        /// namespace of YCTAppearance is prefixed unless it is already there, so Images\btn.png
        /// becomes Welnolia.Tormetro.Views.Images.btn.png. Returns null when no resource has that
        /// name.
        /// </summary>
        internal static Stream GetManifestResource(Assembly assembly, string path)
        {
            Type type = typeof(YCTAppearance);

            path = path.Replace('\\', '.');

            if (!path.StartsWith(type.Namespace))
            {
                path = string.Format("{0}.{1}", type.Namespace, path);
            }

            return assembly.GetManifestResourceStream(path);
        }

        internal static Bitmap GetBitmap(Stream stream)
        {
            return (Bitmap)Image.FromStream(stream);
        }

        internal static Bitmap GetBitmapFromManifestResource(string path)
        {
            return GetBitmapFromManifestResource(Assembly.GetAssembly(typeof(YCTAppearance)), path);
        }

        /// <summary>
        /// The stream is left open, because a Bitmap made by Image.FromStream needs its stream for
        /// as long as the image lives.
        /// </summary>
        internal static Bitmap GetBitmapFromManifestResource(Assembly assembly, string path)
        {
            return (Bitmap)Image.FromStream(GetManifestResource(assembly, path));
        }

        /// <summary>
        /// Image.FromFile keeps the file locked until the bitmap is disposed.
        /// </summary>
        internal static Bitmap GetBitmapFromFile(string fileName)
        {
            return (Bitmap)Image.FromFile(fileName);
        }

        internal static Icon GetIconFromManifestResource(string path)
        {
            return GetIconFromManifestResource(Assembly.GetAssembly(typeof(YCTAppearance)), path);
        }

        internal static Icon GetIconFromManifestResource(Assembly assembly, string path)
        {
            return new Icon(YCTAppearance.GetManifestResource(assembly, path));
        }
    }

    [Serializable]
    [XmlType(TypeName = "MenuButton")]
    public class YCTMenuButtonAppearance
    {
        private string _largeImagePath;
        private Bitmap _largeImage;

        private string _standardImagePath;
        private Bitmap _standardImage;

        [XmlAttribute("Id")]
        public YCTCommandButtonId Id
        {
            get;
            set;
        }

        [XmlAttribute("LargeImage")]
        public string LargeImagePath
        {
            get
            {
                return _largeImagePath;
            }
            // Changing the path disposes the cached bitmap, so the next LargeImage read reloads
            // it. Setting the same path keeps the cache.
            set
            {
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
            // Loaded on first read and cached. Any failure, including a null path or a name with
            // no matching resource, gives a blank bitmap sized from LargeImageWidth and
            // LargeImageHeight. That bitmap is cached too, so later reads do not retry until the
            // path changes.
            get
            {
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
            get;
            set;
        }

        [XmlAttribute("LargeImageHeight")]
        public uint LargeImageHeight
        {
            get;
            set;
        }

        [XmlIgnore]
        public Size LargeImageSize
        {
            get
            {
                return new Size((int)LargeImageWidth, (int)LargeImageHeight);
            }
        }

        [XmlAttribute("StandardImage")]
        public string StandardImagePath
        {
            get
            {
                return _standardImagePath;
            }
            // Same caching rule as LargeImagePath, applied to StandardImage.
            set
            {
                if (_standardImagePath != value)
                {
                    _standardImagePath = value;
                    if (_standardImage != null)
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
            // Same lazy load and blank-bitmap fallback as LargeImage, sized from
            // StandardImageWidth and StandardImageHeight.
            get
            {
                if (_standardImage == null)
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
            get;
            set;
        }

        [XmlAttribute("StandardImageHeight")]
        public uint StandardImageHeight
        {
            get;
            set;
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

    [Serializable]
    [XmlType(TypeName = "ContextMenuItem")]
    public class YCTContextMenuItemAppearance
    {
        private string _iconPath;
        private Icon _icon;

        [XmlAttribute("Id")]
        public YCTContextMenuItemId Id
        {
            get;
            set;
        }

        [XmlAttribute("Icon")]
        public string IconPath
        {
            get
            {
                return _iconPath;
            }
            // A changed path disposes the cached icon, so the next Icon read reloads it.
            set
            {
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
            // Loaded on first read and cached. Any failure falls back to the shared Resources.logo
            // icon.
            get
            {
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

    class YCTThemeManager
    {
        /// <summary>
        /// The items SetTheme notifies; AddItem keeps the list free of duplicates.
        /// </summary>
        private List<IYCTThemeItem> _themeItems = new List<IYCTThemeItem>();
        private static YCTThemeManager _instance;
        /// <summary>
        /// Holds one appearance for every YCTTheme value, filled in by the constructor.
        /// </summary>
        private Dictionary<YCTTheme, YCTAppearance> _appearances = new Dictionary<YCTTheme, YCTAppearance>();
        private YCTTheme _theme;

        public YCTTheme CurrentTheme
        {
            get
            {
                return _theme;
            }
            // Assigning the current value does nothing; use update to reapply it.
            set
            {
                if (_theme == value)
                {
                    return;
                }

                _theme = value;
                SetTheme();
            }
        }

        public YCTAppearance Appearance
        {
            // Every defined theme has an entry, so this throws KeyNotFoundException only if
            // CurrentTheme holds a value outside the enum's defined members. Before any
            // assignment, CurrentTheme is the enum's default value.
            get
            {
                return _appearances[CurrentTheme];
            }
        }

        public static YCTThemeManager Instance
        {
            // Created on first access and reused afterwards.
            get
            {
                if (_instance == null)
                {
                    _instance = new YCTThemeManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Loads every theme up front. Any exception, such as a missing resource or malformed XML,
        /// stores an empty YCTAppearance for that theme instead, so each theme has a usable
        /// appearance.
        /// </summary>
        private YCTThemeManager()
        {
            foreach (YCTTheme theme in Enum.GetValues(typeof(YCTTheme)))
            {
                try
                {
                    _appearances[theme] = LoadAppearance(theme);
                }
                catch (Exception)
                {
                    _appearances[theme] = new YCTAppearance();
                }
            }
        }

        /// <summary>
        /// The resource name is the namespace, then Theme, then the enum member name, so a member
        /// named M is read from Welnolia.Tormetro.Views.Theme.M.xml.
        /// </summary>
        private YCTAppearance LoadAppearance(YCTTheme theme)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(YCTAppearance));

            using (Stream s = typeof(YCTThemeManager).Assembly.GetManifestResourceStream(string.Format("{0}.Theme.{1}.xml", typeof(YCTThemeManager).Namespace, theme)))
            {
                return serializer.Deserialize(s) as YCTAppearance;
            }
        }

        /// <summary>
        /// Null throws ArgumentNullException. An item that is already registered is not added
        /// twice, so it gets ApplyTheme only once per change.
        /// </summary>
        public void AddItem(IYCTThemeItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (!_themeItems.Contains(item))
            {
                _themeItems.Add(item);
            }
        }

        /// <summary>
        /// Null throws; removing an item that is not registered does nothing.
        /// </summary>
        public void RemoveItem(IYCTThemeItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (_themeItems.Contains(item))
            {
                _themeItems.Remove(item);
            }
        }

        /// <summary>
        /// Calls ApplyTheme in registration order. An item must not add or remove items from inside
        /// ApplyTheme, because changing the list during foreach throws InvalidOperationException.
        /// </summary>
        private void SetTheme()
        {
            foreach (IYCTThemeItem item in _themeItems)
            {
                item.ApplyTheme();
            }
        }
        /// <summary>
        /// 重新应用当前主题
        /// </summary>
        public void update()
        {
            // Notifies every registered item even though CurrentTheme is unchanged, a case the
            // CurrentTheme setter would skip.
            SetTheme();
        }
    }
}
