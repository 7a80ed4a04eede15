/*
 * Exposes CAD menu groups and the menu bar by wrapping COM objects that are held as dynamic and
 * reached through late binding. Each wrapper keeps the object it was built from, and every member
 * passes the call straight on to it. Items that come back from lookups or loads are wrapped again,
 * so callers stay within the wrapper types.
 */
namespace Welnolia.Tormetro
{
    /// <summary>
    /// COM菜单控制器 - GStarCAD版本
    /// 使用COM Interop (GrxCAD.Interop.dll) 实现菜单栏控制
    /// </summary>
    internal partial class ComMenuController : MenuControllerBase
    {
        #region YctGcadMenuGroup 菜单组包装类

        /// <summary>
        /// YctGcadMenuGroup - 菜单组包装类
        /// </summary>
        private partial class YctGcadMenuGroup : GrxCAD.Interop.GcadMenuGroup
        {
        }
        #endregion

        #region YctGcadMenuGroups 菜单组集合

        /// <summary>
        /// YctGcadMenuGroups - 菜单组集合包装类
        /// </summary>
        private class YctGcadMenuGroups : GrxCAD.Interop.GcadMenuGroups
        {
            /// <summary>
            /// Declared dynamic so each member call is bound at run time against the COM object; a
            /// member it lacks fails only when called, not at compile time.
            /// </summary>
            private dynamic menuGroups;

            /// <summary>
            /// There is no null check, so a null argument fails on the first member access, not
            /// here.
            /// </summary>
            internal YctGcadMenuGroups(object menuGroups)
            {
                this.menuGroups = menuGroups;
            }

            /// <summary>
            /// 通过索引获取菜单组
            /// </summary>
            public GrxCAD.Interop.GcadMenuGroup Item(object index)
            {
                // The index is passed on as given, so any value the COM collection accepts will
                // work. The returned group is wrapped.
                return new YctGcadMenuGroup(menuGroups.Item(index));
            }

            /// <summary>
            /// 枚举器
            /// </summary>
            public System.Collections.IEnumerator GetEnumerator()
            {
                // This enumerator comes from the COM object, so it yields raw objects rather than
                // the wrappers that Item returns.
                return menuGroups.GetEnumerator();
            }

            /// <summary>
            /// 加载菜单文件
            /// </summary>
            /// <param name="MenuFileName">菜单文件名</param>
            /// <param name="BaseMenu">基础菜单</param>
            public GrxCAD.Interop.GcadMenuGroup Load(string MenuFileName, object BaseMenu)
            {
                // The loaded group is wrapped the same way as in Item.
                return new YctGcadMenuGroup(menuGroups.Load(MenuFileName, BaseMenu));
            }

            /// <summary>
            /// 菜单组总数
            /// </summary>
            public int Count => menuGroups.Count;

            /// <summary>
            /// CAD应用程序对象
            /// </summary>
            public GrxCAD.Interop.GcadApplication Application => menuGroups.Application;

            /// <summary>
            /// 父对象
            /// </summary>
            public GrxCAD.Interop.GcadApplication Parent => menuGroups.Parent;

        }
        #endregion

        #region YctGcadMenuBar 菜单栏包装类

        /// <summary>
        /// YctGcadMenuBar - 菜单栏包装类
        /// </summary>
        private partial class YctGcadMenuBar : GrxCAD.Interop.GcadMenuBar
        {
            /// <summary>
            /// Uses the same late-bound pattern as the menu group collection.
            /// </summary>
            private dynamic gcadMenuBar;

            internal YctGcadMenuBar(object gcadMenuBar)
            {
                this.gcadMenuBar = gcadMenuBar;
            }

            /// <summary>
            /// 通过索引获取弹出菜单
            /// </summary>
            public GrxCAD.Interop.GcadPopupMenu Item(object Index)
            {
                // The popup menu returned is wrapped in YctGcadPopupMenu.
                return new YctGcadPopupMenu(gcadMenuBar.Item(Index));
            }

            /// <summary>
            /// 枚举器
            /// </summary>
            public System.Collections.IEnumerator GetEnumerator()
            {
                // Like the menu group collection, this yields raw objects rather than wrappers.
                return gcadMenuBar.GetEnumerator();
            }

            /// <summary>
            /// 菜单项总数
            /// </summary>
            public int Count => gcadMenuBar.Count;

            /// <summary>
            /// CAD应用程序对象
            /// </summary>
            public GrxCAD.Interop.GcadApplication Application => gcadMenuBar.Application;

            /// <summary>
            /// 父对象
            /// </summary>
            public GrxCAD.Interop.GcadApplication Parent => gcadMenuBar.Parent;

        }
        #endregion
    }
}
