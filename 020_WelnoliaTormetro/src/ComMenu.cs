/*
 * Builds and maintains the plugin's classic pull-down menu through AutoCAD's COM menu API. Init
 * first looks for a menu-bar entry whose name matches the main menu resource. If it finds one, it
 * makes sure the arbitrary-insert item exists and stops. Otherwise it searches every menu group
 * for a popup of that name, creates and fills one in the first group when none exists, ensures the
 * arbitrary-insert item and appends the popup to the menu bar. COM references taken along the way
 * are released either through the ComObject wrapper's Dispose or in Init's finally block.
 */
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.AutoCAD.ApplicationServices;
using System;
using System.Linq;
using Welnolia.Tormetro.Core.Common;
using Autodesk.AutoCAD.Internal;
using Welnolia.Tormetro.Core.Analytics;
using System.Runtime.InteropServices;

namespace Welnolia.Tormetro
{
    internal class ComMenuController : MenuControllerBase
    {
        /// <summary>
        /// Can be called repeatedly. When the menu is already on the bar, showInMenu handles it and
        /// Init returns before touching the menu groups.
        /// </summary>
        internal void Init()
        {
            AcadMenuBar menuBar = null;
            AcadMenuGroups menuGroups = null;
            AcadPopupMenu mainMenuTab = null;
            try
            {
                menuBar = Application.MenuBar as AcadMenuBar;
                if (menuBar == null)
                {
                    ACadHelper.WriteInfoMessage("{0}COM菜单加载失败", Views.Properties.Resources.main_menu_name);
                    return;
                }
                // Returns early when the menu is already on the bar. By then showInMenu has
                // re-inserted it if needed and added any missing arbitrary-insert item.
                if(showInMenu(menuBar, Views.Properties.Resources.main_menu_name)) return;//判断菜单是否已经在菜单栏
                menuGroups = Application.MenuGroups as AcadMenuGroups;
                if (menuGroups == null)
                {
                    ACadHelper.WriteInfoMessage("{0}COM菜单加载失败", Views.Properties.Resources.main_menu_name);
                    return;
                }
                // An empty collection leaves no group to search or to create the menu in, because
                // creation uses the group at index 0.
                if (menuGroups.Count < 1)
                {
                    ACadHelper.WriteInfoMessage("{0}COM菜单加载失败-MenuGroups无资源", Views.Properties.Resources.main_menu_name);
                    return;
                }
                // getMainMenuTab returns an unreleased reference; this method owns it and releases
                // it in finally.
                mainMenuTab = getMainMenuTab(menuGroups);
                if (mainMenuTab == null)
                {
                    // A new popup is created only in the first menu group.
                    mainMenuTab = createMainMenuTab(menuGroups.Item(0));
                    Logger.Default.Info("添加到菜单资源组：" + menuGroups.Item(0).Name);
                }
                else
                {
                    Logger.Default.Info("菜单资源已存在：" + mainMenuTab.Name);
                }
                // Runs for both a found and a created popup, so an existing popup that lacks the
                // arbitrary-insert item gains it. A just-created popup already has the item, so
                // nothing is added.
                EnsureArbitraryMenu(mainMenuTab);
                // Count + 1 is one past the last position, so the popup goes at the end of the
                // menu bar.
                mainMenuTab.InsertInMenuBar(menuBar.Count + 1);
                Logger.Default.Info("显示菜单：" + mainMenuTab.Name);

            } 
            catch(System.Exception ex)
            {
                // Errors are logged and reported but not rethrown, so a menu failure does not
                // propagate to the caller.
                Logger.Default.Error("COM菜单初始化失败", ex);
                new ExceptionAnalyticsItem(ex, "COM菜单初始化", true).UploadAsync();
            }
            finally
            {
                // Releases in reverse order of acquisition; each reference is released only if it
                // was obtained before the exit or failure.
                if(mainMenuTab!=null) Marshal.ReleaseComObject(mainMenuTab);
                if(menuGroups!=null) Marshal.ReleaseComObject(menuGroups);
                if(menuBar!=null) Marshal.ReleaseComObject(menuBar);
                menuBar = null;
                menuGroups = null;
                mainMenuTab = null;
            }
        }
        /// <summary>
        /// Searches groups in index order and returns the first popup named like the main menu, or
        /// null. Each group wrapper is released when its using block exits, including on the early
        /// return. The returned popup is not wrapped and belongs to the caller.
        /// </summary>
        private AcadPopupMenu getMainMenuTab(AcadMenuGroups acadMenuGroups)
        {
            for (int i = 0; i < acadMenuGroups.Count; i++)
            {
                using (ComObject<AcadMenuGroup> comMenuGroup = new ComObject<AcadMenuGroup>(acadMenuGroups.Item(i)))
                {
                    var result = getMainMenuTab(comMenuGroup.Value);
                    if (result != null) return result;
                }
            }
            return null;
        }
        /// <summary>
        /// The name comparison here is exact and case-sensitive, unlike the case-insensitive match
        /// in showInMenu.
        /// </summary>
        private AcadPopupMenu getMainMenuTab(AcadMenuGroup acadMenuGroup)
        {
            for (int i = 0; i < acadMenuGroup.Menus.Count; i++)
            {
                AcadPopupMenu menu = acadMenuGroup.Menus.Item(i);
                if (menu.Name == Views.Properties.Resources.main_menu_name)
                {
                    return menu;
                }
                // Non-matching popups are released at once, so only the matching popup leaves the
                // loop unreleased.
                Marshal.ReleaseComObject(menu);menu=null;
            }
            return null;
        }
        /// <summary>
        /// Appends entries in a fixed order: nine command items, a separator, then three more
        /// items. Each call passes Count + 1, one past the current last position, so each entry
        /// lands at the end.
        /// </summary>
        private AcadPopupMenu createMainMenuTab(AcadMenuGroup acadMenuGroup)
        {
            var mainMenuTab = acadMenuGroup.Menus.Add(Views.Properties.Resources.main_menu_name);
            safeAddMenuItem(mainMenuTab, mainMenuTab.Count + 1, Views.Properties.Resources.insert_frame, Views.CommandNames.GetCommandExecScript("YCT_CRTF"));
            safeAddMenuItem(mainMenuTab, mainMenuTab.Count + 1, Views.Properties.Resources.smart_insert_frame, Views.CommandNames.GetCommandExecScript("YCT_ZNST"));
            safeAddMenuItem(mainMenuTab, mainMenuTab.Count + 1, Views.Properties.Resources.arbitrary_insert_frame, Views.CommandNames.GetCommandExecScript("YCT_RYST"));
            safeAddMenuItem(mainMenuTab, mainMenuTab.Count + 1, Views.Properties.Resources.set_frame_name, Views.CommandNames.GetCommandExecScript("YCT_SZTMTH"));
            safeAddMenuItem(mainMenuTab, mainMenuTab.Count + 1, Views.Properties.Resources.split, Views.CommandNames.GetCommandExecScript("YCT_TZCF"));
            safeAddMenuItem(mainMenuTab, mainMenuTab.Count + 1, Views.Properties.Resources.batch_print , Views.CommandNames.GetCommandExecScript("YCT_PLDY"));
            safeAddMenuItem(mainMenuTab, mainMenuTab.Count + 1, Views.Properties.Resources.select_print , Views.CommandNames.GetCommandExecScript("YCT_XZDY"));
            safeAddMenuItem(mainMenuTab, mainMenuTab.Count + 1, Views.Properties.Resources.mutil_file_batch_print , Views.CommandNames.GetCommandExecScript("YCT_DWJDY"));
            safeAddMenuItem(mainMenuTab, mainMenuTab.Count + 1, Views.Properties.Resources.print_setting , Views.CommandNames.GetCommandExecScript("YCT_DYSZ"));
            safeAddSeparator(mainMenuTab, mainMenuTab.Count + 1);
            safeAddMenuItem(mainMenuTab, mainMenuTab.Count + 1, Views.Properties.Resources.shiyongjiaochneg , Views.CommandNames.GetCommandExecScript("YCT_SYJC"));
            safeAddMenuItem(mainMenuTab, mainMenuTab.Count + 1, Views.Properties.Resources.jiaruqqqun , Views.CommandNames.GetCommandExecScript("YCT_JRQQQ"));
            safeAddMenuItem(mainMenuTab, mainMenuTab.Count + 1, Views.Properties.Resources.share, Views.CommandNames.GetCommandExecScript("YCT_FXYCT"));
            return mainMenuTab;
        }
        /// <summary>
        /// Wraps the returned menu item only so its COM reference is released right away; the item
        /// itself stays in the menu.
        /// </summary>
        private void safeAddMenuItem(AcadPopupMenu mainMenuTab,int index,string label,string macro)
        {
            using (ComObject<AcadPopupMenuItem> comItem = new ComObject<AcadPopupMenuItem>(mainMenuTab.AddMenuItem(index,label,macro)))
            {
                Logger.Default.Info("添加菜单项:" + label);
            }
        }
        /// <summary>
        /// Adds the arbitrary-insert item unless some item already carries its macro, compared
        /// case-insensitively. The insert position defaults to the end and moves to just after the
        /// last smart-insert item found. For example, with insert, smart insert and set name at
        /// indexes 0 to 2, insertIndex becomes 2, which places the new item right after smart
        /// insert.
        /// </summary>
        private void EnsureArbitraryMenu(AcadPopupMenu menu)
        {
            string arbitraryMacro = Views.CommandNames.GetCommandExecScript("YCT_RYST");
            string smartInsertMacro = Views.CommandNames.GetCommandExecScript("YCT_ZNST");
            int insertIndex = menu.Count;
            for (int i = 0; i < menu.Count; i++)
            {
                using (ComObject<AcadPopupMenuItem> item = new ComObject<AcadPopupMenuItem>(menu.Item(i)))
                {
                    string macro = item.Value.Macro;
                    // Once the macro is present, further calls leave the menu unchanged.
                    if (string.Equals(macro, arbitraryMacro, StringComparison.OrdinalIgnoreCase)) return;
                    if (string.Equals(macro, smartInsertMacro, StringComparison.OrdinalIgnoreCase)) insertIndex = i + 1;
                }
            }
            safeAddMenuItem(menu, insertIndex, Views.Properties.Resources.arbitrary_insert_frame, arbitraryMacro);
        }
        private void safeAddSeparator(AcadPopupMenu mainMenuTab, int index)
        {
            using (ComObject<AcadPopupMenuItem> comItem = new ComObject<AcadPopupMenuItem>(mainMenuTab.AddSeparator(index)))
            {
                Logger.Default.Info("添加菜单分隔符");
            }
        }
        /// <summary>
        /// Looks up the menu bar by name, case-insensitively. On a match it ensures the
        /// arbitrary-insert item, reinserts the popup at the same index if it reports not being on
        /// the menu bar, and returns true. A null name or no match returns false.
        /// </summary>
        private bool showInMenu(AcadMenuBar menuBar,string menuName)
        {
            if (menuName == null) return false;
            for (int i = 0; i < menuBar.Count; i++)
            {
                using (ComObject<AcadPopupMenu> comMenu = new ComObject<AcadPopupMenu>(menuBar.Item(i)))
                {
                    if (menuName.Equals(comMenu.Value.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        EnsureArbitraryMenu(comMenu.Value);
                        if (!comMenu.Value.OnMenuBar)
                        {
                            comMenu.Value.InsertInMenuBar(i);
                        }  
                        return true;
                    }
                }
            }
            return false;
        }

        internal void Create()
        {
        }
    }

    /// <summary>
    /// 包装COM对象，释放时调用Marshal.ReleaseComObject
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public sealed class ComObject<T> : IDisposable where T:class
    {
        public T Value { get; private set; }
        /// <summary>
        /// Set on the first Dispose, so later calls do not release the object a second time.
        /// </summary>
        private bool _disabled = false;

        public ComObject(T comObject)
        {
            Value = comObject;
        }
        public void Dispose()
        {
            if (_disabled) return;
            _disabled = true;
            // Value becomes null after release, so it must not be used once the wrapper is
            // disposed.
            Marshal.ReleaseComObject(Value);
            Value = null;
        }
    }
}
