/*
 * Represents an inclusive range between a minimum and a maximum value of a comparable type T. The
 * constructors, the Min and Max setters and ReadXml keep the rule that min never compares greater
 * than max. Type-specific behaviour is picked once per closed generic type: static initializers
 * map T to an increment delegate (used by the nested Enumerator) and a random-draw delegate (used
 * by Random), leaving null when T is not listed. XML reads and writes either a single Scalar
 * element or a Min and Max pair, formatted with the invariant culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SolvaRel.Utility.Xml;

namespace SolvaRel.Utility.Maths
{
    /// <summary>
    /// A default(Range&lt;T&gt;) skips the constructors and holds default(T) as both min and max,
    /// which is a valid scalar range.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1036", Justification = "Already static.")]
    public struct Range<T> : IEquatable<Range<T>>, IEnumerable<T>, IXmlSerializable where T : IComparable<T>, IEquatable<T>
    {
        #region Enumerator Struct
        /// <summary>
        /// Walks the range from min to max inclusive, stepping by one; it is a struct, so copies
        /// advance independently.
        /// </summary>
        public struct Enumerator : IEnumerator<T>, IEnumerable<T>
        {
            private readonly Range<T> range;
            private T current;
            /// <summary>
            /// Holds the value the next MoveNext will publish, kept one step ahead of current.
            /// </summary>
            private T increment;
            /// <summary>
            /// Set once the published value equals max, so the step that follows it is produced but
            /// never yielded.
            /// </summary>
            private bool finished;

            private static readonly Func<T, T> incrementImplementation = InitializeIncrementImplementation();

            /// <summary>
            /// Covers the integral types and char only; any other T gets null.
            /// </summary>
            private static Func<T, T> InitializeIncrementImplementation()
            {
                var type = typeof(T);

                if (type == typeof(int)) return Cast<int>(i => i + 1);
                if (type == typeof(byte)) return Cast<byte>(i => (byte)(i + 1));
                if (type == typeof(sbyte)) return Cast<sbyte>(i => (sbyte)(i + 1));
                if (type == typeof(short)) return Cast<short>(i => (short)(i + 1));
                if (type == typeof(ushort)) return Cast<ushort>(i => (ushort)(i + 1));
                if (type == typeof(uint)) return Cast<uint>(i => i + 1);
                if (type == typeof(long)) return Cast<long>(i => i + 1);
                if (type == typeof(ulong)) return Cast<ulong>(i => i + 1);
                if (type == typeof(char)) return Cast<char>(i => (char)(i + 1));

                return null;
            }

            public Enumerator(Range<T> range)
            {
                this.range = range;
                this.current = this.range.min;
                this.increment = this.range.min;
                this.finished = false;
            }

            public Enumerator GetEnumerator()
            {
                return this;
            }

            /// <summary>
            /// Rebinds the lambda's target and method under the type Func&lt;T, T&gt;, which
            /// succeeds because the caller has already checked that T is TNumeric.
            /// </summary>
            private static Func<T, T> Cast<TNumeric>(Func<TNumeric, TNumeric> implementation) where TNumeric : IComparable<TNumeric>, IEquatable<TNumeric>
            {
                return (Func<T, T>)Delegate.CreateDelegate(typeof(Func<T, T>), implementation.Target, implementation.Method);
            }

            /// <summary>
            /// For the range [3, 5] the calls publish 3, 4 and then 5, and the last of these sets
            /// finished; the fourth call returns false. A scalar range yields exactly one value.
            /// </summary>
            public bool MoveNext()
            {
                if (!this.finished)
                {
                    this.current = this.increment;
                    this.finished = this.increment.Equals(this.range.max);
                    this.increment = incrementImplementation(this.increment);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Restores the same state the constructor builds, so enumeration restarts at min.
            /// </summary>
            public void Reset()
            {
                this.current = this.range.min;
                this.increment = this.range.min;
                this.finished = false;
            }

            public void Dispose()
            {
            }

            public T Current
            {
                get
                {
                    return this.current;
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return this.Current;
                }
            }

            IEnumerator<T> IEnumerable<T>.GetEnumerator()
            {
                return this;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return this;
            }
        }
        #endregion

        #region Fields

        private T min;
        private T max;

        private static readonly Func<Range<T>, IRandomNumberGenerator, T> randomImplementation = InitializeRandomImplementation();

        /// <summary>
        /// Integral types and char pass Max + 1 as the second argument, while float and double pass
        /// Max unchanged; any other T gets null.
        /// </summary>
        private static Func<Range<T>, IRandomNumberGenerator, T> InitializeRandomImplementation()
        {
            var type = typeof(T);

            if (type == typeof(int)) return Cast<int>((r, rng) => rng.NextBetween(r.Min, r.Max + 1));
            if (type == typeof(float)) return Cast<float>((r, rng) => rng.NextFloatBetween(r.Min, r.Max));
            if (type == typeof(double)) return Cast<double>((r, rng) => rng.NextDoubleBetween(r.Min, r.Max));
            if (type == typeof(byte)) return Cast<byte>((r, rng) => (byte)rng.NextBetween(r.Min, r.Max + 1));
            if (type == typeof(sbyte)) return Cast<sbyte>((r, rng) => (sbyte)rng.NextBetween(r.Min, r.Max + 1));
            if (type == typeof(short)) return Cast<short>((r, rng) => (short)rng.NextBetween(r.Min, r.Max + 1));
            if (type == typeof(ushort)) return Cast<ushort>((r, rng) => (ushort)rng.NextBetween(r.Min, r.Max + 1));
            if (type == typeof(uint)) return Cast<uint>((r, rng) => rng.NextUIntBetween(r.Min, r.Max + 1));
            if (type == typeof(long)) return Cast<long>((r, rng) => rng.NextLongBetween(r.Min, r.Max + 1));
            if (type == typeof(ulong)) return Cast<ulong>((r, rng) => rng.NextULongBetween(r.Min, r.Max + 1));
            if (type == typeof(char)) return Cast<char>((r, rng) => (char)rng.NextBetween(r.Min, r.Max + 1));

            return null;
        }

        /// <summary>
        /// Same rebinding as the enumerator's Cast, applied to the range-and-generator signature.
        /// </summary>
        private static Func<Range<T>, IRandomNumberGenerator, T> Cast<TNumeric>(Func<Range<TNumeric>, IRandomNumberGenerator, TNumeric> implementation) where TNumeric : IComparable<TNumeric>, IEquatable<TNumeric>
        {
            return (Func<Range<T>, IRandomNumberGenerator, T>)Delegate.CreateDelegate(typeof(Func<Range<T>, IRandomNumberGenerator, T>), implementation.Target, implementation.Method);
        }

        #endregion

        #region Constructors

        public Range(T scalar)
        {
            // A single value always forms a valid range, so no check is made.
            this.max = this.min = scalar;
        }

        public Range(T min, T max)
        {
            // Validates before assigning, so an invalid pair never yields a constructed range.
            ThrowArgumentOutOfRangeOnInvalidRange(min, max);
            this.min = min;
            this.max = max;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Compares through the public properties, so two ranges are equal only when both bounds
        /// match by T's Equals.
        /// </summary>
        public bool Equals(Range<T> other)
        {
            return this.Min.Equals(other.Min) && this.Max.Equals(other.Max);
        }

        public override bool Equals(object obj)
        {
            return obj is Range<T> && Equals((Range<T>)obj);
        }

        public override int GetHashCode()
        {
            return Min.GetHashCode() ^ Max.GetHashCode();
        }

        public static bool IsValid(Pair<T, T> pair)
        {
            return IsValid(pair.Item1, pair.Item2);
        }

        public static bool IsValid(Tuple<T, T> tuple)
        {
            return IsValid(tuple.Item1, tuple.Item2);
        }

        /// <summary>
        /// Equal bounds count as valid, matching the check used by the constructor.
        /// </summary>
        public static bool IsValid(T min, T max)
        {
            return min.CompareTo(max) <= 0;
        }

        /// <summary>
        /// The result spans both inputs, including any gap between them: Merge of [1, 3] and [5, 8]
        /// gives [1, 8]. On ties the strict comparisons pick b's bound.
        /// </summary>
        public static Range<T> Merge(Range<T> a, Range<T> b)
        {
            return new Range<T>(a.Min.CompareTo(b.Min) < 0 ? a.Min : b.Min,
                                a.Max.CompareTo(b.Max) > 0 ? a.Max : b.Max);
        }

        public Enumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>
        /// Widening to a pair cannot fail, so this conversion is implicit; the conversions back are
        /// explicit because they validate and may throw.
        /// </summary>
        public static implicit operator Pair<T, T>(Range<T> range)
        {
            return new Pair<T, T>(range.Min, range.Max);
        }

        public static explicit operator Range<T>(Pair<T, T> pair)
        {
            return new Range<T>(pair.Item1, pair.Item2);
        }

        public static explicit operator Range<T>(Tuple<T, T> tuple)
        {
            return new Range<T>(tuple.Item1, tuple.Item2);
        }

        public static bool operator ==(Range<T> left, Range<T> right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Range<T> left, Range<T> right)
        {
            return !(left == right);
        }

        private static void ThrowArgumentOutOfRangeOnInvalidRange(T min, T max)
        {
            // The condition passed is true only when min compares greater than max; equal bounds
            // pass.
            Throw.ArgumentOutOfRange.If(min.CompareTo(max) > 0, "max", max, "Trying to create an invalid range!");
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public T Random()
        {
            // Draws from the shared RandomNumberService on Game.Instance; the overload below takes
            // an explicit generator.
            return this.Random(Game.Instance.RandomNumberService);
        }

        public T Random(IRandomNumberGenerator rng)
        {
            return randomImplementation(this, rng);
        }

        public override string ToString()
        {
            return string.Format("{{Min:{0} Max:{1}}}", Min, Max);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// If ReadNonEmptyStartElement returns false, the method returns before touching min or
        /// max, so the range keeps its previous bounds.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (!reader.ReadNonEmptyStartElement())
            {
                return;
            }

            // Bounds missing from the XML stay at default(T). They are checked only after every
            // child element has been read, so Min and Max may appear in either order.
            T xmlMin = default(T);
            T xmlMax = default(T);
            ReadXmlProperties(reader, ref xmlMin, ref xmlMax);
            ThrowArgumentOutOfRangeOnInvalidRange(xmlMin, xmlMax);

            this.min = xmlMin;
            this.max = xmlMax;

            reader.ReadEndElement();
        }

        /// <summary>
        /// Children may come in any order, and a later element overwrites an earlier one; Scalar
        /// sets both bounds. The loop stops at the first node that is not an element, normally the
        /// parent's end tag. Any other element name goes to ThrowInvalidNodeFoundException.
        /// </summary>
        private void ReadXmlProperties(XmlReader reader, ref T min, ref T max)
        {
            while (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.Name)
                {
                    case "Min":
                        min = reader.ReadElementContentAs<T>();
                        break;

                    case "Max":
                        max = reader.ReadElementContentAs<T>();
                        break;

                    case "Scalar":
                        min = max = reader.ReadElementContentAs<T>();
                        break;

                    default:
                        reader.ThrowInvalidNodeFoundException();
                        break;
                }
            }
        }

        /// <summary>
        /// A range with equal bounds is written as one Scalar element, which ReadXml maps back to
        /// both bounds, so the output round-trips.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (IsScalar)
            {
                writer.WriteElementString("Scalar", Convert.ToString(Min, CultureInfo.InvariantCulture));
                return;
            }

            writer.WriteElementString("Min", Convert.ToString(Min, CultureInfo.InvariantCulture));
            writer.WriteElementString("Max", Convert.ToString(Max, CultureInfo.InvariantCulture));
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setter checks the new value against the current Max. To move [0, 5] to [10, 20], set
        /// Max before Min, because setting Min to 10 first fails against the old Max of 5.
        /// </summary>
        public T Min
        {
            get { return this.min; }
            set
            {
                Throw.ArgumentOutOfRange.If(this.Max.CompareTo(value) < 0, "Min", value, "Trying to set an invalid minimum value for the range!");
                this.min = value;
            }
        }

        public T Max
        {
            get { return this.max; }
            set
            {
                // Mirrors the Min check: a new maximum below the current Min is rejected.
                Throw.ArgumentOutOfRange.If(this.Min.CompareTo(value) > 0, "Max", value, "Trying to set an invalid maximum value for the range!");
                this.max = value;
            }
        }

        /// <summary>
        /// Write-only; it collapses the range to one value and needs no check, since equal bounds
        /// are always valid.
        /// </summary>
        public T Scalar
        {
            set { this.max = this.min = value; }
        }

        public bool IsScalar
        {
            // Uses T's Equals rather than CompareTo, so IsScalar depends on the two agreeing for
            // T.
            get { return this.Min.Equals(this.Max); }
        }
        #endregion
    }
}
