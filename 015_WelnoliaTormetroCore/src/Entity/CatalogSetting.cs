/*
 * Plain settings bag for the drawing-list table. The defaults give a table 165 mm wide (15 + 45 +
 * 80 + 25) with 8 mm rows and 3.5 mm text.
 */
namespace Welnolia.Tormetro.Core.Entity
{
    /// <summary>
    ///     图纸目录表格设置；Location 为对齐方式下拉框的序号，宽高单位为毫米(按 Scale 放大)
    /// </summary>
    internal class CatalogSetting
    {
        public int Scale { get; set; } = 100;

        public decimal RowHeight { get; set; } = 8m;

        public decimal NoWidth { get; set; } = 15m;

        public decimal NumberWidth { get; set; } = 45m;

        public decimal NameWidth { get; set; } = 80m;

        public decimal FrameWidth { get; set; } = 25m;

        public decimal TextHeight { get; set; } = 3.5m;

        public decimal VMargin { get; set; } = 1m;

        public decimal HMargin { get; set; } = 1m;

        /// <summary>
        /// Every location index defaults to 0, the first dropdown entry.
        /// </summary>
        public int TitleLocation { get; set; }

        public int HeaderLocation { get; set; }

        public int NoLocation { get; set; }

        public int NumberLocation { get; set; }

        public int NameLocation { get; set; }

        public int FrameLocation { get; set; }
    }
}
