/*
 * Frame orientation values; None, at 0, is the value of an unset field.
 */
namespace Welnolia.Tormetro.Core.Entity
{
    /// <summary>
    ///     图框方向；数值存入图框ID与JSON
    /// </summary>
    internal enum DirectionMode
    {
        None = 0,
        Normal = 1,
        Landscape = 2,
        Portrait = 3
    }
}
