// Stand-in for the CAD host's plot settings validator (EvnoTec.ZaldeLix.DatabaseServices): the devices are the
// plotter configuration files (*.pc5, *.pc3) of the host's plotter folders (Preferences.Files.PrinterConfigPath),
// and a device's media are the user sizes of its paper file (the INI file its [Meta] pmp_filepath names, or
// "PMP Files/<device>.pmp") after the ISO sizes every device has.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.Host;
using EvnoTec.ZaldeLix.Runtime;

namespace EvnoTec.ZaldeLix.DatabaseServices
{
    public class PlotSettingsValidator
    {
        public static PlotSettingsValidator Current { get; } = new PlotSettingsValidator();

        internal const string NoDevice = "None";

        internal class Media
        {
            public string Canonical;
            public string Locale;
            public double Width;
            public double Height;
            public Extents2d Margins;
        }

        private static readonly Media[] s_isoMedia = new[]
        {
            Iso("A4", 210, 297), Iso("A3", 297, 420), Iso("A2", 420, 594), Iso("A1", 594, 841), Iso("A0", 841, 1189),
        }.SelectMany(m => new[] { m, new Media { Canonical = m.Canonical.Replace("_(", "_Landscape_("), Locale = m.Locale + " Landscape", Width = m.Height, Height = m.Width } }).ToArray();

        private static Media Iso(string name, double w, double h) => new Media
        {
            Canonical = string.Format(CultureInfo.InvariantCulture, "ISO_full_bleed_{0}_({1:F2}_x_{2:F2}_MM)", name, w, h),
            Locale = string.Format(CultureInfo.InvariantCulture, "ISO full bleed {0} ({1:F2} x {2:F2} mm)", name, w, h),
            Width = w,
            Height = h,
        };

        /// <summary>The plotter folders the host is configured with.</summary>
        internal static IEnumerable<string> PlotterFolders =>
            (ComApplication.Instance.Preferences.Files.PrinterConfigPath ?? "").Split(';').Select(p => p.Trim()).Where(p => p.Length > 0 && Directory.Exists(p));

        internal static string DevicePath(string deviceName) =>
            PlotterFolders.Select(f => Path.Combine(f, deviceName)).FirstOrDefault(File.Exists);

