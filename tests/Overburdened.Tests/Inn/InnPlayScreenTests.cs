using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Overburdened.Components;
using Overburdened.Screens;
using SolvaRel.Services;
using Xunit;

namespace Overburdened.Tests.Inn
{
	public class InnPlayScreenTests
	{
		/// <summary>Frames for one step of the hero (0.2 s) with some to spare.</summary>
		private const int StepFrames = 16;

		/// <summary>Skips the title with a key and waits for its 1 s fade to end.</summary>
		private static InnPlayScreen EnterTheInn (GameSession session)
		{
			session.Press(Keys.Space, 80);
			return session.Game.ScreenManager.CurrentValue as InnPlayScreen;
		}

		private static void Step (GameSession session, Keys direction)
		{
			session.Press(direction, StepFrames);
		}

		[Fact]
		public void TheTitleGivesWayToTheInnWhereTheHeroWalks ()
		{
			using (GameSession session = new GameSession())
			{
				Assert.IsType<TitleMenuScreen>(session.Game.ScreenManager.CurrentValue);

				InnPlayScreen inn = EnterTheInn(session);

				Assert.NotNull(inn);
				Point start = inn.Player.Movement.Point;
				Step(session, Keys.Left);
				Assert.Equal(start + new Point(-1, 0), inn.Player.Movement.Point);
			}
		}

		[Fact]
		public void TheTrapDoorOpensTheStartMenuWhereNormalEntersTheDungeonInNormalMode ()
		{
			using (GameSession session = new GameSession())
			{
				EnterTheInn(session);

				for (int i = 0; i < 3; i++)
					Step(session, Keys.Up);
				Assert.IsType<StartMenuScreen>(session.Game.ScreenManager.CurrentValue);

				session.Press(Keys.Enter);

				DungeonPlayScreen dungeon = Assert.IsType<DungeonPlayScreen>(session.Game.ScreenManager.CurrentValue);
				Assert.Same(DungeonMode.Normal, dungeon.Mode);
				Assert.False(dungeon.Mode.IsTreasury);
			}
		}

		[Fact]
		public void TheStatueTogglesNightmareOnceHardModeIsUnlocked ()
		{
			string unlocksFile = GameSession.DataFile("CommonUnlocks.xml");
			try
			{
				// A first start unlocks HardMode, which the game writes to its unlock file.
				using (GameSession session = new GameSession())
				{
					EnterTheInn(session);
					AchievementSystem unlocks = OverburdenedGame.CommonUnlocks;
					Achievement hardMode = unlocks.First(a => a.Descriptor.ExternalReference == "HardMode");
					for (int i = 0; i < 100 && !hardMode.Status.IsUnlocked; i++)
						unlocks.FireEvent(hardMode.Descriptor.EventNames[0]);
					Assert.True(hardMode.Status.IsUnlocked);
				}

				// The next start reads it: bumping the statue from (11, 9) toggles nightmare.
				using (GameSession session = new GameSession())
				{
					InnPlayScreen inn = EnterTheInn(session);
					Step(session, Keys.Right);
					Step(session, Keys.Right);
					Assert.Equal(DungeonMode.Normal, inn.Statue.Mode);

					Step(session, Keys.Right);

					Assert.Equal(DungeonMode.Nightmare, inn.Statue.Mode);
					Assert.Equal(new Point(11, 9), inn.Player.Movement.Point);
				}
			}
			finally
			{
				File.Delete(unlocksFile);
			}
		}
	}
}
