namespace Overburdened.Components.Items.Skills {
    /// <summary>
    /// Context for events that adjust one attribute; skills add flat and percentage bonuses here
    /// before ApplyBonus combines them with the attribute value.
    /// </summary>
    public class AttributeBonusEventContext : ItemEventContext, IBonus {
        public AttributeType AttributeType { get; set; }

        /// <summary>
        /// Gets or sets the amount of bonus.
        /// </summary>
        public int SkillBonus { get; set; }

        /// <summary>
        /// Gets or sets the amount of relative bonus.
        /// </summary>
        public int SkillPercentageBonus { get; set; }

        /// <summary>
        /// Applies the bonus.
        /// </summary>
        public virtual int ApplyBonus(int attributeValue) {
            return Bonus.Apply(attributeValue, SkillBonus, SkillPercentageBonus);
        }

        /// <summary>
        /// Bonuses are cleared so a reused context starts from zero for the next event.
        /// </summary>
        public override void Reset() {
            base.Reset();
            SkillBonus = 0;
            SkillPercentageBonus = 0;
        }
    }
}
