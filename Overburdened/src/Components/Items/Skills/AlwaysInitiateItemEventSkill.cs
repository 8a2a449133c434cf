/*
 * Makes its holder always initiate attacks while at least one such skill is carried. Each pickup
 * adds one to the counter named Name and sets AlwaysInitiate. Each drop takes one away, and the
 * flag is cleared only when the count reaches zero.
 */
using System.Xml.Serialization;
using SolvaRel.Assets;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using SolvaRel.Utility.Reflection;
using Overburdened.Components;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("AlwaysInitiate")]
    public class AlwaysInitiateItemEventSkill: ItemEventSkill
    {
        public const string Name = "AlwaysInitiate";

        public override void HandleItemPickup(CreatureComponent creature)
        {
            base.HandleItemPickup(creature);
            if (creature != null)
            {
                creature.Counters[Name]++;
                creature.Attack.AlwaysInitiate = true;
            }
        }

        public override void HandleItemDrop(CreatureComponent creature)
        {
            if (creature != null)
            {
                creature.Counters[Name]--;
                // With two such items held, dropping one leaves the count at 1, so AlwaysInitiate
                // stays set.
                if (creature.Counters[Name] == 0)
                {
                    creature.Attack.AlwaysInitiate = false;
                }
            }
        }
    }
}
