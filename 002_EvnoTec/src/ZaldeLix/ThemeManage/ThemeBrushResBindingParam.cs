/*
 * Holds one process-wide ColorDictionary that any code can read or replace.
 */
namespace EvnoTec.ZaldeLix.ThemeManage;using System;
using System.Windows;
using EvnoTec.Windows.Themes;

class ThemeBrushResBindingParam
{
	public static ColorDictionary Value { get; set; }
}
