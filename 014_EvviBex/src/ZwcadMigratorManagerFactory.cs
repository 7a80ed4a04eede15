/*
 * Creates the packer or distributor for the current operation and writes registry records from a
 * profile snapshot document. CreatePacker picks a plain export packer or the backup packer from
 * the application's operation. CreateDistributor prepares a fresh, fixed temporary folder for
 * extraction. CreateRegRecord walks the registry element tree recursively, logging each item with
 * its full parent key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelroVex;
using ZwXML;
using ZwXMLWin;

namespace EvviBex
{
    public class ZwcadMigratorManagerFactory :IMigratorFactory
    {
        #region IMigratorFactory Members
        /// <summary>
        /// The compression level is set on both the application and the packer. Export and
        /// SilentExport give a ZwCadPacker, Reset gives a ZwcadBackupPacker, and any other
        /// operation returns null.
        /// </summary>
        public IZwAppConfigPacker CreatePacker(string destination, ZaldeLixMigrateContext ctx, int comprQuality, ProgressService prService)
        {
            ZwMigratorApp.GetMigApp().SetCompressionLevel(comprQuality);
            // 生成备份包
            if (ZwMigratorApp.GetMigApp().Operation == AppOperation.Export || ZwMigratorApp.GetMigApp().Operation == AppOperation.SilentExport)
                return new ZwCadPacker(destination, ctx, prService) { CompressLevel = comprQuality };
            // 生成还原包
            else if (ZwMigratorApp.GetMigApp().Operation == AppOperation.Reset)
                return new ZwcadBackupPacker(destination, ctx, prService) { CompressLevel = comprQuality };
            else return null;
        }

        /// <summary>
        /// 工厂方法
        /// </summary>
        /// <param name="sourcePack"></param>
        /// <returns></returns>
        public IZwAppConfigDistributor CreateDistributor(string sourcePack,ZaldeLixMigrateContext ctx, ProgressService prService)
        {
            // Separators are normalized and backslashes trimmed from both ends before the folder
            // name is appended; for example, C:\Temp\ becomes C:\Temp\ZwMigTmpPath. An existing
            // folder of that name is deleted with all its contents and recreated empty, so each
            // distributor starts with no leftovers.
            String tempPath = Path.GetTempPath();
            tempPath = tempPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).Trim(new char[] { '\\' });
            tempPath = tempPath + "\\ZwMigTmpPath";
            if (Directory.Exists(tempPath)) Directory.Delete(tempPath, true);
            Directory.CreateDirectory(tempPath);

            return new ZwCadDistributor(sourcePack, tempPath, ctx, prService);
        }

        /// <summary>
        /// 记录配置文件快照注册表修改记录
        /// </summary>
        /// <param name="profileDoc"></param>
        /// <param name="ctx"></param>
        public void CreateRegRecord(Document profileDoc, ZaldeLixMigrateContext ctx)
        {
            // Nothing is logged unless the Profiles element exists and carries the path attribute,
            // which becomes the root parent key.
            if (profileDoc == null) return;
            var profileElm = profileDoc.GetElementByName("Profiles", true, SystemRegisterDeserializer.s_strRootCls);
            if (profileElm != null && profileElm.Attributs != null && profileElm.Attributs.ContainsKey(SystemRegisterDeserializer.s_strAttPath))
            {
                String path = profileElm.Attributs[SystemRegisterDeserializer.s_strAttPath];
                GetElement(profileElm, path, ctx);
            }
        }

        /// <summary>
        /// Item elements are logged with the current key path, and entry elements extend the path
        /// with the splitter and their name, then recurse; elements of any other class are ignored.
        /// </summary>
        private void GetElement(Element profilesEle, String path, ZaldeLixMigrateContext ctx)
        {
            if (profilesEle.SubElements == null || profilesEle.SubElements.Count == 0) return;
            foreach (Element ele in profilesEle.SubElements.Values)
            {
                if (ele != null)
                {
                    if (string.Equals(ele.Class, SystemRegisterDeserializer.s_strItem, StringComparison.CurrentCultureIgnoreCase))
                    {
                        String strEleVal = ele.Value;
                        // An item whose own value is blank takes its value from its sub-elements'
                        // sub-value attributes, dropping blank ones and joining the rest with
                        // semicolons: values x, blank and y give x;y.
                        if (string.IsNullOrWhiteSpace(strEleVal) && ele.SubElements != null)
                        {
                            List<String> subvalue = new List<string>();
                            foreach (KeyValuePair<string, Element> sub in ele.SubElements)
                            {
                                Element subEle = sub.Value;
                                if (subEle != null && subEle.Attributs != null && subEle.Attributs.ContainsKey(PackManifestHandler.sSubValueAttName))
                                {
                                    String value = subEle.Attributs[PackManifestHandler.sSubValueAttName];
                                    if (!string.IsNullOrWhiteSpace(value))
                                    {
                                        subvalue.Add(value);
                                    }
                                }
                            }
                            strEleVal = String.Join(";", subvalue);
                        }
                        ctx.LogMedia.RecordRegOperation(String.Format("ParentKey:{0},Name:{1},Value:{2}",path,ele.Name,strEleVal??""));
                    }
                    else if (string.Equals(ele.Class, SystemRegisterDeserializer.s_strEntry, StringComparison.CurrentCultureIgnoreCase))
                    {
                        GetElement(ele, path + SystemRegisterDeserializer.s_cSpliter + ele.Name, ctx);
                    }
                }
            }
        }
        #endregion

    }
}
