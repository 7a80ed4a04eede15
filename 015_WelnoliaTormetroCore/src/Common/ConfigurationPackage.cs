/*
 * Packs plotter configuration into a zip archive and restores it from one. Export copies the
 * all-users data directory and up to three per-user source directories (plain, CNS_GSTAR and
 * CNS_ZW) into a fresh temporary folder, zips that folder and deletes it. Import unzips an archive
 * into a temporary folder and copies its AllUsers folder over the all-users data path. It then
 * reloads the YCTSettings and FrameCollection singletons, resets the device files for the current
 * CadName from the extracted plotter folders, and saves both singletons. ImportVerified runs
 * Import with PlotterConfigHelper.RequireConfigurationWriteSuccess forced to true.
 */
using System;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using Welnolia.Tormetro.Core.Common.Utility;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Plotter;

namespace Welnolia.Tormetro.Core.Common
{
    internal static class ConfigurationPackage
    {
        public static void ImportVerified(string fileName)
        {
            // The flag is static shared state, so its previous value is captured here and restored
            // in finally; an exception from Import therefore cannot leave it set to true for later
            // callers.
            var requireConfigurationWriteSuccess = PlotterConfigHelper.RequireConfigurationWriteSuccess;
            try
            {
                PlotterConfigHelper.RequireConfigurationWriteSuccess = true;
                Import(fileName);
            }
            finally
            {
                PlotterConfigHelper.RequireConfigurationWriteSuccess = requireConfigurationWriteSuccess;
            }
        }

        public static void Export(string fileName)
        {
            // A GUID in "N" format (32 hex digits, no hyphens) gives every call its own staging
            // folder, so two exports never share temporary files.
            var tempDir = Path.Combine(PathHelper.TempPath, Guid.NewGuid().ToString("N"));
            var for_all_users_folder_name = Path.Combine(tempDir, "AllUsers");
            // The archive layout built here is AllUsers, CNS_SOURCES, CNS_GSTAR/CNS_SOURCES and
            // CNS_ZW/CNS_SOURCES; Import reads back the same names, so renaming any of them breaks
            // round-tripping.
            var min_source_folder_name = Path.Combine(tempDir, PlotterConfigPath.CNS_SOURCES);
            var g_source_folder_name = Path.Combine(Path.Combine(tempDir, PlotterConfigPath.CNS_GSTAR),
                PlotterConfigPath.CNS_SOURCES);
            var z_source_folder_name = Path.Combine(Path.Combine(tempDir, PlotterConfigPath.CNS_ZW),
                PlotterConfigPath.CNS_SOURCES);
            var sourceDir = PathHelper.AllUsersDataPath;
            var minSourceSettingPath = Path.Combine(PathHelper.AppDataPath, PlotterConfigPath.CNS_SOURCES);
            var gSourcesetappPath = Path.Combine(Path.Combine(PathHelper.AppDataPath, PlotterConfigPath.CNS_GSTAR),
                PlotterConfigPath.CNS_SOURCES);
            var zSourcesetappPath = Path.Combine(Path.Combine(PathHelper.AppDataPath, PlotterConfigPath.CNS_ZW),
                PlotterConfigPath.CNS_SOURCES);
            try
            {
                // Each source is copied only when it exists, so a missing directory leaves its
                // folder out of the archive rather than failing; overwrite is true, so existing
                // destination files are replaced.
                if (Directory.Exists(sourceDir))
                {
                    FileSystem.CopyDirectory(sourceDir, for_all_users_folder_name, true);
                }
                if (Directory.Exists(minSourceSettingPath))
                {
                    FileSystem.CopyDirectory(minSourceSettingPath, min_source_folder_name, true);
                }

                if (Directory.Exists(gSourcesetappPath))
                {
                    FileSystem.CopyDirectory(gSourcesetappPath, g_source_folder_name, true);
                }


                if (Directory.Exists(zSourcesetappPath))
                {
                    FileSystem.CopyDirectory(zSourcesetappPath , z_source_folder_name, true);
                }
                // Zipping sits inside the try, so the staging folder is removed even if creating
                // the archive fails.
                ZipHelper.ZipDirectory(fileName, tempDir);
            }
            finally
            {
                // Cleanup errors are swallowed so they neither mask an exception from the copy or
                // zip nor turn a finished export into a failure.
                try
                {
                    if (FileSystem.DirectoryExists(tempDir))
                    {
                        FileSystem.DeleteDirectory(tempDir, DeleteDirectoryOption.DeleteAllContents);
                    }
                }
                catch { }
            }
        }

