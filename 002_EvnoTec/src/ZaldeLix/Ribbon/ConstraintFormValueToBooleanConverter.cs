/*
 * WPF converter that maps a short form value to a bool, where nonzero means set and Invert flips
 * the result. ConvertBack converts nothing: it sends a non-empty Macro to RibbonUtil and returns
 * DataBindings.DoNothing.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using EvnoTec.Internal.Windows;
using EvnoTec.ZaldeLix.Windows.Data;

namespace EvnoTec.ZaldeLix.Ribbon
{
    internal class ConstraintFormValueToBooleanConverter : IValueConverter
    {
        public bool Invert
        {
            get; set;
        }

        public string Macro
        {
            get; set;
        }

        protected virtual bool IsChecked(object value)
        {
            // The unboxing needs an exactly boxed short, so null or a boxed int throws here.
            short formValue = (short)value;
            bool isSet = formValue != 0;
            // For example, 0 gives false, or true when Invert is set.
            return isSet ^ Invert;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return IsChecked(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!string.IsNullOrEmpty(Macro))
            {
                RibbonUtil.SendStringToExecute(Macro, null, RibbonItemHost.Ribbon, true);
            }
            return DataBindings.DoNothing;
        }
    }
}
