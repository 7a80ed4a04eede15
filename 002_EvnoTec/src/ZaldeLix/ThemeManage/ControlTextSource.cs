/*
 * Exposes resource strings to bindings through an indexer, looking each id up in one resource
 * library opened when the type is first initialized.
 */
namespace EvnoTec.ZaldeLix.ThemeManage;using System.Globalization;
using System.Windows.Markup;
using EvnoTec.ZaldeLix.Windows.Data;

public class ControlTextSource
{
	public string this[string value] => GetLabelContent(value);

	private static IResource mResRibbonCtrlResDll = ZwResourceCenter.Instance.CreateResourceLibrary("ZwRibbonControlRes.dll", true, "ZwRibbonControlRes");

	public static string GetLabelContent(string strId)
	{
		string resourceString = mResRibbonCtrlResDll.getResourceString(strId);
		return resourceString;
	}
}
