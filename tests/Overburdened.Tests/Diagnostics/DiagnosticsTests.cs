/*
 * Tests the game's diagnostic tools through GameSession. One test records real key presses into
 * the dungeon, saves the recording to both an XML and a binary file, replays each file in a fresh
 * session and checks that the hero ends on the same point; it also checks that a binary replay
 * holding a foreign event type is refused. Other tests check that RunReplay, driven by
 * FrameRunner, returns a failing property check, that the profiler toggles and draws with a font,
 * and that the diagnostic dungeon starts the hero at a fixed point.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Overburdened.Screens;
using SolvaRel.Diagnostics;
using SolvaRel.Diagnostics.Events;
using Xunit;

namespace Overburdened.Tests.Diagnostics
{
	public class DiagnosticsTests
	{
		/// <summary>Runs the game a fixed number of frames, as a host without a window would.</summary>
		private sealed class FrameRunner : SolvaRel.Game.GameRunner
		{
			/// <summary>
			/// Runs exactly 60 frames through RunOneFrame and always returns null, so any exception
			/// RunReplay returns comes from the replay's own checks.
			/// </summary>
			public override Exception Run (SolvaRel.Game game)
			{
				for (int i = 0; i < 60; i++)
					game.RunOneFrame();
				return null;
			}

			/// <summary>
			/// Does nothing, because this runner has no window to switch.
			/// </summary>
			public override void ToggleFullscreen ()
			{
			}
		}

		/// <summary>An event of a type from outside the engine.</summary>
		[Serializable]
		internal sealed class NoteEvent : DiagnosticEvent
		{
			public override bool Replay (IReplaySystem replaySystem, int startFrame, int currentFrame)
			{
				return false;
			}
		}

		/// <summary>
		/// The cast throws InvalidCastException unless the current screen is a GamePlayScreen.
		/// </summary>
		private static Point Hero (GameSession session)
		{
			return ((GamePlayScreen)session.Screen).Player.Movement.Point;
		}

		[Fact]
		public void KeysRecordedIntoTheDungeonReplayFromXmlAndBinaryAsPlayed ()
		{
			string[] files = { GameSession.DataFile("Replay.xml"), GameSession.DataFile("Replay.bin") };
			// Holds the hero's point at the end of the recording; every replay must end on this
			// same point.
			Point played;
			using (GameSession session = new GameSession())
			{
				session.EnterTheInn();
				session.Game.StartRecording();
				session.Walk(Keys.Up, 3);
				// The dungeon is laid out from the random numbers; the hero starts where they say.
				session.Press(Keys.Enter, 120);
				session.Press(Keys.Right, GameSession.StepFrames);
				session.Press(Keys.Down, GameSession.StepFrames);
				played = Hero(session);
				// The same recording is saved in both formats before recording stops, so both
				// replays must give one result.
				foreach (string file in files)
					session.Game.SaveRecording(file);
				session.Game.StopRecording();

				// A binary replay holding an event of a type from outside the engine is refused, not built.
				EventStrip strip = new EventStrip();
				// The strip serializes without error; it is LoadReplay that refuses the foreign
				// NoteEvent with a SerializationException.
				strip.EventsToPlay.Add(new RelativeEvent(0, new NoteEvent()));
				string foreign = GameSession.DataFile("Foreign.bin");
				using (FileStream stream = File.Create(foreign))
					new BinaryFormatter().Serialize(stream, strip);
				Assert.Throws<SerializationException>(() => session.Game.LoadReplay(foreign));
			}

			foreach (string file in files)
			{
				using (GameSession session = new GameSession())
				{
					session.EnterTheInn();
					session.Game.LoadReplay(file);
					session.Game.StartReplaying();
					// The 400-frame cap stops a replay that never finishes from hanging the test.
					for (int i = 0; i < 400 && !session.Game.ReplaySystem.IsFinished; i++)
						session.Game.RunOneFrame();

					Assert.IsType<DungeonPlayScreen>(session.Screen);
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
				session.EnterTheInn();

				Exception failure = session.Game.RunReplay(file, new FrameRunner());

				DiagnosticException diagnostic = Assert.IsType<DiagnosticException>(failure);
				// The check event starts at frame 20, so the exception reports frame 20; by then
				// the replayed key has moved X from 9 to 8.
				Assert.Equal(20, diagnostic.FrameCounter);
				Assert.Contains("Expected 9, but the value of the \"ScreenManager.CurrentValue.Player.Movement.Point.X\" property is 8", diagnostic.Message);
			}
		}

		[Fact]
		public void TheProfilerDrawsOverTheGameWithItsFont ()
		{
			using (GameSession session = new GameSession())
			{
				session.EnterTheInn();

				// ToggleProfiling returns the new state: true when it turns profiling on, and
				// false when it turns it off below.
				Assert.True(session.Game.ToggleProfiling());
				// Five frames give the profiler frame times to record, so its entry list is not
				// empty.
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
				session.EnterTheInn();

				session.Game.ScreenManager.PushStateValue("DiagnosticPlay");
				session.Frames(120);

				Assert.IsType<DiagnosticPlayScreen>(session.Screen);
				// DiagnosticDungeon.tmx starts at (1, 3), placed inside the dungeon's border.
				Assert.Equal(new Point(3, 4), Hero(session));
				session.Press(Keys.Right, GameSession.StepFrames);
				// One step right adds one to X, moving the hero from (3, 4) to (4, 4).
				Assert.Equal(new Point(4, 4), Hero(session));
			}
		}
	}
}
