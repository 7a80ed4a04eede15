/*
 * Holds a process-wide table from names to product strings, loaded once through
 * ZwProductXML.InitialProduct. LoadResource creates the single instance on its first call, while
 * Instance only returns it, so Instance gives null until LoadResource has run. GetString returns
 * an empty string for a null or empty name or for a name that is not in the table.
 */
using System;
using System.Collections.Generic;

namespace WelroVex
{
    /// <summary>
    /// local resrouces management framework.
    /// </summary>
    public class ProductGUIDManager
    {
        Dictionary<string, string> m_curResSetXml = new Dictionary<string, string>();
        List<Tuple<string, string, string>> m_curResSetXmlTest = new List<Tuple<string, string, string>>();

        static readonly System.Globalization.CultureInfo sDefaultCulture = System.Globalization.CultureInfo.CurrentUICulture;
        static ProductGUIDManager sResManager = null;
        public static ProductGUIDManager Instance()
        {
            return sResManager;
        }

        /// <summary> Creates the shared instance if it does not exist yet.</summary>
        public static ProductGUIDManager LoadResource()
        {
            if (sResManager == null)
                 sResManager = new ProductGUIDManager();
            return sResManager;
        }

        /// <summary>
        /// Constructor. Loads the product entries.
        /// </summary>
        protected ProductGUIDManager()
        {
            // The table is filled only here, and later lookups never reload it.
            ZwProductXML.InitialProduct(m_curResSetXml, null);
        }

        public string GetString(string resName)
        {
            if (string.IsNullOrEmpty(resName) || m_curResSetXml == null)
            {
                return string.Empty;
            }

            if (m_curResSetXml.ContainsKey(resName))
            {
                return m_curResSetXml[resName];
            }
            return string.Empty;
        }
    }
}
