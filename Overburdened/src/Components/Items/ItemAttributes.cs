namespace Overburdened.Components.Items
{
    /// <summary>
    /// The attribute bonuses an item grants to the creature holding it.
    /// </summary>
    public class ItemAttributes : IAttributes
    {
        /// <summary>
        /// Shared instance without any bonus; anyone who writes to it changes it for every item.
        /// </summary>
        public static readonly ItemAttributes Empty = new ItemAttributes();

        public int Attack { get; set; }

        public int Defense { get; set; }

        public int Vitality { get; set; }

        public int Speed { get; set; }

        public int Luck { get; set; }

        /// <summary>
        /// True when the item grants no attribute bonus at all.
        /// </summary>
        public bool IsEmpty
        {
            get { return Attack == 0 && Defense == 0 && Vitality == 0 && Speed == 0 && Luck == 0; }
        }

        /// <summary>
        /// Sums the attributes of every held item into the target. Empty slots are skipped.
        /// </summary>
        public static void CalculateItemAttributeBonuses(AttributesComponent target, ItemDescriptor[] items)
        {
            int attack = 0, defense = 0, vitality = 0, speed = 0, luck = 0;
            foreach (ItemDescriptor item in items)
            {
                if (item == null)
                    continue;

                ItemAttributes attributes = item.Attributes;
                attack += attributes.Attack;
                defense += attributes.Defense;
                vitality += attributes.Vitality;
                speed += attributes.Speed;
                luck += attributes.Luck;
            }

            // Each setter raises its change event only when the sum really changed.
            target.Attack = attack;
            target.Defense = defense;
            target.Vitality = vitality;
            target.Speed = speed;
            target.Luck = luck;
        }
    }
}
