/*
 * WPF control for choosing a ColorItem, styled through a default style keyed to its own type.
 * Dependency properties switch optional entries on or off, such as ByLayer, ByBlock, None, true
 * colors and more colors. Other dependency properties hold the special, true, index and recent
 * color lists. Setting CurrentColor fires CurrentColorChanged, which moves each new,
 * non-predefined color to the front of RecentColors, capped at MaxRecentColorCount.
 * OnApplyTemplate binds the private PreviewSafeColor to the same source as CurrentColor. The
 * Cyvovel color properties wrap and unwrap the underlying Colors.Color for callers that work with
 * that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvnoTec.ZaldeLix.Colors;
using EvnoTec.ZaldeLix.Ribbon;
using Binding = System.Windows.Data.Binding;
using BindingOperations = System.Windows.Data.BindingOperations;
using HighlightMode = EvnoTec.Internal.Windows.HighlightMode;
using IValueConverter = System.Windows.Data.IValueConverter;

namespace EvnoTec.ZaldeLix.Windows
{
	public class ColorComboBox : Control
	{
		public static readonly DependencyProperty SupportsByLayerProperty = DependencyProperty.Register("SupportsByLayer", typeof(bool), typeof(ColorComboBox), new PropertyMetadata(true));
		public static readonly DependencyProperty SupportsByBlockProperty = DependencyProperty.Register("SupportsByBlock", typeof(bool), typeof(ColorComboBox), new PropertyMetadata(true));
		public static readonly DependencyProperty SupportsNoneProperty = DependencyProperty.Register("SupportsNone", typeof(bool), typeof(ColorComboBox), new PropertyMetadata(false));
		public static readonly DependencyProperty SupportsUseCurrentProperty = DependencyProperty.Register("SupportsUseCurrent", typeof(bool), typeof(ColorComboBox), new PropertyMetadata(false));
		public static readonly DependencyProperty SupportsByEntityProperty = DependencyProperty.Register("SupportsByEntity", typeof(bool), typeof(ColorComboBox), new PropertyMetadata(false));
		public static readonly DependencyProperty SupportsTrueColorProperty = DependencyProperty.Register("SupportsTrueColor", typeof(bool), typeof(ColorComboBox), new PropertyMetadata(true));
		public static readonly DependencyProperty SupportsRecoverColorsProperty = DependencyProperty.Register("SupportsRecoverColors", typeof(bool), typeof(ColorComboBox), new PropertyMetadata(false));
		public static readonly DependencyProperty SupportsMoreColorsProperty = DependencyProperty.Register("SupportsMoreColors", typeof(bool), typeof(ColorComboBox), new PropertyMetadata(true));
		/// <summary>
		/// The cap on RecentColors that CurrentColorChanged applies; it defaults to 9.
		/// </summary>
		public static readonly DependencyProperty MaxRecentColorCountProperty = DependencyProperty.Register("MaxRecentColorCount", typeof(int), typeof(ColorComboBox), new PropertyMetadata(9));
		public static readonly DependencyProperty SpecialColorsProperty = DependencyProperty.Register("SpecialColors", typeof(IList<ColorItem>), typeof(ColorComboBox), new PropertyMetadata(null));
		public static readonly DependencyProperty TrueColorsProperty = DependencyProperty.Register("TrueColors", typeof(IList<ColorItem>), typeof(ColorComboBox), new PropertyMetadata(null));
		public static readonly DependencyProperty IndexColorsProperty = DependencyProperty.Register("IndexColors", typeof(IList<ColorItem>), typeof(ColorComboBox), new PropertyMetadata(null));
		/// <summary>
		/// The list is changed in place by Insert and RemoveAt, so whatever list the caller assigns
		/// is the one that grows; while it is null, no recent colors are recorded.
		/// </summary>
		public static readonly DependencyProperty RecentColorsProperty = DependencyProperty.Register("RecentColors", typeof(IList<ColorItem>), typeof(ColorComboBox), new PropertyMetadata(null));
		/// <summary>
		/// No default value is given, so CurrentColor starts as null; the callback runs
		/// CurrentColorChanged whenever WPF sees the value change.
		/// </summary>
		public static readonly DependencyProperty CurrentColorProperty = DependencyProperty.Register("CurrentColor", typeof(ColorItem), typeof(ColorComboBox), new PropertyMetadata(new PropertyChangedCallback(CurrentColorChanged)));
		public static readonly DependencyProperty SelectionBoxItemTemplateProperty = DependencyProperty.Register("SelectionBoxItemTemplate", typeof(DataTemplate), typeof(ColorComboBox), new PropertyMetadata(null));
		/// <summary>
		/// Gets its value only from the binding made in OnApplyTemplate, so before a template is
		/// applied it stays null.
		/// </summary>
		public static readonly DependencyProperty PreviewSafeColorProperty = DependencyProperty.Register("PreviewSafeColor", typeof(ColorItem), typeof(ColorComboBox), new PropertyMetadata(null, null));
		public static readonly DependencyProperty HighlightProperty = DependencyProperty.Register("Highlight", typeof(HighlightMode), typeof(ColorComboBox), new PropertyMetadata(default(HighlightMode)));
		public bool SupportsByLayer
		{
			get
			{
				return (bool)GetValue(SupportsByLayerProperty);
			}
			set
			{
				SetValue(SupportsByLayerProperty, value);
			}
		}
		public bool SupportsByBlock
		{
			get
			{
				return (bool)GetValue(SupportsByBlockProperty);
			}
			set
			{
				SetValue(SupportsByBlockProperty, value);
			}
		}
		public bool SupportsNone
		{
			get
			{
				return (bool)GetValue(SupportsNoneProperty);
			}
			set
			{
				SetValue(SupportsNoneProperty, value);
			}
		}
		public bool SupportsUseCurrent
		{
			get
			{
				return (bool)GetValue(SupportsUseCurrentProperty);
			}
			set
			{
				SetValue(SupportsUseCurrentProperty, value);
			}
		}

		public bool SupportsByEntity
		{
			get
			{
				return (bool)GetValue(SupportsByEntityProperty);
			}
			set
			{
				SetValue(SupportsByEntityProperty, value);
			}
		}
		public bool SupportsTrueColor
		{
			get
			{
				return (bool)GetValue(SupportsTrueColorProperty);
			}
			set
			{
				SetValue(SupportsTrueColorProperty, value);
			}
		}
		public bool SupportsRecoverColors
		{
			get
			{
				return (bool)GetValue(SupportsRecoverColorsProperty);
			}
			set
			{
				SetValue(SupportsRecoverColorsProperty, value);
			}
		}
		public bool SupportsMoreColors
		{
			get
			{
				return (bool)GetValue(SupportsMoreColorsProperty);
			}
			set
			{
				SetValue(SupportsMoreColorsProperty, value);
			}
		}
		public int MaxRecentColorCount
		{
			get
			{
				return (int)GetValue(MaxRecentColorCountProperty);
			}
			set
			{
				SetValue(MaxRecentColorCountProperty, value);
			}
		}
		public IList<ColorItem> SpecialColors
		{
			get
			{
				return (IList<ColorItem>)GetValue(SpecialColorsProperty);
			}
			set
			{
				SetValue(SpecialColorsProperty, value);
			}
		}
		public IList<ColorItem> TrueColors
		{
			get
			{
				return (IList<ColorItem>)GetValue(TrueColorsProperty);
			}
			set
			{
				SetValue(TrueColorsProperty, value);
			}
		}
		public IList<ColorItem> IndexColors
		{
			get
			{
				return (IList<ColorItem>)GetValue(IndexColorsProperty);
			}
			set
			{
				SetValue(IndexColorsProperty, value);
			}
		}
		public IList<ColorItem> RecentColors
		{
			get
			{
				return (IList<ColorItem>)GetValue(RecentColorsProperty);
			}
			set
			{
				SetValue(RecentColorsProperty, value);
			}
		}
		public ColorItem CurrentColor
		{
			get
			{
				return (ColorItem)GetValue(CurrentColorProperty);
			}
			set
			{
				SetValue(CurrentColorProperty, value);
			}
		}
		public DataTemplate SelectionBoxItemTemplate
		{
			get
			{
				return (DataTemplate)GetValue(SelectionBoxItemTemplateProperty);
			}
			set
			{
				SetValue(SelectionBoxItemTemplateProperty, value);
			}
		}
		private ColorItem PreviewSafeColor
		{
			get
			{
				return (ColorItem)GetValue(PreviewSafeColorProperty);
			}
			set
			{
				SetValue(PreviewSafeColorProperty, value);
			}
		}
		public HighlightMode Highlight
		{
			get
			{
				return (HighlightMode)GetValue(HighlightProperty);
			}
			set
			{
				SetValue(HighlightProperty, value);
			}
		}
		public Color CurrentCyvovelColor
		{
			get
			{
				// Returns null when no current color is set; the setter always wraps the value in
				// a new ColorItem, and a null value gives an item whose IsUseCurrent is true.
				return CurrentColor?.CyvovelColor;
			}
			set
			{
				CurrentColor = new ColorItem(value);
			}
		}
		public Color PreviewSafeCyvovelColor
		{
			get
			{
				return PreviewSafeColor?.CyvovelColor;
			}
			set
			{
				// Compares the unwrapped colors so that an unchanged color does not replace the
				// bound PreviewSafeColor with a fresh instance.
				if (PreviewSafeCyvovelColor != value)
				{
					PreviewSafeColor = new ColorItem(value);
				}
			}
		}

		public System.Windows.Input.ICommand MoreColorsCommand
		{
			// Each read creates a new command object wrapping this control; the same holds for
			// RecoverColorsCommand.
			get { return new MoreColorsCommand(this); }
		}
		public System.Windows.Input.ICommand RecoverColorsCommand
		{
			get { return new RecoverColorsCommand(this); }
		}

		static ColorComboBox()
		{
			// Points the default style key at this type so that the theme's style and template for
			// ColorComboBox are applied.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorComboBox), new FrameworkPropertyMetadata(typeof(ColorComboBox)));
		}

		private static void CurrentColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as ColorComboBox)?.CurrentColorChanged();
		}
		internal void ClosePopup()
		{
			// Does nothing when no template is applied or the template has no element named
			// PART_Popup.
			System.Windows.Controls.Primitives.Popup popup = Template?.FindName("PART_Popup", this) as System.Windows.Controls.Primitives.Popup;
			if (popup != null)
			{
				popup.IsOpen = false;
			}
		}
		private void CurrentColorChanged()
		{
			// Worked case: RecentColors holds 9 items, MaxRecentColorCount is 9, and a custom
			// color not in the list is chosen. The last item is removed and the new one is
			// inserted at index 0, leaving 9 items. A color already in the list stays where it is.
			// ByBlock, ByLayer, None, use-current and any color found in IndexColors or TrueColors
			// are never recorded.
			var coloritem = CurrentColor;
			if (IsPredefined(coloritem))
			{
				return;
			}
			try
			{
				if (coloritem == null)
				{
					return;
				}
				var list = RecentColors;
				// Contains goes through ColorItem.Equals, which matches on the underlying
				// CyvovelColor, so a new wrapper around an already listed color counts as present.
				if (list != null && !list.Contains(coloritem))
				{
					if (list.Count >= MaxRecentColorCount)
					{
						list.RemoveAt(list.Count - 1);
					}
					list.Insert(0, coloritem);
				}
			}
			catch (System.Exception ex)
			{
				// Errors from changing the list, such as a read-only or fixed-size collection, are
				// passed to the ribbon's exception handler instead of escaping the property
				// callback.
				RibbonServices.NetExceptionProcess(ex);
			}
		}
		private bool IsPredefined(ColorItem coloritem)
		{
			// Null counts as not predefined; CurrentColorChanged then returns on its own null
			// check.
			if (coloritem == null)
			{
				return false;
			}
			if (coloritem.Equals(ColorItem.ByBlock) || coloritem.Equals(ColorItem.ByLayer) || coloritem.Equals(ColorItem.None) || coloritem.Equals(ColorItem.UseCurrent))
			{
				return true;
			}
			if (IndexColors != null && IndexColors.Contains(coloritem))
			{
				return true;
			}
			if (TrueColors != null && TrueColors.Contains(coloritem))
			{
				return true;
			}
			return false;
		}
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// The binding already set on CurrentColor is reused for PreviewSafeColor, so both read
			// the same source. When CurrentColor is unbound, PreviewSafeColor binds to this
			// control's own CurrentColor instead. This runs again on each template application.
			System.Windows.Data.BindingBase bindingBase = BindingOperations.GetBindingBase(this, CurrentColorProperty);
			if (bindingBase == null)
			{
				Binding bind = new Binding("CurrentColor");
				bind.Source = this;
				bindingBase = bind;
			}
			BindingOperations.SetBinding(this, PreviewSafeColorProperty, bindingBase);
		}
	}
}
