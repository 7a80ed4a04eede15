/*
 * Wraps an EditorUserInteraction so callers can end it and return focus to the active AutoCAD
 * document window. SwitchToACAD ends the interaction, then activates that window through Win32
 * while the document is locked. Disposing releases the wrapped interaction once.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using System;
using System.Runtime.InteropServices;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Interface;

namespace Welnolia.Tormetro.Operation
{
    internal class UserInteraction : IUserInteraction, IDisposable
    {
        private EditorUserInteraction _acInteraction;

        public UserInteraction(EditorUserInteraction val)
        {
            var acBaseDoc = global::Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            IntPtr hwndHostEditor = GetForegroundWindow();

            _acInteraction = val;
        }


        public void SwitchToACAD()
        {
            // The interaction is ended before focus moves, so the window is activated only after
            // the editor has finished it.
            _acInteraction.End();

            var acBaseDoc = global::Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var ed = acBaseDoc.Editor;
            using (acBaseDoc.LockDocument())
            {
                SetActiveWindow(acBaseDoc.Window.Handle);
            }
        }

        [DllImport("User32.dll", SetLastError = true)]
        static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        #region IDisposable Support
        /// <summary>
        /// Makes a second Dispose call a no-op.
        /// </summary>
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Only an explicit Dispose touches the wrapped object; the finalizer passes false
                // because other managed objects may already have been finalized.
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
