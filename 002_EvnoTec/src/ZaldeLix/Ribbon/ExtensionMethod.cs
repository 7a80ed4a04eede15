/*
 * Reads alias lists stored on ribbon tabs and panels. A tab's Tag, or the Tag of a panel's Source,
 * must be a Dictionary<string, object> holding a Collection<string> under AliasKey. Any other
 * shape, and any null along the way, gives null from GetAlias and false from HasAlias.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EvnoTec.Windows;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public static class ExtensionMethod
    {
        internal static string AliasKey;
        static ExtensionMethod()
        {
            AliasKey = "Alias";
            AliasKey = "Alias";
        }

        public static Collection<String> GetAlias(this RibbonTab ribbontab)
        {
            if (ribbontab == null || ribbontab.Tag == null) return null;
            return GetAlias(ribbontab.Tag);
        }
        private static Collection<string> GetAlias(Object tag)
        {
            // The entry must be a Collection<string>; a missing key or a different value type
            // gives null.
            if (tag is Dictionary<String, Object> dic)
            {
                dic.TryGetValue(AliasKey, out Object obj);
                return obj as Collection<String>;
            }
            return null;
        }
        public static Boolean HasAlias(this RibbonTab tab, string alias)
        {
            if (tab == null || tab.Tag == null || String.IsNullOrEmpty(alias)) return false;
            var AliasList = GetAlias(tab.Tag);
            // Collection.Contains uses string equality, so "Abc" doesn't match "abc".
            return AliasList?.Contains(alias) ?? false;
        }
        public static Collection<string> GetAlias(this RibbonPanel panel)
        {
            if (panel == null || panel.Source == null || panel.Source.Tag == null) return null;
            return GetAlias(panel.Source.Tag);
        }

    }
}
