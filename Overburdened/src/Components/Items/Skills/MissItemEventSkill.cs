using System.Xml.Serialization;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("Miss")]
    public class MissItemEventSkill : ItemEventSkill
    {
        /// <seealso cref="ItemEventSkill.TakeEffect" />
        protected override bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            var battleContext = context as BattleEventContext;
            // Only an attack that has not already missed can be turned into a miss, so two such
            // skills never both report an effect.
            if (battleContext != null && battleContext.AttributeType == AttributeType.Attack && !battleContext.HitMissed)
            {
                battleContext.HitMissed = true;
                return true;
            }

            return false;
        }
    }
}
