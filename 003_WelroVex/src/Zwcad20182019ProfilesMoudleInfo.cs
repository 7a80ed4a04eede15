/*
 * Maps short setting names to XMLPath locations of nodes in a profile XML document, for example
 * "LogFile" to Config\LOGFILEPATH. The XMLPath objects are created once as static fields.
 * BulidZWcadFormerMoudelDic loads all 37 of them into one shared dictionary, and
 * GetFormerProfilesMoudel fills that dictionary on first use and then answers lookups from it. The
 * dictionary and the path fields are the only state the class keeps.
 */
using System.Collections.Generic;
using System.Linq;
using ZwXML;
namespace WelroVex
{
    internal static class Zwcad20182019ProfilesMoudleInfo
    {
        #region ZwCAD2018&2019配置方案节点信息
        /// <summary>
        /// 包含部分配置和用户自定义路径的文件扩展名 
        /// </summary>
        private static XMLPath m_DefaultMenuFilePath = new XMLPath(@"CommonSettings\MenuFile");
        /// <summary>
        /// Most paths are chains of node names separated by backslashes, grouped under Config,
        /// CommonSettings or UserInterfaceSettings. Each XMLPath instance is shared by every lookup
        /// that returns it.
        /// </summary>
        private static XMLPath m_DefaultLogFilePath = new XMLPath(@"Config\LOGFILEPATH");
        private static XMLPath m_DefaultAutoSavePath = new XMLPath(@"Config\SAVEFILEPATH");
        private static XMLPath m_DefaultXrefPath = new XMLPath(@"Config\XLOADPATH");
        private static XMLPath m_DefaultDCTCUSTPath = new XMLPath(@"Config\DCTCUST");
        private static XMLPath m_DefaultZwCADLogFilePath = new XMLPath(@"Config\ZWCADLOGFILE");
        private static XMLPath m_DefaultColorBookPath = new XMLPath(@"Config\ColorBookLocation");
        private static XMLPath m_DefaultPlotConfigPath = new XMLPath(@"Config\PLOTCONFIGPATH");
        private static XMLPath m_DefaultPMPPath = new XMLPath(@"Config\PLOTDESCRIPTIONPATH");
        private static XMLPath m_DefaultPlotLogPath = new XMLPath(@"Config\PlotLogPath");
        private static XMLPath m_DefaultPrintStylePath = new XMLPath(@"Config\PLOTSTYLEPATH");
        /// <summary>
        /// The node name contains a space and is kept exactly as written.
        /// </summary>
        private static XMLPath m_DefaultPlotToFilePath = new XMLPath(@"Config\PlotToFile Location");
        private static XMLPath m_DefaultProfileStoragePath = new XMLPath(@"Config\ProfileStorage");
        private static XMLPath m_DefaultRegisteredToolsPath = new XMLPath(@"Config\RegisteredToolsPath");
        private static XMLPath m_DefaultTemplatePath = new XMLPath(@"Config\ZWCADTEMPLATEPATH");
        private static XMLPath m_DefaultToolPalettePath = new XMLPath(@"Config\TOOLPALETTEPATH");
        private static XMLPath m_DefaultSearchPathPath = new XMLPath(@"Config\ZWCADSEARCHPATH");
        /// <summary>
        /// A single node name with no parent group.
        /// </summary>
        private static XMLPath m_DefaultMenuLoadPath = new XMLPath(@"Menus");
        private static XMLPath m_DefaultFontMapPath = new XMLPath(@"Config\FONTMAP");
        private static XMLPath m_DefaultStartupPath = new XMLPath(@"UserInterfaceSettings\Appload\Startup");
        private static XMLPath m_DefaultPlogStampPath = new XMLPath(@"Config\PLOTSTAMPFILENAME");
        private static XMLPath m_DefaultCUIXPath = new XMLPath(@"CommonSettings\MainCuiFile");
        private static XMLPath m_DefaultHelpPath = new XMLPath(@"Config\ZWCADHELPPATH");
        private static XMLPath m_DefaultApploadHistoryPath = new XMLPath(@"UserInterfaceSettings\Appload\History");
        private static XMLPath m_DefaultPlotSpoolerPath = new XMLPath(@"CommonSettings\PlotSpoolerDirectory");
        private static XMLPath m_DefaultTempPrefixPath = new XMLPath(@"CommonSettings\TEMPPREFIX");
        private static XMLPath m_DefaultAppLoadMainDlgPath = new XMLPath(@"UserInterfaceSettings\Appload\MainDialog");
        private static XMLPath m_DefaultMlnStyleInitPath = new XMLPath(@"UserInterfaceSettings\SaveMultiLineStyle\InitialDirectory");
        private static XMLPath m_DefaultDwgFileDlgInitPath = new XMLPath(@"UserInterfaceSettings\DrawingPathDlg\InitialDirectory");
        /// <summary>
        /// Another node name with a space, kept exactly as written.
        /// </summary>
        private static XMLPath m_DefaultSelectFileInitPath = new XMLPath(@"UserInterfaceSettings\Select File\InitialDirectory");
        private static XMLPath m_DefaultLoadFileDlgInitPath = new XMLPath(@"UserInterfaceSettings\LoadLtypeFileDialog\InitialDirectory");
        private static XMLPath m_DefaultRibbonUIFilePath = new XMLPath(@"CommonSettings\RibbonUIFile");
        private static XMLPath m_DefaultImageCacheSearchPath = new XMLPath(@"Config\RICACHESEARCHPATH");
        private static XMLPath m_DefaultImageCachePath = new XMLPath(@"Config\RICachePath");
        private static XMLPath m_DefaultAppPlusFilePath = new XMLPath(@"CommonSettings\AppPlusFile");
        private static XMLPath m_DefaultWSCURRENTPath = new XMLPath(@"Config\WSCURRENT");
        #endregion
        /// <summary>
        /// 包含部分配置和用户自定义路径的文件扩展名 ,存在多配置的节点
        /// </summary>
        private static XMLPath m_DefaultUserConfigProfileStoragePath = new XMLPath(@"UserConfig\Config\ProfileStorage");


