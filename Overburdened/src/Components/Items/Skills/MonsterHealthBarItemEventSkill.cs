/*
 * Shows the dungeon's monster health bars while any item with this skill is held, and hides them
 * when the count of held copies returns to zero.
 */
using System.Xml.Serialization;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("MonsterHealthBar")]
    public class MonsterHealthBarItemEventSkill : ItemEventSkill
    {
        #region HandleEvents

        /// <seealso cref="ItemEventSkill.HandleItemPickup" />
        public override void HandleItemPickup(CreatureComponent creature)
        {
            base.HandleItemPickup(creature);
            ++counter;
            if (creature != null)
            {
                creature.Dungeon.MonsterHealthBars.IsVisible = true;
            }
        }

        /// <seealso cref="ItemEventSkill.HandleItemDrop" />
        public override void HandleItemDrop(CreatureComponent creature)
        {
            --counter;
            if (counter == 0 && creature != null)
            {
                creature.Dungeon.MonsterHealthBars.IsVisible = false;
            }
        }

        #endregion

        /// <summary>
        /// This counter is static, so every instance and every creature share one count rather than
        /// keeping one per creature. Two pickups followed by one drop leave it at 1, and the bars
        /// stay visible.
        /// </summary>
        private static int counter;
    }
}
