/*
 * Wraps an EditorUserInteraction so control can return to the CAD drawing window. SwitchToACAD
 * ends the wrapped interaction, then, while holding a lock on the active document, activates that
 * document's window. Dispose releases the wrapped interaction at most once.
 */
using System;
using GrxCAD.ApplicationServices;
using GrxCAD.Colors;
using GrxCAD.DatabaseServices;
using GrxCAD.EditorInput;
using GrxCAD.Geometry;
using GrxCAD.Windows;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Interface;

namespace Welnolia.Tormetro.Operation
{
    class UserInteraction : IUserInteraction, IDisposable
    {
        private EditorUserInteraction _acInteraction;

        /// <summary>
        /// Takes ownership of the interaction, since Dispose(true) disposes it.
        /// </summary>
        public UserInteraction(EditorUserInteraction val)
        {
            var _doc = Application.DocumentManager.MdiActiveDocument; //获取当前文档

            IntPtr _actWnd = GetForegroundWindow();
            _acInteraction = val;
        }

        public void SwitchToACAD()
        {
            // The interaction is ended before the window is activated; with no active document,
            // the next lines throw.
            _acInteraction.End();
            var _doc = Application.DocumentManager.MdiActiveDocument; //获取当前文档
            var _ed = _doc.Editor; //获取当前编辑器 
            using (_doc.LockDocument())
            {
                SetActiveWindow(_doc.Window.Handle);
            }
        }

        //实现将CAD主窗口置顶
        [System.Runtime.InteropServices.DllImport("User32.dll", SetLastError = true)]
        private static extern IntPtr SetActiveWindow(IntPtr hWnd);

        //获取当前窗口句柄
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();


        #region IDisposable Support
        /// <summary>
        /// Set after the first call, so later calls do nothing.
        /// </summary>
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The finalizer passes false, so the managed interaction is only disposed by an
                // explicit Dispose call.
                if (disposing)
                {
                    _acInteraction.Dispose();
                }

                disposedValue = true;
            }
        }

        ~UserInteraction()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
