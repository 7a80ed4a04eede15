/*
 * Groups print options; Padding defaults to an all-zero margin object rather than null.
 */
namespace Welnolia.Tormetro.Core.Entity
{
    /// <summary>
    ///     打印设置
    /// </summary>
    internal class PrintSettings
    {
        public Padding Padding { get; set; } = new Padding();
    }
}
