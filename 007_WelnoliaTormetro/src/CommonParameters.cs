/*
 * Holds the tag names used as drawing markers and a per-user settings record (Mac,
 * LastUploadLogTime) stored as JSON under the application data path. Instance reads and
 * deserializes that file once under a lock. It falls back to a fresh default object when the file
 * is missing or cannot be read. Save writes the JSON produced by ToString back to the same path.
 * Read and write failures are reported to analytics instead of being thrown.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro
{
    [Serializable]
    class CommonParameters
    {
        public const string FRAME_MARKER = "YCT_FRAME";
        public const string FRAME_SCALE_MARKER = "YCT_FRAME_SCALE";
        public const string FRAME_WIDTH_MARKER = "YCT_FRAME_WIDTH";
        public const string FRAME_HEIGHT_MARKER = "YCT_FRAME_HEIGHR";
        public const string FRAME_MANUAL_MARKER = "YCT_FRAME_MANUAL";

        public const string TITLE_RECT_MARKER = "YCT_NAME_RECT";
        public const string NUMBER_RECT_MARKER = "YCT_NUMBER_RECT";
        public const string SUB_RECT_MARKER = "YCT_SUB_RECT";
        public const string SIZE_RECT_MARKER = "YCT_SIZE_RECT";

        public const string IS_STARDAND_FRAME = "YCT_IS_STARDAND_FRAME";


        #region 启动配置

        /// <summary>
        /// This lock guards only the creation of _instance.
        /// </summary>
        private static object _thrLock = new object();
        private static string _fileName = null;
        public static string FileName
        {
            get
            {
                // The path is computed on first access and cached afterwards.
                if (string.IsNullOrEmpty(_fileName))
                {
                    _fileName = Path.Combine(PathHelper.AppDataPath, ".confile");
                }

                return _fileName;
            }
        }

        private static CommonParameters _instance = null;
        public static CommonParameters Instance
        {
            get
            {
                // The check outside the lock skips locking after setup; the check inside it stops
                // a thread that waited on the lock from loading the file a second time.
                if (_instance == null)
                {
                    lock (_thrLock)
                    {
                        if (_instance == null)
                        {
                            try
                            {
                                if (File.Exists(FileName))
                                {
                                    JsonSerializer serializer = new JsonSerializer();

                                    using (TextReader reader = new StringReader(File.ReadAllText(FileName)))
                                    {
                                        using (JsonReader jsonReader = new JsonTextReader(reader))
                                        {

                                            _instance = (CommonParameters)serializer.Deserialize(jsonReader, typeof(CommonParameters));
                                        }
                                    }
                                }
                            }
                            catch (System.Exception e2)
                            {
                                // On a read or parse error _instance stays null, and the check
                                // below builds a default, so Instance never returns null.
                                new ExceptionAnalyticsItem(e2, "", false).UploadAsync();
                            }
                        }

                        // This also covers a file whose JSON deserializes to null.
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

        /// <summary>
        /// This constructor is used both by the fallback and by the serializer when it creates an
        /// object.
        /// </summary>
        public CommonParameters()
        {

        }

        public void Save()
        {
            try
            {
                // The whole file is overwritten, in the same JSON format that Instance reads.
                File.WriteAllText(FileName, this.ToString());
            }
            catch (System.Exception e1)
            {
                new ExceptionAnalyticsItem(e1, "", false).UploadAsync();
            }
        }

        /// <summary>
        /// Serializes the public instance properties with default settings; the const markers are
        /// static and are not written.
        /// </summary>
        public override string ToString()
        {
            JsonSerializer serializer = new JsonSerializer();

            //serialize
            using (StringWriter sw = new StringWriter())
            {
                using (JsonWriter jsonWriter = new JsonTextWriter(sw))
                {
                    serializer.Serialize(jsonWriter, this);
                }
                return sw.GetStringBuilder().ToString();
            }
        }

        #endregion

    }
}
