// Stand-in for the CAD host's drawing colours (EvnoTec.ZaldeLix.Colors): by layer, by block, index and true colours.
// Written first for the UI library (002); Color.Host.cs adds what the plug-ins call.
using System;
using System.ComponentModel;
using System.Globalization;

namespace EvnoTec.ZaldeLix.Colors
{
    public enum ColorMethod
    {
        ByLayer = 0xC0,
        ByBlock = 0xC1,
        ByColor = 0xC2,
        ByAci = 0xC3,
        None = 0xC8
    }

    /// <summary>A drawing colour: by layer, by block, an index colour (1-255), a true colour or none.</summary>
    public sealed partial class Color
    {
        private Color(ColorMethod method, short index, byte red, byte green, byte blue)
        {
            ColorMethod = method;
            ColorIndex = index;
            Red = red;
            Green = green;
            Blue = blue;
        }

        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }

        public bool IsByBlock => ColorMethod == ColorMethod.ByBlock;
        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;
        public bool IsNone => ColorMethod == ColorMethod.None;

        public static Color FromColorIndex(ColorMethod method, short index)
        {
            var rgb = method == ColorMethod.ByAci ? AciToRgb(index) : System.Drawing.Color.White;
            return new Color(method, index, rgb.R, rgb.G, rgb.B);
        }

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            return new Color(ColorMethod.ByColor, 0, red, green, blue);
        }

        /// <summary>The RGB value the colour is drawn with.</summary>
        public System.Drawing.Color ColorValue => System.Drawing.Color.FromArgb(Red, Green, Blue);

        public string ColorNameForDisplay
        {
            get
            {
                switch (ColorMethod)
                {
                    case ColorMethod.ByLayer: return "ByLayer";
                    case ColorMethod.ByBlock: return "ByBlock";
                    case ColorMethod.None: return "None";
                    case ColorMethod.ByAci: return ColorIndex < s_aciNames.Length ? s_aciNames[ColorIndex] : ColorIndex.ToString(CultureInfo.InvariantCulture);
                    default: return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", Red, Green, Blue);
                }
            }
        }

        /// <summary>The text ColorNameForDisplay gives, read back; anything else is null.</summary>
        public static Color Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            text = text.Trim();
            if (text.Equals("ByLayer", StringComparison.OrdinalIgnoreCase)) return FromColorIndex(ColorMethod.ByLayer, 256);
            if (text.Equals("ByBlock", StringComparison.OrdinalIgnoreCase)) return FromColorIndex(ColorMethod.ByBlock, 0);
            if (text.Equals("None", StringComparison.OrdinalIgnoreCase)) return FromColorIndex(ColorMethod.None, 257);
            int named = Array.FindIndex(s_aciNames, n => n != null && n.Equals(text, StringComparison.OrdinalIgnoreCase));
            if (named > 0) return FromColorIndex(ColorMethod.ByAci, (short)named);
            if (short.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out short index) && index > 0 && index < 256)
                return FromColorIndex(ColorMethod.ByAci, index);
            var parts = text.Split(',');
            if (parts.Length == 3 && byte.TryParse(parts[0], out byte r) && byte.TryParse(parts[1], out byte g) && byte.TryParse(parts[2], out byte b))
                return FromRgb(r, g, b);
            return null;
        }

        private static readonly string[] s_aciNames = { null, "Red", "Yellow", "Green", "Cyan", "Blue", "Magenta", "White" };

        /// <summary>Index colours 1-9 are the standard ones; 10-255 are a hue wheel of shades and 250-255 greys.</summary>
        private static System.Drawing.Color AciToRgb(short index)
        {
            switch (index)
            {
                case 1: return System.Drawing.Color.FromArgb(255, 0, 0);
                case 2: return System.Drawing.Color.FromArgb(255, 255, 0);
                case 3: return System.Drawing.Color.FromArgb(0, 255, 0);
                case 4: return System.Drawing.Color.FromArgb(0, 255, 255);
                case 5: return System.Drawing.Color.FromArgb(0, 0, 255);
                case 6: return System.Drawing.Color.FromArgb(255, 0, 255);
                case 7: return System.Drawing.Color.FromArgb(255, 255, 255);
                case 8: return System.Drawing.Color.FromArgb(128, 128, 128);
                case 9: return System.Drawing.Color.FromArgb(192, 192, 192);
            }
            if (index >= 250 && index <= 255)
            {
                int grey = 51 + (index - 250) * 40;
                return System.Drawing.Color.FromArgb(grey, grey, grey);
            }
            if (index < 10 || index > 249)
                return System.Drawing.Color.White;
            double hue = (index / 10 - 1) * 15.0;
            double value = 1.0 - (index % 10 / 2) * 0.2;
            bool pale = index % 2 == 1;
            double h = hue / 60.0;
            int sector = (int)Math.Floor(h) % 6;
            double f = h - Math.Floor(h);
            double s = pale ? 0.5 : 1.0;
            double p = value * (1 - s), q = value * (1 - f * s), t = value * (1 - (1 - f) * s);
            double[] rgb;
            switch (sector)
            {
                case 0: rgb = new[] { value, t, p }; break;
                case 1: rgb = new[] { q, value, p }; break;
                case 2: rgb = new[] { p, value, t }; break;
                case 3: rgb = new[] { p, q, value }; break;
                case 4: rgb = new[] { t, p, value }; break;
                default: rgb = new[] { value, p, q }; break;
            }
            return System.Drawing.Color.FromArgb((int)Math.Round(rgb[0] * 255), (int)Math.Round(rgb[1] * 255), (int)Math.Round(rgb[2] * 255));
        }

        public bool Equals(Color other)
        {
            return !(other is null) && ColorMethod == other.ColorMethod && ColorIndex == other.ColorIndex &&
                   Red == other.Red && Green == other.Green && Blue == other.Blue;
        }

        public override bool Equals(object obj) => Equals(obj as Color);
        public override int GetHashCode() => ((int)ColorMethod << 24) ^ (ColorIndex << 16) ^ (Red << 8) ^ Green ^ (Blue << 4);
        public static bool operator ==(Color a, Color b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(Color a, Color b) => !(a == b);
        public override string ToString() => ColorNameForDisplay;
    }

    /// <summary>Converts colours to and from the text ColorNameForDisplay gives.</summary>
    public partial class ColorConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return value is string text ? Color.Parse(text) : base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Color color)
                return color.ColorNameForDisplay;
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
