/*
 * Migrates four extra files (the command alias file zwcad.pgp, MouseGesture.xml, style.zus and the
 * XrefDisplay file) from an older product version to the path that matches it in the current
 * version. The base class takes the context, source version and progress service in its
 * constructor, and copies the target version and language out of the context there. Each protected
 * Migrate*Files method follows the same steps: build the source path, map it with
 * GetCorrespondingFilePathOfCurrentVer, post a progress message, then call the public
 * MigrateToNew* method inside a try. Exceptions from that call go to ExceptionHandlerUtility,
 * which writes them to the context's LogMedia. The command alias file is merged line by line when
 * the target already exists; the other three are copied or handed to FixItemHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using ZwBase;
using WelroVex.Domian;

namespace WelroVex
{
    /// <summary>
    /// Subclasses supply Migrate, which picks which of the protected per-file steps to run and in
    /// what order.
    /// </summary>
    public abstract class AdditionalFilesMigraterBase:IAdditionalFilesMigrater
    {
        public abstract void Migrate();
        /// <summary>
        /// migrate context
        /// </summary>
        private ZaldeLixMigrateContext m_migrateContext = null;
        /// <summary>
        /// The version whose support folder the files are read from.
        /// </summary>
        private ZaldeLixVer m_fromVersion = ZaldeLixVer.Unkown;
        /// <summary>
        /// Filled from the context at construction, so it is the version the files are moved into.
        /// </summary>
        private ZaldeLixVer m_toVersion = ZaldeLixVer.Unkown;
        private AppLanguage m_language = AppLanguage.unknow;
        /// <summary>
        /// Null when the two-argument subclass constructor is used. The Migrate*Files steps call
        /// Notify on it, so they need a real service.
        /// </summary>
        private ProgressService m_prService = null;

        protected AdditionalFilesMigraterBase(ZaldeLixVer fromVer, ZaldeLixMigrateContext ctx, ProgressService prService)
        {
            m_migrateContext = ctx;
            m_fromVersion = fromVer;
            // ctx is dereferenced here, so the constructor needs a non-null context.
            // CurrentVersion and CurrentLanguage are read once, so later changes on the context do
            // not reach this object.
            m_toVersion = ctx.CurrentVersion;
            m_language = ctx.CurrentLanguage;
            m_prService = prService;
        }
        /// <summary>
        /// is used to get FromVersion
        /// </summary>
        public virtual ZaldeLixVer FromVersion
        {
            get { return m_fromVersion; }
        }
        /// <summary>
        /// is used to get toVersion
        /// </summary>
        public virtual ZaldeLixVer ToVersion
        {
            get { return m_toVersion; }
        }
        public AppLanguage CurrentLanguage
        {
            get { return m_language; }
        }
        public ZaldeLixMigrateContext MigrateContext
        {
            get { return m_migrateContext; }
        }

        /// <summary>
        /// migrate command alias file 
        /// </summary>
        protected virtual void MigrateCommandAliasFiles()
        {
            // Only the command alias step checks MigrationConfig. The other three steps run
            // whatever flags are set.
            if (!m_migrateContext.MigrationConfig.HasFlag(FileType.CmdAlias))
                return;
            string path = this.m_migrateContext.SupportPath(
                this.FromVersion,
                this.CurrentLanguage,
                false) + @"\zwcad.pgp";
            if (String.IsNullOrEmpty(path))
                return;
            // Maps the old-version path to the file at the same place under the current version,
            // which is where the merge writes.
            string destPath = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(
                m_migrateContext, path, this.FromVersion, this.ToVersion);
            // This call sits outside the try, so a null progress service would throw past the
            // error handling.
            m_prService.Notify(String.Format(
                MigResourceUtil.GetString("MigratingFiles"),
                MigResourceUtil.GetString("MDLGCommandAlias")));
            try
            {
                // migrate command alias file
                MigrateToNewCommandAliasFile(m_migrateContext, path, destPath, true);
            }
            catch (Exception e)
            {
                ExceptionHandlerUtility.HandleSysException(m_migrateContext, e);
            }
        }
        /// <summary>
        /// merge the two files
        /// </summary>
        public void MigrateToNewCommandAliasFile(ZaldeLixMigrateContext ctx, string oldPath, string destPath, bool bOverWrite, bool Islog = true)
        {
            // There are three cases. A missing source is logged as an error and nothing else
            // happens. A missing target gets a plain copy of the source. When both files exist,
            // the lines the target lacks are appended to it.
            if (!File.Exists(oldPath))
            {
                ctx.LogMedia.RecordError(string.Format("the file {0} is not exist", oldPath));
                return;
            }
            else if (!File.Exists(destPath))
            {
                //record the operation information
                ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}",
                    MigResourceUtil.GetString("MDLGCommandAlias"),
                    ZwMigratorApp.GetMigApp().Operation.ToString(),
                    oldPath, destPath), "Operation");
                
                // The copy branch always logs, ignoring Islog, because the log call comes before
                // it.
                MigrateFileUtility.SimpleFileCopyMigrate(oldPath, destPath, bOverWrite);
                return;
            }
            else
            {
                // Both files are read with Encoding.Default, and the merged result is written with
                // it too.
                string[] ForwardPgpContences = File.ReadAllLines(oldPath, Encoding.Default);
                string[] curPgpContences = File.ReadAllLines(destPath, Encoding.Default);
                List<string> lists = new List<String>();
                for (int i = 0; i < ForwardPgpContences.Length; i++)
                {
                    Boolean found = false;
                    // The compare key is the line after StrRemoveSpace. The original line is what
                    // gets stored, so its spacing is kept.
                    string ForwardPgpLine = MigrateFileUtility.StrRemoveSpace(ForwardPgpContences[i]);
                    //skip empty lines and comments
                    if (ForwardPgpLine.Length == 0 || ForwardPgpLine.Contains(';'))
                    {
                        continue;
                    }
                    // Checks against every target line with a case-insensitive compare. Once a
                    // match is found the loop still runs to the end, but the result does not
                    // change.
                    for (int j = 0; j < curPgpContences.Length; j++)
                    {
                        if (MigrateFileUtility.StrRemoveSpace(curPgpContences[j]).Equals(ForwardPgpLine,StringComparison.CurrentCultureIgnoreCase))
                        {
                            found = true;
                        }
                    }
                    // New lines are stored in upper case. For example, "arc, *arc" missing from
                    // the target is added as "ARC, *ARC", while "line,*line" found as "LINE,*LINE"
                    // in the target is skipped.
                    if (!found)
                        lists.Add(ForwardPgpContences[i].ToUpper());
                }
                //remove the repeated items
                for (int i = 0; i < lists.Count; i++)
                {
                    // An entry is removed when a later entry has the same key, so the last copy
                    // survives. The i-- after RemoveAt revisits the index that the next item has
                    // shifted into. Because every entry is already upper case, this case-sensitive
                    // Equals matches the earlier case-insensitive test.
                    string str = MigrateFileUtility.StrRemoveSpace(lists[i]);
                    bool bFalg = false;
                    for (int s = i + 1; s < lists.Count; s++)
                    {
                        if (MigrateFileUtility.StrRemoveSpace(lists[s]).Equals(str))
                        {
                            bFalg = true;
                            break;
                        }
                    }
                    if (bFalg)
                    {
                        lists.RemoveAt(i);
                        i--;
                    }
                }

                // The target is rewritten only if something new was found. New lines go after all
                // existing target lines, so the target keeps its own order.
                if (lists.Count != 0)
                {
                    var addLists = new string[lists.Count];
                    lists.CopyTo(addLists);
                    string[] newPgpContenes = curPgpContences.Concat(addLists).ToArray();
                    File.WriteAllLines(destPath, newPgpContenes,Encoding.Default);
                }
                // Islog affects logging only in this merge branch.
                if (Islog)
                {
                    //record the operation information
                    ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}",
                        MigResourceUtil.GetString("MDLGCommandAlias"),
                        ZwMigratorApp.GetMigApp().Operation.ToString(),
                        oldPath, destPath), "Operation");
                }
            }
        }
        /// <summary>
        /// Migrate SmartMouse file.
        /// </summary>
        protected virtual void MigrateSmartMouseFiles()
        {
            // Unlike the command alias step, this step has no MigrationConfig check.
            string path =
                this.m_migrateContext.SupportPath(
                this.FromVersion,
                this.CurrentLanguage,
                false) + @"\MouseGesture.xml";
            if (string.IsNullOrEmpty(path))
                return;
            string destPath = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(
                m_migrateContext, path, this.FromVersion, this.ToVersion);
            // Notify status text in Progress Window
            m_prService.Notify(String.Format(
                MigResourceUtil.GetString("MigratingFiles"),
                MigResourceUtil.GetString("MDLGSmartMouse")));
            try
            {
                // migrate SmartMouse file
                MigrateToNewSmartMouseFiles(m_migrateContext, path, destPath, true);
            }
            catch (Exception e)
            {
                ExceptionHandlerUtility.HandleSysException(m_migrateContext, e);
            }
        }
        /// <summary>
        /// copy the file
        /// </summary>
        public void MigrateToNewSmartMouseFiles(ZaldeLixMigrateContext ctx, string oldPath, string destPath, bool bOverWrite)
        {
            // A missing source is only logged. Otherwise the file is copied whole, with no merge.
            if (!File.Exists(oldPath))
            {
                ctx.LogMedia.RecordError(string.Format("the file {0} is not exist", oldPath));
            }
            else
            {
                //record the operation information
                ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}",
                    "SmartMouse",
                    ZwMigratorApp.GetMigApp().Operation.ToString(),
                    oldPath, destPath), "Operation");

                MigrateFileUtility.SimpleFileCopyMigrate(oldPath, destPath, bOverWrite);
            }
        }
        /// <summary>
        /// Migrate style.zus file.
        /// </summary>
        protected virtual void MigrateStyleZusFiles()
        {
            // The suffix is added before the empty-path check, so that check only guards the
            // concatenated result.
            string path = this.m_migrateContext.SupportPath(this.FromVersion, this.CurrentLanguage, false) + @"\style.zus";
            if (string.IsNullOrEmpty(path))
                return;
            string destPath = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(
                m_migrateContext, path, this.FromVersion, this.ToVersion);
            // Notify status text in Progress Window
            m_prService.Notify(String.Format(
                MigResourceUtil.GetString("MigratingFiles"),
                MigResourceUtil.GetString("MDLGCustomItem")));
            try
            {
                // migrate style.zus file
                MigrateToNewStyleZusFiles(m_migrateContext, path, destPath,true);
            }
            catch (Exception e)
            {
                ExceptionHandlerUtility.HandleSysException(m_migrateContext, e);
            }
        }
        /// <summary>
        /// Migrate style.zus file.
        /// </summary>
        public void MigrateToNewStyleZusFiles(ZaldeLixMigrateContext ctx, string srcFile, string destFile, bool Islog = true)
        {
            if (!File.Exists(srcFile))
            {
                ctx.LogMedia.RecordError(string.Format("the file {0} is not exist", srcFile));
            }
            else
            {
                // FixItemHelper does the whole source-to-target work. This method only adds the
                // existence check and the log line.
                FixItemHelper.MigrateStyleZusFile(srcFile, destFile);
                if (Islog)
                {
                    //record the operation information
                    ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}",
                        "StyleZus",
                        ZwMigratorApp.GetMigApp().Operation.ToString(),
                        srcFile, destFile), "Operation");
                }
            }
        }
        /// <summary>
        /// Migrate XrefDisplayFiles file.
        /// </summary>
        protected virtual void MigratexXrefDisplayFiles()
        {
            // The path comes from the context rather than from SupportPath plus a file name. An
            // empty result skips the step before any progress message is posted.
            string path = this.m_migrateContext.XrefDisplayName(this.FromVersion, this.CurrentLanguage);
            if (string.IsNullOrEmpty(path))
                return;
            string destPath = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(
                m_migrateContext, path, this.FromVersion, this.ToVersion);
            // Notify status text in Progress Window
            m_prService.Notify(String.Format(
                MigResourceUtil.GetString("MigratingFiles"),
                "XrefDisplay"));
            try
            {
                // migrate XrefDisplay file
                MigrateToNewXrefDisplayFiles(m_migrateContext, path, destPath, true);
            }
            catch (Exception e)
            {
                ExceptionHandlerUtility.HandleSysException(m_migrateContext, e);
            }
        }
        /// <summary>
        /// Like the SmartMouse copy: log an error if the source is missing, otherwise log the
        /// operation and copy with bOverWrite.
        /// </summary>
        public void MigrateToNewXrefDisplayFiles(ZaldeLixMigrateContext ctx, string oldPath, string destPath, bool bOverWrite)
        {
            if (!File.Exists(oldPath))
            {
                ctx.LogMedia.RecordError(string.Format("the file {0} is not exist", oldPath));
            }
            else
            {
                //record the operation information
                ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}",
                    "XrefDisplay",
                    ZwMigratorApp.GetMigApp().Operation.ToString(),
                    oldPath, destPath), "Operation");

                MigrateFileUtility.SimpleFileCopyMigrate(oldPath, destPath, bOverWrite);
            }
        }
        
    }
   
    /// <summary>
    /// Migrates the additional files (command alias, SmartMouse, style.zus, XrefDisplay).
    /// </summary>
    public class ZWCADAdditionalFilesMigrater : AdditionalFilesMigraterBase
    {
        /// <summary>
        /// Passes everything to the base, which reads the target version and language from ctx.
        /// </summary>
        public ZWCADAdditionalFilesMigrater(ZaldeLixVer fromVer, ZaldeLixMigrateContext ctx, ProgressService prService) : base(fromVer, ctx, prService){}
        /// <summary>
        /// Without a progress service: for the single-file MigrateToNew* calls, which report no progress.
        /// </summary>
        public ZWCADAdditionalFilesMigrater(ZaldeLixVer fromVer, ZaldeLixMigrateContext ctx) : this(fromVer, ctx, null){}
        /// <summary>
        /// Runs the four file steps in a fixed order. Each step catches the exceptions thrown by
        /// its MigrateToNew* call, so one failed file does not stop the later ones.
        /// </summary>
        public override void Migrate()
        {
            if (this.MigrateContext == null)
                return;
            // migrate Command ALias file
            this.MigrateCommandAliasFiles();
            this.MigrateSmartMouseFiles();
            this.MigrateStyleZusFiles();
            this.MigratexXrefDisplayFiles();
        }
    }

    /// <summary>
    /// Contains some utility methods to handle exception.
    /// </summary>
    public static class ExceptionHandlerUtility
    {
        /// <summary>
        /// Null is ignored. A ZwException reports itself through HandleZwException. Any other
        /// exception logs only its Message.
        /// </summary>
        public static void HandleSysException(ZaldeLixMigrateContext ctx, Exception ex)
        {
            if (ex == null)
                return;
            ZwException zwEx = ex as ZwException;
            if (zwEx != null)
            {
                HandleZwException(ctx, zwEx);
            }
            else
            {
                ctx.LogMedia.RecordError(ex.Message);
            }
        }

        /// <summary>
        /// Lets the ZwException write its own entry to the context's log media.
        /// </summary>
        public static void HandleZwException(ZaldeLixMigrateContext ctx, ZwException ex)
        {
            if (ex == null)
                return;
            // Then, record the log.
            ex.Notify(ctx.LogMedia);
        }
    }
}
