/*
 * Init tries to leave one pull-down menu named Resources.main_menu_name on the CAD menu bar, and
 * to make sure each such menu it touches has the arbitrary-insert-frame item. It works in three
 * stages: hasTormetroMenu keeps only the first same-named entry already on the bar, then a menu
 * already in a group but off the bar is inserted, then a new menu is built. EnsureArbitraryMenu
 * runs on each menu found by name along the way. The nested Yct classes wrap late-bound COM
 * objects behind the interop interfaces, forwarding each call through dynamic.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gssoft.Gscad.ApplicationServices;
using GrxCAD.Interop;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Views;
using Welnolia.Tormetro.Views.Properties;

namespace Welnolia.Tormetro
{
    internal partial class ComMenuController : MenuControllerBase
    {
        #region 方法

        internal void Init()
        {
            try
            {
                var menuGroups = new YctGcadMenuGroups(Gssoft.Gscad.ApplicationServices.Application.MenuGroups);
                var menuBar = new YctGcadMenuBar(Gssoft.Gscad.ApplicationServices.Application.MenuBar);
                if (menuGroups == null ||menuBar == null)
                {
                    GcadHelper.WriteInfoMessage("{0}菜单加载失败", Resources.main_menu_name);
                    return;
                }
                //先检查菜单栏上是否已经有易出图菜单，如果有则只显示其中一个
                if (hasTormetroMenu(menuBar)) return;
                //检查菜单组中是否已经有易出图菜单，如果已在菜单栏上则直接返回。
                var dic = new Dictionary<GcadPopupMenu, int>();
                // Only the first matching menu in each group is examined, because of the break
                // once it is recorded.
                for (int i = 0; i < menuGroups.Count; i++)
                {
                    for (int j = 0; j < menuGroups.Item(i).Menus.Count; j++)
                    {
                        var menu = menuGroups.Item(i).Menus.Item(j);
                        if (menu.Name == Resources.main_menu_name)
                        {
                            EnsureArbitraryMenu(menu);
                            if (menu.OnMenuBar)
                            {
                                return;
                            }
                            else
                            {
                                // The key is the menu and the value is its index within its group,
                                // and that index is later used as the menu-bar position.
                                dic[menu] = j;
                                break;
                            }
                        }
                    }
                }

                //如果有易出图菜单，则显示其中的一个
                if (dic.Count > 0)
                {
                    // Only one recorded menu is inserted, because of the break, and Dictionary key
                    // order decides which one.
                    foreach (var key in dic.Keys)
                    {
                        key.InsertInMenuBar(dic[key]);
                        break;
                    }
                }

                bool insert2Bar = false;
                //在所有下拉菜单中检查是否已经有易出图的下拉菜单
                for (int i = 0; i < menuGroups.Count; i++)
                {
                    //检查是否有易出图菜单，如果有，则不加载。
                    if (hasTormetroMenu(menuBar)) return;

                    bool added = false;
                    for (int j = 0; j < menuGroups.Item(i).Menus.Count; j++)
                    {
                        var menu = menuGroups.Item(i).Menus.Item(j);
                        if (menu.Name == Resources.main_menu_name)
                        {
                            EnsureArbitraryMenu(menu);
                            // Both flags take the found menu's bar state, so a group holding an
                            // off-bar copy gets a fresh menu built below.
                            insert2Bar = menu.OnMenuBar;
                            added = menu.OnMenuBar;
                            break;
                        }
                    }

                    if (!added)
                    {
                        Logger.Default.Info("菜单：" + menuGroups.Item(i).Name);
                        // Only reached when this group holds no menu of that name or holds one
                        // that is not on the menu bar, so a group can receive a second menu with
                        // the same name; the next call's duplicate sweep in hasTormetroMenu keeps
                        // one of them on the bar.
                        GcadPopupMenu newMenu = menuGroups.Item(i).Menus.Add(Resources.main_menu_name);
                        // Each position is computed from the menu's current count, so the items
                        // land in the order listed. The built menu already contains YCT_RYST, so
                        // EnsureArbitraryMenu is not needed for it.
                        newMenu.AddMenuItem(newMenu.Count + 1, Resources.insert_frame, CommandNames.GetCommandExecScript("YCT_CRTF"));
                        newMenu.AddMenuItem(newMenu.Count + 1, Resources.smart_insert_frame, CommandNames.GetCommandExecScript("YCT_ZNST"));
                        newMenu.AddMenuItem(newMenu.Count + 1, Resources.arbitrary_insert_frame, CommandNames.GetCommandExecScript("YCT_RYST"));
                        newMenu.AddMenuItem(newMenu.Count + 1, Resources.set_frame_name, CommandNames.GetCommandExecScript("YCT_SZTMTH"));
                        newMenu.AddMenuItem(newMenu.Count + 1, Resources.split, CommandNames.GetCommandExecScript("YCT_TZCF"));
                        newMenu.AddMenuItem(newMenu.Count + 1, Resources.batch_print, CommandNames.GetCommandExecScript("YCT_PLDY"));
                        newMenu.AddMenuItem(newMenu.Count + 1, Resources.select_print, CommandNames.GetCommandExecScript("YCT_XZDY"));
                        newMenu.AddMenuItem(newMenu.Count + 1, Resources.mutil_file_batch_print, CommandNames.GetCommandExecScript("YCT_DWJDY"));
                        newMenu.AddMenuItem(newMenu.Count + 1, Resources.print_setting, CommandNames.GetCommandExecScript("YCT_DYSZ"));
                        newMenu.AddSeparator(newMenu.Count + 1);
                        newMenu.AddMenuItem(newMenu.Count + 1, Resources.shiyongjiaochneg, CommandNames.GetCommandExecScript("YCT_SYJC"));
                        newMenu.AddMenuItem(newMenu.Count + 1, Resources.jiaruqqqun, CommandNames.GetCommandExecScript("YCT_JRQQQ"));
                        newMenu.AddMenuItem(newMenu.Count + 1, Resources.share, CommandNames.GetCommandExecScript("YCT_FXYCT"));


                        if (!insert2Bar)
                        {
                            Logger.Default.Info("添加到菜单：" + menuGroups.Item(i).Name);
                            // Appending to the bar ends the loop, so at most one new menu is added
                            // to the bar per call.
                            newMenu.InsertInMenuBar(menuBar.Count + 1);
                            break;
                        }
                        else
                        {
                            insert2Bar = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any COM or resource failure ends initialization here; it is logged and an
                // analytics item is sent asynchronously without awaiting it.
                Logger.Default.Error("菜单初始化失败", e);
                new ExceptionAnalyticsItem(e,"菜单初始化", true).UploadAsync();
            }
        }

        /// <summary>
        /// Returns true when any bar entry has the main menu name. It keeps the first such entry
        /// and removes any further ones from the bar.
        /// </summary>
        private bool hasTormetroMenu(YctGcadMenuBar menuBar)
        {
            // Matches are collected before any removal, so taking entries off the bar does not
            // disturb the index walk over menuBar.
            var menus = new List<GcadPopupMenu>();
            for (int i = 0; i < menuBar.Count; i++)
            {
                if (menuBar.Item(i).Name == Resources.main_menu_name)
                {
                    menus.Add(menuBar.Item(i));
                }
            }
            for (int i = 0; i < menus.Count; i++)
            {
                if (i == 0)
                {
                    EnsureArbitraryMenu(menus[i]);
                    if (!menus[i].OnMenuBar)
                    {
                        Logger.Default.Info("显示易出图菜单");
                        // This re-shows the first match at the end of the bar if it reports not
                        // being on it.
                        menus[i].InsertInMenuBar(menuBar.Count + 1);
                    }
                }
                else
                {
                    if (menus[i].OnMenuBar)
                    {
                        Logger.Default.Info("隐藏易出图菜单");
                        menus[i].RemoveFromMenuBar();
                    }
                }
            }
            return menus.Count > 0;
        }

        /// <summary>
        /// Adds the arbitrary-insert-frame item unless the menu already has an item whose macro,
        /// with trailing whitespace trimmed, equals YCT_RYST ignoring case. The new item goes right
        /// after the last YCT_ZNST item. For example, with five items and ZNST at index 1 it goes
        /// in at index 2; with no ZNST item it goes in at menu.Count.
        /// </summary>
        private void EnsureArbitraryMenu(GcadPopupMenu menu)
        {
            var rystScript = CommandNames.GetCommandExecScript("YCT_RYST");
            var znstName = "YCT_ZNST";
            // The default position is the current item count, which is used when no YCT_ZNST item
            // is found.
            int insertIndex = menu.Count;

            for (int index = 0; index < menu.Count; index++)
            {
                GcadPopupMenuItem item = menu.Item(index);
                try
                {
                    string macro = (item.Macro ?? string.Empty).TrimEnd();
                    if (string.Equals(macro, "YCT_RYST", StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }

                    if (string.Equals(macro, znstName, StringComparison.OrdinalIgnoreCase))
                    {
                        // This is overwritten on each later match, so the last ZNST item wins.
                        insertIndex = index + 1;
                    }
                }
                finally
                {
                    // The finally block releases each item's COM reference even on the early
                    // return, so no runtime wrapper is left holding the item.
                    if (Marshal.IsComObject(item))
                    {
                        Marshal.ReleaseComObject(item);
                    }
                }
            }

            // The new item is not kept, so its reference is released right away.
            GcadPopupMenuItem newItem = menu.AddMenuItem(insertIndex, Resources.arbitrary_insert_frame, rystScript);
            if (Marshal.IsComObject(newItem))
            {
                Marshal.ReleaseComObject(newItem);
            }
        }

        /// <summary>
        /// This method has an empty body; calling it does nothing.
        /// </summary>
        internal void Create()
        {
        }

        #endregion

        /// <summary>
        /// CAD菜单
        /// </summary>
        private class YctGcadPopupMenus : GcadPopupMenus
        {
            /// <summary>
            /// A late-bound COM collection, so every member below is resolved at run time rather
            /// than through the interop interface.
            /// </summary>
            private dynamic gcadPopupMenus;

            internal YctGcadPopupMenus(object gcadPopupMenus)
            {
                this.gcadPopupMenus = gcadPopupMenus;
            }

            public GcadPopupMenu Item(object Index)
            {
                // Wrapping the result lets callers use the GcadPopupMenu interface over the
                // dynamic object.
                return new YctGcadPopupMenu(gcadPopupMenus.Item(Index));
            }

            public System.Collections.IEnumerator GetEnumerator()
            {
                // Unlike Item and Add, this returns the raw COM enumerator, so enumerated elements
                // are not wrapped in YctGcadPopupMenu.
                return gcadPopupMenus.GetEnumerator();
            }

            public GcadPopupMenu Add(string MenuName)
            {
                return new YctGcadPopupMenu(gcadPopupMenus.Add(MenuName));
            }

            public void InsertMenuInMenuBar(string MenuName, object Index)
            {
                gcadPopupMenus.InsertMenuInMenuBar(MenuName, Index);
            }

            public void RemoveMenuFromMenuBar(object Index)
            {
                gcadPopupMenus.RemoveMenuFromMenuBar(Index);
            }

            public int Count { get { return gcadPopupMenus.Count; } }

            public GcadApplication Application { get { return gcadPopupMenus.Application; } }

            /// <summary>
            /// A new wrapper is built on each access, so two reads do not return the same instance.
            /// </summary>
            public GcadMenuGroup Parent { get { return new YctGcadMenuGroup(gcadPopupMenus.Parent); } }
        }

        /// <summary>
        /// CAD工具栏项
        /// </summary>
        private partial class YctGcadToolbarItem : GcadToolbarItem
        {
            /// <summary>
            /// Holds the late-bound toolbar item that this partial wrapper forwards to.
            /// </summary>
            private dynamic gcadToolbarItem;

            internal YctGcadToolbarItem(object gcadToolbarItem)
            {
                this.gcadToolbarItem = gcadToolbarItem;
            }
        }
    }
}
