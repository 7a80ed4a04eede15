/*
 * Defines the back-conversion for two WPF converters, one single-value and one multi-value. Both
 * throw NotSupportedException, so any binding through them has to stay one-way: TwoWay or
 * OneWayToSource bindings fail as soon as the target pushes a value back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace EvnoTec.ZaldeLix.Windows.BlockStream
{
    public class BlockDisplayItemToInlineConverter : IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culturee)
        {
            throw new NotSupportedException();
        }
    }

    public class NameTooltipConverter : IMultiValueConverter
    {
        public object[] ConvertBack(object value, Type[] targetType, object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
