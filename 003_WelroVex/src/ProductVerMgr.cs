/*
 * Keeps a process-wide table from product names to version values, loaded once through
 * ZwProductXML.InitialProductVersion. Unlike ProductGUIDManager, Instance creates the instance
 * itself on first use.
 */
using ZwBase;
using System;
using System.Collections.Generic;

/// ==============================================================
/// 产品具体化版本管理
/// ==============================================================
namespace WelroVex
{
    /// <summary>
    /// local resrouces management framework.
    /// </summary>
    public class ProductVerMgr
    {
        Dictionary<string, string> m_curResSetXml = new Dictionary<string, string>();
        List<Tuple<string, string>> m_curResSetXmlTest = new List<Tuple<string, string>>();

        static readonly System.Globalization.CultureInfo sDefaultCulture = System.Globalization.CultureInfo.CurrentUICulture;
        static ProductVerMgr sResManager = null;

        public static ProductVerMgr Instance()
        {
            if (sResManager == null)
                return LoadResource();
            return sResManager;
        }

        /// <summary> Creates the shared instance if it does not exist yet.</summary>
        public static ProductVerMgr LoadResource()
        {
            if (sResManager == null)
                sResManager = new ProductVerMgr();
            return sResManager;
        }

        /// <summary>
        /// Constructor. Loads the product version entries.
        /// </summary>
        protected ProductVerMgr()
        {
            ZwProductXML.InitialProductVersion(m_curResSetXml, null);
        }

        /// <summary>
        /// Returns string.Empty for a null or empty name but null for a name that is not in the
        /// table. Program passes the result to Convert.ToInt32, where null becomes 0.
        /// </summary>
        public object GetObject(string resName)
        {
            if (string.IsNullOrEmpty(resName) || m_curResSetXml == null)
            {
                return string.Empty;
            }

            if (m_curResSetXml.ContainsKey(resName))
            {
                return m_curResSetXml[resName];
            }
            return null;
        }

        /// <summary>
        /// Hands out the live dictionary, not a copy, so a caller's changes affect every later
        /// GetObject.
        /// </summary>
        public Dictionary<string, string> GetResourceSet()
        {
            return m_curResSetXml;
        }
    }
    
}
