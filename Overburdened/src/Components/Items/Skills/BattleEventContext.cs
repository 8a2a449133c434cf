namespace Overburdened.Components.Items.Skills {
    /// <summary>
    /// Battle context for a single hit, adding miss and critical flags to the attribute bonus.
    /// </summary>
    public class BattleEventContext : AttributeBonusEventContext {
        /// <summary>
        /// Gets or sets whether the hit missed.
        /// </summary>
        public bool HitMissed { get; set; }

        /// <summary>
        /// Gets or sets whether this is a critical strike.
        /// </summary>
        public bool IsCriticalStrike { get; set; }

        /// <summary>
        /// Only Attack is doubled on a critical strike, and only when positive, so a penalty
        /// never grows. Example: base 10 with bonus 5 gives 15, and a critical makes it 30.
        /// </summary>
        public override int ApplyBonus(int attributeValue) {
            int value = base.ApplyBonus(attributeValue);

            switch (AttributeType) {
                case AttributeType.Attack:
                    if (IsCriticalStrike && value > 0) {
                        value *= 2;
                    }

                    break;
            }

            return value;
        }

        /// <summary>
        /// Flags are cleared so a critical from one hit does not carry into the next reuse.
        /// </summary>
        public override void Reset() {
            base.Reset();
            HitMissed = false;
            IsCriticalStrike = false;
        }
    }
}
