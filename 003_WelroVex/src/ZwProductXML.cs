/*
 * Reads and writes ZwProduct.xml, which lists the products and versions the migrator supports. The
 * file is loaded through ZwMigratorXML.MigrateXMLReader into CurrentZwProductXML when the class is
 * first used, so a missing file ends the process at that point. InitialProduct and
 * InitialProductVersion fill dictionaries supplied by the caller from the first MigrationProduct
 * and SupportProductVersion elements. GetProductAliasName returns the AliasName override. The two
 * Create methods build documents of that same shape and save them to fixed paths.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace WelroVex
{
    public static class ZwProductXML
    {
        // Xml中的子节点和属性
        private static readonly string sMigrationProductNode = "MigrationProduct";
        private static readonly string sMigrationProductAliasNameNode = "AliasName";        //MigrationProduct 的别名
        private static readonly string sProductNode = "Product";
        private static readonly string sProductStringNode = "Name";         //产品的字符串显示是什么样的，如：ZALDELIX2024 Professional 简体中文
        private static readonly string sProductlangNode = "Lang";           //产品语言，如：zh_cn
        private static readonly string sProductGUIDNode = "GUID";           //产品Reg键的GUID，如：{0BD94BE3-C975-41CB-865A-535AC0928901}

        private static readonly string sSupportProductVersionNode = "SupportProductVersion";       //支持的产品版本
        private static readonly string sProductVersionNode = "Version";                             //具体版本
        private static readonly string sProductVersionName = "Name";                                //版本名称
        private static readonly string sProductVersionOrder = "Order";                              //版本号

        // 脚本所在路径的父路径
        private static string parentDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        /// <summary>
        /// Must stay above CurrentZwProductXML. Static fields initialise in textual order, so if
        /// this moved below, the load path would be built from parentDir with no file name.
        /// </summary>
        private static readonly string sZwProductXML = "ZwProduct.xml";
        //ZwProduct.xml的文件名，默认目录下
        public static XmlDocument CurrentZwProductXML = ZwMigratorXML.MigrateXMLReader(parentDir + sZwProductXML);
        /// <summary>
        /// Changing this field does not reload CurrentZwProductXML.
        /// </summary>
        public static string ZwProductXMLName = sZwProductXML;

        /// <summary>
        /// 初始化，从Xml中读取数据
        /// </summary>
        /// <param name="dic">字典</param>
        /// <param name="zwProductXML">XML，如果为null，使用默认XML</param>
        public static void InitialProduct(Dictionary<string, string> dic, XmlDocument zwProductXML = null)
        {
            // A null dictionary, or a missing or empty document, leaves dic unchanged and raises
            // no error.
            if (dic == null)
                return;

            if (zwProductXML == null)
            {
                zwProductXML = ZwProductXML.CurrentZwProductXML;
            }

            if (zwProductXML == null)
                return;
            if (zwProductXML.HasChildNodes == false)
                return;

            XmlNodeList nl0 = zwProductXML.GetElementsByTagName(sMigrationProductNode);
            if(nl0!=null && nl0.Count>0)
            {
                // Only Product elements directly under the first MigrationProduct element are
                // read.
                XmlNodeList nls = nl0[0].SelectNodes(sProductNode);
                foreach (XmlNode nd in nls)
                {
                    // An entry is used only when Name, Lang and GUID are all present and
                    // non-blank. Otherwise it is skipped.
                    if (nd == null)
                        continue;
                    if (nd.Attributes == null)
                        continue;
                    if (nd.Attributes[sProductStringNode] == null)
                        continue;
                    if (nd.Attributes[sProductlangNode] == null)
                        continue;
                    if (nd.Attributes[sProductGUIDNode] == null)
                        continue;
                    string strProductString = nd.Attributes[sProductStringNode].Value;
                    string strlang = nd.Attributes[sProductlangNode].Value;
                    string strGUID = nd.Attributes[sProductGUIDNode].Value;
                    if (string.IsNullOrWhiteSpace(strProductString) == true)
                        continue;
                    if (string.IsNullOrWhiteSpace(strlang) == true)
                        continue;
                    if (string.IsNullOrWhiteSpace(strGUID) == true)
                        continue;

                    // The key is Name + "_" + Lang and the value is the GUID. For example, Name "P
                    // Pro" with Lang "zh_cn" gives the key "P Pro_zh_cn". Keys already in dic, and
                    // later duplicates, keep the first value.
                    if (dic.ContainsKey(strProductString + "_" + strlang) == false)
                    {
                        dic.Add(strProductString + "_" + strlang, strGUID);
                    }
                }
            }
        }

        /// <summary>
        /// 已转移过，暂时不用：创建XML，用于生成ZwProduct.xml的数据初始化，为以后做打包升级用
        /// 用于添加兼容产品，需要获取ZWLOGO.bmp文件
        /// 精简版需要 SplashScreen.bmp 文件
        /// </summary>
        /// <param name="lst"></param>
        public static void CreateProduct(List<Tuple<string, string, string>> lst)
        {
            // A null list does nothing. Each non-null tuple becomes one Product element under
            // Migration/MigrationProduct, the shape InitialProduct reads: Item1 is Name, Item2 is
            // Lang and Item3 is GUID.
            if (lst == null)
                return;

            XmlDocument doc = new XmlDocument();

            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(xmldecl);
            XmlElement _root = doc.CreateElement("Migration");
            doc.AppendChild(_root);

            XmlElement _pro = doc.CreateElement(sMigrationProductNode);
            _root.AppendChild(_pro);

            for (int i = 0; i < lst.Count; i++)
            {
                var t = lst[i];
                if (t == null)
                    continue;

                XmlElement _sel = doc.CreateElement(sProductNode);
                _sel.SetAttribute(sProductStringNode, t.Item1);
                _sel.SetAttribute(sProductlangNode, t.Item2);
                _sel.SetAttribute(sProductGUIDNode, t.Item3);
                _pro.AppendChild(_sel);
            }

            // Saves to a fixed absolute path and replaces any file already there. Save throws if
            // that drive or folder is unavailable.
            string filename = @"D:\MigrationProduct.xml";
            doc.Save(filename);
            Console.WriteLine("XML 已保存至：" + filename);
        }

        /// <summary>
        /// Returns the text of the first AliasName element in the document when it is not blank,
        /// and productName otherwise. productName is not used to choose the alias, so one alias
        /// applies to every product.
        /// </summary>
        public static string GetProductAliasName(string productName, XmlDocument zwProductXML = null)
        {
            if (zwProductXML == null)
            {
                zwProductXML = ZwProductXML.CurrentZwProductXML;
            }

            if (zwProductXML == null)
            {
                return productName;
            }

            // GetElementsByTagName searches the whole document, not only the MigrationProduct
            // section.
            XmlNodeList nl0 = zwProductXML.GetElementsByTagName(sMigrationProductAliasNameNode);
            if (nl0 != null && nl0.Count > 0)
            {
                string strAliasName = nl0[0].InnerText;
                if (string.IsNullOrWhiteSpace(strAliasName) == false)
                {
                    return strAliasName;
                }
            }
            return productName;
        }

        /// <summary>
        /// 从Xml中读取数据
        /// </summary>
        /// <param name="dic">字典</param>
        /// <param name="zwProductXML">XML，如果为null，使用默认XML</param>
        public static void InitialProductVersion(Dictionary<string, string> dic, XmlDocument zwProductXML = null)
        {
            if (dic == null)
                return;

            if (zwProductXML == null)
            {
                zwProductXML = ZwProductXML.CurrentZwProductXML;
            }

            if (zwProductXML == null)
                return;
            if (zwProductXML.HasChildNodes == false)
                return;

            // Mirrors InitialProduct for SupportProductVersion/Version entries. Name is the key
            // and Order is kept as text: Name "2024" with Order "5" gives dic["2024"] = "5". The
            // first value for a key wins.
            XmlNodeList nl0 = zwProductXML.GetElementsByTagName(sSupportProductVersionNode);
            if (nl0 != null && nl0.Count > 0)
            {
                XmlNodeList nls = nl0[0].SelectNodes(sProductVersionNode);
                foreach (XmlNode nd in nls)
                {
                    if (nd == null)
                        continue;
                    if (nd.Attributes == null)
                        continue;
                    if (nd.Attributes[sProductVersionName] == null)
                        continue;
                    if (nd.Attributes[sProductVersionOrder] == null)
                        continue;
                    string strVersion = nd.Attributes[sProductVersionName].Value;
                    string strVersionOrder = nd.Attributes[sProductVersionOrder].Value;
                    if (string.IsNullOrWhiteSpace(strVersion) == true)
                        continue;
                    if (string.IsNullOrWhiteSpace(strVersionOrder) == true)
                        continue;

                    if (dic.ContainsKey(strVersion) == false)
                    {
                        dic.Add(strVersion, strVersionOrder);
                    }
                }
            }
        }

        /// <summary>
        /// 暂时不用：创建XML，用于生成ZwProduct.xml的数据初始化，为以后做打包升级用
        /// </summary>
        /// <param name="lst"></param>
        public static void CreateProductVersion(List<Tuple<string, string>> lst)
        {
            // Same shape as CreateProduct, with Item1 as Name and Item2 as Order under
            // Migration/SupportProductVersion.
            if (lst == null)
                return;

            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(xmldecl);
            XmlElement _root = doc.CreateElement("Migration");
            doc.AppendChild(_root);

            XmlElement _pro = doc.CreateElement(sSupportProductVersionNode);
            _root.AppendChild(_pro);

            for (int i = 0; i < lst.Count; i++)
            {
                var t = lst[i];
                if (t == null)
                    continue;

                XmlElement _sel = doc.CreateElement(sProductVersionNode);
                _sel.SetAttribute(sProductVersionName, t.Item1);
                _sel.SetAttribute(sProductVersionOrder, t.Item2);
                _pro.AppendChild(_sel);
            }

            // Saves to a fixed absolute path and replaces any file already there.
            string filename = @"D:\SurportProduct.xml";
            doc.Save(filename);
            Console.WriteLine("XML 已保存至：" + filename);
        }
    }
}
