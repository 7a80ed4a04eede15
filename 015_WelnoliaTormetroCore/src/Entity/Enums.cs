/*
 * Defines two internal enums, each with three explicitly numbered members; None and Auto are zero,
 * hence defaults.
 */
namespace Welnolia.Tormetro.Core.Entity
{
    internal enum PdfXuanzhuan
    {
        None = 0,
        Hengxiang = 1,
        Zongxiang = 2
    }

    internal enum PdfXuanzhuanFangxiang
    {
        Auto = 0,
        Sunshizhen = 1,
        Nishizhen = 2
    }
}
