using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Overburdened.Screens;
using SolvaRel.Diagnostics;
using Xunit;

namespace Overburdened.Tests.Diagnostics
{
	public class DiagnosticsTests
	{
		/// <summary>Frames for one step of the hero (0.2 s) with some to spare.</summary>
		private const int StepFrames = 16;

		/// <summary>Runs the game a fixed number of frames, as a host without a window would.</summary>
		private sealed class FrameRunner : SolvaRel.Game.GameRunner
		{
			public override Exception Run (SolvaRel.Game game)
			{
				for (int i = 0; i < 60; i++)
					game.RunOneFrame();
				return null;
			}

			public override void ToggleFullscreen ()
			{
			}
		}

		private static InnPlayScreen EnterTheInn (GameSession session)
		{
			session.Press(Keys.Space, 80);
			return (InnPlayScreen)session.Game.ScreenManager.CurrentValue;
		}

		private static Point Hero (GameSession session)
		{
			return ((GamePlayScreen)session.Game.ScreenManager.CurrentValue).Player.Movement.Point;
		}

		[Fact]
		public void KeysRecordedIntoTheDungeonReplayFromXmlAndBinaryAsPlayed ()
		{
			string[] files = { GameSession.DataFile("Replay.xml"), GameSession.DataFile("Replay.bin") };
			Point played;
			using (GameSession session = new GameSession())
			{
				EnterTheInn(session);
				session.Game.StartRecording();
				for (int i = 0; i < 3; i++)
					session.Press(Keys.Up, StepFrames);
				// The dungeon is laid out from the random numbers; the hero starts where they say.
				session.Press(Keys.Enter, 120);
				session.Press(Keys.Right, StepFrames);
				session.Press(Keys.Down, StepFrames);
				played = Hero(session);
				foreach (string file in files)
					session.Game.SaveRecording(file);
				session.Game.StopRecording();
			}

			foreach (string file in files)
			{
				using (GameSession session = new GameSession())
				{
					EnterTheInn(session);
					session.Game.LoadReplay(file);
					session.Game.StartReplaying();
					for (int i = 0; i < 400 && !session.Game.ReplaySystem.IsFinished; i++)
						session.Game.RunOneFrame();

					Assert.IsType<DungeonPlayScreen>(session.Game.ScreenManager.CurrentValue);
					Assert.Equal(played, Hero(session));
				}
			}
		}

		[Fact]
		public void AFailingPropertyCheckDuringRunReplayIsReturned ()
		{
			// The hero stands at (9, 9) in the inn; the replayed Left moves him before the check.
			string file = GameSession.DataFile("Check.xml");
			File.WriteAllText(file,
				"<RelativeEvent startFrame=\"0\"><EventStrip>" +
				"<RelativeEvent startFrame=\"0\"><InputButtonDiagnosticEvent device=\"Keyboard\" buttonId=\"37\" /></RelativeEvent>" +
				"<RelativeEvent startFrame=\"20\"><CheckGameDiagnosticEvent><PropertyChecks>" +
				"<PropertyCheck name=\"ScreenManager.CurrentValue.Player.Movement.Point.X\" type=\"System.Int32\" value=\"9\" />" +
				"</PropertyChecks></CheckGameDiagnosticEvent></RelativeEvent>" +
				"</EventStrip></RelativeEvent>");
			using (GameSession session = new GameSession())
			{
				EnterTheInn(session);

				Exception failure = session.Game.RunReplay(file, new FrameRunner());

				DiagnosticException diagnostic = Assert.IsType<DiagnosticException>(failure);
				Assert.Equal(20, diagnostic.FrameCounter);
				Assert.Contains("Expected 9, but the value of the \"ScreenManager.CurrentValue.Player.Movement.Point.X\" property is 8", diagnostic.Message);
			}
		}

		[Fact]
		public void TheProfilerDrawsOverTheGameWithItsFont ()
		{
			using (GameSession session = new GameSession())
			{
				EnterTheInn(session);

				Assert.True(session.Game.ToggleProfiling());
				session.Frames(5);

				Assert.NotNull(session.Game.ProfilerTask.ProfilerRenderComponent.Appearance.Font);
				Assert.NotEmpty(session.Game.ProfilerTask.FrameTimeGroupDraw.Default.Entries);
				Assert.False(session.Game.ToggleProfiling());
			}
		}

		[Fact]
		public void TheDiagnosticDungeonStartsTheHeroAtItsFixedStart ()
		{
			using (GameSession session = new GameSession())
			{
				EnterTheInn(session);

				session.Game.ScreenManager.PushStateValue("DiagnosticPlay");
				session.Frames(120);

				Assert.IsType<DiagnosticPlayScreen>(session.Game.ScreenManager.CurrentValue);
				// DiagnosticDungeon.tmx starts at (1, 3), placed inside the dungeon's border.
				Assert.Equal(new Point(3, 4), Hero(session));
				session.Press(Keys.Right, StepFrames);
				Assert.Equal(new Point(4, 4), Hero(session));
			}
		}
	}
}
