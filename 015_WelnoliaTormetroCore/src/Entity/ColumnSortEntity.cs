/*
 * Pairs a print-list column name with its WinForms sort direction.
 */
using System.Windows.Forms;

namespace Welnolia.Tormetro.Core.Entity
{
    /// <summary>
    ///     打印列表的排序列
    /// </summary>
    internal class ColumnSortEntity
    {
        public string Name { get; set; }

        public SortOrder SortOrder { get; set; }
    }
}
