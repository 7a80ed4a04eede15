/*
 * Pins down the arithmetic of the DPI and scale value types: conversion between DPI, percent and
 * factor, rounding, clamping, validity, equality and fuzzy comparison of doubles.
 */
using System;
using EvnoTec.Windows;
using Xunit;

namespace EvnoTec.Tests
{
    public class ScaleTests
    {
        [Fact]
        public void DpiGivesScaleFactorAndPercent()
        {
            // 150 percent gives a factor of 1.5, and 120 DPI is 120/96 = 1.25, shown as 125
            // percent.
            Assert.Equal(1.5, (double)DpiValue.FromPercent(150).ToScaleFactor());
            Assert.Equal(125, new DpiValue(120).ToPercentInt32());
            Assert.False(new DpiValue(0.05).IsValid());
        }

        [Fact]
        public void ScaleRoundsRestoresAndClamps()
        {
            var f = new ScaleFactor(1.25);
            // 15 × 1.25 = 18.75 rounds to 19, and dividing 125 by the factor restores 100.
            Assert.Equal(19, f.Scale(15));
            Assert.Equal(100, 125 / f);
            // Doubling int.MaxValue would overflow, so the result is held at int.MaxValue.
            Assert.Equal(int.MaxValue, new ScaleFactor(2).Scale(int.MaxValue));
            // Here 3 × 1.25 = 3.75; with ScaleFactorRounding.None the call is expected to throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => f.Scale(3, ScaleFactorAction.Scale, ScaleFactorRounding.None));
        }

        [Fact]
        public void EqualFactorsAreEqualAsObjects()
        {
            Assert.True(new ScaleFactor(1.5).Equals((object)new ScaleFactor(1.5)));
        }

        [Fact]
        public void TwoAxisDpiReducesOnlyWhenAxesAgree()
        {
            // Axes 0.1 apart still reduce, to their mean of 96.05, while axes of 96 and 120 give
            // an invalid value. The factors 1.25 and 1.5 average to 1.375.
            Assert.Equal(96.05, (double)new DpiValue2D(96, 96.1).ToDpiValue(), 6);
            Assert.False(new DpiValue2D(96, 120).ToDpiValue().IsValid());
            Assert.Equal(1.375, new ScaleFactor2D(new ScaleFactor(1.25), new ScaleFactor(1.5)).ToDouble());
        }

        [Fact]
        public void FuzzyComparerUsesInclusiveToleranceAndSortsInvalidFirst()
        {
            var comparer = new DoubleFuzzyComparer(0.1);
            // A difference of 0.05 is within the tolerance of 0.1, so the values compare equal. At
            // 0.2 apart the smaller sorts first, and NaN sorts before any number.
            Assert.Equal(0, comparer.Compare(1.0, 1.05));
            Assert.Equal(-1, comparer.Compare(1.0, 1.2));
            Assert.Equal(-1, comparer.Compare(double.NaN, 1.0));
            Assert.True(DpiValueComparer.Default.IsStandard(96.05));
            Assert.Throws<ArgumentOutOfRangeException>(() => new DoubleFuzzyComparer(-1));
        }
    }
}
