/*
 * Rewrites plotter configuration files (.pc3 and .pmp) so that each frame in a FrameCollection
 * appears as a custom paper size, then deploys them to the plotter work folder. SaveCustomFrame
 * first refreshes the config-source folder from PlottersSourcePath (CopyToSource) and stages a
 * copy in a temp folder. It then points each .pc3 at its same-named .pmp in the work folder
 * (SavePc3), rebuilds each .pmp's media lists (SavePmp), and swaps the staged folder in
 * (ReplaceConfig). V3 .pmp files are edited as JSON objects and older ones as PiaNode trees, using
 * parallel builders that emit matching size, description and size-name entries. Errors are logged
 * and swallowed unless PlotterConfigHelper.RequireConfigurationWriteSuccess is set.
 */
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.App;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Properties;
using Welnolia.Tormetro.PiaNO;
using Welnolia.Tormetro.PiaNO.Plot;

namespace Welnolia.Tormetro.Core.Plotter
{
    /// <summary>
    /// Instance state is limited to the cached plotter path; the file-rewriting steps are static
    /// and share the static encoding cache.
    /// </summary>
    internal class AcadPlotterConfig : IPlotterConfig
    {
        /// <summary>
        /// Lazily filled by the Encoding property and then reused for every later call in the
        /// process.
        /// </summary>
        private static System.Text.Encoding _encoding = null;
        private static readonly string MM = Resources.mm;
        private static readonly string HENGXIANG = Resources.hengxiang;
        private static readonly string ZONGXIANG = Resources.zongxiang;
        /// <summary>
        /// Filled once by CadPlotterPath; whichever fallback produced it is kept for the life of
        /// the instance.
        /// </summary>
        private string _cadPlotterPath = null;

        /// <summary>
        /// Returns the Windows ANSI code page, used to read and write legacy .pc3 files on versions
        /// other than "17.0".
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern uint GetACP();

        /// <summary>
        /// Chosen on first use: UTF-8 when AcadVersion starts with "17.0", otherwise
        /// Encoding.Default. It is used for V3 detection, V3 .pc3/.pmp files and legacy .pmp files,
        /// but not for legacy .pc3 files.
        /// </summary>
        private static System.Text.Encoding Encoding
        {
            get
            {
                if (_encoding == null)
                {
                    _encoding = AppHelper.AcadInfo.AcadVersion.StartsWith("17.0") ?
                        System.Text.Encoding.UTF8 : System.Text.Encoding.Default;
                }

                return _encoding;
            }
        }

        /// <summary>
        /// Not cached; it reads AcadVersion on each access and, outside "17.0", maps the system
        /// ANSI code page from GetACP to an Encoding.
        /// </summary>
        private static System.Text.Encoding LegacyPc3Encoding
        {
            get
            {
                return AppHelper.AcadInfo.AcadVersion.StartsWith("17.0") ?
                    System.Text.Encoding.UTF8 :
                    System.Text.Encoding.GetEncoding((int)GetACP());
            }
        }

        /// <summary>
        /// Three steps, each tried only if the previous one throws: ask AcadInfo for the printer
        /// config directory, then build a per-user application-data path from the startup folder
        /// name, "R" plus RVersion and a fixed "chs\Plotters" tail, and finally use a fresh
        /// GUID-named folder under the temp path. The last fallback is only a path; nothing here
        /// creates that folder.
        /// </summary>
        public string CadPlotterPath()
        {
            if (_cadPlotterPath == null)
            {
                try
                {
                    _cadPlotterPath = AppHelper.AcadInfo.PrinterConfigDir();
                }
                catch
                {
                    try
                    {
                        var appPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        var appName = new DirectoryInfo(System.Windows.Forms.Application.StartupPath).Name;

                        // The folder name comes from the last segment of Application.StartupPath,
                        // so the result depends on where the host program was started from.
                        _cadPlotterPath = Path.Combine(Path.Combine(Path.Combine(appPath, $"Autodesk\\{appName}"), $"R{AppHelper.AcadInfo.RVersion}"), @"chs\Plotters");
                    }
                    catch
                    {
                        _cadPlotterPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                    }
                }
            }

            return _cadPlotterPath;
        }

