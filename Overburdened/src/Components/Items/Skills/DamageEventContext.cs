namespace Overburdened.Components.Items.Skills {
    /// <summary>
    /// Context for a single hit's damage, fired when it is suffered and when it is inflicted.
    /// Skills may mark it as dodged; reflected damage is flagged so it is not reflected again.
    /// </summary>
    public class DamageEventContext : ItemEventContext {
        /// <summary>
        /// Gets or sets the amount of damage.
        /// </summary>
        public int Damage { get; set; }

        /// <summary>
        /// Gets or sets whether the damage comes from a critical strike.
        /// </summary>
        public bool IsCriticalStrike { get; set; }

        /// <summary>
        /// Gets or sets whether the damage was dodged.
        /// </summary>
        public bool Dodged { get; set; }

        /// <summary>
        /// Gets or sets whether the damage is reflected back from the target.
        /// </summary>
        public bool IsReflected { get; set; }

        /// <summary>
        /// Fills every field of a hit in one call so a pooled context is fully set before it is raised.
        /// </summary>
        public void SetUp(CreatureComponent creature, CreatureComponent target, int damage, bool isCriticalStrike) {
            SetUp(creature, target);
            Damage = damage;
            IsCriticalStrike = isCriticalStrike;
        }

        /// <summary>
        /// Flags are cleared so a dodge or reflection from one hit does not carry into the next reuse.
        /// </summary>
        public override void Reset() {
            base.Reset();
            Damage = 0;
            IsCriticalStrike = false;
            Dodged = false;
            IsReflected = false;
        }
    }
}
