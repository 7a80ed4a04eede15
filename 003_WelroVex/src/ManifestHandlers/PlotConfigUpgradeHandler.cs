/*
 * Rewrites plot-configuration (.pc5) files in place so that driver references listed in the map
 * point at their replacement driver names. ConvertPlotConfigFilesToCurrentVersion handles every
 * .pc5 file at the top level of a folder, and ConvertPc5File(ctx, file) handles a single file.
 * Both run only when MigrateFileUtility.IsZwCadVerGtYear accepts the context's current version
 * against 2020, and both pass each file to the private text-replacing ConvertPc5File.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace WelroVex.ManifestHandlers
{
    public class PlotConfigUpgradeHandler
    {
        /// <summary>
        /// Keys are matched as plain, case-sensitive text, so a DriverPath line written with
        /// different spacing or case is left as it is.
        /// </summary>
        private static Dictionary<string, string> pc5File2018To2021Map = new Dictionary<string, string>
        {
            { "DriverPath=PDFDriver.dll", "DriverPath=ZwPDFDriver.dll"},
            { "DriverPath=RasterDriver.dll", "DriverPath=ZwRasterDriver.dll"}
        };

        private static void ConvertPc5File(string pc5File, Dictionary<string, string> map)
        {
            if (!File.Exists(pc5File))
                return;
            var content = File.ReadAllText(pc5File);
            foreach (var pair in map)
            {
                if (content.Contains(pair.Key))
                {
                    content = content.Replace(pair.Key, pair.Value);
                }
            }
            // The file is written back even when no key matched.
            File.WriteAllText(pc5File, content);
        }

        public static void ConvertPlotConfigFilesToCurrentVersion(ZaldeLixMigrateContext ctx, string plotConfigPath)
        {
            if (!Directory.Exists(plotConfigPath))
                return;
            if (MigrateFileUtility.IsZwCadVerGtYear(ctx.CurrentVersion, 2020))
            {
                var pc5Files = MigrateFileUtility.SearchFileByExtName(plotConfigPath, "*.pc5", SearchOption.TopDirectoryOnly);
                foreach (var pc5File in pc5Files)
                {
                    ConvertPc5File(pc5File, pc5File2018To2021Map);
                }
            }
        }

        public static void ConvertPc5File(ZaldeLixMigrateContext ctx, string pc5File)
        {
            // A null context or an unknown current version stops the call before any version check
            // or file access.
            if (ctx == null || ctx.CurrentVersion.key() == ZaldeLixVer.Unkown.key())
                return;
            if (MigrateFileUtility.IsZwCadVerGtYear(ctx.CurrentVersion, 2020))
            {
                ConvertPc5File(pc5File, pc5File2018To2021Map);
            }
        }
    }
}
