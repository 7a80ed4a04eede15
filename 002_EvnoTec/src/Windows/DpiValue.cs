using JetBrains.Annotations;
using System.Globalization;

namespace EvnoTec.Windows
{
    /// <summary>
    ///   Represents an arbitrary DPI value.
    /// </summary>
    /// <remarks>
    ///   At one time, screen resolutions were discussed in "dots per inch". Although this is a general measure of the
    ///   resolution level of a screen, the UI utilizes "dots per inch" in a slightly different manner than the
    ///   typical understanding of DPI. When the UI utilizes the DPI measure, it is instead utilizing the
    ///   "device independent pixel" measure. That is, the ratio of a device's resolution to that 96 pixels per inch
    ///   value, which is the value of 100% display resolution in Windows.
    /// </remarks>
    [PublicAPI]
    public struct DpiValue
    {
        /// <summary>
        ///   Gets the DPI value of the primary display.
        /// </summary>
        public static DpiValue System
        {
            get { return DisplayDeviceInfo.Primary.Dpi; }
        }

        /// <summary>
        /// NaN marks a DPI with no single value, for example when the two axes of a DpiValue2D
        /// disagree.
        /// </summary>
        internal static DpiValue Invalid { get; } = (DpiValue)double.NaN;

        [PublicAPI]
        public static DpiValue Standard { get; } = (DpiValue)96;

        /// <summary>
        ///   Initilizes a new instance of the <see cref="DpiValue"/> class.
        /// </summary>
        public DpiValue(double dpi)
        {
            Dpi = dpi;
        }

        [PublicAPI]
        private double Dpi { get; }

        /// <summary>
        ///   Determines whether this DPI value is valid.
        /// </summary>
        [PublicAPI]
        public bool IsValid()
        {
            return IsValid(null);
        }

        /// <summary>
        ///   Determines whether this DPI value is valid.
        /// </summary>
        [PublicAPI]
        public bool IsValid(DpiValueComparer comparer)
        {
            comparer = comparer ?? DpiValueComparer.Default;
            // A DPI must be finite and above the comparer's tolerance; with the default 0.1, a DPI
            // of 0.05 is invalid.
            return !double.IsNaN(Dpi) && !double.IsInfinity(Dpi) &&
                   comparer.CompareZero(Dpi) > 0;
        }

        [PublicAPI]
        public double ToDouble()
        {
            return Dpi;
        }

        /// <summary>
        ///   Converts this DPI value to its <see langword="double"/> value in percent.
        /// </summary>
        [PublicAPI]
        public double ToPercent()
        {
            return 100d * ToScaleFactor();
        }

        /// <summary>
        ///   Converts this DPI value to its <see langword="int"/> value in percent.
        /// </summary>
        [PublicAPI]
        public int ToPercentInt32()
        {
            // 120 DPI gives a factor of 1.25, so this returns 125; the midpoint rounds away from
            // zero.
            return ToScaleFactor().Scale(100, ScaleFactorAction.Scale, ScaleFactorRounding.RoundAwayFromZero);
        }

        [PublicAPI]
        public ScaleFactor ToScaleFactor()
        {
            return ToScaleFactor(Standard);
        }

        [PublicAPI]
        [Pure]
        public ScaleFactor ToScaleFactor(DpiValue other)
        {
            // Dividing by a zero DPI gives infinity or NaN, and the ScaleFactor constructor then
            // throws ArgumentOutOfRangeException.
            return new ScaleFactor(Dpi / other.Dpi);
        }

        public override string ToString()
        {
            return Dpi.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        ///   Initializes a new DPI value based on a percentage.
        /// </summary>
        [PublicAPI]
        [Pure]
        public static DpiValue FromPercent(double percent)
        {
            // 150 percent gives 1.5 × 96 = 144 DPI.
            return new DpiValue(percent / 100 * Standard);
        }

        public static implicit operator DpiValue(double dpi)
        {
            return new DpiValue(dpi);
        }

        public static implicit operator double(DpiValue dpi)
        {
            return dpi.Dpi;
        }
    }
}
