/*
 * Adapts a late-bound menu group object to the GcadMenuGroup interface by forwarding each member
 * through a dynamic reference that is resolved at run time. Collection members wrap their results
 * in the matching adapter types, so callers keep working through the interfaces rather than the
 * raw object.
 */
using GrxCAD.ApplicationServices;
using GrxCAD.EditorInput;
using GrxCAD.Interop;
using GrxCAD.Interop.Common;
using GrxCAD.Runtime;
using System;
using System.Xml.Serialization;
using Application = GrxCAD.ApplicationServices.Application;

namespace Welnolia.Tormetro
{
    /// <summary>
    /// 功能管理
    /// </summary>
    partial class ComMenuController : MenuControllerBase
    {
        /// <summary>
        /// 工具栏，覆盖菜单为工具栏为菜单
        /// </summary>
        partial class YctGcadToolbars : GrxCAD.Interop.GcadToolbars
        {
            /// <summary>
            /// Reads and writes go straight to the wrapped toolbars collection, and nothing is
            /// cached here.
            /// </summary>
            public bool LargeButtons { get => gcadToolbars.LargeButtons; set => gcadToolbars.LargeButtons = value; }
        }
        /// <summary>
        /// 工具栏组，覆盖菜单栏为工具栏
        /// </summary>
        partial class YctGcadMenuGroup : GrxCAD.Interop.GcadMenuGroup
        {
            /// <summary>
            /// Held as dynamic so member calls bind at run time, and a member the object lacks
            /// fails only when it is called.
            /// </summary>
            private dynamic menuGroup;

            internal YctGcadMenuGroup(object menuGroup)
            {
                this.menuGroup = menuGroup;
            }

            public void Unload()
            {
                this.menuGroup.Unload();
            }
            public void Save(GrxCAD.Interop.GcMenuFileType MenuFileType)
            {
                this.menuGroup.Save(MenuFileType);
            }
            public void SaveAs(string MenuFileName, GrxCAD.Interop.GcMenuFileType MenuFileType)
            {
                this.menuGroup.SaveAs(MenuFileName, MenuFileType);
            }

            public GrxCAD.Interop.GcadApplication Application => this.menuGroup.Application;

            /// <summary>
            /// Each access builds a new wrapper around the current parent, so two reads give
            /// distinct objects.
            /// </summary>
            public GrxCAD.Interop.GcadMenuGroups Parent => new YctGcadMenuGroups(this.menuGroup.Parent);

            public string Name => this.menuGroup.Name;

            public GrxCAD.Interop.GcMenuGroupType Type => this.menuGroup.Type;

            public string MenuFileName => this.menuGroup.MenuFileName;

            public GrxCAD.Interop.GcadPopupMenus Menus => new YctGcadPopupMenus(this.menuGroup.Menus);

            public GrxCAD.Interop.GcadToolbars Toolbars => new YctGcadToolbars(this.menuGroup.Toolbars);
        }
    }

}
