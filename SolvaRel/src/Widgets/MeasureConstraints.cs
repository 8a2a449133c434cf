/*
 * Pairs a MeasureConstraint for the width with one for the height and gives the pair value
 * equality, so two instances with the same two members compare equal and hash alike.
 */
using System;

namespace SolvaRel.Widgets
{
    /// <summary>
    /// The <see cref="MeasureConstraint"/> on a width and on a height.
    /// </summary>
    [Serializable]
    public struct MeasureConstraints : IEquatable<MeasureConstraints>
    {
        public static readonly MeasureConstraints None = new MeasureConstraints(MeasureConstraint.None, MeasureConstraint.None);

        public MeasureConstraints(MeasureConstraint width, MeasureConstraint height)
        {
            Width = width;
            Height = height;
        }

        public MeasureConstraint Width { get; set; }

        public MeasureConstraint Height { get; set; }

        public override bool Equals(object obj)
        {
            return obj is MeasureConstraints && Equals((MeasureConstraints)obj);
        }

        public bool Equals(MeasureConstraints other)
        {
            return Width == other.Width && Height == other.Height;
        }

        public override int GetHashCode()
        {
            // Width moves up eight bits before the XOR with Height; with enum values 1 and 2 the
            // hash is 256 ^ 2 = 258, and pairs stay apart while both values lie in 0 to 255.
            return ((int)Width << 8) ^ (int)Height;
        }

        public static bool operator ==(MeasureConstraints left, MeasureConstraints right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(MeasureConstraints left, MeasureConstraints right)
        {
            return !(left == right);
        }
    }
}
