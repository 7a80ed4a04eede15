/*
 * Lazily creates one shared helper that detects whether the running application is a plugin
 * product. GetPluginInfo reads the plugin and product-info file paths from the registry key built
 * by GetPluginPath and checks both files. It then loads the product XML into a string dictionary
 * and a version-key dictionary, and derives a ZaldeLixVer and a product ID. Only when every check
 * passes does it set CurrentVersion and CurBasicPluginProductInfo, whose setter also sets
 * app.IsPlugin. PluginVerToPlatVer maps a plugin version name to the platform's by swapping
 * aliases and looking the result up in ProductVerMgr.
 */
namespace WelroVex.Domian
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Xml;
    using Microsoft.Win32;
    using ZwBase;
    using ZwWinBase;

    public class PluginHelper
    {
        #region Instances

        private static PluginHelper sMigPlugin = null;

        protected PluginHelper()
        {
            // This private context has unknown version and language and is used only to build the
            // plugin product info in GetPluginInfo.
            ctx = new ZaldeLixMigrateContext(new ZwMigrateReporter(), ZaldeLixVer.Unkown, AppLanguage.unknow, "");
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same instance afterwards.
        /// </summary>
        public static PluginHelper GetMigPlugin()
        {
            if (sMigPlugin == null)
                sMigPlugin = new PluginHelper();
            return sMigPlugin;
        }

        #endregion

        #region Field

        private readonly string sKeyPluginPath = "Plugin";
        /// <summary>
        /// The plugin file must have exactly this file name, compared ignoring case.
        /// </summary>
        private readonly string sOemDllName = OEMMigrate.assemblyName;
        private readonly string sKeyPorductInfoPath = "ProductInfo";
        private ZaldeLixVer m_curVer = ZaldeLixVer.Unkown;
        private ZaldeLixVer m_fromVer = ZaldeLixVer.Unkown;
        private string m_PluginPath = string.Empty;
        private string m_ProductInfoPath = string.Empty;
        private XmlDocument m_CurrentProductXML = null;
        /// <summary>
        /// GetPluginInfo fills both from the product XML: the first holds strings read by
        /// GetString, the second holds version keys read by GetObject.
        /// </summary>
        private Dictionary<string, string> m_curResSetXml = new Dictionary<string, string>();
        private Dictionary<string, string> m_curResVerSionSetXml = new Dictionary<string, string>();

        //迁移器
        private ZaldeLixMigrateContext ctx = null;

        //当前版本插件信息
        private ZaldeLixMigrateContext.BasicProductInfo m_CurBasicPluginProductInfo = null;

        #endregion

        #region Properties

        public ZwMigratorApp app
        {
            get
            {
                return ZwMigratorApp.GetMigApp();
            }
        }

        /// <summary>
        /// Stored on the app object rather than here, so setting it changes app-wide state.
        /// </summary>
        public bool IsPlugin { get => app.IsPlugin; private set => app.IsPlugin = value; }

        public ZaldeLixVer CurrentVersion
        {
            get
            {
                return m_curVer;
            }
            set
            {
                 m_curVer = value;
            }
        }

        public ZaldeLixVer FromVersion
        {
            get
            {
                return m_fromVer;
            }
            set
            {
                m_fromVer = value;
            }
        }
        public string PluginPath { get => m_PluginPath; private set => m_PluginPath = value; }
        public string ProductInfoPath { get => m_ProductInfoPath; private set => m_ProductInfoPath = value; }
        public XmlDocument CurrentProductXML { get => m_CurrentProductXML; private set => m_CurrentProductXML = value; }
        public ZaldeLixMigrateContext.BasicProductInfo CurBasicPluginProductInfo { get => m_CurBasicPluginProductInfo; 
            private set 
            { 
                m_CurBasicPluginProductInfo = value;
                // IsPlugin follows this property: true for non-null product info, false for null.
                IsPlugin = (m_CurBasicPluginProductInfo != null );
            }
        }
        public string CurrentDisplayName
        {
            get
            {
                ZaldeLixMigrateContext.BasicProductInfo curInfo = m_CurBasicPluginProductInfo;
                if (curInfo != null)
                    return curInfo.displayName;
                else return string.Empty;
            }
        }

        #endregion

        #region Methods

        #region 获取插件信息

        /// <summary>
        /// 表明一个程序是可识别的插件
        /// </summary>
        public void GetPluginInfo()
        {
            // Each check below returns early without raising and leaves CurBasicPluginProductInfo
            // untouched. Values assigned before a failing check, such as PluginPath,
            // CurrentProductXML and the dictionaries, stay set.
            if( String.IsNullOrWhiteSpace(app.ConfigProduct))//如果没有设置应用程序的名字，直接退出
            {
                return;
            }

            //插件[应用程序-版本-语言-版本名字]
            string softVer = GetPluginPath();//如Software\Company\ZWCAD/ZWCAD Mechanical\2017\zh_CN
            RegistryKey regKey = ZwWinBase.SystemRegistry.OpenRegistry(softVer, true, false);
            if( regKey == null)
            {
                return;
            }

            object objPluginPath = regKey.GetValue(sKeyPluginPath);
            object objProductInfoPath = regKey.GetValue(sKeyPorductInfoPath);
            if (objPluginPath == null || objProductInfoPath == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(objPluginPath.ToString()) || string.IsNullOrWhiteSpace(objProductInfoPath.ToString()))
            {
                return;
            }

            //检查插件文件是否存在；名字是否正确；检查ProductInfo.xml是否存在，名字是否正确。
            string sPluginPath = objPluginPath.ToString();
            string sProductInfoPath = objProductInfoPath.ToString();            
            // Both files must exist and carry the expected names; a plugin file that exists under
            // another name still fails the check.
            if ( !File.Exists(sPluginPath) || !string.Equals(Path.GetFileName(sPluginPath), sOemDllName, StringComparison.CurrentCultureIgnoreCase) || !File.Exists(sProductInfoPath) || !string.Equals(Path.GetFileName(sProductInfoPath), ZwProductXML.ZwProductXMLName, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            PluginPath = sPluginPath;
            CurrentProductXML = ZwMigratorXML.MigrateXMLReader(sProductInfoPath);
            if (CurrentProductXML == null)
            {
                return;
            }

            // The dictionaries must be loaded here, before the version key is read from the second
            // one.
            ZwProductXML.InitialProduct(m_curResSetXml, CurrentProductXML);
            ZwProductXML.InitialProductVersion(m_curResVerSionSetXml, CurrentProductXML);

            // Example: alias "Abc" and VerSuffix "2019" give the lookup key "Abc_2019".
            string aliasProductName = ZwProductXML.GetProductAliasName(sPluginPath, CurrentProductXML) + "_" + app.VerSuffix;
            // A missing key gives an empty string, which parses to 0, so detection returns below.
            int.TryParse(GetObject(aliasProductName), out int versionKey);
            ZaldeLixVer cadver = new ZaldeLixVer(versionKey, aliasProductName);
            if (cadver.key() == 0)
            {
                return;
            }

            // The product ID comes from the string dictionary; an empty result stops detection
            // even though the version key was valid.
            string productID = ProductID(cadver, app.CurrentLanguage);
            if (string.IsNullOrWhiteSpace(productID) )
            {
                return;
            }

            //插件信息是正确的，设置给迁移器
            CurrentVersion = cadver;
            CurBasicPluginProductInfo = ctx.GetPluginBaseProductInfo(cadver, app.CurrentLanguage, productID);
        }

        /// <summary>
        /// 使用当前对象，包含特定的命名约定，如  Software\Company\ZWCAD/ZWCAD Mechanical\2017\zh_CN
        /// </summary>
        /// <returns></returns>
        public string GetPluginPath()
        {
            // Example: with zh_CN this yields
            // HKEY_LOCAL_MACHINE\Software\<company>\<product>\<suffix>\zh-CN.
            return Registry.LocalMachine.Name + "\\Software\\" + app.CompanyName + "\\" + app.ConfigProduct + "\\"
                + app.VerSuffix + "\\" + RegistryNameOfAppLan(app.CurrentLanguage);
        }

        // app.Language的字符串表示转换为注册表中使用的格式，如原始zh_CN转成ZH-CN
        public string RegistryNameOfAppLan(AppLanguage lan)
        {
            if (lan == AppLanguage.unknow)
                throw new LogicalException(GetType().FullName, "RegistryNameOfAppLan", "unknown language");
            // Only underscores are replaced, so pt_PT becomes pt-PT; unknow throws instead.
            string name = lan.ToString();
            return name.Replace('_', '-');
        }

        public Dictionary<string, string> GetResourceSet()
        {
            return m_curResVerSionSetXml;
        }

        public string GetString(string resName)
        {
            // Missing or empty names give an empty string, never null.
            if (string.IsNullOrEmpty(resName) || m_curResSetXml == null)
                return string.Empty;
            else if (m_curResSetXml.ContainsKey(resName))
            {
                return m_curResSetXml[resName];
            }
            return string.Empty;
        }

        /// <summary>
        /// string resName = "ZWCAD2018_SP1"， 先查看有无，没有的话就 再查看 "ZWCAD2018"
        /// "ZWC2019A"
        /// </summary>
        /// <param name="resName"></param>
        /// <returns></returns>
        public string GetObject(string resName)
        {
            if (string.IsNullOrEmpty(resName) || m_curResVerSionSetXml == null)
                return string.Empty;
            else if (m_curResVerSionSetXml.ContainsKey(resName))
            {
                return m_curResVerSionSetXml[resName];
            }

            return string.Empty;
        }

        public string ProductID(ZaldeLixVer ver, AppLanguage lan)
        {
            // A value containing "_SP" anywhere, ignoring case, loses its last four characters,
            // which assumes a suffix like "_SP1". For example, "Abc2018_SP1" with zh_CN looks up
            // "Abc2018_zh_CN".
            if (-1 != ver.value().IndexOf("_SP", StringComparison.CurrentCultureIgnoreCase))
                return GetString(ver.value().Remove(ver.value().Length - 4, 4) + "_" + lan.ToString());
            else
                return GetString(ver.value() + "_" + lan.ToString());
        }
        #endregion

        #region 插件迁移方法
        /// <summary>
        /// 1.有合法的插件信息，不然没法迁移
        /// 2.将插件的版本转成主平台中的版本（都是正常版本，可以迁移） //ZWCAM2019_C=>ZWCAD2019；ZWCAD2019 Mechanical=>ZWCAD2019M；ZWCAD2019 Architecture=>ZWCAD2019A
        /// </summary>
        /// <param name="ver"></param>
        /// <returns></returns>
        public ZaldeLixVer PluginVerToPlatVer(ZaldeLixVer ver)
        {
            string curver = ver.value();
            if (string.IsNullOrWhiteSpace(curver) || GetObject(curver) == null)
            {
                return ZaldeLixVer.Unkown;
            }

            string strReplaceBA2 = ZwProductXML.GetProductAliasName(app.CurrentProduct, null);//主平台中产品名字的别名
            string strReplacePA2 = ZwProductXML.GetProductAliasName(app.ConfigProduct, CurrentProductXML);//插件中产品名字的别名
            if (!string.IsNullOrWhiteSpace(curver))
            {
                // Swaps the plugin's alias for the platform's: with aliases P and B, "P2019_SP1"
                // becomes "B2019_SP1". If ProductVerMgr has no entry for that, "B2019" is tried
                // after cutting four characters.
                string newver = curver.Replace(strReplacePA2, strReplaceBA2);
                object object3 = ProductVerMgr.Instance().GetObject(newver);
                if (object3 == null)
                {
                    // Only names containing "_SP" get the shortened retry; any other miss falls
                    // through to Unkown.
                    if (!(-1 == newver.IndexOf("_SP", StringComparison.CurrentCultureIgnoreCase)))
                    {
                        //没找到，削掉_SP
                        newver = newver.Remove(newver.Length - 4, 4);
                        object3 = ProductVerMgr.Instance().GetObject(newver);
                        if (object3 == null)
                        {
                            return ZaldeLixVer.Unkown;
                        }
                        return new ZaldeLixVer(Convert.ToInt32(object3), newver);
                    }
                }
                else
                {
                    return new ZaldeLixVer(Convert.ToInt32(object3), newver);
                }
            }

            return ZaldeLixVer.Unkown;
        }

		#endregion

		#endregion
	}
}
