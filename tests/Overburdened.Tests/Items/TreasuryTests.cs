using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Overburdened.Components;
using Overburdened.Components.Items;
using Overburdened.Screens;
using SolvaRel.Services;
using SolvaRel.Utility.Maths;
using Xunit;

namespace Overburdened.Tests.Items
{
	public class TreasuryTests
	{
		[Fact]
		public void OnceUnlockedTheInnsTreasuryStartsARunWhereAnItemPickupLetsTheHeroChooseTheItem ()
		{
			string unlocksFile = GameSession.DataFile("CommonUnlocks.xml");
			try
			{
				using (GameSession session = new GameSession())
				{
					session.Press(Keys.Space, 80);
					AchievementSystem unlocks = OverburdenedGame.CommonUnlocks;
					Achievement treasury = unlocks.First(a => a.Descriptor.ExternalReference == "TreasuryMode");
					for (int i = 0; i < 100 && !treasury.Status.IsUnlocked; i++)
						unlocks.FireEvent(treasury.Descriptor.EventNames[0]);
				}

				using (GameSession session = new GameSession())
				{
					// From the hero's start (9, 9) round the statue onto the treasury at (15, 9).
					session.Press(Keys.Space, 80);
					session.Press(Keys.Down, InventoryTests.StepFrames);
					for (int i = 0; i < 6; i++)
						session.Press(Keys.Right, InventoryTests.StepFrames);
					session.Press(Keys.Up, 230);
					DungeonPlayScreen dungeon = Assert.IsType<DungeonPlayScreen>(session.Game.ScreenManager.CurrentValue);
					Assert.True(dungeon.Mode.IsTreasury);

					var descriptor = new PickupDescriptor { Name = "Item", Type = PickupType.Item, BonusRange = new Range<int>(1) };
					Keys towards = InventoryTests.PlaceBesideTheHero(dungeon, descriptor, out PickupComponent pickup);
					Assert.Same(TreasuryComponent.DescriptorSelect[1], pickup.ItemDescriptor);
					session.Press(towards, InventoryTests.StepFrames);
					Assert.IsType<TreasuryMenuScreen>(session.Game.ScreenManager.CurrentValue);

					// The grid lists the level's items in order; the second one is chosen.
					session.Press(Keys.Right);
					session.Press(Keys.Enter);

					ItemDescriptor chosen = OverburdenedGame.ItemDatabase.IndexingByLevel[1][1];
					Assert.Same(dungeon, session.Game.ScreenManager.CurrentValue);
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
