/*
 * A one-way binding to the Images indexer of ThemeManager.ImageSources, keyed by one entry or by a
 * dark and light pair joined with a comma.
 */
namespace EvnoTec.ZaldeLix;using System.Windows.Data;
using EvnoTec.Windows.Themes;

#nullable enable
internal sealed class ThemeImageBinding : Binding
{
	public ThemeImageBinding(string value)
		: base(CombinePath(value))
	{
		Source = ThemeManager.ImageSources;
		Mode = BindingMode.OneWay;
	}

	public ThemeImageBinding(string dark, string light)
		: base(CombinePath(dark, light))
	{
		Source = ThemeManager.ImageSources;
		Mode = BindingMode.OneWay;
	}

	/// <summary>
	/// Entries beginning with '$' or '/' get a fixed prefix and others pass unchanged. An empty
	/// entry throws, since its first character is read.
	/// </summary>
	private static string CombinePath(params string[] path)
	{
		for (int i = 0; i < path.Length; i++)
		{
			switch (path[i][0])
			{
			case '$':
				path[i] = "res:///%prodname%btn.xmx/$10/" + path[i];
				break;
			case '/':
				path[i] = "pack://application:^,^,^,/ZcWindows;Component" + path[i];
				break;
			}
		}
		return "Images[" + string.Join(",", path) + "]";
	}
}
