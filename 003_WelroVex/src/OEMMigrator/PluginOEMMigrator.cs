/*
 * Offers single-call migration actions for plugin callers. Each action takes explicit source and
 * destination paths or registry keys and returns a JSON-serialized Result whose Success, Info and
 * sometimes Resultinfo describe the outcome. PluginOEMMigrator is a lazily created singleton. Most
 * of its actions read the shared MigrateContext from ZwMigratorApp, check their arguments, and
 * then hand the work to PluginProfilesMigrateHandlers, ZWCADAdditionalFilesMigrater,
 * MigrateFileUtility or FixItemHelper. An exception inside an action is caught and its message is
 * placed in Info. PluginProfilesMigrateHandlers takes its version data from the migrate XML of the
 * source version and collects tool-palette failures in its errors list, which several actions join
 * into Info.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using ZcUd;
using ZwBase;
using WelroVex.ManifestHandlers;
using WelroVex.ManifestHandlers.ZwcadMigrate;
using Microsoft.Win32;
using ZwWinBase;
using WelroVex.Domian;
using ZwXMLWin;
using ZwXML;

namespace WelroVex.OEMMigrator
{
    /// <summary>
    /// Callers reach the object through GetPluginOEMMigrator; the protected constructor lets only
    /// this class and derived types create one.
    /// </summary>
    class PluginOEMMigrator
    {
        public static PluginOEMMigrator Instance;
        protected PluginOEMMigrator() { }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static PluginOEMMigrator GetPluginOEMMigrator()
        {
            if (Instance == null)
            {
                Instance = new PluginOEMMigrator();
            }
            return Instance;
        }

        /// <summary>
        /// Read from the app on every access rather than cached, so it reflects whatever context
        /// the app holds at that moment.
        /// </summary>
        public ZaldeLixMigrateContext ctx
        {
            get
            {
                return ZwMigratorApp.GetMigApp().MigrateContext;
            }
        }


        /// <summary>
        /// Serializes with DataContractJsonSerializer for the declared type T and decodes the bytes
        /// as UTF-8. A null result yields an empty string. A serialization exception is passed to
        /// HandleSysException and also yields an empty string, so callers can receive "" instead of
        /// JSON.
        /// </summary>
        public string GetResultJsonStr<T>(T result)
        {
            if (result == null)
            {
                return "";
            }

            string str = "";
            try
            {
                DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(T));

                using (MemoryStream mem = new MemoryStream())
                {
                    json.WriteObject(mem, result);
                    str = Encoding.UTF8.GetString(mem.ToArray());
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerUtility.HandleSysException(ctx, ex);
            }
            return str;
        }

        /// <summary>
        /// Merges CUIX content: srcName1 must be an existing file, srcName2 is handed to the
        /// handler as mergeCuixPath, and destName and the fixed name ZWCAD.CUIX go to
        /// CUIXPathHandler. Only srcName1 is checked for existence here.
        /// </summary>
        public string CuixActionDelegate(string srcName1, string srcName2, string destName)
        {
            Result result = new Result();
            try
            {
                if (string.IsNullOrWhiteSpace(srcName1) || string.IsNullOrWhiteSpace(srcName2) || string.IsNullOrWhiteSpace(destName))
                {
                    result.Info = "params is null";
                    return GetResultJsonStr<Result>(result);
                }

                if (!File.Exists(srcName1))
                {
                    result.Info = "srcName1 is not exist";
                    return GetResultJsonStr<Result>(result);
                }
                PluginProfilesMigrateHandlers handler = new PluginProfilesMigrateHandlers();
                // Must be set before CUIXPathHandler runs, since that is the only way srcName2
                // reaches the handler.
                handler.mergeCuixPath = srcName2;

                handler.CUIXPathHandler(handler.ctx, srcName1, destName, "ZWCAD.CUIX");
                result.Success = true;
            }
            catch (System.Exception ex)
            {
                result.Info = ex.Message;
            }

            return GetResultJsonStr<Result>(result);
        }


        /// <summary>
        /// Copies a registry profile in two passes. First, the source key is read into a Document
        /// and replayed through a MigrateManifastReader bound to a handler built with destReg. Then
        /// MigrateRegistryValues copies values from srcReg to destReg. If srcReg is empty or the
        /// key cannot be opened, Success stays false and Info is left unset.
        /// </summary>
        public string UserProfilesActionDelegate(string srcReg, string destReg)
        {
            Result result = new Result();

            try
            {
                var ctx = ZwMigratorApp.GetMigApp().MigrateContext;
                if (ctx == null)
                {
                    result.Info = "migrateContext is null";
                    return GetResultJsonStr<Result>(result);
                }

                {
                    string regPath = srcReg;
                    if (!string.IsNullOrEmpty(regPath))
                    {
                        RegistryKey currentVersionByRegPath = SystemRegistry.OpenRegistry(regPath, true, false);
                        if (currentVersionByRegPath != null)
                        {
                            Document oldVerRegistyDoc = new Document(new SystemRegistryValidatorFactory());

                            // Environment-variable folders for the context's current version and
                            // language are registered before Deserialize, so they are available
                            // while values are read; the using block disposes the deserializer
                            // once reading ends.
                            using (SystemRegisterDeserializer s = new SystemRegisterDeserializer(currentVersionByRegPath))
                            {
                                ZwEnvironmentVarHandle env = new ZwEnvironmentVarHandle(MigrateFileUtility.GetZwEnvironmentVariablesFolders(ctx, ctx.CurrentVersion, ctx.CurrentLanguage));
                                s.AddEnviromentVarHandle(env);
                                oldVerRegistyDoc.Deserialize(s);
                            }

                            ZWCADMigrateHandlersBase handler = new ZWCADMigrateHandlersBase(ZaldeLixVer.Unkown,ctx, null, destReg);
                            var reader = new MigrateManifastReader(ctx, handler);
                            // Serialize walks the document read from srcReg and feeds it to the
                            // reader, which drives the handler built with destReg.
                            oldVerRegistyDoc.Serialize(reader);

                            // Runs only after the manifest pass has finished.
                            MigrateRegistryUtility.MigrateRegistryValues(ctx,srcReg, destReg);

                            result.Success = true;
                        }
                    }
                }

              
            }
            catch (System.Exception ex)
            {
                result.Info = ex.Message;
            }

            return GetResultJsonStr<Result>(result);
        }

        public string CommandAliasActionDelegate(string srcFile, string destFile)
        {
            Result result = new Result();

            try
            {
                var ctx = ZwMigratorApp.GetMigApp().MigrateContext;
                if (ctx == null)
                {
                    result.Info = "migrateContext is null";
                    return GetResultJsonStr<Result>(result);
                }

                // ZaldeLixVer.Unkown is passed because the caller supplies explicit paths rather than
                // a detected source version.
                ZWCADAdditionalFilesMigrater zwHandler = new ZWCADAdditionalFilesMigrater(ZaldeLixVer.Unkown,ctx, null);
                zwHandler.MigrateToNewCommandAliasFile(ctx, srcFile, destFile, true, true);
                result.Success = true;
            }
            catch (System.Exception ex)
            {
                result.Info = ex.Message;
            }

            return GetResultJsonStr<Result>(result);
        }

        /// <summary>
        /// Migrates tool palettes for index-matched pairs, with srcPaths[i] going to destPaths[i].
        /// The handler backs up currentPaths first and uses supportPath to decide where
        /// destinations are redirected. Unlike most actions here, it does not check the migrate
        /// context. Failures for individual pairs arrive in Info as a comma-joined list, and
        /// Success is still set.
        /// </summary>
        public string ToolPaletteActionDelegate(List<string> srcPaths, List<string> destPaths,List<string> currtentPaths, 
            string supportPath, string initPlguinToolpalettePath)
        {
            Result result = new Result();


            try
            {

                // Pairs are matched by index, so both lists must be non-null, non-empty and of
                // equal length; for example, 2 sources with 1 destination is rejected as params
                // invalid.
                if (srcPaths == null || destPaths == null || srcPaths.Count != destPaths.Count || srcPaths.Count == 0)
                {
                    result.Info = "params invalid";
                    return GetResultJsonStr<Result>(result);
                }

                PluginProfilesMigrateHandlers handler = new PluginProfilesMigrateHandlers();
                handler.ToolPalettePathHandler(srcPaths,destPaths,currtentPaths,supportPath,initPlguinToolpalettePath);

                // Info is filled even on success, so an empty string means no pair threw.
                result.Info = string.Join(",", handler.errors);
                result.Success = true;
            }
            catch (System.Exception ex)
            {
                result.Info = ex.Message;
            }

            return GetResultJsonStr<Result>(result);
        }


        /// <summary>
        /// Copies drawing-template files (*.dwt, *.dst, *.dgn) from each srcPaths[i] and all its
        /// subfolders to destPaths[i], keeping the relative folder layout.
        /// </summary>
        public string DWGTemplateActionDelegate(List<string> srcPaths, List<string> destPaths)
        {
            Result result = new Result();

            try
            {
                var ctx = ZwMigratorApp.GetMigApp().MigrateContext;
                if (ctx == null)
                {
                    result.Info = "migrateContext is null";
                    return GetResultJsonStr<Result>(result);
                }

                if (srcPaths == null || destPaths == null || srcPaths.Count != destPaths.Count || srcPaths.Count == 0)
                {
                    result.Info = "params invalid";
                    return GetResultJsonStr<Result>(result);
                }

                PluginProfilesMigrateHandlers handler = new PluginProfilesMigrateHandlers();
                string[] searchExts = new string[] { "*.dwt", "*.dst", "*.dgn" };
                for (int i = 0; i < srcPaths.Count;i++)
                {
                    string path;
                    // The handler's bool return is discarded. When MigrationConfig lacks the
                    // DWGTemplate flag, the handler copies nothing for the pair, and Success is
                    // still set below.
                    handler.SimpleSearchPathCopyFileHandler(ctx,srcPaths[i], destPaths[i], FileType.DWGTemplate,
                        searchExts, SearchOption.AllDirectories, out path);
                }

                result.Info = string.Join(",", handler.errors);
                result.Success=true;
            }
            catch (System.Exception ex)
            {
                result.Info = ex.Message;
            }

            return GetResultJsonStr<Result>(result);

        }


        /// <summary>
        /// Hands the font-mapping merge to SimpleCombineMigrateFMP with its last flag set to true;
        /// the paths are not checked here.
        /// </summary>
        public string FontReplaceMappingActionDelegate(string srcFile,string destFile)
        {
            Result result = new Result();

            try
            {
                var ctx = ZwMigratorApp.GetMigApp().MigrateContext;
                if (ctx == null)
                {
                    result.Info = "migrateContext is null";
                    return GetResultJsonStr<Result>(result);
                }

                MigrateFileUtility.SimpleCombineMigrateFMP(ctx, srcFile, destFile, true);

                result.Success = true;
            }
            catch (System.Exception ex)
            {
                result.Info = ex.Message;
            }

            return GetResultJsonStr<Result>(result);
        }

        /// <summary>
        /// fileType is the integer form of FileType flags. The handler runs one copy or combine
        /// step for each flag it carries, so several file groups can move in one call.
        /// </summary>
        public string SearchPathActionDelegate(List<string> srcPaths, List<string> destPaths,int fileType)
        {
            Result result = new Result();

            try
            {
                var ctx = ZwMigratorApp.GetMigApp().MigrateContext;
                if (ctx == null)
                {
                    result.Info = "migrateContext is null";
                    return GetResultJsonStr<Result>(result);
                }

                if (srcPaths == null || destPaths == null || srcPaths.Count != destPaths.Count || srcPaths.Count == 0)
                {
                    result.Info = "params invalid";
                    return GetResultJsonStr<Result>(result);
                }

                PluginProfilesMigrateHandlers handler = new PluginProfilesMigrateHandlers();
                // The handler sets result.Success itself, or writes an exception message to
                // result.Info; Success is then set to true here either way.
                handler.SearchPathPathHandler(srcPaths, destPaths, fileType, result);
                
                result.Success = true;
            }
            catch (System.Exception ex)
            {
                result.Info = ex.Message;
            }

            return GetResultJsonStr<Result>(result);
        }

        /// <summary>
        /// Copies plot-style tables (*.ctb, *.stb) found in srcPath and all its subfolders.
        /// </summary>
        public string PrintStyleActionDelegate(string srcPath,string destPath)
        {
            Result result = new Result();

            try
            {
                var ctx = ZwMigratorApp.GetMigApp().MigrateContext;
                if (ctx == null)
                {
                    result.Info = "migrateContext is null";
                    return GetResultJsonStr<Result>(result);
                }

                if (srcPath == null || destPath == null)
                {
                    result.Info = "params invalid";
                    return GetResultJsonStr<Result>(result);
                }

                PluginProfilesMigrateHandlers handler = new PluginProfilesMigrateHandlers();
                string[] searchExts = new string[] { "*.ctb", "*.stb" };
                string path;
                // As in the template action, the bool return is discarded and a missing PrintStyle
                // flag in MigrationConfig means nothing is copied.
                handler.SimpleSearchPathCopyFileHandler(ctx,srcPath, destPath, FileType.PrintStyle, searchExts, SearchOption.AllDirectories, out path);

                result.Info = string.Join(",", handler.errors);
                result.Success = true;
            }
            catch (System.Exception ex)
            {
                result.Info = ex.Message;
            }

            return GetResultJsonStr<Result>(result);
        }

        /// <summary>
        /// A plain single-file copy with overwrite enabled; CustomDictionaryActionDelegate reuses
        /// it unchanged.
        /// </summary>
        public string PlotStampActionDelegate(string srcFile, string destFile)
        {
            Result result = new Result();

            try
            {
                var ctx = ZwMigratorApp.GetMigApp().MigrateContext;
                if (ctx == null)
                {
                    result.Info = "migrateContext is null";
                    return GetResultJsonStr<Result>(result);
                }

                if (srcFile == null || destFile == null)
                {
                    result.Info = "params invalid";
                    return GetResultJsonStr<Result>(result);
                }


                MigrateFileUtility.SimpleFileCopyMigrate(srcFile, destFile, true);

                result.Success = true;
            }
            catch (System.Exception ex)
            {
                result.Info = ex.Message;
            }

            return GetResultJsonStr<Result>(result);
        }

        public string PlotConfigActionDelegate(string srcPath, string destPath, int fileType)
        {
            Result result = new Result();

            try
            {
                // The cast accepts any integer; values other than PlotConfig and Pmp are rejected
                // a few lines below.
                FileType ft = (FileType)fileType;
                var ctx = ZwMigratorApp.GetMigApp().MigrateContext;
                if (ctx == null)
                {
                    result.Info = "migrateContext is null";
                    return GetResultJsonStr<Result>(result);
                }

                if (srcPath == null || destPath == null)
                {
                    result.Info = "params invalid";
                    return GetResultJsonStr<Result>(result);
                }

                PluginProfilesMigrateHandlers handler = new PluginProfilesMigrateHandlers();

                string searchExt = "";

                // PlotConfig selects *.pc5 and Pmp selects *.pmp; any other type leaves searchExt
                // empty and returns fileType is invalid.
                if (ft == FileType.PlotConfig)
                {
                    searchExt = "*.pc5";
                }
                else if (ft == FileType.Pmp)
                {
                    searchExt = "*.pmp";
                }

                if (string.IsNullOrWhiteSpace(searchExt))
                {
                    result.Info = "fileType is invalid";
                    return GetResultJsonStr<Result>(result);
                }

                string path;
                // Only the top level of srcPath is searched, so files in subfolders are not
                // copied.
                handler.SimpleSearchPathCopyFileHandler(ctx,srcPath, destPath, ft, searchExt, SearchOption.TopDirectoryOnly, out path);

                //升级pc5
                if (ft == FileType.Pmp)
                {
                    // When the type is Pmp, the .pc5 files already at the top level of destPath
                    // are then rewritten by PlotConfigUpgradeHandler, subject to its own version
                    // check. A PlotConfig call copies .pc5 files without this pass.
                    PlotConfigUpgradeHandler.ConvertPlotConfigFilesToCurrentVersion(ctx, destPath);
                }

                result.Info = string.Join(",", handler.errors);
                result.Success = true;
            }
            catch (System.Exception ex)
            {
                result.Info = ex.Message;
            }

            return GetResultJsonStr<Result>(result);
        }

        /// <summary>
        /// Uses the same null checks and overwriting copy as PlotStampActionDelegate.
        /// </summary>
        public string CustomDictionaryActionDelegate(string srcFile, string destFile)
        {
            return this.PlotStampActionDelegate(srcFile, destFile);
        }

        /// <summary>
        /// Migrates smart-mouse files through ZWCADAdditionalFilesMigrater, built with an unknown
        /// source version and a null third argument, with its last flag set to true.
        /// </summary>
        public string SmartMouseActionDelegate(string srcFile, string destFile)
        {
            Result result = new Result();

            try
            {
                var ctx = ZwMigratorApp.GetMigApp().MigrateContext;
                if (ctx == null)
                {
                    result.Info = "migrateContext is null";
                    return GetResultJsonStr<Result>(result);
                }

                ZWCADAdditionalFilesMigrater zwHandler = new ZWCADAdditionalFilesMigrater(ZaldeLixVer.Unkown, ctx, null);
                zwHandler.MigrateToNewSmartMouseFiles(ctx, srcFile, destFile, true);
                result.Success = true;
            }
            catch (System.Exception ex)
            {
                result.Info = ex.Message;
            }

            return GetResultJsonStr<Result>(result);
        }


        /// <summary>
        /// Follows the same pattern as the smart-mouse action, but calls
        /// MigrateToNewXrefDisplayFiles.
        /// </summary>
        public string XrefDisplayActionDelegate(string srcFile, string destFile)
        {
            Result result = new Result();

            try
            {
                var ctx = ZwMigratorApp.GetMigApp().MigrateContext;
                if (ctx == null)
                {
                    result.Info = "migrateContext is null";
                    return GetResultJsonStr<Result>(result);
                }

                ZWCADAdditionalFilesMigrater zwHandler = new ZWCADAdditionalFilesMigrater(ZaldeLixVer.Unkown, ctx, null);
                zwHandler.MigrateToNewXrefDisplayFiles(ctx, srcFile, destFile, true);
                result.Success = true;
            }
            catch (System.Exception ex)
            {
                result.Info = ex.Message;
            }

            return GetResultJsonStr<Result>(result);
        }

        /// <summary>
        /// Loads a CUIX file and lists the files of the other customizations loaded with it: every
        /// named database whose CuixFilePathName differs from the main database's. The list is
        /// serialized into Resultinfo, so the final answer carries a JSON array nested inside a
        /// JSON string. For example, a main a.cuix with named databases a.cuix, b.cuix and c.cuix
        /// yields ["b.cuix","c.cuix"].
        /// </summary>
        public string PartialCuixActionDelegate(string srcFile)
        {
            Result result = new Result();

            try
            {
                var ctx = ZwMigratorApp.GetMigApp().MigrateContext;
                if (ctx == null)
                {
                    result.Info = "migrateContext is null";
                    return GetResultJsonStr<Result>(result);
                }

              

                // Manager is shared through GetManager, so the databases loaded here live on that
                // shared object until unloadAllCuix runs.
                Manager manager = Manager.GetManager();

                FilerStatus status = manager.loadCuix(srcFile);
                // A failed load skips the listing and the unload, yet Success is still set below
                // and Resultinfo is left unset.
                if (status == FilerStatus.Success)
                {
                    Dictionary<string, string> names = new Dictionary<string, string>();
                    Dictionary<string, Database> dict = manager.InternalNamedDatabaseSet.NamedDicts;
                    if (dict != null)
                    {
                        // Without a main database there is nothing to compare against, and the
                        // list stays empty.
                        if (manager.MainDatabase != null)
                        {
                            foreach (var pair in dict)
                            {
                                if (pair.Value == null)
                                {
                                    continue;
                                }

                                if (pair.Value.CuixFilePathName != manager.MainDatabase.CuixFilePathName)
                                {
                                    // Entries are keyed by the named dictionary's own key, so each
                                    // named database contributes at most one path.
                                    names[pair.Key] = pair.Value.CuixFilePathName;
                                }
                            }
                        }
                    }

                    result.Resultinfo = GetResultJsonStr<List<string>>(names.Values.ToList());
                    // Runs only after the paths have been copied into names, because the loop
                    // above reads them from the loaded databases.
                    manager.unloadAllCuix();
                }

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Info = ex.Message;
            }

            return GetResultJsonStr<Result>(result);
        }


        /// <summary>
        /// Passes the pair to FixItemHelper.MigrateStyleZusFile once the migrate context exists;
        /// the paths are not checked here.
        /// </summary>
        public string StyleZusActionDelegate(string srcFile, string destFile)
        {
            Result result = new Result();

            try
            {
                var ctx = ZwMigratorApp.GetMigApp().MigrateContext;
                if (ctx == null)
                {
                    result.Info = "migrateContext is null";
                    return GetResultJsonStr<Result>(result);
                }

                FixItemHelper.MigrateStyleZusFile(srcFile, destFile);

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Info = ex.Message;
            }

            return GetResultJsonStr<Result>(result);
        }

        /// <summary>
        /// configStr is checked only for being blank. The error message quotes it as given, so a
        /// blank value shows as empty quotes.
        /// </summary>
        public string CorrespondingFilePathActionDelegate(string configStr, List<Tuple<string,string>> tuples)
        {
            Result result = new Result();
            try
            {
                if (string.IsNullOrWhiteSpace(configStr))
                {
                    result.Info = string.Format("registry entry is null: \"{0}\"", configStr);
                    return GetResultJsonStr<Result>(result);
                }
                // Only trailing backslashes are removed; for example, C:\Cfg\Profile\ becomes
                // C:\Cfg\Profile before it reaches ConfigCorrespondingFilePath.
                configStr = configStr.TrimEnd('\\');

                FixItemHelper.ConfigCorrespondingFilePath(configStr, tuples, ZwMigratorApp.GetMigApp().MigrateContext);
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Info = ex.Message;
            }
            return GetResultJsonStr<Result>(result);
        }
    }

    /// <summary>
    /// Handler variant for plugin calls. It takes its version data from the app's FromVersion
    /// instead of a version argument.
    /// </summary>
    class PluginProfilesMigrateHandlers : ZWCADProfilesMigrateHandlers
    {
        /// <summary>
        /// Within this class, only ToolPalettePathHandler adds to this list; the action delegates
        /// join it with commas into Result.Info.
        /// </summary>
        public List<string> errors = new List<string>();

        /// <summary>
        /// Reads the migrate XML for the source version and takes m_ModVersion from it. When no
        /// version comes back, only ZWCAD_2018 and ZWCAD_2019 get a fallback (18.0 and 19.0); any
        /// other source leaves m_CurVer null.
        /// </summary>
        public PluginProfilesMigrateHandlers()
        {
            var ver = ZwMigratorApp.GetMigApp().FromVersion;
            targetMigrateFile = ZwMigratorXML.MigrateXMLReader(ver, ZwMigratorApp.GetMigApp().MigrateContext);
            m_ModVersion = ZwMigratorXML.AcquireVersion(targetMigrateFile);
            m_CurVer = m_ModVersion;

            if (m_CurVer == null)
            {
                if (ver.value() == "ZWCAD_2018")
                {
                    m_CurVer = new Version("18.0");
                }
                else if (ver.value() == "ZWCAD_2019")
                {
                    m_CurVer = new Version("19.0");
                }
            }
        }


        public ZaldeLixMigrateContext ctx
        {
            get
            {
                return ZwMigratorApp.GetMigApp().MigrateContext;
            }
        }

        /// <summary>
        /// For each pair, it combines the source palettes into the destination, converts the .ztc
        /// files there, and copies the palette images. An exception within a pair goes to errors
        /// and the loop moves on. An empty source or destination path, or a false return from
        /// ToolPalettesCombineMigrateHandler, ends the whole method, so later pairs are not
        /// processed.
        /// </summary>
        public void ToolPalettePathHandler(List<string> srcPaths, List<string> destPaths, List<string> currentPaths, 
            string supportPath, string initPlguinToolpalettePath)
        {
            // The list is copied so that adding *.ztc does not change the shared
            // sToolPaletteSearchExts array, which is still used as-is for the image copy below.
            var toolPaletteSearchExts= sToolPaletteSearchExts.ToList();
            //调色板含有ztc文件
            toolPaletteSearchExts.Add("*.ztc");

            string[] cTps = currentPaths.ToArray();
            foreach (string ctp in cTps)
            {
                // Every current palette folder is backed up recursively, including .ztc files,
                // before anything is written to a destination.
                MigrateFileUtility.SimpleFileBackup(ctx, ctp, toolPaletteSearchExts.ToArray(), SearchOption.AllDirectories, null, true);
            }


            {
                string[] sTps = srcPaths.ToArray();
                // Numbers the redirected destinations. It grows only when a pair is redirected, so
                // the suffixes stay consecutive.
                int count = 1;
                for (int i = 0; i < sTps.Count(); i++)
                {
                    try
                    {
                        var srcPath = sTps[i];
                        if (string.IsNullOrEmpty(srcPath))
                        {
                            return;
                        }
                        srcPath = srcPath.Trim('\\');

                        var destPath = destPaths[i];
                        if (string.IsNullOrEmpty(destPath))
                        {
                            return;
                        }

                        bool bNewInstance = false;
                        // supportPath is joined directly with ToolPalette in the check that
                        // follows, so it must end in a backslash for the default folder to match.
                        destPath = destPath.Trim('\\');
                        //如果目录不是用户目录，必须新建
                        if (!destPath.Equals(supportPath + @"ToolPalette", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Example with supportPath C:\Sup\ and destinations
                            // C:\Sup\ToolPalette, E:\X and F:\Y: the first is kept, and the others
                            // become C:\Sup\ToolPalette_Migrate_1 and
                            // C:\Sup\ToolPalette_Migrate_2.
                            destPath = string.Format("{0}ToolPalette_Migrate_{1}", supportPath, count);
                            try
                            {
                                // Any existing folder with that name is deleted, so the redirected
                                // destination starts empty. A failed delete is logged, and the
                                // copy proceeds into the existing folder.
                                if (Directory.Exists(destPath))
                                {
                                    Directory.Delete(destPath, true);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                ExceptionHandlerUtility.HandleSysException(ctx, ex);
                            }
                            // Tells the combine step that this destination was created for the
                            // migration and is not the default palette folder.
                            bNewInstance = true;
                            count++;
                        }

                        MigrateFileUtility.CreateDirectory(destPath);

                        // Combines only *.ztc files from srcPath and its subfolders; bNewInstance
                        // and initPlguinToolpalettePath are passed through unchanged.
                        if (!ToolPalettesCombineMigrateHandler(ctx, srcPath, FileType.ToolPalette,
                            "*.ztc", SearchOption.AllDirectories,
                            destPath, true, bNewInstance, initPlguinToolpalettePath))
                        {
                            //如果调色板失败，直接返回
                            return;
                        }

                        //升级
                        ToolPaletteProfilesUpgradeHandler.ConvertZtcFilesToCurrentVersion(ctx, destPath);

                        // Images come from the top level of srcPath\Palettes\Images and land under
                        // the same relative folder in destPath. srcPath was trimmed of backslashes
                        // above, so the join adds exactly one.
                        string ztcImagesFolder = srcPath + @"\Palettes\Images";
                        string toPath = null;
                        SimpleSearchPathCopyFileHandler(ctx, ztcImagesFolder, destPath + @"\Palettes\Images", FileType.ToolPalette, sToolPaletteSearchExts, SearchOption.TopDirectoryOnly, out toPath);
                    }
                    catch (System.Exception ex)
                    {
                        errors.Add(ex.Message);
                    }
                }
            }

        }

        /// <summary>
        /// 查找相应的搜索路径目录，将扩展相应扩展名的文件查到的路径列表，做对比，然后拷贝到新版本的路径之下
        /// </summary>
        /// <param name="pathOldVer">老版本的搜索路径</param>
        /// <param name="destPath">拷贝的新目标路径</param>
        /// <param name="searchExt">搜索的扩展名列表</param>
        /// <param name="so">搜索的模式</param>
        /// <param name="toPath">拷贝到新路径之下的列表</param>
        public bool SimpleSearchPathCopyFileHandler(ZaldeLixMigrateContext ctx, string pathOldVer, string destPath,
            FileType ft, string[] searchExt, SearchOption so, out string toPath, bool bOverWrite = true)
        {
            // Returns false without copying when the context or source is missing, searchExt is
            // null, destPath is empty, or MigrationConfig lacks ft. Otherwise it returns true,
            // even if individual copies failed, because those failures only go to
            // HandleSysException.
            toPath = string.Empty;
            if (ctx == null || string.IsNullOrEmpty(pathOldVer) || searchExt == null)
            {
                return false;
            }

            if (!ctx.MigrationConfig.HasFlag(ft))
            {
                return false;
            }

            if (string.IsNullOrEmpty(pathOldVer))
            {
                return false;
            }

            toPath = destPath;
            if (string.IsNullOrEmpty(toPath))
            {
                return false;
            }

            toPath = toPath.Trim('\\');
            // An empty extension or a null search result skips only that extension; the remaining
            // extensions are still tried.
            for (int i = 0; i < searchExt.Count(); i++)
            {
                if (string.IsNullOrEmpty(searchExt[i]))
                {
                    continue;
                }
                string[] files = MigrateFileUtility.SearchFileByExtName(pathOldVer, searchExt[i], so);
                //查找失败，继续下一个迁移
                if (files == null)
                {
                    continue;
                }

                foreach (string file in files)
                {
                    if (string.IsNullOrEmpty(file))
                    {
                        continue;
                    }

                    // A null name from GetUnhandledFileName skips the file entirely, logging
                    // included.
                    string name = GetUnhandledFileName(file);
                    if (name != null)
                    {
                        string toFile = Path.GetFileName(name);
                        try
                        {

                            // Rebuilds the source file's folder relative to pathOldVer. Example:
                            // pathOldVer C:\Old\ and name C:\Old\sub\a.dwt give the directory
                            // C:\Old\sub. Cutting the 6 characters of C:\Old leaves \sub, which is
                            // trimmed to sub, so the target is destPath\sub\a.dwt. A file directly
                            // in C:\Old gives an empty subDirectory and lands in destPath itself.
                            string subDirectory = Path.GetDirectoryName(name).Substring(pathOldVer.TrimEnd('\\').Length).Trim('\\');

                            if (string.IsNullOrWhiteSpace(subDirectory))
                            {
                                toFile = toPath.TrimEnd('\\') + "\\" + toFile;
                            }
                            else
                            {
                                toFile = toPath.TrimEnd('\\') + "\\" + subDirectory + "\\" + toFile;
                            }
                            MigrateFileUtility.SimpleFileCopyMigrate(name, toFile, bOverWrite);
                            // Reached only when the copy did not throw.
                            RecordFileHandled(name);
                        }
                        catch (System.Exception ex)
                        {
                            ExceptionHandlerUtility.HandleSysException(ctx, ex);
                        }
                        try
                        {
                            // A file whose target equals its source, compared case-insensitively,
                            // is not logged. Logging has its own try block, so a logging failure
                            // does not affect a copy that has already happened.
                            if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(toFile) && name.Equals(toFile,StringComparison.CurrentCultureIgnoreCase))
                            {
                                continue;
                            }
                            // Palettes, templates and print styles are logged under a localized
                            // label; any other type is logged under its enum name.
                            if (ft == FileType.ToolPalette)
                            {
                                ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}",
                                    MigResourceUtil.GetString("MDLGToolpalette"),
                                    ZwMigratorApp.GetMigApp().Operation.ToString(),
                                     name,
                                     toFile), "Operation");
                            }
                            else if (ft == FileType.DWGTemplate)
                            {
                                ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}",
                                    MigResourceUtil.GetString("MDLGDWGTemplate"),
                                    ZwMigratorApp.GetMigApp().Operation.ToString(),
                                      name,
                                     toFile), "Operation");
                            }
                            else if (ft == FileType.PrintStyle)
                            {
                                ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}",
                                     MigResourceUtil.GetString("MDLGPrintStyle"),
                                     ZwMigratorApp.GetMigApp().Operation.ToString(),
                                      name,
                                     toFile), "Operation");
                            }
                            else
                            {
                                ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}",
                                    ft.ToString(),
                                    ZwMigratorApp.GetMigApp().Operation.ToString(),
                                     name,
                                     toFile), "Operation");
                            }
                        }
                        catch (System.Exception ex)
                        {
                            ExceptionHandlerUtility.HandleSysException(ctx, ex);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Copies support files for each index-matched pair, choosing extension groups by the flags
        /// in fileType. Font/shape, multiline-style, ini-type and system-color files go through
        /// SearchAndCopyFiles; pattern and linetype files go through
        /// SimpleCombineMigrateToNewVersion. Only the top level of each folder is searched.
        /// </summary>
        public void SearchPathPathHandler(List<string> searchFromVerPathes, List<string> searchToVerPathes,int fileType, Result result)
        {
            try
            {
                FileType ft = (FileType)fileType;

                string path = null;
                StringBuilder pathInfoBuilder = new StringBuilder();
                // searchToVerPathes is read with the same index, so it must be at least as long as
                // searchFromVerPathes; the action delegate checks that the counts are equal.
                for (int i = 0; i < searchFromVerPathes.Count; i++)
                {
                    // A pair with an empty side is skipped; the remaining pairs still run.
                    if (string.IsNullOrEmpty(searchFromVerPathes[i]) || string.IsNullOrEmpty(searchToVerPathes[i]))
                    {
                        continue;
                    }
                    pathInfoBuilder.Append(searchToVerPathes[i] + ";");

                    if (ft.HasFlag(FileType.FontAndShape))
                    {
                        SearchAndCopyFiles(ctx,searchFromVerPathes[i], searchToVerPathes[i], ZWCADMigrateFuncManifestHandlerBase.sFontShapeSearchExts, SearchOption.TopDirectoryOnly, true);
                    }

                    if (ft.HasFlag(FileType.PatternType))
                    {
                        SimpleCombineMigrateToNewVersion(ctx, searchFromVerPathes[i], searchToVerPathes[i], ZWCADMigrateFuncManifestHandlerBase.sPatternSearchExts, SearchOption.TopDirectoryOnly, true);
                    }

                    if (ft.HasFlag(FileType.Linetype))
                    {
                        SimpleCombineMigrateToNewVersion(ctx, searchFromVerPathes[i], searchToVerPathes[i], ZWCADMigrateFuncManifestHandlerBase.sLinetypeSearchExts, SearchOption.TopDirectoryOnly, true);
                    }

                    if (ft.HasFlag(FileType.MlineStyle))
                    {
                        SearchAndCopyFiles(ctx, searchFromVerPathes[i], searchToVerPathes[i], ZWCADMigrateFuncManifestHandlerBase.sMLinetypeSearchExts, SearchOption.TopDirectoryOnly, true);
                    }

                    if (ft.HasFlag(FileType.IniTypeSet))
                    {
                        SearchAndCopyFiles(ctx, searchFromVerPathes[i], searchToVerPathes[i], ZWCADMigrateFuncManifestHandlerBase.sIniTypeSetExts, SearchOption.TopDirectoryOnly, true);
                    }

                    if (ft.HasFlag(FileType.SystemColor))
                    {
                        SearchAndCopyFiles(ctx, searchFromVerPathes[i], searchToVerPathes[i], ZWCADMigrateFuncManifestHandlerBase.sSystemColorSearchExts, SearchOption.TopDirectoryOnly, true);
                    }
                }

                path = pathInfoBuilder.ToString();

                //去除末尾；分隔符
                path = path.Trim(new char[] { ';' });
                result.Success = true;
            }
            catch (System.Exception ex)
            {
                // An exception ends the whole loop, and its message replaces Info.
                result.Info = ex.Message;
            }
        }

        /// <summary>
        /// 查找相应的搜索路径目录，将扩展相应扩展名的文件查到的路径列表，做对比，然后拷贝到新版本的路径之下
        /// </summary>
        /// <param name="pathOldVer">老版本的搜索路径</param>
        /// <param name="destPath">拷贝的新目标路径</param>
        /// <param name="searchExt">搜索的扩展名</param>
        /// <param name="so">搜索的模式</param>
        /// <param name="toPath">拷贝到新路径之下的列表</param>
        public bool SimpleSearchPathCopyFileHandler(ZaldeLixMigrateContext ctx, string pathOldVer, string destPath,
            FileType ft, string searchExt, SearchOption so, out string toPath, bool bOverWrite = true)
        {
            // Follows the same flow as the array overload for a single extension, with two
            // differences: a null search result returns true, and each target is built by cutting
            // the trimmed pathOldVer prefix off the full file name.
            toPath = string.Empty;
            if (ctx == null || string.IsNullOrEmpty(pathOldVer) || string.IsNullOrEmpty(searchExt))
            {
                return false;
            }

            if (!ctx.MigrationConfig.HasFlag(ft))
            {
                return false;
            }

            if (string.IsNullOrEmpty(pathOldVer))
            {
                return false;
            }

            // Both ends are trimmed, so the prefix length used below counts no trailing backslash.
            pathOldVer = pathOldVer.Trim('\\');

            toPath = destPath;
            if (string.IsNullOrEmpty(toPath))
            {
                return false;
            }
            toPath = toPath.Trim('\\');

            string[] files = MigrateFileUtility.SearchFileByExtName(pathOldVer, searchExt, so);
            if (files == null)
            {
                return true;
            }

            foreach (string file in files)
            {
                if (string.IsNullOrEmpty(file))
                {
                    continue;
                }

                string name = GetUnhandledFileName(file);
                if (name != null)
                {
                    // Example: pathOldVer C:\Plot\ is trimmed to C:\Plot, so the name
                    // C:\Plot\a.pc5 leaves \a.pc5, which is appended to toPath D:\New to give
                    // D:\New\a.pc5. This relies on each found name beginning with the trimmed
                    // pathOldVer.
                    string toFile = name.Substring(pathOldVer.Length);
                    toFile = toPath + toFile;
                    try
                    {
                        MigrateFileUtility.SimpleFileCopyMigrate(name, toFile, bOverWrite);
                        // Reached only when the copy did not throw, as in the array overload.
                        RecordFileHandled(name);
                    }
                    catch (System.Exception ex)
                    {
                        ExceptionHandlerUtility.HandleSysException(ctx, ex);
                    }
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(toFile) && name.Equals(toFile, StringComparison.CurrentCultureIgnoreCase))
                        {
                            continue;
                        }
                        // Pmp and PlotConfig share the localized plot-setting label; any other
                        // type is logged under its enum name.
                        if (ft == FileType.Pmp || ft == FileType.PlotConfig)
                        {
                            ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}",
                                   MigResourceUtil.GetString("MDLGPlotSetting"),
                                    ZwMigratorApp.GetMigApp().Operation.ToString(),
                                     name,
                                     toFile), "Operation");
                        }
                        else
                        {
                            ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}",
                                ft.ToString(),
                                ZwMigratorApp.GetMigApp().Operation.ToString(),
                                 name,
                                 toFile), "Operation");
                        }
                    }
                    catch (System.Exception ex)
                    {
                        ExceptionHandlerUtility.HandleSysException(ctx, ex);
                    }
                }
            }

            return true;
        }
    }
}
