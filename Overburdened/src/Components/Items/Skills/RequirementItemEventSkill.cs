/*
 * Base for skills that wrap another skill behind a condition. Pickup and drop are passed on to the
 * wrapped skill, so its charges and pickup effects are set up as well. When the subclass's
 * requirement holds, the same event name and context are passed to the wrapped skill's
 * HandleEvent, which applies its own filters and checks.
 */
using System.Xml.Serialization;
using SolvaRel.Assets;
using SolvaRel.Utility;
using Overburdened.Components.Items;

namespace Overburdened.Components.Items.Skills
{
    public abstract class RequirementItemEventSkill: ItemEventSkill
    {
        public XmlItemEventSkill TriggeredSkill { get; set; }

        public override void HandleItemPickup(CreatureComponent creature)
        {
            base.HandleItemPickup(creature);
            // Pickup and drop expect TriggeredSkill and its Skill to be set, while
            // TriggerActualSkill allows a null Skill.
            TriggeredSkill.Skill.HandleItemPickup(creature);
        }

        public override void HandleItemDrop(CreatureComponent creature)
        {
            base.HandleItemDrop(creature);
            TriggeredSkill.Skill.HandleItemDrop(creature);
        }

        protected override bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            if (IsRequirementMet(name, affectedCreature, context))
            {
                TriggerActualSkill(name, context);
                // Reports success whether or not the wrapped skill took effect, so this skill's
                // own charge, sprite and sound apply whenever the requirement is met.
                return true;
            }
            return false;
        }

        protected abstract bool IsRequirementMet(string name, CreatureComponent affectedCreature, ItemEventContext context);

        protected void TriggerActualSkill(string name, ItemEventContext context)
        {
            var skill = TriggeredSkill.Skill;
            if (skill != null)
            {
                skill.HandleEvent(name, context);
            }
        }
    }
}
