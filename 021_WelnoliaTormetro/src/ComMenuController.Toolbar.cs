/*
 * Adapts a late-bound toolbar object to the typed GrxCAD.Interop toolbar and toolbar-item
 * interfaces by forwarding each member through dynamic dispatch. The toolbar wrapper holds the
 * dynamic object given at construction. Its item-returning calls wrap each result in a new item
 * wrapper, whose properties forward to the item object it holds. Nothing is cached here, so every
 * read or write reaches the underlying object at once, and a wrong member name or argument type
 * shows up only as a runtime exception at the call.
 */
using PRC;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Welnolia.Tormetro.Core;
using Welnolia.Tormetro.Core.ViewModels;
using Welnolia.Tormetro.Core.Wrappers;
using Welnolia.Tormetro.DotNetPart;
using Welnolia.Tormetro.Interfaces;
using Welnolia.Tormetro.Utils;
using static Welnolia.Tormetro.Common;

namespace Welnolia.Tormetro
{
    internal partial class ComMenuController : MenuControllerBase
    {
        /// <summary>
        /// GCAD工具栏项管理器 - 实现GcadToolbarItem COM接口
        /// 用于管理和操作GCAD工具栏中单个按钮项的属性和行为
        /// </summary>
        private partial class YctGcadToolbarItem : GrxCAD.Interop.GcadToolbarItem
        {
            /// <summary>
            /// Get and set both pass straight through, so a read after a write returns whatever the
            /// underlying item then reports.
            /// </summary>
            public string HelpString
            {
                get { return gcadToolbarItem.HelpString; }
                set { gcadToolbarItem.HelpString = value; }
            }

            public string CommandDisplayName
            {
                get { return gcadToolbarItem.CommandDisplayName; }
                set { gcadToolbarItem.CommandDisplayName = value; }
            }
        }


        private partial class YctGcadToolbar : GrxCAD.Interop.GcadToolbar, IEnumerable
        {
            /// <summary>
            /// The object is stored without a check, so a null here fails only later, on the first
            /// forwarded call.
            /// </summary>
            internal YctGcadToolbar(dynamic gcadToolbar)
            {
                this.gcadToolbar = gcadToolbar;
            }

            private dynamic gcadToolbar;

            /// <summary>
            /// 按索引获取工具栏项
            /// 通过索引值访问工具栏中的特定按钮项
            /// </summary>
            /// <param name="Index">工具栏项的索引值（支持字符串或数字索引）</param>
            /// <returns>返回对应索引的工具栏项对象</returns>
            public GrxCAD.Interop.GcadToolbarItem Item(dynamic Index)
            {
                // Index is passed on untouched, so whether a string or a number is accepted is up
                // to the underlying toolbar. Each call builds a new wrapper, so two lookups of the
                // same item give distinct wrapper instances.
                return new YctGcadToolbarItem(gcadToolbar.Item(Index));
            }

            /// <summary>
            /// 获取枚举器支持foreach遍历
            /// 提供标准的.NET集合遍历接口
            /// </summary>
            /// <returns>返回用于遍历工具栏项的枚举器</returns>
            public IEnumerator GetEnumerator()
            {
                // The underlying enumerator is returned as is, so foreach yields the raw items
                // rather than the YctGcadToolbarItem wrappers that Item returns.
                return gcadToolbar.GetEnumerator();
            }

            /// <summary>
            /// 向工具栏添加新的按钮
            /// 创建并配置新的工具栏按钮项
            /// </summary>
            /// <param name="Index">按钮在工具栏中的位置索引</param>
            /// <param name="Name">按钮的名称标识</param>
            /// <param name="HelpString">按钮的帮助文本说明</param>
            /// <param name="Macro">按钮执行的宏命令或脚本</param>
            /// <param name="FlyoutButton">是否为弹出按钮类型</param>
            /// <returns>返回新创建的工具栏项</returns>
            public GrxCAD.Interop.GcadToolbarItem AddToolbarButton(dynamic Index, string Name, string HelpString, string Macro, dynamic FlyoutButton)
            {
                // FlyoutButton stays dynamic so it is forwarded without conversion, and the
                // created item is wrapped the same way as in Item.
                return new YctGcadToolbarItem(gcadToolbar.AddToolbarButton(Index, Name, HelpString, Macro, FlyoutButton));
            }


            /// <summary>
            /// 向工具栏添加分隔符
            /// 在指定位置插入视觉分隔线，用于分组按钮
            /// </summary>
            /// <param name="Index">分隔符在工具栏中的插入位置</param>
            /// <returns>返回新创建的分隔符项</returns>
            public GrxCAD.Interop.GcadToolbarItem AddSeparator(dynamic Index)
            {
                return new YctGcadToolbarItem(gcadToolbar.AddSeparator(Index));
            }

            /// <summary>
            /// 将工具栏停靠到指定位置
            /// 调整工具栏在应用程序界面中的停靠方式
            /// </summary>
            /// <param name="Side">工具栏停靠的目标位置枚举</param>
            public void Dock(GrxCAD.Interop.GcToolbarDockStatus Side)
            {
                gcadToolbar.Dock(Side);
            }

            /// <summary>
            /// 将工具栏设置为浮动状态
            /// 配置工具栏为可移动的浮动窗口
            /// </summary>
            /// <param name="NumberFloatRows">浮动时显示的按钮行数</param>
            public void Float(int top, int left, int NumberFloatRows)
            {
                // Arguments are forwarded in the same order as this method's parameters: top,
                // left, rows.
                gcadToolbar.Float(top, left, NumberFloatRows);
            }

            /// <summary>
            /// 删除当前工具栏
            /// 从应用程序中永久移除此工具栏
            /// </summary>
            public void Delete()
            {
                // The stored dynamic reference is neither cleared nor marked here, so later calls
                // still go to the same object.
                gcadToolbar.Delete();
            }
        }
    }
}
