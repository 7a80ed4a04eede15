/*
 * A one-way binding that yields a theme palette color as a brush through the shared
 * SolidColorBrushConverter. With overrideTheme the path starts at the target element's own
 * ThemeManager.OverridePaletteThemeProperty, so a palette set on the element applies. Otherwise it
 * reads the current theme of ThemeManager.PaletteSettings.
 */
namespace EvnoTec.ZaldeLix;using System.Windows;
using System.Windows.Data;
using EvnoTec.Windows.Themes;

#nullable enable
public sealed class ThemeColorBinding : Binding
{
	public ThemeColorBinding(string propertyName)
		: this(propertyName, false)
	{
	}

	public ThemeColorBinding(string propertyName, bool overrideTheme)
	{
		Set(propertyName, overrideTheme);
	}

	public ThemeColorBinding(DependencyProperty property)
		: this(property, false)
	{
	}

	public ThemeColorBinding(DependencyProperty property, bool overrideTheme)
	{
		Set(property, overrideTheme);
	}

	private void Set(object property, bool overrideTheme)
	{
		if (overrideTheme)
		{
			// In a PropertyPath, (0) refers to the first path parameter, which here is the
			// override palette property.
			Path = new PropertyPath(EvnoTec.ZaldeLix.Internal.Util.DependencyPropertyCombinePath("(0)", "Theme", property), new object[1] { ThemeManager.OverridePaletteThemeProperty });
			RelativeSource = RelativeSource.Self;
		}
		else
		{
			Path = new PropertyPath(EvnoTec.ZaldeLix.Internal.Util.DependencyPropertyCombinePath("CurrentTheme", property));
			Source = ThemeManager.PaletteSettings;
		}
		Converter = SolidColorBrushConverter.Instance;
		Mode = BindingMode.OneWay;
	}
}
