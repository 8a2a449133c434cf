/*
 * Sets the attack's Jab flag only when both Jab and InJab are false, and reports success only in
 * that case; otherwise nothing changes and false is returned.
 */
using System.Xml.Serialization;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("Jab")]
    public class JabItemEventSkill : ItemEventSkill
    {
        /// <seealso cref="ItemEventSkill.TakeEffect" />
        protected override bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            bool result = false;
            AttackComponent attack = affectedCreature.Attack;
            if (!attack.Jab && !attack.InJab)
            {
                attack.Jab = result = true;
            }

            return result;
        }
    }
}
