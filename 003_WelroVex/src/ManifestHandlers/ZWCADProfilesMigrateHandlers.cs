using System;
using System.IO;
using WelroVex.ManifestHandlers.ZwcadMigrate;
using ZcUd;
using ZwXML;

namespace WelroVex.ManifestHandlers
{
    /// <summary>
    /// The profiles migrate handlers of the current product: the base handlers, plus the main
    /// customization (CUIX) file, which is merged rather than copied.
    /// </summary>
    public class ZWCADProfilesMigrateHandlers : ZWCADProfilesMigrateHandlersBase
    {
        /// <summary>
        /// The CUIX to merge the user's file into; when empty, the current version's own copy of
        /// the file (UserDataCache\&lt;language&gt;\Support) is used.
        /// </summary>
        public string mergeCuixPath = null;

        public ZWCADProfilesMigrateHandlers()
        {
        }

        public ZWCADProfilesMigrateHandlers(ZaldeLixVer handlerVer, ZaldeLixMigrateContext ctx)
            : this(handlerVer, ctx, null)
        {
        }

        public ZWCADProfilesMigrateHandlers(ZaldeLixVer handlerVer, ZaldeLixMigrateContext ctx, ProgressService ProgressSvc)
            : base(handlerVer, ctx, ProgressSvc)
        {
        }

        public ProgressService GetProgressSvc()
        {
            return ProgressSvc;
        }

        public override void InitializeHandlers()
        {
            base.InitializeHandlers();
            AddElmLineHandler(m_CUIXPath, CUIXLineHandler);
        }

        /// <summary>
        /// The profile names the user's main CUIX: it is merged into the current version's file at
        /// the corresponding place, and the profile then points there.
        /// </summary>
        protected void CUIXLineHandler(ZaldeLixMigrateContext ctx, Element elm, XMLPath xPath)
        {
            if (ctx == null || elm == null || string.IsNullOrEmpty(elm.Value))
                return;
            if (!ctx.MigrationConfig.HasFlag(FileType.CUIX))
                return;
            string srcCuix = MigrateFileUtility.GetMigrateFileFullPath(ctx, elm.Value, FromVersion);
            string destCuix = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(ctx, srcCuix, FromVersion, CurrentVersion);
            if (string.IsNullOrEmpty(srcCuix) || string.IsNullOrEmpty(destCuix))
                return;
            try
            {
                if (!srcCuix.Equals(destCuix, StringComparison.CurrentCultureIgnoreCase))
                    CUIXPathHandler(ctx, srcCuix, destCuix, Path.GetFileName(destCuix));
                elm.Value = destCuix;
                WriteRegistry(ctx, elm);
            }
            catch (Exception ex)
            {
                ExceptionHandlerUtility.HandleSysException(ctx, ex);
            }
        }

        /// <summary>
        /// Merges the user's CUIX (srcCuix) with the CUIX it is merged into (mergeCuixPath, or the
        /// current version's own cuixName) and saves the result as destCuix: everything of the
        /// user's file stays, and what only the other file holds is added. Without a file to merge
        /// into, the user's file is copied as it is.
        /// </summary>
        public void CUIXPathHandler(ZaldeLixMigrateContext ctx, string srcCuix, string destCuix, string cuixName)
        {
            if (ctx == null || string.IsNullOrEmpty(srcCuix) || string.IsNullOrEmpty(destCuix) || !File.Exists(srcCuix))
                return;

            string baseCuix = mergeCuixPath;
            if (string.IsNullOrEmpty(baseCuix))
                baseCuix = ctx.ZaldeLixProductUserDataCacheSupportPath(ctx.CurrentVersion, ctx.CurrentLanguage, true) + cuixName;

            Database user = new Database();
            FilerStatus status = user.Open(srcCuix);
            if (status != FilerStatus.kFileOk)
                throw new InvalidDataException(string.Format("unable to read customization file \"{0}\" ({1})", srcCuix, status));

            Database current = new Database();
            if (File.Exists(baseCuix) && current.Open(baseCuix) == FilerStatus.kFileOk)
                user.MergeFrom(current);

            status = user.SaveAs(destCuix);
            if (status != FilerStatus.kFileOk)
                throw new IOException(string.Format("unable to save customization file \"{0}\" ({1})", destCuix, status));
            ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", cuixName,
                ZwMigratorApp.GetMigApp().Operation.ToString(), srcCuix, destCuix), "Operation");
        }
    }
}
