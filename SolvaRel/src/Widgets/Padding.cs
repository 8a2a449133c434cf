/*
 * Holds four independent integer insets with value equality; factory methods build a padding that
 * sets one side, two sides or all four and leave the other sides at zero, and Horizontal and
 * Vertical sum the opposite sides.
 */
using System;

namespace SolvaRel.Widgets
{
    /// <summary>
    /// Space kept free around a widget on each side; negative values let a widget reach outside
    /// the bounds it is given.
    /// </summary>
    [Serializable]
    public struct Padding : IEquatable<Padding>
    {
        /// <summary>
        /// The default struct value, so all four sides are zero.
        /// </summary>
        public static readonly Padding None = new Padding();

        /// <summary>
        /// Parameter order is left, right, top, bottom; the corner factories below take top or
        /// bottom first and reorder the values for this call.
        /// </summary>
        public Padding(int left, int right, int top, int bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public static Padding ForAll(int padding)
        {
            return new Padding(padding, padding, padding, padding);
        }

        public static Padding ForLeft(int left)
        {
            return new Padding(left, 0, 0, 0);
        }

        public static Padding ForRight(int right)
        {
            return new Padding(0, right, 0, 0);
        }

        public static Padding ForTop(int top)
        {
            return new Padding(0, 0, top, 0);
        }

        public static Padding ForBottom(int bottom)
        {
            return new Padding(0, 0, 0, bottom);
        }

        /// <summary>
        /// Takes top before left, yet passes left first to the constructor: ForTopLeft(2, 5) gives
        /// Left 5 and Top 2.
        /// </summary>
        public static Padding ForTopLeft(int top, int left)
        {
            return new Padding(left, 0, top, 0);
        }

        public static Padding ForTopRight(int top, int right)
        {
            return new Padding(0, right, top, 0);
        }

        public static Padding ForBottomLeft(int bottom, int left)
        {
            return new Padding(left, 0, 0, bottom);
        }

        public static Padding ForBottomRight(int bottom, int right)
        {
            return new Padding(0, right, 0, bottom);
        }

        public static Padding ForVertical(int top, int bottom)
        {
            return new Padding(0, 0, top, bottom);
        }

        public int Left { get; set; }

        public int Right { get; set; }

        public int Top { get; set; }

        public int Bottom { get; set; }

        /// <summary>
        /// Left plus right padding.
        /// </summary>
        public int Horizontal => Left + Right;

        /// <summary>
        /// Top plus bottom padding.
        /// </summary>
        public int Vertical => Top + Bottom;

        public override bool Equals(object obj)
        {
            return obj is Padding && Equals((Padding)obj);
        }

        public bool Equals(Padding other)
        {
            return Left == other.Left && Right == other.Right && Top == other.Top && Bottom == other.Bottom;
        }

        public override int GetHashCode()
        {
            // Each side is shifted into its own byte before the XOR; ForAll(1) hashes to 1 + 256 +
            // 65536 + 16777216 = 16843009 since no bits overlap, while values above 255 or
            // negative ones spill into the other bytes.
            return Left ^ (Right << 8) ^ (Top << 16) ^ (Bottom << 24);
        }

        public static bool operator ==(Padding left, Padding right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Padding left, Padding right)
        {
            return !(left == right);
        }
    }
}
