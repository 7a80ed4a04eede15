/*
 * Loads and queries ZwMigrator.xml, the list of migration items. On first use of the class, the
 * static fields initialise in textual order, so the file name is set before CurrentZwMigrateXML
 * loads the copy beside the application. The path is built by plain concatenation with
 * ApplicationBase, so it is correct only when that base ends in a separator. The lookups scan
 * MigItem elements and match either a Module name or the last segment of a SrcRegKey path,
 * ignoring case. The second loader reads a target version's own copy for cross-version lookups.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows;

namespace WelroVex
{
    public static class ZwMigratorXML
    {
        // Xml中的子节点和属性
        private static readonly string sZwMigratorXML  = "ZwMigrator.xml";
        private static readonly string sVersionNode = "Version";
        private static readonly string sMigItemNode = "MigItem";
        private static readonly string sModuleNode = "Module";
        private static readonly string sSrcRegKeyNode = "SrcRegKey";
        private static readonly string sDefaultLocationNode = "DefaultLocation";

        // 脚本所在路径的父路径
        private static string parentDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        // XMlDoc
        public static XmlDocument CurrentZwMigrateXML = MigrateXMLReader(parentDir + sZwMigratorXML);

        /// <summary>
        /// Returns the document, or null when it has no child nodes. A missing path never returns,
        /// because ExitOnMissingFile ends the process. A parse failure is rethrown as a plain
        /// Exception whose message is the original's ToString text.
        /// </summary>
        public static XmlDocument MigrateXMLReader(string filePath)
        {
            var doc = new XmlDocument();
            if (string.IsNullOrEmpty(filePath) // 文件路径为空
                || !File.Exists(filePath))     // 文件不存在
            {
                ExitOnMissingFile(filePath);
            }

            try
            {
                doc.Load(filePath);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            
            if (doc.HasChildNodes)
            {
                return doc; 
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Kept apart from MigrateXMLReader so that reading a file names no WPF type: the silent
        /// jobs then also run where there is no WPF (Mono).
        /// </summary>
        private static void ExitOnMissingFile(string filePath)
        {
            MessageBoxUtility.MsgBox(string.Format(MigResourceUtil.GetString("FindFileFailed"), filePath),
                                   MigResourceUtil.GetString("ZWMigrator"),
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Error);
            // Ends the process at once. The message box above is modal, so the exit happens only
            // after the user closes it.
            System.Environment.Exit(0);
        }

        /// <summary>
        /// 从 EvnoTec 文件夹下读取 ZwMigrator.xml
        /// </summary>
        /// <param name="targetVer"></param>
        /// <returns></returns>
        public static XmlDocument MigrateXMLReader(ZaldeLixVer targetVer, ZaldeLixMigrateContext ctx)
        {
            // If the install folder is missing, the path stays empty. File.Exists("") is false, so
            // the method returns null instead of reaching the exit path.
            string targetMigratorXMLPath = string.Empty;
            string EvnoTecPath = ctx.ZaldeLixProductInstallPath(targetVer, ctx.CurrentLanguage, true);
            if (!string.IsNullOrEmpty(EvnoTecPath)
                && Directory.Exists(EvnoTecPath))
            {
                targetMigratorXMLPath = EvnoTecPath + sZwMigratorXML;
            }
            if (File.Exists(targetMigratorXMLPath))
            {
                return MigrateXMLReader(targetMigratorXMLPath);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 获取目标版本 ZwMigrator.xml 中某个模块的注册表路径
        /// </summary>
        /// <param name="moduleName">ZaldeLix 注册表 General 子项下的 ZaldeLix 下部用于区分版本、语种的字符串</param>
        /// <returns></returns>
        public static ZwXML.XMLPath AcquireTargetVerModuleRegPath(XmlDocument targetMigratorXML, string moduleName)
        {
            // With no usable target document, the built-in table from GetFormerProfilesMoudel is
            // used instead.
            if (targetMigratorXML == null || !targetMigratorXML.HasChildNodes)
            {
                return Zwcad20182019ProfilesMoudleInfo.GetFormerProfilesMoudel(moduleName);
            }

            var migItemNodes = targetMigratorXML.GetElementsByTagName(sMigItemNode);
            foreach(XmlNode migItem in migItemNodes)
            {
                // 很多情况下 middleNode 没有 Module 子节点而是空白节点
                var moduleNode = migItem.SelectSingleNode(sModuleNode);
                if (moduleNode == null)
                {
                    continue;
                }
                var moduleInternalName = moduleNode.InnerText;
                // The first MigItem whose Module text matches wins, and its SrcRegKey becomes the
                // returned XMLPath. If no item matches, the method returns null.
                if (moduleName.Equals(moduleInternalName, StringComparison.CurrentCultureIgnoreCase)) // 忽略大小写
                {
                    var srcRegKey = migItem.SelectSingleNode(sSrcRegKeyNode).InnerText;
                    ZwXML.XMLPath xmlPath = new ZwXML.XMLPath(srcRegKey);
                    return xmlPath;
                }
            }
            return null;
        }
        /// <summary>
        /// 根据全称根路径的最后一个单词 比如 "对话框颜色" 获取完整路径
        /// </summary>
        /// <param name="lastName"></param>
        /// <returns></returns>
        public static ZwXML.XMLPath GetFullModuleFormLastName(string lastName)
        {
            if (CurrentZwMigrateXML == null)
            {
                return null;
            }
            var migItemNodes = CurrentZwMigrateXML.GetElementsByTagName(sMigItemNode);
            foreach (XmlNode srcNode in migItemNodes)
            {
                var srcKeyNode = srcNode.SelectSingleNode(sSrcRegKeyNode);
                if (srcKeyNode == null)
                {
                    continue;
                }
                string SrcText = srcKeyNode.InnerText;
                // Example: "A\B\对话框颜色" has its last backslash before the final segment, so name
                // becomes "对话框颜色". Text with no backslash gives index -1, and the whole text is
                // compared.
                int index = SrcText.LastIndexOf("\\");
                string name = SrcText.Substring(index + 1, SrcText.Length - index - 1);
                if (lastName.Equals(name, StringComparison.CurrentCultureIgnoreCase)) // 忽略大小写
                {
                    ZwXML.XMLPath xmlPath = new ZwXML.XMLPath(SrcText);
                    return xmlPath;
                }
            }
            return null;
        }
        public static Version AcquireVersion(XmlDocument targetXML)
        {
            if (targetXML == null || !targetXML.HasChildNodes)
            {
                return null;
            }
            var versionNodes = targetXML.GetElementsByTagName(sVersionNode);
            string targetVersion = string.Empty;
            // Only the first Version element is read. Text such as "3.2" becomes Version 3.2.
            targetVersion = versionNodes[0].InnerText;
            Version version = new Version(targetVersion);
            return version;
        }
        /// <summary>
        /// 根据注册表 ElmName 的值获取 ZwMigrator.xml 文件中对应模块的 DefaultLocation 属性值
        /// </summary>
        /// <param name="elmName">注册表中 ElmName 的值</param>
        /// <returns></returns>
        public static string AcquireMoudelDefaultLocationFromElmName(string elmName)
        {
            if (!CurrentZwMigrateXML.HasChildNodes)
            {
                return null;
            }

            var migItemNodes = CurrentZwMigrateXML.GetElementsByTagName(sMigItemNode);
            foreach (XmlNode migItem in migItemNodes)
            {
                var sourceNode = migItem.SelectSingleNode(sSrcRegKeyNode);
                if (sourceNode == null)
                {
                    continue;
                }
                string SrcText = sourceNode.InnerText;
                int index = SrcText.LastIndexOf("\\");
                string SrcName = SrcText.Substring(index + 1, SrcText.Length - index - 1);
                // This uses the same last-segment match as GetFullModuleFormLastName. A matching
                // item without DefaultLocation does not stop the search, so later items with the
                // same last segment are still tried.
                if (elmName.Equals(SrcName, StringComparison.CurrentCultureIgnoreCase)) // 忽略大小写
                {
                    var defaultLocationNode = migItem.SelectSingleNode(sDefaultLocationNode);
                    if (defaultLocationNode != null)
                    {
                        return defaultLocationNode.InnerText;
                    }
                }
            }
            return null;
        }
        public static XmlDocument AcquireMigrateXML()
        {
            return CurrentZwMigrateXML;
        }
    }
}
