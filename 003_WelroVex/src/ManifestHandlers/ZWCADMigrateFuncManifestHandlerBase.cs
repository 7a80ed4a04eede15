/*
 * Abstract base for ZWCAD migration manifest handlers that resolves, per target version, the XML
 * paths its subclasses match against. The full constructor hands a ProfileXMLPathComparer and the
 * two item handlers to the base class and keeps the version and context. It then calls
 * SetMoudleRegisteName, which loads that version's migration XML and fills the static XMLPath and
 * version fields from it. Because those fields are static, every construction overwrites values
 * shared by all handler instances and subclasses, so the handler built last decides them. The
 * parameterless constructor skips this step. The class also holds static file-search patterns and
 * a shared flag for subclasses.
 */
namespace WelroVex.ManifestHandlers
{
    using System;
    using ZwXML;
    using Element = ZwXML.Element;
    using Version = System.Version;
    using System.Xml;

    public abstract class ZWCADMigrateFuncManifestHandlerBase : ZWCADMigrateManifestHandlerBase
    {
        /// <summary>
        /// Stays Unkown when the parameterless constructor is used.
        /// </summary>
        private ZaldeLixVer m_handleVer = ZaldeLixVer.Unkown;

        /// <summary>
        /// Null unless the full constructor ran.
        /// </summary>
        protected ZaldeLixMigrateContext m_migctx = null;

        #region Func Handlers

        #region Approxy section
        /// <summary>
        /// Each path starts empty. SetMoudleRegisteName replaces it with the entry looked up under
        /// the matching module name, for example "MenuFile" for this field.
        /// </summary>
        protected static XMLPath m_MenuFilePath = new XMLPath();
        protected static XMLPath m_LogFilePath = new XMLPath();
        protected static XMLPath m_AutoSavePath = new XMLPath();
        protected static XMLPath m_XrefPath = new XMLPath();
        protected static XMLPath m_DCTCUSTPath = new XMLPath();
        protected static XMLPath m_ZwCADLogFilePath = new XMLPath();
        protected static XMLPath m_ColorBookPath = new XMLPath();
        protected static XMLPath m_PlotConfigPath = new XMLPath();
        protected static XMLPath m_PMPPath = new XMLPath();
        protected static XMLPath m_PlotLogPath = new XMLPath();
        protected static XMLPath m_PrintStylePath = new XMLPath();
        protected static XMLPath m_PlotToFilePath = new XMLPath();
        protected static XMLPath m_ProfileStoragePath = new XMLPath();
        protected static XMLPath m_RegisteredToolsPath = new XMLPath();
        protected static XMLPath m_TemplatePath = new XMLPath();
        protected static XMLPath m_ToolPalettePath = new XMLPath();
        protected static XMLPath m_SearchPathPath = new XMLPath();
        protected static XMLPath m_MenuLoadPath = new XMLPath();
        protected static XMLPath m_FontMapPath = new XMLPath();
        protected static XMLPath m_StartupPath = new XMLPath();
        protected static XMLPath m_PlogStampPath = new XMLPath();
        protected static XMLPath m_CUIXPath = new XMLPath();
        /// <summary>
        /// Starts null rather than as an empty path, and SetMoudleRegisteName does not assign it,
        /// so code that reads it must allow for null.
        /// </summary>
        protected static XMLPath m_STDCUIXPath = null;
        protected static XMLPath m_CustomResFilePath = new XMLPath();
        protected static XMLPath m_CustomCusFilePath = new XMLPath();
        protected static XMLPath m_HelpPath = new XMLPath();
        protected static XMLPath m_ApploadHistoryPath = new XMLPath();
        protected static XMLPath m_PlotSpoolerPath = new XMLPath();
        protected static XMLPath m_TempPrefixPath = new XMLPath();
        protected static XMLPath m_AppLoadMainDlgPath = new XMLPath();
        protected static XMLPath m_MlnStyleInitPath = new XMLPath();
        protected static XMLPath m_DwgFileDlgInitPath = new XMLPath();
        protected static XMLPath m_SelectFileInitPath = new XMLPath();
        protected static XMLPath m_LoadFileDlgInitPath = new XMLPath();
        protected static XMLPath m_RibbonUIFilePath = new XMLPath();
        protected static XMLPath m_ImageCacheSearchPath = new XMLPath();
        protected static XMLPath m_ImageCachePath = new XMLPath();
        protected static XMLPath m_AppPlusFilePath = new XMLPath();
		protected static XMLPath m_WSCURRENT = new XMLPath();

        /// <summary>
        /// Version as read from the migration XML, which can be null. m_CurVer copies it and falls
        /// back to a fixed value for two releases.
        /// </summary>
        protected static Version m_ModVersion = null;
        protected static Version m_CurVer = null;

        #endregion

        /// <summary>
        /// Fixed path that is not looked up in the migration XML, so it keeps this value across
        /// every SetMoudleRegisteName call. ZWCADUserConfigMigrateHandlersBase registers its
        /// profile storage handler on it.
        /// </summary>
        protected static XMLPath m_UserConfigProfileStoragePath = new XMLPath(@"UserConfig\Config\ProfileStorage");

        /// <summary>
        /// Shared migration document, replaced by each SetMoudleRegisteName call.
        /// </summary>
        protected static XmlDocument targetMigrateFile = new XmlDocument();

        #endregion

