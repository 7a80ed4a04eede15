/*
 * Wraps a popup menu object held only as a late-bound dynamic reference and forwards each member
 * of GcadPopupMenu to it at runtime. Items and submenus that come back are wrapped again, so
 * callers keep getting wrapper types. The class is COM-visible with an AutoDual interface, so
 * these wrappers can be handed back to COM.
 */
using GrxCAD.Interop;
using System.Collections;
using System.Runtime.InteropServices;

namespace Welnolia.Tormetro
{
    /// <summary>
    /// 菜单控制器
    /// </summary>
    internal partial class ComMenuController : MenuControllerBase
    {
        #region 自定义菜单类
        private partial class YctGcadMenuBar : GcadMenuBar
        {
        }

        [ComVisible(true)]
        [ClassInterface(ClassInterfaceType.AutoDual)]
        private partial class YctGcadPopupMenu : GcadPopupMenu
        {
            /// <summary>
            /// Calls on this field bind at runtime, so a member the object lacks fails only when it
            /// is called.
            /// </summary>
            private dynamic gcadPopupMenu;

            /// <summary>
            /// Stores the object without checking it, so a null fails on the first forwarded call.
            /// </summary>
            public YctGcadPopupMenu(object gcadPopupMenu)
            {
                this.gcadPopupMenu = gcadPopupMenu;
            }

            public GcadPopupMenuItem Item(object Index)
            {
                // Wraps the returned item so callers receive the wrapper type, not the raw object.
                return new YctGcadPopupMenuItem(this.gcadPopupMenu.Item(Index));
            }

            public IEnumerator GetEnumerator()
            {
                // Returns the underlying enumerator, so items reached by foreach are the raw
                // objects, unlike those returned by Item.
                return this.gcadPopupMenu.GetEnumerator();
            }

            public GcadPopupMenuItem AddMenuItem(object Index, string Label, string Macro)
            {
                return new YctGcadPopupMenuItem(this.gcadPopupMenu.AddMenuItem(Index, Label, Macro));
            }

            public GcadPopupMenu AddSubMenu(object Index, string Label)
            {
                // Wraps submenus in this same class, so nested menus forward their calls the same
                // way.
                return new YctGcadPopupMenu(this.gcadPopupMenu.AddSubMenu(Index, Label));
            }

            public GcadPopupMenuItem AddSeparator(object Index)
            {
                return new YctGcadPopupMenuItem(this.gcadPopupMenu.AddSeparator(Index));
            }

            public void InsertInMenuBar(object Index)
            {
                this.gcadPopupMenu.InsertInMenuBar(Index);
            }

            public void RemoveFromMenuBar()
            {
                this.gcadPopupMenu.RemoveFromMenuBar();
            }

            public int Count
            {
                get
                {
                    return this.gcadPopupMenu.Count;
                }
            }

            public GcadApplication Application
            {
                get
                {
                    // The dynamic result is converted to GcadApplication at runtime, and a
                    // mismatched type throws here.
                    return this.gcadPopupMenu.Application;
                }
            }

            public object Parent
            {
                get
                {
                    return this.gcadPopupMenu.Parent;
                }
            }

            public string Name
            {
                get
                {
                    return this.gcadPopupMenu.Name;
                }
                set
                {
                    // Writes the name straight through to the underlying menu.
                    this.gcadPopupMenu.Name = value;
                }
            }
        }
        #endregion
    }
}
