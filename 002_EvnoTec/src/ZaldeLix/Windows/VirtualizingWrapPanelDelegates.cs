using System;
using System.Windows;

namespace EvnoTec.ZaldeLix.Windows
{
    /// <summary>Tells VirtualizingWrapPanel whether a child takes part in layout.</summary>
    public delegate bool IsChildValidHandler(UIElement child);

    public delegate void ChildItemVisiblityChangedEvent(object sender, ChildItemVisiblityChangedEventArgs e);

    public delegate void ChildItemVisibilityUpdateCompletedEvent(object sender, EventArgs e);
}
