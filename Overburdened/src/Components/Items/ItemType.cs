/*
 * Declares the kinds of item as twenty named values, numbered from zero in declaration order.
 */
namespace Overburdened.Components.Items {
    public enum ItemType {
        /// <summary>
        /// Head is zero, so an unassigned ItemType reads as Head.
        /// </summary>
        Head,
        Face,
        Necklace,
        Scarf,
        Shoulders,
        Chest,
        Forearms,
        Ring,
        MainHand,
        Bracelet,
        OffHand,
        Hands,
        Waist,
        Pouch,
        Pants,
        Pocket,
        Feet,
        Cape,
        Backpack,
        Companion
    }
}
