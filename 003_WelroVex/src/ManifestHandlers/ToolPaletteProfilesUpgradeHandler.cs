/*
 * Rewrites tool palette .ztc XML files in place for newer releases.
 * ConvertZtcFilesToCurrentVersion scans a directory tree. Only when IsZwCadVerGtYear returns true
 * for the context's current version and 2020 does it pass each .ztc file to
 * ConvertZtcFileTo2021Version. That method renames the resource DLL in src attributes, swaps
 * StockToolRef ids through the fixed GUID table, and then saves over the same file.
 */
namespace WelroVex.ManifestHandlers
{
    using System;
    using System.Collections.Generic;
    using ZwXML;
    using Element = ZwXML.Element;
    using Version = System.Version;
    using System.Xml;
    using System.IO;

    public class ToolPaletteProfilesUpgradeHandler
    {
        #region ImportFromOldReleaseProfiles

        /// <summary>
        /// Maps an old tool id to its new tool id. Lookups go through a case-insensitive loop
        /// rather than the dictionary indexer, so an id written in lowercase in the file still
        /// matches.
        /// </summary>
        private static Dictionary<string, string> ToolPaletteGuid2018To2021Map = new Dictionary<string, string>
        {
            {"{EC922FCE-5A17-11E7-B72E-BC5FF42AC839}", "{EC922FCE-5A21-11E7-B72E-BC5FF42AC839}"},
            {"{EC9231ED-5A17-11E7-B72E-BC5FF42AC839}", "{EC9231ED-5A21-11E7-B72E-BC5FF42AC839}"},
            {"{EC923196-5A17-11E7-B72E-BC5FF42AC839}", "{EC923196-5A21-11E7-B72E-BC5FF42AC839}"},
            {"{EC92306C-5A17-11E7-B72E-BC5FF42AC839}", "{EC92306C-5A21-11E7-B72E-BC5FF42AC839}"},
            {"{EC92319D-5A17-11E7-B72E-BC5FF42AC839}", "{EC92319D-5A21-11E7-B72E-BC5FF42AC839}"},
            {"{EC923164-5A17-11E7-B72E-BC5FF42AC839}", "{EC923164-5A21-11E7-B72E-BC5FF42AC839}"},
            {"{EC923061-5A17-11E7-B72E-BC5FF42AC839}", "{EC923061-5A21-11E7-B72E-BC5FF42AC839}"}
        };

        /// <summary>
        /// 将工具选项板配置文件转换为2021格式
        /// </summary>
        public static void ConvertZtcFileTo2021Version(string ztcFilePath)
        {
            // A missing file is skipped without error, but a file that is not well-formed XML
            // makes Load throw.
            if(!File.Exists(ztcFilePath))
                return;

            XmlDocument doc = new XmlDocument();
            doc.Load(ztcFilePath);
            // The union selects ItemName, Description and Image elements anywhere in the document,
            // but only those whose src equals the old DLL name exactly.
            XmlNodeList imgElem = doc.SelectNodes(@"//ItemName[@src='ZrxToolPaletteRes.dll']|//Description[@src='ZrxToolPaletteRes.dll']|//Image[@src='ZrxToolPaletteRes.dll']");
            foreach (XmlElement ie in imgElem)
            {
                if (ie != null)
                {
                    ie.SetAttribute("src", @"ZwToolPaletteRes.dll");
                }
            }
            // 工具 id 应由 2018 转入到 2021
            var titleRes = doc.SelectNodes(@"//StockToolRef");
            foreach (XmlElement ie in titleRes)
            {
                if (ie != null)
                {
                    string guidStr = ie.GetAttribute("idValue");
                    // An absent idValue reads as an empty string and matches no key, so the
                    // element is left unchanged.
                    foreach (var pair in ToolPaletteGuid2018To2021Map)
                    {
                        if (string.Compare(pair.Key, guidStr, true) == 0)
                        {
                            ie.SetAttribute("idValue", pair.Value);
                        }
                    }
                }
            }

            // Writes back over the input path, and no copy of the previous contents is made here.
            doc.Save(ztcFilePath);
        }

        /// <summary>
        /// 将工具选项板配置文件转换为2021格式
        /// </summary>
        public static void ConvertZtcFilesToCurrentVersion(ZaldeLixMigrateContext ctx, string path)
        {
            if(!Directory.Exists(path))
                return;

            if (MigrateFileUtility.IsZwCadVerGtYear(ctx.CurrentVersion, 2020))
            {
                // AllDirectories means files in nested folders are converted as well.
                var ztcFiles = MigrateFileUtility.SearchFileByExtName(path, "*.ztc", SearchOption.AllDirectories);
                foreach (var f in ztcFiles)
                {
                    ConvertZtcFileTo2021Version(f);
                }
            }
        }
        #endregion
    }

}