        /// <summary>
        /// handleVer selects which migration XML SetMoudleRegisteName loads, and ctx is passed to
        /// the same reader.
        /// </summary>
        public ZWCADMigrateFuncManifestHandlerBase(ZaldeLixVer handleVer, ZaldeLixMigrateContext ctx, ProgressService ProgressSvc, WelroVex.MigrateManifastReader.ManifastItemHandler hBegin
                    , WelroVex.MigrateManifastReader.ManifastItemHandler hLine)
            : base(new WelroVex.MigrateManifastReader.ProfileXMLPathComparer(), ProgressSvc, hBegin, hLine)
        {
            m_handleVer = handleVer;
            m_migctx = ctx;

            SetMoudleRegisteName (m_handleVer, ctx);
        }

        /// <summary>
        /// Leaves the handler version Unkown and the context null. All static paths and versions
        /// keep whatever an earlier construction set them to.
        /// </summary>
        public ZWCADMigrateFuncManifestHandlerBase()
            : base()
        {
                        
        }

        protected void SetMoudleRegisteName (ZaldeLixVer handleVer, ZaldeLixMigrateContext ctx)
        {
            // Must be loaded first, because every lookup below reads this document.
            targetMigrateFile = ZwMigratorXML.MigrateXMLReader(handleVer, ctx);

            m_MenuFilePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "MenuFile");
            m_LogFilePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "LogFile");
            m_AutoSavePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "AutoSave");
            m_XrefPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "Xref");
            m_DCTCUSTPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "DCTCUST");
            m_ZwCADLogFilePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "ZwCADLogFile");
            m_ColorBookPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "ColorBook");
            m_PlotConfigPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "PlotConfig");
            m_PMPPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "PMP");
            m_PlotLogPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "PlotLog");
            m_PrintStylePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "PrintStyle");
            m_PlotToFilePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "PlotToFile");
            m_ProfileStoragePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "ProfileStorage");
            m_RegisteredToolsPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "RegisteredTools");
            m_TemplatePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "Template");
            m_ToolPalettePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "ToolPalette");
            m_SearchPathPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "SearchPath");
            m_MenuLoadPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "MenuLoad");
            m_FontMapPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "FontMap");
            m_StartupPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "Startup");
            m_PlogStampPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "PlogStamp");
            m_CUIXPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "CUIX");
            // These two paths are fixed strings rather than lookups, so they are the same for
            // every target version.
            m_CustomResFilePath = new XMLPath(@"CommonSettings\CustomResFile");
            m_CustomCusFilePath = new XMLPath(@"UserInterfaceSettings\ChangeDictionariesDialog\CustomDictionaries");
            m_HelpPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "Help");
            m_ApploadHistoryPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "ApploadHistory");
            m_PlotSpoolerPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "PlotSpooler");
            m_TempPrefixPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "TempPrefix");
            m_AppLoadMainDlgPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "AppLoadMainDlg");
            m_MlnStyleInitPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "MlnStyleInit");
            m_DwgFileDlgInitPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "DwgFileDlgInit");
            m_SelectFileInitPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "SelectFileInit");
            m_LoadFileDlgInitPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "LoadFileDlgInit");
            m_RibbonUIFilePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "RibbonUIFile");
            m_ImageCacheSearchPath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "ImageCacheSearch");
            m_ImageCachePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "ImageCache");
            m_AppPlusFilePath = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "AppPlusFile");
            m_WSCURRENT = ZwMigratorXML.AcquireTargetVerModuleRegPath(targetMigrateFile, "WSCURRENT");
            m_ModVersion = ZwMigratorXML.AcquireVersion(targetMigrateFile);
            // Starts from the document's version, and only a null result triggers the fallback
            // below.
            m_CurVer = m_ModVersion;
            // Falls back by version name: ZWCAD_2018 gives 18.0 and ZWCAD_2019 gives 19.0. Any
            // other version with no version in the XML leaves m_CurVer null. m_ModVersion was
            // assigned before this step, so it stays null in the fallback cases.
            if (m_CurVer == null)
            {
                if (handleVer.value() == "ZWCAD_2018")
                {
                    m_CurVer = new System.Version("18.0");
                }
                else if (handleVer.value() == "ZWCAD_2019")
                {
                    m_CurVer = new System.Version("19.0");
                }
            }
            
        }

        /// <summary>
        /// Wildcard patterns for file searches, grouped by the kind of resource being migrated.
        /// </summary>
        protected static readonly string[] sPrintStyleSearchExts = new string[] { @"*.ctb", @"*.stb" };
        protected static readonly string[] sToolPaletteSearchExts = new string[] { @"*.png", @"*.jpg", @"*.bmp",@"*.gif", @"*.tif", @"*.tiff" };
        protected static readonly string[] sFontShapeSearchExts = new string[] { "*.shx", "*.shp" };
        protected static readonly string[] sMenuResSearchExts = new string[] { "*.ico", "*.bmp" };
        protected static readonly string[] sPatternSearchExts = new string[] { "*.pat" };
        protected static readonly string[] sLinetypeSearchExts = new string[] { "*.lin" };
        protected static readonly string[] sMLinetypeSearchExts = new string[] { "*.mln" };
        /// <summary>
        /// Unlike its neighbours, this array holds bare dotted extensions with no leading wildcard.
        /// </summary>
        protected static readonly string[] sMenuLoadExts = new string[] { ".mnu", ".mns", ".dll", ".mnl" };
        protected static readonly string[] sIniTypeSetExts = new string[] { @"*.ini" };
        protected static readonly string[] sSystemColorSearchExts = new string[] { @"*.acb" };
        protected static readonly string[] sTemplateSearchExts = new string[] { "*.dwt", "*.dst", "*.dgn" };

        protected static readonly string[] sDicExts = new string[] { "*.aff", "*.dic" };

        /// <summary>
        /// Static, so once it is set every handler sees the new value. It starts false.
        /// </summary>
        protected static bool IsPrintStyleWriteRegistry = false;
    }
}
