// Stand-in for the host's internal WPF helpers (EvnoTec.ZaldeLix.Internal), called members only.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace EvnoTec.ZaldeLix.Internal
{
    public static class Util
    {
        /// <summary>
        /// Joins binding path parts with dots; a dependency property stands for its name.
        /// </summary>
        public static string DependencyPropertyCombinePath(params object[] path)
        {
            return string.Join(".", path.Select(p => p is DependencyProperty dp ? dp.Name : Convert.ToString(p)));
        }

        /// <summary>
        /// Registers a dependency property (attached when attached is true) of type T on TOwner; the
        /// name is the field name, so a trailing "Property" is dropped.
        /// </summary>
        public static DependencyProperty DependencyPropertyRegister<T, TOwner>(T defaultValue,
            PropertyChangedCallback changed, CoerceValueCallback coerce, ValidateValueCallback validate,
            bool attached, string name)
        {
            if (name.EndsWith("Property", StringComparison.Ordinal))
                name = name.Substring(0, name.Length - "Property".Length);
            var metadata = new FrameworkPropertyMetadata(defaultValue, changed, coerce);
            return attached
                ? DependencyProperty.RegisterAttached(name, typeof(T), typeof(TOwner), metadata, validate)
                : DependencyProperty.Register(name, typeof(T), typeof(TOwner), metadata, validate);
        }

        /// <summary>
        /// The nearest visual ancestor of type T that matches (any when match is null), stopping at stopAt.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject child, Predicate<T> match, DependencyObject stopAt)
            where T : DependencyObject
        {
            var current = child == null ? null : VisualTreeHelper.GetParent(child);
            while (current != null && current != stopAt)
            {
                if (current is T found && (match == null || match(found)))
                    return found;
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }
    }
}
