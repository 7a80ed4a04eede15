/*
 * Shows a 0..100 number as a rounded percent string such as "42%", and parses an edited percent
 * string back into a double. Null input shows a resource string. Input of the wrong type or out of
 * range throws.
 */
using System.Windows;
using System.Windows.Data;
using System;
using System.Globalization;
using EvnoTec.ZaldeLix.Windows;
using EvnoTec.ZaldeLix.Windows.Data;

namespace EvnoTec.ZaldeLix.Ribbon
{
    /// <summary>
    /// 0-100 to 0%-100% string convert
    /// </summary>
    public class DoubleToPercentageStringConverter : IValueConverter
    {
        public DoubleToPercentageStringConverter() 
		{
            ShowVariesForNull = false;
        }

        /// <summary>
        /// Null shows a resource string; only strings or doubles in 0..100 are accepted, others throw.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return (SupportResourceUtil.GetString("ID_RB4310"));
            }

            if (!(value is string) && !(value is double))
            {
                throw new NotSupportedException();
            }

            double percent = System.Convert.ToDouble(value);
            // The range check applies to the parsed value: 100.4 passes and "-1" throws.
            if (percent < 0 || percent > 100)
            {
                throw new NotSupportedException();
            }

            // Math.Round rounds halves to even: 42.5 shows "42%", 43.5 shows "44%".
            double nRound = System.Math.Round(percent);
            return string.Format("{0}%", nRound);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            // Non-string input returns DoNothing so the source keeps its value.
            if (!(value is string))
            {
                return Binding.DoNothing;
            }

            double doubleValue = 0.0;
            string strValue = value as string;
            // Removes every trailing percent sign: "45%%" becomes "45".
            strValue = strValue.TrimEnd(new char[] { '%' });
            // Parsing uses the current culture. No 0..100 limit applies here, so "150%" yields
            // 150.
            if (double.TryParse(strValue, out doubleValue))
            {
                return doubleValue;
            }

            // Unparsable text is handed back unchanged.
            return value;
        }

        public bool ShowVariesForNull { get; set; }
    }
}
