/*
 * Resolves the folder names and cached directory paths that hold a CAD host's plotter
 * configuration, and keeps one shared plotter-configuration strategy that saves and resets are
 * forwarded to. PlotterConfigPath.SetOtherCad records CadName and, for the two known names, swaps
 * the strategy held by PlotterConfigHelper. Each path property combines the workspace or app-data
 * root with CadName and the version-dependent folder names, and caches the result on first read.
 * SetOtherCad therefore has to run before any path is read, because a cached path keeps the
 * CadName it was first built with. PlotterConfigHelper also looks up paper sizes, builds and
 * matches raster media names, and patches a PDF plot driver file.
 */
using Welnolia.Tormetro.Core.App;
using Welnolia.Tormetro.Core.Install;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Properties;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Welnolia.Tormetro.Core.Plotter
{
    /// <summary>
    /// cad打印机配置路径，其它cad继承
    /// </summary>
    class PlotterConfigPath
    {
        /// <summary>
        /// Compared with CadName by SetOtherCad using case-sensitive ordinal Equals; once stored,
        /// the name also becomes a subfolder under the workspace and app-data roots.
        /// </summary>
        public static string CNS_GSTAR { get { return "Gstar"; } }
        public static string CNS_ZW { get { return "ZW"; } }
        /// <summary>
        /// Starts empty, so until SetOtherCad runs, Path.Combine with it returns the parent path
        /// unchanged and the paths below point straight at the roots.
        /// </summary>
        public static string CadName { get; private set; } = "";

        /// <summary>
        /// Chooses the sources folder name on every read, from the host company, its version string
        /// and the version flags; it is not cached itself, but the path properties that use it are.
        /// </summary>
        public static string CNS_SOURCES
        {
            get
            {
                // "17.0" must be tested before "17.", or a 17.0 host would fall into the 17.1
                // branch; for example "17.0.5" gives Sources17.0, "17.2" gives Sources17.1, and
                // "24.1" gives Sources24.0. After the versioned branches the flags are tried in
                // order, so a host that sets both IsGStart2023Up and IsGStart2022Up gets
                // Sources23.
                if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("17.0"))
                    return "Sources17.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("17."))
                    return "Sources17.1";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("18."))
                    return "Sources18.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("19."))
                    return "Sources19.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("20."))
                    return "Sources20.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("21."))
                    return "Sources21.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("22."))
                    return "Sources22.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("23."))
                    return "Sources23.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("24."))
                    return "Sources24.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("25."))
                    return "Sources25.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("26."))
                    return "Sources26.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("27."))
                    return "Sources27.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("28."))
                    return "Sources28.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("29."))
                    return "Sources29.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("30."))
                    return "Sources30.0";
                else if (AppHelper.IsGStart2023Up) return "Sources23";
                else if (AppHelper.IsZW2026Up) return "Sources26";
                else if (AppHelper.IsGStart2022Up || AppHelper.IsZW2022Up) return "Sources22";
                else return "Sources";
            }
        }
        /// <summary>
        /// Uses the same branches in the same order as CNS_SOURCES, with a Plotters prefix; the
        /// three chains must stay in step, because the combined paths join their results and a
        /// mismatch would pair folders meant for different versions.
        /// </summary>
        public static string CNS_PLOTTERS
        {
            get
            {
                if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("17.0"))
                    return "Plotters17.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("17."))
                    return "Plotters17.1";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("18."))
                    return "Plotters18.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("19."))
                    return "Plotters19.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("20."))
                    return "Plotters20.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("21."))
                    return "Plotters21.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("22."))
                    return "Plotters22.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("23."))
                    return "Plotters23.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("24."))
                    return "Plotters24.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("25."))
                    return "Plotters25.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("26."))
                    return "Plotters26.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("27."))
                    return "Plotters27.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("28."))
                    return "Plotters28.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("29."))
                    return "Plotters29.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("30."))
                    return "Plotters30.0";
                else if (AppHelper.IsGStart2023Up) return "Plotters23";
                else if (AppHelper.IsZW2026Up) return "Plotters26";
                else if (AppHelper.IsGStart2022Up || AppHelper.IsZW2022Up) return "Plotters22";
                else return "Plotters";
            }
        }
        /// <summary>
        /// Same selection again, giving the temporary folder name with a leading tilde, for example
        /// ~Plotters22 when only the 2022 flag is set.
        /// </summary>
        public static string CNS_PLOTTERS_TEMP
        {
            get
            {
                if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("17.0"))
                    return "~Plotters17.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("17."))
                    return "~Plotters17.1";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("18."))
                    return "~Plotters18.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("19."))
                    return "~Plotters19.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("20."))
                    return "~Plotters20.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("21."))
                    return "~Plotters21.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("22."))
                    return "~Plotters22.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("23."))
                    return "~Plotters23.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("24."))
                    return "~Plotters24.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("25."))
                    return "~Plotters25.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("26."))
                    return "~Plotters26.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("27."))
                    return "~Plotters27.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("28."))
                    return "~Plotters28.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("29."))
                    return "~Plotters29.0";
                else if (AppHelper.AcadInfo.Company == CadCompany.浩辰CAD && AppHelper.AcadInfo.AcadVersion.StartsWith("30."))
                    return "~Plotters30.0";
                else if (AppHelper.IsGStart2023Up) return "~Plotters23";
                else if (AppHelper.IsZW2026Up) return "~Plotters26";
                else if (AppHelper.IsGStart2022Up || AppHelper.IsZW2022Up) return "~Plotters22";
                else return "~Plotters";
            }
        }

        /// <summary>
        /// 其它cad作相对应的修正
        /// </summary>
        /// <param name="name"></param>
        public static void SetOtherCad(string name)
        {
            // CadName is stored even when the name matches neither constant; in that case the
            // current strategy is left as it is, which is AcadPlotterConfig unless it was replaced
            // earlier.
            PlotterConfigPath.CadName = name;
            if (CNS_GSTAR.Equals(CadName))
                PlotterConfigHelper.SetPlotterConfig(new GstarPlotterConfig());
            else if (CNS_ZW.Equals(CadName))
                PlotterConfigHelper.SetPlotterConfig(new ZwPlotterConfig());
        }

        /// <summary>
        /// Null means not yet computed; every cached path below follows the same lazy pattern and
        /// is never cleared, so a later change to CadName or to the host version is not reflected.
        /// </summary>
        static string _plottersSourcePath = null;
        public static string PlottersSourcePath
        {
            get
            {
                // For example, with workspace W, CadName ZW and no version flag set this becomes
                // W\ZW\Plotters.
                if (_plottersSourcePath == null) _plottersSourcePath = Path.Combine(Path.Combine(PathHelper.Workspace, PlotterConfigPath.CadName), PlotterConfigPath.CNS_PLOTTERS);
                return _plottersSourcePath;
            }
        }
        static string _appDataPath = null;
        public static string AppDataPath
        {
            get
            {
                // Per-CAD app-data root that the source, work and temp paths below are built on;
                // with an empty CadName it equals PathHelper.AppDataPath.
                if (_appDataPath == null) _appDataPath = Path.Combine(PathHelper.AppDataPath, PlotterConfigPath.CadName);
                return _appDataPath;
            }
        }
        static string _plottersConfigSourcePathTemp = null;
        public static string PlottersConfigSourcePathTemp
        {
            get
            {
                // Temp folder nested inside the sources folder, for example
                // AppData\ZW\Sources22\~Plotters22.
                if (_plottersConfigSourcePathTemp == null) _plottersConfigSourcePathTemp = Path.Combine(Path.Combine(PlotterConfigPath.AppDataPath, PlotterConfigPath.CNS_SOURCES), PlotterConfigPath.CNS_PLOTTERS_TEMP);
                return _plottersConfigSourcePathTemp;
            }
        }
        static string _plottersConfigSourcePath = null;
        public static string PlottersConfigSourcePath
        {
            get
            {
                // Sources folder under the per-CAD app-data root, for example
                // AppData\ZW\Sources22.
                if (_plottersConfigSourcePath == null) _plottersConfigSourcePath = Path.Combine(AppDataPath, PlotterConfigPath.CNS_SOURCES);
                return _plottersConfigSourcePath;
            }
        }
        static string _plottersConfigSourcePlottersPath = null;
        public static string PlottersConfigSourcePlottersPath
        {
            get
            {
                // Plotters folder inside the sources folder, for example
                // AppData\ZW\Sources22\Plotters22, beside the temp folder built above.
                if (_plottersConfigSourcePlottersPath == null) _plottersConfigSourcePlottersPath = Path.Combine(PlotterConfigPath.PlottersConfigSourcePath, PlotterConfigPath.CNS_PLOTTERS);
                return _plottersConfigSourcePlottersPath;
            }
        }
        static string _plottersWorkPath = null;
        public static string PlottersWorkPath
        {
            get
            {
                // Plotters folder placed directly under the per-CAD app-data root rather than
                // inside the sources folder, for example AppData\ZW\Plotters22.
                if (_plottersWorkPath == null) _plottersWorkPath = Path.Combine(PlotterConfigPath.AppDataPath, PlotterConfigPath.CNS_PLOTTERS);
                return _plottersWorkPath;
            }
        }
        static string _plottersWorkPathTemp = null;
        public static string PlottersWorkPathTemp
        {
            get
            {
                // Sibling of PlottersWorkPath with the tilde-prefixed name, for example
                // AppData\ZW\~Plotters22.
                if (_plottersWorkPathTemp == null) _plottersWorkPathTemp = Path.Combine(PlotterConfigPath.AppDataPath, PlotterConfigPath.CNS_PLOTTERS_TEMP);
                return _plottersWorkPathTemp;
            }
        }
    }

    class PlotterConfigHelper
    {
        /// <summary>
        /// ThreadStatic gives every thread its own copy, which starts as false on each thread, so
        /// setting it on one thread has no effect on the others.
        /// </summary>
        [ThreadStatic]
        internal static bool RequireConfigurationWriteSuccess;//线程内修改配置

        internal static string GetRasterMediaName(string frameName, Size size)
        {
            // The invariant culture keeps a period as the decimal separator. Size holds integers,
            // so F2 always prints two zeros: frame A3 with size 420 x 297 gives "YCT A3 (420.00 x
            // 297.00 mm) [Raster]".
            return string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                "YCT {0} ({1:F2} x {2:F2} mm) [Raster]",
                frameName,
                size.Width,
                size.Height);
        }

        internal static bool MatchesGeneratedMediaSize(string actual, string requested)
        {
            // A null or empty string on either side counts as no match.
            if (string.IsNullOrEmpty(actual) || string.IsNullOrEmpty(requested))
            {
                return false;
            }
            // The last " (" marks the size suffix, and a start of at least 4 leaves room for the
            // "YCT " prefix. Only that suffix is compared, ignoring case, so the frame names may
            // differ: "YCT X (420.00 x 297.00 mm) [raster]" matches "YCT A3 (420.00 x 297.00 mm)
            // [Raster]", where sizeStart is 6.
            int sizeStart = requested.LastIndexOf(" (", StringComparison.Ordinal);
            return sizeStart >= 4 &&
                   actual.StartsWith("YCT ", StringComparison.Ordinal) &&
                   requested.StartsWith("YCT ", StringComparison.Ordinal) &&
                   actual.EndsWith(requested.Substring(sizeStart), StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Paper names mapped to width x height in millimetres; the comparer ignores case, so any
        /// casing of a name finds the same entry.
        /// </summary>
        static Dictionary<string, SizeF> _paperSizeNames = new Dictionary<string, SizeF>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Add throws on a duplicate key, so repeating a name here would make the static
        /// constructor fail and leave the whole class unusable.
        /// </summary>
        static PlotterConfigHelper()
        {
            // Base sizes are stored portrait, with the shorter side as width.
            _paperSizeNames.Add("A0".ToLower(), new SizeF(841, 1189));
            _paperSizeNames.Add("A1".ToLower(), new SizeF(594, 841));
            _paperSizeNames.Add("A2".ToLower(), new SizeF(420, 594));
            _paperSizeNames.Add("A3".ToLower(), new SizeF(297, 420));
            _paperSizeNames.Add("A4".ToLower(), new SizeF(210, 297));
            _paperSizeNames.Add("A5".ToLower(), new SizeF(148, 210));

            _paperSizeNames.Add("B5".ToLower(), new SizeF(176, 250));
            _paperSizeNames.Add("Letter".ToLower(), new SizeF(216, 279));
            _paperSizeNames.Add("Legal".ToLower(), new SizeF(216, 356));
            _paperSizeNames.Add("Tabloid".ToLower(), new SizeF(279, 432));
            _paperSizeNames.Add("LARGE".ToLower(), new SizeF(305, 457));

            // Transverse entries swap the base width and height: B5 at 176 x 250 becomes 250 x
            // 176. Lookups such as "B5" find the lowered key because the comparer ignores case.
            _paperSizeNames.Add("B5.Transverse".ToLower(), new SizeF(_paperSizeNames["B5"].Height, _paperSizeNames["B5"].Width));
            _paperSizeNames.Add("A5.Transverse".ToLower(), new SizeF(_paperSizeNames["A5"].Height, _paperSizeNames["A5"].Width));
            _paperSizeNames.Add("A4.Transverse".ToLower(), new SizeF(_paperSizeNames["A4"].Height, _paperSizeNames["A4"].Width));
            _paperSizeNames.Add("Legal.Transverse".ToLower(), new SizeF(_paperSizeNames["Legal"].Height, _paperSizeNames["Legal"].Width));
            _paperSizeNames.Add("Letter.Transverse".ToLower(), new SizeF(_paperSizeNames["Letter"].Height, _paperSizeNames["Letter"].Width));

            // Landscape entries swap the sides the same way, for example A3.Landscape is 420 x
            // 297. Only B5, A5 and A4 have both variants; A3 to A0 have Landscape only, and Legal
            // and Letter have Transverse only.
            _paperSizeNames.Add("B5.Landscape".ToLower(), new SizeF(_paperSizeNames["B5"].Height, _paperSizeNames["B5"].Width));
            _paperSizeNames.Add("A5.Landscape".ToLower(), new SizeF(_paperSizeNames["A5"].Height, _paperSizeNames["A5"].Width));
            _paperSizeNames.Add("A4.Landscape".ToLower(), new SizeF(_paperSizeNames["A4"].Height, _paperSizeNames["A4"].Width));
            _paperSizeNames.Add("A3.Landscape".ToLower(), new SizeF(_paperSizeNames["A3"].Height, _paperSizeNames["A3"].Width));
            _paperSizeNames.Add("A2.Landscape".ToLower(), new SizeF(_paperSizeNames["A2"].Height, _paperSizeNames["A2"].Width));
            _paperSizeNames.Add("A1.Landscape".ToLower(), new SizeF(_paperSizeNames["A1"].Height, _paperSizeNames["A1"].Width));
            _paperSizeNames.Add("A0.Landscape".ToLower(), new SizeF(_paperSizeNames["A0"].Height, _paperSizeNames["A0"].Width));
        }

        /// <summary>
        /// Returns SizeF.Empty for a null or unknown name, so callers can test IsEmpty instead of
        /// catching errors; "a4.landscape" gives 297 x 210.
        /// </summary>
        public static SizeF GetPaperSize(string paperSizeName)
        {
            if (paperSizeName == null) return SizeF.Empty;
            SizeF size;
            if (_paperSizeNames.TryGetValue(paperSizeName.ToLower(), out size))
                return size;
            return SizeF.Empty;
        }

        /// <summary>
        /// 设置cad
        /// </summary>
        static IPlotterConfig _plotterConfig = new AcadPlotterConfig();
        /// <summary>
        /// 设置打印配置
        /// </summary>
        /// <param name="plotterConfig"></param>
        public static void SetPlotterConfig(IPlotterConfig plotterConfig)
        {
            // Replaces the one static strategy used by every later save and reset call, on every
            // thread.
            _plotterConfig = plotterConfig;
        }
        /// <summary>
        /// 获取打印配置
        /// </summary>
        /// <returns></returns>
        public static IPlotterConfig GetPlotterConfig()
        {
            return _plotterConfig;
        }
        /// <summary>
        /// 保存自定义图框配置
        /// </summary>
        /// <param name="frames"></param>
        /// <param name="padding"></param>
        public static void SaveCustomFrame(FrameCollection frames, Entity.Padding padding)
        {
            // The save runs first, and any exception it throws goes to the caller. The refresh
            // callback runs only when one is set, and its failure is only logged at debug level,
            // so a completed save is not reported as failed.
            _plotterConfig.SaveCustomFrame(frames, padding);
            try
            {
                AppHelper.AcadInfo.RefreshPlotterConfig?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Default.Debug("刷新打印配置失败", ex);
            }
        }
        /// <summary>
        /// 重置打印配置
        /// </summary>
        /// <param name="plotterConfig"></param>
        /// <returns></returns>
        public static bool ResetPlotterConfig(string plotterConfig)
        {
            // Forwards to the current strategy, so the result depends on which configuration
            // SetPlotterConfig installed last.
            return _plotterConfig.ResetPlotterConfig(plotterConfig);
        }
        /// <summary>
        /// 重置打印配置
        /// </summary>
        /// <param name="plottersConfigSourcePlottersPath">plotters对应的配置目录</param>
        /// <param name="plottersSourcePath">cad安装目录plotters目录</param>
        /// <param name="plotterConfig">plotter.pc3</param>
        /// <returns></returns>
        public static bool ResetPlotterConfig(string plottersConfigSourcePlottersPath, string plottersSourcePath, string plotterConfig)
        {
            // Same forwarding as the one-argument overload, with the source and install folders
            // given explicitly.
            return _plotterConfig.ResetPlotterConfig(plottersConfigSourcePlottersPath, plottersSourcePath, plotterConfig);
        }
        /// <summary>
        /// 修复cad2008pdf打印机的驱动
        /// </summary>
        public static bool RepairCad2008PdfHdi()
        {
            // Every handled path returns true; any exception, including a failure to parse the
            // version, is logged and turns into false at the end.
            try
            {
                // The backup keeps the driver's name with an extra extension and sits in the same
                // Drv folder under the application's startup path.
                var hdibak = "pdfplot9.hdi.yctbak";
                var drivepath = Path.Combine(Application.StartupPath, "Drv");
                var hdipathbak = Path.Combine(drivepath, hdibak);
                var hdipath = Path.Combine(drivepath, "pdfplot9.hdi");

                // A driver with a backup beside it is taken as already patched, without checking
                // its version.
                if (File.Exists(hdipathbak) && File.Exists(hdipath))
                {
                    Logger.Default.Info("cad2008pdf打印驱动修复补丁已应用");
                    return true;
                }
                // With no driver present, the 32-bit resource is written as both driver and backup
                // whatever the bitness, so the next run stops at the check above.
                if (!File.Exists(hdipath))
                {
                    Logger.Default.Warn("cad2008pdf打印驱动找不到");
                    File.WriteAllBytes(hdipath, Resources.pdfplot9_hdi_32);
                    File.WriteAllBytes(hdipathbak, Resources.pdfplot9_hdi_32);
                    return true;
                }
                Logger.Default.Info("检查pdf驱动是否需要修复");


                // new Version throws if FileVersion is null or not a plain dotted number, and the
                // catch then returns false.
                var verinfo = FileVersionInfo.GetVersionInfo(hdipath);
                Logger.Default.InfoFormat("cad2008pdf打印机驱动版本：{0}", verinfo.FileVersion);
                var tver = new Version(verinfo.FileVersion);
                if (tver.Major > 9 || (tver.Major == 9 && tver.Minor > 1) ||
                    (tver.Major == 9 && tver.Minor == 1 && tver.Build > 219) ||
                    (tver.Major == 9 && tver.Minor == 1 && tver.Build == 219 && tver.Revision >= 27))
                {
                    Logger.Default.Info("cad2008pdf打印机驱动无需修复");
                    return true;
                }
                Logger.Default.Info("pdf驱动需要修复");
                // Bitness is read from the existing file before it is renamed, so the replacement
                // matches the old driver's 32-bit or 64-bit build.
                var bit = UtilityHelper.GetPEBit(hdipath);
                // The first original is kept: a backup that already exists is never overwritten.
                if (!File.Exists(hdipathbak))
                {
                    Logger.Default.InfoFormat("pdf驱动备份：{0}", hdipathbak);
                    // RenameFile takes only the new file name, so the backup stays in the Drv
                    // folder and the driver path is left free for the write below.
                    FileSystem.RenameFile(hdipath, hdibak);
                }
                // Any result other than Bit32 gets the 64-bit resource written over the driver
                // path.
                File.WriteAllBytes(hdipath, bit == Common.Bit.Bit32 ? Resources.pdfplot9_hdi_32 : Resources.pdfplot9_hdi_64);
                Logger.Default.InfoFormat("pdf驱动修复完成：{0}", bit);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Default.Error("修复cad2008pdf打印驱动失败", ex);
            }
            return false;
        }
    }
}
