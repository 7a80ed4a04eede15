/*
 * Picks the foreground brush for a calendar day button: red for Saturday and Sunday, dark grey
 * otherwise.
 */
namespace BelbeRio.Utility.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Media;

    public class DateConvertToColor : IValueConverter
    {
        public object Convert(object values, Type targetType, object parameter, CultureInfo culture)
        {
            // The direct casts throw InvalidCastException unless the value is a CalendarDayButton
            // whose DataContext is a DateTime.
            CalendarDayButton button = (CalendarDayButton)values;
            DateTime dataContext = (DateTime)button.DataContext;
            // Hover, selection or blackout overrides the weekend colour, so a selected Saturday is
            // drawn grey.
            if ((!button.IsMouseOver && !button.IsSelected) && !button.IsBlackedOut)
            {
                if ((dataContext.DayOfWeek == DayOfWeek.Saturday) || (dataContext.DayOfWeek == DayOfWeek.Sunday))
                {
                    return new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0x2f, 0x2f));
                }
            }
            return new SolidColorBrush(Color.FromArgb(0xff, 0x33, 0x33, 0x33));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
