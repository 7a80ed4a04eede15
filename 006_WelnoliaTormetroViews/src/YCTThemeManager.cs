/*
 * Keeps one appearance per YCTTheme value and pushes theme changes to registered items. The single
 * instance loads every theme's XML from embedded resources when first requested. Items register
 * through AddItem, and assigning a different CurrentTheme, or calling update, makes each of them
 * run ApplyTheme.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Welnolia.Tormetro.Views
{
    class YCTThemeManager
    {
        private YCTTheme _theme;
        public YCTTheme CurrentTheme
        {
            get
            {
                return this._theme;
            }

            set
            {
                // Assigning the current value again does nothing, so items are not re-themed;
                // update forces a re-theme.
                if (this._theme == value)
                    return;

                this._theme = value;
                this.SetTheme();
            }
        }

        public YCTAppearance Appearance
        {
            get
            {
                // The constructor gives every YCTTheme value an entry, so this indexer finds one
                // for any defined value.
                return _appearances[CurrentTheme];
            }
        }

        private List<IYCTThemeItem> _themeItems = new List<IYCTThemeItem>();
        private Dictionary<YCTTheme, YCTAppearance> _appearances = new Dictionary<YCTTheme, YCTAppearance>();

        private static YCTThemeManager _instance;
        public static YCTThemeManager Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = new YCTThemeManager();
                }

                return _instance;
            }
        }

        private YCTThemeManager()
        {
            // A theme whose XML is missing or malformed gets an empty YCTAppearance instead of
            // stopping construction.
            foreach (YCTTheme value in Enum.GetValues(typeof(YCTTheme)))
            {
                try
                {
                    _appearances[value] = LoadAppearance(value);
                }
                catch (Exception)
                {
                    _appearances[value] = new YCTAppearance();
                }
            }
        }

        private YCTAppearance LoadAppearance(YCTTheme theme)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(YCTAppearance));
            // The resource name is the namespace, "Theme" and the enum name, so an enum value
            // named Light would read "Welnolia.Tormetro.Views.Theme.Light.xml". A missing resource
            // gives a null stream, and Deserialize then throws.
            using(Stream stream = typeof(YCTThemeManager).Assembly.GetManifestResourceStream(string.Format("{0}.Theme.{1}.xml", typeof(YCTThemeManager).Namespace, theme)))
            {
                return serializer.Deserialize(stream) as YCTAppearance;
            }
        }

        public void AddItem(IYCTThemeItem item)
        {
            if(item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Repeated registrations are ignored, so each item is themed once per change.
            if(!_themeItems.Contains(item))
            {
                _themeItems.Add(item);
            }
        }

        public void RemoveItem(IYCTThemeItem item)
        {
            if(item == null)
            {
                throw new ArgumentNullException("item");
            }

            if(_themeItems.Contains(item))
            {
                _themeItems.Remove(item);
            }
        }

        private void SetTheme()
        {
            foreach (IYCTThemeItem p in _themeItems)
            {
                p.ApplyTheme();

            }
        }

        public void update()
        {
            this.SetTheme();
        }
    }
}
