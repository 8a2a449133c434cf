/*
 * A critical strike whose extra chance roll comes from an attribute of the event's Creature,
 * scaled down by PerAttributeValue, instead of a fixed number. The roll is added on top of the
 * base chance check, and the base critical-strike logic runs only when it passes.
 */
using System.Xml.Serialization;
using SolvaRel.Assets;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using Overburdened.Components;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("AttributeAsCriticalStrike")]
    public class AttributeAsCriticalStrikeItemEventSkill: CriticalStrikeItemEventSkill
    {
        private int perAttributeValue = 1;

        public AttributeType AttributeType { get; set; }
        public int PerAttributeValue
        {
            get
            {
                return perAttributeValue;
            }
            set
            {
                // Values below 1 are rejected, which also keeps the division in TakeEffect from
                // dividing by zero.
                Throw.ArgumentOutOfRange.If(value < 1, "PerAttributeValue", value, "PerAttributeValue must be positive!");
                perAttributeValue = value;
            }
        }

        protected override bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            var creature = context.Creature;
            // Integer division: an attribute of 25 with PerAttributeValue 5 gives chance 5, so the
            // luck trial must exceed 95. An attribute of 4 with 5 gives 0.
            var attributeValue = creature.GetAttributeValue(AttributeType) / PerAttributeValue;
            return CalculateChanceToTakeEffect(creature, context, attributeValue) && base.TakeEffect(name, affectedCreature, context);
        }
    }
}
