namespace Overburdened.Components.Items.Skills {
    /// <summary>
    /// Reports the item a creature has just picked up.
    /// </summary>
    public class ItemPickupEventContext : ItemEventContext {
        /// <summary>
        /// Gets or sets the item that was picked up.
        /// </summary>
        public ItemDescriptor Item { get; set; }

        public void SetUp(CreatureComponent creature, ItemDescriptor item) {
            Creature = creature;
            Item = item;
        }

        public override void Reset() {
            base.Reset();
            Item = null;
        }
    }
}
