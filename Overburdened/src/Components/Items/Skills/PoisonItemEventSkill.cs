/*
 * Makes a player creature hallucinate when the event fires, and sets AffectsTarget by default. For
 * any creature without a PlayerComponent it does nothing and reports no effect.
 */
using System.Xml.Serialization;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("Poison")]
    public class PoisonItemEventSkill : ItemEventSkill
    {
        public PoisonItemEventSkill()
        {
            AffectsTarget = true;
        }

        /// <seealso cref="ItemEventSkill.TakeEffect" />
        protected override bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            var player = affectedCreature.Entity.GetComponent(PlayerComponent.DefaultName) as PlayerComponent;
            return player != null && player.TryHallucinate();
        }
    }
}
