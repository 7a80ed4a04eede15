/*
 * Wraps a finite double factor that scales UI values up (multiply) or restores them (divide), with
 * a selectable rounding mode. The float and integral Scale overloads all go through a private
 * generic helper that calls the double Scale and clamps the result to the target type's range
 * before casting. The * and / operators map to Scale and Restore with each overload's default
 * rounding. Comparison and equality use the raw factor exactly, with no tolerance.
 */
using JetBrains.Annotations;
using System;
using System.Globalization;

namespace EvnoTec.Windows
{
    [PublicAPI]
    public struct ScaleFactor : IComparable<ScaleFactor>, IEquatable<ScaleFactor>
    {
        /// <summary>
        /// Identity factor: scaling by One leaves values unchanged.
        /// </summary>
        [PublicAPI]
        public static ScaleFactor One { get; } = (ScaleFactor)1.0;

        /// <summary>
        ///   Gets the system DPI <see cref="ScaleFactor"/>.
        /// </summary>
        [PublicAPI]
        public static ScaleFactor System
        {
            // Comes from the DPI snapshot taken once at startup, for example 1.25 on a 120 DPI
            // display (120 / 96).
            get { return DisplayDeviceInfo.Primary.Scale; }
        }

        /// <summary>
        /// Zero is accepted. Restoring by it gives 1 / 0, an infinite divisor.
        /// </summary>
        [PublicAPI]
        public static ScaleFactor Zero { get; } = (ScaleFactor)0.0;

        /// <summary>
        /// Passes its own parameter name so a rejected value reports "factor".
        /// </summary>
        [PublicAPI]
        public ScaleFactor(double factor) : this(factor, nameof(factor))
        {
        }

        /// <summary>
        /// Rejects infinity and NaN but accepts zero and negative factors. The parameter name lets
        /// ScaleFactor2D report which axis argument, factorX or factorY, was rejected.
        /// </summary>
        internal ScaleFactor(double factor, [CanBeNull] string paramName)
        {
            if (double.IsInfinity(factor))
                throw new ArgumentOutOfRangeException(paramName);
            if (double.IsNaN(factor))
                throw new ArgumentOutOfRangeException(paramName);

            Factor = factor;
        }

        #region Instance Members

        [PublicAPI]
        private double Factor { get; }

        /// <summary>
        /// Because NaN is excluded at construction, double.CompareTo gives a consistent total order
        /// here.
        /// </summary>
        [PublicAPI]
        public int CompareTo(ScaleFactor other)
        {
            return Factor.CompareTo(other.Factor);
        }

        /// <summary>
        /// Exact comparison: 1.25 and 1.2500000001 are unequal, unlike under DpiValueComparer's 0.1
        /// tolerance.
        /// </summary>
        [PublicAPI]
        public bool Equals(ScaleFactor other)
        {
            return Factor.Equals(other.Factor);
        }

        [PublicAPI]
        public override bool Equals(object obj)
        {
            // obj is equal only when it is a boxed ScaleFactor with the same factor.
            return obj is ScaleFactor && Equals((ScaleFactor)obj);
        }

        /// <summary>
        /// Hashes the same double that Equals compares, so equal factors hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Factor.GetHashCode();
        }

        /// <summary>
        /// Restore divides by using the reciprocal 1 / Factor. Example with Factor 1.5 and value
        /// 10: Scale gives 15, while Restore gives 6.666…, which becomes 7 with Ceiling and 6 with
        /// Floor or Truncate.
        /// </summary>
        [PublicAPI]
        public double Scale(double value, ScaleFactorAction action = ScaleFactorAction.Scale, ScaleFactorRounding rounding = ScaleFactorRounding.None)
        {
            double f;
            switch (action)
            {
                case ScaleFactorAction.Scale:
                    f = Factor;
                    break;
                case ScaleFactorAction.Restore:
                    f = 1 / Factor;
                    break;
                // An enum value outside the defined cases, for example one made by casting an int,
                // is rejected rather than treated as Scale.
                default:
                    throw new ArgumentOutOfRangeException(nameof(action));
            }

            switch (rounding)
            {
                case ScaleFactorRounding.None:
                    return value * f;
                case ScaleFactorRounding.Ceiling:
                    return Math.Ceiling(value * f);
                case ScaleFactorRounding.Floor:
                    return Math.Floor(value * f);
                case ScaleFactorRounding.RoundAwayFromZero:
                    return Math.Round(value * f, MidpointRounding.AwayFromZero);
                case ScaleFactorRounding.RoundToEven:
                    return Math.Round(value * f, MidpointRounding.ToEven);
                case ScaleFactorRounding.Truncate:
                    return Math.Truncate(value * f);
                default:
                    throw new ArgumentOutOfRangeException(nameof(rounding));
            }
        }

        /// <summary>
        /// Clamped through the generic helper so a double result beyond the float range becomes
        /// float.MinValue or float.MaxValue instead of infinity.
        /// </summary>
        [PublicAPI]
        public float Scale(float value, ScaleFactorAction action = ScaleFactorAction.Scale, ScaleFactorRounding rounding = ScaleFactorRounding.None)
        {
            return (float)Scale(value, action, rounding, float.MinValue, float.MaxValue);
        }

        /// <summary>
        /// None is rejected because the cast back to int would otherwise drop the fraction
        /// silently. DpiValue.ToPercentInt32 uses this overload: factor 1.25 times 100 gives 125.
        /// </summary>
        [PublicAPI]
        public int Scale(int value, ScaleFactorAction action = ScaleFactorAction.Scale, ScaleFactorRounding rounding = ScaleFactorRounding.RoundAwayFromZero)
        {
            if (rounding == ScaleFactorRounding.None)
                throw new ArgumentOutOfRangeException(nameof(rounding));

            // Clamped before the cast. For example, 2,000,000,000 scaled by 1.5 is 3e9, which is
            // cut to int.MaxValue, 2147483647.
            return (int)Scale(value, action, rounding, int.MinValue, int.MaxValue);
        }

