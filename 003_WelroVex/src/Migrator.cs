/*
 * Moves a product's user settings from an older installed version to the current one on a worker
 * thread. Migrate starts the lazily created worker and passes the Migrator itself, and the static
 * ThreadingDelegate reads the context and handlers back from it. Each registry branch (profiles,
 * system settings and eTransmit, user config) is opened and deserialized into an XML Document,
 * with an environment-variable handle for the current version. The document is then serialized
 * through a MigrateManifastReader into the matching handler. Extra files and fix-up steps follow,
 * then a MigrateInfo value with the old and new product IDs, and last a finished callback reports
 * success or error.
 */
using System;
using System.Collections.Generic;
using ZwBase;
using ZwWinBase;
using ZwXML;
using ZwXMLWin;
using WelroVex.ManifestHandlers;
using Microsoft.Win32;
using WelroVex.Domian;

namespace WelroVex
{
    public class Migrator
    {
        /// <summary>
        /// A null context passed to the constructor is replaced by the app-wide migrate context, so
        /// this field is null only if that is null too.
        /// </summary>
        private ZaldeLixMigrateContext m_ctx = null;
        private IMigrateManifestHandler m_profilesHandler = null;
        private IMigrateManifestHandler m_userconfigHandler = null;
        /// <summary>
        /// Optional; when it is null, the thread stops right after the user-config step.
        /// </summary>
        private IAdditionalFilesMigrater m_additionalFilesMigrate = null;
        private ZwThreadWorker m_threadWorker = null;

        /// <summary>
        /// 构造函数.
        /// </summary>
        /// <param name="profilesHandler"></param>
        /// <param name="userconfigHandler"></param>
        public Migrator(ZaldeLixMigrateContext ctx,
                        IMigrateManifestHandler profilesHandler,
                        IMigrateManifestHandler userconfigHandler,
                        IAdditionalFilesMigrater additionalFilesMigrate)
        {
            m_ctx = (ctx == null) ? ZwMigratorApp.GetMigApp().MigrateContext : ctx;
            m_profilesHandler = profilesHandler;
            m_userconfigHandler = userconfigHandler;
            m_additionalFilesMigrate = additionalFilesMigrate;
        }

        /// <summary>
        /// 线程管理.
        /// </summary>
        public ZwThreadWorker ThreadWorker
        {
            get
            {
                // The worker is created on first access and then reused, so IsWorking in Migrate
                // checks the same worker across calls.
                if (m_threadWorker == null)
                {
                    m_threadWorker = new ZwThreadWorker(ThreadingDelegate);
                }
                return m_threadWorker;
            }
        }

        /// <summary>
        /// 开始迁移
        /// </summary>
        public void Migrate()
        {
            // A call made while the worker is still busy does nothing, so no second migration runs
            // in parallel.
            if (!ThreadWorker.IsWorking())
            {
                ThreadWorker.Start(this);
            }
        }

