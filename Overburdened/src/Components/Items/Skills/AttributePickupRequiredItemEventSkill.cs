/*
 * A requirement skill whose condition is an attribute pickup. It fires its triggered skill only
 * when the context is an AttributeBonusEventContext for the configured AttributeType.
 */
using System;
using System.Xml.Serialization;
using SolvaRel.Assets;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using Overburdened.Components;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("AttributePickupRequired")]
    public class AttributePickupRequiredItemEventSkill: RequirementItemEventSkill
    {
        public AttributeType AttributeType { get; set; }

        public AttributePickupRequiredItemEventSkill()
        {
            // Registers the AttributePickup event by its enum name, so instances listen for it
            // without extra configuration.
            EventHandled = Enum<ItemEvent>.GetName(ItemEvent.AttributePickup);
        }

        protected override bool IsRequirementMet(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            var attributeBonusContext = context as AttributeBonusEventContext;
            return attributeBonusContext != null && attributeBonusContext.AttributeType == AttributeType;
        }
    }
}
