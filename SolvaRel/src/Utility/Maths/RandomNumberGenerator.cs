namespace SolvaRel.Utility.Maths {
    using System;

    /// <summary>
    /// Derives every number from the seed and the generation alone, so setting both restores any point of
    /// the sequence, and the same seed always gives the same sequence.
    /// </summary>
    public class RandomNumberGenerator : IRandomNumberGenerator {

        private uint seed;

        /// <summary>
        /// Seeds the generator from the system tick count.
        /// </summary>
        public RandomNumberGenerator()
            : this((uint)Environment.TickCount) {
        }

        public RandomNumberGenerator(uint seed) {
            this.Seed = seed;
        }

        /// <summary>
        /// Advances the generation and returns the new state.
        /// </summary>
        public int Next() {
            this.Generation++;
            return this.State;
        }

        /// <summary>
        /// Restarts the sequence of the seed.
        /// </summary>
        public void Reset() {
            this.Generation = 0;
        }

        /// <summary>
        /// Setting the seed restarts the sequence.
        /// </summary>
        public uint Seed {
            get { return this.seed; }
            set {
                this.seed = value;
                this.Reset();
            }
        }

        /// <summary>
        /// Gets the number of the current generation, the last one <see cref="Next"/> returned.
        /// </summary>
        public int State {
            get {
                // SplitMix64 over the generation, offset by the seed in the upper and lower half.
                unchecked {
                    ulong z = this.Generation * 0x9E3779B97F4A7C15UL + (((ulong)this.seed << 32) | this.seed);
                    z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
                    z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
                    return (int)(z ^ (z >> 31));
                }
            }
        }

        /// <summary>
        /// Gets or sets how many numbers were generated since the seed was set or the generator reset.
        /// </summary>
        public ulong Generation { get; set; }
    }
}
