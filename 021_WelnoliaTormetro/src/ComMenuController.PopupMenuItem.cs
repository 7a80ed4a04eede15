/*
 * Exposes a popup menu item by forwarding each property straight to the wrapped gcadPopupMenuItem,
 * with no copy or cache kept here. Reads always return the wrapped item's current value, and the
 * settable properties write through to it at once.
 */
using GrxCAD.Interop;
using System;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Models;
using Welnolia.Tormetro.Supervisor;

namespace Welnolia.Tormetro
{
    internal partial class ComMenuController : MenuControllerBase
    {
        partial class YctGcadPopupMenuItem : GcadPopupMenuItem, IGcadPopupMenuItem
        {
            /// <summary>
            /// The setter passes the new checked state directly to the wrapped item, so a later
            /// read returns whatever that item reports.
            /// </summary>
            public bool Check
            {
                get { return gcadPopupMenuItem.Check; }
                set { gcadPopupMenuItem.Check = value; }
            }

            /// <summary>
            /// Type, SubMenu, Index and Caption have getters only, so callers using this wrapper
            /// cannot change them.
            /// </summary>
            public GcMenuItemType Type { get { return gcadPopupMenuItem.Type; } }
            public GcadPopupMenu SubMenu { get { return gcadPopupMenuItem.SubMenu; } }
            public string Macro
            {
                get { return gcadPopupMenuItem.Macro; }
                set { gcadPopupMenuItem.Macro = value; }
            }
            public int Index { get { return gcadPopupMenuItem.Index; } }
            public string Caption { get { return gcadPopupMenuItem.Caption; } }
            public string HelpString
            {
                get { return gcadPopupMenuItem.HelpString; }
                set { gcadPopupMenuItem.HelpString = value; }
            }
            /// <summary>
            /// Read and written through the wrapped item like Check, Macro and HelpString.
            /// </summary>
            public int EndSubMenuLevel
            {
                get { return gcadPopupMenuItem.EndSubMenuLevel; }
                set { gcadPopupMenuItem.EndSubMenuLevel = value; }
            }
        }
    }
}
