/*
 * Loads the current product's configuration from the registry into three in-memory Document trees:
 * the required profile tree and the optional Settings and ETransmit trees. The constructor opens
 * each entry for ctx's current version and language, deserializes it with an environment-variable
 * handle attached, and closes the key. It then stores itself in ctx.Profiles so later steps share
 * this instance. During export an empty tree is only logged. ModVersion comes from ZwMigrator.xml
 * and is shared by all instances.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using ZwBase;
using ZwXML;
using ZwXMLWin;
using ZwWinBase;

namespace WelroVex
{
    /// <summary>
    /// Profiles 下的具体用户配置
    /// </summary>
    public class ZwProfiles : IDisposable
    {
        // profile 是进入 ZaldeLix 界面前用户选择的配置 {"<<未命名配置>>"; "系统自动生成"; "User1"} 等
        private Document m_profile = null;

        // settings 存储配置相关的设定，如是否启动显示快捷方式菜单、是否显示屏幕菜单 等等
        private Document m_settings = null;

        // eTransmit 存储 “用于传递文件的默认设置” 相关的设定，如传递文件放置的位置 等等
        private Document m_etransmit = null;

        // 对应配置的子配置的名字 {"<<未命名配置>>"; "系统自动生成"; "User1"}
        private string[] m_profilesName = null;

        // 当前的 ModVersion，ZwMigratorXML 文件中的 Version
        protected static Version m_ModVersion = ZwMigratorXML.AcquireVersion(ZwMigratorXML.CurrentZwMigrateXML);

        #region 构造与析构函数
        /// <summary>
        /// If the profile key cannot be opened, the constructor throws before any other key is
        /// opened and before ctx.Profiles is set.
        /// </summary>
        public ZwProfiles(ZaldeLixMigrateContext ctx)
        {
            var profilesReg = SystemRegistry.OpenRegistry(ctx.ZaldeLixProductProfileRegistryEntry(ctx.CurrentVersion, ctx.CurrentLanguage), true, false);
            if (profilesReg == null)
                throw new ZwCADMustHaveBeenRunAtLeastOnce(ctx.CurrentDisplayName);
            initialize(profilesReg, ctx);

            // settings
            var settingsReg = SystemRegistry.OpenRegistry(ctx.ZaldeLixProductSettingRegistryEntry(ctx.CurrentVersion, ctx.CurrentLanguage), true, false);
            initializeSetAndEtransmit(settingsReg, ctx, "Settings", ref m_settings);

            // etransmit
            var etransmitReg = SystemRegistry.OpenRegistry(ctx.ZaldeLixProductETransmitRegistryEntry(ctx.CurrentVersion, ctx.CurrentLanguage), true, false);
            initializeSetAndEtransmit(etransmitReg, ctx, "ETransmit", ref m_etransmit);

            // Registered only after all three trees have loaded.
            ctx.Profiles = this;
        }
        /// <summary>
        /// 读取用户配置到内存
        /// </summary>
        protected void initialize(RegistryKey rootKey, ZaldeLixMigrateContext ctx)
        {
            if(rootKey == null)
                throw new InvalidArgException(this.GetType().FullName, "initialize", "rootKey");
            
            var desrt = new SystemRegisterDeserializer(rootKey);
            var handle = new ZwEnvironmentVarHandle(MigrateFileUtility.GetZwEnvironmentVariablesFolders(ctx, ctx.CurrentVersion, ctx.CurrentLanguage));
            desrt.AddEnviromentVarHandle(handle);

            // An existing m_profile is reused, so a second call deserializes into the same
            // Document.
            if (m_profile == null)
                m_profile = new Document(new SystemRegistryValidatorFactory());
            m_profile.Deserialize(desrt);

            if (ZwMigratorApp.GetMigApp().Operation == AppOperation.Export)
            {
                if ((m_profile.Root == null) || (m_profile.Root.SubElements.Count == 0))
                {
                    ctx.LogMedia.RecordEvent(string.Format("Profiles in the registry is null, some files can not be exported, please restart {0} and retry", ctx.CurrentDisplayName));
                }
            }

            // The key passed in is closed here, so callers must not use it after this returns.
            rootKey.Close();
        }

        /// <summary>
        /// 加载 Settings 和 ETransmit 的具体设置
        /// </summary>
        private void initializeSetAndEtransmit(RegistryKey rootKey, ZaldeLixMigrateContext ctx, string info, ref Document doc)
        {
            // If the key is missing, doc stays null, and the Settings or Etransmit property then
            // returns null.
            if (rootKey == null)
            {
                // 没有这两个注册表项
                return;
            }
            var desrt = new SystemRegisterDeserializer(rootKey);
            var handle = new ZwEnvironmentVarHandle(MigrateFileUtility.GetZwEnvironmentVariablesFolders(ctx, ctx.CurrentVersion, ctx.CurrentLanguage));
            desrt.AddEnviromentVarHandle(handle);
            
            if (doc == null)
                doc = new Document(new SystemRegistryValidatorFactory());
            doc.Deserialize(desrt);

            if (ZwMigratorApp.GetMigApp().Operation == AppOperation.Export)
            {
                if ((doc.Root == null) || (doc.Root.SubElements.Count == 0))
                {
                    // info fills {1}, producing for example "Settings in the registry is null, …".
                    ctx.LogMedia.RecordEvent(string.Format("{1} in the registry is null, some files can not be exported, please restart {0} and retry", ctx.CurrentDisplayName, info));
                }
            }

            rootKey.Close();
        }
        #endregion

        #region 取属性
        public Document Settings
        {
            get
            {
                return m_settings;
            }
        }
        public Document Etransmit
        {
            get
            {
                return m_etransmit;
            }
        }

        /// <summary>
        /// 用户配置中的子配置
        /// </summary>
        public string[] ProfilesName
        {
            get
            {
                // The names are computed on first access and cached, so later changes to m_profile
                // are not reflected. Only sub-elements whose Class is s_strEntry and whose Name is
                // non-empty are listed, in SubElements enumeration order.
                if (m_profilesName == null)
                {
                    List<string> names = new List<string>();
                    foreach (KeyValuePair<string, Element> kvp in m_profile.Root.SubElements)
                    {
                        if (kvp.Value.Class == SystemRegisterDeserializer.s_strEntry && !string.IsNullOrEmpty((string)kvp.Value.Name))
                        {
                            names.Add((string)kvp.Value.Name);
                        }
                    }
                    m_profilesName = names.ToArray();
                }
                return m_profilesName;
            }
        }
        public Document Profile
        {
            get
            {
                return m_profile;
            }
        }

        /// <summary>
        /// 这个是工具用来迁移的 ZwMigrator.xml 的版本
        /// </summary>
        public Version ModVersion
        {
            get
            {
                // Read once from ZwMigrator.xml when the class is first used. It is null if that
                // document is null.
                return m_ModVersion;
            }
        }
        #endregion

        #region 释放
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the profile document and clears the field, so a second Dispose does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_profile != null)
                {
                    m_profile.Dispose();
                    m_profile = null;
                }
            }
        }
        #endregion
    }

}
