/*
 * Packs a CAD user profile's support files into a migration zip and records them in a manifest XML
 * tree. InitializeHandlers maps profile XML paths to handler methods; when the base class reaches
 * a matching element, the handler checks a FileType flag in the migration config and may fill in a
 * default location. It then calls SubValuelize to turn the element's semicolon-separated value
 * into child "Value" elements, each carrying one path in a ParentValue attribute. Those paths are
 * searched or opened, and each file not yet handled is compressed into the packer's zip stream
 * under its full path, logged as an operation, recorded as handled and listed as a "File" element.
 * The packer given to the constructor supplies the zip stream, migrate context, version, language
 * and error reporting.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.IO.Compression;

using ZwBase;

using ZwXML;
using ZwXMLWin;

using WelroVex;
using WelroVex.Packers;
using WelroVex.ManifestHandlers;
using ZwWinBase;
using static WelroVex.MigrateManifastReader;

namespace EvviBex
{
    /// <summary>
    /// Manifest handler whose per-path callbacks write profile files into the zip held by m_packer;
    /// InitializeHandlers must run to register those callbacks before any element is dispatched to
    /// them.
    /// </summary>
    public class PackManifestHandler : ZWCADMigrateManifestHandlerBase
    {
        /// <summary>
        /// Attribute name that SubValuelize writes on each child "Value" element to hold one path,
        /// and that the packing methods read back to find where to search.
        /// </summary>
        public static readonly string sSubValueAttName = "ParentValue";
        public static readonly string[] sMnuExts = new string[]{ ".mnu",".mns",".dll",".mnl" };

        /// <summary>
        /// Packer shared by the handlers: its ZipStream receives compressed entries, its
        /// MigrateContext, Version and Language drive path resolution and file search, and its
        /// HandleSysException and HandleZwException receive the errors caught here.
        /// </summary>
        private ZwAppConfigZipFilePackerBase m_packer;

        /// <summary>
        /// The base class gets a profile path comparer, the progress service and two empty static
        /// callbacks, so only the per-path handlers added in InitializeHandlers do any work.
        /// </summary>
        public PackManifestHandler(ZwAppConfigZipFilePackerBase packer, ProgressService ProgressSvc)
            : base(new ProfileXMLPathComparer(),ProgressSvc, DefaultBeginElmHandler, DefaultManifestHandler)
        {
            m_packer = packer;
        }

        /// <summary>
        /// Read from the global migrator application object on every access, so it follows whatever
        /// version that object currently holds.
        /// </summary>
        public override ZaldeLixVer CurrentVersion
        {
            get
            {
                return WelroVex.ZwMigratorApp.GetMigApp().CurrentVersion;
            }
        }
        /// <summary>
        /// Like CurrentVersion, taken from the global migrator application on each read.
        /// </summary>
        public override ZaldeLixVer FromVersion
        {
            get
            {
                return WelroVex.ZwMigratorApp.GetMigApp().FromVersion;
            }
        }

        /// <summary>
        /// Exposes the constructor's packer to derived classes.
        /// </summary>
        protected ZwAppConfigZipFilePackerBase CurrentPacker
        {
            get
            {
                return m_packer;
            }
        }
        /// <summary>
        /// Intentionally empty; passed to the base constructor as the begin-element callback.
        /// </summary>
        protected static void DefaultBeginElmHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
        }
        /// <summary>
        /// Intentionally empty; passed to the base constructor as the default manifest callback.
        /// </summary>
        protected static void DefaultManifestHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
        }
        /// <summary>
        /// Registers one handler per profile path; an element whose path has no registration here
        /// gets only the empty default callbacks.
        /// </summary>
        public override void InitializeHandlers()
        {
            AddElmLineHandler(ProfilePathes.sDCTCUSTPath, HandleDCTCUSTPathPacking);
            AddElmLineHandler(ProfilePathes.sPlotConfigPath, HandlePlotConfigPacking);
            AddElmLineHandler(ProfilePathes.sPMPPath, HandlePMPPacking);
            AddElmLineHandler(ProfilePathes.sPrintStylePath, HandlePrintStylePacking);
            AddElmLineHandler(ProfilePathes.sProfileStoragePath, HandleProfileStoragePacking);
            AddElmLineHandler(ProfilePathes.sRegisteredToolsPath, HandleRegisteredToolsPacking);
            AddElmLineHandler(ProfilePathes.sTemplatePath, HandleTemplatePacking);
            AddElmLineHandler(ProfilePathes.sToolPalettePath, HandleToolPalettePacking);
            AddElmLineHandler(ProfilePathes.sSearchPathPath, HandleSearchPathPacking);
            AddElmLineHandler(ProfilePathes.sFontMapPath, HandleFontMapPacking);
            AddElmLineHandler(ProfilePathes.sPlogStampPath, HandlePlotStampPacking);
            AddElmLineHandler(ProfilePathes.sCUIXPath, HandleCUIXPacking);
            // Derives the standard-edition CUIX path by renaming the "MainCuiFile" segment, for
            // example ".../MainCuiFile" becomes ".../STDMainCuiFile".
            string sTempCUIXPath = ProfilePathes.sCUIXPath.ToString();
            string sSTDCUIXPath = sTempCUIXPath.Replace("MainCuiFile","STDMainCuiFile");
            // The second registration happens only when the text really changed, so a CUIX path
            // without "MainCuiFile" is not registered twice with the same handler.
            if (!sSTDCUIXPath.Equals(sTempCUIXPath))
            {
                // Stores the derived path in the static ProfilePathes field, so the value is
                // shared with any other code that reads sSTDCUIXPath after this call.
                ProfilePathes.sSTDCUIXPath = new ZwXML.XMLPath(@sSTDCUIXPath);
                AddElmLineHandler(ProfilePathes.sSTDCUIXPath, HandleCUIXPacking);
            }
            // HandleCUIXPacking serves both CUIX registrations and tells them apart by looking for
            // "STDMainCuiFile" in the dispatched path.
            AddElmLineHandler(ProfilePathes.sCustomCusFilePath, HandleCustomDCTCUSTPathPacking);
        }
        /// <summary>
        /// Replaces elm.Value with child "Value" elements, one per distinct path, each holding that
        /// path in the ParentValue attribute; the handlers call it before reading elm.SubElements.
        /// </summary>
        protected void SubValuelize(Element elm)
        {
            if(elm == null)
                return;
            // An empty value leaves the element untouched, so it keeps its value and gains no
            // children; callers then see an empty SubElements collection.
            if (string.IsNullOrEmpty(elm.Value))
                return;

            // Entity references are turned back into punctuation so the separators and path
            // characters can be handled as plain text.
            string sValue = Rules.EntityRefToPunctuaton(elm.Value);
            // The value is cleared before any child is added, so after this point the paths live
            // only in the children even when none of them survives filtering.
            elm.Value = null;
            // Leading and trailing semicolons are trimmed first, so "C:\A;C:\B;" splits into two
            // entries; empty entries from ";;" in the middle remain and are skipped below.
            string []  sPathes = sValue.Trim(new char[] { ';' }).Split(new char[]{ ';' });
            if (sPathes == null)
                return;

            // The handle is built from the environment-variable folders for the packer's context,
            // version and language and rewrites each path through its Replace method.
            ZwEnvironmentVarHandle hdl = new ZwEnvironmentVarHandle(
                MigrateFileUtility.GetZwEnvironmentVariablesFolders(m_packer.MigrateContext, m_packer.Version, m_packer.Language));

            for (int i = 0; i < sPathes.Count(); i++)
            {
                string sPath = sPathes[i];
                if(string.IsNullOrEmpty(sPath))
                    continue;
                // Each rewritten path is converted back to entity-reference form, the form in
                // which it is stored in the attribute.
                sPathes[i] = Rules.PunctuatonToEntityRef(hdl.Replace(sPath));
            }

            // Duplicates are removed ignoring case and keeping the first occurrence, so for
            // "C:\A;c:\a;D:\X" the children are "C:\A" and "D:\X"; callers that append a default
            // path after the real value therefore keep the real paths first.
            sPathes = sPathes.Distinct(StringComparer.CurrentCultureIgnoreCase).ToArray<string>();

            // The dictionary skips any later exact repeat and, together with the empty check,
            // ensures each added child carries a distinct non-empty path.
            Dictionary<string, string> dValues = new Dictionary<string, string>();
            foreach(string sPath in sPathes)
            {
                if(string.IsNullOrEmpty(sPath))
                    continue;
                if(dValues.ContainsKey(sPath))
                    continue;

                Dictionary<string, string> attributes = new Dictionary<string, string>();
                attributes.Add(sSubValueAttName, sPath);
                // Each child is named "Value" and has the original element as its parent, so it
                // appears in elm.SubElements for the caller.
                elm.Doc.AddElement("Value", null, null, attributes, null, elm);
                dValues.Add(sPath,null);
            }
        }
        /// <summary>
        /// Wraps the base lookup; when the base call throws, the error goes to the packer and the
        /// unchanged input name is returned, so the caller goes on with that name.
        /// </summary>
        protected override string GetUnhandledFileName(string file)
        {
            try
            {
                file = base.GetUnhandledFileName(file);
            }
            catch (Exception e)
            {
                m_packer.HandleSysException(e);
            }
            return file;
        }
        /// <summary>
        /// Wraps the base bookkeeping so a failure to record a file is reported to the packer
        /// instead of ending the packing loop.
        /// </summary>
        protected override void RecordFileHandled(string file)
        {
            try
            {
                base.RecordFileHandled(file);
            }
            catch (Exception e)
            {
                m_packer.HandleSysException(e);
            }
        }
        /// <summary>
        /// Does nothing for a null element; otherwise asks the element's document to add a "File"
        /// element under elm holding fileName.
        /// </summary>
        protected void AddFileElement(Element elm,MigrateMethod method, FileType ft, string fileName)
        {
            if(elm == null)
                return;
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            attributes.Add(MigrateConstant.sMigrateMethodName, method.ToString());
            attributes.Add(MigrateConstant.sSourceDataTypeName,ft.ToString());
            elm.Doc.AddElement("File", null, null, fileName, elm);
        }
        /// <summary>
        /// Searches only the top directory of the element's ParentValue path.
        /// </summary>
        protected void PackAndRecordFilesInPath(Element elm, string fileType, FileType ft)
        {
            PackAndRecordFilesInPath(elm,fileType,ft,SearchOption.TopDirectoryOnly);
        }
        /// <summary>
        /// Reads the search path from the element's ParentValue attribute and quietly does nothing
        /// when the element, its attributes or that attribute is missing.
        /// </summary>
        protected void PackAndRecordFilesInPath(Element elm, string fileType, FileType ft, SearchOption so)
        {
            if(elm == null || elm.Attributs == null || !elm.Attributs.ContainsKey(sSubValueAttName))
                return;
            // The stored path is in entity-reference form and is converted back to punctuation
            // before it is used as a folder path.
            PackAndRecordFilesInPath(elm,Rules.EntityRefToPunctuaton(elm.Attributs[sSubValueAttName]),fileType,ft,so);
        }
        /// <summary>
        /// Core packing step: resolves searchPath, finds files matching fileType, and for each file
        /// not yet handled compresses it, logs it, records it and adds a "File" element under elm.
        /// </summary>
        protected void PackAndRecordFilesInPath(Element elm, string searchPath, string fileType, FileType ft, SearchOption so)
        {
            if(string.IsNullOrEmpty(searchPath))
                return;

            string[] files = null;

            try
            {
                // Root-folder placeholders are resolved for the packer's version and language; a
                // result that comes back empty ends the call with nothing packed.
                searchPath = CommonLogic.ReplaceRoamalerRootFolder(m_packer.MigrateContext, m_packer.Version, m_packer.Language, searchPath);
                if (string.IsNullOrEmpty(searchPath))
                    return;
                // Network paths starting with two backslashes are skipped unless the context
                // allows exporting network paths.
                if (!m_packer.MigrateContext.IsExportNetPath && searchPath.StartsWith("\\\\", StringComparison.OrdinalIgnoreCase))
                    return;
                // Any failure while resolving or searching is reported and the whole call returns,
                // so nothing from that path is packed.
                files = m_packer.MigrateContext.SearchFiles(searchPath, fileType, so);
                if (files == null)
                    return;
            }
            catch (Exception e)
            {
                m_packer.HandleSysException(e);
                return;
            }

            // Files are handled one at a time so a failure on one file does not stop the rest.
            for (int i = 0; i < files.Length; i++)
            {
                string sFileName = files[i];
                // A null result means the file should be skipped; the compressed entry, the log
                // and the manifest all use this returned name.
                string sUnhandledFileName = GetUnhandledFileName(sFileName);
                if (sUnhandledFileName == null)
                    continue;
                try
                {
                    // The entry name equals the full file path, so the zip keeps the source
                    // location of each file.
                    DirectBinaryFileZipCompresser compresser = new DirectBinaryFileZipCompresser(m_packer.ZipStream, sUnhandledFileName);
                    compresser.FileName = sUnhandledFileName;
                    compresser.EntryName = sUnhandledFileName;
                    compresser.Compress();

                    // Log lines take the form "label,operation,File:path" with category
                    // "Operation"; the label comes from a resource string except for SystemColor
                    // and RegisteredTools, which use fixed text.
                    if (ft == FileType.ToolPalette)
                    {
                        m_packer.MigrateContext.LogMedia.RecordOperation(string.Format("{0},{1},File:{2}",
                        MigResourceUtil.GetString("MDLGToolpalette"), ZwMigratorApp.GetMigApp().Operation.ToString(), sFileName), "Operation");

                    }
                    else if (ft == FileType.DWGTemplate)
                    {
                        m_packer.MigrateContext.LogMedia.RecordOperation(string.Format("{0},{1},File:{2}",
                        MigResourceUtil.GetString("MDLGDWGTemplate"), ZwMigratorApp.GetMigApp().Operation.ToString(), sFileName), "Operation");
                    }
                    else if (ft == FileType.FontAndShape)//"Fonts And Shapes"
                {
                        m_packer.MigrateContext.LogMedia.RecordOperation(string.Format("{0},{1},File:{2}",
                        MigResourceUtil.GetString("MDLGFontAndShapes"), ZwMigratorApp.GetMigApp().Operation.ToString(), sFileName), "Operation");
                    }
                    else if (ft ==  FileType.Linetype)//"Line Types",//*.lin
                {
                        m_packer.MigrateContext.LogMedia.RecordOperation(string.Format("{0},{1},File:{2}",
                        MigResourceUtil.GetString("MDLGLinetype"), ZwMigratorApp.GetMigApp().Operation.ToString(), sFileName), "Operation");
                    }
                    else if (ft == FileType.MlineStyle)//"mline Style",
            {
                        m_packer.MigrateContext.LogMedia.RecordOperation(string.Format("{0},{1},File:{2}",
                        MigResourceUtil.GetString("MDLGMlinestyle"), ZwMigratorApp.GetMigApp().Operation.ToString(), sFileName), "Operation");
                    }
                    else if (ft == FileType.PatternType)//"Hatch Pattern",//*.pat
            {
                        m_packer.MigrateContext.LogMedia.RecordOperation(string.Format("{0},{1},File:{2}",
                        MigResourceUtil.GetString("MDLGHatchPatterns"), ZwMigratorApp.GetMigApp().Operation.ToString(), sFileName), "Operation");
                    }
                    else if (ft == FileType.IniTypeSet)//"zw ini Type set File",//*.ini
            {
                        m_packer.MigrateContext.LogMedia.RecordOperation(string.Format("{0},{1},File:{2}",
                        MigResourceUtil.GetString("MDLGIniTypeSet"), ZwMigratorApp.GetMigApp().Operation.ToString(), sFileName), "Operation");
                    }
                    else if (ft == FileType.SystemColor)
            {
                        m_packer.MigrateContext.LogMedia.RecordOperation(String.Format("{0},{1},File:{2}",
                            "SystemColor", ZwMigratorApp.GetMigApp().Operation.ToString(), sFileName), "Operation");
                    }
                    else if (ft == FileType.PrintStyle)//"Plot Style"
            {
                        m_packer.MigrateContext.LogMedia.RecordOperation(String.Format("{0},{1},File:{2}",
                            MigResourceUtil.GetString("MDLGPrintStyle"), ZwMigratorApp.GetMigApp().Operation.ToString(), sFileName), "Operation");
                    }
                    else if (ft == FileType.PlotConfig || ft == FileType.Pmp)//"Plotter Configuration "  PMP Files
            {
                        m_packer.MigrateContext.LogMedia.RecordOperation(String.Format("{0},{1},File:{2}",
                            MigResourceUtil.GetString("MDLGPlotSetting"), ZwMigratorApp.GetMigApp().Operation.ToString(), sFileName), "Operation");
                    }
                    else if (ft == FileType.RegisteredTools)//"Registered Tools"
            {
                        m_packer.MigrateContext.LogMedia.RecordOperation(String.Format("{0},{1},File:{2}",
                            "RegisteredTools", ZwMigratorApp.GetMigApp().Operation.ToString(), sFileName), "Operation");
                    }
                    else if (ft == FileType.CustomDictionary)//"Custom Dictionary"
            {
                        m_packer.MigrateContext.LogMedia.RecordOperation(String.Format("{0},{1},File:{2}",
                            MigResourceUtil.GetString("MDLGCustomDictionary"), ZwMigratorApp.GetMigApp().Operation.ToString(), sFileName), "Operation");
                    }
                }
                catch(Exception ex)
                {
                    // On a compression or logging failure the file is neither recorded as handled
                    // nor added to the manifest.
                    m_packer.HandleSysException(ex);
                    continue;
                }
                // Recording happens only after a successful Compress, so a later search that finds
                // the same file again can detect it as already handled.
                RecordFileHandled(sUnhandledFileName);
                // XML-special characters are escaped before the name goes into the manifest text.
                // For example, "a&b.lin" becomes "a&amp;b.lin".
                if (sUnhandledFileName.Contains("&") || sUnhandledFileName.Contains("<") || sUnhandledFileName.Contains(">") || sUnhandledFileName.Contains("\""))
                    sUnhandledFileName = sUnhandledFileName.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "&apos;").Replace("\"", "&quot;"); 
                // Files found by a search are always listed with the Cover method.
                AddFileElement(elm, MigrateMethod.Cover,ft, sUnhandledFileName);
            }
        }
        /// <summary>
        /// Packs plotter configuration files (*.pc5) from every path in the element's value plus
        /// the resolved default location.
        /// </summary>
        protected void HandlePlotConfigPacking(ZaldeLixMigrateContext ctx, Element elm, XMLPath path)
        {
            if (ctx == null || elm == null)
                return;
            if (!ctx.MigrationConfig.HasFlag(FileType.PlotConfig))
                return;
            // The progress text is built by inserting the localized category name into the
            // "PackingFiles" resource format.
            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("PackingFiles"), MigResourceUtil.GetString("MDLGPlotSetting")));

            // The default location comes from the element name and is resolved through the current
            // version and language.
            string sDefaultPath = ZwMigratorXML.AcquireMoudelDefaultLocationFromElmName(elm.Name);
            sDefaultPath = CommonLogic.ReplaceRoamalerRootFolder(ctx, ctx.CurrentVersion, ctx.CurrentLanguage, sDefaultPath);
            // When elm.Value is empty this gives ";default", and the leading semicolon is trimmed
            // away in SubValuelize.
            elm.Value = elm.Value + ';' + sDefaultPath;//优先打包实际路径下文件

            SubValuelize(elm);
            Dictionary<string, Element> subeles = elm.SubElements;
            if(subeles == null)
                return;
            foreach(KeyValuePair<string, Element> pair in subeles)
            {
                Element subelm = pair.Value;
                if(subelm == null)
                    continue;
                // A child whose ParentValue is empty is skipped before any search.
                if (string.IsNullOrEmpty(subelm.Attributs[sSubValueAttName]))
                    continue;
                PackAndRecordFilesInPath(subelm,"*.pc5",FileType.PlotConfig);
            }
        }
        /// <summary>
        /// Same flow as HandlePlotConfigPacking, but gated on FileType.Pmp and searching for *.pmp
        /// files.
        /// </summary>
        protected void HandlePMPPacking(ZaldeLixMigrateContext ctx, Element elm, XMLPath path)
        {
            if (ctx == null || elm == null)
                return;
            if (!ctx.MigrationConfig.HasFlag(FileType.Pmp))
                return;

            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("PackingFiles"), MigResourceUtil.GetString("MDLGPlotSetting")));

            string sDefaultPath = ZwMigratorXML.AcquireMoudelDefaultLocationFromElmName(elm.Name);
            sDefaultPath = CommonLogic.ReplaceRoamalerRootFolder(ctx, ctx.CurrentVersion, ctx.CurrentLanguage, sDefaultPath);
            elm.Value = elm.Value + ';' + sDefaultPath;//优先打包实际路径下文件

            SubValuelize(elm);
            Dictionary<string,Element> subeles = elm.SubElements;
            if(subeles == null)
                return;
            foreach(KeyValuePair<string, Element> pair in subeles)
            {
                Element subelm = pair.Value;
                if(subelm == null)
                    continue;
                if(string.IsNullOrEmpty(subelm.Attributs[sSubValueAttName]))
                    continue;
                // Each child path is searched in its top directory only.
                PackAndRecordFilesInPath(subelm, "*.pmp", FileType.Pmp);
            }
        }
        /// <summary>
        /// Packs plot style tables, both *.ctb and *.stb, from the element's paths plus the
        /// resolved default location.
        /// </summary>
        protected void HandlePrintStylePacking(ZaldeLixMigrateContext ctx, Element elm, XMLPath path)
        {
            if (ctx == null || elm == null)
                return;
            if (!ctx.MigrationConfig.HasFlag(FileType.PrintStyle))
                return;
            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("PackingFiles"), MigResourceUtil.GetString("MDLGPrintStyle")));

            string sDefaultPath = ZwMigratorXML.AcquireMoudelDefaultLocationFromElmName(elm.Name);
            sDefaultPath = CommonLogic.ReplaceRoamalerRootFolder(ctx, ctx.CurrentVersion, ctx.CurrentLanguage, sDefaultPath);
            elm.Value = elm.Value + ';' + sDefaultPath;//优先打包实际路径下文件

            SubValuelize(elm);
            Dictionary<string, Element> subeles = elm.SubElements;
            if(subeles == null)
                return;
            foreach(KeyValuePair<string, Element> pair in subeles)
            {
                Element subelm = pair.Value;
                if(subelm == null)
                    continue;
                if (string.IsNullOrEmpty(subelm.Attributs[sSubValueAttName]))
                    continue;
                // Two searches run per path, one for each table extension; a file found by one of
                // them cannot match the other pattern.
                PackAndRecordFilesInPath(subelm, "*.ctb", FileType.PrintStyle);
                PackAndRecordFilesInPath(subelm, "*.stb", FileType.PrintStyle);
            }
        }
        /// <summary>
        /// Packs a single profile storage file named directly by the element's value, with no
        /// default location.
        /// </summary>
        protected void HandleProfileStoragePacking(ZaldeLixMigrateContext ctx, Element elm, XMLPath path)
        {
            if (ctx == null || elm == null)
                return;
            if (!ctx.MigrationConfig.HasFlag(FileType.ProfileStorage))
                return;
            // Progress is reported with an empty message for this category.
            ProgressSvc.Notify("");

            // A missing value is recorded as an event in the log and nothing is packed.
            if (string.IsNullOrEmpty(elm.Value))
            {
                ((IExceptionMedia)ctx.LogMedia).RecordEvent("profile storage file was not specified");
                return;
            }

            SubValuelize(elm);
            if(elm.SubElements.Count <= 0)
                return;
            // Only the first child path is used, even when the value listed several files.
            Element subelm = elm.SubElements.ElementAt( 0 ).Value;

            try
            {
                // No existence check is made before compressing; a missing file throws inside the
                // try block and is reported through the packer.
                string sFullName = Rules.EntityRefToPunctuaton(subelm.Attributs[sSubValueAttName]);
                sFullName = GetUnhandledFileName(sFullName);
                if (!string.IsNullOrEmpty(sFullName))
                {
                    DirectBinaryFileZipCompresser compresser = new DirectBinaryFileZipCompresser(m_packer.ZipStream, sFullName);
                    compresser.FileName = sFullName;
                    compresser.EntryName = sFullName;
                    compresser.Compress();
                    m_packer.MigrateContext.LogMedia.RecordOperation(string.Format("{0},{1},File:{2}",
                        "ProfileStorage", ZwMigratorApp.GetMigApp().Operation.ToString(), sFullName), "Operation");
                    RecordFileHandled(sFullName);
                    // Listed with the Formatter method, unlike the other single-file handlers,
                    // which use Cover.
                    AddFileElement(subelm, MigrateMethod.Formatter,FileType.ProfileStorage,sFullName);
                }
            }
            catch (ZwException e)
            {
                // Errors of the product's ZwException type go to HandleZwException, and all others
                // to HandleSysException.
                m_packer.HandleZwException(e);
            }
            catch (Exception e)
            {
                m_packer.HandleSysException(e);
            }
        }
        /// <summary>
        /// Packs the plot stamp settings file, falling back to mm.pss in the resolved default
        /// location.
        /// </summary>
        protected void HandlePlotStampPacking(ZaldeLixMigrateContext ctx, Element elm, XMLPath path)
        {
            if(ctx == null || elm == null)
                return;
            if (!ctx.MigrationConfig.HasFlag(FileType.PlotStamp))
                return;
            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("PackingFiles"), MigResourceUtil.GetString("MDLGPlotStamp")));
            // The default is used when the value is empty or is a bare file name with no directory
            // part, for example "mm.pss".
            if(string.IsNullOrEmpty(elm.Value) || string.IsNullOrEmpty(Path.GetDirectoryName(elm.Value)))
            {
                string sDefaultPath = ZwMigratorXML.AcquireMoudelDefaultLocationFromElmName(elm.Name);
                sDefaultPath = CommonLogic.ReplaceRoamalerRootFolder(ctx, ctx.CurrentVersion, ctx.CurrentLanguage, sDefaultPath);
                sDefaultPath = sDefaultPath + @"\mm.pss";
                elm.Value = sDefaultPath;
            }
            SubValuelize(elm);
            if(elm.SubElements.Count <= 0)
                return;
            Element subelm = elm.SubElements.ElementAt( 0 ).Value;
            try
            {
                string sFullName = Rules.EntityRefToPunctuaton(subelm.Attributs[sSubValueAttName]);
                sFullName = GetUnhandledFileName(sFullName);
                // The file is packed only if it exists, so a default that was never created is
                // skipped without error.
                if (!string.IsNullOrEmpty(sFullName) && File.Exists(sFullName))
                {
                    DirectBinaryFileZipCompresser compresser = new DirectBinaryFileZipCompresser(m_packer.ZipStream, sFullName);
                    compresser.FileName = sFullName;
                    compresser.EntryName = sFullName;
                    compresser.Compress();
                    m_packer.MigrateContext.LogMedia.RecordOperation(string.Format("{0},{1},File:{2}",
                        MigResourceUtil.GetString("MDLGPlotStamp"), ZwMigratorApp.GetMigApp().Operation.ToString(), sFullName), "Operation");
                    RecordFileHandled(sFullName);
                    AddFileElement(subelm, MigrateMethod.Cover,FileType.PlotStamp,sFullName);
                }
            }
            catch (ZwException e)
            {
                m_packer.HandleZwException(e);
            }
            catch (Exception e)
            {
                m_packer.HandleSysException(e);
            }
        }
        /// <summary>
        /// Packs *.ztc files from the top directory of the first path in the element's value.
        /// </summary>
        protected void HandleRegisteredToolsPacking(ZaldeLixMigrateContext ctx, Element elm, XMLPath path)
        {
            if (ctx == null || elm == null)
                return;
            if (!ctx.MigrationConfig.HasFlag(FileType.RegisteredTools))
                return;
            ProgressSvc.Notify("");

            if (string.IsNullOrEmpty(elm.Value))
            {
                ((IExceptionMedia)ctx.LogMedia).RecordEvent("registered tools packing path was not specified");
                return;
            }

            SubValuelize(elm);
            if(elm.SubElements.Count <= 0)
                return;
            // Later paths in the value are ignored; only the first child is searched.
            Element subelm = elm.SubElements.ElementAt( 0 ).Value;
            try
            {
                PackAndRecordFilesInPath(subelm, "*.ztc", FileType.RegisteredTools);
            }
            catch (ZwException e)
            {
                m_packer.HandleZwException(e);
            }
            catch (Exception e)
            {
                m_packer.HandleSysException(e);
            }
        }
        /// <summary>
        /// Packs drawing templates (*.dwt, *.dst, *.dgn) from each path in the element's value plus
        /// the default location.
        /// </summary>
        protected void HandleTemplatePacking(ZaldeLixMigrateContext ctx, Element elm, XMLPath path)
        {
            if (ctx == null || elm == null)
                return;
            if (!ctx.MigrationConfig.HasFlag(FileType.DWGTemplate))
                return;
            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("PackingFiles"), MigResourceUtil.GetString("MDLGDWGTemplate")));

            string sDefaultPath = ZwMigratorXML.AcquireMoudelDefaultLocationFromElmName(elm.Name);
            // The default location is appended here as returned, without the root-folder
            // replacement done by the plot handlers.
            elm.Value = elm.Value + ';' + sDefaultPath;//优先打包实际路径下文件

            SubValuelize(elm);
            Dictionary<string, Element> subeles = elm.SubElements;
            if(subeles == null)
                return;
            foreach(KeyValuePair<string, Element> pair in subeles)
            {
                Element subelm = pair.Value;
                if(subelm == null)
                    continue;
                if (string.IsNullOrEmpty(subelm.Attributs[sSubValueAttName]))
                    continue;
                // Each pattern is a separate top-directory search on the same path, so a file
                // matching several patterns is packed once per match.
                string[] sPatterns = new string[] { "*.dwt", "*.dst", "*.dgn" };
                if(sPatterns != null)
                {
                    foreach(string sPattern in sPatterns)
                    {
                        if(string.IsNullOrEmpty(sPattern))
                            continue;
                        PackAndRecordFilesInPath(subelm, sPattern, FileType.DWGTemplate);
                    }
                }
            }
        }
        /// <summary>
        /// Packs tool palette files from each path, plus palette images from a fixed subfolder of
        /// each path.
        /// </summary>
        protected void HandleToolPalettePacking(ZaldeLixMigrateContext ctx, Element elm, XMLPath path)
        {
            if (ctx == null || elm == null)
                return;
            if (!ctx.MigrationConfig.HasFlag(FileType.ToolPalette))
                return;

            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("PackingFiles"), MigResourceUtil.GetString("MDLGToolpalette")));

            // A value that is empty or has no directory part is replaced entirely by the resolved
            // default location.
            if(string.IsNullOrEmpty(elm.Value) || string.IsNullOrEmpty(Path.GetDirectoryName(elm.Value)))
            {
                string sDefaultPath = ZwMigratorXML.AcquireMoudelDefaultLocationFromElmName(elm.Name);
                sDefaultPath = CommonLogic.ReplaceRoamalerRootFolder(ctx, ctx.CurrentVersion, ctx.CurrentLanguage, sDefaultPath);
                elm.Value = sDefaultPath;
            }

            SubValuelize(elm);
            Dictionary<string, Element> subeles = elm.SubElements;
            if(subeles == null)
                return;
            foreach(KeyValuePair<string, Element> pair in subeles)
            {
                Element subelm = pair.Value;
                if(subelm == null)
                    continue;
                if (string.IsNullOrEmpty(subelm.Attributs[sSubValueAttName]))
                    continue;
                try
                {
                    // Search ztc file in the folder and its subfolder
                    PackAndRecordFilesInPath(subelm, "*.ztc", FileType.ToolPalette, SearchOption.AllDirectories); 
                    // The *.ztc search before this check covers the path and all its subfolders;
                    // the images are found by temporarily pointing the child's ParentValue at the
                    // images subfolder.
                    if (subelm.Attributs != null && subelm.Attributs.ContainsKey(sSubValueAttName))
                    {
                        string realPath = Rules.EntityRefToPunctuaton(subelm.Attributs[sSubValueAttName]);
                        if (string.IsNullOrEmpty(realPath))
                            continue;
                        try
                        {
                            // For "C:\TP" the image folder is "C:\TP\Palettes\Images"; its six
                            // image patterns are searched only in that folder's top level and only
                            // if it exists.
                            string NewPthForJpeg = realPath + @"\Palettes\Images";
                            subelm.Attributs[sSubValueAttName] = Rules.PunctuatonToEntityRef(NewPthForJpeg);
                            if (Directory.Exists(NewPthForJpeg))
                            {
                                PackAndRecordFilesInPath(subelm, "*.png", FileType.ToolPalette);
                                PackAndRecordFilesInPath(subelm, "*.jpg", FileType.ToolPalette);
                                PackAndRecordFilesInPath(subelm, "*.bmp", FileType.ToolPalette);
                                PackAndRecordFilesInPath(subelm, "*.gif", FileType.ToolPalette);
                                PackAndRecordFilesInPath(subelm, "*.tif", FileType.ToolPalette);
                                PackAndRecordFilesInPath(subelm, "*.tiff", FileType.ToolPalette);
                            }
                        }
                        catch(Exception e)
                        {
                            m_packer.HandleSysException(e);
                        }
                        finally
                        {
                            // The original path is always put back, even after an error, so the
                            // child's ParentValue again names the palette folder after this block.
                            subelm.Attributs[sSubValueAttName] = Rules.PunctuatonToEntityRef(realPath);
                        }
                    }
                }
                catch(Exception e)
                {
                    m_packer.HandleSysException(e);
                }
            }
        }
        /// <summary>
        /// Packs fonts, shapes, patterns, line types, color books, multiline styles and ini files
        /// from the search-path list, according to which of those flags are set.
        /// </summary>
        protected void HandleSearchPathPacking(ZaldeLixMigrateContext ctx, Element elm, XMLPath path)
        {
            if (ctx == null || elm == null)
                return;
            // The handler returns at once unless at least one of the six related flags is enabled.
            if (!ctx.MigrationConfig.HasFlag( FileType.FontAndShape) &&
                !ctx.MigrationConfig.HasFlag(FileType.MlineStyle) &&
                !ctx.MigrationConfig.HasFlag(FileType.Linetype) &&
                !ctx.MigrationConfig.HasFlag(FileType.PatternType) &&
                !ctx.MigrationConfig.HasFlag(FileType.IniTypeSet) &&
                !ctx.MigrationConfig.HasFlag(FileType.SystemColor)
                )
                return;
            ProgressSvc.Notify(MigResourceUtil.GetString("PackingSearchPathFiles"));

            if (string.IsNullOrEmpty(elm.Value))
            {
                ((IExceptionMedia)ctx.LogMedia).RecordEvent("search pathes were not specified");
                return;
            }

            SubValuelize(elm);
            Dictionary<string, Element> subeles = elm.SubElements;
            if(subeles == null)
                return;

            // The product install path for the packer's version and language decides how each
            // search path is treated below.
            string strZWCadPath = ctx.ZaldeLixProductInstallPath(m_packer.Version, m_packer.Language, false);
            // A missing install folder or a folder without zwcad.exe throws
            // MissingApplicationInstallPathException out of this handler, named from the product
            // info when it is available.
            if (string.IsNullOrEmpty(strZWCadPath) || !Directory.Exists(strZWCadPath) || !File.Exists(strZWCadPath + @"\zwcad.exe"))
            {
                ZaldeLixMigrateContext.BasicProductInfo info = ctx.GetProductInfo(m_packer.Version, m_packer.Language);
                if(info == null)
                    throw new MissingApplicationInstallPathException("ZWCAD");
                throw new MissingApplicationInstallPathException(info.displayName);
            }

            foreach (KeyValuePair<string, Element> pair in subeles)
            {
                Element subelm = pair.Value;
                if(subelm == null)
                    continue;
                if (string.IsNullOrEmpty(subelm.Attributs[sSubValueAttName]))
                    continue;
                //find zwcad default search path
                if (!string.IsNullOrEmpty(strZWCadPath) && ctx.MigrationConfig.HasFlag(FileType.FontAndShape) &&
                    Rules.EntityRefToPunctuaton(subelm.Attributs[sSubValueAttName]).ToLower().Contains(strZWCadPath.ToLower()))
                {
                    // A search path containing the install path, compared in lower case,
                    // contributes only font and shape files, and only when FontAndShape is
                    // enabled.
                    PackAndRecordFilesInPath(subelm, "*.shx", FileType.FontAndShape);
                    PackAndRecordFilesInPath(subelm, "*.shp", FileType.FontAndShape);
                }
                else
                {
                    // Other paths are searched once per enabled type, each with its own pattern,
                    // in the top directory only.
                    if (ctx.MigrationConfig.HasFlag(FileType.FontAndShape))
                    {
                        PackAndRecordFilesInPath(subelm, "*.shx", FileType.FontAndShape);
                        PackAndRecordFilesInPath(subelm, "*.shp", FileType.FontAndShape);
                    }
                    if (ctx.MigrationConfig.HasFlag(FileType.PatternType))
                    {
                        PackAndRecordFilesInPath(subelm, "*.pat", FileType.PatternType);
                    }
                    if (ctx.MigrationConfig.HasFlag(FileType.Linetype))
                    {
                        PackAndRecordFilesInPath(subelm, "*.lin", FileType.Linetype);
                    }
                    if (ctx.MigrationConfig.HasFlag(FileType.SystemColor))
                    {
                        PackAndRecordFilesInPath(subelm, "*.acb", FileType.SystemColor);
                    }
                    if (ctx.MigrationConfig.HasFlag(FileType.MlineStyle))
                    {
                        PackAndRecordFilesInPath(subelm, "*.mln", FileType.MlineStyle);
                    }
                    if (ctx.MigrationConfig.HasFlag(FileType.IniTypeSet))
                    {
                        PackAndRecordFilesInPath(subelm, "*.ini", FileType.IniTypeSet);
                    }
                }
            }
        }
        /// <summary>
        /// Packs the custom dictionary file, defaulting to sample.cus, and then the spell-check
        /// .aff and .dic files under the product install folder.
        /// </summary>
        protected void HandleDCTCUSTPathPacking(ZaldeLixMigrateContext ctx, Element elm, XMLPath path)
        {
            if (ctx == null || elm == null)
                return;
            if (!ctx.MigrationConfig.HasFlag( FileType.CustomDictionary))
                return;
            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("PackingFiles"), MigResourceUtil.GetString("MDLGCustomDictionary")));

            // Only an empty value triggers the default; a value without a directory part is kept
            // as it is.
            if(string.IsNullOrEmpty(elm.Value))
            {
                string sDefaultPath = ZwMigratorXML.AcquireMoudelDefaultLocationFromElmName(elm.Name);
                // Backslashes are trimmed from both ends before "\sample.cus" is appended, so
                // "C:\Dict\" becomes "C:\Dict\sample.cus".
                sDefaultPath = CommonLogic.ReplaceRoamalerRootFolder(ctx, ctx.CurrentVersion, ctx.CurrentLanguage, sDefaultPath).Trim(new char[]{ '\\' }) + @"\sample.cus";
                elm.Value = sDefaultPath;
            }
            SubValuelize(elm);
            if(elm.SubElements.Count <= 0)
                return;
            // Only the first child path is used as the dictionary file.
            Element subelm = elm.SubElements.ElementAt( 0 ).Value;
            try
            {
                string sFullName = Rules.EntityRefToPunctuaton(subelm.Attributs[sSubValueAttName]);
                sFullName = GetUnhandledFileName(sFullName);
                // The file is packed only when it exists and has not already been handled.
                if (!string.IsNullOrEmpty(sFullName) && File.Exists(sFullName))
                {
                    DirectBinaryFileZipCompresser compresser = new DirectBinaryFileZipCompresser(m_packer.ZipStream, sFullName);
                    compresser.FileName = sFullName;
                    compresser.EntryName = sFullName;
                    compresser.Compress();
                    m_packer.MigrateContext.LogMedia.RecordOperation(string.Format("{0},{1},File:{2}",
                        MigResourceUtil.GetString("MDLGCustomDictionary"), ZwMigratorApp.GetMigApp().Operation.ToString(), sFullName), "Operation");
                    RecordFileHandled(sFullName);
                    AddFileElement(subelm,MigrateMethod.Cover,FileType.CustomDictionary,sFullName);
                }

                // The spell folder is the install path for the context's current version and
                // language followed by "\Support\Spell".
                string dictionaryfolder = ctx.ZaldeLixProductInstallPath(ctx.CurrentVersion, ctx.CurrentLanguage, false) + @"\Support\Spell";
                // This overload takes the folder directly and ignores the child's ParentValue;
                // found files are listed under the same child element, with subfolders included.
                PackAndRecordFilesInPath(subelm,dictionaryfolder,"*.aff",FileType.CustomDictionary,SearchOption.AllDirectories);
                PackAndRecordFilesInPath(subelm, dictionaryfolder, "*.dic", FileType.CustomDictionary, SearchOption.AllDirectories);
            }
            catch (Exception e)
            {
                m_packer.HandleSysException(e);
            }
        }
        /// <summary>
        /// Packs each existing custom dictionary file named in the element's value, with no default
        /// location.
        /// </summary>
        protected void HandleCustomDCTCUSTPathPacking(ZaldeLixMigrateContext ctx, Element elm, XMLPath path)
        {
            if (ctx == null || elm == null)
                return;
            if (!ctx.MigrationConfig.HasFlag(FileType.CustomDictionary))
                return;
            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("PackingFiles"), MigResourceUtil.GetString("MDLGCustomDictionary")));

            // An empty value leaves no children, so the loop below does nothing.
            SubValuelize(elm);
            Dictionary<string, Element> subeles = elm.SubElements;
            if(subeles == null)
                return;
            try
            {
                foreach(KeyValuePair<string, Element> pair in subeles)
                {
                    Element subelm = pair.Value;
                    if(subelm == null)
                        continue;
                    if (string.IsNullOrEmpty(subelm.Attributs[sSubValueAttName]))
                        continue;
                    
                    {
                        //for the file path
                        string sSearchFolder = Rules.EntityRefToPunctuaton(subelm.Attributs[sSubValueAttName]);
                        if (!string.IsNullOrEmpty(sSearchFolder))
                        {
                            // Each child's path is split on ';' again; after SubValuelize this
                            // normally yields one entry.
                            string[] sSearchFolders = sSearchFolder.Trim(new char[] { ';' }).Split(new char[] { ';' });
                            for (int i = 0; i < sSearchFolders.Length; i++)
                            {
                                try
                                {
                                    if (string.IsNullOrEmpty(sSearchFolders[i]))
                                        continue;

                                    // Each entry must name an existing, not-yet-handled file;
                                    // folders and missing paths are skipped without a message.
                                    sSearchFolder = GetUnhandledFileName(sSearchFolders[i]);
                                    if (!string.IsNullOrEmpty(sSearchFolder) && File.Exists(sSearchFolder))
                                    {
                                        DirectBinaryFileZipCompresser compresser = new DirectBinaryFileZipCompresser(m_packer.ZipStream, sSearchFolder);
                                        compresser.FileName = sSearchFolder;
                                        compresser.EntryName = sSearchFolder;
                                        compresser.Compress();
                                        m_packer.MigrateContext.LogMedia.RecordOperation(string.Format("{0},{1},File:{2}",
                                            MigResourceUtil.GetString("MDLGCustomDictionary"), ZwMigratorApp.GetMigApp().Operation.ToString(), sSearchFolder), "Operation");
                                        RecordFileHandled(sSearchFolder);
                                        AddFileElement(subelm, MigrateMethod.Cover, FileType.CustomDictionary, sSearchFolder);
                                    }
                                }
                                catch(Exception e)
                                {
                                    m_packer.HandleSysException(e);
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                m_packer.HandleSysException(e);
            }
        }
        /// <summary>
        /// Packs the font mapping file, falling back to zwcad.fmp in the resolved default location.
        /// </summary>
        protected void HandleFontMapPacking(ZaldeLixMigrateContext ctx, Element elm, XMLPath path)
        {
            if (ctx == null || elm == null)
                return;
            if (!ctx.MigrationConfig.HasFlag(FileType.FontReplaceMapping))
                return;
            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("PackingFiles"), MigResourceUtil.GetString("MDLGFontReplaceMapping")));

            // The default replaces a value that is empty or has no directory part.
            if(string.IsNullOrEmpty(elm.Value) || string.IsNullOrEmpty(Path.GetDirectoryName(elm.Value)))
            {
                string sDefaultPath = ZwMigratorXML.AcquireMoudelDefaultLocationFromElmName(elm.Name);
                sDefaultPath = CommonLogic.ReplaceRoamalerRootFolder(ctx, ctx.CurrentVersion, ctx.CurrentLanguage, sDefaultPath) + @"\zwcad.fmp";
                elm.Value = sDefaultPath;
            }
            SubValuelize(elm);
            if(elm.SubElements.Count <= 0)
                return;
            Element subelm = elm.SubElements.ElementAt( 0 ).Value;
            try
            {
                string sFullName = Rules.EntityRefToPunctuaton(subelm.Attributs[sSubValueAttName]);
                sFullName = GetUnhandledFileName(sFullName);
                // The extension test is an exact, case-sensitive match on ".fmp", so for example
                // "map.FMP" is not packed; the file must also exist.
                if (!string.IsNullOrEmpty(sFullName) && Path.GetExtension(sFullName) == ".fmp" && File.Exists(sFullName))
                {
                    DirectBinaryFileZipCompresser compresser = new DirectBinaryFileZipCompresser(m_packer.ZipStream, sFullName);
                    compresser.FileName = sFullName;
                    compresser.EntryName = sFullName;
                    compresser.Compress();
                    m_packer.MigrateContext.LogMedia.RecordOperation(string.Format("{0},{1},File:{2}",
                        MigResourceUtil.GetString("MDLGFontReplaceMapping"), ZwMigratorApp.GetMigApp().Operation.ToString(), sFullName), "Operation");
                    RecordFileHandled(sFullName);
                    AddFileElement(subelm, MigrateMethod.Cover,FileType.FontReplaceMapping,sFullName);
                }
            }
            catch (Exception e)
            {
                m_packer.HandleSysException(e);
            }
        }
        /// <summary>
        /// Packs the main CUIX file for either registered CUIX path, then any custom CUIX files
        /// that the context lists for it.
        /// </summary>
        protected void HandleCUIXPacking(ZaldeLixMigrateContext ctx, Element elm, XMLPath path)
        {
            if (ctx == null || elm == null)
                return;
            if (!ctx.MigrationConfig.HasFlag(FileType.CUIX))
                return;
            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("PackingFiles"), MigResourceUtil.GetString("MDLGCUIX")));

            if (string.IsNullOrEmpty(elm.Value) || string.IsNullOrEmpty(Path.GetDirectoryName(elm.Value)))
            {
                string sDefaultPath = ZwMigratorXML.AcquireMoudelDefaultLocationFromElmName(elm.Name);
                // The dispatched path chooses the default name: ZWCADSTD.CUIX when it contains
                // "STDMainCuiFile", otherwise ZWCAD.CUIX.
                if (path.ToString().LastIndexOf("STDMainCuiFile") == -1)
                {
                    sDefaultPath = CommonLogic.ReplaceRoamalerRootFolder(ctx, ctx.CurrentVersion, ctx.CurrentLanguage, sDefaultPath) + @"\ZWCAD.CUIX";
                }
                else
                {
                    sDefaultPath = CommonLogic.ReplaceRoamalerRootFolder(ctx, ctx.CurrentVersion, ctx.CurrentLanguage, sDefaultPath) + @"\ZWCADSTD.CUIX";
                }
                // The default replaces a value that is empty or has no directory part.
                elm.Value = sDefaultPath;//instead of path 
            }
            SubValuelize(elm);
            if (elm.SubElements.Count <= 0)
                return;
            Element subelm = elm.SubElements.ElementAt(0).Value;
            try
            {
                string sFullName = Rules.EntityRefToPunctuaton(subelm.Attributs[sSubValueAttName]);

                sFullName = GetUnhandledFileName(sFullName);
                // No existence check is made; Compress is attempted on any non-empty,
                // not-yet-handled name.
                if (!string.IsNullOrEmpty(sFullName))
                {
                    DirectBinaryFileZipCompresser compresser = new DirectBinaryFileZipCompresser(m_packer.ZipStream, sFullName);
                    compresser.FileName = sFullName;
                    compresser.EntryName = sFullName;
                    compresser.Compress();
                    ctx.LogMedia.RecordOperation(string.Format("{0},{1},File:{2}",
                        MigResourceUtil.GetString("MDLGCUIX"), ZwMigratorApp.GetMigApp().Operation.ToString(), sFullName), "Operation");
                    RecordFileHandled(sFullName);
                }
                // The "File" element is added even when the lookup returned an empty name, so the
                // manifest entry does not depend on the file being packed here.
                AddFileElement(subelm, MigrateMethod.Cover, FileType.CUIX, sFullName);
                
                    // Custom CUIX files linked to the main one are read from the context using the
                    // name returned by the lookup.
                    List<string> listCuixfile = ctx.GetCustomCuixFile(sFullName).ToList();
                    foreach (string file in listCuixfile)
                    {
                        if (!string.IsNullOrEmpty(file))
                        {
                            if (!string.IsNullOrEmpty(GetUnhandledFileName(file)))
                            {
                                DirectBinaryFileZipCompresser compresser = new DirectBinaryFileZipCompresser(m_packer.ZipStream, file);
                                compresser.FileName = file;
                                compresser.EntryName = file;
                                compresser.Compress();
                                ctx.LogMedia.RecordOperation(string.Format("{0},{1},File:{2}",
                             MigResourceUtil.GetString("MDLGCUIX"), ZwMigratorApp.GetMigApp().Operation.ToString(), file), "Operation");
                                RecordFileHandled(file);
                            }
                            // Each non-empty custom file is listed in the manifest whether or not
                            // it was packed in this call.
                            AddFileElement(subelm, MigrateMethod.Cover, FileType.CUIX, file);
                        }
                    }
                
               
            }
            catch (Exception e)
            {
                // Any failure here, including one while listing custom files, is reported and ends
                // this handler's work on the element.
                m_packer.HandleSysException(e);
            }
        }
    }
}
