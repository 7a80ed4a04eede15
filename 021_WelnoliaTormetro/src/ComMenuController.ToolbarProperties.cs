/*
 * Exposes toolbar properties by forwarding each getter and setter straight to the wrapped
 * gcadToolbar field, so every read and write reaches that object directly.
 */
using GrxCAD.Interop;
using System.Collections;

namespace Welnolia.Tormetro
{
    internal partial class ComMenuController : MenuControllerBase
    {
        /// <summary>
        /// 继承自GcadToolbar的封装类
        /// </summary>
        private partial class YctGcadToolbar : GcadToolbar, IGcadToolbar, IEnumerable
        {
            /// <summary>
            /// 获取工具栏中的Item总个数
            /// </summary>
            public int Count => gcadToolbar.Count;

            public GcadApplication Application => gcadToolbar.Application;

            public object Parent => gcadToolbar.Parent;

            public string Name { get => gcadToolbar.Name; set => gcadToolbar.Name = value; }

            public bool Visible { get => gcadToolbar.Visible; set => gcadToolbar.Visible = value; }

            /// <summary>
            /// DockStatus, LargeButtons, Width and Height have getters only, so they can only be
            /// read through this wrapper.
            /// </summary>
            public GcToolbarDockStatus DockStatus => gcadToolbar.DockStatus;

            public bool LargeButtons => gcadToolbar.LargeButtons;

            public int left { get => gcadToolbar.left; set => gcadToolbar.left = value; }

            public int top { get => gcadToolbar.top; set => gcadToolbar.top = value; }

            public int Width => gcadToolbar.Width;

            public int Height => gcadToolbar.Height;

            /// <summary>
            /// The assigned value goes straight to the wrapped toolbar; this class does no range
            /// check first.
            /// </summary>
            public int FloatingRows { get => gcadToolbar.FloatingRows; set => gcadToolbar.FloatingRows = value; }
        }
    }
}
