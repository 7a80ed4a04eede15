/*
 * Reads and writes a frame size table as an xlsx workbook through MiniExcel. Read queries without
 * a header row, so each row is a dictionary keyed by column letter (A, B, C). It skips the first
 * row and fully blank rows and parses width and height as whole millimetres. Write emits
 * dictionaries keyed by the named headers instead. The number given to each Row is the 1-based
 * sheet row, so errors point at the spreadsheet line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MiniExcelLibs;

namespace Welnolia.Tormetro.Core.Entity
{
    /// <summary>
    ///     图幅表(.xlsx)：第1行为表头，之后每行为 名称、宽度、高度(整数毫米)
    /// </summary>
    internal static class FrameTableWorkbook
    {
        private const string NameHeader = "图幅名称";
        private const string WidthHeader = "宽度(mm)";
        private const string HeightHeader = "高度(mm)";

        public static IEnumerable<FrameSizeTable.Row> Read(string path)
        {
            var rows = new List<FrameSizeTable.Row>();
            int line = 0;
            foreach (IDictionary<string, object> cells in MiniExcel.Query(path, false, null, ExcelType.XLSX))
            {
                // Counts every row, blank ones included, so the reported line matches the sheet
                // row.
                line++;
                if (line == 1)
                {
                    continue;
                }
                string name = Cell(cells, "A");
                string width = Cell(cells, "B");
                string height = Cell(cells, "C");
                // Only rows with all three cells blank are skipped; a row with a name but a
                // missing size reaches ParseSize and throws.
                if (string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(width) && string.IsNullOrWhiteSpace(height))
                {
                    continue;
                }
                rows.Add(new FrameSizeTable.Row(line, name, ParseSize(width, line), ParseSize(height, line)));
            }
            return rows;
        }

        public static void Write(string path, List<FrameSizeTable.Row> rows)
        {
            var sheet = new List<Dictionary<string, object>>();
            foreach (var row in rows)
            {
                sheet.Add(new Dictionary<string, object>
                {
                    { NameHeader, row.Name },
                    { WidthHeader, row.Width },
                    { HeightHeader, row.Height }
                });
            }
            // With no rows, one blank row is written so the saved sheet still gets the three
            // header columns from the dictionary keys.
            if (sheet.Count == 0)
            {
                sheet.Add(new Dictionary<string, object> { { NameHeader, null }, { WidthHeader, null }, { HeightHeader, null } });
            }
            // Prints the header row, names the sheet, and overwrites any existing file at path.
            MiniExcel.SaveAs(path, sheet, true, "图幅", ExcelType.XLSX, null, true);
        }

        private static string Cell(IDictionary<string, object> cells, string column)
        {
            object value;
            // A missing or null cell yields null; any other value is formatted invariantly and
            // trimmed, so "  A3 " becomes "A3".
            return cells.TryGetValue(column, out value) && value != null
                ? Convert.ToString(value, CultureInfo.InvariantCulture).Trim()
                : null;
        }

        /// <summary>
        ///     宽高须为整数毫米(允许 "420.0" 这类整数值)
        /// </summary>
        private static int ParseSize(string text, int line)
        {
            double value;
            // "420.0" passes and returns 420; "420.5" fails the floor check, and NaN fails it too.
            // Empty text and values outside the int range throw before the cast.
            if (string.IsNullOrEmpty(text)
                || !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                || value != Math.Floor(value) || value < int.MinValue || value > int.MaxValue)
            {
                throw new InvalidDataException("第" + line.ToString(CultureInfo.CurrentCulture) + "行：宽度和高度必须是整数毫米值。");
            }
            return (int)value;
        }
    }
}
