namespace Overburdened.Components.Items.Skills {
    /// <summary>
    /// Reports a named counter changing from OldValue to NewValue for a creature.
    /// </summary>
    public class CounterChangedEventContext : ItemEventContext {
        /// <summary>
        /// Gets or sets the name of the counter attribute.
        /// </summary>
        public string Counter { get; set; }

        /// <summary>
        /// Gets or sets the old value of the counter attribute.
        /// </summary>
        public int OldValue { get; set; }

        /// <summary>
        /// Gets or sets the new value of the counter attribute.
        /// </summary>
        public int NewValue { get; set; }

        /// <summary>
        /// Fills every field in one call so a pooled context is fully set before it is raised.
        /// </summary>
        public void SetUp(CreatureComponent creature, string counter, int oldValue, int newValue) {
            Creature = creature;
            Counter = counter;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public override void Reset() {
            base.Reset();
            Counter = null;
            OldValue = 0;
            NewValue = 0;
        }
    }
}
