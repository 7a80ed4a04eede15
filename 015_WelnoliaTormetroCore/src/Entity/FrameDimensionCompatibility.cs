/*
 * Decides whether a plotted width and height fit a frame's measurement at some integer scale, and
 * returns the scale, the leftover distance and whether the fit is exact, accepted or matches a
 * tangent alias size. Standard frames, and custom ones that FrameSizeRules classifies into the
 * standard series, get a rounded calculated scale and can be accepted. Other frames are only
 * measured at the given legacy scale.
 */
using System;
using System.Drawing;

namespace Welnolia.Tormetro.Core.Entity
{
    internal static class FrameDimensionCompatibility
    {
        internal const double Epsilon = 1e-07;

        public static FrameDimensionMatch Check(Frame frame, double width, double height,
            Rotation rotation, bool allowError, bool tangentAliases,
            int legacyScale)
        {
            Size s = frame.Measurement;
            FrameSize size; FrameExtent extent; FrameRounding rounding;
            bool series;
            if (frame.IsStandard)
            {
                size = frame.GetFrameSize();
                extent = frame.GetFrameExtent();
                series = true;
            }
            else series = FrameSizeRules.TryClassify(s, out size, out extent, out rounding);
            // Distance starts at double.MaxValue and Accepted starts false, which is what every
            // early return hands back.
            FrameDimensionMatch result = new FrameDimensionMatch { IsSeries = series, Distance = double.MaxValue };
            bool rotating = rotation == Rotation.Rotation90 || rotation == Rotation.Rotation270;
            double mx = rotating ? s.Height : s.Width;
            double my = rotating ? s.Width : s.Height;
            if (width <= 0 || height <= 0 || mx <= 0 || my <= 0 || (width < height) != (mx < my)) return result;
            // The scale comes from one axis only: the frame's height when unrotated, its width
            // when rotated. For example, 29700 over a 297 measurement gives 100, and a width of
            // 42150 against 420 then leaves dx = 1.5.
            double calibratedP = rotating ? width / mx : height / my;
            if (double.IsNaN(calibratedP) || double.IsInfinity(calibratedP) || calibratedP > int.MaxValue - 1) return result;
            int scale = series ? (int)(calibratedP + 0.5) : legacyScale;
            if (scale < 1) return result;
            double pdfX = width / scale, pdfY = height / scale;
            double dx = Math.Abs(pdfX - mx), dy = Math.Abs(pdfY - my);
            result.Scale = scale; result.Distance = dx + dy;
            result.Exact = dx <= Epsilon && dy <= Epsilon;
            result.PerfectVariant = result.Exact;
            if (!series) return result;
            // Within tolerance the uncalibrated axis may be off by up to about 2 and the
            // calibrated one by under 1, so the dx = 1.5 case is accepted only when allowError is
            // set.
            result.Accepted = result.Exact || allowError && ((rotating ? dy : dx) <= 2.0000001) && ((rotating ? dx : dy) < 1);

            Size tangent;
            if (tangentAliases && Common.TangentFrameSizes.TryGet(size, extent, out tangent)
                && Math.Abs(tangent.Width - s.Width) <= 2 && Math.Abs(tangent.Height - s.Height) <= 2)
            {
                double tx = Math.Abs(pdfX - (rotating ? tangent.Height : tangent.Width));
                double ty = Math.Abs(pdfY - (rotating ? tangent.Width : tangent.Height));
                if (tx <= Epsilon && ty <= Epsilon)
                {
                    result.Accepted = true; result.PerfectVariant = true;
                    result.Distance = Math.Min(result.Distance, tx + ty);
                }
            }
            return result;
        }
    }
}
