/*
 * Holds per-user settings (Mac and LastUploadLogTime) as a lazily loaded singleton, saved as JSON
 * in a file under the application data path. Also defines the marker strings used to tag frames
 * and recognition rectangles. The first read of Instance loads the file if it exists. A missing
 * file, a failed read or a null result leaves a fresh default instance instead. Save writes the
 * JSON produced by ToString back to the same file.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Newtonsoft.Json;
using System;
using System.IO;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Analytics;
using Autodesk.AutoCAD.Geometry;

namespace Welnolia.Tormetro
{
    [Serializable]
    class CommonParameters
    {
        /// <summary>
        /// Guards the first creation of the singleton; the outer null check skips the lock once an
        /// instance exists.
        /// </summary>
        private static object _thrLock = new object();
        private static string _fileName = null;
        private static CommonParameters _instance = null;

        public const string FRAME_MARKER        = "YCT_FRAME";       //图框标识
        public const string FRAME_SCALE_MARKER  = "YCT_FRAME_SCALE"; //图框比例
        public const string FRAME_WIDTH_MARKER  = "YCT_FRAME_WIDTH"; //图纸宽
        public const string FRAME_HEIGHT_MARKER = "YCT_FRAME_HEIGHR";//图纸高
        public const string FRAME_MANUAL_MARKER = "YCT_FRAME_MANUAL"; //手绘图框，默认有用，字段可能为空

        public const string TITLE_RECT_MARKER = "YCT_NAME_RECT"; //识别矩型(xdata)：图名识别框
        public const string NUMBER_RECT_MARKER = "YCT_NUMBER_RECT";//识别矩型(xdata)：图号识别框
        public const string SUB_RECT_MARKER = "YCT_SUB_RECT";//识别矩型(xdata)：子图名识别框
        public const string SIZE_RECT_MARKER = "YCT_SIZE_RECT";//识别矩型(xdata)：图纸规格识别框
        public const string IS_STARDAND_FRAME = "YCT_IS_STARDAND_FRAME"; // 是否为标准图框

        public static string FileName
        {
            get
            {
                // Built once and cached, so later reads return the same combined path.
                if(string.IsNullOrEmpty(_fileName))
                {
                    _fileName = System.IO.Path.Combine(PathHelper.AppDataPath,".confile");
                }
                return _fileName;
            }
        }
        public static CommonParameters Instance
        {
            get {
                if (_instance == null)
                {
                    lock (_thrLock)
                    {
                        if (_instance == null)
                        {
                            try
                            {
                                if (System.IO.File.Exists(FileName))
                                {
                                    JsonSerializer js = new JsonSerializer();
                                    using (TextReader tr = new StringReader(System.IO.File.ReadAllText(FileName)))
                                    {
                                        using (JsonTextReader jr = new JsonTextReader(tr))
                                        {
                                            _instance = js.Deserialize(jr, typeof(CommonParameters)) as CommonParameters;
                                        }
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                // Load errors are reported to analytics and swallowed; control
                                // then falls through to the default instance below.
                                new ExceptionAnalyticsItem(ex, "").UploadAsync();
                            }
                        }
                        // Also covers a file that deserializes to null, not only a missing file or
                        // a failed load.
                        if (_instance == null)
                        {
                            _instance = new CommonParameters();

                        }
                    }
                }
                return _instance;
               
            }
        }

        public string Mac { get; set; }

        public long LastUploadLogTime { get; set; }

        public CommonParameters()
        {
        }

        /// <summary>
        /// Failures are reported and swallowed, so callers get no signal that the settings were not
        /// written.
        /// </summary>
        public void Save()
        {
            try
            {
                System.IO.File.WriteAllText(FileName, this.ToString());
            }
            catch (System.Exception ex) { new ExceptionAnalyticsItem(ex, "").UploadAsync(); }
        }
        /// <summary>
        /// Serializes this instance to JSON with default Json.NET settings. Only instance members
        /// take part, so the static fields and the constants are not written. Save stores this
        /// text, and Instance reads the same shape back.
        /// </summary>
        public override string ToString()
        {
            JsonSerializer js = new JsonSerializer();
            using (StringWriter tw = new StringWriter())
            {
                using (JsonTextWriter jr = new JsonTextWriter(tw))
                {
                    js.Serialize(jr, this);
                }
                return tw.GetStringBuilder().ToString();
            }
        }
    }
}
