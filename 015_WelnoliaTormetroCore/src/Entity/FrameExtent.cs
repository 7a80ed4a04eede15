/*
 * Lists the allowed frame lengthening amounts; each member's numeric value equals its count, so
 * casting to int gives it directly.
 */
namespace Welnolia.Tormetro.Core.Entity
{
    /// <summary>
    ///     图框加长量，数值为加长的八分之几；图框ID按 (int)extent 编码，Custom 不与其它值冲突
    /// </summary>
    internal enum FrameExtent
    {
        Zero = 0,
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
        Seven = 7,
        Eight = 8,
        /// <summary>
        /// Past Eight only even counts appear, and past Twenty only steps of four.
        /// </summary>
        Ten = 10,
        Twelve = 12,
        Fourteen = 14,
        Sixteen = 16,
        Eighteen = 18,
        Twenty = 20,
        TwentyFour = 24,
        TwentyEight = 28,
        Custom = 999
    }
}
