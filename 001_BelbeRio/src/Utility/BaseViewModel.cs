/*
 * A base view model that can own a WPF view and drive it as a window. The constructor that takes a
 * view makes this object its DataContext. The show, close and hide helpers act only when that view
 * is a Window. The show helpers attach the window to the host application's main owner before
 * opening it modally. When the view is not a Window they return false, and ShowState returns null.
 */
using System.Windows;
using System.Windows.Interop;
using EvnoTec.ZaldeLix.ApplicationServices;
using GalaSoft.MvvmLight;

namespace BelbeRio.Utility
{
    public class BaseViewModel : NotificationObject
    {
        public FrameworkElement UI { get; set; }

        public BaseViewModel()
        {

        }

        public BaseViewModel(FrameworkElement ui)
        {
            UI = ui;
            UI.DataContext = this;
        }

        public void ShowWindow()
        {
            if (UI is Window window)
            {
                // WindowInteropHelper sets a native owner handle, so a WPF window can be owned by
                // a main window that is not WPF and stays above it.
                var helper = new WindowInteropHelper(window);
                helper.Owner = EvnoTec.ZaldeLix.ApplicationServices.Application.GetMainOwner();
                // ShowDialog blocks until the window closes, and its result is discarded here.
                window.ShowDialog();
            }
        }

        public bool? ShowModalWindow()
        {
            if (UI is Window window)
            {
                var helper = new WindowInteropHelper(window);
                helper.Owner = EvnoTec.ZaldeLix.ApplicationServices.Application.GetMainOwner();
                // Opens the window modally through the host application's own call, parented to
                // its main window handle, and passes back that call's result.
                return EvnoTec.ZaldeLix.ApplicationServices.Core.Application.ShowModalWindow(EvnoTec.ZaldeLix.ApplicationServices.Core.Application.MainWindow.Handle, window);
            }

            return false;
        }

        public bool? ShowDialog(Window child)
        {
            if (UI is Window window)
            {
                child.Owner = window;
                return child.ShowDialog();
            }

            return false;
        }

        /// <summary>
        /// Reads or sets the window's DialogResult. WPF closes a window shown with ShowDialog when
        /// this is set, and throws InvalidOperationException if the window was not shown that way.
        /// </summary>
        public bool? ShowState
        {
            set
            {
                if (UI is Window window)
                {
                    window.DialogResult = value;
                }
            }
            get
            {
                if (UI is Window window)
                {
                    return window.DialogResult;
                }
                return null;
            }
        }
        public bool? ShowDialog()
        {
            if (UI is Window window)
            {
                var helper = new WindowInteropHelper(window);
                helper.Owner = EvnoTec.ZaldeLix.ApplicationServices.Application.GetMainOwner();
                return window.ShowDialog();
            }

            return false;
        }

        public void Close()
        {
            if (UI is Window window)
            {
                window.Close();
            }
        }

        public void Hide()
        {
            if (UI is Window window)
            {
                window.Hide();
            }
        }
    }
}