        [PublicAPI]
        public long Scale(long value, ScaleFactorAction action = ScaleFactorAction.Scale, ScaleFactorRounding rounding = ScaleFactorRounding.RoundAwayFromZero)
        {
            if (rounding == ScaleFactorRounding.None)
                throw new ArgumentOutOfRangeException(nameof(rounding));

            return (long)Scale(value, action, rounding, long.MinValue, long.MaxValue);
        }

        [PublicAPI]
        public short Scale(short value, ScaleFactorAction action = ScaleFactorAction.Scale, ScaleFactorRounding rounding = ScaleFactorRounding.RoundAwayFromZero)
        {
            if (rounding == ScaleFactorRounding.None)
                throw new ArgumentOutOfRangeException(nameof(rounding));

            return (short)Scale(value, action, rounding, short.MinValue, short.MaxValue);
        }

        /// <summary>
        /// Converts the value to double, scales and rounds it, then bounds it by the type's limits,
        /// still as a double, so the caller's cast stays in range.
        /// </summary>
        private double Scale<T>(T value, ScaleFactorAction action, ScaleFactorRounding rounding, T min, T max) where T : IConvertible
        {
            var scaled = Scale(value.ToDouble(null), action, rounding);
            // Only positive results are checked against max. Zero and negative results go through
            // Math.Max with min, so zero passes through unchanged.
            return scaled > 0 ? Math.Min(scaled, max.ToDouble(null)) : Math.Max(scaled, min.ToDouble(null));
        }

        public double ToDouble()
        {
            return Factor;
        }

        /// <summary>
        /// Scales the integer 1. A factor of 1.25 gives 1 and a factor of 1.5 gives 2 under
        /// RoundAwayFromZero.
        /// </summary>
        public int ToInt32(ScaleFactorRounding rounding = ScaleFactorRounding.RoundAwayFromZero)
        {
            return Scale(1, ScaleFactorAction.Scale, rounding);
        }

        /// <summary>
        /// Defaults to no rounding, so this returns the factor as a float, clamped to the float
        /// range.
        /// </summary>
        [PublicAPI]
        public float ToSingle(ScaleFactorRounding rounding = ScaleFactorRounding.None)
        {
            return Scale(1F, ScaleFactorAction.Scale, rounding);
        }

        public override string ToString()
        {
            // Invariant culture keeps a dot as the decimal separator whatever the current culture.
            return ((IFormattable)Factor).ToString(null, CultureInfo.InvariantCulture);
        }

        public static bool operator ==(ScaleFactor factor1, ScaleFactor factor2)
        {
            // Same exact comparison as Equals(ScaleFactor).
            return factor1.Equals(factor2);
        }

        public static bool operator !=(ScaleFactor factor1, ScaleFactor factor2)
        {
            return !factor1.Equals(factor2);
        }

        public static bool operator <(ScaleFactor factor1, ScaleFactor factor2)
        {
            // The ordering operators all delegate to CompareTo, so they agree with it.
            return factor1.CompareTo(factor2) < 0;
        }

        public static bool operator >(ScaleFactor factor1, ScaleFactor factor2)
        {
            return factor1.CompareTo(factor2) > 0;
        }

        public static bool operator <=(ScaleFactor factor1, ScaleFactor factor2)
        {
            return factor1.CompareTo(factor2) <= 0;
        }

        public static bool operator >=(ScaleFactor factor1, ScaleFactor factor2)
        {
            return factor1.CompareTo(factor2) >= 0;
        }

        //
        // Miscellaneous
        //

        public static explicit operator ScaleFactor(double factor)
        {
            // Explicit because construction can throw: a NaN or infinite double raises
            // ArgumentOutOfRangeException.
            return new ScaleFactor(factor);
        }

        public static explicit operator double(ScaleFactor factor)
        {
            return factor.Factor;
        }

        //
        // Scaling
        //

        public static double operator *(double value, ScaleFactor factor)
        {
            // Multiplication uses each overload's default rounding: none for double and float,
            // RoundAwayFromZero for int, long and short. Example: 5 * 1.5 gives 8 for int and 7.5
            // for double.
            return factor.Scale(value);
        }

        public static float operator *(float value, ScaleFactor factor)
        {
            return factor.Scale(value);
        }

        public static int operator *(int value, ScaleFactor factor)
        {
            return factor.Scale(value);
        }

        public static long operator *(long value, ScaleFactor factor)
        {
            return factor.Scale(value);
        }

        public static short operator *(short value, ScaleFactor factor)
        {
            return factor.Scale(value);
        }

        //
        // Restoring
        //

        public static double operator /(double value, ScaleFactor factor)
        {
            // Division restores a scaled value: 100 / factor 1.25 gives 80.
            return factor.Scale(value, ScaleFactorAction.Restore);
        }

        public static float operator /(float value, ScaleFactor factor)
        {
            return factor.Scale(value, ScaleFactorAction.Restore);
        }

        public static int operator /(int value, ScaleFactor factor)
        {
            // Integer restore rounds away from zero: 5 / factor 1.5 is 3.333…, which becomes 3.
            return factor.Scale(value, ScaleFactorAction.Restore);
        }

        public static long operator /(long value, ScaleFactor factor)
        {
            return factor.Scale(value, ScaleFactorAction.Restore);
        }

        public static short operator /(short value, ScaleFactor factor)
        {
            return factor.Scale(value, ScaleFactorAction.Restore);
        }

        #endregion
    }
}