        /// <summary>The devices of the plotter folders as they are when asked.</summary>
        public StringCollection GetPlotDeviceList()
        {
            var devices = new StringCollection { NoDevice };
            foreach (string folder in PlotterFolders)
                foreach (string file in Directory.GetFiles(folder).Where(f => f.EndsWith(".pc5", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".pc3", StringComparison.OrdinalIgnoreCase)).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                    if (!devices.Contains(Path.GetFileName(file))) devices.Add(Path.GetFileName(file));
            return devices;
        }

        /// <summary>The lists are read when asked for, so there is nothing to refresh.</summary>
        public void RefreshLists(PlotSettings plotSet) { }

        public StringCollection GetPlotStyleSheetList()
        {
            var sheets = new StringCollection();
            string folder = ComApplication.Instance.Preferences.Files.PrinterStyleSheetPath;
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                foreach (string file in Directory.GetFiles(folder).Where(f => f.EndsWith(".ctb", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".stb", StringComparison.OrdinalIgnoreCase)))
                    sheets.Add(Path.GetFileName(file));
            return sheets;
        }

        internal static List<Media> MediaOf(string deviceName)
        {
            var list = s_isoMedia.ToList();
            if (string.IsNullOrEmpty(deviceName) || deviceName == NoDevice) return list;
            string path = DevicePath(deviceName);
            if (path == null) return list;
            string pmp = Ini.Read(path, "Meta", "pmp_filepath");
            if (string.IsNullOrEmpty(pmp) || !File.Exists(pmp))
                pmp = Path.Combine(Path.GetDirectoryName(path), "PMP Files", Path.GetFileNameWithoutExtension(path) + ".pmp");
            if (!File.Exists(pmp)) return list;
            Dictionary<string, string> user = Ini.Section(pmp, "user");
            for (int i = 0; user.ContainsKey("paper_name" + i); i++)
            {
                double Value(string key) => double.TryParse(user.TryGetValue(key + i, out string v) ? v : "0", NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
                var media = new Media
                {
                    Canonical = user["paper_name" + i],
                    Locale = user.TryGetValue("paper_local_name" + i, out string local) ? local : user["paper_name" + i],
                    Width = Value("size_x"),
                    Height = Value("size_y"),
                };
                media.Margins = new Extents2d(Value("llx"), Value("lly"), Value("urx"), Value("ury"));
                if (list.All(m => m.Canonical != media.Canonical)) list.Add(media);
            }
            return list;
        }

        public StringCollection GetCanonicalMediaNameList(PlotSettings plotSet)
        {
            var names = new StringCollection();
            foreach (Media media in MediaOf(plotSet.PlotConfigurationName)) names.Add(media.Canonical);
            return names;
        }

        public string GetLocaleMediaName(PlotSettings plotSet, string canonicalName) =>
            MediaOf(plotSet.PlotConfigurationName).FirstOrDefault(m => m.Canonical == canonicalName)?.Locale ?? throw new Runtime.Exception(ErrorStatus.InvalidInput, canonicalName);

        public string GetLocaleMediaName(PlotSettings plotSet, int index) => MediaOf(plotSet.PlotConfigurationName)[index].Locale;

        /// <summary>Sets the device and its media (the first media when none is named).</summary>
        public void SetPlotConfigurationName(PlotSettings plotSet, string plotDeviceName, string mediaName)
        {
            if (string.IsNullOrEmpty(plotDeviceName)) plotDeviceName = NoDevice;
            if (plotDeviceName != NoDevice && DevicePath(plotDeviceName) == null)
                throw new Runtime.Exception(ErrorStatus.DeviceNotFound, plotDeviceName);
            List<Media> media = MediaOf(plotDeviceName);
            Media chosen = mediaName == null ? media.FirstOrDefault(m => m.Canonical == plotSet.CanonicalMediaName) ?? media[0] : media.FirstOrDefault(m => m.Canonical == mediaName);
            if (chosen == null) throw new Runtime.Exception(ErrorStatus.InvalidInput, "no media " + mediaName + " on " + plotDeviceName);
            plotSet.PlotConfigurationName = plotDeviceName;
            SetMedia(plotSet, chosen);
        }

        private static void SetMedia(PlotSettings plotSet, Media media)
        {
            plotSet.CanonicalMediaName = media.Canonical;
            double factor = plotSet.PlotPaperUnits == PlotPaperUnit.Inches ? 1 / 25.4 : 1;
            plotSet.PlotPaperSize = new Point2d(media.Width * factor, media.Height * factor);
            plotSet.PlotPaperMargins = new Extents2d(media.Margins.MinPoint.X * factor, media.Margins.MinPoint.Y * factor,
                media.Margins.MaxPoint.X * factor, media.Margins.MaxPoint.Y * factor);
        }

        public void SetCanonicalMediaName(PlotSettings plotSet, string mediaName) => SetPlotConfigurationName(plotSet, plotSet.PlotConfigurationName, mediaName);

        public void SetClosestMediaName(PlotSettings plotSet, double paperWidth, double paperHeight, PlotPaperUnit units, bool matchPrintableArea)
        {
            double factor = units == PlotPaperUnit.Inches ? 25.4 : 1;
            Media best = MediaOf(plotSet.PlotConfigurationName)
                .OrderBy(m => Math.Abs(m.Width - paperWidth * factor) + Math.Abs(m.Height - paperHeight * factor)).First();
            SetMedia(plotSet, best);
        }

        /// <summary>Converts the paper size to the new units.</summary>
        public void SetPlotPaperUnits(PlotSettings plotSet, PlotPaperUnit units)
        {
            if (plotSet.PlotPaperUnits == units) return;
            double factor = units == PlotPaperUnit.Inches && plotSet.PlotPaperUnits == PlotPaperUnit.Millimeters ? 1 / 25.4
                : units == PlotPaperUnit.Millimeters && plotSet.PlotPaperUnits == PlotPaperUnit.Inches ? 25.4 : 1;
            plotSet.PlotPaperSize = new Point2d(plotSet.PlotPaperSize.X * factor, plotSet.PlotPaperSize.Y * factor);
            plotSet.PlotPaperUnits = units;
        }

        public void SetPlotWindowArea(PlotSettings plotSet, Extents2d window) => plotSet.PlotWindowArea = window;
        public void SetPlotType(PlotSettings plotSet, PlotType type) => plotSet.PlotType = type;
        public void SetPlotRotation(PlotSettings plotSet, PlotRotation rotationType) => plotSet.PlotRotation = rotationType;
        public void SetPlotCentered(PlotSettings plotSet, bool isCentered) => plotSet.PlotCentered = isCentered;
        public void SetUseStandardScale(PlotSettings plotSet, bool useStandard) => plotSet.UseStandardScale = useStandard;
        public void SetStdScaleType(PlotSettings plotSet, StdScaleType scaleType) { plotSet.StdScaleType = scaleType; plotSet.UseStandardScale = true; }
        public void SetCustomPrintScale(PlotSettings plotSet, CustomScale scale) { plotSet.CustomPrintScale = scale; plotSet.UseStandardScale = false; }
        public void SetPlotOrigin(PlotSettings plotSet, Point2d origin) => plotSet.PlotOrigin = origin;
        public void SetPlotViewName(PlotSettings plotSet, string viewName) { plotSet.PlotViewName = viewName; plotSet.PlotType = PlotType.View; }
        public void SetZoomToPaperOnUpdate(PlotSettings plotSet, bool doZoom) => plotSet.ZoomToPaperOnUpdate = doZoom;
        public void SetDefaultPlotConfig(PlotSettings plotSet) => SetPlotConfigurationName(plotSet, NoDevice, null);

        /// <summary>The style sheet must be a file of the host's plot style folder.</summary>
        public void SetCurrentStyleSheet(PlotSettings plotSet, string styleSheetName)
        {
            if (!string.IsNullOrEmpty(styleSheetName) && !GetPlotStyleSheetList().Contains(styleSheetName))
                throw new Runtime.Exception(ErrorStatus.FileNotFound, styleSheetName);
            plotSet.CurrentStyleSheet = styleSheetName ?? "";
        }
    }

    /// <summary>Reads the INI files of the plotter configuration (any encoding with a byte-order mark, else UTF-8).</summary>
    internal static class Ini
    {
        internal static Dictionary<string, string> Section(string path, string section)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool inside = false;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    inside = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int equals = line.IndexOf('=');
                if (inside && equals > 0) values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
            return values;
        }

        internal static string Read(string path, string section, string key) =>
            Section(path, section).TryGetValue(key, out string value) ? value : null;
    }
}