        /// <summary>
        /// Runs on the worker thread. It returns quietly if the argument is not a Migrator or if
        /// its context or either handler is null, and then no finished callback fires.
        /// </summary>
        private static void ThreadingDelegate(object obj)
        {
            if (obj == null) return;
            var thisMigrator = obj as Migrator;

            if (thisMigrator == null) return;

            ZaldeLixMigrateContext migCtx = thisMigrator.m_ctx;
            if (migCtx == null) return;

            IMigrateManifestHandler profilesHandler = thisMigrator.m_profilesHandler;
            if (profilesHandler == null) return;

            IMigrateManifestHandler userconfigHandler = thisMigrator.m_userconfigHandler;
            if (userconfigHandler == null) return;

            ZaldeLixVer oldVer = profilesHandler.FromVersion;
            // Only versions strictly between Earlier and Later are accepted. This throw is outside
            // the try below, so it reaches neither ExceptionHandlerUtility nor either finished
            // callback.
            if (!(oldVer.key() > ZaldeLixVer.Earlier.key() && oldVer.key() < ZaldeLixVer.Later.key()))
            {
                throw new ZwBase.LogicalException("", "", "unrecognized zwcad version");
            }

            try
            {
                var tuple = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVerTuple(migCtx, ZwMigratorApp.GetMigApp().FromVersion, migCtx.CurrentVersion);

                // 1. 迁移profiles和system设置
                // Profiles注册表分支
                string ProfilesRegistryRootKey = migCtx.ZaldeLixProductProfileRegistryEntry(oldVer, migCtx.CurrentLanguage);
                // An empty key means the old version has no profiles branch. Profile migration is
                // then skipped and the remaining steps still run.
                if (!string.IsNullOrEmpty(ProfilesRegistryRootKey))
                {
                    // 找到注册表中ProfileName
                    var rootRegistryKey = SystemRegistry.OpenRegistry(ProfilesRegistryRootKey, true);
                    if (rootRegistryKey != null)
                    {
                        // 迁移Profiles
                        // XML化注册表，入参为注册表分支
                        Document xmlProfiles = new Document(new SystemRegistryValidatorFactory());
                        using (var rd = new SystemRegisterDeserializer(rootRegistryKey))
                        {
                            // 增加环境变量
                            ZwEnvironmentVarHandle zwHandle = new ZwEnvironmentVarHandle(MigrateFileUtility.GetZwEnvironmentVariablesFolders(migCtx, migCtx.CurrentVersion, migCtx.CurrentLanguage));
                            rd.AddEnviromentVarHandle(zwHandle);

                            // The handle has to be attached before Deserialize so that it takes
                            // part in reading the branch.
                            xmlProfiles.Deserialize(rd);
                        }

                        if (migCtx.MigrationConfig.HasFlag(FileType.UserProfiles))
                        {
                            // 迁移前预备工作
                            List<string> profileNames = new List<string>();
                            // Only direct children that have the deserializer's entry class and a
                            // non-empty name count as profiles; all other children are ignored.
                            foreach (var child in xmlProfiles.Root.SubElements)
                            {
                                if (child.Value.Class == SystemRegisterDeserializer.s_strEntry
                                    && !string.IsNullOrEmpty(child.Value.Name))
                                {
                                    profileNames.Add(child.Value.Name);
                                }
                            }

                            // 预处理migCtx.ZwCadProudctRegistryEntry
                            string newRegKey = migCtx.ZaldeLixProductProfileRegistryEntry(oldVer, migCtx.CurrentLanguage);
                            string oldProfileName = MigrateRegistryUtility.GetCurrentProfileName(migCtx, newRegKey);

                            // Pre-migration must run before the Serialize below, which is the step
                            // that hands the profiles to the handler.
                            MigrateRegistryUtility.ProfilesPreMigration(migCtx, profileNames, oldProfileName);
                        }

                        MigrateManifastReader rm = new MigrateManifastReader(migCtx, profilesHandler);
                        // Serializing into the reader is what drives profilesHandler over the
                        // profiles data.
                        xmlProfiles.Serialize(rm);
                    }
                }

                // 获取进度条service
                ProgressService ProgressSvc = null;
                // The same service is passed to MigrateReg, so the system and eTransmit steps
                // report into one progress sequence.
                if (profilesHandler is WelroVex.ManifestHandlers.ZWCADProfilesMigrateHandlers)
                {
                    var tmp = profilesHandler as WelroVex.ManifestHandlers.ZWCADProfilesMigrateHandlers;
                    ProgressSvc = tmp.GetProgressSvc();
                }
                // 迁移system注册表
                MigrateReg(oldVer, migCtx, ProgressSvc);

                // 2. Userconfig注册表
                string UserConfigRegistryRootKey = migCtx.ZaldeLixProductSettingUserConfigRegistryEntry(oldVer, migCtx.CurrentLanguage);
                // Uses the same open, deserialize and serialize sequence as for profiles, but with
                // no pre-migration and driven by userconfigHandler.
                if (!string.IsNullOrEmpty(UserConfigRegistryRootKey))
                {
                    var rootRegistryKey = SystemRegistry.OpenRegistry(UserConfigRegistryRootKey, true);
                    if (rootRegistryKey != null)
                    {
                        // 迁移UserConfig
                        // XML化注册表，入参为注册表分支
                        Document xmlUserConig = new Document(new SystemRegistryValidatorFactory());
                        using (var rd = new SystemRegisterDeserializer(rootRegistryKey))
                        {
                            // 增加环境变量
                            ZwEnvironmentVarHandle zwHandle = new ZwEnvironmentVarHandle(MigrateFileUtility.GetZwEnvironmentVariablesFolders(migCtx, migCtx.CurrentVersion, migCtx.CurrentLanguage));
                            rd.AddEnviromentVarHandle(zwHandle);

                            xmlUserConig.Deserialize(rd);
                        }

                        MigrateManifastReader rm = new MigrateManifastReader(migCtx, userconfigHandler);
                        xmlUserConig.Serialize(rm);
                    }
                }

                //迁移自定义的文件夹和文件
                if (thisMigrator.m_additionalFilesMigrate == null)
                    return;

                thisMigrator.m_additionalFilesMigrate.Migrate();

                // ProgressSvc is null here unless the profiles handler was the ZWCAD type, so
                // Notify is skipped then. Notify can also throw the abort exception when the user cancels.
                if (ProgressSvc != null) ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("MigratingFiles"), MigResourceUtil.GetString("MDLGCustomItem")));
                // Custom files are migrated in two passes around FixRegInfo: first with true, then
                // with false after the registry fix-up.
                FixItemHelper.MigrateCustomFiles(true);

