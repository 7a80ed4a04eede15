/*
 * Shows an enum value as the text of its Description attribute, falling back to the member name.
 * Non-enum input gives null, and converting back always gives null.
 */
namespace BelbeRio.Utility.Converters
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows.Data;

    public class EnumDescriptionConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Enum enumValue;
            if ((enumValue = value as Enum) != null)
            {
                return this.GetEnumDescription(enumValue);
            }
            return null;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        private string GetEnumDescription(Enum enumObj)
        {
            // Reflects on the enum field named by the value's ToString and reads all attributes
            // declared on it, without inheritance.
            object[] customAttributes = enumObj.GetType().GetField(enumObj.ToString()).GetCustomAttributes(false);
            if (customAttributes.Length == 0)
            {
                // No attributes, so the member name is shown as is.
                return enumObj.ToString();
            }
            // Only the first attribute is read; a member marked [Description("Point layer")]
            // displays "Point layer".
            return (customAttributes[0] as DescriptionAttribute).Description;
        }
    }
}
