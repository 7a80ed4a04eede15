/*
 * Builds and installs custom paper-size plotter configurations for ZWCAD. SaveCustomFrame first
 * seeds a source folder with YCT_*.pc5 and YCT_*.pmp templates from the workspace. CopyToPlotter
 * then clears the YCT_ files from the CAD plotter folder, copies the source set in and patches pc5
 * INI keys. Last, SavePmp rewrites each pmp's "user" section with one paper entry per frame size.
 * MainVersion is cached in a static field shared by all instances, while the plotter path is
 * cached per instance. Every INI write goes through WriteConfigurationValue, and
 * PlotterConfigHelper.RequireConfigurationWriteSuccess decides whether writes are verified and
 * whether errors propagate or are only logged.
 */
namespace Welnolia.Tormetro.Core.Plotter
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using Welnolia.Tormetro.Core.App;
    using Welnolia.Tormetro.Core.Common;
    using Welnolia.Tormetro.Core.Entity;
    using Welnolia.Tormetro.Core.Properties;
    using System.Linq;

    class ZwPlotterConfig : IPlotterConfig
    {
        /// <summary>
        /// Unit suffix read from resources and appended to every paper name written by SavePmp.
        /// </summary>
        private static readonly string MM = Resources.mm;
        /// <summary>
        /// Lazily filled by MainVersion; null means not yet computed.
        /// </summary>
        private static string _mainVersion;
        /// <summary>
        /// Per-instance cache; once set, later calls return it without re-reading the CAD settings.
        /// </summary>
        private string _cadPlotterPath;

        /// <summary>
        ///     获取ZWCAD出图机配置路径
        /// </summary>
        /// <returns></returns>
        public string CadPlotterPath()
        {
            if (_cadPlotterPath != null) return _cadPlotterPath;

            // Default path is AppData\EVNOTEC\<ProductName>\20<MainVersion>\<Lang>\Plotters, so
            // MainVersion "21" gives a "2021" folder.
            var zwCustomizePath = Path.Combine(
                Path.Combine(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        Path.Combine("EVNOTEC", AppHelper.AcadInfo.ProductName)),
                    "20" + MainVersion),
                Path.Combine(AppHelper.AcadInfo.Lang, "Plotters"));

            // Versions below the ZW2026 check use the default path without consulting the printer
            // search list.
            if (!AppHelper.IsZW2026Up)
            {
                _cadPlotterPath = zwCustomizePath;
                return _cadPlotterPath;
            }

            try
            {
                // The printer config setting is a semicolon-separated list; it is upper-cased
                // before splitting so the match below ignores case, and any entry returned from it
                // keeps that upper-cased form.
                var searchCustomizePaths = AppHelper.AcadInfo.PrinterConfigDir().ToUpper().Trim().Split(';')
                    .Select(d => d.Trim()).ToArray();

                // The default folder is preferred whenever it appears anywhere in the search list.
                if (searchCustomizePaths.Contains(zwCustomizePath.ToUpper().Trim()))
                {
                    _cadPlotterPath = zwCustomizePath;
                    return _cadPlotterPath;
                }

                // Otherwise the first listed search path is used.
                if (searchCustomizePaths.Length > 0)
                {
                    _cadPlotterPath = searchCustomizePaths[0];
                    return _cadPlotterPath;
                }

                _cadPlotterPath = zwCustomizePath;
                return _cadPlotterPath;
            }
            catch
            {
                // Any failure reading or parsing the search list falls back to the default folder.
                _cadPlotterPath = zwCustomizePath;
                return _cadPlotterPath;
            }
        }
        /// <summary>
        ///     CAD主版本
        /// </summary>
        private static string MainVersion
        {
            get
            {
                if (_mainVersion == null)
                {
                    // RVersion's first dot-separated part is used only if there are at least two
                    // parts and it has two or more characters; e.g. "21.5" yields "21", while
                    // "9.1" falls back to AcadVersion's first part.
                    var array = AppHelper.AcadInfo.RVersion.Split('.');
                    if (array.Length < 2 || array[0].Length < 2)
                        array = AppHelper.AcadInfo.AcadVersion.Split('.');
                    _mainVersion = array[0];
                }

                return _mainVersion;
            }
        }

        /// <summary>
        /// 保存自定义图框
        /// </summary>
        /// <param name="frames"></param>
        /// <param name="padding"></param>
        public void SaveCustomFrame(FrameCollection frames, Padding padding)
        {
            // The source folder is created before CopyToSource copies into it, and CopyToSource
            // must run before CopyToPlotter, which reads from that folder.
            UtilityHelper.TryAction(() =>
            {
                if (!Directory.Exists(PlotterConfigPath.PlottersConfigSourcePlottersPath))
                    Directory.CreateDirectory(PlotterConfigPath.PlottersConfigSourcePlottersPath);
                CopyToSource();
                CopyToPlotter(frames, padding);
            }, 5, true);
        }

        /// <summary>
        ///     重置出机配置
        /// </summary>
        /// <param name="plotterConfig"></param>
        /// <returns></returns>
        public bool ResetPlotterConfig(string plotterConfig)
        {
            // Uses the standard source and source-plotters folders.
            return ResetPlotterConfig(PlotterConfigPath.PlottersConfigSourcePlottersPath,
                PlotterConfigPath.PlottersSourcePath,
                plotterConfig);
        }

        /// <summary>
        /// Copies one named file from plottersSourcePath over the same name in
        /// plottersConfigSourcePlottersPath. Returns true only when the target's last write time
        /// changed; a missing source, an unchanged time or a swallowed error all give false.
        /// </summary>
        public bool ResetPlotterConfig(string plottersConfigSourcePlottersPath, string plottersSourcePath,
            string plotterConfig)
        {
            try
            {
                var targetFile = Path.Combine(plottersConfigSourcePlottersPath, plotterConfig);
                var sourceFile = Path.Combine(plottersSourcePath, plotterConfig);
                if (File.Exists(sourceFile))
                {
                    if (!Directory.Exists(Path.GetDirectoryName(targetFile)))
                        Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                    // A missing target is given DateTime.MinValue so that a fresh copy always
                    // counts as a change.
                    var originalTime = File.Exists(targetFile) ? File.GetLastWriteTime(targetFile) : DateTime.MinValue;
                    File.Copy(sourceFile, targetFile, true);
                    // File.Copy keeps the source's last write time, so overwriting a file that
                    // already had the same timestamp reports false.
                    if (!originalTime.Equals(File.GetLastWriteTime(targetFile)))
                        return true;
                }
            }
            catch (Exception ex)
            {
                // In strict mode the error propagates; otherwise it is logged and reported, and
                // the method returns false.
                if (PlotterConfigHelper.RequireConfigurationWriteSuccess)
                    throw;

                Logger.Default.Error(ex);
                new Analytics.ExceptionAnalyticsItem(ex, "", false).UploadAsync();
            }

            return false;
        }

        private void CopyToPlotter(FrameCollection frames, Padding padding)
        {
            // The path is resolved once, so the deletes, copies and the later pmp rewrite all use
            // the same folder.
            var plotterPath = CadPlotterPath();

            var pmpPath = Path.Combine(plotterPath, "PMP Files");

            UtilityHelper.TryAction(() =>
            {
                if (!Directory.Exists(plotterPath)) Directory.CreateDirectory(plotterPath);
                // Only YCT_ prefixed configurations are deleted; other plotter files in the folder
                // are left alone.
                var pc5Files = Directory.GetFiles(plotterPath, "YCT_*.pc5");
                foreach (var file in pc5Files)
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(file);

                if (!Directory.Exists(pmpPath)) Directory.CreateDirectory(pmpPath);

                var pmpFiles = Directory.GetFiles(pmpPath, "YCT_*.pmp");
                foreach (var file in pmpFiles) Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(file);

                //复制pc5文件
                pc5Files = Directory.GetFiles(PlotterConfigPath.PlottersConfigSourcePlottersPath, "YCT_*.pc5");
                foreach (var pc5File in pc5Files)
                {
                    if (!Directory.Exists(plotterPath)) Directory.CreateDirectory(plotterPath);

                    var targetPc5 = Path.Combine(plotterPath, Path.GetFileName(pc5File));
                    Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(pc5File, targetPc5, true);
                    // Removing the last four characters drops ".pc5", so YCT_X.pc5 is pointed at
                    // PMP Files\YCT_X.pmp in the plotter folder.
                    var fileInfo = Path.GetFileName(targetPc5);
                    WriteConfigurationValue("Meta", "pmp_filepath",
                        Path.Combine(pmpPath, fileInfo.Remove(fileInfo.Length - 4) + ".pmp"), targetPc5);
                    // The layer and TrueType capture flags follow the current user settings on
                    // every save.
                    WriteConfigurationValue("Retain", "layerinclude", YCTSettings.Instance.PrintLayer ? "1" : "0", targetPc5);
                    WriteConfigurationValue("Retain", "autoopenfile", "0", targetPc5);
                    WriteConfigurationValue("Caps", "truetypetext_caps", YCTSettings.Instance.CaptureAllFont ? "1" : "0",
                        targetPc5);

                    // DeviceName is read from the copied pc5 to choose the driver patch below.
                    var deviceName = UtilityHelper.ReadIni("Standard", "DeviceName", "", targetPc5);
                    // Only a PDF device on major version "20" gets PDFDriver.dll; on "21" only PNG
                    // or JPG devices get the raster driver; all other combinations keep the
                    // template's driver.
                    if (string.Equals(deviceName, "PDF", StringComparison.OrdinalIgnoreCase) && MainVersion == "20")
                    {
                        //PDF Configuration
                        WriteConfigurationValue("Standard", "DriverPath", "PDFDriver.dll", targetPc5);
                        WriteConfigurationValue("Port", "dmDriverExtra", "0", targetPc5);  
                    }
                    else if (MainVersion == "21")
                    {
                        if (string.Equals(deviceName, "PNG", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(deviceName, "JPG", StringComparison.OrdinalIgnoreCase))
                        {
                            //BMP Configuration
                            WriteConfigurationValue("Standard", "DriverPath", "ZwRasterDriver.dll", targetPc5);
                        }
                    }
                }

                //复制PMP文件
                pmpFiles = Directory.GetFiles(PlotterConfigPath.PlottersConfigSourcePlottersPath, "YCT_*.pmp");
                // Pmp files are copied as-is; their paper lists are rewritten after the copy step.
                foreach (var pmpFile in pmpFiles)
                {
                    var targetPmp = Path.Combine(pmpPath, Path.GetFileName(pmpFile));
                    Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(pmpFile, targetPmp, true);
                }
            }, 5, PlotterConfigHelper.RequireConfigurationWriteSuccess);

            // Runs after the copy block, so every YCT_*.pmp now in the plotter folder gets its
            // paper list rewritten with the current frames and padding.
            var pmpFiless = Directory.GetFiles(pmpPath, "YCT_*.pmp");
            foreach (var pmpFile in pmpFiless)
            {
                SavePmp(pmpFile, frames, padding);
            }
        }

        /// <summary>
        ///     复制PMP&PC5到数据目录
        /// </summary>
        private static void CopyToSource()
        {
            UtilityHelper.TryAction(() =>
            {
                // Templates come from Workspace\Zw\<CNS_PLOTTERS>.
                var pc5Files = Directory.GetFiles(
                    Path.Combine(
                        PathHelper.Workspace, Path.Combine("Zw", PlotterConfigPath.CNS_PLOTTERS)),
                    "YCT_*.pc5");
                foreach (var file in pc5Files)
                {
                    var destFile = Path.Combine(PlotterConfigPath.PlottersConfigSourcePlottersPath,
                        Path.GetFileName(file));
                    // Existing source files are kept, so only missing templates are seeded and
                    // earlier changes in the source folder survive.
                    if (!File.Exists(destFile))
                    {
                        Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(file, destFile, true);
                        // Points pmp_filepath at the sibling pmp in the source folder;
                        // CopyToPlotter repoints the installed copy to the plotter folder.
                        WriteConfigurationValue("Meta", "pmp_filepath", destFile.Remove(destFile.Length - 4) + ".pmp",
                            destFile);
                    }
                }

                pc5Files = Directory.GetFiles(
                    Path.Combine(
                        PathHelper.Workspace, Path.Combine("Zw", PlotterConfigPath.CNS_PLOTTERS)),
                    "YCT_*.pmp");
                // The same variable is reused here for the pmp template list.
                foreach (var file in pc5Files)
                {
                    var destFile = Path.Combine(PlotterConfigPath.PlottersConfigSourcePlottersPath,
                        Path.GetFileName(file));
                    if (!File.Exists(destFile))
                    {
                        Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(file, destFile, true);
                    }
                }
            }, 5, PlotterConfigHelper.RequireConfigurationWriteSuccess);
        }

        /// <summary>
        /// In strict mode the value is read back with a null default, so a missing key also fails
        /// the comparison and throws.
        /// </summary>
        private static void WriteConfigurationValue(string section, string key, string value, string path)
        {
            UtilityHelper.WriteIni(section, key, value, path);
            if (PlotterConfigHelper.RequireConfigurationWriteSuccess &&
                UtilityHelper.ReadIni(section, key, null, path) != value)
                throw new IOException("纸张配置写入未生效：" + path + " / " + key);
        }

        /// <summary>
        /// Replaces the "user" paper list of one pmp file with entries built from the frames;
        /// indices run from 0 and userdef_num holds the total.
        /// </summary>
        public static void SavePmp(string pmpName, FrameCollection frames, Padding padding)
        {
            try
            {
                var deviceName = Path.GetFileNameWithoutExtension(pmpName);
                // A raster device is detected by the pmp file name matching Devices.ZPNG or
                // Devices.ZJPG.
                var isRaster = string.Equals(deviceName, Devices.ZPNG, StringComparison.OrdinalIgnoreCase) ||
                               string.Equals(deviceName, Devices.ZJPG, StringComparison.OrdinalIgnoreCase);
                var index = 0;
                // The section is cleared first so entries left by a longer earlier frame list do
                // not survive beyond the new count.
                UtilityHelper.DeleteIniSection("user", pmpName);
                foreach (var frame in frames)
                {
                    var size = frame.MeasurementWithDirection;
                    // Raster devices get a rotated copy of each non-square size; e.g. 420x297 adds
                    // entries for 420x297 and 297x420, using two indices.
                    var sizes = (isRaster && size.Width != size.Height)
                        ? new[] { size, new Size(size.Height, size.Width) }
                        : new[] { size };
                    foreach (var printSize in sizes)
                    {
                    var drawSize = new SizeF(printSize.Width, printSize.Height);

                    // The paper size is the frame size plus padding; e.g. 420x297 with Horizontal
                    // 10 and Vertical 10 gives "UserDefinedMetric (430.00 x 307.00 mm)" when MM is
                    // "mm".
                    drawSize = new SizeF(drawSize.Width + padding.Horizontal, drawSize.Height + padding.Vertical);

                    //增加纸张
                    var paperNme = string.Format("UserDefinedMetric ({0:F2} x {1:F2} {2})", drawSize.Width,
                        drawSize.Height, MM);
                    var localName = isRaster
                        ? PlotterConfigHelper.GetRasterMediaName(frame.MediaName, printSize)
                        : string.Format(
                            "YCT {0} ({1:F2} x {2:F2} {3})",
                            frame.MediaName, printSize.Width, printSize.Height, MM);
                    WriteConfigurationValue("user", "paper_name" + index, paperNme, pmpName);
                    WriteConfigurationValue("user", "paper_local_name" + index, localName, pmpName);
                    WriteConfigurationValue("user", "size_x" + index, drawSize.Width.ToString("F6"), pmpName);
                    WriteConfigurationValue("user", "size_y" + index, drawSize.Height.ToString("F6"), pmpName);
                    // The printable area runs from the lower-left corner (Left, Bottom) to the
                    // upper-right corner (width minus Right, height minus Top).
                    WriteConfigurationValue("user", "llx" + index, padding.Left.ToString("F6"), pmpName);
                    WriteConfigurationValue("user", "lly" + index, padding.Bottom.ToString("F6"), pmpName);
                    WriteConfigurationValue("user", "urx" + index, (drawSize.Width - padding.Right).ToString("F6"),
                        pmpName);
                    WriteConfigurationValue("user", "ury" + index, (drawSize.Height - padding.Top).ToString("F6"),
                        pmpName);

                    WriteConfigurationValue("user", "actual_x" + index, printSize.Width.ToString("F6"), pmpName);
                    WriteConfigurationValue("user", "actual_y" + index, printSize.Height.ToString("F6"), pmpName);

                    // Padding is subtracted back out, so the area equals the frame size; 420x297
                    // gives 124740.000000.
                    WriteConfigurationValue("user", "area" + index,
                        ((drawSize.Width - padding.Horizontal) * (drawSize.Height - padding.Vertical)).ToString("F6"),
                        pmpName);
                    WriteConfigurationValue("user", "Unit" + index, "1", pmpName);

                    Logger.Default.Debug(string.Format("添加图幅：{0}，{1}", paperNme, index));

                    index = index + 1;
                    }
                }

                // Written after the loop, so it counts every entry, rotated copies included; zero
                // frames give 0.
                WriteConfigurationValue("Meta", "userdef_num", index.ToString(), pmpName);
            }
            catch (Exception ex)
            {
                // In strict mode the error propagates; otherwise it is logged, and keys already
                // written stay in the file.
                if (PlotterConfigHelper.RequireConfigurationWriteSuccess)
                    throw;

                Logger.Default.Error(string.Format("保存PMP文件异常：{0}", pmpName), ex);
            }
        }
        
    }
}
