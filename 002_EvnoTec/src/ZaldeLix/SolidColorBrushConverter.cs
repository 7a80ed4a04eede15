/*
 * Converts between Color, SolidColorBrush and other brushes in either direction, and returns
 * DependencyProperty.UnsetValue when no case fits. It reuses one frozen brush per distinct color.
 */
namespace EvnoTec.ZaldeLix;using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

#nullable enable
internal sealed class SolidColorBrushConverter : IValueConverter
{
	private static readonly Dictionary<Color, SolidColorBrush> _dictionary = new Dictionary<Color, SolidColorBrush>();

	public static SolidColorBrushConverter Instance => InstanceExtension.Get<SolidColorBrushConverter>();

	/// <summary>
	/// Freezing makes each cached brush immutable, so one instance can be shared by every binding
	/// that uses that color.
	/// </summary>
	public static SolidColorBrush Convert(Color color)
	{
		if (!_dictionary.TryGetValue(color, out var value))
		{
			value = new SolidColorBrush(color);
			value.Freeze();
			_dictionary[color] = value;
		}
		return value;
	}

	public static object Convert(object? value, Type targetType)
	{
		if (value is Color)
		{
			Color color = (Color)value;
			// True for SolidColorBrush, Brush or object targets, so a Color bound to a Brush
			// property yields the cached brush. A Color target gets the color back.
			if (targetType.IsAssignableFrom(typeof(SolidColorBrush)))
			{
				return Convert(color);
			}
			if (targetType == typeof(Color))
			{
				return color;
			}
		}
		else
		{
			SolidColorBrush solidColorBrush = value as SolidColorBrush;
			if (solidColorBrush == null)
			{
				Brush brush = value as Brush;
				// Non-solid brushes pass through only to Brush-compatible targets, never to Color.
				if (brush != null && targetType.IsAssignableFrom(typeof(Brush)))
				{
					return brush;
				}
			}
			else
			{
				if (targetType == typeof(Color))
				{
					return solidColorBrush.Color;
				}
				if (targetType.IsAssignableFrom(typeof(SolidColorBrush)))
				{
					return solidColorBrush;
				}
			}
		}
		return DependencyProperty.UnsetValue;
	}

	public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
	{
		return Convert(value, targetType);
	}

	public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
	{
		return Convert(value, targetType);
	}
}
