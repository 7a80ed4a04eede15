/*
 * Looks up a product GUID string from ProductGUIDManager, using a key built from the version value
 * and the language name.
 */
using System;
using System.Text;

namespace WelroVex
{
    public static class ZwCADProductId
    {      
        public static string ProductID(ZaldeLixVer ver, AppLanguage lan)
        {
            ProductGUIDManager pgm = ProductGUIDManager.Instance();

            // When the version value contains "_SP" in any letter case, its last four characters
            // are cut before "_" and the language name are appended.
            if(-1 != ver.value().IndexOf("_SP", StringComparison.CurrentCultureIgnoreCase))
                return pgm.GetString(ver.value().Remove(ver.value().Length - 4, 4) + @"_" + lan.ToString());//ZWCAD2014_SP0
            return pgm.GetString(ver.value() + @"_" + lan.ToString());
        }
    }
}
