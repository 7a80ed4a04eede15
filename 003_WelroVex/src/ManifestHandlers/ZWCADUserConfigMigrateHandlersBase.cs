/*
 * Two concrete handlers built on the shared base. Both read their from and current versions from
 * the ZwMigratorApp singleton, and both have empty begin-element handlers.
 * ZWCADUserConfigMigrateHandlersBase writes each manifest element to the user config registry
 * entry for the current version and language. It also routes the profile storage path to a handler
 * that copies files as well. ZWCADMigrateHandlersBase writes elements under a registry root
 * supplied at construction and registers no extra handlers.
 */
namespace WelroVex.ManifestHandlers
{
    using ZwXML;
    using Element = ZwXML.Element;

    public class ZWCADUserConfigMigrateHandlersBase : ZWCADMigrateFuncManifestHandlerBase
    {
        public ZWCADUserConfigMigrateHandlersBase(ZaldeLixVer handleVer, ZaldeLixMigrateContext ctx, ProgressService ProgressSvc)
            : base(handleVer, ctx, ProgressSvc, new WelroVex.MigrateManifastReader.ManifastItemHandler(DefaultBeginElmHandler), new WelroVex.MigrateManifastReader.ManifastItemHandler(DefaultManifestHandler))
        {

        }

        #region ProfileStorage

        /// <summary>
        /// Returns early on a null context or element, so nothing is copied or written.
        /// </summary>
        protected void ProfileStoragePathHandler(ZaldeLixMigrateContext ctx, ZwXML.Element elm, XMLPath xPath)
        {
			if (ctx == null || elm == null) return;
            ProgressSvc.Notify("");
			// Copies the element's files as the ProfileStorage type between the from and current
			// versions. It then records them under the user config registry entry for the
			// context's current version and language.
			MigrateFileUtility.SimpleDirectPathCopyFileAndWriteRegistry(ctx, FromVersion, CurrentVersion, elm, FileType.ProfileStorage, true, ctx.ZaldeLixProductSettingUserConfigRegistryEntry(ctx.CurrentVersion, ctx.CurrentLanguage));
		}

        #endregion

        /// <summary>
        /// Static, so it reads everything from ctx rather than from the instance. Its WriteRegistry
        /// call differs from the one in ZWCADMigrateHandlersBase only in the last flag.
        /// </summary>
        protected static void DefaultManifestHandler(ZaldeLixMigrateContext ctx, ZwXML.Element elm, XMLPath xPath)
        {
            MigrateRegistryUtility.WriteRegistry(ctx, elm, ctx.ZaldeLixProductSettingUserConfigRegistryEntry(ctx.CurrentVersion, ctx.CurrentLanguage), false, true);
        }

	    protected static void DefaultBeginElmHandler(ZaldeLixMigrateContext ctx, ZwXML.Element elm, XMLPath xPath)
        {
        }

        public override void InitializeHandlers()
        {
            // Uses the fixed UserConfig\Config\ProfileStorage path from the base class, not one
            // looked up in the migration XML.
            AddElmLineHandler(ZWCADMigrateFuncManifestHandlerBase.m_UserConfigProfileStoragePath, new WelroVex.MigrateManifastReader.ManifastItemHandler(ProfileStoragePathHandler));
        }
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
    }

    public class ZWCADMigrateHandlersBase : ZWCADMigrateFuncManifestHandlerBase
    {
        public ZWCADMigrateHandlersBase(ZaldeLixVer handleVer, ZaldeLixMigrateContext ctx, ProgressService ProgressSvc, string registryroot)
            : base(handleVer, ctx, ProgressSvc, new WelroVex.MigrateManifastReader.ManifastItemHandler(DefaultBeginElmHandler), new WelroVex.MigrateManifastReader.ManifastItemHandler(DefaultManifestHandler))
        {
            registryRoot = registryroot;
        }

        /// <summary>
        /// Static and overwritten by each constructor, so every instance's default handler writes
        /// under the root given to the most recently built instance.
        /// </summary>
        private static string registryRoot ="";
        protected static void DefaultManifestHandler(ZaldeLixMigrateContext ctx, ZwXML.Element elm, XMLPath xPath)
        {
            // A null or whitespace-only root makes the handler skip the element without writing
            // anything.
            if(string.IsNullOrWhiteSpace(registryRoot))
            {
                return;
            }

            MigrateRegistryUtility.WriteRegistry(ctx, elm, registryRoot, false, false);
        }

        protected static void DefaultBeginElmHandler(ZaldeLixMigrateContext ctx, ZwXML.Element elm, XMLPath xPath)
        {
        }

        public override void InitializeHandlers()
        {

        }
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

    }
}
