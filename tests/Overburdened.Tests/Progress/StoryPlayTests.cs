/*
 * Reaches the old guy's story scene by two routes, walking up to him in the inn or picking the
 * main menu's fourth entry, and checks that Escape skips it back to the screen it was opened from.
 * AssertTheScenePlays is shared by both routes and returns the scene's screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Overburdened.Screens;
using Xunit;

namespace Overburdened.Tests.Progress
{
	public class StoryPlayTests
	{
		/// <summary>The scene shows the buzzard at (9, 5) on the scene map, with no hero in it.</summary>
		private static StoryPlayScreen AssertTheScenePlays (GameSession session)
		{
			StoryPlayScreen story = Assert.IsType<StoryPlayScreen>(session.Screen);
			// With no keys held for 75 frames the scene must still be the current screen, so it
			// does not end by itself within that time.
			session.Frames(75);
			Assert.Same(story, session.Screen);
			Assert.Equal(new Point(9, 5), story.Buzzard.Creature.Point.Point);
			Assert.Equal(new Point(-1, -1), story.Player.Movement.Point);
			return story;
		}

		[Fact]
		public void TheOldGuyTellsTheStoryAndTheHeroWalksOnOnceItIsSkipped ()
		{
			using (GameSession session = new GameSession())
			{
				InnPlayScreen inn = session.EnterTheInn();

				// From (9, 9) to the old guy at (4, 5).
				session.Walk(Keys.Left, 5);
				// The scene starts with this walk, as the check follows it with no further input.
				session.Walk(Keys.Up, 4);
				AssertTheScenePlays(session);

				session.Press(Keys.Escape);

				Assert.Same(inn, session.Screen);
				// A step right that moves the hero exactly one tile proves the inn takes input
				// again after the skip.
				Point standing = inn.Player.Movement.Point;
				session.Press(Keys.Right, GameSession.StepFrames);
				Assert.Equal(standing + new Point(1, 0), inn.Player.Movement.Point);
			}
		}

		[Fact]
		public void TheMainMenuStoryPlaysTheSceneAndSkippingReturnsToTheMenu ()
		{
			using (GameSession session = new GameSession())
			{
				session.EnterTheInn();
				// Escape in the inn opens the main menu.
				session.Press(Keys.Escape);
				MainMenuScreen menu = Assert.IsType<MainMenuScreen>(session.Screen);

				// Start, Options, Help, Story.
				for (int i = 0; i < 3; i++)
					session.Press(Keys.Down);
				session.Press(Keys.Enter);
				AssertTheScenePlays(session);

				session.Press(Keys.Escape);

				// The skip returns to the same menu instance, not a new one.
				Assert.Same(menu, session.Screen);
			}
		}
	}
}
