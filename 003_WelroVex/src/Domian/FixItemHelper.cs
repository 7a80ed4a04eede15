namespace WelroVex.Domian
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using Microsoft.Win32;
    using ZwWinBase;
    using ZwXML;

    /// <summary>
    /// A registry value that a migration always sets in the current version's profiles: it stands
    /// at Path below a profile, with the class, name, attributes and value of a registry element.
    /// </summary>
    public class ElementFixItem
    {
        public XMLPath Path { get; set; }
        public string Class { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public Dictionary<string, string> Attributs { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// The fixed items of a migration, read from ZwMigrator.xml:
    /// &lt;FixItem Path="Config" Name="GRIPS" Type="DWord"&gt;2&lt;/FixItem&gt; sets a value in each
    /// profile of the current version; &lt;CustomFile Src="..." Dest="..." BeforeFix="true"/&gt;
    /// copies a file (folder placeholders such as %roamablerootfolder% are taken from the version
    /// migrated from for Src and from the current version for Dest), before or after the fixed
    /// registry items are written.
    /// </summary>
    public static class FixItemHelper
    {
        private static List<ElementFixItem> sFixItems = null;
        private static List<XmlElement> sCustomFiles = null;

        private static ZaldeLixMigrateContext Context { get { return ZwMigratorApp.GetMigApp().MigrateContext; } }

        /// <summary>Reads the fixed items of this run from ZwMigrator.xml.</summary>
        public static void CustomOprate()
        {
            sFixItems = new List<ElementFixItem>();
            sCustomFiles = new List<XmlElement>();
            XmlDocument doc = ZwMigratorXML.AcquireMigrateXML();
            if (doc == null)
                return;
            foreach (XmlElement node in doc.GetElementsByTagName("FixItem"))
            {
                ElementFixItem item = new ElementFixItem
                {
                    Path = new XMLPath(node.GetAttribute("Path")),
                    Class = ZwXMLWin.SystemRegisterDeserializer.s_strItem,
                    Name = node.GetAttribute("Name"),
                    Value = node.InnerText,
                };
                item.Attributs[ZwXMLWin.SystemRegisterDeserializer.s_strAttType] = node.HasAttribute("Type") ? node.GetAttribute("Type") : RegistryValueKind.String.ToString();
                if (node.HasAttribute("ValueCount"))
                    item.Attributs[ZwXMLWin.SystemRegisterDeserializer.s_strAttCount] = node.GetAttribute("ValueCount");
                sFixItems.Add(item);
            }
            foreach (XmlElement node in doc.GetElementsByTagName("CustomFile"))
                sCustomFiles.Add(node);
        }

        /// <summary>Copies the custom files of one pass (before or after FixRegInfo).</summary>
        public static void MigrateCustomFiles(bool bBeforeFix)
        {
            ZaldeLixMigrateContext ctx = Context;
            if (ctx == null)
                return;
            if (sCustomFiles == null)
                CustomOprate();
            if (sCustomFiles.Count == 0)
                return;
            ZwEnvironmentVarHandle from = new ZwEnvironmentVarHandle(MigrateFileUtility.GetZwEnvironmentVariablesFolders(ctx, ZwMigratorApp.GetMigApp().FromVersion, ctx.CurrentLanguage));
            ZwEnvironmentVarHandle to = new ZwEnvironmentVarHandle(MigrateFileUtility.GetZwEnvironmentVariablesFolders(ctx, ctx.CurrentVersion, ctx.CurrentLanguage));
            foreach (XmlElement node in sCustomFiles)
            {
                if (string.Equals(node.GetAttribute("BeforeFix"), "true", StringComparison.OrdinalIgnoreCase) != bBeforeFix)
                    continue;
                try
                {
                    string src = from.Replace(node.GetAttribute("Src"));
                    string dest = to.Replace(node.GetAttribute("Dest"));
                    if (string.IsNullOrEmpty(src) || string.IsNullOrEmpty(dest) || !File.Exists(src))
                        continue;
                    MigrateFileUtility.CopyFile(src, dest, true);
                    ctx.LogMedia.RecordOperation(string.Format("{0},{1},srcFile:{2},destFile:{3}", "CustomFile",
                        ZwMigratorApp.GetMigApp().Operation.ToString(), src, dest), "Operation");
                }
                catch (Exception ex)
                {
                    ExceptionHandlerUtility.HandleSysException(ctx, ex);
                }
            }
        }

        /// <summary>Writes the fixed registry items into every profile of the current version.</summary>
        public static void FixRegInfo()
        {
            ZaldeLixMigrateContext ctx = Context;
            if (ctx == null)
                return;
            if (sFixItems == null)
                CustomOprate();
            if (sFixItems.Count == 0)
                return;
            string profilesEntry = ctx.ZaldeLixProductProfileRegistryEntry(ctx.CurrentVersion, ctx.CurrentLanguage);
            using (RegistryKey profiles = SystemRegistry.OpenRegistry(profilesEntry, true, false))
            {
                if (profiles == null)
                    return;
                foreach (string profile in profiles.GetSubKeyNames())
                    foreach (ElementFixItem item in sFixItems)
                        MigrateRegistryUtility.WriteRegistryFixItem(ctx, item, profilesEntry + "\\" + profile);
            }
        }

        /// <summary>Puts the style file of the version migrated from in place of the current one.</summary>
        public static void MigrateStyleZusFile(string srcFile, string destFile)
        {
            if (string.IsNullOrEmpty(srcFile) || string.IsNullOrEmpty(destFile) || !File.Exists(srcFile))
                return;
            MigrateFileUtility.CopyFile(srcFile, destFile, true);
        }

        /// <summary>
        /// Rewrites the path values under a registry key (and its sub-keys) from the folders of
        /// the version migrated from to the corresponding folders of the current version.
        /// </summary>
        public static void ConfigCorrespondingFilePath(string regKey, List<Tuple<string, string>> tuples, ZaldeLixMigrateContext ctx)
        {
            using (RegistryKey key = SystemRegistry.OpenRegistry(regKey, false, false))
            {
                if (key == null)
                    throw new ArgumentException(string.Format("registry entry does not exist: \"{0}\"", regKey));
                ConfigCorrespondingFilePath(key, tuples);
            }
        }

        private static void ConfigCorrespondingFilePath(RegistryKey key, List<Tuple<string, string>> tuples)
        {
            foreach (string name in key.GetValueNames())
            {
                RegistryValueKind kind = key.GetValueKind(name);
                if (kind == RegistryValueKind.String || kind == RegistryValueKind.ExpandString)
                {
                    string value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames) as string;
                    if (string.IsNullOrEmpty(value))
                        continue;
                    string[] parts = value.Split(';');
                    for (int i = 0; i < parts.Length; i++)
                        if (!string.IsNullOrEmpty(parts[i]))
                            parts[i] = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(parts[i], tuples);
                    string newValue = string.Join(";", parts);
                    if (newValue != value)
                        key.SetValue(name, newValue, kind);
                }
                else if (kind == RegistryValueKind.MultiString)
                {
                    string[] values = key.GetValue(name) as string[];
                    if (values == null)
                        continue;
                    for (int i = 0; i < values.Length; i++)
                        values[i] = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(values[i], tuples);
                    key.SetValue(name, values, kind);
                }
            }
            foreach (string sub in key.GetSubKeyNames())
                using (RegistryKey subKey = key.OpenSubKey(sub, true))
                    if (subKey != null)
                        ConfigCorrespondingFilePath(subKey, tuples);
        }
    }
}
