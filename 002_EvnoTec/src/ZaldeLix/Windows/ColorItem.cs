/*
 * Pairs a Colors.Color, CyvovelColor, with a WPF media color and a display name for use in color
 * lists and bindings. A null CyvovelColor marks the use-current state. ByBlock, ByLayer and None
 * are shared static instances built from fixed color indices. LocalName picks a localized text
 * from the themed string table according to which kind the item is. Equality rests on
 * CyvovelColor, and the TypeConverter attribute lets XAML and bindings convert strings and colors
 * through ColorItemConverter.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.Colors;
using EvnoTec.ZaldeLix.Ribbon;
using EvnoTec.ZaldeLix.Windows.Data;
using Application = EvnoTec.ZaldeLix.ApplicationServices.Application;
using ColorConverter = EvnoTec.ZaldeLix.Colors.ColorConverter;
using Colors = System.Windows.Media.Colors;
using ColorAppInterop = System.Windows.Media.ColorConverter;

namespace EvnoTec.ZaldeLix.Windows
{
	[TypeConverter(typeof(ColorItemConverter))]
	public sealed class ColorItem
	{
		private static ColorItem mByBlock = new ColorItem(Colors.Color.FromColorIndex(ColorMethod.ByBlock, 0));
		private static ColorItem mByLayer = new ColorItem(Colors.Color.FromColorIndex(ColorMethod.ByLayer, 256));
		private static ColorItem mNone = new ColorItem(Colors.Color.FromColorIndex(ColorMethod.None, 257));
		private static ColorItem mUseCurrent = new ColorItem(null);
		/// <summary>
		/// These monitors are DependencyObjects bound to the layer color and use-current color in
		/// Application.UIBindings. They are exposed as object so that callers bind to their Value.
		/// </summary>
		private static object mByLayerColor = new ByLayerColorMonitor();
		private static object mUseCurrentColor = new UseCurrentMonitor();
		public static System.Windows.Media.Color DefaultSelMediaColor
		{
			get
			{
				return System.Windows.Media.Color.FromRgb(55, 105, 255);
			}
		}
		/// <summary>
		/// Holds the same RGB as DefaultSelMediaColor; IsByDefaultSel compares CyvovelColor against
		/// this value.
		/// </summary>
		private static readonly Color mDefaultSelColor = Colors.Color.FromRgb(55, 105, 255);
		public string Name { get; set; }
		public System.Windows.Media.Color Color { get; set; }
		public Color CyvovelColor { get; set; }
		public bool IsByBlock
		{
			get
			{
				if (!(CyvovelColor != null))
				{
					return false;
				}
				return CyvovelColor.IsByBlock;
			}
		}
		public bool IsByLayer
		{
			get
			{
				if (!(CyvovelColor != null))
				{
					return false;
				}
				return CyvovelColor.IsByLayer;
			}
		}
		public bool IsNone
		{
			get
			{
				if (!(CyvovelColor != null))
				{
					return false;
				}
				return CyvovelColor.IsNone;
			}
		}
		public bool IsUseCurrent
		{
			get
			{
				// Only a null CyvovelColor means use-current, which is why IsByBlock, IsByLayer
				// and IsNone all return false on null.
				return CyvovelColor == null;
			}
		}

		public bool IsByDefaultSel
		{
			get
			{
				return (CyvovelColor?.Equals(mDefaultSelColor)) ?? false;
			}
		}

		public static ColorItem ByBlock
		{
			get
			{
				return mByBlock;
			}
		}
		public static ColorItem ByLayer
		{
			get
			{
				return mByLayer;
			}
		}
		public static ColorItem None
		{
			get
			{
				return mNone;
			}
		}
		public static ColorItem UseCurrent
		{
			get
			{
				return mUseCurrent;
			}
		}
		public static object ByLayerColor
		{
			get { return mByLayerColor; }
		}
		public static object UseCurrentColor
		{
			get { return mUseCurrentColor; }
		}
		public string LocalName
		{
			get
			{
				// The checks run in a fixed order: use-current, ByLayer, ByBlock, None, default
				// selection color, and finally the color's own display name.
				if (IsUseCurrent)
				{
					return ObservableThemedImageSource.Instance.TextStrs["ID_RB4405"];
				}
				if (IsByLayer)
				{
					return ObservableThemedImageSource.Instance.TextStrs["ID_RB4303"];
				}
				if (IsByBlock)
				{
					return ObservableThemedImageSource.Instance.TextStrs["ID_RB4304"];
				}
				if (IsNone)
				{
					return ObservableThemedImageSource.Instance.TextStrs["ID_RB4387"];
				}
				if (IsByDefaultSel)
				{
					if (OthertabsPropertyInfo.FromSELECTIONEFFECTCOLOR)
					{
						return ObservableThemedImageSource.Instance.TextStrs["ID_RB3548"];
					}
					// Reading the name of the default selection color has a side effect: when
					// FromSELECTIONEFFECTCOLOR is false, it sets NeedRefreshDefaultColor.
					OthertabsPropertyInfo.NeedRefreshDefaultColor = true;
					return CyvovelColor?.ColorNameForDisplay ?? Application.UIBindings.GetLocalColorName(CyvovelColor);
				}
				if (CyvovelColor != null)
				{
					return CyvovelColor.ColorNameForDisplay;
				}
				return Application.UIBindings.GetLocalColorName(CyvovelColor);
			}
		}

		/// <summary>
		/// A null color gets the use-current text and white. ByBlock also gets white. Any other
		/// color takes R, G and B from ColorValue, and FromRgb makes it fully opaque. Name is set
		/// only after CyvovelColor is assigned, because LocalName reads it.
		/// </summary>
		public ColorItem(Color color)
		{
			CyvovelColor = color;
			if (color == null)
			{
				Name = ObservableThemedImageSource.Instance.TextStrs["ID_RB4405"];
				Color = System.Windows.Media.Colors.White;
				return;
			}
			Name = LocalName;
			if (color.IsByBlock)
			{
				Color = System.Windows.Media.Colors.White;
				return;
			}
			var realOrReferChangeColor = color.ColorValue;
			Color = System.Windows.Media.Color.FromRgb(realOrReferChangeColor.R, realOrReferChangeColor.G, realOrReferChangeColor.B);
		}
		public override string ToString()
		{
			// ColorItem defines no == operator, so this test matches only the shared UseCurrent
			// instance. A separate item with a null color falls to the next branch and is written
			// as "None".
			if (this == UseCurrent)
			{
				return "UseCurrent";
			}
			else if ((this == None && string.IsNullOrEmpty(Name)) || CyvovelColor == null)
			{
				return "None";
			}
			else
			{
				var converter = new ColorConverter();
				return converter.ConvertToString(CyvovelColor);
			}
		}
		public override bool Equals(object obj)
		{
			var item = obj as ColorItem;
			if (item == null)
			{
				return false;
			}
			if (item == this)
			{
				return true;
			}
			// The reference check returns early for the same instance; otherwise the items are
			// equal when their CyvovelColor values compare equal under the == defined for
			// Colors.Color.
			return CyvovelColor == item.CyvovelColor;
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		public static ColorItem GetIndexColorItem(short index)
		{
			// Builds a ByAci color from the index, for example 7, then wraps it; GetTrueColorItem
			// below keeps only R, G and B of the media color.
			Color zwColor = EvnoTec.ZaldeLix.Colors.Color.FromColorIndex(ColorMethod.ByAci, index);
			return new ColorItem(zwColor);
		}
		public static ColorItem GetTrueColorItem(System.Windows.Media.Color color)
		{
			Color cyvovelColor = EvnoTec.ZaldeLix.Colors.Color.FromRgb(color.R, color.G, color.B);
			return new ColorItem(cyvovelColor);
		}
		private class ByLayerColorMonitor : DependencyObject
		{
			public ColorItem Value
			{
				get { return (ColorItem)GetValue(ValueProperty); }
				set { SetValue(ValueProperty, value); }
			}
			public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(ColorItem), typeof(ByLayerColorMonitor), new PropertyMetadata(null));
			public ByLayerColorMonitor()
			{
				Binding bind = new Binding("BindingInfo.CommonProperty.LayerColor");
				bind.Source = Application.UIBindings;
				BindingOperations.SetBinding(this, ValueProperty, bind);
			}
		}
		private class UseCurrentMonitor : DependencyObject
		{
			public ColorItem Value
			{
				get { return (ColorItem)GetValue(ValueProperty); }
				set { SetValue(ValueProperty, value); }
			}
			public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(ColorItem), typeof(UseCurrentMonitor), new PropertyMetadata(null));
			public UseCurrentMonitor()
			{
				Binding bind = new Binding("BindingInfo.CommonProperty.UseCurrentColor");
				bind.Source = Application.UIBindings;
				BindingOperations.SetBinding(this, ValueProperty, bind);
			}
		}
	}
}
