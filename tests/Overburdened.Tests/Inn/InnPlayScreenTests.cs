/*
 * Tests that drive a GameSession through the title, the inn, its trap door and its statue, and
 * check the hero's tile and the screen on top after simulated key presses. The statue test spans
 * two sessions so that the unlock recorded in the first is read at the second start.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Overburdened.Components;
using Overburdened.Screens;
using Xunit;

namespace Overburdened.Tests.Inn
{
	public class InnPlayScreenTests
	{
		[Fact]
		public void TheTitleGivesWayToTheInnWhereTheHeroWalks ()
		{
			using (GameSession session = new GameSession())
			{
				Assert.IsType<TitleMenuScreen>(session.Screen);

				InnPlayScreen inn = session.EnterTheInn();

				Point start = inn.Player.Movement.Point;
				// Walk presses once and waits StepFrames, so the hero ends exactly one tile to the
				// left.
				session.Walk(Keys.Left);
				Assert.Equal(start + new Point(-1, 0), inn.Player.Movement.Point);
			}
		}

		[Fact]
		public void TheTrapDoorOpensTheStartMenuWhereNormalEntersTheDungeonInNormalMode ()
		{
			using (GameSession session = new GameSession())
			{
				session.EnterTheInn();

				session.Walk(Keys.Up, 3);
				Assert.IsType<StartMenuScreen>(session.Screen);

				// Only the default two settle frames follow, unlike EnterTheDungeon's wait, so the
				// dungeon screen is already on top while the black screen still runs.
				session.Press(Keys.Enter);

				DungeonPlayScreen dungeon = Assert.IsType<DungeonPlayScreen>(session.Screen);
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
					session.EnterTheInn();
					GameSession.Unlock("HardMode");
				}

				// The next start reads it: bumping the statue from (11, 9) toggles nightmare.
				using (GameSession session = new GameSession())
				{
					InnPlayScreen inn = session.EnterTheInn();
					session.Walk(Keys.Right);
					session.Walk(Keys.Right);
					Assert.Equal(DungeonMode.Normal, inn.Statue.Mode);

					// The first two steps leave the mode at normal; only this third one, into the
					// statue, toggles it.
					session.Walk(Keys.Right);

					Assert.Equal(DungeonMode.Nightmare, inn.Statue.Mode);
					// The bump does not move the hero, which stays on the tile its second step
					// reached.
					Assert.Equal(new Point(11, 9), inn.Player.Movement.Point);
				}
			}
			finally
			{
				// Runs even when an assertion fails, so later tests do not start with HardMode
				// unlocked.
				File.Delete(unlocksFile);
			}
		}
	}
}
