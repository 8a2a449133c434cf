/*
 * Heals the affected creature by a share of the damage in a damage event, with an optional
 * floating health notification. Non-damage events do nothing and report false; damage events
 * always report true.
 */
using System;
using System.Xml.Serialization;
using SolvaRel.Utility.Maths;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("Vampiric")]
    public class VampiricItemEventSkill : ItemEventSkill
    {
        public VampiricItemEventSkill()
        {
            this.SpriteEffect = "Blood";
            // The notification is on unless the serialized data turns it off.
            this.HealthNotification = true;
        }
        protected override bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            DamageEventContext damageContext = context as DamageEventContext;
            if (damageContext != null)
            {
                int value = DeterminePercentageAmount(affectedCreature, context, LifeSteal, IsPercentage, damageContext.Damage);
                HealthComponent health = affectedCreature.Health;
                // The heal is capped at the damage dealt: with 8 damage and a computed value of
                // 12, health rises by 8.
                health.Health += Math.Min(value, damageContext.Damage);
                if (value > 0 && this.HealthNotification)
                {
                    DungeonComponent dungeon = affectedCreature.Dungeon;
                    dungeon.Notifications.StartNotification(affectedCreature.Point.Point, "NotificationHealth", value, true);
                }
                return true;
            }

            return false;
        }
        public bool IsPercentage { get; set; }
        public Range<int> LifeSteal { get; set; }

        public bool HealthNotification { get; set; }
    }
}
