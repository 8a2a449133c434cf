using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Overburdened.Components;
using Overburdened.Components.Items;
using Overburdened.Screens;
using SolvaRel.Utility;
using Xunit;

namespace Overburdened.Tests.Items
{
	public class ShopTests
	{
		/// <summary>
		/// Takes the stairs into the first level of the given type: the level before it is made the
		/// current one and the hero is set beside the stairs, then walks onto them.
		/// </summary>
		internal static void GoDownTo (GameSession session, DungeonPlayScreen dungeon, DungeonType type)
		{
			DungeonComponent level = dungeon.Dungeon;
			level.Level = Array.FindIndex(level.Profiles.Value, p => p.LevelType == type) - 1;
			Point stairs = level.Stairs.Point.Point;
			var direction = InventoryTests.Directions.First(d => level.IsPossibleSpawnPoint(stairs - d.Offset));
			dungeon.Player.Creature.Point.Point = stairs - direction.Offset;
			session.Press(direction.Key, 140);
			Assert.Equal(type, level.CurrentProfile.LevelType);
		}

		/// <summary>The shop's offers, by their place.</summary>
		internal static Dictionary<Point, PickupComponent> Offers (DungeonComponent level)
		{
			var offers = new Dictionary<Point, PickupComponent>();
			foreach (Point point in level.Entities.Items.EnumerateIndices())
				if (level.Entities[point]?.GetComponent(PickupComponent.EntityKey) is PickupComponent pickup)
					offers.Add(point, pickup);
			return offers;
		}

		/// <summary>Walks up the hero's column onto the offers' row, then along it onto the offer.</summary>
		private static void WalkUpTo (GameSession session, CreatureComponent hero, Point offer)
		{
			while (hero.Point.Point.Y > offer.Y)
				session.Press(Keys.Up, GameSession.StepFrames);
			while (hero.Point.Point.X != offer.X)
				session.Press(hero.Point.Point.X < offer.X ? Keys.Right : Keys.Left, GameSession.StepFrames);
		}

		[Fact]
		public void ThePickupShopRefusesAnOfferTheHeroCannotPayAndSellsItAtItsCostTakingTheOthersAway ()
		{
			using (GameSession session = new GameSession())
			{
				DungeonPlayScreen dungeon = session.EnterTheDungeon();
				GoDownTo(session, dungeon, DungeonType.PickupShop);
				CreatureComponent hero = dungeon.Player.Creature;
				var offers = Offers(dungeon.Dungeon);
				Assert.Equal(dungeon.Dungeon.ShopChoiceCount, offers.Count);
				var offer = offers.Single(o => o.Key.X == hero.Point.Point.X);
				PickupDescriptor bought = offer.Value.Descriptor;
				int cost = bought.ShopCost;
				Assert.Equal(cost, offer.Value.Cost.Cost);

				dungeon.Player.Gold = cost - 1;
				WalkUpTo(session, hero, offer.Key);
				Assert.Equal(offer.Key, hero.Point.Point);
				Assert.Equal(cost - 1, dungeon.Player.Gold);
				Assert.Equal(offers.Keys, Offers(dungeon.Dungeon).Keys);

				dungeon.Player.Gold = cost + 2;
				session.Press(Keys.Down, GameSession.StepFrames);
				WalkUpTo(session, hero, offer.Key);
				Assert.Equal(2, dungeon.Player.Gold);
				Assert.Equal(cost, hero.Counters[PickupComponent.CounterKeyShopping]);
				Assert.Equal(1, hero.Counters[bought.CounterKey]);
				Assert.Empty(Offers(dungeon.Dungeon));
			}
		}

		[Fact]
		public void TheItemShopSellsItemsAtTheirCostLessTheReductionOfTheHerosItemsIntoTheInventory ()
		{
			using (GameSession session = new GameSession())
			{
				DungeonPlayScreen dungeon = session.EnterTheDungeon();
				CreatureComponent hero = dungeon.Player.Creature;
				ItemDescriptor trousers = dungeon.Dungeon.ItemDatabase.IndexingByName["Trousers"];
				session.Press(InventoryTests.PlaceItemBesideTheHero(dungeon, trousers), GameSession.StepFrames);
				Assert.Equal(20, dungeon.Dungeon.ShopCostReducedPercentage);

				// Offers are items, at most one of them dusty; one for a free slot is chosen, and the
				// way to one beside crosses the middle offer, which the hero can't pay yet.
				GoDownTo(session, dungeon, DungeonType.ItemShop);
				var offer = Offers(dungeon.Dungeon).OrderBy(o => Math.Abs(o.Key.X - hero.Point.Point.X))
					.First(o => o.Value.Descriptor.Type == PickupType.Item && hero.Inventory.IsEmptySlot(o.Value.ItemDescriptor.Type));
				ItemDescriptor item = offer.Value.ItemDescriptor;
				int cost = offer.Value.Descriptor.ShopCost - (int)Math.Round(offer.Value.Descriptor.ShopCost * 0.2);
				Assert.Equal(cost, offer.Value.Cost.Cost);

				int side = Math.Sign(offer.Key.X - hero.Point.Point.X);
				WalkUpTo(session, hero, offer.Key - (side == 0 ? new Point(0, -1) : new Point(side, 0)));
				dungeon.Player.Gold = cost;
				WalkUpTo(session, hero, offer.Key);

				Assert.Equal(0, dungeon.Player.Gold);
				Assert.Same(item, hero.Inventory[item.Type]);
			}
		}
	}
}