        public static void Import(string fileName)
        {
            var tempDir = Path.Combine(PathHelper.TempPath, Guid.NewGuid().ToString("N"));

            // On import only the CNS_PLOTTERS subfolder of each sources folder is used, on both
            // the archive side and the app-data side.
            var sources_folder_name = Path.Combine(Path.Combine(tempDir, PlotterConfigPath.CNS_SOURCES), PlotterConfigPath.CNS_PLOTTERS);
            var g_source_folder_name = Path.Combine(Path.Combine(Path.Combine(tempDir, PlotterConfigPath.CNS_GSTAR), PlotterConfigPath.CNS_SOURCES), PlotterConfigPath.CNS_PLOTTERS);
            var z_source_folder_name = Path.Combine(Path.Combine(Path.Combine(tempDir, PlotterConfigPath.CNS_ZW), PlotterConfigPath.CNS_SOURCES), PlotterConfigPath.CNS_PLOTTERS);

            var for_all_users_folder_name = Path.Combine(tempDir, "AllUsers");
            var destDir = PathHelper.AllUsersDataPath;


            var minsourceSettingPath = Path.Combine(Path.Combine(PathHelper.AppDataPath, PlotterConfigPath.CNS_SOURCES), PlotterConfigPath.CNS_PLOTTERS);

            var gSourcesetappPath = Path.Combine(Path.Combine(Path.Combine(PathHelper.AppDataPath, PlotterConfigPath.CNS_GSTAR), PlotterConfigPath.CNS_SOURCES), PlotterConfigPath.CNS_PLOTTERS);

            var zSourcesetappPath = Path.Combine(Path.Combine(Path.Combine(PathHelper.AppDataPath, PlotterConfigPath.CNS_ZW), PlotterConfigPath.CNS_SOURCES), PlotterConfigPath.CNS_PLOTTERS);
            try
            {
                // LastPlotDir is read before the archive's AllUsers data overwrites the stored
                // settings, then written back to the new instance, so this machine's last plot
                // directory survives the import.
                var lastPlotDir = YCTSettings.Instance.LastPlotDir;
                ZipHelper.UnZipFile(fileName, tempDir);
                // There is no existence check here: an archive without an AllUsers folder makes
                // CopyDirectory throw, and no settings are reloaded or saved.
                FileSystem.CopyDirectory(for_all_users_folder_name, destDir, true);
                // Dropping the cached instance keeps the next Instance access from returning the
                // settings object built before the copy.
                YCTSettings.KillInstance();
                YCTSettings.Instance.LastPlotDir = lastPlotDir;
                FrameCollection.Instance.KillInstance();
                FrameCollection.Instance.ReadFromFile();
                // The CadName picks one device set. CNS_GSTAR resets seven .pc3 files from the
                // gstar folders, CNS_ZW resets six .pc5 files from the zw folders, and any other
                // name resets five .pc3 files, plus PNG2 when present, from the plain sources
                // folder.
                if (PlotterConfigPath.CNS_GSTAR.Equals(PlotterConfigPath.CadName))
                {

                    PlotterConfigHelper.ResetPlotterConfig(gSourcesetappPath,g_source_folder_name, Devices.GDWF + ".pc3");
                    PlotterConfigHelper.ResetPlotterConfig(gSourcesetappPath, g_source_folder_name, Devices.GPDF + ".pc3");
                    PlotterConfigHelper.ResetPlotterConfig(gSourcesetappPath, g_source_folder_name, Devices.GPDF_HDI + ".pc3");
                    PlotterConfigHelper.ResetPlotterConfig(gSourcesetappPath, g_source_folder_name, Devices.GPDF_THR + ".pc3");
                    PlotterConfigHelper.ResetPlotterConfig(gSourcesetappPath, g_source_folder_name, Devices.GJPG + ".pc3");
                    PlotterConfigHelper.ResetPlotterConfig(gSourcesetappPath, g_source_folder_name, Devices.GPNG + ".pc3");
                    PlotterConfigHelper.ResetPlotterConfig(gSourcesetappPath, g_source_folder_name, Devices.GSVG + ".pc3");
                }
                else if (PlotterConfigPath.CNS_ZW.Equals(PlotterConfigPath.CadName))
                {

                    PlotterConfigHelper.ResetPlotterConfig(zSourcesetappPath, z_source_folder_name, Devices.ZDWF + ".pc5");
                    PlotterConfigHelper.ResetPlotterConfig(zSourcesetappPath, z_source_folder_name, Devices.ZPDF + ".pc5");
                    PlotterConfigHelper.ResetPlotterConfig(zSourcesetappPath, z_source_folder_name, Devices.ZJPG + ".pc5");
                    PlotterConfigHelper.ResetPlotterConfig(zSourcesetappPath, z_source_folder_name, Devices.ZPNG + ".pc5");
                    PlotterConfigHelper.ResetPlotterConfig(zSourcesetappPath, z_source_folder_name, Devices.ZSVG + ".pc5");
                    PlotterConfigHelper.ResetPlotterConfig(zSourcesetappPath, z_source_folder_name, Devices.ZEPS + ".pc5");
                }
                else
                {
                    PlotterConfigHelper.ResetPlotterConfig(minsourceSettingPath, sources_folder_name, Devices.DWF + ".pc3");
                    PlotterConfigHelper.ResetPlotterConfig(minsourceSettingPath, sources_folder_name, Devices.PDF + ".pc3");
                    PlotterConfigHelper.ResetPlotterConfig(minsourceSettingPath, sources_folder_name, Devices.PLT + ".pc3");
                    PlotterConfigHelper.ResetPlotterConfig(minsourceSettingPath, sources_folder_name, Devices.JPG + ".pc3");
                    PlotterConfigHelper.ResetPlotterConfig(minsourceSettingPath, sources_folder_name, Devices.PNG + ".pc3");

                    // PNG2 is reset only when its .pc3 exists under PlottersSourcePath; that path
                    // is checked, not the extracted archive folder.
                    if (System.IO.File.Exists(System.IO.Path.Combine(PlotterConfigPath.PlottersSourcePath, Devices.PNG2 + ".pc3")))
                    {
                        PlotterConfigHelper.ResetPlotterConfig(minsourceSettingPath, sources_folder_name, Devices.PNG2 + ".pc3");
                    }
                }
                // Saving happens only after every reset returns; an exception before this point
                // skips both saves, but the AllUsers files copied earlier stay overwritten.
                YCTSettings.Instance.Save();
                FrameCollection.Instance.Save();
            }
            finally
            {
                // Cleanup mirrors Export, and its errors are swallowed for the same reason.
                try
                {
                    if (FileSystem.DirectoryExists(tempDir))
                    {
                        FileSystem.DeleteDirectory(tempDir, DeleteDirectoryOption.DeleteAllContents);
                    }
                }
                catch { }
            }
        }
    }
}
