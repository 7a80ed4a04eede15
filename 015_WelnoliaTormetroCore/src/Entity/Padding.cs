/*
 * Holds four print margins with value equality. Equals compares all four sides exactly, == routes
 * through Equals with null handling, and the hash mixes shifted per-side hashes. Horizontal and
 * Vertical are derived sums and are left out of JSON.
 */
using System;

namespace Welnolia.Tormetro.Core.Entity
{
    /// <summary>
    ///     打印边距(mm)
    /// </summary>
    internal class Padding
    {
        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }

        public Padding()
        {
        }

        public Padding(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        [Newtonsoft.Json.JsonIgnore]
        public float Horizontal
        {
            get { return Left + Right; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public float Vertical
        {
            get { return Top + Bottom; }
        }

        public override bool Equals(object obj)
        {
            var other = obj as Padding;
            return other != null && Left == other.Left && Top == other.Top && Right == other.Right &&
                   Bottom == other.Bottom;
        }

        public override int GetHashCode()
        {
            // The shifts make mirrored values such as Left=1,Top=2 and Left=2,Top=1 usually hash
            // differently, which a plain XOR would not.
            return Left.GetHashCode() ^ (Top.GetHashCode() << 1) ^ (Right.GetHashCode() << 2) ^ (Bottom.GetHashCode() << 3);
        }

        public static bool operator ==(Padding a, Padding b)
        {
            // Two nulls are equal through ReferenceEquals; a null left operand with a non-null
            // right is unequal without calling Equals.
            return ReferenceEquals(a, b) || !ReferenceEquals(a, null) && a.Equals(b);
        }

        public static bool operator !=(Padding a, Padding b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return string.Format("{0},{1},{2},{3}", Left, Top, Right, Bottom);
        }
    }
}
