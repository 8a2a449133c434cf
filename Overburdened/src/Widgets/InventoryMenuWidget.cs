/*
 * Moves keyboard focus between inventory slot widgets with the arrow controls. The focused slot's
 * item type indexes SlotSiblingsMapping to find the neighbouring slot in the pressed direction.
 * That slot widget is then found by the item type's enum name. Where no neighbour exists, a
 * failure effect plays and the input is not consumed.
 */
using System;
using System.Collections.Generic;
using SolvaRel.Assets;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using Microsoft.Xna.Framework;
using Overburdened.Components.Items;

namespace Overburdened.Widgets {
    public class InventoryMenuWidget : CompositeWidget<CompositeWidget, List<CompositeWidget>> {
        public const string DefaultName = "InventoryMenuWidget";

        public InventoryMenuWidget() {
            Name = DefaultName;
        }

        public override bool HandleInput(GameTime gameTime) {
            if (IsFocused) {
                var effects = Style.Effects;
                var controls = Style.Controls;

                // Only the first pressed direction, in the order up, down, left, right, is handled
                // per call; left and right reuse the up and down effects.
                if (controls.Up.IsPressed()) {
                    return SetFocusedSlot(RetrieveFocusedSlotSiblings().Up, effects.Up);
                }

                if (controls.Down.IsPressed()) {
                    return SetFocusedSlot(RetrieveFocusedSlotSiblings().Down, effects.Down);
                }

                if (controls.Left.IsPressed()) {
                    return SetFocusedSlot(RetrieveFocusedSlotSiblings().Left, effects.Up);
                }

                if (controls.Right.IsPressed()) {
                    return SetFocusedSlot(RetrieveFocusedSlotSiblings().Right, effects.Down);
                }
            }
            return false;
        }

        SlotSiblings RetrieveFocusedSlotSiblings() {
            ItemType currentSelectedItem = RetrieveFocusedItemType();
            // The mapping is indexed by the ItemType's integer value, so it needs one entry per
            // slot type, in that order.
            return SlotSiblingsMapping.Value[(int) currentSelectedItem];
        }

        ItemType RetrieveFocusedItemType() {
            // The focused slot must contain a child named ItemWidget with its SlotType set.
            var itemWidget = FocusedWidget.Find("ItemWidget") as ItemWidget;
            return itemWidget.SlotType.Value;
        }

        bool SetFocusedSlot(ItemType? slotType, ITriggerable handler) {
            if (slotType != null) {
                var slotName = Enum<ItemType>.GetName(slotType.Value);
                // Slot widgets must be named after their ItemType for this lookup to find them.
                var slotWidget = Find(slotName) as CompositeWidget;
                HandoverFocus(slotWidget, handler);
                return true;
            }

            Style.Effects.HandoverFailed.Trigger();
            return false;
        }

        public AssetSource<SlotSiblings[]> SlotSiblingsMapping { get; set; }

        /// <summary>
        /// A null direction means no slot lies that way.
        /// </summary>
        public struct SlotSiblings {
            public ItemType? Left;
            public ItemType? Right;
            public ItemType? Up;
            public ItemType? Down;
        }
    }
}
