/*
 * Turns on the dungeon's multi-choice shop while an item with this skill is held. Copies are
 * counted per creature under the Name counter. The flag is cleared only when a drop brings that
 * count back to zero.
 */
using System.Xml.Serialization;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("ShopMultiChoice")]
    public class ShopMultiChoiceItemEventSkill : ItemEventSkill
    {
        public const string Name = "ShopMultiChoice";

        #region Handle Event

        /// <seealso cref="ItemEventSkill.HandleItemPickup" />
        public override void HandleItemPickup(CreatureComponent creature)
        {
            base.HandleItemPickup(creature);
            if (creature != null)
            {
                creature.Counters[Name]++;
                creature.Dungeon.ShopMultiChoice = true;
            }
        }

        /// <seealso cref="ItemEventSkill.HandleItemDrop" />
        public override void HandleItemDrop(CreatureComponent creature)
        {
            if (creature != null)
            {
                creature.Counters[Name]--;
                if (creature.Counters[Name] == 0)
                {
                    creature.Dungeon.ShopMultiChoice = false;
                }
            }
        }

        #endregion

    }
}
