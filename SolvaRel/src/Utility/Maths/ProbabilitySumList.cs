namespace SolvaRel.Utility.Maths {
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// A list of weighted items keeping the sum of the weights, to select items by a value below that sum.
    /// XML serializes as a sequence of <see cref="Probability{T}"/> elements.
    /// </summary>
    public class ProbabilitySumList<T> : IEnumerable<Probability<T>> {

        private readonly List<Probability<T>> probabilities = new List<Probability<T>>();

        private uint probabilitySum;

        public ProbabilitySumList() {
        }

        public ProbabilitySumList(IEnumerable<Probability<T>> probabilities) {
            foreach (var probability in probabilities) {
                this.Add(probability);
            }
        }

        /// <summary>
        /// Gets the sum of every weight.
        /// </summary>
        public uint ProbabilitySum {
            get { return this.probabilitySum; }
        }

        public int Count {
            get { return this.probabilities.Count; }
        }

        public Probability<T> this[int index] {
            get { return this.probabilities[index]; }
            set {
                this.probabilitySum = this.probabilitySum - this.probabilities[index].ProbabilityValue + value.ProbabilityValue;
                this.probabilities[index] = value;
            }
        }

        public void Add(T item, uint probability) {
            this.Add(new Probability<T>(item, probability));
        }

        public void Add(Probability<T> probability) {
            this.probabilities.Add(probability);
            this.probabilitySum += probability.ProbabilityValue;
        }

        public void RemoveAt(int index) {
            this.probabilitySum -= this.probabilities[index].ProbabilityValue;
            this.probabilities.RemoveAt(index);
        }

        public void Clear() {
            this.probabilities.Clear();
            this.probabilitySum = 0;
        }

        /// <summary>
        /// Selects the item whose share of the sum holds the value; in order, each item takes as many values as
        /// its weight, so weights 1, 2 and 1 give 0 to the first, 1 and 2 to the second and 3 to the third item.
        /// </summary>
        /// <param name="value">A value below <see cref="ProbabilitySum"/>.</param>
        /// <param name="index">The index of the selected item.</param>
        /// <exception cref="ArgumentOutOfRangeException">If the value is not below the sum.</exception>
        public T SelectProbableItem(uint value, out int index) {
            Throw.ArgumentOutOfRange.If(value >= this.probabilitySum, "value", value, "Value must be below the probability sum!");

            uint sum = 0;
            for (index = 0; index < this.probabilities.Count; ++index) {
                sum += this.probabilities[index].ProbabilityValue;
                if (value < sum) {
                    break;
                }
            }
            return this.probabilities[index].Item;
        }

        public T SelectProbableItem(uint value) {
            int index;
            return this.SelectProbableItem(value, out index);
        }

        public List<Probability<T>>.Enumerator GetEnumerator() {
            return this.probabilities.GetEnumerator();
        }

        IEnumerator<Probability<T>> IEnumerable<Probability<T>>.GetEnumerator() {
            return this.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }
    }
}
