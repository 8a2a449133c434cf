/*
 * Pairs a MeasureType for the width with one for the height, with value equality, and offers
 * presets that give both dimensions the same type; WrapsContent tells whether either dimension
 * depends on the content.
 */
using System;

namespace SolvaRel.Widgets
{
    /// <summary>
    /// The <see cref="MeasureType"/> of a widget's width and of its height.
    /// </summary>
    [Serializable]
    public struct MeasureTypes : IEquatable<MeasureTypes>
    {
        /// <summary>
        /// Each preset sets width and height alike; a mixed pair, such as an Absolute width with a
        /// WrapContent height, is built with the constructor.
        /// </summary>
        public static readonly MeasureTypes
            Absolute = new MeasureTypes(MeasureType.Absolute, MeasureType.Absolute),
            FillParent = new MeasureTypes(MeasureType.FillParent, MeasureType.FillParent),
            WrapContent = new MeasureTypes(MeasureType.WrapContent, MeasureType.WrapContent);

        public MeasureTypes(MeasureType width, MeasureType height)
        {
            Width = width;
            Height = height;
        }

        public MeasureType Width { get; set; }

        public MeasureType Height { get; set; }

        /// <summary>
        /// Whether either dimension takes its size from the content.
        /// </summary>
        public bool WrapsContent => Width == MeasureType.WrapContent || Height == MeasureType.WrapContent;

        public override bool Equals(object obj)
        {
            return obj is MeasureTypes && Equals((MeasureTypes)obj);
        }

        public bool Equals(MeasureTypes other)
        {
            return Width == other.Width && Height == other.Height;
        }

        public override int GetHashCode()
        {
            // Same scheme as MeasureConstraints: Width shifted by eight bits, XOR Height, so enum
            // values 2 and 1 hash to 512 ^ 1 = 513.
            return ((int)Width << 8) ^ (int)Height;
        }

        public static bool operator ==(MeasureTypes left, MeasureTypes right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(MeasureTypes left, MeasureTypes right)
        {
            return !(left == right);
        }
    }
}