        /// <summary>
        /// Runs in two phases. The first builds and installs the configuration and wraps every
        /// failure in a new exception. The second deletes same-named .pc3/.pmp files from the other
        /// printer directories CAD reports; its errors are only logged unless writes are required.
        /// The name lists filled in phase one decide what phase two deletes, so phase two deletes
        /// nothing if phase one wrote nothing.
        /// </summary>
        public void SaveCustomFrame(FrameCollection frames, Padding padding)
        {
            var pc3NameList = new List<string>();
            var pmpNameList = new List<string>();

            UtilityHelper.TryAction(() =>
            {
                // The lists are cleared at the start of each attempt so a repeated run of this
                // lambda does not carry names over from a failed one.
                try
                {
                    pc3NameList.Clear();
                    pmpNameList.Clear();

                    // The source folder is refreshed before it is copied into the work temp folder
                    // below, so the staged copy always starts from freshly rewritten source files.
                    CopyToSource();

                    // Any leftover temp folder from an earlier run is removed so stale files are
                    // not staged along with the new ones.
                    if (FileSystem.DirectoryExists(PlotterConfigPath.PlottersWorkPathTemp))
                    {
                        FileSystem.DeleteDirectory(PlotterConfigPath.PlottersWorkPathTemp, DeleteDirectoryOption.DeleteAllContents);
                    }

                    FileSystem.CreateDirectory(PlotterConfigPath.PlottersWorkPathTemp);
                    FileSystem.CopyDirectory(PlotterConfigPath.PlottersConfigSourcePlottersPath, PlotterConfigPath.PlottersWorkPathTemp);

                    var pc3Files = Directory.GetFiles(PlotterConfigPath.PlottersWorkPathTemp, "*.pc3", System.IO.SearchOption.AllDirectories);
                    Exception pc3Exception = null;

                    foreach (var pc3File in pc3Files)
                    {
                        try
                        {
                            // The .pc3 is edited in the temp folder, but its model path is set to
                            // PlottersWorkPath, where the files will sit after ReplaceConfig.
                            SavePc3(pc3File, PlotterConfigPath.PlottersWorkPath);

                            // Names are stored lower-cased so the cleanup phase can match files
                            // case-insensitively with a plain Contains.
                            pc3NameList.Add(FileSystem.GetName(pc3File).ToLower());
                        }
                        catch (Exception ex)
                        {
                            // When writes must succeed, the first failing file aborts the whole
                            // attempt; otherwise the last failure is kept and the loop goes on.
                            if (PlotterConfigHelper.RequireConfigurationWriteSuccess)
                            {
                                throw;
                            }

                            pc3Exception = ex;
                            Logger.Default.Error(nameof(SavePc3) + " error", ex);
                        }
                    }

                    var pmpFiles = Directory.GetFiles(PlotterConfigPath.PlottersWorkPathTemp, "*.pmp", System.IO.SearchOption.AllDirectories);

                    foreach (var pmpFile in pmpFiles)
                    {
                        try
                        {
                            SavePmp(pmpFile, frames, padding);

                            pmpNameList.Add(FileSystem.GetName(pmpFile).ToLower());
                        }
                        catch (Exception ex)
                        {
                            if (PlotterConfigHelper.RequireConfigurationWriteSuccess)
                            {
                                throw;
                            }

                            pc3Exception = ex;
                            Logger.Default.Error(nameof(SavePc3) + " error", ex);
                        }
                    }

                    // Overwrite mode clears the existing work folder first, so the work folder
                    // ends up with exactly the staged files.
                    ReplaceConfig(PlotterConfigPath.PlottersWorkPathTemp, PlotterConfigPath.PlottersWorkPath, true);

                    // A stored failure is rethrown only if no .pc3 or no .pmp was written at all.
                    // For example, with two .pc3 files where one fails and one succeeds and one
                    // .pmp that succeeds, nothing is thrown and the failure stays only in the log.
                    if (pc3NameList.Count < 1 || pmpNameList.Count < 1)
                    {
                        if (pc3Exception != null)
                        {
                            throw pc3Exception;
                        }
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    throw new Exception("打印格式维护出错，无权限操作打印格式文件，请尝试用管理员权限重新启动CAD", ex);
                }
                catch (Exception ex)
                {
                    throw new Exception("打印格式维护出错，可通过重新安装易出图来解决", ex);
                }

            }, 5);

            try
            {
                // Separators are trimmed from both ends so "C:\a\" and "C:\a" compare equal below.
                var paperWorkPath = PlotterConfigPath.PlottersWorkPath.Trim().Trim('\\', '/');
                var paperWorkPathUri = new Uri(paperWorkPath);

                // The directory lists may be null, empty or semicolon-separated; empty segments
                // are dropped when splitting.
                var oldPc3DirList = AppHelper.AcadInfo.PrinterConfigDir?.Invoke();// 可能存在（冲突）路径 也可能有多个值（分号隔开）
                var oldPmpDirList = AppHelper.AcadInfo.PrinterDescDir?.Invoke();

                var oldPc3Paths = new List<string>();
                var oldPmpPaths = new List<string>();

                if (!string.IsNullOrEmpty(oldPc3DirList))
                {
                    oldPc3Paths.AddRange(oldPc3DirList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                }

                if (!string.IsNullOrEmpty(oldPmpDirList))
                {
                    oldPmpPaths.AddRange(oldPmpDirList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                }

                UtilityHelper.TryAction(() =>
                {
                    foreach (var pc3Path in oldPc3Paths)
                    {
                        // A directory is skipped when it is the work folder, compared both as a
                        // case-insensitive string and as a Uri, or when it does not exist. A path
                        // that Uri cannot parse throws, ending the whole cleanup, and the outer
                        // catch then logs or rethrows.
                        if (!pc3Path.Trim().Trim('\\', '/').Equals(paperWorkPath, StringComparison.OrdinalIgnoreCase)
                             && !paperWorkPathUri.Equals(new Uri(pc3Path.Trim().Trim('\\', '/')))
                            && Directory.Exists(pc3Path))
                        {
                            var oldPc3Files = Directory.GetFiles(pc3Path, "*.pc3", System.IO.SearchOption.AllDirectories);

                            foreach (var file in oldPc3Files)
                            {
                                // Only files whose lower-cased names match one just written are
                                // deleted; other plotter files in that directory are left alone.
                                if (pc3NameList.Contains(FileSystem.GetName(file).ToLower()))
                                {
                                    UtilityHelper.TryAction(() =>
                                    {
                                        // The existence check runs inside the lambda so a repeated
                                        // attempt does not fail on a file an earlier attempt
                                        // already removed.
                                        if (FileSystem.FileExists(file))
                                        {
                                            FileSystem.DeleteFile(file);
                                        }
                                    }, 5);
                                }
                            }
                        }
                    }

                    foreach (var pmpPath in oldPmpPaths)
                    {
                        if (!pmpPath.Trim().Trim('\\', '/').Equals(paperWorkPath, StringComparison.OrdinalIgnoreCase)
                             && !paperWorkPathUri.Equals(new Uri(pmpPath.Trim().Trim('\\', '/')))
                            && Directory.Exists(pmpPath))
                        {
                            var oldPmpFiles = Directory.GetFiles(pmpPath, "*.pmp", System.IO.SearchOption.AllDirectories);

                            foreach (var file in oldPmpFiles)
                            {
                                if (pmpNameList.Contains(FileSystem.GetName(file).ToLower()))
                                {
                                    UtilityHelper.TryAction(() =>
                                    {
                                        if (FileSystem.FileExists(file))
                                        {
                                            FileSystem.DeleteFile(file);
                                        }
                                    }, 5);
                                }
                            }
                        }
                    }
                }, 5);
            }
            catch (Exception ex)
            {
                if (PlotterConfigHelper.RequireConfigurationWriteSuccess)
                {
                    throw;
                }

                Logger.Default.Error("Clear pc3 and pmp error", ex);
            }
        }

        /// <summary>
        /// Uses the default source and config-source folders; see the overload for how the result
        /// is computed.
        /// </summary>
        public bool ResetPlotterConfig(string plotterConfig)
        {
            return ResetPlotterConfig(PlotterConfigPath.PlottersConfigSourcePlottersPath, PlotterConfigPath.PlottersSourcePath, plotterConfig);
        }

        /// <summary>
        /// Copies one .pc3 and its same-named .pmp from plottersSourcePath into
        /// plottersConfigSourcePlottersPath, then re-points the copied .pc3 at that .pmp. It
        /// returns true only when either destination file's last-write time changed, including a
        /// file that did not exist before. On failure it returns false after logging and uploading
        /// the error, unless writes are required.
        /// </summary>
        public bool ResetPlotterConfig(string plottersConfigSourcePlottersPath, string plottersSourcePath, string plotterConfig)
        {
            try
            {
                // Assumes a four-character extension: "Plot.pc3" becomes "Plot.pmp". A name
                // shorter than four characters throws here and is handled by the catch below.
                var pmpConfig = plotterConfig.Substring(0, plotterConfig.Length - 4) + ".pmp";

                var destPc3File = Path.Combine(plottersConfigSourcePlottersPath, plotterConfig);
                var destPmpFile = Path.Combine(plottersConfigSourcePlottersPath, pmpConfig);

                var sourcePc3File = Path.Combine(plottersSourcePath, plotterConfig);
                var sourcePmpFile = Path.Combine(plottersSourcePath, pmpConfig);

                // Missing files are recorded as DateTime.MinValue, so a file created by the copy
                // counts as a change in the comparison at the end.
                var destPc3WriteTimeTicks = File.Exists(destPc3File) ? File.GetLastWriteTime(destPc3File) : DateTime.MinValue;
                var destPmpWriteTimeTicks = File.Exists(destPmpFile) ? File.GetLastWriteTime(destPmpFile) : DateTime.MinValue;

                if (!Directory.Exists(plottersConfigSourcePlottersPath))
                {
                    Directory.CreateDirectory(plottersConfigSourcePlottersPath);
                }

                if (File.Exists(sourcePc3File))
                {
                    File.Copy(sourcePc3File, destPc3File, true);
                }

                if (File.Exists(sourcePmpFile))
                {
                    File.Copy(sourcePmpFile, destPmpFile, true);
                }

                // Rewrites only when both files are present, since the .pc3 is pointed at the .pmp
                // beside it.
                if (File.Exists(destPc3File) && File.Exists(destPmpFile))
                {
                    ChangePmpFile(destPc3File, destPmpFile);
                }

                if (!destPc3WriteTimeTicks.Equals(File.Exists(destPc3File) ? File.GetLastWriteTime(destPc3File) : DateTime.MinValue)
                    || !destPmpWriteTimeTicks.Equals(File.Exists(destPmpFile) ? File.GetLastWriteTime(destPmpFile) : DateTime.MinValue))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (PlotterConfigHelper.RequireConfigurationWriteSuccess)
                {
                    throw;
                }

                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }

            return false;
        }

        /// <summary>
        /// Calls SavePc3 with the .pc3's own folder, so its model path points to the .pmp in that
        /// folder; the pmpFile argument itself is not read. Errors are logged and uploaded unless
        /// writes are required.
        /// </summary>
        private static void ChangePmpFile(string pc3File, string pmpFile)
        {
            try
            {
                SavePc3(pc3File, Path.GetDirectoryName(pc3File));
            }
            catch (Exception ex)
            {
                if (PlotterConfigHelper.RequireConfigurationWriteSuccess)
                {
                    throw;
                }

                Logger.Default.Error(ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        /// <summary>
        /// Copies PlottersSourcePath into a fresh temp folder, sets each .pc3's model path to
        /// PlottersConfigSourcePlottersPath, then merges the temp folder into that folder without
        /// overwriting files already there. Those existing files are therefore not replaced by this
        /// method; ResetPlotterConfig is what copies over them.
        /// </summary>
        private static void CopyToSource()
        {
            UtilityHelper.TryAction(() =>
            {
                if (FileSystem.DirectoryExists(PlotterConfigPath.PlottersConfigSourcePathTemp))
                {
                    FileSystem.DeleteDirectory(PlotterConfigPath.PlottersConfigSourcePathTemp, DeleteDirectoryOption.DeleteAllContents);
                }

                FileSystem.CreateDirectory(PlotterConfigPath.PlottersConfigSourcePathTemp);
                FileSystem.CopyDirectory(PlotterConfigPath.PlottersSourcePath, PlotterConfigPath.PlottersConfigSourcePathTemp);

                var pc3Files = Directory.GetFiles(PlotterConfigPath.PlottersConfigSourcePathTemp, "*.pc3", System.IO.SearchOption.AllDirectories);

                foreach (var pc3File in pc3Files)
                {
                    SavePc3(pc3File, PlotterConfigPath.PlottersConfigSourcePlottersPath);
                }

                // Non-overwrite mode only adds files missing from the destination, so a .pc3
                // already in the config-source folder keeps its current content.
                ReplaceConfig(PlotterConfigPath.PlottersConfigSourcePathTemp, PlotterConfigPath.PlottersConfigSourcePlottersPath, false);
            }, 5, false);
        }

        /// <summary>
        /// 替换文件夹
        /// </summary>
        /// <param name="tempDir"></param>
        /// <param name="dir"></param>
        private static void ReplaceConfig(string tempDir, string dir, bool overwrite)
        {
            //判断是否需要删除目录下文件
            if (overwrite)
            {
                try
                {
                    // The deletion runs inside UtilityHelper.TryAction, and its failure is logged
                    // rather than thrown so the fallback below can still run.
                    UtilityHelper.TryAction(() =>
                    {
                        if (FileSystem.DirectoryExists(dir))
                        {
                            FileSystem.DeleteDirectory(dir, DeleteDirectoryOption.DeleteAllContents);
                        }
                    }, 3);//如果打开过CAD配置页面的确会删除失败
                }
                catch (Exception ex)
                {
                    Logger.Default.Error("delete printer config error", ex);
                }
            }

            // Reaching this branch in overwrite mode means the delete above failed and the old
            // folder is still there.
            if (FileSystem.DirectoryExists(dir))
            {
                if (overwrite)
                {
                    foreach (var file in Directory.GetFiles(dir, "*.pmp", System.IO.SearchOption.AllDirectories))
                    {
                        FileSystem.RenameFile(file, Guid.NewGuid().ToString("N"));
                    }

                    foreach (var file in Directory.GetFiles(dir, "*.pc3", System.IO.SearchOption.AllDirectories))
                    {
                        FileSystem.RenameFile(file, Guid.NewGuid().ToString("N"));
                    }
                }

                if (overwrite)
                {
                    FileSystem.CopyDirectory(tempDir, dir, true);
                }
                else
                {
                    CopyDirectory(tempDir, dir);
                }

                // The temp folder is removed only after its contents have been copied, so a failed
                // copy leaves it in place.
                FileSystem.DeleteDirectory(tempDir, DeleteDirectoryOption.DeleteAllContents);
            }
            else
            {
                // RenameDirectory renames in place, so this branch relies on tempDir and dir
                // having the same parent folder, as the temp paths used by the callers must.
                FileSystem.RenameDirectory(tempDir, FileSystem.GetName(dir));
            }
        }

        /// <summary>
        /// Copies only the top-level files of sourceDir; subfolders are ignored and existing
        /// destination files are never replaced. For example, "C:\t\a.pc3" with sourceDir "C:\t"
        /// becomes destDir\a.pc3.
        /// </summary>
        private static void CopyDirectory(string sourceDir, string destDir)
        {
            foreach (var file in Directory.GetFiles(sourceDir))
            {
                var destFile = file.Substring(sourceDir.Length).Trim('\\', '/');

                destFile = Path.Combine(destDir, destFile);

                if (!File.Exists(destFile))
                {
                    FileSystem.CopyFile(file, destFile);
                }
            }
        }

        /// <summary>
        /// V3 files are read and written with the shared Encoding, while legacy files use
        /// LegacyPc3Encoding for both. In both branches the .pmp name is the .pc3 name with its
        /// last four characters replaced ("Plot.pc3" becomes "Plot.pmp"), combined with pmpPath.
        /// Three custom values are copied from YCTSettings.
        /// </summary>
        private static void SavePc3(string pc3FileName, string pmpPath)
        {
            if (PiaFileV3.IsV3(pc3FileName, Encoding))
            {
                var pc3 = new PlotterConfigurationV3(pc3FileName, Encoding);
                pc3.Read();

                var pmpFileName = FileSystem.GetName(pc3FileName);
                pmpFileName = pmpFileName.Remove(pmpFileName.Length - 4) + ".pmp";

                pc3.ModelPath = Path.Combine(pmpPath, pmpFileName);
                pc3.SetCustomValue<bool>("Include_Layer", YCTSettings.Instance.PrintLayer);
                pc3.SetCustomValue<bool>("All_As_Geometry", YCTSettings.Instance.CaptureAllFont);
                // Capture is written as 2 when CaptureFont is set and as 1 otherwise.
                pc3.SetCustomValue<int>("Capture", YCTSettings.Instance.CaptureFont ? 2 : 1);

                pc3.Write(pc3FileName);
                // The return keeps a V3 file from also going through the legacy writer below.
                return;
            }

            var encoding = LegacyPc3Encoding;
            var legacyPc3 = new PlotterConfiguration(pc3FileName, encoding);

            var legacyPmpFileName = FileSystem.GetName(pc3FileName);
            legacyPmpFileName = legacyPmpFileName.Remove(legacyPmpFileName.Length - 4) + ".pmp";

            legacyPc3.ModelPath = Path.Combine(pmpPath, legacyPmpFileName);
            legacyPc3.SetCustomValue("Include_Layer", YCTSettings.Instance.PrintLayer);
            legacyPc3.SetCustomValue("All_As_Geometry", YCTSettings.Instance.CaptureAllFont);
            legacyPc3.SetCustomValue("Capture", YCTSettings.Instance.CaptureFont ? 2 : 1);

            legacyPc3.Write(pc3FileName, encoding);
        }

        /// <summary>
        /// Dispatches on the file format; both branches rebuild the media lists from the same
        /// frames and padding.
        /// </summary>
        private static void SavePmp(string pmpFileName, FrameCollection frames, Padding padding)
        {
            if (PiaFileV3.IsV3(pmpFileName, Encoding))
            {
                SavePmpV3(pmpFileName, frames, padding);
                return;
            }

            SavePmpV2(pmpFileName, frames, padding);
        }

        /// <summary>
        /// Compares the file name without extension, case-insensitively, against the three raster
        /// device names from Devices.
        /// </summary>
        private static bool IsRasterPmp(string file)
        {
            string pmpName = Path.GetFileNameWithoutExtension(file);

            return string.Equals(pmpName, Devices.PNG, StringComparison.OrdinalIgnoreCase)
                || string.Equals(pmpName, Devices.PNG2, StringComparison.OrdinalIgnoreCase)
                || string.Equals(pmpName, Devices.JPG, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Selects devices that get both orientations of each non-square frame: raster devices, the
        /// PLT device, and the PDF device when AcadVersion starts with "17.0" or "17.1".
        /// </summary>
        private static bool NeedsBothPaperOrientations(string file)
        {
            string pmpName = Path.GetFileNameWithoutExtension(file);
            string acadVersion = AppHelper.AcadInfo.AcadVersion;
            bool acad2021PdfPaperSizeCheck = (acadVersion.StartsWith("17.0") || acadVersion.StartsWith("17.1"))
                && string.Equals(pmpName, Devices.PDF, StringComparison.OrdinalIgnoreCase);

            return IsRasterPmp(file)
                || string.Equals(pmpName, Devices.PLT, StringComparison.OrdinalIgnoreCase)
                || acad2021PdfPaperSizeCheck;
        }

        /// <summary>
        /// Adds the padding to each side length and multiplies by 10, rounding to whole pixels. For
        /// example, 420 x 297 with Horizontal 10 and Vertical 10 gives 4300 x 3070.
        /// </summary>
        private static Size GetRasterPixelSize(System.Drawing.Size size, Padding padding)
        {
            return new Size(
                (int)Math.Round(((double)size.Width + padding.Horizontal) * 10d),
                (int)Math.Round(((double)size.Height + padding.Vertical) * 10d));
        }

        /// <summary>
        /// Uses the invariant culture, so 4300 x 3070 gives "UserDefinedRaster (4300.00 x
        /// 3070.00Pixels)" whatever the user's locale; this string also serves as the duplicate
        /// key.
        /// </summary>
        private static string GetRasterPaperName(Size pixels)
        {
            return string.Format(CultureInfo.InvariantCulture, "UserDefinedRaster ({0:F2} x {1:F2}Pixels)", pixels.Width, pixels.Height);
        }

        /// <summary>
        /// With pixels 4300 x 3070 and 5 on each side of the padding, this gives "UserDefinedRaster
        /// Landscape 4300.00W x 3070.00H - (50, 50) x (4249, 3019) =13201000 Pixels". The product
        /// is computed as long so large pixel counts do not overflow int.
        /// </summary>
        private static string GetRasterDescriptionName(Size pixels, Padding padding)
        {
            return string.Format(CultureInfo.InvariantCulture, "UserDefinedRaster {0} {1:F2}W x {2:F2}H - ({3}, {4}) x ({5}, {6}) ={7} Pixels",
                pixels.Width > pixels.Height ? "Landscape" : "Portrait",
                pixels.Width,
                pixels.Height,
                Math.Round(padding.Left * 10d),
                Math.Round(padding.Bottom * 10d),
                pixels.Width - Math.Round(padding.Right * 10d) - 1,
                pixels.Height - Math.Round(padding.Top * 10d) - 1,
                (long)pixels.Width * pixels.Height);
        }

        /// <summary>
        /// Reads the JSON-backed .pmp, creates any missing udm/media/size/description/source
        /// objects, empties the size and description lists and the optional roll size_names list,
        /// and refills them from the frames. The file is then written back to its own path.
        /// </summary>
        private static void SavePmpV3(string pmpFileName, FrameCollection frames, Padding padding)
        {
            var pmp = new PlotterModelParametersV3(pmpFileName, Encoding);
            pmp.Read();

            //更新上次写入的路径
            pmp.UserDefinedModelPathname = pmpFileName;

            var udmNode = pmp["udm"] as Newtonsoft.Json.Linq.JObject;

            if (udmNode == null)
            {
                udmNode = new Newtonsoft.Json.Linq.JObject();
                pmp.Add("udm", udmNode);
            }

            var mediaNode = udmNode["media"] as Newtonsoft.Json.Linq.JObject;
            if (mediaNode == null)
            {
                mediaNode = new Newtonsoft.Json.Linq.JObject();
                udmNode.Add("media", mediaNode);
            }

            var sizeNode = mediaNode["size"] as Newtonsoft.Json.Linq.JObject;
            if (sizeNode == null)
            {
                sizeNode = new Newtonsoft.Json.Linq.JObject();
                mediaNode.Add("size", sizeNode);
            }

            var descriptionNode = mediaNode["description"] as Newtonsoft.Json.Linq.JObject;
            if (descriptionNode == null)
            {
                descriptionNode = new Newtonsoft.Json.Linq.JObject();
                mediaNode.Add("description", descriptionNode);
            }

            var sourceNode = mediaNode["source"] as Newtonsoft.Json.Linq.JObject;
            if (sourceNode == null)
            {
                sourceNode = new Newtonsoft.Json.Linq.JObject();
                mediaNode.Add("source", sourceNode);
            }

            Newtonsoft.Json.Linq.JObject rollSource1Node = null;
            Newtonsoft.Json.Linq.JObject entryNode = null;
            Newtonsoft.Json.Linq.JObject rollNode = null;
            Newtonsoft.Json.Linq.JObject sizeNamesNode = null;

            // The size_names list is looked up only if the whole Roll_Source_1/entry/36_INCH_ROLL
            // chain already exists; none of it is created, so a file without it gets no size-name
            // entries.
            if (sourceNode != null)
            {
                rollSource1Node = sourceNode["Roll_Source_1"] as Newtonsoft.Json.Linq.JObject;

                if (rollSource1Node != null)
                {
                    entryNode = rollSource1Node["entry"] as Newtonsoft.Json.Linq.JObject;

                    if (entryNode != null)
                    {
                        rollNode = entryNode["36_INCH_ROLL"] as Newtonsoft.Json.Linq.JObject;

                        if (rollNode != null)
                        {
                            sizeNamesNode = rollNode["size_names"] as Newtonsoft.Json.Linq.JObject;
                        }
                    }
                }
            }

            // Clearing replaces all previous custom sizes, so the lists hold exactly the entries
            // added below.
            sizeNode.RemoveAll();
            descriptionNode.RemoveAll();
            sizeNamesNode?.RemoveAll();

            // The index is shared by the three lists, so entry "0" in size, description and
            // size_names all describe the same paper.
            var index = 0;
            var existsNodeNames = new List<string>();

            foreach (var item in frames)
            {
                var szSystem = item.MeasurementWithDirection;

                // A 420 x 297 frame on such a device adds 420 x 297 and 297 x 420; a square frame
                // adds only one size.
                var sizes = NeedsBothPaperOrientations(pmpFileName) && szSystem.Width != szSystem.Height ?
                    new Size[] { szSystem, new Size(szSystem.Height, szSystem.Width) } :
                    new Size[] { szSystem };

                foreach (var size in sizes)
                {
                    Newtonsoft.Json.Linq.JObject sNode;

                    var raster = IsRasterPmp(pmpFileName);
                    sNode = CreateSizeNodeV3(item.MediaName, size, padding, raster, out var mediaName);

                    // The paper name is the duplicate key, so two frames whose padded sizes match
                    // produce one entry, and the index grows only for new ones to keep the keys
                    // consecutive.
                    if (!existsNodeNames.Contains(mediaName))
                    {
                        existsNodeNames.Add(mediaName);

                        sizeNode.Add(index.ToString(), sNode);

                        sNode = CreateDescriptionNodeV3(size, padding, raster);
                        descriptionNode.Add(index.ToString(), sNode);

                        sNode = CreateSizeNamesNodeV3(size, padding, raster);
                        sizeNamesNode?.Add(index.ToString(), sNode);

                        index++;
                    }
                }
            }

            pmp.Write(pmpFileName);
        }

        /// <summary>
        /// Returns the entry and, through name, the paper name used as the duplicate key. Metric
        /// sizes are the frame size plus padding: 420 x 297 with Horizontal 10 and Vertical 10
        /// gives the name "UserDefinedMetric (430.00 x 307.00 {MM})", while localized_name keeps
        /// the unpadded 420.00 x 297.00. Raster sizes use group 16 and metric sizes group 15.
        /// </summary>
        private static Newtonsoft.Json.Linq.JObject CreateSizeNodeV3(string localName, Size size, Padding padding, bool raster, out string name)
        {
            var powerSize = new SizeF(size.Width, size.Height);
            powerSize = new SizeF(powerSize.Width + padding.Horizontal, powerSize.Height + padding.Vertical);

            var sNode = new Newtonsoft.Json.Linq.JObject();

            if (raster)
            {
                var powerPixels = GetRasterPixelSize(size, padding);

                name = GetRasterPaperName(powerPixels);

                sNode.Add("caps_type", 2);
                sNode.Add("name", name);
                sNode.Add("localized_name", PlotterConfigHelper.GetRasterMediaName(localName, size));
                sNode.Add("media_description_name", GetRasterDescriptionName(powerPixels, padding));
                sNode.Add("media_group", 16);
                // For raster paper, orientation follows the padded pixel size; the metric branch
                // below uses the unpadded frame size.
                sNode.Add("landscape_mode", powerPixels.Width > powerPixels.Height);

                return sNode;
            }

            // These interpolated strings use the current culture, unlike the raster names, which
            // use the invariant one.
            name = $"UserDefinedMetric ({powerSize.Width:F2} x {powerSize.Height:F2} {MM})";

            sNode.Add("caps_type", 2);
            sNode.Add("name", name);

            sNode.Add("localized_name", $"YCT {localName} ({size.Width:F2} x {size.Height:F2} {MM})");

            sNode.Add("media_description_name", $"UserDefinedMetric {(size.Width > size.Height ? HENGXIANG : ZONGXIANG)} {powerSize.Width:F2}W x {powerSize.Height:F2}H - (0, 0) x ({powerSize.Width}, {powerSize.Height})");
            sNode.Add("media_group", 15);
            sNode.Add("landscape_mode", size.Width > size.Height);
            return sNode;
        }

        /// <summary>
        /// Builds the bounds for one paper. In the metric case with a 430 x 307 padded size and 5
        /// on each side, the printable box runs from (5, 5) to (425, 302) and printable_area is
        /// (430 - Horizontal) x (307 - Vertical).
        /// </summary>
        private static Newtonsoft.Json.Linq.JObject CreateDescriptionNodeV3(Size size, Padding padding, bool raster)
        {
            var powerSize = new SizeF(size.Width, size.Height);
            powerSize = new SizeF(powerSize.Width + padding.Horizontal, powerSize.Height + padding.Vertical);

            var dNode = new Newtonsoft.Json.Linq.JObject();

            // Raster bounds are in pixels and end at the last pixel index. With 4300 x 3070 and 5
            // on each side, urx is 4300 - 50 - 1 = 4249 and the area is 4199 x 2969 = 12466831.
            if (raster)
            {
                var pixels = GetRasterPixelSize(size, padding);

                dNode.Add("caps_type", 2);
                dNode.Add("name", GetRasterDescriptionName(pixels, padding));
                dNode.Add("media_bounds_urx", (double)pixels.Width);
                dNode.Add("media_bounds_ury", (double)pixels.Height);
                dNode.Add("printable_bounds_llx", Math.Round(padding.Left * 10d));
                dNode.Add("printable_bounds_lly", Math.Round(padding.Bottom * 10d));
                dNode.Add("printable_bounds_urx", pixels.Width - Math.Round(padding.Right * 10d) - 1);
                dNode.Add("printable_bounds_ury", pixels.Height - Math.Round(padding.Top * 10d) - 1);
                dNode.Add("printable_area", (pixels.Width - Math.Round(padding.Horizontal * 10d) - 1) * (pixels.Height - Math.Round(padding.Vertical * 10d) - 1));
                dNode.Add("dimensional", false);

                return dNode;
            }

            dNode.Add("caps_type", 2);
            dNode.Add("name", $"UserDefinedMetric {(size.Width > size.Height ? HENGXIANG : ZONGXIANG)} {powerSize.Width:F2}W x {powerSize.Height:F2}H - (0, 0) x ({powerSize.Width}, {powerSize.Height})");
            dNode.Add("media_bounds_urx", powerSize.Width);
            dNode.Add("media_bounds_ury", powerSize.Height);
            dNode.Add("printable_bounds_llx", padding.Left);
            dNode.Add("printable_bounds_lly", padding.Bottom);
            dNode.Add("printable_bounds_urx", powerSize.Width - padding.Right);
            dNode.Add("printable_bounds_ury", powerSize.Height - padding.Top);
            dNode.Add("printable_area", (powerSize.Width - padding.Horizontal) * (powerSize.Height - padding.Vertical));
            dNode.Add("dimensional", true);
            return dNode;
        }

        /// <summary>
        /// Holds only the paper name and caps_type, and its name matches the one produced by
        /// CreateSizeNodeV3 for the same size.
        /// </summary>
        private static Newtonsoft.Json.Linq.JObject CreateSizeNamesNodeV3(Size size, Padding padding, bool raster)
        {
            var powerSize = new SizeF(size.Width, size.Height);
            powerSize = new SizeF(powerSize.Width + padding.Horizontal, powerSize.Height + padding.Vertical);

            var sNode = new Newtonsoft.Json.Linq.JObject();

            if (raster)
            {
                var powerPixels = GetRasterPixelSize(size, padding);

                sNode.Add("name", GetRasterPaperName(powerPixels));
                sNode.Add("caps_type", 2);

                return sNode;
            }

            sNode.Add("name", $"UserDefinedMetric ({powerSize.Width:F2} x {powerSize.Height:F2} {MM})");
            sNode.Add("caps_type", 2);

            return sNode;
        }

        /// <summary>
        /// Same procedure as SavePmpV3 for the older tree format: missing
        /// udm/media/size/description/source nodes are created with their NodeName set, the lists
        /// are cleared and refilled, and the file is written with the shared Encoding.
        /// </summary>
        private static void SavePmpV2(string pmpFileName, FrameCollection frames, Padding padding)
        {
            var pmp = new PlotterModelParameters();
            pmp.Read(pmpFileName, Encoding);

            var udmNode = pmp["udm"];

            if (udmNode == null)
            {
                udmNode = new PiaNode();
                udmNode.NodeName = "udm";
                pmp.AddChildNode(udmNode);
            }

            var mediaNode = udmNode["media"];
            if (mediaNode == null)
            {
                mediaNode = new PiaNode();
                mediaNode.NodeName = "media";
                udmNode.AddChildNode(mediaNode);
            }

            var sizeNode = mediaNode["size"];
            if (sizeNode == null)
            {
                sizeNode = new PiaNode();
                sizeNode.NodeName = "size";
                mediaNode.AddChildNode(sizeNode);
            }

            var descriptionNode = mediaNode["description"];
            if (descriptionNode == null)
            {
                descriptionNode = new PiaNode();
                descriptionNode.NodeName = "description";
                mediaNode.AddChildNode(descriptionNode);
            }

            var sourceNode = mediaNode["source"];
            if (sourceNode == null)
            {
                sourceNode = new PiaNode();
                sourceNode.NodeName = "source";
                mediaNode.AddChildNode(sourceNode);
            }

            // Only sizeNamesNode needs an initial null; the other three are read only inside the
            // branch that assigns them.
            PiaNode rollSource1Node, entryNode, rollNode, sizeNamesNode = null;

            if (sourceNode != null)
            {
                rollSource1Node = sourceNode["Roll_Source_1"];

                if (rollSource1Node != null)
                {
                    entryNode = rollSource1Node["entry"];

                    if (entryNode != null)
                    {
                        rollNode = entryNode["36_INCH_ROLL"];

                        if (rollNode != null)
                        {
                            sizeNamesNode = rollNode["size_names"];
                        }
                    }
                }
            }

            sizeNode.ClearChildNodes();
            descriptionNode.ClearChildNodes();
            sizeNamesNode?.ClearChildNodes();

            var index = 0;
            var existsNodeNames = new List<string>();

            foreach (var item in frames)
            {
                var szSystem = item.MeasurementWithDirection;

                var sizes = NeedsBothPaperOrientations(pmpFileName) && szSystem.Width != szSystem.Height ?
                    new Size[] { szSystem, new Size(szSystem.Height, szSystem.Width) } :
                    new Size[] { szSystem };

                foreach (var size in sizes)
                {
                    PiaNode sNode;

                    var raster = IsRasterPmp(pmpFileName);
                    sNode = CreateSizeNodeV2(item.MediaName, size, padding, raster, out string mediaName);

                    if (!existsNodeNames.Contains(mediaName))
                    {
                        existsNodeNames.Add(mediaName);

                        // Child nodes are keyed by NodeName, so the index string is set before
                        // each of the three adds to keep the lists aligned.
                        sNode.NodeName = index.ToString();
                        sizeNode.AddChildNode(sNode);

                        sNode = CreateDescriptionNodeV2(size, padding, raster);
                        sNode.NodeName = index.ToString();
                        descriptionNode.AddChildNode(sNode);

                        sNode = CreateSizeNamesNodeV2(size, padding, raster);
                        sNode.NodeName = index.ToString();
                        sizeNamesNode?.AddChildNode(sNode);

                        index++;
                    }
                }
            }

            pmp.Write(pmpFileName, Encoding);
        }

        /// <summary>
        /// Mirrors CreateSizeNodeV3, but every value is a string, the keys carry a "_str" suffix
        /// and booleans are written as "TRUE"/"FALSE".
        /// </summary>
        private static PiaNode CreateSizeNodeV2(string localName, Size size, Padding padding, bool raster, out string name)
        {
            var szPower = new SizeF(size.Width, size.Height);
            szPower = new SizeF(szPower.Width + padding.Horizontal, szPower.Height + padding.Vertical);

            var sNode = new PiaNode();

            if (raster)
            {
                var szPixels = GetRasterPixelSize(size, padding);

                name = GetRasterPaperName(szPixels);

                sNode.AddValue("caps_type", "2");
                sNode.AddValue("name_str", name);
                sNode.AddValue("localized_name_str",
                    PlotterConfigHelper.GetRasterMediaName(localName, size));
                sNode.AddValue("media_description_name_str", GetRasterDescriptionName(szPixels, padding));
                sNode.AddValue("media_group", "16");

                sNode.AddValue("landscape_mode", szPixels.Width > szPixels.Height ? "TRUE" : "FALSE");

                return sNode;
            }

            name = $"UserDefinedMetric ({szPower.Width:F2} x {szPower.Height:F2} {MM})";

            sNode.AddValue("caps_type", "2");
            sNode.AddValue("name_str", name);
            sNode.AddValue("localized_name_str", $"YCT {localName} ({size.Width:F2} x {size.Height:F2} {MM})");
            sNode.AddValue("media_description_name_str", $"UserDefinedMetric {(size.Width > size.Height ? HENGXIANG : ZONGXIANG)} {szPower.Width:F2}W x {szPower.Height:F2}H - (0, 0) x ({szPower.Width}, {szPower.Height})");
            sNode.AddValue("media_group", "15");
            sNode.AddValue("landscape_mode", size.Width > size.Height ? "TRUE" : "FALSE");

            return sNode;
        }

        /// <summary>
        /// Mirrors CreateDescriptionNodeV3 with string values to one decimal place. Raster numbers
        /// use the invariant culture; the metric numbers below use the current culture through
        /// string.Format.
        /// </summary>
        private static PiaNode CreateDescriptionNodeV2(Size size, Padding padding, bool raster)
        {
            var szPower = new SizeF(size.Width, size.Height);
            szPower = new SizeF(szPower.Width + padding.Horizontal, szPower.Height + padding.Vertical);

            var dNode = new PiaNode();

            if (raster)
            {
                var szPixels = GetRasterPixelSize(size, padding);

                dNode.AddValue("caps_type", "2");
                dNode.AddValue("name_str", GetRasterDescriptionName(szPixels, padding));
                dNode.AddValue("media_bounds_urx",
                    szPixels.Width.ToString("F1", CultureInfo.InvariantCulture));
                dNode.AddValue("media_bounds_ury",
                    szPixels.Height.ToString("F1", CultureInfo.InvariantCulture));
                dNode.AddValue("printable_bounds_llx",
                    (Math.Round(padding.Left * 10d)).ToString("F1", CultureInfo.InvariantCulture));
                dNode.AddValue("printable_bounds_lly",
                    (Math.Round(padding.Bottom * 10d)).ToString("F1", CultureInfo.InvariantCulture));
                dNode.AddValue("printable_bounds_urx",
                    (szPixels.Width - Math.Round(padding.Right * 10d) - 1).ToString("F1", CultureInfo.InvariantCulture));
                dNode.AddValue("printable_bounds_ury",
                    (szPixels.Height - Math.Round(padding.Top * 10d) - 1).ToString("F1", CultureInfo.InvariantCulture));
                // The pixel area is computed in double, so large rasters do not overflow before
                // being formatted.
                dNode.AddValue("printable_area",
                    ((szPixels.Width - Math.Round(padding.Horizontal * 10d) - 1) * (szPixels.Height - Math.Round(padding.Vertical * 10d) - 1))
                    .ToString("F1", CultureInfo.InvariantCulture));
                dNode.AddValue("dimensional", "FALSE");

                return dNode;
            }

            dNode.AddValue("caps_type", "2");
            dNode.AddValue("name_str", $"UserDefinedMetric {(size.Width > size.Height ? HENGXIANG : ZONGXIANG)} {szPower.Width:F2}W x {szPower.Height:F2}H - (0, 0) x ({szPower.Width}, {szPower.Height})");
            dNode.AddValue("media_bounds_urx", string.Format("{0:F1}", szPower.Width));
            dNode.AddValue("media_bounds_ury", string.Format("{0:F1}", szPower.Height));
            dNode.AddValue("printable_bounds_llx", string.Format("{0:F1}", padding.Left));
            dNode.AddValue("printable_bounds_lly", string.Format("{0:F1}", padding.Bottom));
            dNode.AddValue("printable_bounds_urx", string.Format("{0:F1}", szPower.Width - padding.Right));
            dNode.AddValue("printable_bounds_ury", string.Format("{0:F1}", szPower.Height - padding.Top));
            dNode.AddValue("printable_area", string.Format("{0:F1}", (szPower.Width - padding.Horizontal) * (szPower.Height - padding.Vertical)));
            dNode.AddValue("dimensional", "TRUE");

            return dNode;
        }

        /// <summary>
        /// Mirrors CreateSizeNamesNodeV3; name_str must equal the name_str of the size entry with
        /// the same index.
        /// </summary>
        private static PiaNode CreateSizeNamesNodeV2(Size size, Padding padding, bool raster)
        {
            var szPower = new SizeF(size.Width, size.Height);
            szPower = new SizeF(szPower.Width + padding.Horizontal, szPower.Height + padding.Vertical);

            var sNode = new PiaNode();

            if (raster)
            {
                var szPixels = GetRasterPixelSize(size, padding);

                sNode.AddValue("name_str", GetRasterPaperName(szPixels));
                sNode.AddValue("caps_type", "2");

                return sNode;
            }

            sNode.AddValue("name_str", $"UserDefinedMetric ({szPower.Width:F2} x {szPower.Height:F2} {MM})");
            sNode.AddValue("caps_type", "2");

            return sNode;
        }
    }
}
