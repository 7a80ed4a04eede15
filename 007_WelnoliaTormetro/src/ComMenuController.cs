/*
 * Installs a custom pull-down menu in the host CAD application's COM menu bar, or shows it again
 * if it already exists. Init first checks the menu bar through showInMenu. If the menu is not
 * there, Init searches every menu group for a popup with the resource name, builds one in the
 * first group when none is found, ensures it has the arbitrary-insert item and appends it to the
 * bar. COM references are released either by the ComObject wrapper's using blocks or explicitly in
 * Init's finally block. Failures are logged and uploaded rather than thrown.
 */
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Login;
using Welnolia.Tormetro.Views;
using System;
using EvnoTec.ZaldeLix.ApplicationServices;

namespace Welnolia.Tormetro
{
    class ComMenuController : MenuControllerBase
    {
        #region Public

        /// <summary>
        /// Init can be called repeatedly without creating duplicates, because a menu that already
        /// exists on the bar or in a group is found and reused rather than built again.
        /// </summary>
        internal void Init()
        {
            // These are declared outside the try so that finally can release whichever references
            // were obtained before an early return or exception.
            ZWCAD.CyvovelMenuBar menuBar = null;
            ZWCAD.CyvovelMenuGroups menuGroups = null;
            ZWCAD.CyvovelPopupMenu yctMenu = null;
            try
            {
                menuBar = Application.MenuBar as ZWCAD.CyvovelMenuBar;
                // 命令行模式等情况下可能获取为空
                if (menuBar == null)
                {
                    // Early returns still pass through finally, which releases only the references
                    // that are non-null.
                    CyvovelHelper.WriteInfoMessage("{0}COM菜单加载失败", Views.Properties.Resources.main_menu_name);
                    return;
                }

                // 查找名称
                if (showInMenu(menuBar, Views.Properties.Resources.main_menu_name))
                {
                    // The menu is already in the bar, and showInMenu has already added any missing
                    // item and made it visible, so there is nothing left to build.
                    return;
                }

                // 查找 菜单组, 添加到第一个组

                menuGroups = Application.MenuGroups as ZWCAD.CyvovelMenuGroups;
                if (menuGroups == null)
                {
                    CyvovelHelper.WriteInfoMessage("{0}COM菜单加载失败", Views.Properties.Resources.main_menu_name);
                    return;
                }
                // At least one group is required, because a new menu is always added to the group
                // at index 0.
                if (menuGroups.Count == 0)
                {
                    CyvovelHelper.WriteInfoMessage("{0}COM菜单加载失败-MenuGroups无资源", Views.Properties.Resources.main_menu_name);
                    return;
                }
                //第一个菜单组的名称是 ACAD， 第二个菜单组名称保持与第一个菜单组名称一致。
                yctMenu = getMainMenuTab(menuGroups);
                if (yctMenu == null)
                {
                    // A newly built menu goes into the first group, and that group is fetched
                    // again for the log line.
                    yctMenu = createMainMenuTab(menuGroups.Item(0));
                    Logger.Default.Info("添加到菜单资源组：" + menuGroups.Item(0).Name);
                }
                else
                {
                    Logger.Default.Info("菜单资源已存在：" + yctMenu.Name);
                }

                // This runs for both found and newly built menus; a freshly built menu already
                // contains the arbitrary-insert item, so the call returns without adding anything.
                EnsureArbitraryMenu(yctMenu);
                // Position Count + 1 places the menu after every entry already on the bar.
                yctMenu.InsertInMenuBar(menuBar.Count + 1);
                Logger.Default.Info("显示菜单：" + yctMenu.Name);

            }
            catch (Exception ex)
            {
                Logger.Default.Error("COM菜单初始化失败", ex);
                // Errors stop here: they are logged and sent as analytics, so Init itself does not
                // throw for failures inside the try.
                new ExceptionAnalyticsItem(ex, "COM菜单初始化", true).UploadAsync();
            }
            finally
            {
                // Each reference is released only if it was obtained, and the variables are then
                // cleared so that nothing touches a released object.
                if (yctMenu != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(yctMenu);
                if (menuGroups != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(menuGroups);
                if (menuBar != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(menuBar);


                menuBar = null;
                menuGroups = null;
                yctMenu = null;
            }

        }


        #endregion


        #region Private


        /// <summary>
        /// Each group wrapper is released once its search finishes; a popup returned from the inner
        /// overload is a separate reference and remains usable.
        /// </summary>
        private ZWCAD.CyvovelPopupMenu getMainMenuTab(ZWCAD.CyvovelMenuGroups acadMenuGroups)
        {
            for (int i = 0; i < acadMenuGroups.Count; i++)
            {
                using (ComObject<ZWCAD.CyvovelMenuGroup> yctTab = new ComObject<ZWCAD.CyvovelMenuGroup>(acadMenuGroups.Item(i)))
                {
                    var yctMenu = getMainMenuTab(yctTab.Value);
                    if (yctMenu != null)
                    {
                        return yctMenu;
                    }
                }

            }

            return null;
        }

        /// <summary>
        /// Popups that do not match are released at once; the matching one is returned unreleased
        /// and becomes the caller's to release. The name comparison here is case-sensitive, unlike
        /// the case-insensitive match in showInMenu.
        /// </summary>
        private ZWCAD.CyvovelPopupMenu getMainMenuTab(ZWCAD.CyvovelMenuGroup acadMenuGroup)
        {
            for (int i = 0; i < acadMenuGroup.Menus.Count; i++)
            {
                ZWCAD.CyvovelPopupMenu menu = acadMenuGroup.Menus.Item(i);
                if (menu.Name == Views.Properties.Resources.main_menu_name)
                {
                    return menu;
                }

                System.Runtime.InteropServices.Marshal.ReleaseComObject(menu);
                menu = null;

            }

            return null;


        }

        //acadMenuGroup  第一个菜单组的名称是 ACAD， 第二个菜单组名称保持与第一个菜单组名称一致。
        private ZWCAD.CyvovelPopupMenu createMainMenuTab(ZWCAD.CyvovelMenuGroup acadMenuGroup)
        {
            // Every item is added at Count + 1, so each lands after the one before it, in the
            // order written below.
            ZWCAD.CyvovelPopupMenu yctTab = acadMenuGroup.Menus.Add(Views.Properties.Resources.main_menu_name);

            safeAddMenuItem(yctTab, yctTab.Count + 1, Views.Properties.Resources.insert_frame, CommandNames.GetCommandExecScript("YCT_CRTF"));
            safeAddMenuItem(yctTab, yctTab.Count + 1, Views.Properties.Resources.smart_insert_frame, CommandNames.GetCommandExecScript("YCT_ZNST"));
            safeAddMenuItem(yctTab, yctTab.Count + 1, Views.Properties.Resources.arbitrary_insert_frame, CommandNames.GetCommandExecScript("YCT_RYST"));
            safeAddMenuItem(yctTab, yctTab.Count + 1, Views.Properties.Resources.set_frame_name, CommandNames.GetCommandExecScript("YCT_SZTMTH"));
            safeAddMenuItem(yctTab, yctTab.Count + 1, Views.Properties.Resources.split, CommandNames.GetCommandExecScript("YCT_TZCF"));

            safeAddMenuItem(yctTab, yctTab.Count + 1, Views.Properties.Resources.batch_print, CommandNames.GetCommandExecScript("YCT_PLDY"));
            safeAddMenuItem(yctTab, yctTab.Count + 1, Views.Properties.Resources.select_print, CommandNames.GetCommandExecScript("YCT_XZDY"));
            safeAddMenuItem(yctTab, yctTab.Count + 1, Views.Properties.Resources.mutil_file_batch_print, CommandNames.GetCommandExecScript("YCT_DWJDY"));
            safeAddMenuItem(yctTab, yctTab.Count + 1, Views.Properties.Resources.print_setting, CommandNames.GetCommandExecScript("YCT_DYSZ"));

            // The separator divides the frame and print commands from the tutorial, group and
            // share entries that follow.
            safeAddSeparator(yctTab, yctTab.Count + 1);
            safeAddMenuItem(yctTab, yctTab.Count + 1, Views.Properties.Resources.shiyongjiaochneg, CommandNames.GetCommandExecScript("YCT_SYJC"));
            safeAddMenuItem(yctTab, yctTab.Count + 1, Views.Properties.Resources.jiaruqqqun, CommandNames.GetCommandExecScript("YCT_JRQQQ"));
            safeAddMenuItem(yctTab, yctTab.Count + 1, Views.Properties.Resources.share, CommandNames.GetCommandExecScript("YCT_FXYCT"));
            return yctTab;
        }


        /// <summary>
        /// The returned item is wrapped only so its COM reference is released immediately; nothing
        /// else uses it.
        /// </summary>
        private void safeAddMenuItem(ZWCAD.CyvovelPopupMenu mainMenuTab, int index, string label, string macro)
        {
            using (new ComObject<ZWCAD.CyvovelPopupMenuItem>(mainMenuTab.AddMenuItem(index, label, macro)))
            {
                Logger.Default.Info("添加菜单项:" + label);
            }
        }

        /// <summary>
        /// Scans the items by macro, ignoring case, and returns as soon as the arbitrary-insert
        /// macro is found. Otherwise it adds that item at the index of the last smart-insert item,
        /// or at Count if there is none. For example, with smart-insert at index 1 and no arbitrary
        /// item, the new item is added with index 1.
        /// </summary>
        private void EnsureArbitraryMenu(ZWCAD.CyvovelPopupMenu menu)
        {
            var macro = CommandNames.GetCommandExecScript("YCT_RYST"); // 任意插入图框
            var macroSI = CommandNames.GetCommandExecScript("YCT_ZNST"); // 智能插入图框
            // This default is used when no smart-insert item exists.
            int arbitraryIndex = menu.Count;

            for (int i = 0; i < menu.Count; i++)
            {
                using (ComObject<ZWCAD.CyvovelPopupMenuItem> menuItem = new ComObject<ZWCAD.CyvovelPopupMenuItem>(menu.Item(i)))
                {
                    string mc = menuItem.Value.Macro;
                    if (string.Equals(mc, macro, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                    else if (string.Equals(mc, macroSI, StringComparison.OrdinalIgnoreCase))
                    {
                        // Later matches overwrite earlier ones, so the last smart-insert item
                        // wins.
                        arbitraryIndex = i;
                    }
                }
            }

            safeAddMenuItem(menu, arbitraryIndex, Views.Properties.Resources.arbitrary_insert_frame, macro);
        }

        private void safeAddSeparator(ZWCAD.CyvovelPopupMenu mainMenuTab, int index)
        {
            using (new ComObject<ZWCAD.CyvovelPopupMenuItem>(mainMenuTab.AddSeparator(index)))
            {
                Logger.Default.Info("添加菜单分隔符");
            }
        }

        /// <summary>
        /// 如果菜单栏已经包含了命令ID，则显示
        /// </summary>
        /// <param name="menuBar"></param>
        /// <param name="menuName"></param>
        /// <returns></returns>
        private bool showInMenu(ZWCAD.CyvovelMenuBar menuBar, string menuName)
        {
            // A null name cannot match any entry.
            if (menuName == null)
            {
                return false;
            }

            for (int i = 0; i < menuBar.Count; i++)
            {
                // The wrapper releases each bar popup after it has been checked, including the
                // matching one once its handling below is done.
                using (ComObject<ZWCAD.CyvovelPopupMenu> menuItem = new ComObject<ZWCAD.CyvovelPopupMenu>(menuBar.Item(i)))
                {
                    if (menuName.Equals(menuItem.Value.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // A menu found on the bar also receives the arbitrary-insert item if it
                        // lacks one.
                        EnsureArbitraryMenu(menuItem.Value);
                        if (!menuItem.Value.OnMenuBar)
                        {
                            // A listed but hidden menu is shown again at its own position i.
                            menuItem.Value.InsertInMenuBar(i);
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

        #endregion

    }

    // COM对象的释放
    public sealed class ComObject<T> : IDisposable where T : class
    {
        /// <summary>
        /// Set on the first Dispose, so later calls return without releasing the same reference
        /// twice.
        /// </summary>
        private bool _disabled;
        public T Value { get; private set; }
        public ComObject(T comObject)
        {
            Value = comObject;
        }
        public void Dispose()
        {
            if (_disabled)
            {
                return;
            }
            _disabled = true;

            System.Runtime.InteropServices.Marshal.ReleaseComObject(Value);
            // Cleared after release so the wrapper no longer exposes a dead reference.
            Value = default(T);
        }
    }
}
