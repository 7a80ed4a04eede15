/*
 * Migrates the path settings of a profile manifest from an older version to the current one.
 * InitializeHandlers binds each manifest element path to a handler. Most handlers check a flag in
 * ctx.MigrationConfig, resolve the element's old-version path, copy or merge the files found there
 * into the matching current-version location, and log each copy. They then rewrite elm.Value and
 * write it to the current version's profile registry entry. The copy helpers skip any file for
 * which GetUnhandledFileName returns null and mark each copied file with RecordFileHandled. Errors
 * are caught and passed to ExceptionHandlerUtility.HandleSysException. IsPrintStyleWriteRegistry
 * carries state from the print-style copy to the registry write that follows it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ZwXML;

namespace WelroVex.ManifestHandlers
{
    /// <summary>
    /// 包含一些默认的Manifest行处理的基类
    /// </summary>
    public class ZWCADProfilesMigrateHandlersBase : ZWCADMigrateFuncManifestHandlerBase
    {
        /// <summary>
        /// Hands the base class the version, context and progress service, together with the two
        /// static default handlers defined just below.
        /// </summary>
        public ZWCADProfilesMigrateHandlersBase(ZaldeLixVer handlerVer, ZaldeLixMigrateContext ctx, ProgressService ProgressSvc)
            : base(handlerVer, ctx, ProgressSvc, DefaultBeginElmHandler, DefaultManifestHandler)
        {
        }
        /// <summary>
        /// Passes no default handlers to the base class; only the base class's own parameterless
        /// setup runs.
        /// </summary>
        public ZWCADProfilesMigrateHandlersBase()
        {
        }

        /// <summary>
        /// The body is empty, so any begin-element call that reaches this default changes nothing.
        /// </summary>
        protected static void DefaultBeginElmHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {

        }

        /// <summary>
        /// Writes the element as it is to the profile registry entry built from ctx.CurrentVersion
        /// and ctx.CurrentLanguage. Unlike SimpleWriteRegistryHandler, it does not first map the
        /// value to a current-version path. The trailing false and true are passed through
        /// unchanged to MigrateRegistryUtility.WriteRegistry.
        /// </summary>
        protected static void DefaultManifestHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            MigrateRegistryUtility.WriteRegistry(ctx, elm, ctx.ZaldeLixProductProfileRegistryEntry(ctx.CurrentVersion, ctx.CurrentLanguage), false, true);
        }
        /// <summary>
        /// 写到配置注册表的guid路径下的原则
        /// 1.只要访问的路径有访问则进行写入注册表
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="elm"></param>
        protected void WriteRegistry(ZaldeLixMigrateContext ctx, Element elm)
        {
            // Same write as DefaultManifestHandler, used by the handlers below once they have
            // rewritten elm.Value. It catches nothing itself, and every caller in this class wraps
            // it in its own try/catch.
            MigrateRegistryUtility.WriteRegistry(ctx, elm, ctx.ZaldeLixProductProfileRegistryEntry(ctx.CurrentVersion, ctx.CurrentLanguage), false, true);
        }
        /// <summary>
        /// 单一的写注册表并记录变更的路径
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="elm"></param>
        /// <param name="xPath"></param>
        protected void SimpleWriteRegistryHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            // A null context or element, or an empty value, leaves nothing to write, so the
            // registry is left untouched.
            if (ctx == null || elm == null)
                return;
            if (string.IsNullOrEmpty(elm.Value))
            {
                return;
            }

            // Maps the old-version path held in the value to its counterpart under the current
            // version. An empty result means there is no counterpart, and the method ends without
            // writing anything. No files are copied here; only the stored path changes.
            string correctPath = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(ctx, elm.Value, FromVersion, CurrentVersion);
            if (string.IsNullOrEmpty(correctPath))
            {
                return;
            }
            // Overwrites the element in place, so the registry receives the current-version path
            // and later users of elm see it too.
            elm.Value = correctPath;
            try
            {
                WriteRegistry(ctx, elm);
            }
            catch (Exception ex)
            {
                ExceptionHandlerUtility.HandleSysException(ctx, ex);
            }
        }
        /// <summary>
        /// 简单的查找路径并拷贝文件的方法，拷贝后会对拷贝的文件记录日志，并保存到toPath参数里
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="searchPath"></param>
        /// <param name="searchExt"></param>
        /// <param name="toPath"></param>
        /// <param name="bOverWrite"></param>
        protected bool SimpleSearchPathCopyFileHandler(ZaldeLixMigrateContext ctx, string searchPath, FileType ft, string searchExt, SearchOption so, out string toPath, bool bOverWrite)
        {
            // Assigned first so that every early return hands back an empty toPath instead of a
            // stale value.
            toPath = string.Empty;
            if (ctx == null || string.IsNullOrEmpty(searchPath) || string.IsNullOrEmpty(searchExt))
                return false;
            // If the file type is not flagged in MigrationConfig, the whole step is off. The false
            // result also tells the element overloads not to touch elm or the registry.
            if (!ctx.MigrationConfig.HasFlag(ft))
            {
                return false;
            }
            // Resolves searchPath to a full old-version path. Both this path and toPath then have
            // leading and trailing backslashes trimmed, so the relative part spliced on below fits
            // between them.
            string oldPath = MigrateFileUtility.GetMigrateFileFullPath(ctx, searchPath, FromVersion);
            if (string.IsNullOrEmpty(oldPath))
            {
                return false;
            }
            oldPath = oldPath.Trim('\\');
            toPath = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(ctx, oldPath, FromVersion, CurrentVersion);
            if (string.IsNullOrEmpty(toPath))
            {
                return false;
            }
            toPath = toPath.Trim('\\');


            // A null file list still counts as success. The folder mapping worked, so the element
            // overload records the new folder even though nothing was copied.
            string[] files = MigrateFileUtility.SearchFileByExtName(oldPath, searchExt, so);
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

                // GetUnhandledFileName returns null for a file that is not to be copied, and also
                // when the lookup threw (see the override at the end). In either case the file is
                // skipped.
                string srcFile = GetUnhandledFileName(file);
                if (srcFile != null)
                {
                    // The destination keeps the part of the source path below oldPath. For
                    // example, oldPath C:\Old\Plot and file C:\Old\Plot\a.pc5 leave \a.pc5, which
                    // is appended to toPath C:\New\Plot to give C:\New\Plot\a.pc5. This only works
                    // when each found file starts with oldPath. Because oldPath's trailing
                    // backslash was trimmed, the remainder keeps its leading one.
                    string destFile = srcFile.Substring(oldPath.Length);
                    //简单的对目录下的所有文件拷贝，不作特殊处理
                    destFile = toPath + destFile;
                    // The copy and the log entry sit in separate try blocks. A failed copy
                    // therefore does not stop the log entry for this file, and a logging failure
                    // just moves on to the next file.
                    try
                    {
                        //拷贝文件
                        MigrateFileUtility.SimpleFileCopyMigrate(srcFile, destFile, bOverWrite);
                        RecordFileHandled(srcFile);
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandlerUtility.HandleSysException(ctx, ex);
                    }
                    //记录拷贝日志
                    try
                    {
                        // When source and destination are the same path, compared
                        // case-insensitively, nothing moved, so no log line is written.
                        if (!string.IsNullOrWhiteSpace(srcFile) && !string.IsNullOrWhiteSpace(destFile) &&
                            srcFile.Equals(destFile, StringComparison.CurrentCultureIgnoreCase))
                        {
                            //原文件与目标文件相同则不记录
                            continue;
                        }
                        // Plot-configuration and pmp copies share one localized label. Every other
                        // file type is logged under its enum name.
                        if (ft == FileType.Pmp || ft == FileType.PlotConfig)
                        {
                            //Plotter Configuration Files
                            ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", MigResourceUtil.GetString("MDLGPlotSetting"),
                                ZwMigratorApp.GetMigApp().Operation.ToString(), srcFile, destFile),
                                "Operation");
                            continue;
                        }
                        ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", ft.ToString(),
                            ZwMigratorApp.GetMigApp().Operation.ToString(), srcFile, destFile),
                            "Operation");
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandlerUtility.HandleSysException(ctx, ex);
                    }
                }
            }
            return true;
        }
        protected bool SimpleSearchPathCopyFileHandler(ZaldeLixMigrateContext ctx, string searchPath, FileType ft, string[] searchExt, SearchOption so, out string toPath, bool bOverWrite)
        {
            toPath = string.Empty;
            // Only a null array is refused. An empty array skips the loop and still returns true,
            // so the caller still rewrites and writes the mapped folder.
            if (ctx == null || string.IsNullOrEmpty(searchPath) || searchExt == null)
                return false;
            if (!ctx.MigrationConfig.HasFlag(ft))
            {
                return false;
            }
            // oldPath is not trimmed here. The relative folder is instead measured from oldPath
            // with only its trailing backslash removed.
            string oldPath = MigrateFileUtility.GetMigrateFileFullPath(ctx, searchPath, FromVersion);
            if (string.IsNullOrEmpty(oldPath))
            {
                return false;
            }
            toPath = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(ctx, oldPath, FromVersion, CurrentVersion);
            if (string.IsNullOrEmpty(toPath))
            {
                return false;
            }
            toPath = toPath.Trim('\\');
            // Each non-empty pattern is searched on its own. An empty pattern or a null result
            // moves on to the next pattern rather than ending the method.
            for (int i = 0; i < searchExt.Length; i++)
            {
                if (string.IsNullOrEmpty(searchExt[i]))
                {
                    continue;
                }

                string[] files = MigrateFileUtility.SearchFileByExtName(oldPath, searchExt[i], so);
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

                    string srcFile = GetUnhandledFileName(file);
                    if (srcFile != null)
                    {
                        string destFile = Path.GetFileName(srcFile);
                        //简单的对目录下的所有文件拷贝，不作特殊处理
                        try
                        {
                            // strChild is the file's subfolder relative to oldPath. For oldPath
                            // C:\Old\Tpl\ and file C:\Old\Tpl\Sub\a.dwt, the directory
                            // C:\Old\Tpl\Sub minus C:\Old\Tpl leaves \Sub, trimmed to Sub, so the
                            // target becomes toPath\Sub\a.dwt. A file directly in oldPath leaves
                            // strChild blank and lands straight in toPath. Because this runs
                            // inside the try, a Substring failure is reported like a copy failure.
                            string strChild = Path.GetDirectoryName(srcFile).Substring(oldPath.TrimEnd('\\').Length).Trim('\\');
                            if (string.IsNullOrWhiteSpace(strChild))
                            {
                                destFile = toPath.TrimEnd('\\') + @"\" + destFile;
                            }
                            else
                            {
                                destFile = toPath.TrimEnd('\\') + @"\" + strChild + @"\" + destFile;
                            }
                            //拷贝文件
                            MigrateFileUtility.SimpleFileCopyMigrate(srcFile, destFile, bOverWrite);
                            RecordFileHandled(srcFile);
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandlerUtility.HandleSysException(ctx, ex);
                        }
                        //记录拷贝日志
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(srcFile) && !string.IsNullOrWhiteSpace(destFile) &&
                                srcFile.Equals(destFile, StringComparison.CurrentCultureIgnoreCase))
                            {
                                //原文件与目标文件相同则不记录
                                continue;
                            }
                            // Tool palette, DWG template and print-style copies each get their own
                            // localized label. Any other type falls back to its enum name.
                            if (ft == FileType.ToolPalette)
                            {
                                //Toolpalette files
                                ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", MigResourceUtil.GetString("MDLGToolpalette"),
                                    ZwMigratorApp.GetMigApp().Operation.ToString(), srcFile, destFile),
                                    "Operation");
                                continue;
                            }
                            if (ft == FileType.DWGTemplate)
                            {
                                //DWG Templates
                                ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", MigResourceUtil.GetString("MDLGDWGTemplate"),
                                    ZwMigratorApp.GetMigApp().Operation.ToString(), srcFile, destFile),
                                    "Operation");
                                continue;
                            }
                            if (ft == FileType.PrintStyle)
                            {
                                //Print style files
                                ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", MigResourceUtil.GetString("MDLGPrintStyle"),
                                    ZwMigratorApp.GetMigApp().Operation.ToString(), srcFile, destFile),
                                    "Operation");
                                continue;
                            }

                            ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", ft.ToString(),
                                ZwMigratorApp.GetMigApp().Operation.ToString(), srcFile, destFile),
                                "Operation");
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandlerUtility.HandleSysException(ctx, ex);
                        }
                    }
                }
            }
            return true;
        }
        protected void SimpleSearchPathCopyFileHandler(ZaldeLixMigrateContext ctx, Element elm, FileType ft, string searchExt, SearchOption so, bool bOverWrite)
        {
            // The element's value is the folder to search. On success it is replaced by the
            // current-version folder from the out parameter and written to the registry. On false,
            // both the element and the registry stay as they were.
            if (ctx == null || elm == null || string.IsNullOrEmpty(searchExt))
                return;
            string toPath;
            if (SimpleSearchPathCopyFileHandler(ctx, elm.Value, ft, searchExt, so, out toPath, bOverWrite))
            {
                elm.Value = toPath;
                try
                {
                    WriteRegistry(ctx, elm);
                }
                catch (Exception ex)
                {
                    ExceptionHandlerUtility.HandleSysException(ctx, ex);
                }
            }
        }
        protected void SimpleSearchPathCopyFileHandler(ZaldeLixMigrateContext ctx, Element elm, FileType ft, string[] searchExt, SearchOption so, bool bOverWrite)
        {
            // Works like the single-extension element overload, but also records in
            // IsPrintStyleWriteRegistry whether this write was for print styles.
            if (ctx == null || elm == null)
                return;
            string toPath;
            if (SimpleSearchPathCopyFileHandler(ctx, elm.Value, ft, searchExt, so, out toPath, bOverWrite))
            {
                elm.Value = toPath;
                try
                {
                    WriteRegistry(ctx, elm);
                    // Set only after WriteRegistry returned without throwing. Any other file type
                    // resets it to false. PrintStylePathHandler reads it to decide whether to
                    // write the element again.
                    IsPrintStyleWriteRegistry = ft == FileType.PrintStyle;
                }
                catch (Exception ex)
                {
                    ExceptionHandlerUtility.HandleSysException(ctx, ex);
                }
            }
        }
        /// <summary>
        /// 把配置工具箱合并升级到当前版本
        /// </summary>
        protected bool ToolPalettesCombineMigrateHandler(ZaldeLixMigrateContext ctx, string searchPath, FileType ft, string searchExt, SearchOption so, string toPath, bool bOverWrite, bool isCustom, string initPlguinToolpalettePath = "")
        {

            // Unlike the copy helpers, searchPath and toPath are used as given, with no
            // old-to-current version mapping, and the caller supplies the target folder.
            if (ctx == null || string.IsNullOrEmpty(searchPath) || string.IsNullOrEmpty(searchExt))
                return false;
            if (!ctx.MigrationConfig.HasFlag(ft))
            {
                return false;
            }
            // A null search result counts as success with nothing to do.
            string[] files = MigrateFileUtility.SearchFileByExtName(searchPath, searchExt, so);
            if (files == null)
            {
                return true;
            }
            // The default branch merges each palette file into its target through
            // ToolPaletteFileCombineMigrate, passing initPlguinToolpalettePath along. The custom
            // branch plain-copies each file with overwrite forced to true, whatever bOverWrite
            // says.
            if (!isCustom)
            {
                foreach (string file in files)
                {
                    // An empty entry ends the whole method with false. Files after it in the list
                    // are not processed.
                    if (string.IsNullOrEmpty(file))
                        return false;

                    string srcFile = GetUnhandledFileName(file);
                    if (srcFile != null)
                    {
                        // The relative part is cut by the length of searchPath, so searchPath must
                        // be a prefix of each found file. For example, searchPath C:\P, file
                        // C:\P\s\p1.f and toPath D:\Q give D:\Q\s\p1.f.
                        string destFile = toPath + srcFile.Substring(searchPath.Length);
                        //工具箱的地址配置是自定义的路径
                        try
                        {
                            MigrateFileUtility.ToolPaletteFileCombineMigrate(ctx, srcFile, destFile, bOverWrite, initPlguinToolpalettePath);
                            RecordFileHandled(srcFile);
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandlerUtility.HandleSysException(ctx, ex);
                        }
                    }
                }
            }
            else
            {
                foreach (string file in files)
                {
                    if (string.IsNullOrEmpty(file))
                        return false;
                    // srcItem rebuilds the same path as file from searchPath and the relative
                    // part. Only an existing source is copied, but a log line is written either
                    // way. This branch does not call GetUnhandledFileName or RecordFileHandled.
                    string relativePath = file.Substring(searchPath.Length);
                    string toPathItem = toPath + relativePath;//目标文件
                    string srcItem = searchPath + relativePath;//旧文件
                    try
                    {
                        if (File.Exists(srcItem))
                        {
                            MigrateFileUtility.CopyFile(srcItem, toPathItem, true);
                        }
                        //写入迁移日志
                        ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", MigResourceUtil.GetString("MDLGToolpalette"),
                                ZwMigratorApp.GetMigApp().Operation.ToString(), srcItem, toPathItem),
                                "Operation");
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandlerUtility.HandleSysException(ctx, ex);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// 拷贝用户自定义的文件SPELL
        /// </summary>
        private void DCTCUSTSpellPathHandler(ZaldeLixMigrateContext ctx)
        {
            if (ctx == null)
                return;
            // Source and destination are the Support\Spell folders under the old and current
            // install paths for the current language. The old version comes from the migrator app,
            // the new one from the context.
            ZaldeLixVer oldVer = ZwMigratorApp.GetMigApp().FromVersion;
            ZaldeLixVer newVer = ctx.CurrentVersion;
            string fromPath = ctx.ZaldeLixProductInstallPath(oldVer, ctx.CurrentLanguage, false) + "\\Support\\Spell";
            string destPath = ctx.ZaldeLixProductInstallPath(newVer, ctx.CurrentLanguage, false) + "\\Support\\Spell";
            // Copies every file matching sDicExts, subfolders included, with overwrite on. Because
            // this exact sDicExts array is passed, SearchAndCopyFiles logs these copies under the
            // custom-dictionary label.
            SearchAndCopyFiles(ctx, fromPath, destPath, sDicExts, SearchOption.AllDirectories, true);
        }
        private void CustomDCTCUSTPathHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (ctx == null || elm == null)
                return;
            if (!ctx.MigrationConfig.HasFlag(FileType.CustomDictionary))
                return;
            if (string.IsNullOrWhiteSpace(elm.Value))
            {
                return;
            }
            //字典文件
            string[] strDicts = elm.Value.Trim(';').Split(';');
            string[] dstDicts = new string[strDicts.Length];
            // The first pass resolves each entry to its full old path and its current-version path
            // at the same index, keeping the two arrays aligned for the copy pass.
            for (int i = 0; i < strDicts.Length; i++)
            {
                if (string.IsNullOrEmpty(strDicts[i]))
                    continue;
                strDicts[i] = MigrateFileUtility.GetMigrateFileFullPath(ctx, strDicts[i], FromVersion);
                dstDicts[i] = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(ctx, strDicts[i], FromVersion, CurrentVersion);
            }
            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("MigratingFiles"), MigResourceUtil.GetString("MDLGCustomDictionary")));
            //与用户习惯保持一致，对拷贝的目标的为空或者与旧版相同的则不记录日志
            string strPath = null;
            StringBuilder strResults = new StringBuilder();
            // The second pass drops pairs missing either path from the new value. Every other pair
            // is appended to the value before its copy is attempted, so a failed copy still leaves
            // the target in the list.
            for (int i = 0; i < strDicts.Length; i++)
            {
                try
                {
                    if (string.IsNullOrEmpty(strDicts[i]) || string.IsNullOrEmpty(dstDicts[i]))
                    {
                        continue;
                    }
                    string srcFile = strDicts[i];
                    string destFile = dstDicts[i];
                    strResults.Append(dstDicts[i] + ";");
                    // The copy and its record run only when GetUnhandledFileName returns a name.
                    // The log line below is still written when the copy was skipped, unless source
                    // and destination are the same path.
                    string actualSrcFile = GetUnhandledFileName(srcFile);
                    if (actualSrcFile != null)
                    {
                        MigrateFileUtility.SimpleFileCopyMigrate(strDicts[i], dstDicts[i], true);
                        RecordFileHandled(strDicts[i]);
                    }
                    if (!string.IsNullOrWhiteSpace(srcFile) && !string.IsNullOrWhiteSpace(destFile) &&
                      srcFile.Equals(destFile, StringComparison.CurrentCultureIgnoreCase))
                    {
                        //原文件与目标文件相同则不记录
                        continue;
                    }
                    ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", MigResourceUtil.GetString("MDLGCustomDictionary"),
                        ZwMigratorApp.GetMigApp().Operation.ToString(), srcFile, destFile),
                        "Operation");
                }
                catch (Exception ex)
                {
                    ExceptionHandlerUtility.HandleSysException(ctx, ex);
                }
            }
            // The joined list loses its final separator; for example C:\New\a.cus;C:\New\b.cus;
            // becomes C:\New\a.cus;C:\New\b.cus. This becomes the element value that is written.
            // If every entry was dropped, the value is empty.
            strPath = strResults.ToString();
            strPath = strPath.Trim(';');
            elm.Value = strPath;
            try
            {
                WriteRegistry(ctx, elm);
            }
            catch (Exception ex)
            {
                ExceptionHandlerUtility.HandleSysException(ctx, ex);
            }
        }
        /// <summary>
        /// 一些指定路径存储的模块的迁移公共方法
        /// </summary>
        protected void SpecifiedPathMoudleCommonHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath, string[] searchExt, FileType ft, SearchOption so)
        {
            // registryValue starts as the default location for this element name. Its placeholders
            // are then replaced through envhelper, which is built from the old version's folders,
            // giving the old default folder as a concrete path.
            string registryValue = ZwMigratorXML.AcquireMoudelDefaultLocationFromElmName(elm.Name);

            //先属性替换
            ZwWinBase.ZwEnvironmentVarHandle envhelper = new ZwWinBase.ZwEnvironmentVarHandle(MigrateFileUtility.GetZwEnvironmentVariablesFolders(ctx,
                ZwMigratorApp.GetMigApp().FromVersion, ctx.CurrentLanguage));
            registryValue = envhelper.Replace(registryValue);

            // Without UserProfiles, the stored value is discarded and the default folder is
            // searched, copied and written instead.
            if (!ctx.MigrationConfig.HasFlag(FileType.UserProfiles))
            {
                elm.Value = registryValue;
                SimpleSearchPathCopyFileHandler(ctx, elm, ft, searchExt, so, true);
            }
            else
            {
                // With UserProfiles, the user's own value is kept. Files are copied only when that
                // value contains the default folder, compared case-insensitively.
                if (elm.Value.IndexOf(registryValue, StringComparison.CurrentCultureIgnoreCase) != -1)
                    SimpleSearchPathCopyFileHandler(ctx, elm, ft, searchExt, so, true);
                // Runs on the value as it stands after any copy above. An empty value, or a bare
                // file name with no directory part, is not written.
                if (!string.IsNullOrEmpty(elm.Value) && !string.IsNullOrEmpty(Path.GetDirectoryName(elm.Value)))
                    SimpleWriteRegistryHandler(ctx, elm, xPath);
            }
        }
        /// <summary>
        /// 自定义词典文件单独处理
        /// </summary>
        protected void DCTCUSTPathHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (ctx == null || elm == null)
                return;
            if (!ctx.MigrationConfig.HasFlag(FileType.CustomDictionary))
                return;
            // An empty value or a bare file name is replaced by sample.cus in the element's
            // default folder, resolved with ReplaceRoamalerRootFolder for the old version. This
            // gives the steps below a path with a folder.
            if (string.IsNullOrEmpty(elm.Value) || string.IsNullOrEmpty(Path.GetDirectoryName(elm.Value)))
            {
                //字典文件是用户文件，要拷贝一次
                string strPath = ZwMigratorXML.AcquireMoudelDefaultLocationFromElmName(elm.Name);
                strPath = MigrateFileUtility.ReplaceRoamalerRootFolder(ctx, strPath, ZwMigratorApp.GetMigApp().FromVersion);
                strPath += "\\sample.cus";
                elm.Value = strPath;
            }
            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("MigratingFiles"), MigResourceUtil.GetString("MDLGCustomDictionary")));
            // Spell files are copied before the dictionary itself, on every call that passes the
            // flag check.
            DCTCUSTSpellPathHandler(ctx);
            elm.Value = MigrateFileUtility.GetMigrateFileFullPath(ctx, elm.Value, FromVersion);
            // toPath is the current-version location for the dictionary. Without one, the method
            // ends before the dictionary copy, but the spell folder has already been copied.
            string toPath = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(ctx, elm.Value, FromVersion, CurrentVersion);
            if (string.IsNullOrEmpty(toPath))
                return;
            try
            {
                // The name returned for toPath is used both as the copy target and as the value
                // written back. When it is null, the copy and its record are skipped, while the
                // log line and the registry write below still run.
                string actualSrcFile = GetUnhandledFileName(toPath);
                if (actualSrcFile != null)
                {
                    MigrateFileUtility.SimpleFileCopyMigrate(elm.Value, actualSrcFile, true);
                    RecordFileHandled(actualSrcFile);
                }
                //记录日志
                try
                {
                    ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", MigResourceUtil.GetString("MDLGCustomDictionary"),
                        ZwMigratorApp.GetMigApp().Operation.ToString(), elm.Value, actualSrcFile),
                        "Operation");
                }
                catch (Exception ex)
                {
                    ExceptionHandlerUtility.HandleSysException(ctx, ex);
                }

                elm.Value = actualSrcFile;
                WriteRegistry(ctx, elm);
            }
            catch (Exception ex)
            {
                ExceptionHandlerUtility.HandleSysException(ctx, ex);
            }
        }
        /// <summary>
        /// 一些指定路径存储的模块的迁移公共方法
        /// </summary>
        protected void SpecifiedPathMoudleCommonHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath, string searchExt, FileType ft, SearchOption so)
        {
            // Single-pattern counterpart of the array overload above. The branches are the same,
            // but it calls the single-extension copy helpers.
            string registryValue = ZwMigratorXML.AcquireMoudelDefaultLocationFromElmName(elm.Name);

            //先属性替换
            ZwWinBase.ZwEnvironmentVarHandle envhelper = new ZwWinBase.ZwEnvironmentVarHandle(MigrateFileUtility.GetZwEnvironmentVariablesFolders(ctx,
                ZwMigratorApp.GetMigApp().FromVersion, ctx.CurrentLanguage));
            registryValue = envhelper.Replace(registryValue);

            if (!ctx.MigrationConfig.HasFlag(FileType.UserProfiles))
            {
                //默认配置
                elm.Value = registryValue;
                SimpleSearchPathCopyFileHandler(ctx, elm, ft, searchExt, so, true);
            }
            else
            {
                if (elm.Value.IndexOf(registryValue, StringComparison.CurrentCultureIgnoreCase) != -1)
                    SimpleSearchPathCopyFileHandler(ctx, elm, ft, searchExt, so, true);
                if (!string.IsNullOrEmpty(elm.Value) && !string.IsNullOrEmpty(Path.GetDirectoryName(elm.Value)))
                    SimpleWriteRegistryHandler(ctx, elm, xPath);
            }
        }
        /// <summary>
        /// PlotConfigurations功能里的Driver Search Path下的*.pc5文件拷贝并升级到当前版本
        /// </summary>
        protected void PlotConfigPathHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {

            // Copies only the top-level *.pc5 files. It then passes elm.Value, now holding the
            // value left by SpecifiedPathMoudleCommonHandler, to
            // PlotConfigUpgradeHandler.ConvertPlotConfigFilesToCurrentVersion.
            if (!ctx.MigrationConfig.HasFlag(FileType.PlotConfig))
                return;
            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("MigratingFiles"), MigResourceUtil.GetString("MDLGPlotSetting")));
            SpecifiedPathMoudleCommonHandler(ctx, elm, xPath, "*.pc5", FileType.PlotConfig, SearchOption.TopDirectoryOnly);
            PlotConfigUpgradeHandler.ConvertPlotConfigFilesToCurrentVersion(ctx, elm.Value);
        }
        /// <summary>
        /// pmp文件拷贝
        /// </summary>
        protected void PMPPathHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            // Top-level *.pmp files only. Unlike the plot-config handler, it sends no progress
            // message.
            if (!ctx.MigrationConfig.HasFlag(FileType.Pmp))
                return;
            SpecifiedPathMoudleCommonHandler(ctx, elm, xPath, "*.pmp", FileType.Pmp, SearchOption.TopDirectoryOnly);
        }
        /// <summary>
        /// 打印样式路径处理
        /// </summary>
        protected void PrintStylePathHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (!ctx.MigrationConfig.HasFlag(FileType.PrintStyle))
                return;
            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("MigratingFiles"), MigResourceUtil.GetString("MDLGPrintStyle")));
            // The default folder is resolved here with ReplaceRoamalerRootFolder, not with the
            // placeholder helper that SpecifiedPathMoudleCommonHandler uses.
            string registryValue = ZwMigratorXML.AcquireMoudelDefaultLocationFromElmName(elm.Name);
            registryValue = MigrateFileUtility.ReplaceRoamalerRootFolder(ctx, registryValue, ZwMigratorApp.GetMigApp().FromVersion);

            if (!ctx.MigrationConfig.HasFlag(FileType.UserProfiles))
            {
                //默认配置
                elm.Value = registryValue;
                SimpleSearchPathCopyFileHandler(ctx, elm, FileType.PrintStyle, sPrintStyleSearchExts, SearchOption.TopDirectoryOnly, true);
            }
            else
            {
                // Reset first so that a true value left by an earlier element cannot suppress the
                // write below. The array copy overload sets it to true only after writing the
                // print-style folder itself.
                IsPrintStyleWriteRegistry = false;
                if (elm.Value.IndexOf(registryValue, StringComparison.CurrentCultureIgnoreCase) != -1)
                    SimpleSearchPathCopyFileHandler(ctx, elm, FileType.PrintStyle, sPrintStyleSearchExts, SearchOption.TopDirectoryOnly, true);

                // Skips the second write when the copy already wrote the mapped folder, so this
                // element is written to the registry only once.
                if (!string.IsNullOrEmpty(elm.Value) && !string.IsNullOrEmpty(Path.GetDirectoryName(elm.Value)) && !IsPrintStyleWriteRegistry)
                    SimpleWriteRegistryHandler(ctx, elm, xPath);
            }
        }
        /// <summary>
        /// 配置目录的拷贝操作
        /// </summary>
        protected void ProfileStoragePathHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (!ctx.MigrationConfig.HasFlag(FileType.ProfileStorage))
                return;
            ProgressSvc.Notify("");
            // One utility call copies the directly named path with overwrite on and writes the
            // result under the current profile registry entry. The progress message sent before it
            // is empty.
            MigrateFileUtility.SimpleDirectPathCopyFileAndWriteRegistry(ctx, FromVersion, CurrentVersion, elm, FileType.ProfileStorage,
                true, ctx.ZaldeLixProductProfileRegistryEntry(ctx.CurrentVersion, ctx.CurrentLanguage));
        }


        protected void TemplatePathHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (!ctx.MigrationConfig.HasFlag(FileType.DWGTemplate))
                return;
            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("MigratingFiles"), MigResourceUtil.GetString("MDLGDWGTemplate")));
            // Templates are searched recursively, so the array copy overload recreates their
            // subfolders under the target folder.
            SpecifiedPathMoudleCommonHandler(ctx, elm, xPath, sTemplateSearchExts, FileType.DWGTemplate, SearchOption.AllDirectories);
        }
        /// <summary>
        /// 根据文件类型复制目录下文件到另一目录
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="fromPath"></param>
        /// <param name="toPath"></param>
        /// <param name="fileType"></param>
        /// <param name="so"></param>
        /// <param name="bOverWrite"></param>
        protected void SearchAndCopyFiles(ZaldeLixMigrateContext ctx, string fromPath, string toPath, string[] fileType, SearchOption so, bool bOverWrite)
        {
            // Paths are used as given, with no version mapping and no MigrationConfig check.
            // Callers such as SearchPathPathHandler check the flags before calling.
            if (string.IsNullOrEmpty(fromPath) || string.IsNullOrEmpty(toPath) || fileType == null)
                return;
            foreach (string oneType in fileType)
            {
                if (string.IsNullOrEmpty(oneType))
                {
                    continue;
                }

                string[] files = MigrateFileUtility.SearchFileByExtName(fromPath, oneType, so);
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
                    string srcFile = GetUnhandledFileName(file);
                    if (srcFile != null)
                    {
                        // destFile starts as toPath\name and is rebuilt inside the try with the
                        // subfolder below fromPath. The plain form is used when strChild is blank.
                        // For example, fromPath D:\Old\F and file D:\Old\F\x.f give a blank
                        // strChild and the target D:\New\F\x.f.
                        string fileName = Path.GetFileName(srcFile);
                        string destFile = toPath + @"\" + fileName;
                        try
                        {
                            string strChild = Path.GetDirectoryName(srcFile).Substring(fromPath.TrimEnd('\\').Length).Trim('\\');
                            destFile = toPath.TrimEnd('\\') + @"\" + strChild + @"\" + fileName;
                            if (string.IsNullOrWhiteSpace(strChild))
                            {
                                destFile = toPath.TrimEnd('\\') + @"\" + fileName;
                            }
                            MigrateFileUtility.SimpleFileCopyMigrate(srcFile, destFile, bOverWrite);
                            RecordFileHandled(srcFile);
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandlerUtility.HandleSysException(ctx, ex);
                        }
                        //记录拷贝日志
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(srcFile) && !string.IsNullOrWhiteSpace(destFile) &&
                                file.Equals(destFile, StringComparison.CurrentCultureIgnoreCase))
                            {
                                //原文件与目标文件相同则不记录
                                continue;
                            }
                            // The label is chosen by comparing the array reference with the shared
                            // static arrays, not their contents. An equal array built elsewhere is
                            // logged as Unkown.
                            if (fileType == sFontShapeSearchExts)
                            {
                                //FontMapping and AlternateFonts
                                ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", MigResourceUtil.GetString("MDLGFontAndShapes"),
                                    ZwMigratorApp.GetMigApp().Operation.ToString(), srcFile, destFile),
                                    "Operation");
                                continue;
                            }
                            if (fileType == sMLinetypeSearchExts)
                            {
                                //Mline style files
                                ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", MigResourceUtil.GetString("MDLGMlinestyle"),
                                    ZwMigratorApp.GetMigApp().Operation.ToString(), srcFile, destFile),
                                    "Operation");
                                continue;
                            }
                            if (fileType == sIniTypeSetExts)
                            {
                                //IniSet files
                                ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", MigResourceUtil.GetString("MDLGIniTypeSet"),
                                    ZwMigratorApp.GetMigApp().Operation.ToString(), srcFile, destFile),
                                    "Operation");
                                continue;
                            }
                            if (fileType == sDicExts)
                            {
                                //Custom Dictionary
                                ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", MigResourceUtil.GetString("MDLGCustomDictionary"),
                                    ZwMigratorApp.GetMigApp().Operation.ToString(), srcFile, destFile),
                                    "Operation");
                                continue;
                            }
                            if (fileType == sSystemColorSearchExts)
                            {
                                //SetSystemColor
                                ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", FileType.SystemColor.ToString(),
                                    ZwMigratorApp.GetMigApp().Operation.ToString(), srcFile, destFile),
                                    "Operation");
                                continue;
                            }
                            ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", FileType.Unkown.ToString(),
                                    ZwMigratorApp.GetMigApp().Operation.ToString(), srcFile, destFile),
                                    "Operation");
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandlerUtility.HandleSysException(ctx, ex);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 简单的合并升级操作
        /// </summary>
        protected void SimpleCombineMigrateToNewVersion(ZaldeLixMigrateContext ctx, string fromPath, string toPath, string[] fileType, SearchOption so, bool bOverWrite)
        {
            // Same search loop as SearchAndCopyFiles, but each file goes through
            // SimpleCombineMigrate instead of a plain copy. The target is always toPath\name with
            // no subfolder kept, so a recursive search would put every file in one folder.
            if (string.IsNullOrEmpty(fromPath) || string.IsNullOrEmpty(toPath) || fileType == null)
                return;

            foreach (string oneType in fileType)
            {
                if (string.IsNullOrEmpty(oneType))
                {
                    continue;
                }

                string[] files = MigrateFileUtility.SearchFileByExtName(fromPath, oneType, so);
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
                    string srcFile = GetUnhandledFileName(file);
                    if (srcFile != null)
                    {
                        // The raw search result file is used for the name, the merge and the
                        // handled record. srcFile only decides whether the step runs and feeds the
                        // log line.
                        string fileName = Path.GetFileName(file);
                        string destFile = toPath + @"\" + fileName;
                        try
                        {
                            MigrateFileUtility.SimpleCombineMigrate(ctx, file, destFile, bOverWrite);
                            RecordFileHandled(file);
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandlerUtility.HandleSysException(ctx, ex);
                        }
                        //记录拷贝日志
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(srcFile) && !string.IsNullOrWhiteSpace(destFile) &&
                                srcFile.Equals(destFile, StringComparison.CurrentCultureIgnoreCase))
                            {
                                //原文件与目标文件相同则不记录
                                continue;
                            }
                            // Linetype and hatch-pattern merges get their own labels, again
                            // matched by array reference. Anything else is logged as Unkown.
                            if (fileType == sLinetypeSearchExts)
                            {
                                //Linetype files
                                ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", MigResourceUtil.GetString("MDLGLinetype"),
                                    ZwMigratorApp.GetMigApp().Operation.ToString(), srcFile, destFile),
                                    "Operation");
                                continue;
                            }
                            if (fileType == sPatternSearchExts)
                            {
                                //HatchPatterns
                                ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", MigResourceUtil.GetString("MDLGHatchPatterns"),
                                    ZwMigratorApp.GetMigApp().Operation.ToString(), srcFile, destFile),
                                    "Operation");
                                continue;
                            }

                            ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", FileType.Unkown.ToString(),
                                    ZwMigratorApp.GetMigApp().Operation.ToString(), srcFile, destFile),
                                    "Operation");
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandlerUtility.HandleSysException(ctx, ex);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 检索路径处理
        /// </summary>
        protected void SearchPathPathHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (ctx == null || elm == null || string.IsNullOrEmpty(elm.Value))
                return;
            ProgressSvc.Notify(MigResourceUtil.GetString("MigratingSeachPathFiles"));
            //检索路径的一些配置是用分号隔开的多个路径
            string[] srcDirs = elm.Value.Split(';');
            string[] dstDirs = new string[srcDirs.Length];
            // Resolves each folder to its full old path and its current-version path at the same
            // index, for use in the second pass.
            for (int i = 0; i < srcDirs.Length; i++)
            {
                if (string.IsNullOrEmpty(srcDirs[i]))
                    continue;
                srcDirs[i] = MigrateFileUtility.GetMigrateFileFullPath(ctx, srcDirs[i], FromVersion);
                dstDirs[i] = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(ctx, srcDirs[i], FromVersion, CurrentVersion);
            }
            //与用户习惯保持一致，对拷贝的目标的为空或者与旧版相同的则不记录日志
            string strPath = null;
            StringBuilder strResults = new StringBuilder();
            for (int i = 0; i < srcDirs.Length; i++)
            {
                // Folders without a current-version counterpart are dropped from the rewritten
                // list, and nothing is copied from them.
                if (string.IsNullOrEmpty(srcDirs[i]) || string.IsNullOrEmpty(dstDirs[i]))
                {
                    continue;
                }
                // Each file group is migrated only when its flag is set. Font/shape, mline, ini
                // and system-color files are copied, while hatch patterns and linetypes go through
                // SimpleCombineMigrateToNewVersion. All of them come from the top level of the
                // folder only.
                strResults.Append(dstDirs[i] + ";");            //保存目标路径
                //FontMapping and AlternateFonts
                if (ctx.MigrationConfig.HasFlag(FileType.FontAndShape))
                    SearchAndCopyFiles(ctx, srcDirs[i], dstDirs[i], sFontShapeSearchExts, SearchOption.TopDirectoryOnly, true);
                //HatchPatterns
                if (ctx.MigrationConfig.HasFlag(FileType.PatternType))
                    SimpleCombineMigrateToNewVersion(ctx, srcDirs[i], dstDirs[i], sPatternSearchExts, SearchOption.TopDirectoryOnly, true);
                //Linetype files
                if (ctx.MigrationConfig.HasFlag(FileType.Linetype))
                    SimpleCombineMigrateToNewVersion(ctx, srcDirs[i], dstDirs[i], sLinetypeSearchExts, SearchOption.TopDirectoryOnly, true);
                //Mline style files
                if (ctx.MigrationConfig.HasFlag(FileType.MlineStyle))
                    SearchAndCopyFiles(ctx, srcDirs[i], dstDirs[i], sMLinetypeSearchExts, SearchOption.TopDirectoryOnly, true);
                //IniSet files
                if (ctx.MigrationConfig.HasFlag(FileType.IniTypeSet))
                    SearchAndCopyFiles(ctx, srcDirs[i], dstDirs[i], sIniTypeSetExts, SearchOption.TopDirectoryOnly, true);
                //Setsystemcolor
                if (ctx.MigrationConfig.HasFlag(FileType.SystemColor))
                    SearchAndCopyFiles(ctx, srcDirs[i], dstDirs[i], sSystemColorSearchExts, SearchOption.TopDirectoryOnly, true);
            }
            // The rebuilt list replaces the value even when no file flag was set, so the registry
            // still gets the remapped search path.
            strPath = strResults.ToString();
            strPath = strPath.Trim(';');
            elm.Value = strPath;
            try
            {
                WriteRegistry(ctx, elm);
            }
            catch (Exception ex)
            {
                ExceptionHandlerUtility.HandleSysException(ctx, ex);
            }
        }
        /// <summary>
        /// 字体映射文件zwcad.fmp
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="elm"></param>
        /// <param name="xPath"></param>
        protected void FontMapPathHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (!ctx.MigrationConfig.HasFlag(FileType.FontReplaceMapping))
                return;
            // An empty value or a bare file name defaults to the font-mapping file in the
            // element's default folder, resolved for the old version.
            if (string.IsNullOrEmpty(elm.Value) || string.IsNullOrEmpty(Path.GetDirectoryName(elm.Value)))
            {
                //字符映射的路径是用户目录下的文件
                string strPath = ZwMigratorXML.AcquireMoudelDefaultLocationFromElmName(elm.Name);
                strPath = MigrateFileUtility.ReplaceRoamalerRootFolder(ctx, strPath, ZwMigratorApp.GetMigApp().FromVersion);
                strPath += "\\zwcad.fmp";
                elm.Value = strPath;
            }
            string attrPath = elm.Value;
            string directoryName = Path.GetDirectoryName(attrPath);
            //对于安装目录下的文件处理
            if (string.IsNullOrEmpty(directoryName))
            {
                string externalPath = ctx.ZaldeLixConfigFilesRoot(FromVersion, ctx.CurrentLanguage, true);
                if (!string.IsNullOrEmpty(externalPath))
                {
                    attrPath = externalPath + @"Support\" + attrPath;
                }
            }
            elm.Value = attrPath;
            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("MigratingFiles"), MigResourceUtil.GetString("MDLGFontReplaceMapping")));
            // One utility call copies the file with overwrite on and writes the new path under the
            // current profile registry entry.
            MigrateFileUtility.SimpleDirectPathCopyFileAndWriteRegistry(ctx, FromVersion, CurrentVersion, elm, FileType.FontReplaceMapping,
                true, ctx.ZaldeLixProductProfileRegistryEntry(ctx.CurrentVersion, ctx.CurrentLanguage));
        }
        /// <summary>
        /// 打印戳文件拷贝
        /// </summary>
        protected void PlogStampPathHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (!ctx.MigrationConfig.HasFlag(FileType.PlotStamp))
                return;
            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("MigratingFiles"), MigResourceUtil.GetString("MDLGPlotStamp")));
            // Copies the directly named plot-stamp path and writes it to the registry in one
            // utility call, with overwrite on.
            MigrateFileUtility.SimpleDirectPathCopyFileAndWriteRegistry(ctx, FromVersion, CurrentVersion, elm, FileType.PlotStamp,
                true, ctx.ZaldeLixProductProfileRegistryEntry(ctx.CurrentVersion, ctx.CurrentLanguage));
        }

        /// <summary>
        /// 忽略一些manifest文件中的一些节点
        /// </summary>
        protected void IgnorePathHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {

        }
        /// <summary>
        /// Binds each manifest path field to its handler. Several path settings only need their
        /// value remapped and written, so they share SimpleWriteRegistryHandler. The ignored paths
        /// are bound to IgnorePathHandler, whose body is empty. The menu-load and startup entries
        /// are registered through AddElmBeginHandler instead.
        /// </summary>
        public override void InitializeHandlers()
        {
            AddElmLineHandler(m_TemplatePath, TemplatePathHandler);
            AddElmLineHandler(m_SearchPathPath, SearchPathPathHandler);
            AddElmLineHandler(m_FontMapPath, FontMapPathHandler);
            AddElmLineHandler(m_PlogStampPath, PlogStampPathHandler);
            AddElmLineHandler(m_DCTCUSTPath, DCTCUSTPathHandler);
            AddElmLineHandler(m_PlotConfigPath, PlotConfigPathHandler);
            AddElmLineHandler(m_PMPPath, PMPPathHandler);
            AddElmLineHandler(m_PrintStylePath, PrintStylePathHandler);
            AddElmLineHandler(m_ProfileStoragePath, SimpleWriteRegistryHandler);
            AddElmLineHandler(m_ColorBookPath, SimpleWriteRegistryHandler);
            AddElmLineHandler(m_LogFilePath, SimpleWriteRegistryHandler);
            AddElmLineHandler(m_AutoSavePath, SimpleWriteRegistryHandler);
            AddElmLineHandler(m_XrefPath, SimpleWriteRegistryHandler);
            AddElmLineHandler(m_ZwCADLogFilePath, SimpleWriteRegistryHandler);
            AddElmLineHandler(m_PlotLogPath, SimpleWriteRegistryHandler);
            AddElmLineHandler(m_PlotToFilePath, SimpleWriteRegistryHandler);
            AddElmLineHandler(m_CustomCusFilePath, CustomDCTCUSTPathHandler);

            // One delegate instance is created and reused for all ignored paths.
            MigrateManifastReader.ManifastItemHandler ignorePathHandler = IgnorePathHandler;
            AddElmLineHandler(m_HelpPath, ignorePathHandler);
            AddElmLineHandler(m_ApploadHistoryPath, ignorePathHandler);
            AddElmLineHandler(m_PlotSpoolerPath, ignorePathHandler);
            AddElmLineHandler(m_TempPrefixPath, ignorePathHandler);
            AddElmLineHandler(m_AppLoadMainDlgPath, ignorePathHandler);
            AddElmLineHandler(m_MlnStyleInitPath, ignorePathHandler);
            AddElmLineHandler(m_DwgFileDlgInitPath, ignorePathHandler);
            AddElmLineHandler(m_SelectFileInitPath, ignorePathHandler);
            AddElmLineHandler(m_LoadFileDlgInitPath, ignorePathHandler);
            AddElmLineHandler(m_RibbonUIFilePath, ignorePathHandler);
            AddElmLineHandler(m_ImageCacheSearchPath, ignorePathHandler);
            AddElmLineHandler(m_ImageCachePath, ignorePathHandler);
            AddElmLineHandler(m_MenuFilePath, ignorePathHandler);
            AddElmLineHandler(m_RegisteredToolsPath, ignorePathHandler);

            //加载自定义功能菜单工具等
            AddElmBeginHandler(m_MenuLoadPath, ignorePathHandler);
            AddElmBeginHandler(m_StartupPath, ignorePathHandler);
        }
        public override ZaldeLixVer CurrentVersion
        {
            // Both versions are read from the migrator app on every access, not from the
            // handlerVer or ctx given to the constructor.
            get { return ZwMigratorApp.GetMigApp().CurrentVersion; }


        }
        public override ZaldeLixVer FromVersion
        {
            get { return ZwMigratorApp.GetMigApp().FromVersion; }
        }
        protected override string GetUnhandledFileName(string file)
        {
            try
            {
                // Any exception from the base lookup is reported and turned into null, which each
                // caller in this class treats as "skip this file".
                return base.GetUnhandledFileName(file);
            }
            catch (Exception ex)
            {
                ExceptionHandlerUtility.HandleSysException(m_migctx, ex);
            }
            return null;
        }
        protected override void RecordFileHandled(string file)
        {
            try
            {
                // Failures are reported through m_migctx rather than the ctx the handlers receive.
                // They are swallowed here, so a successful copy is not followed by the caller's
                // copy-failure catch.
                base.RecordFileHandled(file);
            }
            catch (Exception ex)
            {
                ExceptionHandlerUtility.HandleSysException(m_migctx, ex);
            }
        }
    }
}
