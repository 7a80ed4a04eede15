// Stand-in for the CAD host's ribbon (EvnoTec.Windows): the ribbon with its tabs and panels, and the members
// of the ribbon items the plug-ins set, beyond the UI library's item model (ForEvnoTec/RibbonModel.cs).
// No ribbon is drawn; the host raises ItemInitialized for an item when it would show it.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvnoTec.Windows
{
    public enum RibbonItemSize
    {
        Standard = 0,
        Large = 1,
    }

    public class RibbonItemEventArgs : EventArgs
    {
        public RibbonItemEventArgs(object item) { Item = item; }
        public object Item { get; }
    }

    /// <summary>The ribbon: its tabs; PropertyChanged tells of a change of its state.</summary>
    public class RibbonControl : INotifyPropertyChanged
    {
        public ObservableCollection<RibbonTab> Tabs { get; } = new ObservableCollection<RibbonTab>();
        public RibbonTab ActiveTab { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public static partial class ComponentManager
    {
        /// <summary>The host's ribbon; it exists once the host has built its window.</summary>
        public static RibbonControl Ribbon { get; set; } = new RibbonControl();

        public static event EventHandler<RibbonItemEventArgs> ItemInitialized;

        /// <summary>Tells the item, then the listeners, that the host has shown it.</summary>
        public static void RaiseItemInitialized(RibbonItem item)
        {
            (item as RibbonButton)?.Initialize();
            ItemInitialized?.Invoke(null, new RibbonItemEventArgs(item));
        }
    }

    public partial class RibbonItem
    {
        public string UID { get; set; }
        public bool ShowText { get; set; } = true;
        public bool ShowImage { get; set; } = true;
        public RibbonItemSize Size { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    public partial class RibbonButton
    {
        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        internal void Initialize() => OnInitialized(this, EventArgs.Empty);

        protected virtual void OnInitialized(object sender, EventArgs e) { }
    }

    public partial class RibbonRowPanel
    {
        public bool IsTopJustified { get; set; }
    }

    public partial class RibbonTab
    {
        public string Title { get; set; }
        public string Id { get; set; }
        public string UID { get; set; }
        public bool IsActive { get; set; }
        public bool IsVisible { get; set; } = true;
        public ObservableCollection<RibbonPanel> Panels { get; } = new ObservableCollection<RibbonPanel>();
    }

    public partial class RibbonPanelSource
    {
        public string Title { get; set; }
        public string Id { get; set; }
        public string UID { get; set; }
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }
}
