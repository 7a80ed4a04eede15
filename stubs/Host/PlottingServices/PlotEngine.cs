// Stand-in for the CAD host's plotting services (EvnoTec.ZaldeLix.PlottingServices). Standing in for the plot
// device, the engine writes to the output file what it was asked to plot (document, layout, device, media,
// paper, window, rotation, scale, style sheet, file), one JSON record a page, in the file form the output's
// extension names (PDF, image, else the JSON text); a preview writes the record to the command line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Host;
using EvnoTec.ZaldeLix.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvnoTec.ZaldeLix.PlottingServices
{
    public enum ProcessPlotState
    {
        NotPlotting = 0,
        ForegroundPlotting = 1,
        BackgroundPlotting = 2,
    }

    [Flags]
    public enum PreviewEngineFlags
    {
        Plot = 1,
        NextSheet = 2,
        PreviousSheet = 4,
    }

    public enum PreviewEndPlotStatus
    {
        Normal = 0,
        Plot = 1,
        Cancel = 2,
        Next = 3,
        Previous = 4,
    }

    public enum MatchingPolicy
    {
        MatchDisabled = 1,
        MatchEnabled = 2,
        MatchEnabledCustom = 3,
        MatchEnabledTmpCustom = 4,
    }

    public enum PlotMessageIndex
    {
        DialogTitle = 0,
        CancelJobButtonMessage = 1,
        CancelSheetButtonMessage = 2,
        SheetSetProgressCaption = 3,
        SheetProgressCaption = 4,
        MessageCanceling = 5,
        MessageCancelingCurrent = 6,
        Status = 7,
    }

    public enum RefreshCode
    {
        All = 0,
        DevicesOnly = 1,
        StyleSheetsOnly = 2,
    }

    public static class PlotConfigManager
    {
        /// <summary>Reads the plotter folders again.</summary>
        public static void RefreshList(RefreshCode refreshCode) => PlotSettingsValidator.Current.RefreshLists(null);

        public static PlotConfig CurrentConfig { get; private set; }

        public static PlotConfig SetCurrentConfig(string deviceName) => CurrentConfig = new PlotConfig(deviceName);
    }

    public class PlotConfig : IDisposable
    {
        internal PlotConfig(string deviceName) { DeviceName = deviceName; }
        public string DeviceName { get; }
        public string FullPath => PlotSettingsValidator.DevicePath(DeviceName) ?? DeviceName;
        public bool PlotToFileCapability => true;
        public string DefaultFileExtension => "plt";
        public void Dispose() { }
    }

    public static class PlotFactory
    {
        internal static int ActiveEngines;

        public static ProcessPlotState ProcessPlotState => ActiveEngines > 0 ? ProcessPlotState.ForegroundPlotting : ProcessPlotState.NotPlotting;

        public static PlotEngine CreatePublishEngine() => new PlotEngine(false);

        public static PlotEngine CreatePreviewEngine(int flags) => new PlotEngine(true);
    }

    public class PlotInfo : IDisposable
    {
        public ObjectId Layout { get; set; }
        public PlotSettings OverrideSettings { get; set; }
        public PlotSettings ValidatedSettings { get; internal set; }
        public string DeviceOverride { get; set; }
        public bool IsValidated => ValidatedSettings != null;
        public void Dispose() { }
    }

    public class PlotInfoValidator : IDisposable
    {
        public MatchingPolicy MediaMatchingPolicy { get; set; } = MatchingPolicy.MatchDisabled;

        /// <summary>The settings in effect (the override, else the layout's) must name a known device and media.</summary>
        public void Validate(PlotInfo info)
        {
            if (info.Layout.IsNull || !(info.Layout.Target is Layout layout)) throw new Runtime.Exception(ErrorStatus.InvalidPlotInfo, "no layout");
            PlotSettings settings = info.OverrideSettings ?? layout;
            string device = info.DeviceOverride ?? settings.PlotConfigurationName;
            if (device != PlotSettingsValidator.NoDevice && PlotSettingsValidator.DevicePath(device) == null)
                throw new Runtime.Exception(ErrorStatus.DeviceNotFound, device);
            List<PlotSettingsValidator.Media> media = PlotSettingsValidator.MediaOf(device);
            if (media.All(m => m.Canonical != settings.CanonicalMediaName))
            {
                if (MediaMatchingPolicy == MatchingPolicy.MatchDisabled) throw new Runtime.Exception(ErrorStatus.InvalidPlotInfo, "no media " + settings.CanonicalMediaName);
                PlotSettingsValidator.Current.SetClosestMediaName(settings, settings.PlotPaperSize.X, settings.PlotPaperSize.Y, settings.PlotPaperUnits, true);
            }
            if (settings.PlotType == PlotType.Window && settings.PlotWindowArea.MaxPoint.X - settings.PlotWindowArea.MinPoint.X <= 0)
                throw new Runtime.Exception(ErrorStatus.InvalidPlotArea);
            info.ValidatedSettings = settings;
        }

        public void Dispose() { }
    }

    public class PlotPageInfo : IDisposable
    {
        public int EntityCount { get; internal set; }
        public int RasterCount { get; internal set; }
        public void Dispose() { }
    }

    public class PlotProgress : IDisposable { public void Dispose() { } }

    public class PreviewEndPlotInfo : IDisposable
    {
        public PreviewEndPlotStatus Status { get; internal set; } = PreviewEndPlotStatus.Normal;
        public void Dispose() { }
    }

    public class PlotProgressDialog : IDisposable
    {
        private readonly Dictionary<PlotMessageIndex, string> m_messages = new Dictionary<PlotMessageIndex, string>();

        public PlotProgressDialog(bool isPreview, int sheets, bool showCancelSheetButton) { IsPreview = isPreview; }

        public bool IsPreview { get; }
        public int LowerPlotProgressRange { get; set; }
        public int UpperPlotProgressRange { get; set; }
        public int PlotProgressPos { get; set; }
        public int LowerSheetProgressRange { get; set; }
        public int UpperSheetProgressRange { get; set; }
        public int SheetProgressPos { get; set; }
        public bool IsPlotCancelled { get; set; }
        public bool IsSheetCancelled { get; set; }
        public bool IsVisible { get; set; }
        public bool IsCancelJobButtonVisible { get; set; }

        public void set_PlotMsgString(PlotMessageIndex index, string message) => m_messages[index] = message;
        public string get_PlotMsgString(PlotMessageIndex index) => m_messages.TryGetValue(index, out string message) ? message : "";

        public void OnBeginPlot() { }
        public void OnEndPlot() { }
        public void OnBeginSheet() { }
        public void OnEndSheet() { }
        public void Destroy() { }
        public void Dispose() { }
    }

    public class PlotEngine : IDisposable
    {
        private readonly bool m_preview;
        private readonly List<JObject> m_pages = new List<JObject>();
        private PlotInfo m_info;
        private string m_document;
        private bool m_toFile;
        private string m_fileName;
        private bool m_disposed;

        internal PlotEngine(bool preview)
        {
            m_preview = preview;
            PlotFactory.ActiveEngines++;
        }

        public bool IsBackgroundPackaging => false;

        public void BeginPlot(PlotProgressDialog plotProgress, object parameters) { }

        public void BeginDocument(PlotInfo plotInfo, string documentName, object parameters, int copies, bool plotToFile, string fileName)
        {
            m_info = plotInfo;
            m_document = documentName;
            m_toFile = plotToFile;
            m_fileName = fileName;
            m_pages.Clear();
        }

        /// <summary>Records the page as the device would receive it.</summary>
        public void BeginPage(PlotPageInfo pageInfo, PlotInfo plotInfo, bool lastPage, object parameters)
        {
            PlotSettings settings = plotInfo.ValidatedSettings ?? throw new Runtime.Exception(ErrorStatus.InvalidPlotInfo, "the plot info is not validated");
            var layout = (Layout)plotInfo.Layout.Target;
            var window = settings.PlotWindowArea;
            string scale = settings.UseStandardScale
                ? settings.StdScaleType.ToString()
                : string.Format(CultureInfo.InvariantCulture, "{0}:{1}", settings.CustomPrintScale.Numerator, settings.CustomPrintScale.Denominator);
            string media = settings.CanonicalMediaName;
            string localeMedia = PlotSettingsValidator.MediaOf(settings.PlotConfigurationName).FirstOrDefault(m => m.Canonical == media)?.Locale ?? media;
            pageInfo.EntityCount = (layout.BlockTableRecordId.Target as BlockTableRecord)?.LiveEntities.Count() ?? 0;
            m_pages.Add(new JObject
            {
                ["Document"] = m_document,
                ["Layout"] = layout.LayoutName,
                ["Device"] = settings.PlotConfigurationName,
                ["Media"] = media,
                ["LocaleMedia"] = localeMedia,
                ["PaperSize"] = new JArray(settings.PlotPaperSize.X, settings.PlotPaperSize.Y),
                ["PaperUnits"] = settings.PlotPaperUnits.ToString(),
                ["PlotType"] = settings.PlotType.ToString(),
                ["Window"] = new JArray(window.MinPoint.X, window.MinPoint.Y, window.MaxPoint.X, window.MaxPoint.Y),
                ["Rotation"] = settings.PlotRotation.ToString(),
                ["Scale"] = scale,
                ["Centered"] = settings.PlotCentered,
                ["StyleSheet"] = settings.CurrentStyleSheet,
                ["Lineweights"] = settings.PrintLineweights,
                ["ScaleLineweights"] = settings.ScaleLineweights,
                ["File"] = m_toFile ? m_fileName : null,
                ["Entities"] = pageInfo.EntityCount,
            });
        }

        public void BeginGenerateGraphics(object parameters) { }
        public void EndGenerateGraphics(object parameters) { }

        public void EndPage(object parameters)
        {
            if (parameters is PreviewEndPlotInfo end) end.Status = PreviewEndPlotStatus.Normal;
        }

        /// <summary>
        /// Writes the document's pages: to the file when plotting to a file, else to the command line. The file
        /// has the form its extension names, as the device would make it: a PDF with a page of the paper size a
        /// plotted page, an image of the paper size, or else the JSON record; the PDF and the image carry the
        /// record as their text.
        /// </summary>
        public void EndDocument(object parameters)
        {
            if (m_pages.Count == 0) return;
            string record = JsonConvert.SerializeObject(m_pages.Count == 1 ? (JToken)m_pages[0] : new JArray(m_pages), Formatting.Indented);
            if (m_toFile && !m_preview && !string.IsNullOrEmpty(m_fileName))
            {
                string directory = Path.GetDirectoryName(Path.GetFullPath(m_fileName));
                if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                switch (Path.GetExtension(m_fileName).ToLowerInvariant())
                {
                    case ".pdf": WritePdf(record); break;
                    case ".png":
                    case ".jpg":
                    case ".jpeg":
                    case ".bmp":
                        WriteImage(); break;
                    default: File.WriteAllText(m_fileName, record); break;
                }
            }
            else
                HostCommandLine.Output.WriteLine((m_preview ? "[preview] " : "[plot] ") + record);
            m_pages.Clear();
        }

        /// <summary>The page's paper size: in PDF points, or in pixels (one a millimetre unless given in pixels).</summary>
        private static double[] PaperSize(JObject page, bool points)
        {
            double[] size = page["PaperSize"].ToObject<double[]>();
            string units = (string)page["PaperUnits"];
            double factor = units == nameof(PlotPaperUnit.Pixels) ? 1 : units == nameof(PlotPaperUnit.Inches) ? 25.4 : 1;
            if (points && units != nameof(PlotPaperUnit.Pixels)) factor *= 72 / 25.4;
            return new[] { Math.Max(1, size[0] * factor), Math.Max(1, size[1] * factor) };
        }

        private void WritePdf(string record)
        {
            double[] first = PaperSize(m_pages[0], true);
            var document = new iTextSharp.text.Document(new iTextSharp.text.Rectangle((float)first[0], (float)first[1]), 18, 18, 18, 18);
            using (var stream = new FileStream(m_fileName, FileMode.Create, FileAccess.Write))
            {
                // Uncompressed, so the record stays readable in the file.
                iTextSharp.text.pdf.PdfWriter.GetInstance(document, stream).CompressionLevel = iTextSharp.text.pdf.PdfStream.NO_COMPRESSION;
                document.AddSubject(record);
                document.AddCreator("EvnoTec.ZaldeLix host stand-in plot device");
                for (int i = 0; i < m_pages.Count; i++)
                {
                    double[] size = PaperSize(m_pages[i], true);
                    document.SetPageSize(new iTextSharp.text.Rectangle((float)size[0], (float)size[1]));
                    if (i == 0) document.Open();
                    else document.NewPage();
                    var font = iTextSharp.text.FontFactory.GetFont(iTextSharp.text.FontFactory.COURIER, 6);
                    document.Add(new iTextSharp.text.Paragraph(m_pages[i].ToString(Formatting.Indented), font));
                }
                document.Close();
            }
        }

        private void WriteImage()
        {
            double[] size = PaperSize(m_pages[0], false);
            using (var bitmap = new System.Drawing.Bitmap((int)Math.Round(size[0]), (int)Math.Round(size[1])))
            {
                using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                using (var font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 8))
                {
                    graphics.Clear(System.Drawing.Color.White);
                    graphics.DrawString(m_pages[0].ToString(Formatting.Indented), font, System.Drawing.Brushes.Black, 4, 4);
                }
                string extension = Path.GetExtension(m_fileName).ToLowerInvariant();
                bitmap.Save(m_fileName, extension == ".png" ? System.Drawing.Imaging.ImageFormat.Png
                    : extension == ".bmp" ? System.Drawing.Imaging.ImageFormat.Bmp : System.Drawing.Imaging.ImageFormat.Jpeg);
            }
        }

        public void EndPlot(object parameters) { }

        public void Destroy() => Dispose();

        public void Dispose()
        {
            if (m_disposed) return;
            m_disposed = true;
            PlotFactory.ActiveEngines--;
        }
    }
}
