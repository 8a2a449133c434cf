/*
 * Drives a three-screen stack through whole frames and through popping, logging each screen hook
 * so the tests can check which screens update, draw, take input, exit and are uncovered, and in
 * which order.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SolvaRel.Widgets;
using Xunit;

namespace Overburdened.Tests.Engine
{
	public class ScreenManagerTests
	{
		private class LoggingScreen : Screen
		{
			private readonly List<string> log;
			private readonly string name;

			/// <summary>
			/// One flag sets both UpdateUnderlaying and DrawUnderlaying; updateable, drawable and
			/// input stay on.
			/// </summary>
			public LoggingScreen (List<string> log, string name, bool underlaying)
				: base(true, true, underlaying, underlaying, true)
			{
				this.log = log;
				this.name = name;
			}

			/// <summary>
			/// Calls base first so Screen.Update can run HandleInput, which is why input is logged
			/// before update for the top screen.
			/// </summary>
			protected override void Update (GameTime gameTime) { base.Update(gameTime); log.Add(name + ".update"); }
			protected override void Draw (GameTime gameTime) { log.Add(name + ".draw"); }
			protected override bool HandleInput (GameTime gameTime) { log.Add(name + ".input"); return false; }
			protected override void OnEnter () { log.Add(name + ".enter"); }
			protected override void OnExit () { log.Add(name + ".exit"); }
			protected override void OnUncovered () { log.Add(name + ".uncovered"); }
		}

		private readonly List<string> log = new List<string>();
		private readonly ScreenManager manager = new ScreenManager();

		public ScreenManagerTests ()
		{
			// A game screen at the bottom, a menu over it that shows it, and a plain screen on top.
			manager.AddStateValue("Play", new LoggingScreen(log, "play", false));
			manager.AddStateValue("Menu", new LoggingScreen(log, "menu", true));
			manager.AddStateValue("Dialog", new LoggingScreen(log, "dialog", false));
		}

		private List<string> RunFrame ()
		{
			log.Clear();
			manager.Update(new GameTime());
			manager.Draw(new GameTime());
			return log;
		}

		[Fact]
		public void ScreensBeneathRunOnlyWhileTheOneAboveAsks ()
		{
			manager.PushStateValue("Play");
			manager.PushStateValue("Menu");
			Assert.DoesNotContain("play.exit", log);
			// Menu lets the screen below run, so Play is collected too and runs first; Play is not
			// on top, so it takes no input.
			Assert.Equal(new[] { "play.update", "menu.input", "menu.update", "play.draw", "menu.draw" }, RunFrame());

			manager.PushStateValue("Dialog");
			Assert.Equal(new[] { "dialog.input", "dialog.update", "dialog.draw" }, RunFrame());
		}

		[Fact]
		public void PopStateUntilExitsTheScreensAboveAndUncoversTheKeyedOne ()
		{
			manager.PushStateValue("Play");
			manager.PushStateValue("Menu");
			manager.PushStateValue("Dialog");
			log.Clear();

			manager.PopStateUntil("Play");

			// Each pop exits the top screen and resumes the one beneath, whose OnResume reports it
			// uncovered; the loop stops once Play's key is on top.
			Assert.Equal(new[] { "dialog.exit", "menu.uncovered", "menu.exit", "play.uncovered" }, log);
			Assert.Equal("Play", manager.KeyValue);
			Assert.Equal(1, manager.StackSize);
		}
	}
}
