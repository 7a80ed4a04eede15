/*
 * Resolves the hatch pattern object currently selected from three bound values and splits a chosen
 * pattern back into them. Slot 0 is a flag, slot 1 is the pattern name used when the flag is not
 * 1, and slot 2 is the name used when the flag is 1. Both directions search
 * HatchPatterns.Instance.AllPatternsImp by comparing each entry's ToString with the name.
 * ConvertBack sets the flag and slot to match Convert.
 */
namespace EvnoTec.ZaldeLix.Ribbon
{
    using System;
    using System.Windows.Data;
    using HatchPatterns = EvnoTec.ZaldeLix.Windows.Data.HatchPatterns;

    public class HatchCurrentPatternConverter : System.Windows.Data.IMultiValueConverter
    { // public class HatchCurrentPatternConverter : IMultiValueConverter
        public HatchCurrentPatternConverter()
        { // HatchCurrentPatternConverter()
        } // HatchCurrentPatternConverter()

        public object Convert(object[] values, System.Type targetType,
                                       object parameter,
                                       System.Globalization.CultureInfo culture)
        { // public object Convert (object[] values, System.Type targetType, object parameter,System.Globalization.CultureInfo culture)
            // Any count other than three leaves the target untouched rather than clearing it.
            if (values == null || values.Length != 3)
            {
                return Binding.DoNothing;
            }

            if (values[0] == null)
            {
                return null;
            }

            // Convert.ToInt16 accepts numeric strings as well as numbers. For example, {1, "A",
            // "B"} searches for "B" and {0, "A", "B"} searches for "A".
            string nameHachType = System.Convert.ToInt16(values[0]) == 1 ?
                            values[2] as string : values[1] as string;
            // Returns the first pattern whose text matches exactly, case-sensitive; null if none
            // matches.
            foreach (object pattern in HatchPatterns.Instance.AllPatternsImp)
            {
                if (pattern.ToString() == nameHachType)
                {
                    return pattern;
                }
            }

            return null;
        } // public object Convert (object[] values, System.Type targetType, object parameter,System.Globalization.CultureInfo culture)

        public object[] ConvertBack(object value, System.Type[] targetTypes,
                                        object parameter,
                                        System.Globalization.CultureInfo culture)
        { // public object[] ConvertBack (object value, System.Type[] targetTypes, object parameter,System.Globalization.CultureInfo culture)
            // Starts with all three slots unchanged, so an unknown or null value writes nothing
            // back.
            object[] result = new object[] {
                Binding.DoNothing,
                Binding.DoNothing,
                Binding.DoNothing,
            };

            if (value != null)
            {
                string nameHachType = value.ToString();
                // Guards against a ToString override that returns null.
                if (nameHachType == null)
                {
                    return result;
                }

                object patternObj = null;
                foreach (object pattern in HatchPatterns.Instance.AllPatternsImp)
                {
                    if (pattern.ToString() == nameHachType)
                    {
                        patternObj = pattern;
                        break;
                    }
                }

                if (patternObj != null)
                {
                    // Gradient pattern names go to slot 2 with flag 1, which is the slot Convert
                    // reads when the flag is 1.
                    if (HatchPatterns.Instance.GradientPatterns.Contains(nameHachType))
                    {
                        // The flag is boxed as short, matching the Int16 that Convert reads.
                        result[0] = (short)1;
                        result[2] = patternObj;
                        return result;
                    }
                    else
                    {
                        // Slot 2 stays DoNothing here, so the last gradient choice is kept while
                        // flag 0 switches Convert to slot 1.
                        result[0] = (short)0;
                        result[1] = patternObj;
                    }
                }
            }

            return result;
        } // public object[] ConvertBack (object value, System.Type[] targetTypes, object parameter,System.Globalization.CultureInfo culture)
    } // public class HatchCurrentPatternConverter : IMultiValueConverter
}
