using JetBrains.Annotations;
using System;
using System.Collections.Generic;

namespace EvnoTec.Windows
{
    /// <summary>
    ///   A <see cref="Comparer{TValue}"/> that applies some amount of tolerance when comparing double values.
    /// </summary>
    /// <remarks>
    ///   Double precision floating-point arithmetic (the data type of the <see langword="double"/> type) is inherently
    ///   inaccurate due to the limited number of bits assigned to the fraction component. Perform enough operations, and
    ///   the inaccurate rounding becomes noticeable. This comparison will return <c>0</c> if the values compared are
    ///   within the range of the <see cref="Tolerance"/>.
    /// </remarks>
    [PublicAPI]
    public abstract class DoubleFuzzyComparer<T> : Comparer<T>
    {
        [PublicAPI]
        protected DoubleFuzzyComparer(double tolerance)
        {
            // NaN and infinite tolerances are rejected because every later comparison would then
            // answer zero or never answer zero; a zero tolerance makes the comparison exact.
            if (double.IsInfinity(tolerance) || double.IsNaN(tolerance) || tolerance < 0)
                throw new ArgumentOutOfRangeException(nameof(tolerance));

            Tolerance = tolerance;
        }

        #region Instance Members

        /// <summary>
        ///   Compares two double values and returns a <see langword="int"/> that indicates whether the first value precedes,
        ///   follows, or occurs in the same position in the sort order as the second value.
        /// </summary>
        /// <returns>
        ///   A <see langword="int"/> less than zero if <paramref name="x"/> is less than <paramref name="y"/>; zero if
        ///   <paramref name="x"/> equals <paramref name="y"/>, and a <see langword="int"/> greater than zero if
        ///   <paramref name="x"/> is greater than <paramref name="y"/>.
        /// </returns>
        [PublicAPI]
        public override int Compare(T x, T y)
        {
            if (IsValid(x))
            {
                // An invalid value always sorts before a valid one, and two invalid values compare
                // as equal, so NaN never reaches the subtraction.
                return IsValid(y) ? CompareZero(ToDouble(x) - ToDouble(y)) : 1;
            }

            return IsValid(y) ? -1 : 0;
        }

        /// <summary>
        ///   Determines whether the specified objects are equal.
        /// </summary>
        [PublicAPI]
        public bool Equals(T x, T y)
        {
            // Because of the tolerance this equality is not transitive: with 0.1, 96.0 equals
            // 96.08 and 96.08 equals 96.16, but 96.0 does not equal 96.16.
            return Compare(x, y) == 0;
        }

        /// <summary>
        ///   Determines whether the specified value is valid.
        /// </summary>
        [PublicAPI]
        protected virtual bool IsValid(T value)
        {
            var x = ToDouble(value);
            return !double.IsNaN(x) && !double.IsInfinity(x);
        }

        /// <summary>
        ///   Converts the specified value to its <see langword="double"/> equivalent.
        /// </summary>
        [PublicAPI]
        [Pure]
        protected abstract double ToDouble(T value);

        /// <summary>
        ///   Compares the call with <c>0.0</c> using the guarantee of <c>0</c> as defined by the <see cref="Tolerance"/>.
        /// </summary>
        /// <returns>
        ///   A <see langword="int"/> indicating the relative position of the given value to <c>0.0</c> with the following
        ///   conditions:
        ///   <list type="table">
        ///     <listheader>
        ///       <term>Scenario</term>
        ///       <description>Result</description>
        ///     </listheader>
        ///     <item>
        ///       <term>When the absolute value is less than or equal to <see cref="Tolerance"/>.</term>>
        ///       <description><c>0</c></description>
        ///     </item>
        ///     <item>
        ///       <term>When the given value is greater than zero.</term>>
        ///       <description><c>+1</c></description>
        ///     </item>
        ///     <item>
        ///       <term>When the given value is less than zero.</term>>
        ///       <description><c>-1</c></description>
        ///     </item>
        ///   </list>
        /// </returns>
        protected internal int CompareZero(double value)
        {
            // The tolerance is inclusive: with a tolerance of 0.1, a difference of exactly 0.1
            // still compares as 0.
            return Math.Abs(value) <= Tolerance ? 0 : Math.Sign(value);
        }

        [PublicAPI]
        public double Tolerance { get; }

        #endregion
    }

    /// <summary>
    ///   A <see cref="DoubleFuzzyComparer"/> that applies some amount of tolerance when comparing double values.
    /// </summary>
    /// <remarks>
    ///   Double precision floating-point arithmetic (the data type of the <see langword="double"/> type) is inherently
    ///   inaccurate due to the limited number of bits assigned to the fraction component. Perform enough operations, and
    ///   the inaccurate rounding becomes noticeable. This comparison will return <c>0</c> if the values compared are
    ///   within the range of the specified tolerance, which can be set via the constructor.
    /// </remarks>
    // ReSharper disable once InconsistentNaming
    public sealed class DoubleFuzzyComparer : DoubleFuzzyComparer<double>
    {
        public DoubleFuzzyComparer(double tolerance) : base(tolerance)
        {
        }

        protected override double ToDouble(double value)
        {
            return value;
        }
    }

    /// <summary>
    ///   A <see cref="DoubleFuzzyComparer"/> used within the UI when comparing DPI values.
    /// </summary>
    [PublicAPI]
    public sealed class DpiValueComparer : DoubleFuzzyComparer<DpiValue>
    {
        /// <summary>
        /// A tolerance of 0.1 DPI, so 96.05 counts as standard while 96.2 does not.
        /// </summary>
        [PublicAPI]
        public static DpiValueComparer Default { get; } = new DpiValueComparer(0.1);

        /// <summary>
        ///   Initializes a new instance of the <see cref="DpiValueComparer"/> class.
        /// </summary>
        /// <param name="tolerance">
        ///   The comparer places its guarantee of <c>0</c> on closeness. A <paramref name="tolerance"/> value of greater
        ///   than <c>0</c> guarantees that two given values that are closer together than the specified distance will
        ///   compare as <c>0</c>.
        /// </param>
        public DpiValueComparer(double tolerance) : base(tolerance)
        {
        }

        [PublicAPI]
        public bool IsStandard(DpiValue value)
        {
            // IsStandard goes through the tolerance, so values a little off 96 still count as
            // standard.
            return Equals(value, DpiValue.Standard);
        }

        protected override bool IsValid(DpiValue value)
        {
            // DPI validity also demands a value above the tolerance, so zero and negative DPI sort
            // as invalid.
            return value.IsValid();
        }

        /// <summary>
        ///   Converts the specified value to its <see langword="double"/> equivalent.
        /// </summary>
        protected override double ToDouble(DpiValue value)
        {
            return value;
        }
    }
}