                if (ProgressSvc != null) ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("MigratingFiles"), MigResourceUtil.GetString("MDLGFixItem")));
                FixItemHelper.FixRegInfo();

                FixItemHelper.MigrateCustomFiles(false);

                //迁移成功后，保存新版产品的注册表值，用于多产品识别新版安装状态
                try
                {
                    //注册表分支中的值，不可一个出现，不可一个不出现，其中任一缺失均应视为没有注入迁移信息
                    string RootKeyPath = migCtx.ZaldeLixProductRegistryRootEntry(migCtx.CurrentVersion, migCtx.CurrentLanguage);
                    // This key belongs to the current version, unlike the old-version branches
                    // read above. An exception anywhere in this block is handled here, so the
                    // Succeed callback still follows.
                    var CurrentRootKey = SystemRegistry.OpenRegistry(RootKeyPath, false, true);
                    if (CurrentRootKey != null)
                    {
                        string oldProductId = "";
                        string curProductId = "";

                        // In plugin mode both IDs come from the plugin's versions; otherwise they
                        // come from the app's FromVersion and CurrentVersion. Both cases use the
                        // app's current language.
                        var plugin = PluginHelper.GetMigPlugin();
                        //如果是插件模式，则使用插件中的产品ID
                        if (plugin.IsPlugin)
                        {
                            oldProductId = plugin.ProductID(plugin.FromVersion,ZwMigratorApp.GetMigApp().CurrentLanguage);
                            curProductId = plugin.ProductID(plugin.CurrentVersion,ZwMigratorApp.GetMigApp().CurrentLanguage);
                        }
                        //非插件模式，直接使用代码中的固定ID
                        else
                        {
                            oldProductId = ZwCADProductId.ProductID(ZwMigratorApp.GetMigApp().FromVersion, ZwMigratorApp.GetMigApp().CurrentLanguage);
                            curProductId = ZwCADProductId.ProductID(ZwMigratorApp.GetMigApp().CurrentVersion, ZwMigratorApp.GetMigApp().CurrentLanguage);
                        }
                        // Stored as "old,new": for example, IDs A and B give "A,B".
                        CurrentRootKey.SetValue("MigrateInfo",oldProductId+","+ curProductId, RegistryValueKind.String);
                        CurrentRootKey.Close();
                    }
                }
                catch (Exception ee)
                {
                    ExceptionHandlerUtility.HandleSysException(migCtx, ee);
                }
            }
            catch (Exception ee)
            {
                // Covers every step from the profiles branch through the fix-ups, so one failure
                // stops all remaining steps.
                ExceptionHandlerUtility.HandleSysException(migCtx, ee);

                // After an error only this callback runs; the success callback below is skipped.
                if (profilesHandler.ProcedureFinishedCallback != null)
                    profilesHandler.ProcedureFinishedCallback("Error", MigResult.Error);
                return;
            }
            // Reached only when the try completed without the early return for a missing
            // additional-files migrater.
            if (profilesHandler.ProcedureFinishedCallback != null)
                profilesHandler.ProcedureFinishedCallback("Successfully done", MigResult.Succeed);
        }

        /// <summary>
        /// Copies the old version's system settings and eTransmit branches into the current
        /// version's matching branches.
        /// </summary>
        private static void MigrateReg(ZaldeLixVer fromVer, ZaldeLixMigrateContext migCtx, ProgressService ProgressSvc)
        {
            if (migCtx == null)
            {
                return;
            }
            if (!(fromVer.key() > ZaldeLixVer.Earlier.key() && fromVer.key() < ZaldeLixVer.Later.key()))
            {
                throw new ZwBase.LogicalException("", "", "unrecognized zwcad version");
            }
            // 目标值是个列表：注册表、eTransmit
            List<Tuple<string, string>> list = new List<Tuple<string, string>>()
						{
							new Tuple<string, string>(migCtx.ZaldeLixProductSettingRegistryEntry(fromVer,migCtx.CurrentLanguage),
												  	migCtx.ZaldeLixProductSettingRegistryEntry(migCtx.CurrentVersion,migCtx.CurrentLanguage))
                            ,new Tuple<string, string>(migCtx.ZaldeLixProductETransmitRegistryEntry(fromVer,migCtx.CurrentLanguage),
												  	migCtx.ZaldeLixProductETransmitRegistryEntry(migCtx.CurrentVersion,migCtx.CurrentLanguage))
						};

            // Each pair is migrated in its own try, so a failure in the settings branch is handled
            // and the eTransmit branch is still tried.
            for (int i = 0; i < list.Count; i++)
            {
                try
                {
                    string OldSystemRegistryRootKey = list[i].Item1;

                    // An empty old key, or a branch that cannot be opened, skips that pair
                    // silently.
                    if (!string.IsNullOrEmpty(OldSystemRegistryRootKey))
                    {
                        var rootRegistryKey = SystemRegistry.OpenRegistry(OldSystemRegistryRootKey, true);
                        if (rootRegistryKey != null)
                        {
                            // XML化注册表，入参为注册表分支
                            Document xml = new Document(new SystemRegistryValidatorFactory());
                            using (var rd = new SystemRegisterDeserializer(rootRegistryKey))
                            {
                                // 增加环境变量
                                ZwEnvironmentVarHandle zwHandle = new ZwEnvironmentVarHandle(MigrateFileUtility.GetZwEnvironmentVariablesFolders(migCtx, migCtx.CurrentVersion, migCtx.CurrentLanguage));
                                rd.AddEnviromentVarHandle(zwHandle);

                                xml.Deserialize(rd);
                            }

                            // Unlike the profiles and user-config steps, a new handler is built
                            // for each branch and given that pair's target key, Item2.
                            ZWCADMigrateHandlersBase systemHandler = new ZWCADMigrateHandlersBase(fromVer, migCtx, ProgressSvc, list[i].Item2);
                            // 迁移时，值的处理程序
                            MigrateManifastReader rm = new MigrateManifastReader(migCtx, systemHandler);
                            xml.Serialize(rm);
                        }
                    }
                }
                catch (Exception ee)
                {
                    ExceptionHandlerUtility.HandleSysException(migCtx, ee);
                }

            }
        }
    }
}
