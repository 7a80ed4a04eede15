/*
 * Converts output file-name patterns between the displayed form, which uses variable names, and
 * the stored form, which uses index placeholders ready for string.Format. TryConvert walks the
 * text once, copying plain characters and replacing each braced name or number with its position
 * in VarNames. RefreshFormat then rejects results whose literal text holds characters not allowed
 * in file names. The constructor seeds Format from the settings.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Welnolia.Tormetro.Core.Entity
{
    /// <summary>
    ///     输出文件名规则。保存的格式用序号占位符 {0}..{17}，界面上显示为变量名，如 "{图号}_{图名}"；
    ///     变量的次序见 GetVarName
    /// </summary>
    internal class FileNameFormat
    {
        private const string DefaultFormat = "{0}_{1}";

        /// <summary>
        /// Array position is the placeholder number, so reordering or inserting entries changes
        /// what saved formats refer to.
        /// </summary>
        private static readonly string[] VarNames =
        {
            FrameBlock.COL_NUMBER,
            FrameBlock.COL_NAME,
            FrameBlock.COL_INDEX,
            FrameBlock.COL_ITEM,
            FrameBlock.COL_FRAMESIZE,
            FrameBlock.COL_TUQIAN_FRAMESIZE,
            FrameBlock.COL_DWG_FILENAME,
            FrameBlock.COL_SPACE,
            FrameBlock.COL_SIZE,
            FrameBlock.COL_LIEBIAO_NO,
            FrameBlock.COL_FRAMESIZE2,
            FrameBlock.COL_FRAMESIZECODE,
            FrameBlock.COL_FRAMESIZECODEPLUS,
            FrameBlock.COL_FRAMESIZE_ZHEJIANG,
            FrameBlock.COL_TUZHI_TYPE_ZHEJIANG,
            FrameBlock.COL_FRAMESIZE_GANSU,
            FrameBlock.COL_DWG_ABS_PATH,
            FrameBlock.COL_DWG_RELATIVE_PATH
        };

        private static readonly char[] InvalidFileNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>
        ///     取设置中的格式，未设置时为 "{0}_{1}"(图号_图名)
        /// </summary>
        public FileNameFormat()
        {
            string format = YCTSettings.Instance.FileNameFormat;
            Format = string.IsNullOrEmpty(format) ? DefaultFormat : format;
        }

        /// <summary>
        ///     序号占位符形式的格式，可直接用于 string.Format
        /// </summary>
        public string Format { get; private set; }

        /// <summary>
        ///     第 index 个变量的名称(列名)，超出范围时为空串
        /// </summary>
        public static string GetVarName(int index)
        {
            return index >= 0 && index < VarNames.Length ? VarNames[index] : string.Empty;
        }

        /// <summary>
        ///     按界面文本(变量名或序号占位符)更新格式；文本为空、变量未知、括号不成对或含文件名非法字符时返回 false，格式不变
        /// </summary>
        public bool RefreshFormat(string text)
        {
            string format;
            if (string.IsNullOrWhiteSpace(text) || !TryConvert(text, out format))
            {
                return false;
            }
            // Only the literal text is checked: "{0}:{1}" strips to ":" and is rejected.
            string literal = Regex.Replace(format, @"\{\d+\}", string.Empty);
            if (literal.IndexOfAny(InvalidFileNameChars) >= 0)
            {
                return false;
            }
            // Format changes only on success; any failure leaves the previous value.
            Format = format;
            return true;
        }

        /// <summary>
        ///     把输出路径中的变量名换成序号占位符；没有变量时 format 与 path 相同，变量未知或括号不成对时返回 false
        /// </summary>
        public static bool GetFormat(string path, out string format)
        {
            return TryConvert(path ?? string.Empty, out format);
        }

        private static bool TryConvert(string text, out string format)
        {
            var sb = new StringBuilder();
            // format holds the input until success, so a failed conversion hands back the original
            // text.
            format = text;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                // A "}" outside a placeholder means the braces don't pair up.
                if (c == '}')
                {
                    return false;
                }
                if (c != '{')
                {
                    sb.Append(c);
                    i++;
                    continue;
                }
                // The name runs to the next "}"; without one the "{" is unmatched and conversion
                // fails.
                int end = text.IndexOf('}', i + 1);
                if (end < 0)
                {
                    return false;
                }
                string name = text.Substring(i + 1, end - i - 1).Trim();
                int index;
                // Digits are used directly as the index, so "{ 1 }-x" becomes "{1}-x". Negative
                // numbers and numbers past 17 fail the range check.
                if (!int.TryParse(name, out index))
                {
                    index = Array.IndexOf(VarNames, name);
                }
                if (index < 0 || index >= VarNames.Length || name.IndexOf('{') >= 0)
                {
                    return false;
                }
                sb.Append('{').Append(index).Append('}');
                i = end + 1;
            }
            format = sb.ToString();
            return true;
        }
    }
}
