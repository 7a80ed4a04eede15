/*
 * Wraps an EditorUserInteraction behind IUserInteraction. SwitchToACAD ends that interaction, then
 * activates the active document's window through the Win32 SetActiveWindow call while the document
 * is locked. Disposal follows the standard dispose pattern, and the wrapped interaction is
 * disposed only on an explicit Dispose call.
 */
using System;
using System.Runtime.InteropServices;
using Welnolia.Tormetro.Core.Interface;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.EditorInput;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// 交互操作类
    /// </summary>
    internal class UserInteraction : IUserInteraction, IDisposable
    {
        private EditorUserInteraction _acInteraction;

        /// <summary>
        /// 默认构造函数
        /// </summary>
        /// <param name="val"></param>
        public UserInteraction(EditorUserInteraction val)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;

            // 获取当前聚焦窗体句柄
            IntPtr hCadWnd = GetForegroundWindow();

            // 交互注册
            this._acInteraction = val;
        }

        public void SwitchToACAD()
        {
            // Ends the wrapped interaction before focus moves back to the document window.
            _acInteraction.End();

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            using (doc.LockDocument())
            {
                SetActiveWindow(doc.Window.Handle);
            }
        }

        [DllImport("User32.dll", SetLastError = true, EntryPoint = "SetActiveWindow")]
        static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        private bool disposedValue;

        /// <summary>
        /// disposedValue makes repeated calls no-ops; the finalizer passes false, so the wrapped
        /// object is disposed only through Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this._acInteraction.Dispose();
                }

                disposedValue = true;
            }
        }

        ~UserInteraction()
        {
            this.Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