        /// <summary>
        /// 以异版高版本的配置方案为基础设计的自定义路径
        /// </summary>
        private static Dictionary<string, XMLPath> ZWcadFormerVerMoudeDic = new Dictionary<string, XMLPath>();

        /// <summary>
        /// Adds all 37 name/path pairs and returns the shared dictionary itself, so changes a
        /// caller makes to the result are seen by later lookups. Dictionary.Add throws
        /// ArgumentException for a key already present, so this may run only while the dictionary
        /// is empty; a second direct call throws at the first Add.
        /// </summary>
        public static Dictionary<string, XMLPath> BulidZWcadFormerMoudelDic()
        {
            // Keys are plain identifiers, mostly the field name without the m_Default prefix and
            // the Path suffix. Lookups compare them case-sensitively with the default string
            // comparer.
            ZWcadFormerVerMoudeDic.Add("MenuFile", m_DefaultMenuFilePath);
            ZWcadFormerVerMoudeDic.Add("LogFile", m_DefaultLogFilePath);
            ZWcadFormerVerMoudeDic.Add("AutoSave", m_DefaultAutoSavePath);
            ZWcadFormerVerMoudeDic.Add("Xref", m_DefaultXrefPath);
            ZWcadFormerVerMoudeDic.Add("DCTCUST", m_DefaultDCTCUSTPath);
            ZWcadFormerVerMoudeDic.Add("ZwCADLogFile", m_DefaultZwCADLogFilePath);
            ZWcadFormerVerMoudeDic.Add("ColorBook", m_DefaultColorBookPath);
            ZWcadFormerVerMoudeDic.Add("PlotConfig", m_DefaultPlotConfigPath);
            ZWcadFormerVerMoudeDic.Add("PMP", m_DefaultPMPPath);
            ZWcadFormerVerMoudeDic.Add("PlotLog", m_DefaultPlotLogPath);
            ZWcadFormerVerMoudeDic.Add("PrintStyle", m_DefaultPrintStylePath);
            ZWcadFormerVerMoudeDic.Add("PlotToFile", m_DefaultPlotToFilePath);
            ZWcadFormerVerMoudeDic.Add("ProfileStorage", m_DefaultProfileStoragePath);
            ZWcadFormerVerMoudeDic.Add("RegisteredTools", m_DefaultRegisteredToolsPath);
            ZWcadFormerVerMoudeDic.Add("Template", m_DefaultTemplatePath);
            ZWcadFormerVerMoudeDic.Add("ToolPalette", m_DefaultToolPalettePath);
            ZWcadFormerVerMoudeDic.Add("SearchPath", m_DefaultSearchPathPath);
            ZWcadFormerVerMoudeDic.Add("MenuLoad", m_DefaultMenuLoadPath);
            ZWcadFormerVerMoudeDic.Add("FontMap", m_DefaultFontMapPath);
            ZWcadFormerVerMoudeDic.Add("Startup", m_DefaultStartupPath);
            ZWcadFormerVerMoudeDic.Add("PlogStamp", m_DefaultPlogStampPath);
            ZWcadFormerVerMoudeDic.Add("CUIX", m_DefaultCUIXPath);
            ZWcadFormerVerMoudeDic.Add("Help", m_DefaultHelpPath);
            ZWcadFormerVerMoudeDic.Add("ApploadHistory", m_DefaultApploadHistoryPath);
            ZWcadFormerVerMoudeDic.Add("PlotSpooler", m_DefaultPlotSpoolerPath);
            ZWcadFormerVerMoudeDic.Add("TempPrefix", m_DefaultTempPrefixPath);
            ZWcadFormerVerMoudeDic.Add("AppLoadMainDlg", m_DefaultAppLoadMainDlgPath);
            ZWcadFormerVerMoudeDic.Add("MlnStyleInit", m_DefaultMlnStyleInitPath);
            ZWcadFormerVerMoudeDic.Add("DwgFileDlgInit", m_DefaultDwgFileDlgInitPath);
            ZWcadFormerVerMoudeDic.Add("SelectFileInit", m_DefaultSelectFileInitPath);
            ZWcadFormerVerMoudeDic.Add("LoadFileDlgInit", m_DefaultLoadFileDlgInitPath);
            ZWcadFormerVerMoudeDic.Add("RibbonUIFile", m_DefaultRibbonUIFilePath);
            ZWcadFormerVerMoudeDic.Add("ImageCacheSearch", m_DefaultImageCacheSearchPath);
            ZWcadFormerVerMoudeDic.Add("ImageCache", m_DefaultImageCachePath);
            ZWcadFormerVerMoudeDic.Add("AppPlusFile", m_DefaultAppPlusFilePath);
            ZWcadFormerVerMoudeDic.Add("WSCURRENT", m_DefaultWSCURRENTPath);
            // The only key that keeps the Path suffix of its field name.
            ZWcadFormerVerMoudeDic.Add("UserConfigProfileStoragePath", m_DefaultUserConfigProfileStoragePath);
            return ZWcadFormerVerMoudeDic;
        }
        /// <summary>
        /// 查询领算法方案的Moudel 
        /// </summary>
        /// <param name="moudleName"></param>
        /// <returns></returns>
        public static XMLPath GetFormerProfilesMoudel(string moudleName)
        {
            // An empty count serves as the not-built flag, so the first lookup builds the table
            // and later lookups reuse it.
            if (ZWcadFormerVerMoudeDic.Count == 0) BulidZWcadFormerMoudelDic();

            // Unknown names, including ones that differ only in letter case, return null instead
            // of throwing. A null name makes the dictionary's key check throw
            // ArgumentNullException.
            if (ZWcadFormerVerMoudeDic.Keys.Contains(moudleName))
                return ZWcadFormerVerMoudeDic[moudleName];
            else
                return null;
        }
    }
}
