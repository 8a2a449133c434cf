/*
 * Tries to resurrect the affected creature when its item event fires, and records the health the
 * creature comes back with.
 */
using System;
using System.Xml.Serialization;
using SolvaRel.Utility.Maths;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("Resurrect")]
    public class ResurrectItemEventSkill : ItemEventSkill
    {
        public ResurrectItemEventSkill()
        {
            SpriteEffect = "Resurrect";
        }

        /// <seealso cref="ItemEventSkill.TakeEffect" />
        protected override bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            if (affectedCreature.Resurrect())
            {
                // Health is worked out only after Resurrect succeeds. The Amount range and
                // IsPercentage are passed in with MaxHealth as the base value.
                int health = DeterminePercentageAmount(affectedCreature, context, Amount, IsPercentage,
                    affectedCreature.Health.MaxHealth);

                affectedCreature.ResurrectHealth = health;
                return true;
            }

            return false;
        }

        public bool IsPercentage { get; set; }

        public Range<int> Amount { get; set; }
    }
}
