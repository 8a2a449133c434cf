/*
 * Grants interrupt immunity while an item with this skill is held, counting copies per creature
 * under one shared counter name. Pickup raises the count and sets the flag. Drop lowers the count
 * and clears the flag only at zero, so a creature that holds two such items and drops one stays
 * immune.
 */
using System.Xml.Serialization;

namespace Overburdened.Components.Items.Skills
{
    /// <seealso cref="ItemEventSkill" />
    [XmlRoot("InterruptImmunity")]
    public class InterruptImmunityItemEventSkill : ItemEventSkill
    {
        public const string Name = "InterruptImmunity";

        #region Handle Event

        /// <seealso cref="ItemEventSkill.HandleItemPickup" />
        public override void HandleItemPickup(CreatureComponent creature)
        {
            base.HandleItemPickup(creature);
            if (creature != null)
            {
                creature.Counters[Name]++;
                creature.Attack.InterruptImmunity = true;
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
                    creature.Attack.InterruptImmunity = false;
                }
            }
        }

        #endregion

    }
}
