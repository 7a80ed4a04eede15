/*
 * Keeps per-user settings (a MAC string and the last log upload time) as a lazily created
 * singleton that is saved as JSON in a file under the app data path, alongside a set of
 * frame-related string constants. The first read of Instance loads and deserializes that file
 * under a lock, and falls back to a new empty object when the file is missing or loading fails.
 * Save writes the JSON from ToString back to the same path. Load and save errors are uploaded as
 * ExceptionAnalyticsItem reports and not rethrown.
 */
using Newtonsoft.Json;
using System;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro
{
    /// <summary>
    /// 默认值保存
    /// </summary>
    [Serializable]
    class CommonParameters
    {
        /// <summary>
        /// Gives the JSON deserializer a parameterless constructor to build instances from the
        /// file.
        /// </summary>
        public CommonParameters() { }
        
        /// <summary>
        /// Guards only the first creation of _instance; the cached file name below is set without
        /// it.
        /// </summary>
        private static object _thrLock = new object();

        private static string _fileName = null;
        public static string FileName
        {
            get
            {
                // The path is built once and cached; an empty value is treated like null and
                // rebuilt.
                if (string.IsNullOrEmpty(_fileName))
                {
                    _fileName = System.IO.Path.Combine(PathHelper.AppDataPath, ".confile");
                }
                return _fileName;
            }
        }

        private static CommonParameters _instance = null;
        public static CommonParameters Instance
        {
            get
            {
                // The outer check skips the lock once an instance exists; the inner check stops a
                // thread that waited on the lock from loading the file a second time.
                if (_instance == null)
                {
                    lock (_thrLock)
                    {
                        if (_instance == null)//Double-Check
                        {
                            try
                            {
                                if (System.IO.File.Exists(FileName))
                                {
                                    JsonSerializer serializer = new JsonSerializer();
                                    using (System.IO.TextReader sr = new System.IO.StringReader(System.IO.File.ReadAllText(FileName)))
                                    {
                                        using (JsonReader reader = new JsonTextReader(sr))
                                        {
                                            // A file containing JSON null makes Deserialize return
                                            // null, which the fallback at the end of the lock
                                            // block then replaces.
                                            _instance = (CommonParameters)serializer.Deserialize(reader, typeof(CommonParameters));
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An unreadable file or malformed JSON is reported and swallowed
                                // here, so callers get default values instead of an exception.
                                new ExceptionAnalyticsItem(ex).UploadAsync();
                            }
                        }
                        // Covers a missing file, a failed parse or a null result; the default
                        // object is only in memory until Save is called.
                        if (_instance == null)
                        {
                            _instance = new CommonParameters();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// 机器码(mac)
        /// </summary>
        public string Mac { get; set; }

        /// <summary>
        /// 上一次上传日志的时间
        /// </summary>
        public long LastUploadLogTime { get; set; }

        /// <summary>
        /// 保存配置文件
        /// </summary>
        public void Save()
        {
            try
            {
                // Overwrites the whole file with this object's JSON, so any property added to the
                // class is persisted too.
                System.IO.File.WriteAllText(FileName, this.ToString());
            }
            catch (Exception ex)
            {
                // A write failure is only reported; the caller is not told that the settings were
                // not saved.
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        /// <summary>
        /// 边框的名称 
        /// </summary>
        public const string FRAME_MARKER = "YCT_FRAME";

        /// <summary>
        /// 比例的名称
        /// </summary>
        public const string FRAME_SCALE_MARKER = "YCT_FRAME_SCALE";

        /// <summary>
        /// 宽度的名称
        /// </summary>
        public const string FRAME_WIDTH_MARKER = "YCT_FRAME_WIDTH";

        /// <summary>
        /// 高度的名称
        /// </summary>
        public const string FRAME_HEIGHT_MARKER = "YCT_FRAME_HEIGHR";

        /// <summary>
        /// 手动设置的标记
        /// </summary>
        public const string FRAME_MANUAL_MARKER = "YCT_FRAME_MANUAL";

        /// <summary>
        /// 标题栏的区域
        /// </summary>
        public const string TITLE_RECT_MARKER = "YCT_NAME_RECT";

        /// <summary>
        /// 编号的区域
        /// </summary>
        public const string NUMBER_RECT_MARKER = "YCT_NUMBER_RECT";

        /// <summary>
        /// 子图区域的位置，包含图名和比例
        /// </summary>
        public const string SUB_RECT_MARKER = "YCT_SUB_RECT";

        /// <summary>
        /// 图幅标注区域的位置
        /// </summary>
        public const string SIZE_RECT_MARKER = "YCT_SIZE_RECT";

        /// <summary>
        /// 图框是否严格按照A0来
        /// </summary>
        public const string IS_STARDAND_FRAME = "YCT_IS_STARDAND_FRAME";

        /// <summary>
        /// Save uses this text as the file content, so changing ToString changes the on-disk format
        /// that Instance must read back.
        /// </summary>
        public override string ToString()
        {
            JsonSerializer serializer = new JsonSerializer();
            using (System.IO.StringWriter textWriter = new System.IO.StringWriter())
            {
                using (JsonTextWriter jsonWriter = new JsonTextWriter(textWriter))
                {
                    serializer.Serialize(jsonWriter, this);
                }
                // Read after the JSON writer's using block has ended, so its buffered output has
                // been flushed into the StringWriter.
                return textWriter.GetStringBuilder().ToString();
            }
        }
    }
}
