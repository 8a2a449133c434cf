/*
 * Turns a successful attack into a critical strike. It acts only on battle contexts whose
 * attribute type is Attack and whose hit did not miss.
 */
using System.Xml.Serialization;
using SolvaRel.Assets;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using Overburdened.Components;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("CriticalStrike")]
    public class CriticalStrikeItemEventSkill: ItemEventSkill
    {
        protected override bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            var battleContext = context as BattleEventContext;
            if (battleContext != null && battleContext.AttributeType == AttributeType.Attack &&
                !battleContext.HitMissed)
            {
                // Reports success only if the strike was not already critical, so the charges,
                // sprite effect and sound are not spent on a redundant critical.
                bool isCriticalStrikeTemp = battleContext.IsCriticalStrike;
                battleContext.IsCriticalStrike = true;
                return !isCriticalStrikeTemp;
            }
            return false;
        }
    }
}
