namespace WelroVex.Domian
{
    using System;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// The OEM plug-in of an add-on product: the file name it must have, and the static entry it
    /// is started through, Entry.StartExcute(string operation, string importPath), which returns
    /// the OEM data package it wrote for an export (or null).
    /// </summary>
    public static class OEMMigrate
    {
        public const string assemblyName = "OEMMigrate.dll";
        public const string entryType = "OEMMigrate.Entry";
        public const string entryMethod = "StartExcute";
    }

    /// <summary>What the OEM plug-in did in this run.</summary>
    public class OemResut
    {
        public bool Success { get; set; }
        public string Info { get; set; }
        public string ZipFile { get; set; }
    }

    /// <summary>Starts the OEM plug-in of an add-on product (plug-in mode only) and logs what it did.</summary>
    public static class OEMHelper
    {
        private static OemResut sResult = null;

        /// <summary>The extracted OEM data package of an import, handed to the plug-in.</summary>
        public static string ImportPath { get; set; }

        public static OemResut GetOemResut()
        {
            return sResult;
        }

        public static void StartExcute()
        {
            PluginHelper plugin = PluginHelper.GetMigPlugin();
            if (!plugin.IsPlugin || string.IsNullOrEmpty(plugin.PluginPath) || !File.Exists(plugin.PluginPath))
                return;
            sResult = new OemResut();
            try
            {
                Assembly asm = Assembly.LoadFrom(plugin.PluginPath);
                Type type = asm.GetType(OEMMigrate.entryType, true);
                MethodInfo entry = type.GetMethod(OEMMigrate.entryMethod, BindingFlags.Public | BindingFlags.Static,
                    null, new Type[] { typeof(string), typeof(string) }, null);
                if (entry == null)
                    throw new MissingMethodException(OEMMigrate.entryType, OEMMigrate.entryMethod);
                sResult.ZipFile = entry.Invoke(null, new object[] { ZwMigratorApp.GetMigApp().Operation.ToString(), ImportPath }) as string;
                sResult.Success = true;
            }
            catch (Exception ex)
            {
                sResult.Info = (ex is TargetInvocationException && ex.InnerException != null) ? ex.InnerException.Message : ex.Message;
            }
        }

        public static void LogOemInfo()
        {
            ZaldeLixMigrateContext ctx = ZwMigratorApp.GetMigApp().MigrateContext;
            if (sResult == null || ctx == null)
                return;
            if (sResult.Success)
                ctx.LogMedia.RecordOperation(string.Format("OEM,{0},{1}", ZwMigratorApp.GetMigApp().Operation.ToString(), sResult.ZipFile ?? string.Empty), "Operation");
            else
                ctx.LogMedia.RecordError(string.Format("OEM plug-in failed: {0}", sResult.Info));
        }
    }
}
