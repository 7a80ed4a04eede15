/*
 * Holds the plugin's persisted options as one JSON object, cached in a lazily loaded, lock-guarded
 * singleton. The first Instance read loads the file. A missing file yields defaults that are also
 * written out; an unreadable file, or one that deserialises to null, yields defaults that are not
 * saved. A parsed file goes through Normalize. Save writes through a temporary file and moves it
 * into place. KillInstance drops the cache so the next Instance read reloads from disk. Property
 * initialisers define the defaults both for new objects and for keys absent from older files,
 * since Newtonsoft keeps initialised values it finds no JSON for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro.Core.Entity
{
    /// <summary>
    ///     插件设置，以JSON保存在 AllUsers\setting；文件不存在或无法读取时使用默认值
    /// </summary>
    internal class YCTSettings
    {
        /// <summary>
        /// Guards _instance for both Instance and KillInstance.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static YCTSettings _instance;

        public static YCTSettings Instance
        {
            get
            {
                // The lock also covers Load, so concurrent first readers wait and share one loaded
                // object instead of each reading the file.
                lock (SyncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = Load(PathHelper.GetSettingsPath());
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        ///     丢弃缓存的设置，下次访问 Instance 时重新读取文件
        /// </summary>
        public static void KillInstance()
        {
            // Nothing is saved here, and callers still holding the old object keep using it; only
            // later Instance reads see the reloaded copy.
            lock (SyncRoot)
            {
                _instance = null;
            }
        }

        public static YCTSettings CreateDefault()
        {
            return new YCTSettings();
        }

        /// <summary>
        ///     文件不存在时写出默认设置，配置库导出当前配置时需要它
        /// </summary>
        private static YCTSettings Load(string path)
        {
            // For a missing file the defaults are returned even when saving them fails; the
            // failure is only logged.
            if (!File.Exists(path))
            {
                var defaults = CreateDefault();
                try
                {
                    defaults.Save();
                }
                catch (Exception ex)
                {
                    Logger.Default.Error("写入默认设置失败：" + path, ex);
                }
                return defaults;
            }
            // A JSON parse or I/O error is logged, and the bad file stays on disk untouched while
            // in-memory defaults are used.
            try
            {
                var settings = JsonConvert.DeserializeObject<YCTSettings>(File.ReadAllText(path));
                // Content such as the literal null deserialises to null and falls through to
                // unsaved defaults.
                if (settings != null)
                {
                    settings.Normalize();
                    return settings;
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("读取设置失败，使用默认设置：" + path, ex);
            }
            return CreateDefault();
        }

        /// <summary>
        ///     旧文件中缺少的对象项补为默认值
        /// </summary>
        private void Normalize()
        {
            // Explicit nulls in the file override initialisers, so these five members are
            // restored. Other lists such as LastFileNameFormats and LastSmartFrameLayers are not
            // restored and stay null if the file held null.
            if (PrintSettings == null) PrintSettings = new PrintSettings();
            if (PrintSettings.Padding == null) PrintSettings.Padding = new Padding();
            if (CatalogSetting == null) CatalogSetting = new CatalogSetting();
            if (LastPlotDirs == null) LastPlotDirs = new List<string>();
            if (NewFrameTextRectSetting == null)
                NewFrameTextRectSetting = new Dictionary<FrameSize, Dictionary<DirectionMode, FrameTextRectSettingAnthor>>();
        }

        public void Save()
        {
            string path = PathHelper.GetSettingsPath();
            string temp = path + ".tmp";
            // Writing to the .tmp file first means a failing serialise or write leaves the
            // previous settings file in place.
            File.WriteAllText(temp, JsonConvert.SerializeObject(this, Formatting.Indented));
            if (File.Exists(path)) File.Delete(path);
            File.Move(temp, path);
        }

        /// <summary>
        ///     保存“显示打印顺序标签”
        /// </summary>
        public void SavePrintOrderLabels(bool show)
        {
            // Save writes the whole object, so any other unsaved edits on this instance are
            // persisted too.
            ShowPrintOrderLabels = show;
            Save();
        }

        #region 配置与许可

        public int ConfigVersion { get; set; }

        public bool EnabledLicenseService { get; set; }

        /// <summary>
        ///     许可服务配置(JSON，见 License.Config)
        /// </summary>
        public string LicenseServiceConfig { get; set; }

        public bool IsCompatibleBrewMode { get; set; }

        #endregion

        #region 图框

        public FrameSizeCalcMode StandardFrameSizeCalcMode { get; set; } = FrameSizeCalcMode.Standard;

        public FrameType FrameType { get; set; } = FrameType.Block;

        public FrameType TextType { get; set; } = FrameType.Block;

        public FrameScaleMode FrameScaleMode { get; set; } = FrameScaleMode.Any;

        /// <summary>
        /// Keyed by frame size, then by direction; Normalize replaces a null map from older files.
        /// </summary>
        public Dictionary<FrameSize, Dictionary<DirectionMode, FrameTextRectSettingAnthor>> NewFrameTextRectSetting { get; set; }
            = new Dictionary<FrameSize, Dictionary<DirectionMode, FrameTextRectSettingAnthor>>();

        public decimal LastSelectFrameId { get; set; } = -1m;

        public Rotation LastFrameRotation { get; set; } = Rotation.Rotation0;

        public int PaperScale { get; set; } = 100;

        public bool StandardFrame { get; set; } = true;

        public bool CustomFrame { get; set; } = true;

        public bool PopupSelectRegionForm { get; set; } = true;

        public int AddFrameFormSelectIndex { get; set; }

        public bool FixedFrameLayer { get; set; }

        public bool ShowFrameSizeAndScale { get; set; }

        public bool TuqianTufuXiuzhengShibie { get; set; }

        #endregion

        #region 文字识别

        public WenziShibieFangshi WenziShibieFangshi { get; set; } = WenziShibieFangshi.SelectFrame;

        public string NameAttName { get; set; } = "图名";

        public string NameLayerName { get; set; } = string.Empty;

        public string NumberAttName { get; set; } = "图号";

        public string NumberLayerName { get; set; } = string.Empty;

        public string ItemAttName { get; set; } = "项目名称";

        public string ItemLayerName { get; set; } = string.Empty;

        public string SizeAttName { get; set; } = "图幅";

        public string SizeLayerName { get; set; } = string.Empty;

        public bool Tianzhengyuanquanzi { get; set; }

        #endregion

        #region 智能识别图框

        public string SmartFrameLayer { get; set; } = string.Empty;

        public string SmartTumingtuhaoLayer { get; set; } = string.Empty;

        public List<string> LastSmartFrameLayers { get; set; } = new List<string>();

        public List<string> LastSmartTumingtuhaoLayers { get; set; } = new List<string>();

        public bool SmartFrameEnableBlock { get; set; } = true;

        public bool SmartFrameEnablePolyline { get; set; } = true;

        public bool SmartFrameEnableBoundsAndRect { get; set; }

        public bool SmartFrameBoundsAndRectLineWidth0 { get; set; }

        public bool SmartFrameEnableWucha { get; set; } = true;

        public bool SmartFrameEnableAdjustRotation { get; set; }

        public bool EnabledSmartInsertNonStandardFrame { get; set; }

        public bool EnabledExternalReference { get; set; }

        public bool RecognizeFirst { get; set; }

        #endregion

        #region 打印

        public PrintSettings PrintSettings { get; set; } = new PrintSettings();

        public PrintRange PrintRange { get; set; } = PrintRange.Current;

        public IndexBuildRule IndexBuildRule { get; set; } = IndexBuildRule.Default;

        /// <summary>
        /// StartIndex and StartIndexStr both default to 1, but nothing in this class keeps them in
        /// step.
        /// </summary>
        public int StartIndex { get; set; } = 1;

        public string StartIndexStr { get; set; } = "1";

        public string FileNameFormat { get; set; }

        public List<string> LastFileNameFormats { get; set; } = new List<string>();

        public bool EnableMergPdf { get; set; }

        public bool AutoCoverOutFile { get; set; }

        public string LastPlotDir { get; set; } = string.Empty;

        public List<string> LastPlotDirs { get; set; } = new List<string>();

        public string LastPlotDevice { get; set; } = string.Empty;

        public string LastStyleSheet { get; set; } = string.Empty;

        public ColumnSortEntity PlotListSortColumn { get; set; }

        public bool PrintLayer { get; set; }

        public bool PrintLineweights { get; set; } = true;

        public bool ScaleLineweights { get; set; }

        public bool PlotTransparency { get; set; }

        public bool CaptureFont { get; set; }

        public bool CaptureAllFont { get; set; }

        public bool DisableNotes { get; set; }

        /// <summary>
        ///     输出转向：0 不转，1 横向，2 纵向，3 指定角度
        /// </summary>
        public int PdfXuanzhuan { get; set; }

        /// <summary>
        ///     转向方向：0 自动，1 顺时针，2 逆时针
        /// </summary>
        public int PdfXuanzhuanFangxiang { get; set; }

        /// <summary>
        ///     指定角度(0/90/180/270)
        /// </summary>
        public int PlotRotationAngle { get; set; } = 90;

        public bool ShowPrintOrderLabels { get; set; }

        public CatalogSetting CatalogSetting { get; set; } = new CatalogSetting();

        #endregion
    }
}
