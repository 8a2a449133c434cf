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
				InventoryMenuScreen menu = Assert.IsType<InventoryMenuScreen>(session.Game.ScreenManager.CurrentValue);
				Assert.Same(menu.RootWidget, menu.RootDrawable);
				var slots = ((CompositeWidget)menu.RootWidget).Find("InventoryMenuWidget") as InventoryMenuWidget;
				ItemWidget focused = slots.FocusedWidget.Find(ItemWidget.DefaultName) as ItemWidget;
				Assert.Same(axe, focused.ItemDescriptor);
				Assert.True(((Widget)((CompositeWidget)menu.RootWidget).Find("PageAWidget")).Bounds.Contains(focused.Bounds));

				session.Press(Keys.I, 10);
				Assert.Same(dungeon, session.Game.ScreenManager.CurrentValue);
			}
		}
	}
}
