using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Overburdened.Components;
using Overburdened.Screens;
using Xunit;

namespace Overburdened.Tests.Progress
{
	public class FinishedRunTests
	{
		/// <summary>
		/// Takes the trap door with the profiles' boss level made the first level, and skips the
		/// boss intro. The hero starts at (9, 9), below the buzzard at (9, 3).
		/// </summary>
		private static DungeonPlayScreen EnterTheBossLevel (GameSession session)
		{
			DungeonProfile[] profiles = session.Game.AssetRepository.Load<DungeonProfile[]>(AssetPaths.Entities.DungeonProfilesCsv).Value;
			profiles[0] = profiles.Last(p => p.LevelType == DungeonType.Boss);
			session.EnterTheInn();
			session.Walk(Keys.Up, 3);
			session.Press(Keys.Enter);
			DungeonPlayScreen dungeon = Assert.IsType<DungeonPlayScreen>(session.Screen);
			session.FramesUntil(300, () => dungeon.IsInCutScene);
			session.Press(Keys.Escape);
			return dungeon;
		}

		/// <summary>
		/// Walks up to the buzzard, weakened to fall at one blow without striking back, strikes it
		/// down and skips the scene of its death. Its BossCall is taken away too: at the start of
		/// the fight it calls a rat onto a random free tile, which may stand in the hero's way.
		/// </summary>
		private static void SlayTheBuzzard (GameSession session, DungeonPlayScreen dungeon)
		{
			dungeon.Buzzard.Creature.Inventory.Clear();
			dungeon.Buzzard.Creature.Health.Health = 1;
			dungeon.Buzzard.Creature.Attributes.Attack = 0;
			dungeon.Buzzard.Creature.Attributes.Speed = 0;
			for (int i = 0; i < 10 && dungeon.Buzzard != null; i++)
				session.Press(Keys.Up, GameSession.StepFrames);
			session.FramesUntil(300, () => dungeon.IsInCutScene);
			session.Press(Keys.Escape, 30);
		}

		/// <summary>After the 2 s the credits wait for, a key gives way to the finished menu.</summary>
		private static FinishedMenuScreen SkipTheCredits (GameSession session)
		{
			Assert.IsType<FinishedCreditsMenuScreen>(session.Screen);
			session.Frames(130);
			session.Press(Keys.Space);
			return Assert.IsType<FinishedMenuScreen>(session.Screen);
		}

		[Fact]
		public void TakingTheGoldenFeatherEndsTheRunWithTheCreditsAndTheFinishedMenuAndWritesTheUnlocks ()
		{
			foreach (string file in new[] { "MonsterUnlocks.xml", "CommonUnlocks.xml" })
				File.Delete(GameSession.DataFile(file));
			using (GameSession session = new GameSession())
			{
				DungeonPlayScreen dungeon = EnterTheBossLevel(session);
				SlayTheBuzzard(session, dungeon);

				// The feather lies where the buzzard fell; after 5 s the buzzard takes the hero over.
				session.Press(Keys.Up, GameSession.StepFrames);
				Assert.True(dungeon.IsInCutScene);
				session.Frames(300);
				Assert.Equal(new Point(9, 3), dungeon.Buzzard.Creature.Point.Point);
				Assert.Equal(new Point(-1, -1), dungeon.Player.Creature.Point.Point);

				session.Press(Keys.Escape);
				SkipTheCredits(session);

				// The buzzard's kill unlocks it, and the finished game counts for the common unlocks.
				Assert.Equal("true", (string)UnlockTests.SavedStatus("MonsterUnlocks.xml", "Boss").Element("IsUnlocked"));
				Assert.Equal("true", (string)UnlockTests.SavedStatus("CommonUnlocks.xml", "HardMode").Element("IsUnlocked"));
				Assert.Equal("1", (string)UnlockTests.SavedStatus("CommonUnlocks.xml", "TreasuryMode").Element("ProgressCounter").Element("Value"));
			}
		}

		[Fact]
		public void SheathingTheSwordOnTheTileIsTheRightChoiceTheRunsStatsShow ()
		{
			using (GameSession session = new GameSession())
			{
				DungeonPlayScreen dungeon = EnterTheBossLevel(session);
				SlayTheBuzzard(session, dungeon);

				// From (9, 4) down to the tile at (9, 10).
				session.Walk(Keys.Down, 6);
				Assert.Equal(new Point(9, 10), dungeon.Player.Creature.Point.Point);
				Assert.True(dungeon.IsInCutScene);
				Assert.True(dungeon.Player.RightChoice);

				session.Press(Keys.Escape);
				SkipTheCredits(session);
				// Exit to Inn has the focus; Stats is two entries above it.
				session.Press(Keys.Up);
				session.Press(Keys.Up);
				session.Press(Keys.Enter);

				StatsMenuScreen stats = Assert.IsType<StatsMenuScreen>(session.Screen);
				Assert.True(stats.Statistics.WasAlive);
				Assert.True(stats.Statistics.RightChoice);
				Assert.Equal(1, stats.Statistics.Kills);
			}
		}

		[Fact]
		public void ImmortalizingADeadHeroWritesTheRunToTheHallOfFameUnderTheTypedName ()
		{
			File.Delete(GameSession.DataFile(HallOfFame.FileName));
			using (GameSession session = new GameSession())
			{
				DungeonPlayScreen dungeon = EnterTheBossLevel(session);
				// The buzzard strikes first and fells the hero; the death menu opens 5 s later.
				for (int i = 0; i < 30 && dungeon.Player.Creature.Health.IsAlive; i++)
					session.Press(Keys.Up, GameSession.StepFrames);
				session.FramesUntil(400, () => session.Screen is DeathMenuScreen);
				DeathMenuScreen death = Assert.IsType<DeathMenuScreen>(session.Screen);

				// Retry, Stats, Immortalize; in the hall of fame Back has the focus, below the five
				// slots, so four steps up reach the second slot.
				session.Press(Keys.Down);
				session.Press(Keys.Down);
				session.Press(Keys.Enter);
				Assert.IsType<HallOfFameMenuScreen>(session.Screen);
				for (int i = 0; i < 4; i++)
					session.Press(Keys.Up);
				session.Press(Keys.Enter);
				Assert.IsType<ImmortalizeMenuScreen>(session.Screen);
				foreach (Keys key in new[] { Keys.H, Keys.E, Keys.R, Keys.O, Keys.Back, Keys.O })
					session.Press(key);
				session.Press(Keys.Enter);

				Assert.Same(death, session.Screen);
				string hallOfFame = File.ReadAllText(GameSession.DataFile(HallOfFame.FileName));
				Assert.Contains("<Name>hero</Name>", hallOfFame);
				Assert.Contains("<Index>1</Index>", hallOfFame);
			}
		}
	}
}
