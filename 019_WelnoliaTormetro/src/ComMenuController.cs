/*
 * Tries to leave one popup with the product's menu name on the host CAD menu bar, by creating,
 * showing or hiding COM popups and adding the arbitrary-insert-frame item to each popup it settles
 * on. Init first asks hasTormetroMenu whether a bar entry exists, which also removes duplicates
 * from the bar. If there is none, it tries to show an existing popup from one of the menu groups.
 * Only when nothing reached the bar does it build a new popup with the full command list in a
 * group and append it to the bar. Any exception is logged and reported through an analytics item
 * instead of propagating.
 */
using Welnolia.Tormetro.Core.Common;
using System;
using System.Collections.Generic;
using GrxCAD.Interop;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Views;
using System.Runtime.InteropServices;

namespace Welnolia.Tormetro
{
    internal class ComMenuController : MenuControllerBase
    {
        /// <summary>
        /// 初始化COM菜单
        /// </summary>
        internal void Init()
        {
            try
            {
                // Both objects are cast with as, so a host returning another type yields null and
                // takes the early exit below instead of throwing.
                var AddinMgr = GrxCAD.ApplicationServices.Application.MenuGroups as GcadMenuGroups;
                var AddinMenuBar = GrxCAD.ApplicationServices.Application.MenuBar as GcadMenuBar;

                if (AddinMgr == null || AddinMenuBar == null)
                {
                    GcadHelper.WriteInfoMessage("{0}菜单加载失败", Views.Properties.Resources.main_menu_name);
                    return;
                }

                // A true result means a bar entry with the menu name already exists;
                // hasTormetroMenu has by then shown the first such entry and removed the others,
                // so nothing more is needed.
                if (hasTormetroMenu(AddinMenuBar))
                {
                    return;
                }

                // Maps a popup that is off the bar to its index inside its own group's menu
                // collection; that index is reused as the bar position when it is inserted.
                var _PopupMenu = new Dictionary<GcadPopupMenu, int>();

                for (int i = 0; i < AddinMgr.Count; i++)
                {
                    for (int j = 0; j < AddinMgr.Item(i).Menus.Count; j++)
                    {
                        var _PopupMenu_Item = AddinMgr.Item(i).Menus.Item(j);

                        // Only the first popup with the menu name in each group is considered,
                        // since the inner loop breaks after it; if that popup is already on the
                        // bar, Init stops here.
                        if (_PopupMenu_Item.Name == Views.Properties.Resources.main_menu_name)
                        {
                            
                            EnsureArbitraryMenu(_PopupMenu_Item);

                            if (_PopupMenu_Item.OnMenuBar)
                            {
                                return;
                            }

                            _PopupMenu[_PopupMenu_Item]=j;

                            break;
                        }

                    }
                }

                // Only one recorded popup is inserted, the first the dictionary yields, because
                // the loop breaks right after it.
                if (_PopupMenu.Count > 0)
                {
                    foreach (var item in _PopupMenu.Keys)
                    {
                        item.InsertInMenuBar(_PopupMenu[item]);
                        break;
                    }
                }

                bool hasmenu = false;
                for (int i = 0; i < AddinMgr.Count; i++)
                {
                   
                    // Rechecked for each group, so once the earlier insertion or a popup from a
                    // previous group is on the bar, no new popup is built.
                    if (hasTormetroMenu(AddinMenuBar))
                    {
                        return;
                    }

                    // add stays false both when the group has no popup with the menu name and when
                    // it has one that is off the bar; either way a new popup is built in this
                    // group.
                    bool add = false;
                    GcadPopupMenu _item;
                    for (int j = 0; j < AddinMgr.Item(i).Menus.Count; j++)
                    {
                        var _PopupMenu_Item = AddinMgr.Item(i).Menus.Item(j);

                        if (_PopupMenu_Item.Name == Views.Properties.Resources.main_menu_name)
                        {
                            
                            EnsureArbitraryMenu(_PopupMenu_Item);
                            hasmenu = _PopupMenu_Item.OnMenuBar;
                            add = _PopupMenu_Item.OnMenuBar;
                            break;
                        }
                    }

                    if (!add)
                    {
                        Logger.Default.Info("菜单：" + AddinMgr.Item(i).Name);
                        // The new popup gets twelve command items and one separator in the order
                        // written, each macro coming from CommandNames.GetCommandExecScript for
                        // its command name.
                        _item = AddinMgr.Item(i).Menus.Add(Views.Properties.Resources.main_menu_name);

                        _item.AddMenuItem(_item.Count + 1, Views.Properties.Resources.insert_frame, CommandNames.GetCommandExecScript("YCT_CRTF"));
                        _item.AddMenuItem(_item.Count + 1, Views.Properties.Resources.smart_insert_frame, CommandNames.GetCommandExecScript("YCT_ZNST"));
                        _item.AddMenuItem(_item.Count + 1, Views.Properties.Resources.arbitrary_insert_frame, CommandNames.GetCommandExecScript("YCT_RYST"));
                        _item.AddMenuItem(_item.Count + 1, Views.Properties.Resources.set_frame_name, CommandNames.GetCommandExecScript("YCT_SZTMTH"));
                        _item.AddMenuItem(_item.Count + 1, Views.Properties.Resources.split, CommandNames.GetCommandExecScript("YCT_TZCF"));
                        _item.AddMenuItem(_item.Count + 1, Views.Properties.Resources.batch_print, CommandNames.GetCommandExecScript("YCT_PLDY"));
                        _item.AddMenuItem(_item.Count + 1, Views.Properties.Resources.select_print, CommandNames.GetCommandExecScript("YCT_XZDY"));
                        _item.AddMenuItem(_item.Count + 1, Views.Properties.Resources.mutil_file_batch_print, CommandNames.GetCommandExecScript("YCT_DWJDY"));
                        _item.AddMenuItem(_item.Count + 1, Views.Properties.Resources.print_setting, CommandNames.GetCommandExecScript("YCT_DYSZ"));
                        _item.AddSeparator(_item.Count + 1);
                        _item.AddMenuItem(_item.Count + 1, Views.Properties.Resources.shiyongjiaochneg, CommandNames.GetCommandExecScript("YCT_SYJC"));
                        _item.AddMenuItem(_item.Count + 1, Views.Properties.Resources.jiaruqqqun, CommandNames.GetCommandExecScript("YCT_JRQQQ"));
                        _item.AddMenuItem(_item.Count + 1, Views.Properties.Resources.share, CommandNames.GetCommandExecScript("YCT_FXYCT"));

                        // Only the first newly created popup is put on the bar; later groups still
                        // get a hidden copy, which hasTormetroMenu would hide anyway.
                        if (!hasmenu)
                        {
                            Logger.Default.Info("添加到菜单：" + AddinMgr.Item(i).Name);
                            // Appended after the current last bar entry; the break leaves the
                            // group loop, so the remaining groups are not visited.
                            _item.InsertInMenuBar(AddinMenuBar.Count + 1);
                            break;
                        }
                        else
                        {
                            hasmenu = true;
                        }
                    }

                }
           }
            catch (Exception ex)
            {
                // A failure anywhere in the menu work is logged and sent as an exception analytics
                // item; UploadAsync is called without waiting on its result.
                Logger.Default.Error("菜单初始化失败", ex);
                ExceptionAnalyticsItem analyticsItem = new ExceptionAnalyticsItem(ex, "菜单初始化", true);
                analyticsItem.UploadAsync();
            }
        }

