/*
 * Cancels incoming damage by marking the damage context as dodged. It also shows a "Dodged"
 * notification at the affected creature's position. Contexts that are already dodged are left
 * alone and report no success.
 */
using System.Xml.Serialization;
using SolvaRel.Assets;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using Overburdened.Components;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("Dodge")]
    public class DodgeItemEventSkill: ItemEventSkill
    {
        protected override bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            var damageContext = context as DamageEventContext;
            if (damageContext != null && !damageContext.Dodged)
            {
                // Reflected damage cannot be dodged. Dodged is then written as false and the
                // method returns false.
                bool dodged = !damageContext.IsReflected;
                damageContext.Dodged = dodged;
                if (dodged)
                {
                    affectedCreature.Dungeon.Notifications.StartNotificationText(
                        affectedCreature.Point.Point, "NotificationDodge", "Dodged");
                    return true;
                }
            }

            return false;
        }
    }
}
