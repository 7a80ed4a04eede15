namespace Welnolia.Tormetro.Core.Common
{
    /// <summary>
    ///     PE文件位数
    /// </summary>
    internal enum Bit
    {
        Bit32,
        Bit64
    }
}
