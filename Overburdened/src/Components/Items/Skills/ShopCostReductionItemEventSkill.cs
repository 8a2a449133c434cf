/*
 * Adjusts the dungeon's shop cost reduction while an item with this skill is held, either as a
 * percentage or as a flat amount.
 */
using System.Xml.Serialization;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("ShopCostReduction")]
    public class ShopCostReductionItemEventSkill : ItemEventSkill
    {
        public bool IsPercentage { get; set; }

        public int Amount { get; set; }

        /// <seealso cref="ItemEventSkill.HandleItemPickup" />
        public override void HandleItemPickup(CreatureComponent creature)
        {
            base.HandleItemPickup(creature);
            if (creature != null)
            {
                ChangeCostReduction(creature.Dungeon, Amount);
            }
        }

        /// <seealso cref="ItemEventSkill.HandleItemDrop" />
        public override void HandleItemDrop(CreatureComponent creature)
        {
            if (creature != null)
            {
                ChangeCostReduction(creature.Dungeon, -Amount);
            }
        }

        /// <summary>
        /// IsPercentage chooses which dungeon field changes, and drop passes the negated Amount to
        /// the same field. Changing IsPercentage between pickup and drop would revert the other
        /// field instead.
        /// </summary>
        private void ChangeCostReduction(DungeonComponent dungeon, int amount)
        {
            if (IsPercentage)
            {
                dungeon.ShopCostReducedPercentage += amount;
            }
            else
            {
                dungeon.ShopCostReduced += amount;
            }
        }
    }
}
