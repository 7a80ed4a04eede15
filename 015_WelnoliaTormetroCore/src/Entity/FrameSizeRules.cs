/*
 * Decides whether a measurement belongs to the standard series. That holds when its short side
 * equals the Height of a base size and its long side is the base long side stretched by a whole
 * number of eighths, or is a fixed size the querier knows. Returns the first size and extent that
 * fit, with flags saying which rounding produced the long side.
 */
using System;
using System.Drawing;

namespace Welnolia.Tormetro.Core.Entity
{
    /// <summary>标准数值系列和现有加长倍率都是图幅身份的一部分；除此之外才属于可迁移自定义图幅。</summary>
    internal static class FrameSizeRules
    {
        public static bool IsStandardSeries(Frame frame)
        {
            if (frame.IsStandard) return true;
            FrameSize size; FrameExtent extent; FrameRounding rounding;
            return TryClassify(frame.Measurement, out size, out extent, out rounding);
        }
        /// <summary>
        /// Scanning goes by size first, then by extent from Zero; extents beyond 8 for A4, or
        /// beyond 20 for the other sizes, count only when they hit a fixed size exactly.
        /// </summary>
        public static bool TryClassify(Size measurement, out FrameSize size, out FrameExtent extent, out FrameRounding rounding)
        {
            int major = Math.Max(measurement.Width, measurement.Height);
            int minor = Math.Min(measurement.Width, measurement.Height);
            for (int s = (int)FrameSize.A0; s <= (int)FrameSize.A4; s++)
            {
                Size baseSize;
                Frame.FrameQuerier.TryGetFixedSize((FrameSize)s, FrameExtent.Zero, out baseSize);
                if (minor != baseSize.Height) continue;
                for (int e = (int)FrameExtent.Zero; e <= 30; e++)
                {
                    Size exact;
                    bool hasLegacyCode = Frame.FrameQuerier.TryGetFixedSize((FrameSize)s, (FrameExtent)e, out exact) && major == exact.Width;
                    if (!hasLegacyCode && e > (s == (int)FrameSize.A4 ? 8 : 20)) continue;
                    // With a base long side of 297 and e = 1 this is 334.125, so 334 matches as
                    // Nearest and Down, and 335 matches only as Up.
                    decimal scaled = (decimal)baseSize.Width * (8 + e) / 8;
                    FrameRounding result = FrameRounding.None;
                    if (major == decimal.Floor(scaled + 0.5M)) result |= FrameRounding.Nearest;
                    if (major == decimal.Floor(scaled)) result |= FrameRounding.Down;
                    if (major == decimal.Ceiling(scaled)) result |= FrameRounding.Up;
                    if (hasLegacyCode) result |= FrameRounding.LegacyFixed;
                    if (result != FrameRounding.None)
                    {
                        size = (FrameSize)s; extent = (FrameExtent)e; rounding = result;
                        return true;
                    }
                }
            }
            size = FrameSize.Custom; extent = FrameExtent.Custom; rounding = FrameRounding.None; return false;
        }
    }
}