        private bool hasTormetroMenu(GcadMenuBar menuBar)
        {

            // Matching entries are gathered before any is changed, so removing one from the bar
            // cannot shift the indexes this scan is still walking.
            List<GcadPopupMenu> items = new List<GcadPopupMenu>();

            for (int i = 0; i < menuBar.Count; i++)
            {
                if (menuBar.Item(i).Name == Views.Properties.Resources.main_menu_name)
                {
                    items.Add(menuBar.Item(i));
                }
            }

            for (int i = 0; i < items.Count; i++)
            {
                // The entry at the lowest bar position is kept and completed with the arbitrary
                // item; every later match is removed from the bar if it is on it.
                if (i == 0)
                {
                    EnsureArbitraryMenu(items[i]);
                    //保留第一个
                    if (!items[i].OnMenuBar)
                    {
                        Logger.Default.Info("显示易出图菜单");
                        // Inserted at menuBar.Count + 1, after the last current entry.
                        items[i].InsertInMenuBar(menuBar.Count + 1);
                    }
                }
                else
                {
                    if (items[i].OnMenuBar)
                    {
                        Logger.Default.Info("隐藏易出图菜单");
                        items[i].RemoveFromMenuBar();
                    }

                }

            }

            // True when at least one entry with the menu name was on the bar when the call began,
            // even if duplicates were just removed.
            return items.Count > 0;

        }

        /// <summary>
        /// 确保菜单中含有任意插入图框菜单项，缺少时在智能插入图框之后（找不到则在末尾）追加
        /// </summary>
        /// <param name="menu">菜单</param>
        private void EnsureArbitraryMenu(GcadPopupMenu menu)
        {
            string newMacro = CommandNames.GetCommandExecScript("YCT_RYST");          // RYST：新
            string beforeMacro = "YCT_ZNST";            // ZNST：老（老菜单中通常没有 RYST）

            // 先扫一遍：若已经有 RYST，就无需处理；同时记下 ZNST 的位置（默认指向末尾）
            int insertIndex = menu.Count; // 0-based 追加位置
            // A single pass both looks for an existing arbitrary-insert item and tracks where the
            // smart-insert item sits; macros are compared after TrimEnd and ignoring case, with a
            // null macro treated as empty.
            for (int i = 0; i < menu.Count; i++)
            {
                var item = menu.Item(i);
                try
                {
                    string _Macro = (item.Macro ?? string.Empty).TrimEnd();

                    if (string.Equals(_Macro, "YCT_RYST", StringComparison.OrdinalIgnoreCase))
                    {
                        return; // 已有 RYST，直接返回
                    }

                    if (string.Equals(_Macro, beforeMacro, StringComparison.OrdinalIgnoreCase))
                    {
                        // When several items match, the last one wins. For example, macros
                        // YCT_CRTF, YCT_ZNST and YCT_SZTMTH at indexes 0 to 2 give insertIndex 2,
                        // so the new item lands between ZNST and SZTMTH. With no match, it stays
                        // at menu.Count and the item goes last.
                        insertIndex = i + 1; // 记下在 ZNST 之后插入
                    }
                }
                finally
                {
                    // Each item wrapper is released right after its macro is read, including on
                    // the early return.
                    if (Marshal.IsComObject(item)) Marshal.ReleaseComObject(item);
                }
            }

            // 在记录到的 insertIndex（若没找到则是末尾）追加一条带新脚本的菜单项
            var added = menu.AddMenuItem(insertIndex, Views.Properties.Resources.arbitrary_insert_frame, newMacro);
            // The returned item is only needed for its side effect, so its wrapper is released at
            // once.
            if (Marshal.IsComObject(added)) Marshal.ReleaseComObject(added);
        }


        /// <summary>
        /// 创建COM菜单
        /// </summary>
        internal void Create()
        {
        }


    }
}
