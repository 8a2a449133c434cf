using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Overburdened.Components;
using Overburdened.Components.Items;
using Overburdened.Screens;
using Overburdened.Widgets;
using SolvaRel.Widgets;
using Xunit;

namespace Overburdened.Tests.Items
{
	public class InventoryTests
	{
		internal static readonly (Keys Key, Point Offset)[] Directions =
		{
			(Keys.Left, new Point(-1, 0)), (Keys.Right, new Point(1, 0)), (Keys.Up, new Point(0, -1)), (Keys.Down, new Point(0, 1)),
		};

		/// <summary>Lays an item pickup on a free tile beside the hero; returns the key that walks onto it.</summary>
		internal static Keys PlaceItemBesideTheHero (DungeonPlayScreen dungeon, ItemDescriptor item)
		{
			Keys key = PlaceBesideTheHero(dungeon, new PickupDescriptor { Name = "Item", Type = PickupType.Item }, out PickupComponent pickup);
			pickup.ItemDescriptor = item;
			return key;
		}

		/// <summary>Lays a pickup on a free tile beside the hero; returns the key that walks onto it.</summary>
		internal static Keys PlaceBesideTheHero (DungeonPlayScreen dungeon, PickupDescriptor descriptor, out PickupComponent pickup)
		{
			Point at = dungeon.Player.Creature.Point.Point;
			var direction = Directions.First(d => dungeon.Dungeon.IsPossibleSpawnPoint(at + d.Offset));
			pickup = dungeon.Dungeon.CreatePickup(at + direction.Offset, descriptor);
			return direction.Key;
		}

		/// <summary>The open inventory menu draws its slots on page A; gives the focused slot's item widget.</summary>
		private static ItemWidget FocusedSlotOnPageA (GameSession session)
		{
			InventoryMenuScreen menu = Assert.IsType<InventoryMenuScreen>(session.Screen);
			Assert.Same(menu.RootWidget, menu.RootDrawable);
			var slots = menu.BookWidget.PageA.Find("InventoryMenuWidget") as InventoryMenuWidget;
			ItemWidget focused = slots.FocusedWidget.Find(ItemWidget.DefaultName) as ItemWidget;
			Assert.True(((Widget)menu.BookWidget.PageA).Bounds.Contains(focused.Bounds));
			return focused;
		}

		[Fact]
		public void AnItemPickedUpGoesIntoTheInventoryAddsItsAttributesAndIsFocusedInTheInventoryMenu ()
		{
			using (GameSession session = new GameSession())
			{
				DungeonPlayScreen dungeon = session.EnterTheDungeon();
				CreatureComponent hero = dungeon.Player.Creature;
				ItemDescriptor axe = dungeon.Dungeon.ItemDatabase.IndexingByName["Axe"];
				int attack = hero.GetAttributeValue(AttributeType.Attack);

				session.Press(PlaceItemBesideTheHero(dungeon, axe), GameSession.StepFrames);

				Assert.Same(axe, hero.Inventory[ItemType.MainHand]);
				Assert.Equal(attack + axe.Attributes.Attack, hero.GetAttributeValue(AttributeType.Attack));

				session.Press(Keys.I, 10);
				Assert.Same(axe, FocusedSlotOnPageA(session).ItemDescriptor);

				// Opened again in the same game, the menu shows the slots anew, the focus back on
				// the chest slot.
				session.Press(Keys.I, GameSession.StepFrames);
				session.Press(Keys.I, 10);
				Assert.Equal(ItemType.Chest, FocusedSlotOnPageA(session).SlotType);
				CompositeWidget mainHand = (CompositeWidget)((InventoryMenuScreen)session.Screen).BookWidget.PageA.Find(nameof(ItemType.MainHand));
				Assert.Same(axe, ((ItemWidget)mainHand.Find(ItemWidget.DefaultName)).ItemDescriptor);

				session.Press(Keys.I, 10);
				Assert.Same(dungeon, session.Screen);
			}
		}
	}
}
