/*
 * Exposes late-bound toolbar COM objects through the typed GcadToolbar and GcadToolbars interfaces
 * by forwarding each member via dynamic dispatch to the held object. Item, Add and Parent wrap
 * their results in Yct wrappers, so callers keep getting typed objects, while Application and
 * enumeration pass the underlying objects through unwrapped.
 */
using System.Collections;
using GrxCAD.Interop;

namespace Welnolia.Tormetro
{
    internal partial class ComMenuController:MenuControllerBase
    {
        private partial class YctGcadToolbar : GcadToolbar, IGcadToolbar, IEnumerable
        {
            public string HelpString
            {
                get
                {
                    // The member is resolved only at runtime, so if the held object lacks it the
                    // call fails when run, not at compile time.
                    return ((dynamic)this.gcadToolbar).HelpString;
                }
                set
                {
                    ((dynamic)this.gcadToolbar).HelpString = value;
                }
            }
            public string TagString
            {
                get
                {
                    return ((dynamic)this.gcadToolbar).TagString;
                }
            }
        }
        private partial class YctGcadToolbars : GcadToolbars, IGcadToolbars, IEnumerable
        {
            /// <summary>
            /// Never checked for null here, so a null collection fails on first member access.
            /// </summary>
            private object gcadToolbars;
            internal YctGcadToolbars(object gcadToolbars)
            {
                this.gcadToolbars = gcadToolbars;
            }
            /// <summary>
            /// Index is passed through unchanged, and each call builds a new wrapper, so two
            /// lookups of one toolbar give two distinct wrapper objects.
            /// </summary>
            public GcadToolbar Item(object Index)
            {
                return new YctGcadToolbar(((dynamic)this.gcadToolbars).Item(Index));
            }
            public IEnumerator GetEnumerator()
            {
                // Enumeration yields the raw toolbar objects, not YctGcadToolbar wrappers.
                return ((dynamic)this.gcadToolbars).GetEnumerator();
            }
            public GcadToolbar Add(string ToolbarName)
            {
                return new YctGcadToolbar(((dynamic)this.gcadToolbars).Add(ToolbarName));
            }
            public int Count
            {
                get
                {
                    return ((dynamic)this.gcadToolbars).Count;
                }
            }
            public GcadApplication Application
            {
                get
                {
                    return ((dynamic)this.gcadToolbars).Application;
                }
            }
            public GcadMenuGroup Parent
            {
                get
                {
                    return new YctGcadMenuGroup(((dynamic)this.gcadToolbars).Parent);
                }
            }
        }
    }
}
