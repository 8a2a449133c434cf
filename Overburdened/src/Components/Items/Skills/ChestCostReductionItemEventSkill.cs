/*
 * Adjusts the dungeon's chest cost reduction while the item is held: pickup adds Amount and drop
 * subtracts the same Amount, so the change is undone when the item leaves the creature.
 */
using System.Xml.Serialization;

namespace Overburdened.Components.Items.Skills {
    [XmlRoot("ChestCostReduction")]
    public class ChestCostReductionItemEventSkill : ItemEventSkill {
        /// <summary>
        /// Gets or sets whether this bonus is in percentage.
        /// </summary>
        public bool IsPercentage { get; set; }

        /// <summary>
        /// Gets or sets the amount of bonus.
        /// </summary>
        public int Amount { get; set; }

        public override void HandleItemPickup(CreatureComponent creature) {
            base.HandleItemPickup(creature);

            if (creature != null) {
                ChangeCostReduction(creature.Dungeon, Amount);
            }
        }

        public override void HandleItemDrop(CreatureComponent creature) {
            if (creature != null) {
                ChangeCostReduction(creature.Dungeon, -Amount);
            }
        }

        /// <summary>
        /// IsPercentage picks which dungeon total changes; with Amount 5, pickup adds 5 and drop
        /// adds -5, restoring the prior value.
        /// </summary>
        private void ChangeCostReduction(DungeonComponent dungeon, int amount) {
            if (IsPercentage) {
                dungeon.ChestCostReducedPercentage += amount;
            } else {
                dungeon.ChestCostReduced += amount;
            }
        }
    }
}
