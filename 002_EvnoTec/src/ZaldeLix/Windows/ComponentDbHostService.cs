/*
 * Host services backed by the application. GetString looks up an id first in the database resource
 * library and then in the CUI library, each loaded on first use into static fields shared by all
 * instances. System variable reads and writes go to the core Application. MNU to CUIX conversion
 * goes to RibbonUpdataEngine.
 */
using EvnoTec.ZaldeLix.Customization;
using EvnoTec.ZaldeLix.Windows.Data;

namespace EvnoTec.ZaldeLix.Windows
{
	class ComponentDbHostService : IDbComponentHostService
	{
		protected static IResource mCuiResDll;
		protected static IResource mDbResDll;
		public string GetString(string id)
		{
			if (mDbResDll == null)
			{
				// If the resource center instance is null, the field stays null, and loading is
				// tried again on the next call.
				mDbResDll = ZwResourceCenter.Instance?.CreateResourceLibrary("ZwCuixDatabaseRes.dll", true, "ZwCuixDatabaseRes");
			}
			string resStr = mDbResDll?.getResourceString(id);
			// A missing or empty string from the first library falls through to the second, and
			// the second library's result is returned as it is, null included.
			if (!string.IsNullOrEmpty(resStr))
			{
				return resStr;
			}
			if (mCuiResDll == null)
			{
				mCuiResDll = ZwResourceCenter.Instance?.CreateResourceLibrary("ZwCuiRes.dll", true, "ZwCuiRes");
			}
			resStr = mCuiResDll?.getResourceString(id);
			return resStr;
		}

		public object GetSystemVariable(string name)
		{
			return ApplicationServices.Core.Application.GetSystemVariable(name);
		}

		public void SetSystemVariable(string name, object value)
		{
			ApplicationServices.Core.Application.SetSystemVariable(name, value);
		}

		public int ConvertMnuToCUIX(string fileName)
		{
			return RibbonUpdataEngine.Instance().ConvertMnuToCUIX(fileName);
		}
	}
}
