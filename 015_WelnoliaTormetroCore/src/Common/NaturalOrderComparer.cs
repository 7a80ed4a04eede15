/*
 * Compares the ToString forms of two objects by walking both strings together: digit runs are
 * compared as whole numbers, other characters one at a time, ignoring case in the current culture.
 * The comparer holds no state, so the single shared Instance serves every caller.
 */
using System;
using System.Collections.Generic;

namespace Welnolia.Tormetro.Core.Common
{
    /// <summary>
    ///     自然排序：数字段按数值比较，如 "图2" 排在 "图10" 之前；null 排最前
    /// </summary>
    internal sealed class NaturalOrderComparer : IComparer<object>
    {
        public static readonly NaturalOrderComparer Instance = new NaturalOrderComparer();

        public int Compare(object x, object y)
        {
            string a = x == null ? null : x.ToString();
            string b = y == null ? null : y.ToString();
            if (a == null || b == null)
            {
                // Null sorts before any string, and two nulls compare equal.
                return a == null ? (b == null ? 0 : -1) : 1;
            }
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int si = i, sj = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;
                    // Leading zeros are dropped, so "07" equals "7"; a longer remaining run is the
                    // larger number, so "10" beats "2" without parsing, which also avoids overflow
                    // on very long runs.
                    string na = a.Substring(si, i - si).TrimStart('0');
                    string nb = b.Substring(sj, j - sj).TrimStart('0');
                    if (na.Length != nb.Length)
                    {
                        return na.Length.CompareTo(nb.Length);
                    }
                    int digits = string.CompareOrdinal(na, nb);
                    if (digits != 0)
                    {
                        return digits;
                    }
                }
                else
                {
                    int c = string.Compare(a[i].ToString(), b[j].ToString(), StringComparison.CurrentCultureIgnoreCase);
                    if (c != 0)
                    {
                        return c;
                    }
                    i++;
                    j++;
                }
            }
            // When one string is a prefix of the other, the one with characters left sorts later,
            // e.g. "图2" comes before "图2a".
            return (a.Length - i).CompareTo(b.Length - j);
        }
    }
}
