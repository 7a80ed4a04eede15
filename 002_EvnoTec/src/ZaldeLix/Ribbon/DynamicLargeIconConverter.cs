using System.Windows;
using System.Windows.Data;
using System;
using System.Globalization;
using EvnoTec.ZaldeLix.Windows;


namespace EvnoTec.ZaldeLix.Ribbon
{
    /// <summary>
    /// 生成大的动态图标转换
    /// values[0] 前景色
    /// values[1] 背景色
    /// values[2] 显示前背景色
    /// </summary>
    public partial class DynamicLargeIconConverter : IMultiValueConverter
    { // public class DynamicLargeIconConverter : IMultiValueConverter
        public DynamicLargeIconConverter()
        { // DynamicLargeIconConverter()
        } // DynamicLargeIconConverter()

        /// <summary>
        /// Requires exactly three values; the third must be a boxed short, or the cast throws.
        /// </summary>
        public object Convert(object[] value, System.Type targetType,
                                       object parameters,
                                       System.Globalization.CultureInfo culture)
        { // public object Convert (object[] value, System.Type targetType,  object parameters, System.Globalization.CultureInfo culture)
            if (value == null || value.Length != 3)
            {
                return null;
            }

            string frontColor = value[0] as string;
            string backColor = value[1] as string;
            short isFront = (short)value[2];
            string param = (string)parameters;
            // The converter parameter "1" selects the small icon, any other value the large one.
            bool isSmallImage = param == "1";
            return GenerateDynamicIcon(frontColor, backColor, isFront, isSmallImage);
        } // public object Convert (object[] value, System.Type targetType,  object parameters, System.Globalization.CultureInfo culture)

        public object[] ConvertBack(object value, System.Type[] targetType,
                                        object parameters,
                                        System.Globalization.CultureInfo culture)
        { // public object[] ConvertBack (object value, System.Type[] targetType, object parameters,System.Globalization.CultureInfo culture)
            return null;
        } // public object[] ConvertBack (object value, System.Type[] targetType, object parameters,System.Globalization.CultureInfo culture)

        /// <summary>
        /// Parses "r,g,b" into three ints, e.g. "255,0,128" gives {255, 0, 128}; any other token
        /// count throws, and ranges are not checked.
        /// </summary>
        static public int[] GetColors(string rgbString)
        { // static public int[] GetColors(string rgbString) 
            char[] seperator = new char[] { ',' };
            string[] tokens = rgbString.Split(seperator);
            int[] color = new int[3];
            if (tokens.Length != 3)
            {
                throw new NotSupportedException();
            }
            color[0] = int.Parse(tokens[0]);
            color[1] = int.Parse(tokens[1]);
            color[2] = int.Parse(tokens[2]);
            return color;
        } // static public int[] GetColors(string rgbString)
    } // public class DynamicLargeIconConverter : IMultiValueConverter
}
