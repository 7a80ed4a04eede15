using JetBrains.Annotations;
using System;

namespace EvnoTec.Windows
{
    /// <summary>
    /// A two-dimensional, directional scaling metric intended for use when considering UI values.
    /// </summary>
    /// <remarks>
    ///   In modern versions of Windows, true high-dpi support is now available, but that setting enables different scale
    ///   factors between the X and Y axes. This structure helps simplify the calculations required to effectively
    ///   calculate both scale factors, as well as condensing which scale factor will be utilized when only a single
    ///   metric is called for.
    /// </remarks>
    /// <seealso cref="IEquatable{ScaleFactor2D}" />
    [PublicAPI]
    public struct ScaleFactor2D : IEquatable<ScaleFactor2D>
    {
        [PublicAPI]
        public static ScaleFactor2D One { get; } = (ScaleFactor2D)1.0;

        /// <summary>
        ///   Gets the system DPI <see cref="ScaleFactor2D"/>.
        /// </summary>
        [PublicAPI]
        public static ScaleFactor2D System
        {
            get { return DisplayDeviceInfo.Primary.Scale2D; }
        }

        [PublicAPI]
        public static ScaleFactor2D Zero { get; } = (ScaleFactor2D)0;

        [PublicAPI]
        public ScaleFactor2D(double factor)
        {
            X = new ScaleFactor(factor, nameof(factor));
            Y = new ScaleFactor(factor, nameof(factor));
        }

        [PublicAPI]
        public ScaleFactor2D(ScaleFactor factor)
        {
            X = factor;
            Y = factor;
        }

        [PublicAPI]
        public ScaleFactor2D(double factorX, double factorY)
        {
            X = new ScaleFactor(factorX, nameof(factorX));
            Y = new ScaleFactor(factorY, nameof(factorY));
        }

        [PublicAPI]
        public ScaleFactor2D(ScaleFactor factorX, ScaleFactor factorY)
        {
            X = factorX;
            Y = factorY;
        }

        #region Instance Members

        [PublicAPI]
        public ScaleFactor X { get; }

        [PublicAPI]
        public ScaleFactor Y { get; }

        [PublicAPI]
        public bool Equals(ScaleFactor2D other)
        {
            return X.Equals(other.X) && Y.Equals(other.Y);
        }

        [PublicAPI]
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            return obj is ScaleFactor2D && Equals((ScaleFactor2D)obj);
        }

        public override int GetHashCode()
        {
            // Adding the axes means swapped values such as (1, 2) and (2, 1) hash the same; Equals
            // still tells them apart.
            return ((double)X + (double)Y).GetHashCode();
        }

        [PublicAPI]
        public double ToDouble(ScaleFactorReduction reduction = ScaleFactorReduction.Average)
        {
            return (double)ToScaleFactor(reduction);
        }

        [PublicAPI]
        public ScaleFactor ToScaleFactor(ScaleFactorReduction reduction = ScaleFactorReduction.Average)
        {
            switch (reduction)
            {
                // Each axis is halved before adding, which avoids overflow on very large factors:
                // (1.25, 1.5) gives 1.375.
                case ScaleFactorReduction.Average: return new ScaleFactor((double)X / 2 + (double)Y / 2);
                case ScaleFactorReduction.Max: return new ScaleFactor(Math.Max((double)X, (double)Y));
                case ScaleFactorReduction.Min: return new ScaleFactor(Math.Min((double)X, (double)Y));
                case ScaleFactorReduction.X: return X;
                case ScaleFactorReduction.Y: return Y;
                default: throw new ArgumentOutOfRangeException(nameof(reduction));
            }
        }

        public override string ToString()
        {
            FormattableString fs = $"{X},{Y}";
            return FormattableString.Invariant(fs);
        }

        //
        // Comparison Operators
        //

        public static bool operator ==(ScaleFactor2D factor1, ScaleFactor2D factor2)
        {
            return factor1.Equals(factor2);
        }

        public static bool operator !=(ScaleFactor2D factor1, ScaleFactor2D factor2)
        {
            return !factor1.Equals(factor2);
        }

        //
        // Miscellaneous
        //

        public static explicit operator ScaleFactor2D(double factor)
        {
            return new ScaleFactor2D(factor);
        }
        public static explicit operator ScaleFactor2D(ScaleFactor factor)
        {
            return new ScaleFactor2D(factor);
        }

        public static explicit operator double(ScaleFactor2D factor)
        {
            return factor.ToDouble();
        }
        public static explicit operator ScaleFactor(ScaleFactor2D factor)
        {
            return factor.ToScaleFactor();
        }

        #endregion
    }
}
