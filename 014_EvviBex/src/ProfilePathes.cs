/*
 * A static table of XMLPath values, one per profile module or setting, such as menus, plotting,
 * templates, search paths and UI files. Most fields are filled by asking
 * ZwMigratorXML.AcquireTargetVerModuleRegPath to resolve a key string against
 * ZwMigratorXML.CurrentZwMigrateXML. The initializers run in textual order when the type is
 * initialized, so CurrentZwMigrateXML must already be set by then. If any lookup throws, the whole
 * class fails to initialize and every field becomes unreachable. Two fields do not use the lookup:
 * sSTDCUIXPath starts as null and sCustomCusFilePath is built from a fixed relative path.
 */
using ZwXML;
using WelroVex;
using WelroVex.Packers;


namespace EvviBex
{
	/// <summary>
	/// The fields are public and not readonly, so an assignment anywhere changes the path seen by
	/// every later reader.
	/// </summary>
	internal static class ProfilePathes
	{
		/// <summary>
		/// Each lookup result is computed once per type initialization; a later change to
		/// CurrentZwMigrateXML does not refresh these values.
		/// </summary>
		public static XMLPath sMenuFilePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "MenuFile");
		public static XMLPath sLogFilePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "LogFile");
		public static XMLPath sAutoSavePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "AutoSave");
		public static XMLPath sXrefPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "Xref");
		public static XMLPath sDCTCUSTPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "DCTCUST");
		public static XMLPath sZwCADLogFilePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "ZwCADLogFile");
		public static XMLPath sColorBookPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "ColorBook");
		public static XMLPath sPlotConfigPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "PlotConfig");
		public static XMLPath sPMPPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "PMP");
		public static XMLPath sPlotLogPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "PlotLog");
		public static XMLPath sPrintStylePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "PrintStyle");
		public static XMLPath sPlotToFilePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "PlotToFile");
		public static XMLPath sProfileStoragePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "ProfileStorage");
		public static XMLPath sRegisteredToolsPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "RegisteredTools");
		public static XMLPath sTemplatePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "Template");
		public static XMLPath sToolPalettePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "ToolPalette");
		public static XMLPath sSearchPathPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "SearchPath");
		public static XMLPath sMenuLoadPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "MenuLoad");
		public static XMLPath sFontMapPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "FontMap");
		public static XMLPath sStartupPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "Startup");
		public static XMLPath sPlogStampPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "PlogStamp");
		public static XMLPath sCUIXPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "CUIX");
		/// <summary>
		/// This field has no lookup and stays null until some code assigns it, so readers must
		/// check for null.
		/// </summary>
		public static XMLPath sSTDCUIXPath = null;
		public static XMLPath sHelpPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "Help");
		public static XMLPath sApploadHistoryPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "ApploadHistory");
		public static XMLPath sPlotSpoolerPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "PlotSpooler");
		public static XMLPath sTempPrefixPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "TempPrefix");
		public static XMLPath sAppLoadMainDlgPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "AppLoadMainDlg");
		public static XMLPath sMlnStyleInitPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "MlnStyleInit");
		public static XMLPath sDwgFileDlgInitPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "DwgFileDlgInit");
		public static XMLPath sSelectFileInitPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "SelectFileInit");
		/// <summary>
		/// The lookup key keeps its "m_" prefix even though the field name drops it; renaming the
		/// field does not change the key.
		/// </summary>
		public static XMLPath sLoadFileDlgInitPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "m_LoadFileDlgInit");
		public static XMLPath sRibbonUIFilePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "RibbonUIFile");
		public static XMLPath sImageCacheSearchPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "ImageCacheSearch");
		public static XMLPath sImageCachePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "ImageCache");
		public static XMLPath sAppPlusFilePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "AppPlusFile");
		public static XMLPath sCustomIconsPathPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "CustomIconsPath");
		public static XMLPath sEnterpriseCuiFilePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(ZwMigratorXML.CurrentZwMigrateXML, "EnterpriseCuiFile");
		/// <summary>
		/// This path is built directly from a fixed nested key and does not depend on
		/// CurrentZwMigrateXML.
		/// </summary>
		public static XMLPath sCustomCusFilePath = new XMLPath("UserInterfaceSettings\\ChangeDictionariesDialog\\CustomDictionaries");
	}
}
