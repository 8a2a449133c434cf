/*
 * Requirement that passes when the creature has been resurrected, or, with NegateLogic set, only
 * when it has not.
 */
using System.Xml.Serialization;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("ResurrectedRequired")]
    public class ResurrectedRequiredItemEventSkill : RequirementItemEventSkill
    {
        /// <seealso cref="RequirementItemEventSkill.IsRequirementMet" />
        protected override bool IsRequirementMet(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            return affectedCreature.Resurrected == !NegateLogic;
        }

        public bool NegateLogic { get; set; }
    }
}
