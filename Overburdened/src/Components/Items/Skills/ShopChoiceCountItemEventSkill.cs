/*
 * Adds Change to the dungeon's shop choice count on pickup and subtracts it on drop, so each
 * pickup and drop pair restores the count. Two held items with Change 1 add 2 together.
 */
using System.Xml.Serialization;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("ShopChoiceCount")]
    public class ShopChoiceCountItemEventSkill : ItemEventSkill
    {
        public int Change { get; set; }

        /// <seealso cref="ItemEventSkill.HandleItemPickup" />
        public override void HandleItemPickup(CreatureComponent creature)
        {
            base.HandleItemPickup(creature);
            if (creature != null)
            {
                creature.Dungeon.ShopChoiceCount += Change;
            }
        }

        /// <seealso cref="ItemEventSkill.HandleItemDrop" />
        public override void HandleItemDrop(CreatureComponent creature)
        {
            if (creature != null)
            {
                creature.Dungeon.ShopChoiceCount -= Change;
            }
        }
    }
}
