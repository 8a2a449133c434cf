/*
 * A dodge whose extra chance roll comes from an attribute of the event's Creature, divided by
 * PerAttributeValue. The roll is made in addition to any base chance check. The base dodge logic
 * runs only when it passes.
 */
using System.Xml.Serialization;
using SolvaRel.Assets;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using Overburdened.Components;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("AttributeAsDodge")]
    public class AttributeAsDodgeItemEventSkill: DodgeItemEventSkill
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
                // Must be at least 1, which also keeps the division in TakeEffect from dividing by
                // zero.
                Throw.ArgumentOutOfRange.If(value < 1, "PerAttributeValue", value, "PerAttributeValue must be positive!");
                perAttributeValue = value;
            }
        }

        protected override bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            var creature = context.Creature;
            // Integer division: an attribute of 30 with PerAttributeValue 3 gives chance 10, so
            // the luck trial must exceed 90.
            var attributeValue = creature.GetAttributeValue(AttributeType) / PerAttributeValue;
            return CalculateChanceToTakeEffect(creature, context, attributeValue) && base.TakeEffect(name, affectedCreature, context);
        }
    }
}
