/*
 * Drives a game session through the menus with key presses and checks each step by the screen's
 * type and by the texts on its book's second page. Find collects widgets of one kind from a tree,
 * and Texts reduces those to shown strings. Tests that change shared state, such as PATH, the hall
 * of fame's slots or the store client, undo it in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Overburdened.Components;
using Overburdened.Screens;
using Overburdened.Tests.Progress;
using Overburdened.Widgets;
using SolvaRel.Framework;
using SolvaRel.Services;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Xunit;

namespace Overburdened.Tests.Menus
{
	public class MenuTests
	{
		/// <summary>Main menu rows: Start, Options, Help, Story, Progress, Credits, Exit.</summary>
		private const int HelpRow = 2, ProgressRow = 4, CreditsRow = 5;

		/// <summary>Opens Progress from the main menu and one of its entries, counted up from Back.</summary>
		private static void OpenProgressEntry (GameSession session, int rowsAboveBack)
		{
			session.OpenMainMenu();
			// ProgressRow is 4: from Start, four Down steps pass Options, Help and Story to reach
			// Progress.
			session.Choose(Keys.Down, ProgressRow);
			Assert.IsType<ProgressMenuScreen>(session.Screen);
			// Progress opens with Back focused, so rowsAboveBack counts upward: 4 reaches Hall of
			// Fame, 3 Trophies, 2 Monster Log and 1 Item Log, as the tests below use.
			session.Choose(Keys.Up, rowsAboveBack);
		}

		/// <summary>The widgets of a kind under a widget, in drawing order.</summary>
		internal static List<T> Find<T> (Widget root)
		{
			List<T> found = new List<T>();
			root.Traverse((component, argument, depth) =>
			{
				if (component is T widget)
					found.Add(widget);
				return TraverseResult.Continue;
			});
			return found;
		}

		/// <summary>The texts shown under a widget.</summary>
		internal static List<string> Texts (Widget root)
		{
			// A TextWidget without a GraphicSprite is left out, so only texts that have a sprite
			// count as shown.
			return Find<TextWidget>(root).Where(text => text.GraphicSprite != null).Select(text => text.Text.ToString()).ToList();
		}

		private static List<string> PageB (GameSession session)
		{
			return Texts(((MenuScreen)session.Screen).BookWidget.PageB);
		}

		/// <summary>
		/// Presses a key and runs frames until the game starts exiting; a game that exits runs no
		/// further frame.
		/// </summary>
		private static bool PressUntilExit (GameSession session, Keys key)
		{
			bool exiting = false;
			// The handler is attached before the key is pressed, so an exit raised in the first
			// frame is still seen.
			session.Game.Exiting += (sender, args) => exiting = true;
			session.Frames(1, key);
			// At most ten more frames; the method answers false if Exiting was never raised.
			session.FramesUntil(10, () => exiting);
			return exiting;
		}

		[Fact]
		public void TheBackControlInTheInnOpensTheMainMenuWhoseEntriesShowTheirTooltipAndOpenTheirMenu ()
		{
			using (GameSession session = new GameSession())
			{
				session.OpenMainMenu();
				Assert.Contains("Go down into the dungeon.", PageB(session));

				session.Press(Keys.Down);
				Assert.Contains("Change controls, graphics, audio and language.", PageB(session));
				session.Press(Keys.Enter);
				Assert.IsType<OptionsMenuScreen>(session.Screen);

				// Each Escape goes back one level: Options to the main menu, then the main menu to
				// the inn.
				session.Press(Keys.Escape);
				Assert.IsType<MainMenuScreen>(session.Screen);
				session.Press(Keys.Escape);
				Assert.IsType<InnPlayScreen>(session.Screen);
			}
		}

		[Fact]
		public void HelpOpensItsDungeonAndPlayerPages ()
		{
			using (GameSession session = new GameSession())
			{
				session.OpenMainMenu();
				session.Choose(Keys.Down, HelpRow);
				Assert.IsType<HelpMenuScreen>(session.Screen);

				// Four Up steps from Help's focused row open the dungeon page; three more move to
				// the entry that mentions chests, matched without regard to case.
				session.Choose(Keys.Up, 4);
				Assert.IsType<HelpDungeonMenuScreen>(session.Screen);
				session.Press(Keys.Up);
				session.Press(Keys.Up);
				session.Press(Keys.Up);
				Assert.Contains(PageB(session), text => text.Contains("chest", StringComparison.OrdinalIgnoreCase));

				session.Press(Keys.Escape);
				session.Choose(Keys.Down, 1);
				Assert.IsType<HelpPlayerMenuScreen>(session.Screen);
				for (int i = 0; i < 4; i++)
					session.Press(Keys.Up);
				Assert.Contains("Artifacts come in four power levels:", PageB(session));
			}
		}

		/// <summary>
		/// The links go to the system's URL handler; a stand-in xdg-open put first on the PATH
		/// records the address instead of opening a browser.
		/// </summary>
		[Fact]
		public void CreditsOpenTheirLinksThroughTheSystemUrlHandler ()
		{
			string folder = Path.Combine(Path.GetTempPath(), "OverburdenedUrlHandler");
			string opened = Path.Combine(folder, "opened.txt");
			Directory.CreateDirectory(folder);
			File.Delete(opened);
			string handler = Path.Combine(folder, "xdg-open");
			// The script writes its first argument to opened.txt; that file was deleted above, so
			// only this run's call can create it.
			File.WriteAllText(handler, "#!/bin/sh\necho \"$1\" > \"" + opened + "\"\n");
			File.SetUnixFileMode(handler, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
			string path = Environment.GetEnvironmentVariable("PATH");
			// The folder goes first on PATH so this xdg-open is found before any other; the old
			// value is put back in finally.
			Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
			try
			{
				using (GameSession session = new GameSession())
				{
					session.OpenMainMenu();
					session.Choose(Keys.Down, CreditsRow);
					Assert.IsType<CreditsMenuScreen>(session.Screen);
					Assert.Contains("The Overburdened Team", PageB(session));

					session.Choose(Keys.Up, 4);

					// The script runs outside the game's frame loop, so up to 100 frames are
					// allowed for the file to appear.
					session.FramesUntil(100, () => File.Exists(opened));
					Assert.Equal("https://www.youtube.com/channel/example-channel", File.ReadAllText(opened).Trim());
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}
		}

		[Fact]
		public void TheHallOfFameListsTheStoredRunsAndOpensTheirStats ()
		{
			using (GameSession session = new GameSession())
			{
				PlayerStatistics run = new PlayerStatistics { Name = "Tester", Gold = 42 };
				// Array.Clear empties every slot of the shared array; finally resets only slot 0,
				// so the other slots stay empty for later tests.
				Array.Clear(HallOfFame.Instance.Statistics);
				HallOfFame.Instance.Statistics[0] = run;
				try
				{
					OpenProgressEntry(session, 4);
					HallOfFameMenuScreen hallOfFame = Assert.IsType<HallOfFameMenuScreen>(session.Screen);
					List<string> entries = Texts(hallOfFame.BookWidget.PageA);
					Assert.Contains("Tester", entries);
					Assert.Equal(4, entries.Count(text => text == "- empty -"));

					// Five Up steps from Back reach the first slot, where the run was put.
					session.Choose(Keys.Up, 5);

					StatsMenuScreen stats = Assert.IsType<StatsMenuScreen>(session.Screen);
					Assert.Same(run, stats.Statistics);
				}
				finally
				{
					HallOfFame.Instance.Statistics[0] = null;
				}
			}
		}

		[Fact]
		public void TrophiesAreEmptyWithoutTheStore ()
		{
			using (GameSession session = new GameSession())
			{
				OpenProgressEntry(session, 3);

				TrophiesMenuScreen trophies = Assert.IsType<TrophiesMenuScreen>(session.Screen);
				Assert.Empty(Find<TrophyWidget>(trophies.BookWidget.PageA));
			}
		}

		[Fact]
		public void TrophiesFromTheStoreShowTheirNameAndDescription ()
		{
			try
			{
				using (GameSession session = UnlockTests.StartWithTheStoreClient())
				{
					OpenProgressEntry(session, 3);

					Assert.IsType<TrophiesMenuScreen>(session.Screen);
					Assert.Contains("Into the Dark", PageB(session));
					session.Press(Keys.Right);
					Assert.Contains("Into the Nightmare", PageB(session));
				}
			}
			finally
			{
				// Runs even when starting the session fails, so the client does not outlive the
				// test.
				UnlockTests.StopTheStoreClient();
			}
		}

		[Fact]
		public void TheMonsterLogDescribesAnUnlockedMonster ()
		{
			using (GameSession session = new GameSession())
			{
				Achievement first = OverburdenedGame.MonsterUnlocks.First();
				// Sends the first event up to 100 times, stopping as soon as the status reads
				// unlocked, for achievements that need more than one event.
				for (int i = 0; i < 100 && !first.Status.IsUnlocked; i++)
					OverburdenedGame.TryUnlockMonster(first.Descriptor.EventNames[0]);

				OpenProgressEntry(session, 2);

				Assert.IsType<MonsterLogMenuScreen>(session.Screen);
				// The expected name goes from the achievement's reference to the monster
				// descriptor's NameKey, then through the fallback string table.
				string name = FallbackStringTable.Load(session.Game.AssetRepository, "Monsters.resx")
					.GetString(OverburdenedGame.MonsterDatabase.IndexingByName[first.Descriptor.ExternalReference].NameKey);
				Assert.Contains(name, PageB(session));
			}
		}

		[Fact]
		public void TheItemLogDescribesAnUnlockedArtifact ()
		{
			using (GameSession session = new GameSession())
			{
				Achievement first = OverburdenedGame.ItemUnlocks.First();
				for (int i = 0; i < 100 && !first.Status.IsUnlocked; i++)
					OverburdenedGame.TryUnlockItem(first.Descriptor.EventNames[0]);

				OpenProgressEntry(session, 1);

				Assert.IsType<ItemLogMenuScreen>(session.Screen);
				string description = FallbackStringTable.Load(session.Game.AssetRepository, "Items.resx")
					.GetString(OverburdenedGame.ItemDatabase.IndexingByName[first.Descriptor.ExternalReference].LongDescription);
				Assert.Contains(description, PageB(session));
			}
		}

		[Fact]
		public void TheInnExitAsksBeforeQuitting ()
		{
			using (GameSession session = new GameSession())
			{
				session.EnterTheInn();
				session.Walk(Keys.Down);
				// From the start, one step down and seven left reach the exit tile, which opens
				// the prompt.
				session.Walk(Keys.Left, 7);
				Assert.IsType<ExitMenuScreen>(session.Screen);
				Assert.Contains("Do you really want to leave?", PageB(session));

				// The second answer declines and returns to the inn.
				session.Choose(Keys.Down, 1);
				Assert.IsType<InnPlayScreen>(session.Screen);

				// Stepping off the tile and back on opens the prompt again.
				session.Walk(Keys.Right);
				session.Walk(Keys.Left);
				Assert.IsType<ExitMenuScreen>(session.Screen);
				Assert.True(PressUntilExit(session, Keys.Enter));
			}
		}

		[Fact]
		public void F10QuitsFromAnyScreen ()
		{
			using (GameSession session = new GameSession())
			{
				session.OpenMainMenu();
				Assert.True(PressUntilExit(session, Keys.F10));
			}
		}
	}
}
