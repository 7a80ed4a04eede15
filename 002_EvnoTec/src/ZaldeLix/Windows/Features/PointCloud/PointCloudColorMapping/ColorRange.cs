namespace EvnoTec.ZaldeLix.Windows.Features.PointCloud.PointCloudColorMapping;

using System.Collections.Generic;
using System.Windows.Media;

/// <summary>One band of a colour ramp: the values from Min to Max shown in Color.</summary>
public class ColorRange
{
    public double Min { get; set; }
    public double Max { get; set; }
    public Color Color { get; set; }
}

public partial class ColorRamp
{
    /// <summary>
    /// Splits the range values into NumColors equal bands. A gradient ramp blends from MinColor to
    /// MaxColor across the bands; otherwise the bands take Colors in order (MinColor past its end).
    /// </summary>
    public void UpdateRamp()
    {
        RangeList = new List<ColorRange>();
        int count = NumColors;
        if (count < 1)
            return;
        double step = (MaxRangeValue - MinRangeValue) / count;
        for (int i = 0; i < count; i++)
        {
            Color color;
            if (IsGradient)
            {
                double t = count == 1 ? 0 : (double)i / (count - 1);
                color = Color.FromArgb(Blend(MinColor.A, MaxColor.A, t), Blend(MinColor.R, MaxColor.R, t),
                                       Blend(MinColor.G, MaxColor.G, t), Blend(MinColor.B, MaxColor.B, t));
            }
            else
            {
                color = Colors != null && i < Colors.Length ? Colors[i] : MinColor;
            }
            RangeList.Add(new ColorRange { Min = MinRangeValue + i * step, Max = MinRangeValue + (i + 1) * step, Color = color });
        }
    }

    private static byte Blend(byte from, byte to, double t)
    {
        return (byte)System.Math.Round(from + (to - from) * t);
    }
}
