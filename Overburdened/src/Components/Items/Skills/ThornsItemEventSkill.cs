/*
 * Turns damage a creature receives into reflected damage queued on the target that the skill
 * resolves from the event context. Only damage events act. Damage that is itself reflected is
 * ignored, so a reflection cannot bounce back again. The skill always reports false.
 */
using System.Xml.Serialization;
using SolvaRel.Utility.Maths;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("Thorns")]
    public class ThornsItemEventSkill : ItemEventSkill
    {
        public ThornsItemEventSkill()
        {
            // Default effect; a value in the serialized data replaces it, because XmlSerializer
            // sets properties after construction.
            this.SpriteEffect = "Thorns";
        }

        protected override bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            DamageEventContext damageContext = context as DamageEventContext;
            if (damageContext != null)
            {
                if (damageContext.IsReflected)
                {
                    return false;
                }
                CreatureComponent creature = RetrieveTarget(context);
                if (creature != null)
                {
                    int value = DeterminePercentageAmount(affectedCreature, context, Reflect, IsPercentage, damageContext.Damage);
                    // The value is added rather than assigned, so several thorns effects in one
                    // exchange accumulate on the target.
                    creature.Attack.ReflectedDamage += value;
                    this.RemoveCharge(context.Creature);
                    TriggerSpriteEffect(this.SpriteEffect, this.DisableSpriteEffectFlip, creature, creature.Flip);
                    this.PlaySoundEffect(creature);
                }
            }
            
            return false;
        }

        public bool IsPercentage { get; set; }

        public Range<int> Reflect { get; set; }
    }
}
