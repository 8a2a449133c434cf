/*
 * Describes a weighted, fixed set of item names that can be added to an inventory. ItemLayoutList
 * picks one layout at random by weight, and that layout has the inventory pick up each named item
 * in turn.
 */
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;

namespace Overburdened.Components.Items
{
    public class ItemLayout
    {
        public ItemLayout()
        {
            // New layouts have weight 1 and an empty item list, so a layout whose settings are
            // left unset still takes part in selection.
            Probability = 1;
            items = ArrayExtension<string>.Empty;
        }

        public void FillInventory(InventoryComponent inventory)
        {
            var itemDb = inventory.ItemDatabase.IndexingByName;
            foreach (var itemName in Items)
            {
                // Each name is resolved through the name index; a name listed twice is picked up
                // twice.
                ItemDescriptor itemDesc = itemDb[itemName];
                inventory.Pickup(itemDesc, null);
            }
        }

        public uint Probability { get; set; }

        private string[] items;

        public string[] Items
        {
            get { return items; }
            set { NonNullable.Set(ref items, value); }
        }
    }

    public class ItemLayoutList : ProbabilitySumList<ItemLayout>
    {
        public static readonly ItemLayoutList Empty = new ItemLayoutList();

        public void FillInventory(InventoryComponent inventory, IRandomNumberGenerator rng)
        {
            // A zero weight sum, as with Empty, leaves the inventory unchanged.
            if (ProbabilitySum > 0u)
            {
                ItemLayout itemLayout = rng.NextProbableItem(this);
                itemLayout.FillInventory(inventory);
            }
        }
    }
}
