/*
 * Holds an installed product's version, language and display name, set once in the constructor.
 * ToString returns the display name, or the word "unkown" when the name is null or empty.
 */
using Microsoft.Win32;
using System;
using ZwBase;
using ZwWinBase;

namespace WelroVex
{
    public class InstalledProductObject
    {
        /// <summary>
        /// The fields have no setters, so the values passed to the constructor never change.
        /// </summary>
        private ZaldeLixVer m_ver = ZaldeLixVer.Unkown;
        private AppLanguage m_lan = AppLanguage.unknow;
        private string m_dispalyname = string.Empty;
        public InstalledProductObject(ZaldeLixVer ver,AppLanguage lan,string dispalyname)
        {
            m_ver = ver;
            m_lan = lan;
            m_dispalyname = dispalyname;
        }
        public ZaldeLixVer Version
        {
            get { return m_ver; }
        }
        public AppLanguage Language
        {
            get { return m_lan; }
        }
        public override string ToString()
        {
            // A null or empty name falls back to a fixed placeholder, so ToString never returns an
            // empty string.
            if (!String.IsNullOrEmpty(m_dispalyname))
                return m_dispalyname;
            else
                return "unkown";
        }
    }
}
