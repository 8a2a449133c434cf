/*
 * Builds the treasury menu: a grid of item descriptors with a scroll bar on the left page of a
 * book, and the description of the focused item on the right page. A special randomize entry shows
 * a tooltip on the right page instead. Choosing an entry closes the menu first. If the randomize
 * entry was chosen, a concrete item is drawn. Then the screen tries to add that item to the
 * player's inventory, and writes the outcome back to PickupEntity. ItemLevel is read in OnEnter,
 * so it must be set before the screen is entered.
 */
using System;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Overburdened.Components;
using Overburdened.Components.Items;
using Overburdened.Widgets;

namespace Overburdened.Screens
{
	public class TreasuryMenuScreen : MenuScreen
	{
		#region Properties

		public int ItemLevel { get; set; }
		public EntityBase PickupEntity { get; set; }

		private ItemDescriptionWidget ItemDescriptionWidget { get; set; }
		private Widget RandomizeTooltipWidget { get; set; }
		private TreasuryMenuWidget TreasuryMenuWidget { get; set; }
		private PlayerComponent Player { get; set; }
		private Widget scrollBarKnobWidget;

		#endregion
		#region Initialization

		protected override void OnEnter()
		{
			base.OnEnter();

			Player = RetrieveGamePlayPlayer();

			var menuFrameWidget = OverburdenedScreen.CreateFrameWidget();

			CreateBookHeaderWidget("HeaderTreasury");
			BookWidget.Alignment = Alignment.Center;
			BookWidget.Padding = Padding.None;

			ItemDescriptionWidget = new ItemDescriptionWidget(Assets) { AutoRefreshLayout = false, Padding = Padding.ForTop(14) };
			RandomizeTooltipWidget = CreateTooltipWidget("RandomizeTooltip");
			TreasuryMenuWidget = new TreasuryMenuWidget(OverburdenedGame.DefaultWidgetStyle, Assets, ItemLevel) { Padding = Padding.ForRight(16) };
			TreasuryMenuWidget.SelectedDescriptorChanged += SelectedDescriptorChanged;
			TreasuryMenuWidget.FocusedDescriptorSelected += FocusedDescriptorSelected;
			TreasuryMenuWidget.FocusedWidgetDecorator = CreateSlotSelectorWidget();

			// The knob is returned through the ref field so that SelectedDescriptorChanged can
			// move it later.
			var scrollBarWidget = CreateScrollBarWidget(TreasuryMenuWidget.AbsoluteSize.Height, ref scrollBarKnobWidget);

			TreasuryMenuWidget.RequestFocus();

			BookWidget.PageA.Add(TreasuryMenuWidget);
			BookWidget.PageA.Add(scrollBarWidget);
			BookWidget.PageB.Add(ItemDescriptionWidget);
			menuFrameWidget.Add(BookWidget);
			menuFrameWidget.Add(CreateBackInputWidget(BackAndRestartInventoryPauseTimers));
			menuFrameWidget.RefreshLayout();

			// Called once by hand so that the knob position and the right page match the focused
			// entry before any change event fires.
			SelectedDescriptorChanged(TreasuryMenuWidget.FocusedWidget.ItemDescriptor);

			// A single frame widget acts as the update, draw and widget root all at once.
			RootUpdateable = RootDrawable = RootWidget = menuFrameWidget;
		}
		
		private void SelectedDescriptorChanged(ItemDescriptor descriptor)
		{
			var firstVisibleRow = TreasuryMenuWidget.FirstVisibleRowIndex;
			// Worked example: FirstVisibleRowIndex 3 and GridHeight 11 give a ratio of 3/6 = 0.5.
			// A height of 100 gives scroll 64, so the knob's top padding is 12 + 32 = 44.
			var scrollableRows = TreasuryMenuWidget.GridHeight - 5;
			var scrollRatio = (float)firstVisibleRow / scrollableRows;
			var scroll = TreasuryMenuWidget.AbsoluteSize.Height - 36;
			scrollBarKnobWidget.Padding = Padding.ForTop(12 + (int)Math.Round(scroll * scrollRatio));

			// Clearing first means page B holds exactly one widget: either the tooltip or the
			// description.
			BookWidget.PageB.Clear();

			if (TreasuryComponent.IsRandomizeDescriptor(descriptor))
			{
				BookWidget.PageB.Add(RandomizeTooltipWidget);
				ItemDescriptionWidget.RefreshDescription(null, null);
			}
			else
			{
				BookWidget.PageB.Add(ItemDescriptionWidget);
				ItemDescriptionWidget.RefreshDescription(descriptor, descriptor.Type);
			}

			BookWidget.RefreshLayout();
		}

		private void FocusedDescriptorSelected(ItemDescriptor descriptor)
		{
			var player = Player;
			var inventory = player.Creature.Inventory;
			var pickupEntity = PickupEntity;

			// Randomizing happens before the pickup, so the drawn item is the one offered to the
			// inventory and, on failure, the one stored on the entity.
			descriptor = RandomizeItemIfRequested(descriptor, player);

			// The menu is closed before the inventory changes.
			BackAndRestartInventoryPauseTimers();

			// On success the entity's descriptor is cleared with null. On failure the concrete
			// descriptor that was offered is written back to it.
			if (inventory.Pickup(descriptor, pickupEntity))
			{
				TrySetItemDescriptors(pickupEntity, null);
			}
			else
			{
				TrySetItemDescriptors(pickupEntity, descriptor);
			}
		}

		/// <summary>
		/// Database and RNG come from the Player property, while the flag is cleared on the
		/// parameter. Choosing any non-randomize entry sets OnlyRandomSelection to false. The
		/// randomize entry leaves that flag unchanged.
		/// </summary>
		private ItemDescriptor RandomizeItemIfRequested(ItemDescriptor descriptor, PlayerComponent player)
		{
			if (TreasuryComponent.IsRandomizeDescriptor(descriptor))
			{
				var itemDatabase = Player.Creature.Dungeon.ItemDatabase;
				// Candidates are taken from the same ItemLevel that was given to the menu widget.
				var candidates = itemDatabase.IndexingByLevel[ItemLevel];
				descriptor = Player.Rng.NextItem(candidates);
			}
			else
			{
				player.OnlyRandomSelection = false;
			}
			return descriptor;
		}

		/// <summary>
		/// Both the chest and the pickup components are given the descriptor. A null entity does
		/// nothing.
		/// </summary>
		private static void TrySetItemDescriptors(EntityBase pickupEntity, ItemDescriptor descriptor)
		{
			if (pickupEntity != null)
			{
				ChestComponent.TrySetItemDescriptor(pickupEntity, descriptor);
				PickupComponent.TrySetItemDescriptor(pickupEntity, descriptor);
			}
		}

		protected override void OnExit()
		{
			ItemDescriptionWidget = null;
			RandomizeTooltipWidget = null;
			TreasuryMenuWidget = null;
			scrollBarKnobWidget = null;
			Player = null;
			PickupEntity = null;
			base.OnExit();
		}

		#endregion
	}
}
