using JetBrains.Annotations;
using System;
using System.Runtime.CompilerServices;

namespace EvnoTec.Windows
{
    /// <summary>
    ///   Represents a two-dimensional DPI value.
    /// </summary>
    /// <remarks>
    ///   In most cases, the X and Y values are the same value. However, in cases where true high-dpi is enabled on
    ///   Windows, the X and Y values may be drastically different from each other. The test for this is larger-scale
    ///   distances on a 72dpi screen appear nearly the same size as that of a 350dpi screen. Whereas the larger values
    ///   appear the same size on the screen, smaller values, like the default decimal point, are appropriately large
    ///   simply because the higher dpi requires more pixels to represent the decimal point.
    /// </remarks>
    [PublicAPI]
    public struct DpiValue2D
    {
        /// <summary>
        ///   Gets a <see cref="DpiValue2D"/> representing the current DPI settings.
        /// </summary>
        [PublicAPI]
        public static DpiValue2D System
        {
            get { return DisplayDeviceInfo.Primary.Dpi2D; }
        }

        /// <summary>
        ///   Gets a <see cref="DpiValue2D"/> representing the standard 100% value.
        /// </summary>
        [PublicAPI]
        public static DpiValue2D Standard { get; } = new DpiValue2D(DpiValue.Standard);

        /// <summary>
        ///   Initializes a new instance of the <see cref="DpiValue2D"/> class.
        /// </summary>
        [PublicAPI]
        public DpiValue2D(DpiValue dpi)
        {
            X = dpi;
            Y = dpi;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="DpiValue2D"/> class.
        /// </summary>
        [PublicAPI]
        public DpiValue2D(DpiValue dpiX, DpiValue dpiY)
        {
            X = dpiX;
            Y = dpiY;
        }

        #region Instance Members

        /// <summary>
        ///   Gets a value specifying the X-dpi.
        /// </summary>
        [PublicAPI]
        public DpiValue X { get; }

        /// <summary>
        ///   Gets a value specifying the Y-dpi.
        /// </summary>
        [PublicAPI]
        public DpiValue Y { get; }

        /// <summary>
        ///   Determines whether the specified <see cref="DpiValue2D"/> value is valid.
        /// </summary>
        [PublicAPI]
        public bool IsValid()
        {
            return IsValid(null);
        }

        /// <summary>
        ///   Determines whether the specified <see cref="DpiValue2D"/> value is valid.
        /// </summary>
        [PublicAPI]
        public bool IsValid(DpiValueComparer comparer)
        {
            comparer = comparer ?? DpiValueComparer.Default;
            return X.IsValid(comparer) && Y.IsValid(comparer);
        }

        [PublicAPI]
        public DpiValue ToDpiValue()
        {
            return ToDpiValue(null);
        }

        [PublicAPI]
        public DpiValue ToDpiValue(DpiValueComparer comparer)
        {
            comparer = comparer ?? DpiValueComparer.Default;

            // One DPI is only produced when both axes are valid and lie within the tolerance of
            // each other; their mean is returned, otherwise Invalid.
            if (IsValid(comparer) && comparer.Equals(X, Y))
            {
                return new DpiValue(((double)X + Y) / 2);
            }

            return DpiValue.Invalid;
        }

        /// <summary>
        ///   Returns a string representation of the current DPI value.
        /// </summary>
        public override string ToString()
        {
            FormattableString fs = $"{X},{Y}";
            return FormattableString.Invariant(fs);
        }

        /// <summary>
        ///   Calculates the scale factor of this <see cref="DpiValue2D"/> against the standard DPI value.
        /// </summary>
        [PublicAPI]
        [Pure]
        public ScaleFactor2D ToScaleFactor()
        {
            return ToScaleFactor(Standard);
        }

        /// <summary>
        ///   Calculates the scale factor of this <see cref="DpiValue2D"/> against the provided <paramref name="other"/> DPI
        ///   value.
        /// </summary>
        [PublicAPI]
        [Pure]
        public ScaleFactor2D ToScaleFactor(DpiValue2D other)
        {
            // Each axis is divided by itself, so 144 by 96 DPI gives factors 1.5 and 1.0; a zero
            // DPI in other makes the constructor throw.
            return new ScaleFactor2D((double)X / other.X, (double)Y / other.Y);
        }

        #endregion
    }
}
