/*
 * Holds one item per ItemType slot, indexed by the enum's integer value, and keeps derived state
 * in step with the slots: summed attribute bonuses, the flat list of skills from held items, and
 * the list of empty slots. Every single-slot change goes through the int indexer, which runs drop
 * skills for the replaced item, rebuilds the derived state, then raises the per-slot event and the
 * inventory-wide Changed event, in that order. Pickup fills only empty slots and then runs unlock,
 * pickup skills, the ItemPickup event and the first-pickup notice. When the slot is taken by a
 * different item, it asks subscribers to choose instead. FireEvent passes named events to item
 * skills first, then to DefaultSkills.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SolvaRel.Framework;
using SolvaRel.Utility;
using Overburdened.Components.Items;
using Overburdened.Components.Items.Skills;
using Overburdened.Widgets;

namespace Overburdened.Components
{
    public class InventoryComponent : Component
    {
        public delegate void InventoryChanged(InventoryComponent inventory);

        public delegate void ItemSlotChanged(InventoryComponent inventory, ItemType itemType, ItemDescriptor oldItem,
            ItemDescriptor newItem);


        public delegate void PickupChoiceHandler(ItemDescriptor itemDescriptor, EntityBase entity);

        public const string DefaultName = "Inventory";

        public const string EntityKey = DefaultName;
        public const string ItemAttributeBonusesKey = "AttributeBonuses";

        private const string CreatureComponentName = "Creature";

        /// <summary>
        /// One instance exists per slot; OnChanged reads the new item from the inventory when it is
        /// called, so it must run after the slot has been written, as the indexer does.
        /// </summary>
        public class ItemSlotEvent
        {
            public readonly InventoryComponent Inventory;
            public readonly ItemType Type;

            public ItemSlotEvent(InventoryComponent inventory, ItemType type)
            {
                Throw.ArgumentNull.IsNull(inventory, "inventory", "");
                Inventory = inventory;
                Enum<ItemType>.SetDefinedValue(ref Type, type, "type");
            }

            public event ItemSlotChanged Changed;

            public void OnChanged(ItemDescriptor oldItem)
            {
                if (Changed != null)
                    Changed(Inventory, Type, oldItem, Inventory[Type]);
            }
        }

        /// <summary>
        /// Arrays sized by Enum&lt;ItemType&gt;.Count and indexed by (int)ItemType work only while
        /// the enum's values run from 0 to Count-1.
        /// </summary>
        private readonly ItemDescriptor[] items;
        public readonly ReadOnlyCollection<ItemSlotEvent> SlotChanged;

        public InventoryComponent(ItemDatabase itemDatabase)
        {
            Name = DefaultName;

            items = new ItemDescriptor[Enum<ItemType>.Count];
            ItemDatabase = itemDatabase;

            var slotChanged = new ItemSlotEvent[Enum<ItemType>.Count];
            foreach (ItemType itemType in Enum<ItemType>.GetValues())
                slotChanged[(int) itemType] = new ItemSlotEvent(this, itemType);
            SlotChanged = Array.AsReadOnly(slotChanged);

            // All slots start empty, so EmptySlots begins with every ItemType in enum order;
            // UpdateInternals rebuilds it after each change.
            emptySlotsInternal.AddRange(Enum<ItemType>.GetValues());
            EmptySlots = emptySlotsInternal.AsReadOnly();
            ItemAttributeBonuses = new AttributesComponent() {Name = ItemAttributeBonusesKey};
        }

        public ItemDescriptor this[ItemType type]
        {
            get { return this[(int) type]; }
            set { this[(int) type] = value; }
        }

        public ItemDescriptor this[int typeIndex]
        {
            get { return items[typeIndex]; }
            set
            {
                ItemDescriptor oldItem = items[typeIndex];
                items[typeIndex] = value;

                // Reassigning the same descriptor is a no-op with no events. Any real change
                // updates LastPickedUp, so clearing a slot with null also sets LastPickedUp to
                // null.
                if (!ReferenceEquals(oldItem, value))
                {
                    LastPickedUp = value;

                    // Drop skills run before UpdateInternals rebuilds the skill list. Listeners
                    // are notified only after the rebuild, so they see current bonuses and
                    // EmptySlots.
                    if (oldItem != null)
                        HandleItemDropSkill(oldItem);
                    UpdateInternals();
                    SlotChanged[typeIndex].OnChanged(oldItem);
                    OnChanged();
                }
            }
        }

        public ItemDescriptor LastPickedUp { get; set; }
        public ItemDatabase ItemDatabase { get; private set; }

        public AttributesComponent ItemAttributeBonuses { get; private set; }

        public ItemPickupNotificationWidget ItemPickupNotification { get; set; }

        private readonly List<ItemEventSkill> itemSkills = new List<ItemEventSkill>();
        public readonly List<ItemEventSkill> DefaultSkills = new List<ItemEventSkill>();

        private readonly List<ItemType> emptySlotsInternal = new List<ItemType>();
        public readonly ReadOnlyCollection<ItemType> EmptySlots;

        private InventoryChanged changed;

        public event InventoryChanged Changed
        {
            add { changed = (InventoryChanged) Delegate.Combine(changed, value); }
            remove { changed = (InventoryChanged) Delegate.Remove(changed, value); }
        }

        private PickupChoiceHandler pickupChoiceRequired;

        public event PickupChoiceHandler PickupChoiceRequired
        {
            add { pickupChoiceRequired = (PickupChoiceHandler) Delegate.Combine(pickupChoiceRequired, value); }
            remove { pickupChoiceRequired = (PickupChoiceHandler) Delegate.Remove(pickupChoiceRequired, value); }
        }

        private Action firstItemPickedUp;

        public event Action FirstItemPickedUp
        {
            add { firstItemPickedUp = (Action) Delegate.Combine(firstItemPickedUp, value); }
            remove { firstItemPickedUp = (Action) Delegate.Remove(firstItemPickedUp, value); }
        }

        private readonly HashSet<ItemDescriptor> history = new HashSet<ItemDescriptor>();
        private readonly ItemPickupEventContext itemPickupEventContext = new ItemPickupEventContext();

        /// <summary>
        /// Reads itemDescriptor.Type, so the descriptor must be non-null. Returns true only when
        /// the slot was empty. Picking up the descriptor already in its slot returns false without
        /// raising PickupChoiceRequired.
        /// </summary>
        public bool Pickup(ItemDescriptor itemDescriptor, EntityBase entity = null)
        {
            ItemType type = itemDescriptor.Type;
            if (IsEmptySlot(type))
            {
                // The slot is filled first so that UpdateInternals has already added this item's
                // skills to itemSkills. Those skills therefore receive the ItemPickup event fired
                // for their own item.
                this[type] = itemDescriptor;
                HandleItemUnlock(itemDescriptor);
                HandleItemPickupSkill(itemDescriptor);
                HandleItemPickupEvent(itemDescriptor);
                if (ItemPickupNotification != null)
                    ItemPickupNotification.NotifyItemPickup(itemDescriptor);
                HandleFirstItemPickup();
                return true;
            }
            if (!ReferenceEquals(itemDescriptor, this[type]) && pickupChoiceRequired != null)
                pickupChoiceRequired(itemDescriptor, entity);
            return false;
        }

        /// <summary>
        /// history persists across drops, so TryUnlockItem is called once per distinct descriptor
        /// until Clear empties the set.
        /// </summary>
        private void HandleItemUnlock(ItemDescriptor itemDescriptor)
        {
            if (!history.Contains(itemDescriptor))
            {
                history.Add(itemDescriptor);
                OverburdenedGame.TryUnlockItem(itemDescriptor.UnlockEvent);
            }
        }

        private void HandleItemPickupSkill(ItemDescriptor itemDescriptor)
        {
            // The entity's component named "Creature" is cast with as and handed to each of the
            // item's skills.
            var creatureComponent = Entity.GetComponent(CreatureComponentName) as CreatureComponent;
            foreach (XmlItemEventSkill xmlItemEventSkill in itemDescriptor.Skills)
                xmlItemEventSkill.Skill.HandleItemPickup(creatureComponent);
        }

        private void HandleItemPickupEvent(ItemDescriptor itemDescriptor)
        {
            var creatureComponent = Entity.GetComponent(CreatureComponentName) as CreatureComponent;

            // Increments a per-item-name counter on the creature once per successful pickup.
            creatureComponent.Counters[itemDescriptor.Name] += 1;

            // One context object is reused for every pickup: it is set up, fired and reset, so it
            // holds item data only while FireEvent runs.
            itemPickupEventContext.SetUp(creatureComponent, itemDescriptor);
            FireEvent(ItemEvent.ItemPickup, itemPickupEventContext);
            itemPickupEventContext.Reset();
        }

        private bool PickedUpItemBefore { get; set; }

        /// <summary>
        /// Clear does not reset this flag, so FirstItemPickedUp is raised at most once per
        /// component instance.
        /// </summary>
        private void HandleFirstItemPickup()
        {
            if (!PickedUpItemBefore)
            {
                PickedUpItemBefore = true;
                if (firstItemPickedUp != null)
                    firstItemPickedUp();
            }
        }

        private void HandleItemDropSkill(ItemDescriptor itemDescriptor)
        {
            var creatureComponent = Entity.GetComponent(CreatureComponentName) as CreatureComponent;
            foreach (XmlItemEventSkill xmlItemEventSkill in itemDescriptor.Skills)
                xmlItemEventSkill.Skill.HandleItemDrop(creatureComponent);
        }

        public bool IsEmptySlot(ItemType type)
        {
            return IsEmptySlot((int) type);
        }

        /// <summary>
        /// An index outside the items array throws from the array access.
        /// </summary>
        public bool IsEmptySlot(int typeIndex)
        {
            return items[typeIndex] == null;
        }

        public void FireEvent(ItemEvent itemEvent, ItemEventContext context)
        {
            FireEvent(Enum<ItemEvent>.GetName(itemEvent), context);
        }

        /// <summary>
        /// Equipped item skills are notified before DefaultSkills; a skill present in both lists
        /// handles the event twice.
        /// </summary>
        public void FireEvent(string name, ItemEventContext context)
        {
            foreach (ItemEventSkill itemEventSkill in itemSkills)
                itemEventSkill.HandleEvent(name, context);
            foreach (ItemEventSkill itemEventSkill in DefaultSkills)
                itemEventSkill.HandleEvent(name, context);
        }

        /// <summary>
        /// Writes the array directly instead of using the indexer. Each held item's drop skills
        /// still run, but no per-slot SlotChanged events are raised, only the single Changed event
        /// at the end. Clearing history lets items trigger unlocks again.
        /// </summary>
        public void Clear()
        {
            history.Clear();
            LastPickedUp = null;
            for (var i = 0; i < items.Length; i++)
            {
                ItemDescriptor itemDescriptor = items[i];
                items[i] = null;

                if (itemDescriptor != null)
                    HandleItemDropSkill(itemDescriptor);
            }

            UpdateInternals();
            OnChanged();
        }

        /// <summary>
        /// Recomputes everything from the full slot array on each call rather than patching it. For
        /// example, replacing one item redoes bonuses for all slots, refills itemSkills in slot
        /// order, and lists EmptySlots in enum order.
        /// </summary>
        private void UpdateInternals()
        {
            ItemAttributes.CalculateItemAttributeBonuses(ItemAttributeBonuses, items);

            itemSkills.Clear();
            foreach (ItemDescriptor itemDescriptor in items)
            {
                if (itemDescriptor == null)
                    continue;

                foreach (XmlItemEventSkill xmlItemEventSkill in itemDescriptor.Skills)
                    itemSkills.Add(xmlItemEventSkill.Skill);
            }

            emptySlotsInternal.Clear();
            foreach (ItemType itemType in Enum<ItemType>.GetValues())
            {
                if (IsEmptySlot(itemType))
                    emptySlotsInternal.Add(itemType);
            }
        }

        /// <summary>
        /// Invokes subscribers synchronously and does nothing when there are none.
        /// </summary>
        private void OnChanged()
        {
            if (changed != null)
                changed(this);
        }
    }
}
