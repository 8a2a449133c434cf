namespace Overburdened.Components.Items.Skills {
    /// <summary>
    /// Context collecting a flat gain and a percentage gain that skills accumulate for one event.
    /// </summary>
    public class BonusEventContext : ItemEventContext {
        /// <summary>
        /// Gets or sets the bonus.
        /// </summary>
        public int Gain { get; set; }

        /// <summary>
        /// Gets or sets the percentage of relative bonus.
        /// </summary>
        public int PercentageGain { get; set; }

        /// <summary>
        /// Gains are zeroed so accumulation from a previous event is not reapplied.
        /// </summary>
        public override void Reset() {
            base.Reset();
            Gain = 0;
            PercentageGain = 0;
        }

        public int ApplyBonus(int value) {
            return Bonus.Apply(value, Gain, PercentageGain);
        }
    }
}
