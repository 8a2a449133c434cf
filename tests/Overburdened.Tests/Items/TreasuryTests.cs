/*
 * Checks that once treasury mode is unlocked, an item pickup in a run opens a menu for choosing
 * the item. One session records the unlock and ends. A second session walks onto the treasury,
 * steps on a placed pickup and picks the grid's second item. The unlocks file is deleted
 * afterwards so the unlock stays out of other tests.
 */
using System.IO;
using Microsoft.Xna.Framework.Input;
using Overburdened.Components;
using Overburdened.Components.Items;
using Overburdened.Screens;
using SolvaRel.Utility.Maths;
using Xunit;

namespace Overburdened.Tests.Items
{
	public class TreasuryTests
	{
		[Fact]
		public void OnceUnlockedTheInnsTreasuryStartsARunWhereAnItemPickupLetsTheHeroChooseTheItem ()
		{
			// Taken before the try so the finally block can delete the file even when a session
			// throws.
			string unlocksFile = GameSession.DataFile("CommonUnlocks.xml");
			try
			{
				using (GameSession session = new GameSession())
				{
					session.EnterTheInn();
					GameSession.Unlock("TreasuryMode");
				}

				using (GameSession session = new GameSession())
				{
					// From the hero's start (9, 9) round the statue onto the treasury at (15, 9).
					session.EnterTheInn();
					session.Walk(Keys.Down);
					session.Walk(Keys.Right, 6);
					session.Press(Keys.Up, GameSession.EntryFrames);
					DungeonPlayScreen dungeon = Assert.IsType<DungeonPlayScreen>(session.Screen);
					Assert.True(dungeon.Mode.IsTreasury);

					var descriptor = new PickupDescriptor { Name = "Item", Type = PickupType.Item, BonusRange = new Range<int>(1) };
					Keys towards = InventoryTests.PlaceBesideTheHero(dungeon, descriptor, out PickupComponent pickup);
					Assert.Same(TreasuryComponent.DescriptorSelect[1], pickup.ItemDescriptor);
					session.Press(towards, GameSession.StepFrames);
					Assert.IsType<TreasuryMenuScreen>(session.Screen);

					// The grid lists the level's items in order; the second one is chosen.
					session.Press(Keys.Right);
					session.Press(Keys.Enter);

					// Level 1's second item: one Right step moves from the grid's first cell to
					// index 1.
					ItemDescriptor chosen = OverburdenedGame.ItemDatabase.IndexingByLevel[1][1];
					Assert.Same(dungeon, session.Screen);
					Assert.Same(chosen, dungeon.Player.Creature.Inventory[chosen.Type]);
					Assert.False(dungeon.Player.OnlyRandomSelection);
					Assert.Null(pickup.Descriptor);
				}
			}
			finally
			{
				File.Delete(unlocksFile);
			}
		}
	}
}
