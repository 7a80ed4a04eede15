/*
 * Plain result holder with public fields and no logic; callers set and read each flag, distance
 * and scale directly.
 */
namespace Welnolia.Tormetro.Core.Entity
{
    /// <summary>
    ///     绘制矩形与图框尺寸的匹配结果 (FrameDimensionCompatibility.Check)
    /// </summary>
    internal class FrameDimensionMatch
    {
        public bool IsSeries;

        public double Distance;

        public int Scale;

        public bool Exact;

        public bool PerfectVariant;

        public bool Accepted;
    }
}
