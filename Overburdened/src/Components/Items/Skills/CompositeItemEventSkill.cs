/*
 * Groups several configured skills under one item and forwards pickup, drop and event handling to
 * each of them in array order, after the base handling for pickup and drop.
 */
using System.Xml.Serialization;

namespace Overburdened.Components.Items.Skills {
    [XmlRoot("Composite")]
    public class CompositeItemEventSkill : ItemEventSkill {
        [XmlArrayItem("Skill")]
        public XmlItemEventSkill[] Skills { get; set; }

        public override void HandleItemPickup(CreatureComponent creature) {
            base.HandleItemPickup(creature);

            if (Skills != null) {
                foreach (var skill in Skills) {
                    // Entries whose Skill is null are skipped, as is a null Skills array.
                    if (skill.Skill != null) {
                        skill.Skill.HandleItemPickup(creature);
                    }
                }
            }
        }

        public override void HandleItemDrop(CreatureComponent creature) {
            base.HandleItemDrop(creature);

            if (Skills != null) {
                foreach (var skill in Skills) {
                    if (skill.Skill != null) {
                        skill.Skill.HandleItemDrop(creature);
                    }
                }
            }
        }

        /// <summary>
        /// Each child gets the raw event name and context and decides its own effect; the result is
        /// true even when no child applies.
        /// </summary>
        protected override bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context) {
            if (Skills != null) {
                foreach (var skill in Skills) {
                    var s = skill.Skill; 

                    if (s != null) {
                        s.HandleEvent(name, context);
                    }
                }
            }

            return true;
        }
    }
}
