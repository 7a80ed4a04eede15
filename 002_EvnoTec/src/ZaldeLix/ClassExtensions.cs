/*
 * Groups small, independent extension helpers for WPF elements, sizes and thicknesses, with no
 * shared state. Some walk the logical tree or read an element's actual and local sizes. Others
 * clamp or sum values, and two assertion hooks exist only in DEBUG builds.
 */
using EvnoTec.Windows.Media;
using EvnoTec.Windows;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Exception = System.Exception;
using Size = System.Windows.Size;

using ExceptionInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo;
namespace EvnoTec.ZaldeLix
{
    internal static class ClassExtensions
    {
        public const string DEBUG = "DEBUG";

        /// <summary>
        /// Because of the Conditional attribute, calls and their argument evaluation are dropped
        /// wherever DEBUG is not defined. The caller attributes fill in the calling line and file
        /// at each call site.
        /// </summary>
        [Conditional(DEBUG)]
        public static void AssertNotNull<T>(
            this T o,
            [CallerLineNumber]int line = 0,
            [CallerFilePath]string path = null) where T : class
        {
        }

        [Conditional(DEBUG)]
        public static void AssertNotEmpty(
            this string o,
            [CallerLineNumber]int line = 0,
            [CallerFilePath]string path = null)
        {
        }

        /// <summary>
        /// Climbs LogicalTreeHelper parents until it reaches a Window. It returns null when obj is
        /// null or no Window is an ancestor in the logical tree.
        /// </summary>
        public static Window GetOwnerWindow(this DependencyObject obj)
        {
            while (obj != null && !(obj is Window))
            {
                obj = LogicalTreeHelper.GetParent(obj);
            }
            return obj as Window;
        }

        /// <summary>
        /// Throws if min exceeds max on either axis. Example: s (500,50) with min (100,100) and max
        /// (400,300) becomes (400,100).
        /// </summary>
        public static Size KeepInRange(this Size s, Size min, Size max)
        {

            if (min.Width > max.Width
                || min.Height > max.Height)
            {
                throw new InvalidOperationException("min should be smaller than max");
            }
            if (s.Width > max.Width) s.Width = max.Width;
            if (s.Width < min.Width) s.Width = min.Width;
            if (s.Height > max.Height) s.Height = max.Height;
            if (s.Height < min.Height) s.Height = min.Height;
            return s;
        }

        /// <summary>
        /// Total horizontal thickness: Left plus Right.
        /// </summary>
        public static double Width(this Thickness thickness)
        {
            return thickness.Left + thickness.Right;
        }

        public static double Height(this Thickness thickness)
        {
            return thickness.Top + thickness.Bottom;
        }

        /// <summary>
        /// Uses the declared Width and Height only when both actual dimensions are 0 and at least
        /// one declared value is non-zero. An unset declared dimension is NaN and is carried into
        /// the result.
        /// </summary>
        public static Size GetSize(this FrameworkElement fe)
        {
            var size = new Size(fe.ActualWidth, fe.ActualHeight);
            if (size.Width == 0d && size.Height == 0d)
            {
                if (fe.Width != 0d || fe.Height != 0d)
                {
                    size = new Size(fe.Width, fe.Height);
                }
            }
            return size;
        }

        /// <summary>
        /// Returns a size only when both Width and Height have local values; if only one is set,
        /// the result is null.
        /// </summary>
        public static Size? GetLocalSize(this FrameworkElement fe)
        {
            var width = fe.ReadLocalValue(FrameworkElement.WidthProperty);
            var height = fe.ReadLocalValue(FrameworkElement.HeightProperty);
            if (width != DependencyProperty.UnsetValue && height != DependencyProperty.UnsetValue)
            {
                return new System.Windows.Size(fe.Width, fe.Height);
            }
            return null;
        }

        /// <summary>
        /// Writes local values, which GetLocalSize then reports.
        /// </summary>
        public static void SetSize(this FrameworkElement w, Size size)
        {
            w.Width = size.Width;
            w.Height = size.Height;
        }
    }
}
