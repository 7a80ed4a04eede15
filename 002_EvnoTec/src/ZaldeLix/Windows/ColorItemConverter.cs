/*
 * TypeConverter between ColorItem and Colors.Color, WPF media colors and strings. ConvertFrom
 * returns null for null input, wraps media and Colors.Color values, and reads the "UseCurrent" and
 * "None" names that ColorItem.ToString writes. It also reads "#" hex text and short color indices.
 * Other input goes to the Colors.ColorConverter fallback when that converter accepts the type, and
 * otherwise gives a null-color item. ConvertTo returns the item's CyvovelColor, its media color or
 * its ToString text.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using EvnoTec.ZaldeLix.Colors;
using EvnoTec.ZaldeLix.Windows.Data;
using ColorConverter = EvnoTec.ZaldeLix.Colors.ColorConverter;
using Color = EvnoTec.ZaldeLix.Colors.Color;
namespace EvnoTec.ZaldeLix.Windows
{
	public sealed class ColorItemConverter : TypeConverter
	{
		internal ColorConverter CyvovelColorConverter { get; } = new ColorConverter();
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(Color) || sourceType == typeof(System.Windows.Media.Color) || sourceType == typeof(string))
			{
				return true;
			}
			return base.CanConvertFrom(context, sourceType);
		}
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object unkowncolor)
		{
			if (unkowncolor == null)
			{
				return null;
			}
			else if (unkowncolor is System.Windows.Media.Color)
			{
				var color = (System.Windows.Media.Color)unkowncolor;
				return ColorItem.GetTrueColorItem(color);
			}
			else if (unkowncolor is Color)
			{
				var color = (unkowncolor as Color);
				// A None color whose display name is "UnKnown" is replaced by a fresh None color
				// at index 257, instead of being wrapped as it is.
				if (("UnKnown".Equals(color.ColorNameForDisplay)) && (int)ColorMethod.None == (int)color.ColorMethod)
				{
					return new ColorItem(Color.FromColorIndex(ColorMethod.None, 257));
				}
				return new ColorItem(color);
			}
			var colorStr = unkowncolor as string;
			if (colorStr != null)
			{
				switch (colorStr)
				{
					case "UseCurrent":
						return ColorItem.UseCurrent;
					case "None":
					// An empty string maps to the shared None instance, just like "None".
					case "":
						return ColorItem.None;
					default:
						if (colorStr.StartsWith("#"))
						{
							object obj = System.Windows.Media.ColorConverter.ConvertFromString(colorStr);
							if (obj == null)
							{
								return base.ConvertFrom(context, culture, unkowncolor);
							}
							return ColorItem.GetTrueColorItem((System.Windows.Media.Color)obj);
						}
						else
						{
							short index;
							// For example, "7" gives GetIndexColorItem(7), while "70000" does not
							// fit a short and falls through to the fallback below.
							if (short.TryParse(colorStr, out index))
							{
								return ColorItem.GetIndexColorItem(index);
							}
						}
						break;
				}
			}
			if (CyvovelColorConverter.CanConvertFrom(unkowncolor.GetType()))
			{
				// The "as string" cast yields null for any input that is not a string; a null
				// result from the parse becomes the None color at index 257.
				var ret = PropertyInfoBase.StringToZcCmColorEx(unkowncolor as string);
				if (ret == null)
				{
					ret = Color.FromColorIndex(ColorMethod.None, 257);
				}
				return new ColorItem(ret);
			}
			// Input that no branch handles becomes a null-color item, which reports IsUseCurrent
			// as true.
			return new ColorItem(null);
		}
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(Color) || destinationType == typeof(System.Windows.Media.Color) || destinationType == typeof(string))
			{
				return true;
			}
			return base.CanConvertTo(context, destinationType);
		}
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type type)
		{
			if (value == null)
			{
				return null;
			}
			var coloritem = value as ColorItem;
			if (coloritem != null)
			{
				if (type == typeof(Color))
				{
					return coloritem.CyvovelColor;
				}
				else if (type == typeof(System.Windows.Media.Color))
				{
					return coloritem.Color;
				}
				else if (type == typeof(string))
				{
					// Produces "UseCurrent", "None" or the color converter text, which ConvertFrom
					// can read back.
					return coloritem.ToString();
				}
			}
			return base.ConvertTo(context, culture, value, type);
		}
	}
}
