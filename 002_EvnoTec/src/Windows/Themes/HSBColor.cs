/*
 * Holds a color as hue in degrees (0–360) plus saturation, brightness and opacity on a 0–100
 * scale, and converts to and from WPF Color with the usual HSV sector formulas. The setters and
 * FixRange clamp into those ranges. SetHSB, the numeric and string constructors and the arithmetic
 * operators do not clamp, so combined colors may sit out of range until FixRange runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace EvnoTec.Windows.Themes
{
    public class HSBColor
    {
        /// <summary>
        /// 色相
        /// </summary>
        private double mHue;
        /// <summary>
        /// 饱和度
        /// </summary>
        private double mSaturation;
        /// <summary>
        /// 亮度
        /// </summary>
        private double mBrightness;
        /// <summary>
        /// 透明度
        /// </summary>
        private double mOpacity;

        /// <summary>
        /// Clamps rather than wraps: -30 becomes 0 and 370 becomes 360, which ToColor renders like
        /// 0 because its sector index is taken modulo 6.
        /// </summary>
        public double Hue
        {
            get { return mHue; }
            set { mHue = CheckHueRange(value); }
        }

        /// <summary>
        /// Like Brightness and Opacity, clamps to 0–100, so 120 becomes 100.
        /// </summary>
        public double Saturation
        {
            get { return mSaturation; }
            set { mSaturation = CheckRange(value); }
        }

        public double Brightness
        {
            get { return mBrightness; }
            set { mBrightness = CheckRange(value); }
        }

        public double Opacity
        {
            get { return mOpacity; }
            set { mOpacity = CheckRange(value); }
        }

        /// <summary>
        /// 应用到主题色之间的操作方式
        /// </summary>
        public OperationType Operation { get; set; }

        /// <summary>
        /// Writing overwrites all four components of this instance in place and leaves Operation
        /// unchanged.
        /// </summary>
        internal Color Argb
        {
            get { return ToColor(); }
            set { FromColor(value, this); }
        }

        public HSBColor()
        {
            SetHSB(0, 0, 0, 100);
        }

        public HSBColor(double hue, double saturation, double brightness, double opacity = 100)
        {
            SetHSB(hue, saturation, brightness, opacity);
        }

        public HSBColor(Color color)
        {
            HSBColor hsbColor = FromColor(color);
            SetHSB(hsbColor.Hue, hsbColor.Saturation, hsbColor.Brightness, hsbColor.Opacity);
        }

        /// <summary>
        /// Accepts text such as "HSB:200,50,80" or "200,50,80,90": anything up to the first colon
        /// is dropped and the rest is split on commas.
        /// </summary>
        public HSBColor(string hsbStr)
        {
            int index = hsbStr.IndexOf(':');
            string hsbParam = hsbStr;
            if (index >= 0 && index < hsbStr.Length)
            {
                hsbParam = hsbStr.Substring(index + 1);
            }
            var strs = hsbParam.Split(',');
            List<int> nums = new List<int>();
            foreach (var item in strs)
            {
                // Convert.ToInt32 throws FormatException on a fractional or empty part, before the
                // count is checked.
                nums.Add(Convert.ToInt32(item));
            }
            // Three numbers imply opacity 100, and any other count yields opaque black; nothing
            // here is clamped.
            if (nums.Count == 4)
            {
                SetHSB(nums[0], nums[1], nums[2], nums[3]);
            }
            else if (nums.Count == 3)
            {
                SetHSB(nums[0], nums[1], nums[2], 100);
            }
            else
            {
                //error
                SetHSB(0, 0, 0, 100);
            }
        }

        /// <summary>
        /// Bypassing the clamping setters lets operator results such as brightness 110 exist until
        /// FixRange trims them to 100.
        /// </summary>
        public void SetHSB(double hue, double saturation, double brightness, double opacity = 100)
        {
            mHue = hue;
            mSaturation = saturation;
            mBrightness = brightness;
            mOpacity = opacity;
        }

        /// <summary>
        /// Gets an RGB color from the current HSB color.
        /// </summary>
        public Color ToColor()
        {
            double h = mHue;
            double s = 0.01 * mSaturation;
            double b = 0.01 * mBrightness;
            // Opacity 100 gives alpha 255. The 1e-10 addend, used below too, pushes exact halves
            // up instead of letting Math.Round's default round-half-to-even pull them down.
            int alpha = (int)Math.Round(2.55 * mOpacity + 0.0000000001);

            Color color = new Color();
            color.A = (byte)alpha;

            // hi is the 60-degree sector holding the hue and f is the fraction through it: h = 200
            // gives hi = 3 and f ≈ 0.333, and h = 360 wraps to sector 0.
            int hi = (int)Math.Floor(h / 60.0) % 6;
            double f = (h / 60.0) - Math.Floor(h / 60.0);

            // p is the sector's lowest channel, q the falling one and t the rising one; b = 0.8, s
            // = 0.5 and f = 1/3 give 0.4, ≈0.667 and ≈0.533.
            double p = b * (1 - s);
            double q = b * (1 - f * s);
            double t = b * (1 - (1 - f) * s);

            // Each sector routes b, p and q or t to R, G and B; for h = 200, sector 3 gives R = p
            // → 102, G = q → 170 and B = b → 204.
            switch (hi)
            {
                case 0:
                    color.R = (byte)Math.Round(b * 255 + 0.0000000001);
                    color.G = (byte)Math.Round(t * 255 + 0.0000000001);
                    color.B = (byte)Math.Round(p * 255 + 0.0000000001);
                    break;
                case 1:
                    color.R = (byte)Math.Round(q * 255 + 0.0000000001);
                    color.G = (byte)Math.Round(b * 255 + 0.0000000001);
                    color.B = (byte)Math.Round(p * 255 + 0.0000000001);
                    break;
                case 2:
                    color.R = (byte)Math.Round(p * 255 + 0.0000000001);
                    color.G = (byte)Math.Round(b * 255 + 0.0000000001);
                    color.B = (byte)Math.Round(t * 255 + 0.0000000001);
                    break;
                case 3:
                    color.R = (byte)Math.Round(p * 255 + 0.0000000001);
                    color.G = (byte)Math.Round(q * 255 + 0.0000000001);
                    color.B = (byte)Math.Round(b * 255 + 0.0000000001);
                    break;
                case 4:
                    color.R = (byte)Math.Round(t * 255 + 0.0000000001);
                    color.G = (byte)Math.Round(p * 255 + 0.0000000001);
                    color.B = (byte)Math.Round(b * 255 + 0.0000000001);
                    break;
                case 5:
                    color.R = (byte)Math.Round(b * 255 + 0.0000000001);
                    color.G = (byte)Math.Round(p * 255 + 0.0000000001);
                    color.B = (byte)Math.Round(q * 255 + 0.0000000001);
                    break;
            }

            return color;
        }

        /// <summary>
        /// Gets an HSB color from the specified RGB color.
        /// </summary>
        public static HSBColor FromColor(Color rgbColor)
        {
            HSBColor color = new HSBColor();
            FromColor(rgbColor, color);
            return color;
        }

        private static void FromColor(Color rgbColor, HSBColor hsbColor)
        {
            // Converts RGB to HSV on 0–1 channels: brightness is the largest channel and
            // saturation is 1 − min/max.
            double r = ((double)rgbColor.R) / 255;
            double g = ((double)rgbColor.G) / 255;
            double b = ((double)rgbColor.B) / 255;

            double maxb = Math.Max(r, Math.Max(g, b));
            double minb = Math.Min(r, Math.Min(g, b));

            double h, s, d = (maxb - minb);

            // Grays get hue 0. Otherwise the largest channel picks a 0, 120 or 240 degree offset,
            // and the red branch adds 360 and takes the remainder so negatives wrap; for example,
            // RGB(255, 0, 51) gives -12 + 360 = 348.
            if (maxb == minb)
            {
                h = 0;
            }
            else if (maxb == r)
            {
                h = (60 * ((g - b) / d) + 360) % 360;
            }
            else if (maxb == g)
            {
                h = 60 * ((b - r) / d) + 120;
            }
            else
            {
                h = 60 * ((r - g) / d) + 240;
            }

            // Black gets saturation 0 instead of dividing by zero. RGB(102, 170, 204) comes back
            // as about H 200, S 50 and B 80, which inverts the ToColor example.
            s = (maxb != 0) ? 1 - (minb / maxb) : 0;

            double bt = maxb;

            hsbColor.mOpacity = 100d * rgbColor.A / 255;
            hsbColor.mHue = h;
            hsbColor.mSaturation = 100 * s;
            hsbColor.mBrightness = 100 * bt;
        }

        /// <summary>
        /// Builds a new instance without clamping and leaves both operands unchanged; the result's
        /// Operation is None and is not copied from either operand.
        /// </summary>
        public static HSBColor operator +(HSBColor a, HSBColor b)
        {
            HSBColor c = new HSBColor(a.Hue + b.Hue, a.Saturation + b.Saturation, a.Brightness + b.Brightness, a.Opacity + b.Opacity);
            return c;
        }

        public static HSBColor operator -(HSBColor a, HSBColor b)
        {
            HSBColor c = new HSBColor(a.Hue - b.Hue, a.Saturation - b.Saturation, a.Brightness - b.Brightness, a.Opacity - b.Opacity);
            return c;
        }

        /// <summary>
        /// Hue is multiplied too: brightness 80 × 0.5 gives 40, but the hue survives only if the
        /// applied hue is 1.
        /// </summary>
        public static HSBColor operator *(HSBColor a, HSBColor b)
        {
            HSBColor c = new HSBColor(a.Hue * b.Hue, a.Saturation * b.Saturation, a.Brightness * b.Brightness, a.Opacity * b.Opacity);
            return c;
        }

        internal void FixRange()
        {
            mHue = CheckHueRange(mHue);
            mSaturation = CheckRange(mSaturation);
            mBrightness = CheckRange(mBrightness);
            mOpacity = CheckRange(mOpacity);
        }

        private double CheckRange(double value)
        {
            value = Math.Max(value, 0);
            value = Math.Min(value, 100);
            return value;
        }

        private double CheckHueRange(double value)
        {
            value = Math.Max(value, 0);
            value = Math.Min(value, 360);
            return value;
        }

        public override string ToString()
        {
            return $"H:{Hue} S:{Saturation} B:{Brightness} A:{Opacity} Operation:{Operation}";
        }

        public string ToString(int flag)
        {
            if (flag == 0)
                return $"H:{Hue} S:{Saturation} B:{Brightness} A:{Opacity}";
            return $"H:{Hue} S:{Saturation} B:{Brightness} A:{Opacity} Operation:{Operation}";
        }

        /// <summary>
        /// ThemeColorGenerator's two-argument GenerateHSBColor replaces the base with the applied
        /// color for None and applies the matching operator for the other values.
        /// </summary>
        public enum OperationType
        {
            None = 0,

            Add = 1,

            Subtract = 2,

            Multiply = 3,
        }
    }
}
