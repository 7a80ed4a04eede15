/*
 * Converts selection-related system variables to toggle-button check states and back. The
 * converter parameter names the button and selects the rule. Going back, it does not write the
 * binding source. Instead it runs a command line that sets the variable, then returns DoNothing.
 * An unknown parameter shows unchecked and sends nothing.
 */
using System.Windows;
using System.Windows.Data;
using System;
using System.Globalization;

namespace EvnoTec.ZaldeLix.Ribbon
{
    class SelectToggleButtonConverter : IValueConverter
    { // class SelectToggleButtonConverter : IValueConverter
        public object Convert(object value, System.Type targetType, object parameter,
                                                System.Globalization.CultureInfo culture)
        {
            bool result = false;
            // Convert.ToInt16 throws for a null-free value it cannot parse and returns 0 for null.
            short systemVar = System.Convert.ToInt16(value);
            string commandName = System.Convert.ToString(parameter, System.Globalization.CultureInfo.InvariantCulture);
            if (string.Compare(commandName, "ZwSelFirstToggleButton") == 0)
            {
                // Any non-zero value counts as checked.
                result = (0 != systemVar);
            }
            else if (string.Compare(commandName, "ZwSelHatchBdToggleButton") == 0)
            {
                // Tests only the bit with value 2: 3 or 2 checks the button, 1 or 0 does not.
                result = (2 == (systemVar & 2));
            }
            else if (string.Compare(commandName, "ZwShiftPeSelToggleButton") == 0)
            {
                // Inverted: checked only when the value is 0.
                result = (0 == systemVar);
            }
            else if (string.Compare(commandName, "ZwCycleSelToggleButton") == 0)
            {
                // Checked only for positive values; zero and negatives show unchecked.
                result = (systemVar > 0);
            }

            return result;
        } // public object Convert (object value, System.Type targetType, object parameter,System.Globalization.CultureInfo culture)

        public object ConvertBack(object value, System.Type targetType, object parameter,
                                                System.Globalization.CultureInfo culture)
        {
            // The unboxing cast requires a boxed bool; anything else throws.
            bool isChecked = (bool)value;
            string strCmd = System.Convert.ToString(parameter, System.Globalization.CultureInfo.InvariantCulture);
            if (string.Compare(strCmd, "ZwSelFirstToggleButton") == 0)
            {
                int newValue = isChecked ? 1 : 0;
                Windows.Data.RibbonUpdataEngine.Instance().ExecuteCommand("^C^C_PICKFIRST " + newValue.ToString(CultureInfo.InvariantCulture), false);
            }
            else if (string.Compare(strCmd, "ZwSelHatchBdToggleButton") == 0)
            {
                short sysVar = System.Convert.ToInt16(Windows.Data.PropertyInfoBase.GetSystemVariable("PICKSTYLE"));
                // Sets or clears only the 2 bit and keeps the others: 1 checked sends 3, 3
                // unchecked sends 1.
                int newValue = isChecked ? sysVar | 2 : sysVar & (~2);
                Windows.Data.RibbonUpdataEngine.Instance().ExecuteCommand("^C^C_PICKSTYLE " + newValue.ToString(CultureInfo.InvariantCulture), false);
            }
            else if (string.Compare(strCmd, "ZwShiftPeSelToggleButton") == 0)
            {
                // Mirrors the inverted rule above: checked sends 0, unchecked sends 2.
                int newValue = isChecked ? 0 : 2;
                Windows.Data.RibbonUpdataEngine.Instance().ExecuteCommand("^C^C_PICKADD " + newValue.ToString(CultureInfo.InvariantCulture), false);
            }
            else if (string.Compare(strCmd, "ZwCycleSelToggleButton") == 0)
            {
                short sysVar = System.Convert.ToInt16(Windows.Data.PropertyInfoBase.GetSystemVariable("SELECTIONCYCLING"));
                // Keeps the magnitude and uses the sign as on/off: 2 checked sends 2, unchecked
                // sends -2; a current 0 sends 0 either way.
                int newValue = isChecked ? System.Math.Abs(sysVar) : -System.Math.Abs(sysVar);
                Windows.Data.RibbonUpdataEngine.Instance().ExecuteCommand("^C^C_SELECTIONCYCLING " + newValue.ToString(CultureInfo.InvariantCulture), false);
            }
            // DoNothing leaves the binding source alone; the executed command is what changes the
            // variable.
            return Windows.Data.DataBindings.DoNothing;
        } // public object ConvertBack (object value, System.Type targetType, object parameter,System.Globalization.CultureInfo culture)
    } // class SelectToggleButtonConverter : IValueConverter
}
