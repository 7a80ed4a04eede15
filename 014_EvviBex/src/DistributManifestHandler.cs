/*
 * Walks a migration manifest and, for each profile section the migration config selects, copies
 * the packed files into folders of the target product and writes the section into the product's
 * profile registry entry. InitializeHandlers maps each section path either to a distributing
 * handler or to one that strips the section's children, and maps a fixed list of paths to a
 * handler that does nothing. Each distributing handler checks its flag again, builds a destination
 * folder from the context and the distributor's version and language, and calls
 * DistributeFileWithHintMsg. That method reports progress, hands the element to
 * DistributLogic.DistributeFiles and then writes the registry. Errors are passed to the
 * distributor's HandleSysException instead of escaping. The search path section also merges the
 * existing ZWCADSEARCHPATH value with the manifest's before writing it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using WelroVex;
using WelroVex.Distributor;
using WelroVex.ManifestHandlers;
using static WelroVex.MigrateManifastReader;

using ZwXML;
using ZwXMLWin;

namespace EvviBex
{
    /// <summary>
    /// Manifest handler that distributes files through one distributor instance, held for the
    /// object's lifetime and used by every handler.
    /// </summary>
    public class DistributManifestHandler : ZWCADMigrateManifestHandlerBase
    {
        /// <summary>
        /// Supplies the migration config flags, the target version and language used for
        /// destination folders, the source file lookup and the exception sink.
        /// </summary>
        private ZwAppConfigZipFileDistributorBase m_distributor;

        /// <summary>
        /// Paths are matched with ProfileXMLPathComparer. Elements with no registered handler fall
        /// to the two static defaults passed here.
        /// </summary>
        public DistributManifestHandler(ZwAppConfigZipFileDistributorBase distributor, ProgressService ProgressSvc)
            : base(new ProfileXMLPathComparer(), ProgressSvc, DefaultBeginElmHandler, DefaultManifestHandler)
        {
            m_distributor = distributor;
        }

        /// <summary>
        /// Default begin-element handler given to the base class; it takes no action.
        /// </summary>
        protected static void DefaultBeginElmHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
        }

        /// <summary>
        /// Default handler for manifest elements without a specific handler: writes the element
        /// under the current version and language profile entry, not in append mode.
        /// </summary>
        protected static void DefaultManifestHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            MigrateRegistryUtility.WriteRegistry(ctx, elm, ctx.ZaldeLixProductProfileRegistryEntry(ctx.CurrentVersion, ctx.CurrentLanguage), false, true);
        }

        /// <summary>
        /// Read from the migrator app singleton on each access, not from m_distributor. Registry
        /// writes use ctx.CurrentVersion, while destination folders use m_distributor.Version.
        /// </summary>
        public override ZaldeLixVer CurrentVersion
        {
            get
            {
                return ZwMigratorApp.GetMigApp().CurrentVersion;
            }
        }

        public override ZaldeLixVer FromVersion
        {
            get
            {
                return ZwMigratorApp.GetMigApp().FromVersion;
            }
        }

        public override void InitializeHandlers()
        {
            // Each section below is tested against a bit of this flag set. A set bit registers the
            // distributing handler; a clear bit registers EatSubElmHandler, so that section's
            // children are removed.
            FileType ft = m_distributor.MigrateContext.MigrationConfig;

            if (ft.HasFlag(FileType.ToolPalette))
                AddElmBeginHandler(ProfilePathes.sToolPalettePath, new ManifastItemHandler(HandleToolPaletteDistributing));
            else
                AddElmBeginHandler(ProfilePathes.sToolPalettePath, new ManifastItemHandler(EatSubElmHandler));

            if (ft.HasFlag(FileType.PlotConfig))
                AddElmBeginHandler(ProfilePathes.sPlotConfigPath, new ManifastItemHandler(HandlePlotConfigDistributing));
            else
                AddElmBeginHandler(ProfilePathes.sPlotConfigPath, new ManifastItemHandler(EatSubElmHandler));

            if (ft.HasFlag(FileType.Pmp))
                AddElmBeginHandler(ProfilePathes.sPMPPath, new ManifastItemHandler(HandlePMPDistributing));
            else
                AddElmBeginHandler(ProfilePathes.sPMPPath, new ManifastItemHandler(EatSubElmHandler));

            if (ft.HasFlag(FileType.PrintStyle))
                AddElmBeginHandler(ProfilePathes.sPrintStylePath, new ManifastItemHandler(HandlePrintStyleDistributing));
            else
                AddElmBeginHandler(ProfilePathes.sPrintStylePath, new ManifastItemHandler(EatSubElmHandler));

            // One search path section carries six file types, so its handler is registered if any
            // one of them is selected. Filtering per file type happens later, by extension, in
            // HandleFilesInSearchPath.
            if (ft.HasFlag(FileType.FontAndShape) || 
                    ft.HasFlag(FileType.Linetype)
                    || ft.HasFlag(FileType.MlineStyle)
                    || ft.HasFlag(FileType.PatternType)
                    || ft.HasFlag(FileType.IniTypeSet)
                    || ft.HasFlag(FileType.SystemColor))
                AddElmBeginHandler(ProfilePathes.sSearchPathPath, new ManifastItemHandler(HandleSearchPathDistributing));
            else
                AddElmBeginHandler(ProfilePathes.sSearchPathPath, new ManifastItemHandler(EatSubElmHandler));

            if (ft.HasFlag(FileType.FontReplaceMapping))
                AddElmBeginHandler(ProfilePathes.sFontMapPath, new ManifastItemHandler(HandleFontMapDistributing));
            else
                AddElmBeginHandler(ProfilePathes.sFontMapPath, new ManifastItemHandler(EatSubElmHandler));

            if (ft.HasFlag(FileType.DWGTemplate))
                AddElmBeginHandler(ProfilePathes.sTemplatePath, new ManifastItemHandler(HandleTemplateDistributing));
            else
                AddElmBeginHandler(ProfilePathes.sTemplatePath, new ManifastItemHandler(EatSubElmHandler));

            if (ft.HasFlag(FileType.PlotStamp))
                AddElmBeginHandler(ProfilePathes.sPlogStampPath, new ManifastItemHandler(HandlePlotStampDistributing));
            else
                AddElmBeginHandler(ProfilePathes.sPlogStampPath, new ManifastItemHandler(EatSubElmHandler));

            // The dictionary path and the custom dictionary file path both depend on the single
            // CustomDictionary flag.
            if (ft.HasFlag(FileType.CustomDictionary))
                AddElmBeginHandler(ProfilePathes.sDCTCUSTPath, new ManifastItemHandler(HandleDCTCUSTPathDestributing));
            else
                AddElmBeginHandler(ProfilePathes.sDCTCUSTPath, new ManifastItemHandler(EatSubElmHandler));

            if (ft.HasFlag(FileType.CustomDictionary))
                AddElmBeginHandler(ProfilePathes.sCustomCusFilePath, new ManifastItemHandler(HandleCustomDCTCUSTPathDestributing));
            else
                AddElmBeginHandler(ProfilePathes.sCustomCusFilePath, new ManifastItemHandler(EatSubElmHandler));

            if (ft.HasFlag(FileType.CUIX))
            {
                AddElmBeginHandler(ProfilePathes.sCUIXPath, new ManifastItemHandler(HandleCUIXPathDestributing));
                // The STD path is derived from the text of the main CUIX path. For example, a path
                // ending in MainCuiFile becomes the same path ending in STDMainCuiFile.
                string sCUIXPathVal = ProfilePathes.sCUIXPath.ToString();
                string sSTDCUIXPathVal = sCUIXPathVal.Replace("MainCuiFile", "STDMainCuiFile");
                // If the main path holds no MainCuiFile segment, the replace returns an equal
                // string and no STD handler is added. When the flag is clear, only the main path
                // is mapped to EatSubElmHandler.
                if (!sSTDCUIXPathVal.Equals(sCUIXPathVal))
                {
                    // Sets sSTDCUIXPath on ProfilePathes, so the derived path is visible to other
                    // code through that type, not only to this handler.
                    ProfilePathes.sSTDCUIXPath = new XMLPath(sSTDCUIXPathVal);
                    AddElmBeginHandler(ProfilePathes.sSTDCUIXPath, new ManifastItemHandler(HandleCUIXPathDestributing));
                }
            }
            else
                AddElmBeginHandler(ProfilePathes.sCUIXPath, new ManifastItemHandler(EatSubElmHandler));

            if (ft.HasFlag(FileType.ProfileStorage))
                AddElmBeginHandler(ProfilePathes.sProfileStoragePath, new ManifastItemHandler(HandleProfileStorageDistributing));
            else
                AddElmBeginHandler(ProfilePathes.sProfileStoragePath, new ManifastItemHandler(EatSubElmHandler));

            if (ft.HasFlag(FileType.RegisteredTools))
                AddElmBeginHandler(ProfilePathes.sRegisteredToolsPath, new ManifastItemHandler(HandleRegisteredToolsDistributing));
            else
                AddElmBeginHandler(ProfilePathes.sRegisteredToolsPath, new ManifastItemHandler(EatSubElmHandler));

            // A single delegate instance is shared by all these line handlers. The handler has an
            // empty body, so these paths get no processing here.
            ManifastItemHandler ignoreH = new ManifastItemHandler(IgnorePathHandler);
            AddElmLineHandler(ProfilePathes.sHelpPath, ignoreH);
            AddElmLineHandler(ProfilePathes.sApploadHistoryPath, ignoreH);
            AddElmLineHandler(ProfilePathes.sPlotSpoolerPath, ignoreH);
            AddElmLineHandler(ProfilePathes.sTempPrefixPath, ignoreH);
            AddElmLineHandler(ProfilePathes.sAppLoadMainDlgPath, ignoreH);
            AddElmLineHandler(ProfilePathes.sMlnStyleInitPath, ignoreH);
            AddElmLineHandler(ProfilePathes.sDwgFileDlgInitPath, ignoreH);
            AddElmLineHandler(ProfilePathes.sSelectFileInitPath, ignoreH);
            AddElmLineHandler(ProfilePathes.sLoadFileDlgInitPath, ignoreH);
            AddElmLineHandler(ProfilePathes.sRibbonUIFilePath, ignoreH);
            AddElmLineHandler(ProfilePathes.sImageCacheSearchPath, ignoreH);
            AddElmLineHandler(ProfilePathes.sImageCachePath, ignoreH);
            AddElmLineHandler(ProfilePathes.sLogFilePath, ignoreH);
            AddElmLineHandler(ProfilePathes.sAutoSavePath, ignoreH);
            AddElmLineHandler(ProfilePathes.sXrefPath, ignoreH);
            AddElmLineHandler(ProfilePathes.sPlotLogPath, ignoreH);
            AddElmLineHandler(ProfilePathes.sColorBookPath, ignoreH);
            AddElmLineHandler(ProfilePathes.sPlotToFilePath, ignoreH);
            AddElmLineHandler(ProfilePathes.sZwCADLogFilePath, ignoreH);
            AddElmLineHandler(ProfilePathes.sAppPlusFilePath, ignoreH);
            AddElmLineHandler(ProfilePathes.sCustomIconsPathPath, ignoreH);
            AddElmLineHandler(ProfilePathes.sEnterpriseCuiFilePath, ignoreH);
        }

        /// <summary>
        /// Strips all children but keeps the element. A null element is tolerated.
        /// </summary>
        protected void EatSubElmHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (elm != null)
            {
                elm.RemoveAllSubElement();
            }
        }

        protected void IgnorePathHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
        }

        /// <summary>
        /// Writes the element under the current version and language profile entry. isAppend is
        /// passed straight to MigrateRegistryUtility.
        /// </summary>
        protected void WriteRegistry(ZaldeLixMigrateContext ctx, Element elm, bool isAppend = false)
        {
            MigrateRegistryUtility.WriteRegistry(ctx, elm, ctx.ZaldeLixProductProfileRegistryEntry(ctx.CurrentVersion, ctx.CurrentLanguage), isAppend, true);
        }

        /// <summary>
        /// Order matters here. The progress message is sent first, even for an empty section. The
        /// method returns before distributing when there are no sub-elements. The registry is
        /// written only after DistributeFiles returns normally, so a throw skips the write and goes
        /// to HandleSysException.
        /// </summary>
        protected void DistributeFileWithHintMsg(
                ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath, string defaultDistributePath,
                FileType ft, string prMsg, string hintMsg, bool bIsFile, HandlePackedFileDelegate fileHandler, bool isAppend = false)
        {
            if (ctx == null || elm == null) return;
            // An empty or whitespace prMsg suppresses the progress notice. The profile storage and
            // registered tools handlers rely on this.
            if (!string.IsNullOrWhiteSpace(prMsg))
                ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("ImportingFiles"), prMsg));
            if (elm.SubElements == null || elm.SubElements.Count <= 0) return;

            try
            {
                // bIsFile and fileHandler are passed through unchanged. A null fileHandler is
                // passed by most handlers; the search path handler supplies
                // HandleFilesInSearchPath.
                DistributLogic.DistributeFiles(
                m_distributor, elm, hintMsg, bIsFile, true, 
                defaultDistributePath, fileHandler, prMsg, ft);

                WriteRegistry(ctx, elm, isAppend);
            }
            catch (Exception ex)
            {
                m_distributor.HandleSysException(ex);
            }
        }

        /// <summary>
        /// Tool palette files go to the support path's ToolPalette subfolder. This is the only
        /// handler that writes the registry in append mode (last argument true).
        /// </summary>
        protected void HandleToolPaletteDistributing(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (ctx == null || elm == null) return;
            if(ctx.MigrationConfig.HasFlag(FileType.ToolPalette))
                DistributeFileWithHintMsg(
                    ctx, elm, xPath,
                    ctx.SupportPath(this.m_distributor.Version, this.m_distributor.Language) + "\\ToolPalette",
                    FileType.ToolPalette,
                    MigResourceUtil.GetString("MDLGToolpalette"),
                    "tool palette files", false, null, 
                    true);
        }

        /// <summary>
        /// Plot configuration files go to the context's plotters folder for the distributor's
        /// version and language.
        /// </summary>
        protected void HandlePlotConfigDistributing(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (ctx == null || elm == null) return;
            if (ctx.MigrationConfig.HasFlag(FileType.PlotConfig))
                DistributeFileWithHintMsg(
                    ctx, elm, xPath,
                    ctx.PlottersPath(this.m_distributor.Version, this.m_distributor.Language),
                    FileType.PlotConfig,
                    MigResourceUtil.GetString("MDLGPlotSetting"),
                    "plotter file", false, null);
        }

        /// <summary>
        /// PMP files go to the context's PMP folder, under the same plot setting progress label as
        /// plot configs.
        /// </summary>
        protected void HandlePMPDistributing(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (ctx == null || elm == null) return;
            if (ctx.MigrationConfig.HasFlag(FileType.Pmp))
                DistributeFileWithHintMsg(
                    ctx, elm, xPath,
                    ctx.PmpPath(this.m_distributor.Version, this.m_distributor.Language),
                    FileType.Pmp,
                    MigResourceUtil.GetString("MDLGPlotSetting"),
                    "PMP file", false, null);
        }

        /// <summary>
        /// Print style files go to the context's print style folder.
        /// </summary>
        protected void HandlePrintStyleDistributing(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (ctx == null || elm == null) return;
            if (ctx.MigrationConfig.HasFlag(FileType.PrintStyle))
                DistributeFileWithHintMsg(
                    ctx, elm, xPath,
                    ctx.PrintstylePath(this.m_distributor.Version, this.m_distributor.Language),
                    FileType.PrintStyle,
                    MigResourceUtil.GetString("MDLGPrintStyle"),
                    "print style file", false, null);
        }

        /// <summary>
        /// Per-file callback handed to DistributLogic as a HandlePackedFileDelegate for search path
        /// sections. It decides, entry by entry, whether to distribute the file and how.
        /// </summary>
        protected void HandleFilesInSearchPath(Element valElm, bool bIsFileName, string originalDir, string finalDir)
        {
            if (valElm != null && valElm.SubElements != null)
            {
                foreach (KeyValuePair<string, Element> pair in valElm.SubElements)
                {
                    Element toDist = pair.Value;

                    // Entries with a null element or empty value are skipped silently.
                    if (toDist != null && !string.IsNullOrEmpty(toDist.Value))
                    {
                        // GetExtension includes the dot, e.g. "a.shx" gives ".shx". A value
                        // without an extension gives an empty string, so nothing below runs for
                        // that entry.
                        string ext = Path.GetExtension(toDist.Value);
                        string fileTypeName = string.Empty;

                        if (!string.IsNullOrEmpty(ext))
                        {
                            // The extension picks the file type, ignoring case. If that type's
                            // flag is clear, or the extension is not one of the six listed, the
                            // entry is skipped with no copy and no log record.
                            if (ext.Equals(".shx", StringComparison.CurrentCultureIgnoreCase)
                                ||
                                ext.Equals(".shp", StringComparison.CurrentCultureIgnoreCase)
                                )
                            {
                                if (!m_distributor.MigrateContext.MigrationConfig.HasFlag(FileType.FontAndShape))
                                    continue;
                                fileTypeName = MigResourceUtil.GetString("MDLGFontAndShapes");
                            }
                            else if (ext.Equals(".pat", StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (!m_distributor.MigrateContext.MigrationConfig.HasFlag(FileType.PatternType))
                                    continue;
                                fileTypeName = MigResourceUtil.GetString("MDLGHatchPatterns");
                            }
                            else if (ext.Equals(".lin", StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (!m_distributor.MigrateContext.MigrationConfig.HasFlag(FileType.Linetype))
                                    continue;
                                fileTypeName = MigResourceUtil.GetString("MDLGLinetype");
                            }
                            else if (ext.Equals(".acb", StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (!m_distributor.MigrateContext.MigrationConfig.HasFlag(FileType.SystemColor))
                                    continue;
                                // Unlike the other branches, this label is a literal, not a
                                // resource string.
                                fileTypeName = "SystemColor";
                            }
                            else if (ext.Equals(".mln", StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (!m_distributor.MigrateContext.MigrationConfig.HasFlag(FileType.MlineStyle))
                                    continue;
                                fileTypeName = MigResourceUtil.GetString("MDLGMlinestyle");
                            }
                            else if (ext.Equals(".ini", StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (!m_distributor.MigrateContext.MigrationConfig.HasFlag(FileType.IniTypeSet))
                                    continue;
                                fileTypeName = MigResourceUtil.GetString("MDLGIniTypeSet");
                            }
                            else
                                continue;

                            // With bIsFileName, the destination comes from the entry value and
                            // finalDir alone. Otherwise originalDir is passed as well.
                            string dest = bIsFileName ?
                                            DistributLogic.ReplacePath(toDist.Value, finalDir)
                                            : DistributLogic.ReplacePath(originalDir, toDist.Value, finalDir);
                            string src = DistributLogic.GetSourceFileLocation(this.m_distributor, toDist.Value);

                            // Entity references are converted after both paths are built, so the
                            // copy and the log both see the converted paths.
                            dest = CommonLogic.EntityRefToPunctuaton(dest);
                            src = CommonLogic.EntityRefToPunctuaton(src);

                            try
                            {
                                // Hatch pattern and linetype files are combined into the
                                // destination through SimpleCombineMigrate. All other types are
                                // copied with CopyFile, passing true.
                                if (ext.Equals(".pat", StringComparison.CurrentCultureIgnoreCase)
                                    || ext.Equals(".lin", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    MigrateFileUtility.SimpleCombineMigrate(m_distributor.MigrateContext, src, dest, true);
                                }
                                else
                                {
                                    CommonLogic.CopyFile(src, dest, true);
                                }
                            }
                            catch (Exception ex)
                            {
                                m_distributor.HandleSysException(ex);
                            }
                            // A separate try block, so the operation is logged even if the copy
                            // above failed. The record has the form
                            // "type,operation,SrcFile:src,DestFile:dest".
                            try
                            {
                                m_distributor.MigrateContext.LogMedia.RecordOperation(
                                        string.Format(
                                            "{0},{1},SrcFile:{2},DestFile:{3}",
                                             fileTypeName,
                                             ZwMigratorApp.GetMigApp().Operation.ToString(),
                                             src, dest),
                                        "Operation"  
                                );
                            }
                            catch (Exception ex)
                            {
                                m_distributor.HandleSysException(ex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Besides distributing the files, merges the ZWCADSEARCHPATH value already in the registry
        /// with the manifest's value and writes the merged list back.
        /// </summary>
        protected void HandleSearchPathDistributing(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (ctx == null || elm == null) return;

            if (ctx.MigrationConfig.HasFlag(FileType.FontAndShape) 
                    || ctx.MigrationConfig.HasFlag(FileType.Linetype)
                    || ctx.MigrationConfig.HasFlag(FileType.MlineStyle)
                    || ctx.MigrationConfig.HasFlag(FileType.PatternType)
                    || ctx.MigrationConfig.HasFlag(FileType.IniTypeSet)
                    || ctx.MigrationConfig.HasFlag(FileType.SystemColor))
            {
                // For TrueTypeFontsMapping|LineTypeDefinition|MlineStyle|HatchPatterns|SystemConfig|SystemColor
                //  1. Distribute these type of file into the destination machine
                //  2. Write the 'ZWCADSEARCHPATH' registry.
                //     Before write the registry, read the destination machine's 'ZWCADSEARCHPATH' registry value,
                //     and combine two value, finally rewrite it back

                HashSet<string> oldPaths = new HashSet<string>();
                // Stays empty if the profile entry is empty or the registry has no value, so then
                // only the manifest's paths are kept.
                string oldSearchPath = string.Empty;
                string migRegStr = ctx.ZaldeLixProductProfileRegistryEntry(ctx.CurrentVersion, ctx.CurrentLanguage);

                if (!string.IsNullOrEmpty(migRegStr))
                {
                    // The registry key is the profile entry, the path separator, then xPath with
                    // its first and last segments dropped.
                    migRegStr = migRegStr + Constan.s_strPathSpliter
                                 + xPath.RemoveFirst().RemoveLast().ToString();

                    oldSearchPath = MigrateFileUtility.GetAbsolutePathFromRegister(ctx, migRegStr, "ZWCADSEARCHPATH");

                    if (!string.IsNullOrEmpty(oldSearchPath))
                    {
                        // Split on ';' with empty pieces dropped, e.g. "C:\A;;D:\B;" yields two
                        // paths.
                        foreach (string p in oldSearchPath.Split(';'))
                        {
                            if (!string.IsNullOrEmpty(p))
                            {
                                oldPaths.Add(p);
                            }
                        }
                    }
                }
                // Called with the FontAndShape type and labels whichever of the six flags is set.
                // Per-type filtering is left to HandleFilesInSearchPath. If it succeeds, this
                // writes the unmerged value once; the merged write below replaces it.
                DistributeFileWithHintMsg(ctx, elm, xPath, 
                    ctx.SupportPath(this.m_distributor.Version, this.m_distributor.Language),
                    FileType.FontAndShape,
                    MigResourceUtil.GetString("MDLGFontAndShapes"),
                    "font and shape file", false, new HandlePackedFileDelegate(HandleFilesInSearchPath));

                //update 'ZWCADSEARCHPATH' registry
                if (!string.IsNullOrEmpty(elm.Value))
                {
                    // The HashSet uses the default comparer, so it keeps entries that differ only
                    // by case.
                    foreach (string p in elm.Value.Split(';'))
                    {
                        if (!string.IsNullOrEmpty(p))
                        {
                            oldPaths.Add(p);
                        }
                    }
                    //remove the duplicate path
                    string newSearchPath = string.Empty;
                    // Distinct with a case-insensitive comparer drops those, keeping one per
                    // group. For example, "C:\A" and "c:\A" leave one entry, and every kept path
                    // is written with a trailing ';'.
                    foreach(string p in oldPaths.Distinct(StringComparer.CurrentCultureIgnoreCase).ToArray())
                    {
                        if(!string.IsNullOrEmpty(p))
                            newSearchPath += p.Trim() + ";";
                    }

                    // elm.Value is replaced so WriteRegistry writes the merged list, not the
                    // manifest's original value.
                    elm.Value = newSearchPath;

                    try
                    {
                        WriteRegistry(ctx, elm, false);
                    }
                    catch (Exception ex)
                    {
                        m_distributor.HandleSysException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first sub-element is read as the font map entry. A bare file name gets the
        /// current config root plus "Support\" in front, e.g. "x.fmp" becomes root +
        /// "Support\x.fmp". The concatenation adds no separator of its own.
        /// </summary>
        protected void HandleFontMapDistributing(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (ctx == null || elm == null) return;

            // An element with no sub-elements is skipped, since ElementAt(0) throws on an
            // empty collection.
            if (elm.SubElements == null || elm.SubElements.Count <= 0) return;
            Element fontmap = elm.SubElements.ElementAt(0).Value;

            // Reads the sub-value attribute after entity references are converted.
            string val = Rules.EntityRefToPunctuaton(fontmap.Attributs[DistributLogic.sSubValueAttName]);

            // GetDirectoryName returns empty for a name with no folder part, which is the only
            // case prefixed. Values that already carry a folder are kept.
            if (!string.IsNullOrEmpty(val) && string.IsNullOrEmpty(Path.GetDirectoryName(val)))
            {
                string currentSupportRoot = ctx.ZaldeLixConfigFilesRoot(ctx.CurrentVersion, ctx.CurrentLanguage, true);
                if (!string.IsNullOrEmpty(currentSupportRoot))
                    val = currentSupportRoot + "Support\\" + val;
            }

            // The attribute is rewritten before the flag check, so the element is changed even
            // when font mapping is not selected.
            fontmap.SetAttribut(DistributLogic.sSubValueAttName, val);

            if (ctx.MigrationConfig.HasFlag(FileType.FontReplaceMapping))
                DistributeFileWithHintMsg(ctx, elm, xPath,
                    ctx.SupportPath(this.m_distributor.Version, this.m_distributor.Language),
                    FileType.FontReplaceMapping,
                    MigResourceUtil.GetString("MDLGFontReplaceMapping"),
                    "font mapping file",
                    true, null);
        }

        /// <summary>
        /// Templates go to the local config files root's Template subfolder.
        /// </summary>
        protected void HandleTemplateDistributing(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (ctx == null || elm == null) return;
            if (ctx.MigrationConfig.HasFlag(FileType.DWGTemplate))
                DistributeFileWithHintMsg(
                    ctx, elm, xPath,
                    ctx.ZaldeLixLocalConfigFilesRoot(this.m_distributor.Version, this.m_distributor.Language) + "\\Template",
                    FileType.DWGTemplate,
                    MigResourceUtil.GetString("MDLGDWGTemplate"),
                    "template file", false, null);
        }

        /// <summary>
        /// xPath is also null-checked here because GetAt(1) is used. The profile folder name is the
        /// second segment of the path, placed under the support path's Profiles folder. An empty
        /// prMsg means no progress notice.
        /// </summary>
        protected void HandleProfileStorageDistributing(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (ctx == null || elm == null || xPath == null) return;
            if (ctx.MigrationConfig.HasFlag(FileType.ProfileStorage))
                DistributeFileWithHintMsg(
                    ctx, elm, xPath,
                    ctx.SupportPath(this.m_distributor.Version, this.m_distributor.Language) + "\\Profiles\\" + xPath.GetAt(1),
                    FileType.ProfileStorage,
                    "",
                    "profile storage file",
                    true, null);
        }

        /// <summary>
        /// Registered tool files go to the support path's RegisteredTools subfolder. An empty prMsg
        /// means no progress notice.
        /// </summary>
        protected void HandleRegisteredToolsDistributing(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (ctx == null || elm == null) return;
            if (ctx.MigrationConfig.HasFlag(FileType.RegisteredTools))
                DistributeFileWithHintMsg(
                    ctx, elm, xPath,
                    ctx.SupportPath(this.m_distributor.Version, this.m_distributor.Language) + "\\RegisteredTools",
                    FileType.RegisteredTools,
                    "",
                    "registered tool file", false, null);
        }

        /// <summary>
        /// Plot stamp entries are passed with bIsFile true and go to the support path.
        /// </summary>
        protected void HandlePlotStampDistributing(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (ctx == null || elm == null) return;
            if (ctx.MigrationConfig.HasFlag(FileType.PlotStamp))
                DistributeFileWithHintMsg(
                    ctx, elm, xPath,
                    ctx.SupportPath(this.m_distributor.Version, this.m_distributor.Language),
                    FileType.PlotStamp,
                    MigResourceUtil.GetString("MDLGPlotStamp"),
                    "plot stamp file",
                    true, null);
        }

        /// <summary>
        /// Registered for the dictionary path. HandleCustomDCTCUSTPathDestributing passes the same
        /// arguments for the custom dictionary file path.
        /// </summary>
        protected void HandleDCTCUSTPathDestributing(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (ctx == null || elm == null) return;
            if (ctx.MigrationConfig.HasFlag(FileType.CustomDictionary))
                DistributeFileWithHintMsg(
                        ctx, elm, xPath, 
                        ctx.SupportPath(this.m_distributor.Version, this.m_distributor.Language),
                        FileType.CustomDictionary,
                        MigResourceUtil.GetString("MDLGCustomDictionary"),
                        "cus file", true, null);
        }

        protected void HandleCustomDCTCUSTPathDestributing(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (ctx == null || elm == null) return;
            if (ctx.MigrationConfig.HasFlag(FileType.CustomDictionary))
                DistributeFileWithHintMsg(
                        ctx, elm, xPath,
                        ctx.SupportPath(this.m_distributor.Version, this.m_distributor.Language),
                        FileType.CustomDictionary,
                        MigResourceUtil.GetString("MDLGCustomDictionary"),
                        "cus file", true, null);
        }

        /// <summary>
        /// Registered for the main CUIX path and, when derived, the STD CUIX path.
        /// </summary>
        protected void HandleCUIXPathDestributing(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (ctx == null || elm == null) return;

            // As with the font map, a section with no sub-elements is skipped. An empty file name skips
            // the section entirely, with no copy and no registry write.
            if (elm.SubElements == null || elm.SubElements.Count <= 0) return;
            // Only the first sub-element's sub-value attribute is read, after entity references
            // are converted.
            string fileName = Rules.EntityRefToPunctuaton(elm.SubElements.ElementAt(0).Value.Attributs[DistributLogic.sSubValueAttName]);

            if (!string.IsNullOrEmpty(fileName))
            {
                if (ctx.MigrationConfig.HasFlag(FileType.CUIX))
                    DistributeFileWithHintMsg(ctx, elm, xPath,
                        ctx.SupportPath(this.m_distributor.Version, this.m_distributor.Language),
                        FileType.CUIX,
                        MigResourceUtil.GetString("MDLGCUIX"),
                        "cuix file",
                        true, null);
            }
        }
    }
}
