/*
 * Alignment pairs one horizontal and one vertical alignment value, with presets for common pairs
 * and value equality over both parts. Equals, the operators and GetHashCode all compare or mix
 * just those two enum values, so any two instances with the same pair are interchangeable.
 */
using System;

namespace SolvaRel.Widgets
{
    /// <summary>
    /// Horizontal and vertical alignment of a widget inside its parent's bounds.
    /// </summary>
    [Serializable]
    public struct Alignment : IEquatable<Alignment>
    {
        /// <summary>
        /// These are readonly fields of a struct with setters, so a preset's properties cannot be
        /// set in place; copy it to a local first.
        /// </summary>
        public static readonly Alignment
            Absolute = new Alignment(HorizontalAlignment.Absolute, VerticalAlignment.Absolute),
            Center = new Alignment(HorizontalAlignment.Center, VerticalAlignment.Center),
            TopLeft = new Alignment(HorizontalAlignment.Left, VerticalAlignment.Top),
            TopCenter = new Alignment(HorizontalAlignment.Center, VerticalAlignment.Top),
            TopRight = new Alignment(HorizontalAlignment.Right, VerticalAlignment.Top),
            CenterLeft = new Alignment(HorizontalAlignment.Left, VerticalAlignment.Center),
            CenterRight = new Alignment(HorizontalAlignment.Right, VerticalAlignment.Center),
            BottomLeft = new Alignment(HorizontalAlignment.Left, VerticalAlignment.Bottom),
            BottomCenter = new Alignment(HorizontalAlignment.Center, VerticalAlignment.Bottom);

        public Alignment(HorizontalAlignment horizontal, VerticalAlignment vertical)
        {
            Horizontal = horizontal;
            Vertical = vertical;
        }

        /// <summary>
        /// Because each enum's first value is Absolute, default(Alignment) equals
        /// Alignment.Absolute.
        /// </summary>
        public HorizontalAlignment Horizontal { get; set; }

        public VerticalAlignment Vertical { get; set; }

        public override bool Equals(object obj)
        {
            // Null or any other type gives false.
            return obj is Alignment && Equals((Alignment)obj);
        }

        public bool Equals(Alignment other)
        {
            return Horizontal == other.Horizontal && Vertical == other.Vertical;
        }

        public override int GetHashCode()
        {
            // The enum values range from 0 to 3, so shifting one by 8 keeps the two apart and each
            // pair gets a distinct hash; Right with Bottom gives (3 << 8) ^ 3 = 771.
            return ((int)Horizontal << 8) ^ (int)Vertical;
        }

        public static bool operator ==(Alignment left, Alignment right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Alignment left, Alignment right)
        {
            return !(left == right);
        }
    }

    /// <summary>
    /// Absolute comes first in each enum, so it is the default value.
    /// </summary>
    public enum CommonAlignment
    {
        Absolute,
        Start,
        Center,
        End
    }

    public enum HorizontalAlignment
    {
        Absolute,
        Left,
        Center,
        Right
    }

    public enum VerticalAlignment
    {
        Absolute,
        Top,
        Center,
        Bottom
    }
}
