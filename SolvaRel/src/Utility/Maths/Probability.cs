namespace SolvaRel.Utility.Maths {
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Pairs an item with its probability value.
    /// </summary>
    public struct Probability<T> : IEquatable<Probability<T>> {

        /// <summary>
        /// The item
        /// </summary>
        public T Item;

        /// <summary>
        /// The probability
        /// </summary>
        [XmlAttribute("value")]
        public uint ProbabilityValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="Probability{T}"/> struct.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="probability">The probability.</param>
        public Probability(T item, uint probability) {
            this.Item = item;
            // Being unsigned, a weight is never negative; zero is accepted.
            this.ProbabilityValue = probability;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) {
            // A null or a boxed value of any other type fails the is-test and yields false before
            // the unboxing cast is reached.
            return (obj is Probability<T>) && this.Equals((Probability<T>)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode() {
            // XOR of the two hashes keeps values that are equal under Equals hashing alike; e.g.
            // item hash 5 with weight 3 gives 6.
            return this.Item.GetHashCode() ^ this.ProbabilityValue.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents this instance.
        /// </returns>
        public override string ToString() {
            // Doubled braces print literal braces, e.g. "{Item:Sword ProbabilityValue:10}".
            return String.Format("{{Item:{0} ProbabilityValue:{1}}}", this.Item, this.ProbabilityValue);
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(Probability<T> left, Probability<T> right) {
            // Delegating to Equals keeps the operators and Equals in agreement.
            return left.Equals(right);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(Probability<T> left, Probability<T> right) {
            return !(left == right);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        public bool Equals(Probability<T> other) {
            // The default comparer treats two null items as equal, so pairs with null items
            // compare by weight alone.
            return EqualityComparer<T>.Default.Equals(this.Item, other.Item) &&
                this.ProbabilityValue == other.ProbabilityValue;
        }
    }
}
