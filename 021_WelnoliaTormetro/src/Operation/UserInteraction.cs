/*
 * Wraps an EditorUserInteraction so the caller can end the interaction and bring the active
 * document's window forward. The wrapped interaction is released through the standard dispose
 * pattern.
 */
using Gssoft.Gscad.ApplicationServices.Core;
using Gssoft.Gscad.EditorInput;
using System;
using System.Runtime.InteropServices;
using Welnolia.Tormetro.Core.Interface;
using Application = Gssoft.Gscad.ApplicationServices.Core.Application;

namespace Welnolia.Tormetro.Operation
{
	internal class UserInteraction : IUserInteraction, IDisposable
	{
		[DllImport("User32.dll", SetLastError = true)]
		private static extern IntPtr SetActiveWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		private static extern IntPtr GetForegroundWindow();

		private EditorUserInteraction _acInteraction;

		private bool disposedValue;

		public UserInteraction(EditorUserInteraction val)
		{
			_ = Application.DocumentManager.MdiActiveDocument;
			GetForegroundWindow();
			_acInteraction = val;
		}

		/// <summary>
		/// Ends the editor interaction first, then activates the active document's window handle
		/// while holding that document's lock.
		/// </summary>
		public void SwitchToACAD()
		{
			_acInteraction.End();
			Gssoft.Gscad.ApplicationServices.Document mdiActiveDocument = Application.DocumentManager.MdiActiveDocument;
			_ = mdiActiveDocument.Editor;
			using (mdiActiveDocument.LockDocument())
			{
				SetActiveWindow(mdiActiveDocument.Window.Handle);
			}
		}

		/// <summary>
		/// disposedValue makes repeated calls a no-op. The wrapped interaction is disposed only on
		/// the explicit Dispose path, never from the finalizer.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					_acInteraction.Dispose();
				}

				disposedValue = true;
			}
		}

		~UserInteraction()
		{
			Dispose(disposing: false);
		}

		public void Dispose()
		{
			Dispose(disposing: true);
		}
	}
}
