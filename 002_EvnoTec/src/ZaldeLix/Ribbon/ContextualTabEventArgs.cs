/*
 * Event data carrying two tab collections, one of displayed tabs and one of hidden tabs.
 */
using System;
using System.Collections.ObjectModel;
using EvnoTec.Windows;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public class ContextualTabEventArgs : EventArgs
    {
        public Collection<RibbonTab> DisplayedTabs { get; }
        public Collection<RibbonTab> HiddenTabs { get; }

        internal ContextualTabEventArgs(Collection<RibbonTab> displayedTabs, Collection<RibbonTab> hiddenTabs)
        {
            // The caller's collection references are stored as given, and only code in this
            // assembly can build the object.
            DisplayedTabs = displayedTabs;
            HiddenTabs = hiddenTabs;
        }
    }

}
