/*
 * Holds one file's row in a batch print list: its position, its paths and its per-file counts.
 * Component-model attributes set the captions and hide or lock properties in a bound view. The
 * text properties turn a Total of -1 into blank cells, so unprocessed rows show no numbers.
 */
using System;
using System.ComponentModel;

namespace Welnolia.Tormetro.Core.Entity
{
    /// <summary>
    /// DWG文件
    /// </summary>
    internal class DwgFilePrintInfo
    {
        public DwgFilePrintInfo(int index,
                                string printPath,
                                string fullFileName)
        {
            Index = index;
            PrintPath = printPath;
            FullFileName = fullFileName;
        }

        /// <summary>
        /// 序号
        /// </summary>
        [ReadOnly(true)]
        [DisplayName("序号")]
        public int Index { get; set; }

        /// <summary>
        /// 文件名
        /// </summary>
        [ReadOnly(true)]
        [DisplayName("文件名")]
        public string FileName
        {
            get
            {
                if (string.IsNullOrEmpty(FullFileName)) return string.Empty;
                // Assumes FullFileName starts with PrintPath plus one separator and strips both;
                // only the lengths are compared. Example: PrintPath C:\p and FullFileName
                // C:\p\a\x.dwg give a\x.dwg.
                if (string.IsNullOrEmpty(PrintPath) ||
                    PrintPath.Length >= FullFileName.Length)
                {
                    return FullFileName;
                }
                return FullFileName.Substring(PrintPath.Length + 1);
            }
        }

        [ReadOnly(true)]
        [DisplayName("图纸总数")]
        public string TotalText
        {
            get
            {
                // A stopped row that was never counted shows the stop label instead of a blank.
                if (Stop && Total < 0)
                {
                    return "未处理";
                }
                if (Total < 0)
                {
                    return string.Empty;
                }
                return Total.ToString();
            }
        }

        /// <summary>
        /// 成功数
        /// </summary>
        [ReadOnly(true)]
        [DisplayName("成功")]
        public string SuccessCountText
        {
            get
            {
                if (Total < 0)
                {
                    return string.Empty;
                }
                return SuccessCount.ToString();
            }
        }

        /// <summary>
        /// 失败数
        /// </summary>
        [ReadOnly(true)]
        [DisplayName("失败")]
        public string FailCountText
        {
            get
            {
                if (Total < 0)
                {
                    return string.Empty;
                }
                return FailCount.ToString();
            }
        }

        [Browsable(false)]
        public int SuccessCount { get; set; }

        [Browsable(false)]
        public int FailCount { get; set; }

        /// <summary>
        /// 文件夹
        /// </summary>
        [Browsable(false)]
        public string PrintPath { get; set; }

        /// <summary>
        /// 全部文件名
        /// </summary>
        [Browsable(false)]
        public string FullFileName { get; set; }

        [Browsable(false)]
        public bool Stop { get; set; }

        /// <summary>
        /// -1 marks a file that has not been counted yet; the text properties show it as blank.
        /// </summary>
        [Browsable(false)]
        public int Total { get; set; } = -1;

        /// <summary>
        /// Starts at the same -1 sentinel as Total.
        /// </summary>
        [Browsable(false)]
        public int FrameTotal { get; set; } = -1;

        /// <summary>
        /// 选择
        /// </summary>
        [ReadOnly(true)]
        [DisplayName("")]
        public bool Selected { get; set; } = true;

        /// <summary>
        /// Returns the file's folder relative to PrintPath, with separators trimmed from both ends.
        /// Example: PrintPath C:\p\ and FullFileName C:\p\a\b\x.dwg trim to C:\p and C:\p\a\b,
        /// leaving a\b. A file directly in PrintPath gives an empty string, and so does any
        /// exception, such as one from a null path.
        /// </summary>
        public string GetAbsDirName()
        {
            try
            {
                string full_dir_name = System.IO.Path.GetDirectoryName(FullFileName)
                    .TrimEnd('/')
                    .TrimEnd('\\');
                string print_dir_name = PrintPath.TrimEnd('/')
                    .TrimEnd('\\');
                if (full_dir_name.Length <= print_dir_name.Length) return string.Empty;
                return full_dir_name.Substring(print_dir_name.Length)
                    .Trim('/')
                    .Trim('\\');
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
