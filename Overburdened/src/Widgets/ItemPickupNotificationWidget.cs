/*
 * Queues picked-up items and shows them one at a time in an ItemPickupWidget inside the
 * notification frame. NotifyItemPickup keeps at most one pending entry per item type. Update shows
 * the next entry once the current fade has finished.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using Overburdened.Components.Items;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Microsoft.Xna.Framework;
using SolvaRel.Utility;

namespace Overburdened.Widgets
{
    public class ItemPickupNotificationWidget : NotificationWidget
    {
        public const string DefaultName = "ItemPickupNotificationWidget";

        private readonly Queue<ItemDescriptor> itemDescriptors = new Queue<ItemDescriptor>();

        public ItemPickupNotificationWidget(AssetProvider assets)
            : base(assets)
        {
            Name                = DefaultName;

            ItemPickupWidget    = new ItemPickupWidget(assets);
            Frame.Add(ItemPickupWidget);
        }

        /// <summary>
        /// Rotates the queue once, dropping entries of the same type, then appends the new item. A
        /// queue of sword A and shield B, given sword C, becomes shield B, sword C.
        /// </summary>
        public void NotifyItemPickup(ItemDescriptor itemDescriptor)
        {
            var count = itemDescriptors.Count;
            for (var i = 0; i < count; i++)
            {
                var descriptor = itemDescriptors.Dequeue();
                if (descriptor.Type != itemDescriptor.Type)
                {
                    itemDescriptors.Enqueue(descriptor);
                }
            }
            itemDescriptors.Enqueue(itemDescriptor);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if(ItemPickupWidget.FadeInOut.IsFinished)
            {
                Remove(Frame);
            }

            // Runs after the removal above in the same frame, so a finished fade with entries
            // waiting removes the frame and adds it back with the next item.
            if (itemDescriptors.Count > 0 && ItemPickupWidget.FadeInOut.IsFinished)
            {
                Add(Frame);
                ItemPickupWidget.Activate(itemDescriptors.Dequeue());
            }

            // Tints by the fade's completion, so the notification's opacity follows the fade.
            UpdateInstanceColors(Color.White.MakeTransparent(ItemPickupWidget.FadeInOut.Completion));
        }

        public ItemPickupWidget ItemPickupWidget { get; private set; }
    }
}
