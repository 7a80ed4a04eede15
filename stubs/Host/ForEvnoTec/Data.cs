// Stand-in for the host's UI data layer (EvnoTec.ZaldeLix.Windows.Data, EvnoTec.ZaldeLix.Ribbon): system
// variables as bindable objects, the ribbon engine that runs commands and keeps the main window state,
// themed images and strings from the resource libraries. Called members only. Drawing bitmaps of line
// types, line weights and hatches is the host renderer's work: the stand-in draws none (IntPtr.Zero).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using EvnoTec.Internal.Windows;
using EvnoTec.ZaldeLix.DatabaseServices;
using Size = System.Drawing.Size;

namespace EvnoTec.ZaldeLix.Windows.Data
{
    /// <summary>One system variable; bindings watch Value.</summary>
    public class SystemVariable : INotifyPropertyChanged
    {
        private object m_value;

        public SystemVariable(string name, object value)
        {
            Name = name;
            m_value = value;
        }

        public string Name { get; }

        public object Value
        {
            get => m_value;
            set
            {
                m_value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// The host's system variables by name (case-insensitive), starting from the host's defaults; a
    /// name not set yet gets a variable with no value, so handlers can be attached to it.
    /// </summary>
    public class SystemVariableCollection
    {
        private readonly Dictionary<string, SystemVariable> m_variables =
            new Dictionary<string, SystemVariable>(StringComparer.OrdinalIgnoreCase);

        internal SystemVariableCollection()
        {
            foreach (var pair in new Dictionary<string, object>
            {
                { "WSCURRENT", "" }, { "CMDNAMES", "" }, { "COLORTHEME", (short)0 }, { "CLICKAPPBTN", (short)1 },
                { "MENUBAR", (short)0 }, { "AUNITS", (short)0 }, { "PICKFIRST", (short)1 }, { "PICKSTYLE", (short)1 },
                { "PICKADD", (short)2 }, { "SELECTIONCYCLING", (short)2 },
            })
                m_variables[pair.Key] = new SystemVariable(pair.Key, pair.Value);
        }

        public SystemVariable this[string name]
        {
            get
            {
                if (!m_variables.TryGetValue(name, out var variable))
                    m_variables[name] = variable = new SystemVariable(name, null);
                return variable;
            }
        }
    }

    public class UIBindings
    {
        public SystemVariableCollection SystemVariables { get; } = new SystemVariableCollection();
        public BindingInfo BindingInfo { get; } = new BindingInfo();

        /// <summary>The display name of a colour, as the host's colour list shows it.</summary>
        public string GetLocalColorName(EvnoTec.ZaldeLix.Colors.Color color)
        {
            return color?.ColorNameForDisplay;
        }
    }

    public class BindingInfo
    {
        public CommonProperty CommonProperty { get; } = new CommonProperty();
    }

    public class CommonProperty : INotifyPropertyChanged
    {
        private bool m_layersComboOpen;
        private object m_layerColor;
        private object m_useCurrentColor;

        public bool LayersComboOpen
        {
            get => m_layersComboOpen;
            set { m_layersComboOpen = value; OnPropertyChanged(nameof(LayersComboOpen)); }
        }

        /// <summary>The colour of the current layer.</summary>
        public object LayerColor
        {
            get => m_layerColor;
            set { m_layerColor = value; OnPropertyChanged(nameof(LayerColor)); }
        }

        /// <summary>The colour new objects are drawn with.</summary>
        public object UseCurrentColor
        {
            get => m_useCurrentColor;
            set { m_useCurrentColor = value; OnPropertyChanged(nameof(UseCurrentColor)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// The host's ribbon engine: runs command strings, keeps the main window's state (0 maximized, 1
    /// restored, 2 minimized, 3 closed) and the menu bar width.
    /// </summary>
    public class RibbonUpdataEngine
    {
        private static readonly RibbonUpdataEngine s_instance = new RibbonUpdataEngine();

        public static RibbonUpdataEngine Instance() => s_instance;

        private int m_windowState;

        /// <summary>Command strings run so far, as the host's command line would echo them.</summary>
        public List<string> ExecutedCommands { get; } = new List<string>();

        /// <summary>The custom application icon file's image, if the host has one.</summary>
        public ImageSource CustomIcon { get; set; }

        public int MenubarWidth { get; private set; }

        public int GetWindowState() => m_windowState;

        /// <summary>
        /// Takes a title-bar message: 0 minimize, 1 maximize/restore, 2 close; the others (MDI buttons,
        /// moving and sizing) leave the state as it is.
        /// </summary>
        public void SetWindowState(int message)
        {
            switch (message)
            {
                case 0: m_windowState = 2; break;
                case 1: m_windowState = m_windowState == 0 ? 1 : 0; break;
                case 2: m_windowState = 3; break;
            }
        }

        public ImageSource getCustomIconFromFile() => CustomIcon;

        /// <summary>Switches the workspace: the command sets WSCURRENT.</summary>
        public void WscurrentCmd(string workspace)
        {
            ExecuteCommand("_WSCURRENT " + workspace, false);
        }

        /// <summary>Converting a menu file needs the host's customization compiler: always fails (-1).</summary>
        public int ConvertMnuToCUIX(string fileName) => -1;

        public void SetMenubarWidth(int width)
        {
            MenubarWidth = width;
        }

        /// <summary>
        /// Runs a command string: leading cancels (^C) and the underscore are dropped; a command named
        /// after a system variable sets it to the value that follows.
        /// </summary>
        public void ExecuteCommand(string command, bool echo)
        {
            ExecutedCommands.Add(command);
            string text = command.Replace("^C", "").TrimStart('_', '.').Trim();
            int space = text.IndexOf(' ');
            if (space <= 0)
                return;
            string name = text.Substring(0, space);
            string value = text.Substring(space + 1).Trim();
            var variable = ApplicationServices.Application.UIBindings.SystemVariables[name];
            if (variable.Value is short && short.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out short number))
                variable.Value = number;
            else if (variable.Value is string)
                variable.Value = value;
        }

        public static void NetExceptionProcess(Exception ex)
        {
            EvnoTec.ZaldeLix.Ribbon.RibbonServices.NetExceptionProcess(ex);
        }
    }

    public class PropertyInfoBase
    {
        public static object GetSystemVariable(string name)
        {
            return ApplicationServices.Application.UIBindings.SystemVariables[name].Value;
        }

        public static void ReleaseBitmap(IntPtr hBitmap)
        {
        }

        /// <summary>"BYLAYER", "BYBLOCK", an index 0-256 or "r,g,b" as a colour; anything else null.</summary>
        public static EvnoTec.ZaldeLix.Colors.Color StringToZcCmColorEx(string text)
        {
            try
            {
                return new EvnoTec.ZaldeLix.Colors.ColorConverter().ConvertFrom(null, CultureInfo.InvariantCulture, text) as EvnoTec.ZaldeLix.Colors.Color;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is NotSupportedException)
            {
                return null;
            }
        }
    }

    public class HatchPropertyInfo : PropertyInfoBase
    {
        /// <summary>The image shown for a pattern the host cannot draw.</summary>
        public static object ErrorPatternImage { get; set; }

        /// <summary>The host renderer draws the pattern into a bitmap; the stand-in draws none.</summary>
        public static IntPtr UpdateHatchBitmap(string pattern) => IntPtr.Zero;
    }

    public class OthertabsPropertyInfo : PropertyInfoBase
    {
        public static bool FromSELECTIONEFFECTCOLOR { get; set; }
        public static bool NeedRefreshDefaultColor { get; set; }
    }

    /// <summary>The hatch patterns the host has loaded (empty until the host loads some).</summary>
    public class HatchPatterns
    {
        public static HatchPatterns Instance { get; } = new HatchPatterns();

        public List<object> AllPatternsImp { get; } = new List<object>();
        public List<string> GradientPatterns { get; } = new List<string>();
    }

    /// <summary>
    /// Themed ribbon images and strings: images come from the dark or light icon library as COLORTHEME
    /// says (0 dark), strings from the ribbon control library; a string not found reads as its id.
    /// </summary>
    public class ObservableThemedImageSource
    {
        public static ObservableThemedImageSource Instance { get; } = new ObservableThemedImageSource();

        public ImageIndexer Images { get; } = new ImageIndexer();
        public TextIndexer TextStrs { get; } = new TextIndexer();

        public class ImageIndexer
        {
            public ImageSource this[string id]
            {
                get
                {
                    bool light = Convert.ToInt16(ApplicationServices.Application.UIBindings.SystemVariables["COLORTHEME"].Value) == 1;
                    var library = ZwResourceCenter.Instance.CreateResourceLibrary(light ? "RibbonIconLight.dll" : "RibbonIconDark.dll", false, "");
                    return library.getResourceIcon(id, new Size(32, 32));
                }
            }
        }

        public class TextIndexer
        {
            public string this[string id] =>
                ZwResourceCenter.Instance.CreateResourceLibrary("ZwRibbonControlRes.dll", true, "ZwRibbonControlRes").getResourceString(id) ?? id;
        }
    }

    /// <summary>COLORTHEME (0 dark, 1 light) to the background colour of gallery images.</summary>
    public class ColorThemeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToInt16(value) == 1 ? Color.FromRgb(245, 245, 245) : Color.FromRgb(59, 68, 83);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public static class DataBindings
    {
        public static readonly object DoNothing = Binding.DoNothing;
    }

    public interface IDataItem
    {
        ObjectId ObjectId { get; }
    }

    public interface IImageCache
    {
        ImageSource GetImage(ObjectId id);
    }

    public interface IInvalidateProperty
    {
        void InvalidateProperty(string propertyName);
    }

    public interface INamedValue
    {
        object Value { get; }
    }

    public class NotifyCollectionItemsChangedEventArgs : EventArgs
    {
        public NotifyCollectionItemsChangedEventArgs(System.Collections.IList items)
        {
            Items = items;
        }

        public System.Collections.IList Items { get; }
    }

    public delegate void NotifyCollectionItemsChangedEventHandler(object sender, NotifyCollectionItemsChangedEventArgs e);

    public interface INotifyCollectionItemsChanged
    {
        event NotifyCollectionItemsChangedEventHandler ItemsChanged;
    }
}

namespace EvnoTec.ZaldeLix.ApplicationServices
{
    /// <summary>Bitmaps of line types and line weights, drawn by the host renderer (none here).</summary>
    public static class Utilities
    {
        public static IntPtr DrawLTypeBitmap(ObjectId lineTypeId, ref System.Drawing.Color background, int width, int height) => IntPtr.Zero;

        public static IntPtr DrawLWeightBitmap(LineWeight lineWeight, ref System.Drawing.Color background, int width, int height) => IntPtr.Zero;

        public static void ReleaseBitmap(IntPtr hBitmap)
        {
        }
    }
}

namespace EvnoTec.ZaldeLix.Windows
{
    /// <summary>
    /// The host's colour selection dialog. The stand-in has no dialog to show: ShowDialog answers
    /// false (cancelled) and Color stays as given.
    /// </summary>
    public class ColorDialog
    {
        public EvnoTec.ZaldeLix.Colors.Color Color { get; set; }

        public bool? ShowDialog() => false;
    }
}

namespace EvnoTec.ZaldeLix.Ribbon
{
    public static partial class RibbonServices
    {
        /// <summary>The palette set holding the ribbon, once the host has created it.</summary>
        public static RibbonPaletteSet RibbonPaletteSet { get; set; }
    }

    public class RibbonPaletteSet
    {
        public bool IsRibbonShowInTop { get; set; } = true;
        public RibbonControl RibbonControl { get; } = new RibbonControl();
    }

    public class RibbonControl
    {
        public EvnoTec.Windows.RibbonTab ActiveTab { get; set; }
    }

    public static class RibbonUtil
    {
        public static object GetSysVar(string name)
        {
            return ApplicationServices.Application.UIBindings.SystemVariables[name].Value;
        }

        /// <summary>Runs a macro the way a ribbon or menu item does.</summary>
        public static void SendStringToExecute(string macro, string id, RibbonItemHost host, bool echo)
        {
            EvnoTec.ZaldeLix.Windows.Data.RibbonUpdataEngine.Instance().ExecuteCommand(macro, echo);
        }
    }

    /// <summary>One rule of a contextual tab selector.</summary>
    public class Rule
    {
    }
}
