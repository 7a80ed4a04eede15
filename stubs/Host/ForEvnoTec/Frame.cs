// Stand-in for the host's main-frame UI services (EvnoTec.Windows.ComponentManager, the title bar, the
// application menu, key tips, the quick-access toolbar). Called members only: the sources hold what the
// code sets on them; there is no host window behind them.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using EvnoTec.Private.Windows;
using EvnoTec.Windows.ToolBars;

namespace EvnoTec.Windows
{
    public static partial class ComponentManager
    {
        private static bool s_isApplicationButtonVisible = true;

        public static ApplicationMenu ApplicationMenu { get; set; }
        public static ApplicationTitleBar ApplicationTitleBar { get; internal set; }
        public static ApplicationTitleBarSource ApplicationTitleBarSource { get; set; } = new ApplicationTitleBarSource();
        public static QuickAccessToolBarSource QuickAccessToolBar { get; set; } = new QuickAccessToolBarSource();
        public static ComponentSettings Settings { get; } = new ComponentSettings();
        public static HostService HostService { get; } = new HostService();

        public static bool IsApplicationButtonVisible
        {
            get => s_isApplicationButtonVisible;
            set
            {
                s_isApplicationButtonVisible = value;
                PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(IsApplicationButtonVisible)));
            }
        }

        public static event EventHandler<PropertyChangedEventArgs> PropertyChanged;
    }

    public class ComponentSettings
    {
        public QuickAccessToolBarTraySource QuickAccessToolBarTray { get; set; } = new QuickAccessToolBarTraySource();
        public KeyTipManager KeyTipManager { get; } = new KeyTipManager();
        public Popup ApplicationButtonKeyTipPopup { get; set; }
    }

    /// <summary>The host's answers about its own UI state.</summary>
    public class HostService
    {
        /// <summary>The ribbon theme is dark unless the host switched it (COLORTHEME 0 is dark).</summary>
        public bool IsRibbonThemeDark { get; set; } = true;

        public bool IsCurRibbonThemeDark() => IsRibbonThemeDark;
    }

    public enum KeyTipLevel
    {
        None,
        Ribbon,
        Tab
    }

    public class KeyTipManager : INotifyPropertyChanged
    {
        private bool m_areKeyTipsActive;
        private KeyTipLevel m_keyTipLevel;

        public bool AreKeyTipsActive
        {
            get => m_areKeyTipsActive;
            set { m_areKeyTipsActive = value; OnPropertyChanged(nameof(AreKeyTipsActive)); }
        }

        public KeyTipLevel KeyTipLevel
        {
            get => m_keyTipLevel;
            set { m_keyTipLevel = value; OnPropertyChanged(nameof(KeyTipLevel)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public class ApplicationMenu
    {
        public Rect PlacementRectangle { get; set; }

        public event EventHandler<EventArgs> Opening;

        /// <summary>The host calls this before it shows the menu.</summary>
        public void OnOpening() => Opening?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The handler the title bar's system buttons call. An abstract class in the host, though named
    /// like an interface.
    /// </summary>
    public abstract class ISysCommandHandler
    {
        public abstract void OnMinimize();
        public abstract void OnMaximizeRestore();
        public abstract void OnClose();
        public abstract void OnMove();
        public abstract void OnSizeNS();
        public abstract void OnSizeNWSE();
        public abstract void OnSizeNESW();
    }

    public class ApplicationTitleBar : Control
    {
        /// <summary>Creates the title bar the component manager hands out.</summary>
        public static void CreateApplicationTitleBar()
        {
            ComponentManager.ApplicationTitleBar = new ApplicationTitleBar();
        }

        /// <summary>The area left for the menu bar: the title bar's own bounds here.</summary>
        public Rect GetMenuPlaceHolderRect()
        {
            return new Rect(0, 0, double.IsNaN(Width) ? ActualWidth : Width, double.IsNaN(Height) ? ActualHeight : Height);
        }
    }
}

namespace EvnoTec.Private.Windows
{
    public class ApplicationTitleBarSource
    {
        public EvnoTec.Windows.ISysCommandHandler SysCommandHandler { get; set; }
        public ApplicationMenuButtonSource ApplicationMenuButtonSource { get; set; } = new ApplicationMenuButtonSource();
        public SysCommandButtonsSource SysCommandButtonsSource { get; set; } = new SysCommandButtonsSource();
        public bool IsRibbonShowInTop { get; set; }
        public bool IsApplicationButtonShowInRibbon { get; set; }
        public bool IsQuickAccessToolBarEnabled { get; set; } = true;
    }

    public class ApplicationMenuButtonSource
    {
        public ImageSource AppImage { get; set; }
        public string Title { get; set; }
        public bool IsEnabled { get; set; } = true;
    }

    public class SysCommandButtonsSource
    {
        public ImageSource MinimizeIcon { get; set; }
        public ImageSource MaximizeIcon { get; set; }
        public ImageSource RestoreIcon { get; set; }
        public ImageSource CloseIcon { get; set; }
        public bool IsMaximized { get; set; }
        public bool IsMinimizeEnabled { get; set; } = true;
        public bool IsMaximizeEnabled { get; set; } = true;
        public bool IsCloseEnabled { get; set; } = true;
    }
}

namespace EvnoTec.Windows.ToolBars
{
    public class ToolBarSource
    {
        public ObservableCollection<RibbonItem> Items { get; } = new ObservableCollection<RibbonItem>();
    }

    public class QuickAccessToolBarSource : ToolBarSource
    {
        public bool IsMenuBarVisible { get; set; }
    }

    public class ToolBarTraySource
    {
    }

    public class QuickAccessToolBarTraySource : ToolBarTraySource
    {
        public QuickAccessToolBarSource Source { get; set; } = new QuickAccessToolBarSource();
    }

    public class ToolBarControl : Control
    {
        public ToolBarSource Source { get; set; }
        public bool HasOverflowItems { get; set; }
    }
}

namespace EvnoTec.Private.Windows.ToolBars
{
    public class ToolBarTrayControl : Control
    {
        public EvnoTec.Windows.ToolBars.ToolBarTraySource Source { get; set; }

        /// <summary>
        /// The size the tray's toolbar takes within available: here every item gets a square of the
        /// available height, capped at the available width.
        /// </summary>
        public Size GetToolBarControlSize(Size available, int toolBarIndex)
        {
            int count = (Source as EvnoTec.Windows.ToolBars.QuickAccessToolBarTraySource)?.Source?.Items.Count ?? 0;
            return new Size(Math.Min(available.Width, count * available.Height), available.Height);
        }
    }
}

namespace EvnoTec.ZaldeLix.Internal.Windows
{
    /// <summary>The application (big "A") button of the title bar.</summary>
    public class ApplicationMenuButton : Button
    {
    }

    public static class QuickAccessToolbarService
    {
        public static bool IsLoaded { get; private set; }

        /// <summary>Loads the current workspace's quick-access toolbar (once).</summary>
        public static void LoadQuickAccessToolbar()
        {
            IsLoaded = true;
        }
    }
}
