using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Overburdened.Input;
using Overburdened.Screens;
using SolvaRel;
using SolvaRel.Graphics;
using SolvaRel.Input;
using Xunit;

namespace Overburdened.Tests.Menus
{
	public class OptionsTests
	{
		private static void Press (GameSession session, Keys key, int times)
		{
			for (int i = 0; i < times; i++)
				session.Press(key);
		}

		/// <summary>
		/// Inn, back control to the main menu, then its second entry, and the options row counted
		/// up from Back. Rows: Controls, Graphics, Audio, Language, Back; focus starts on Back.
		/// </summary>
		private static void OpenOptionsRow (GameSession session, int rowsAboveBack)
		{
			session.OpenMainMenu();
			session.Choose(Keys.Down, 1);
			Assert.IsType<OptionsMenuScreen>(session.Screen);
			session.Choose(Keys.Up, rowsAboveBack);
		}

		/// <summary>The texts the current screen shows.</summary>
		private static List<string> Texts (GameSession session)
		{
			return MenuTests.Texts(session.Screen.RootWidget);
		}

		/// <summary>The value Settings.xml holds under the given elements.</summary>
		private static string SavedSetting (params string[] path)
		{
			XElement element = XDocument.Load(GameSession.DataFile(Settings.FileName)).Root.Element("Settings");
			foreach (string name in path)
				element = element.Element(name);
			return element.Value;
		}

		[Fact]
		public void TheBookShelfOpensOptionsWhereTheLanguageChosenIsSavedAndUsedFromTheNextStart ()
		{
			string german = Path.Combine(AppContext.BaseDirectory, "Assets", "Strings", "de");
			Directory.CreateDirectory(german);
			File.WriteAllText(Path.Combine(german, "MenuLabels.resx"),
				"<root><data name=\"Options\"><value>Optionen</value></data></root>");
			Settings settings = Settings.Instance.Value;
			try
			{
				using (GameSession session = new GameSession())
				{
					session.EnterTheInn();
					// From the start (9, 9) round the old guy to the first book shelf at (4, 1).
					session.Walk(Keys.Left, 4);
					session.Walk(Keys.Up, 7);
					session.Walk(Keys.Left);
					session.Walk(Keys.Up);
					Assert.IsType<OptionsMenuScreen>(session.Screen);

					// The language row; its entries are the system's, then the folders in the order the
					// file system gives them.
					session.Press(Keys.Up);
					for (int i = 0; i < 2 && settings.CustomCultureInfoCode != "de"; i++)
						session.Press(Keys.Right);
					Assert.Contains(Texts(session), text => text.EndsWith("(de)"));
					session.Press(Keys.Escape);

					Assert.Equal("de", SavedSetting("CustomCultureInfoCode"));
				}

				// The next start reads the file again and shows the menus in German.
				Settings.Instance.Load();
				using (GameSession session = new GameSession())
				{
					session.EnterTheInn();
					session.Press(Keys.Escape);
					Assert.Contains("Optionen", Texts(session));
				}
			}
			finally
			{
				Directory.Delete(german, true);
				File.Delete(GameSession.DataFile(Settings.FileName));
				Settings.Instance.Value.CustomCultureSet = false;
				Settings.Instance.Value.CustomCultureInfoCode = null;
			}
		}

		/// <summary>
		/// Starts the game with the language settings and system culture given and answers the
		/// culture the start chose.
		/// </summary>
		private static string StartWithCulture (bool customCultureSet, string customCultureInfoCode, string systemCulture)
		{
			Settings settings = Settings.Instance.Value;
			settings.CustomCultureSet = customCultureSet;
			settings.CustomCultureInfoCode = customCultureInfoCode;
			CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo(systemCulture);
			using (GameSession session = new GameSession())
			{
				return settings.CultureInfoCode;
			}
		}

		[Fact]
		public void TheStartChoosesTheSavedLanguageThenTheSystemCulturesChainThenEnglish ()
		{
			string german = Path.Combine(AppContext.BaseDirectory, "Assets", "Strings", "de");
			Directory.CreateDirectory(german);
			CultureInfo systemCulture = CultureInfo.CurrentCulture;
			try
			{
				Assert.Equal("de", StartWithCulture(true, "de", "fr-FR"));
				Assert.Equal("de", StartWithCulture(true, "it", "de-AT"));
				Assert.Equal("en", StartWithCulture(false, null, "fr-FR"));
			}
			finally
			{
				Directory.Delete(german, true);
				CultureInfo.CurrentCulture = systemCulture;
				Settings.Instance.Value.CustomCultureSet = false;
				Settings.Instance.Value.CustomCultureInfoCode = null;
			}
		}

		/// <summary>Puts the display settings back to a first start's for the tests after.</summary>
		private static void RestoreDisplaySettings ()
		{
			Settings settings = Settings.Instance.Value;
			settings.WindowMode = WindowMode.Borderless;
			settings.ScaleMode = ViewportScaleMode.Letterbox;
			settings.WindowSize = Settings.DefaultWindowSize;
			settings.ScreenShake = true;
			File.Delete(GameSession.DataFile(Settings.FileName));
		}

		private static Point WindowSize (GameSession session)
		{
			return new Point(session.Game.GraphicsDeviceManager.PreferredBackBufferWidth,
				session.Game.GraphicsDeviceManager.PreferredBackBufferHeight);
		}

		[Fact]
		public void GraphicsChangesTheScalingTheScreenModeTheWindowSizeAndTheShake ()
		{
			// Each game follows the scale mode of the one settings object; the games of the tests
			// before have ended, as they would have with their process.
			typeof(Settings).GetField("ScaleModeChanged", BindingFlags.NonPublic | BindingFlags.Instance)
				.SetValue(Settings.Instance.Value, null);
			using (GameSession session = new GameSession())
			{
				try
				{
					OpenOptionsRow(session, 3);
					Assert.IsType<GraphicsMenuScreen>(session.Screen);
					// Rows: screen mode, scale mode, window size, screen shake, back. The first start
					// is borderless full screen on the 1280x720 display, letterboxed.
					Vector2 letterbox = session.Game.OffScreenTargetSprite.Instance.Scale.Value;

					Press(session, Keys.Up, 3);
					session.Press(Keys.Right);
					Assert.Equal(new Vector2(2), session.Game.OffScreenTargetSprite.Instance.Scale.Value);
					Assert.NotEqual(new Vector2(2), letterbox);

					session.Press(Keys.Up);
					session.Press(Keys.Right);
					Assert.False(session.Game.GraphicsDeviceManager.IsFullScreen);
					Assert.Equal(new Point(960, 540), WindowSize(session));
					Assert.Equal("Windowed", SavedSetting("WindowMode"));

					Press(session, Keys.Down, 2);
					session.Press(Keys.Left);
					Assert.Equal(new Point(480, 270), WindowSize(session));

					session.Press(Keys.Down);
					session.Press(Keys.Enter);
					session.Press(Keys.Escape);

					Assert.Equal("Pixelperfect", SavedSetting("ScaleMode"));
					Assert.Equal("1", SavedSetting("WindowSize"));
					Assert.Equal("false", SavedSetting("ScreenShake"));
				}
				finally
				{
					// The scale mode reaches the running game, so it is put back before it ends.
					RestoreDisplaySettings();
				}
			}
		}

		[Fact]
		public void AltEnterTogglesFullScreenInTheInn ()
		{
			try
			{
				using (GameSession session = new GameSession())
				{
					session.EnterTheInn();
					Assert.True(session.Game.GraphicsDeviceManager.IsFullScreen);

					session.Frames(1, Keys.LeftAlt, Keys.Enter);
					session.Frames(2);

					Assert.False(session.Game.GraphicsDeviceManager.IsFullScreen);
					Assert.Equal("Windowed", SavedSetting("WindowMode"));

					session.Frames(1, Keys.RightAlt, Keys.Enter);
					session.Frames(2);

					Assert.True(session.Game.GraphicsDeviceManager.IsFullScreen);
					Assert.Equal("Fullscreen", SavedSetting("WindowMode"));
				}
			}
			finally
			{
				RestoreDisplaySettings();
			}
		}

		[Fact]
		public void AudioSetsTheVolumesOfTheAudioCategories ()
		{
			Settings settings = Settings.Instance.Value;
			try
			{
				using (GameSession session = new GameSession())
				{
					OpenOptionsRow(session, 2);
					Assert.IsType<AudioMenuScreen>(session.Screen);

					// Rows: master, sound, ambiance, music, back. Music starts full, master at 5.
					session.Press(Keys.Up);
					session.Press(Keys.Left);
					session.Press(Keys.Enter);
					Assert.Equal(0.9f, OverburdenedGame.CategoryMusic.Volume, 3);
					Assert.True(OverburdenedGame.CategoryMusic.Muted);

					Press(session, Keys.Up, 3);
					session.Press(Keys.Right);
					Assert.Equal(0.6f, OverburdenedGame.CategorySound.Parent.Volume, 3);
					session.Press(Keys.Escape);

					Assert.Equal("9", SavedSetting("Music", "Volume"));
					Assert.Equal("true", SavedSetting("Music", "Muted"));
					Assert.Equal("6", SavedSetting("Master", "Volume"));
				}
			}
			finally
			{
				settings.Music.Volume = Settings.VolumeSteps - 1;
				settings.Music.Muted = false;
				settings.Master.Volume = Settings.VolumeSteps / 2;
				File.Delete(GameSession.DataFile(Settings.FileName));
			}
		}

		/// <summary>Presses a button on a connected game pad and lets the game settle.</summary>
		private static void PressButton (GameSession session, Buttons button, int settleFrames)
		{
			for (int i = 0; i < 2; i++)
			{
				InputDeviceEvent pad = new InputDeviceEvent();
				pad.DefaultDeviceEvents.StateEvents.Add(new InputStateEvent((int)GamePadDeviceState.Connectivity, 1));
				if (i == 0)
					pad.DefaultDeviceEvents.ButtonEvents.Add(new InputButtonEvent((int)button));
				session.Game.InputSystem.GamePadDevice.Simulate(pad);
				session.Frames(1);
			}
			session.Frames(settleFrames);
		}

		/// <summary>Options, Controls; rows: reset, inventory, up, down, left, right, back.</summary>
		private static void OpenControls (GameSession session)
		{
			OpenOptionsRow(session, 4);
			Assert.IsType<ControlsMenuScreen>(session.Screen);
		}

		[Fact]
		public void ControlsRebindTheHerosMovesToAKeyAndAPadButton ()
		{
			try
			{
				using (GameSession session = new GameSession())
				{
					OpenControls(session);
					Press(session, Keys.Up, 4);
					session.Press(Keys.Enter);
					session.Press(Keys.W);
					Press(session, Keys.Down, 2);
					session.Press(Keys.Enter);
					PressButton(session, Buttons.X, 2);
					Press(session, Keys.Escape, 3);
					InnPlayScreen inn = Assert.IsType<InnPlayScreen>(session.Screen);

					string file = File.ReadAllText(GameSession.DataFile(InputControllerComponent.CustomControlsFileName));
					Assert.Contains("\"W\"", file);
					Assert.Contains("\"X\"", file);
					Point start = inn.Player.Movement.Point;
					session.Press(Keys.Up, GameSession.StepFrames);
					Assert.Equal(start, inn.Player.Movement.Point);
					session.Press(Keys.W, GameSession.StepFrames);
					PressButton(session, Buttons.X, GameSession.StepFrames);
					Assert.Equal(start + new Point(-1, -1), inn.Player.Movement.Point);
				}
			}
			finally
			{
				InputControllerComponent.ControlsCustom.Value.Controls.Clear();
				File.Delete(GameSession.DataFile(InputControllerComponent.CustomControlsFileName));
			}
		}

		[Fact]
		public void ControlsRefuseReservedAndTakenKeysAndResetBringsBackTheDefaults ()
		{
			try
			{
				using (GameSession session = new GameSession())
				{
					OpenControls(session);
					Press(session, Keys.Up, 4);
					session.Press(Keys.Enter);
					session.Press(Keys.LeftAlt);
					session.Press(Keys.Down);
					Assert.Contains("Press the key or button to use.", Texts(session));

					session.Press(Keys.W);
					Assert.Contains("Your own control:", Texts(session));
					Press(session, Keys.Up, 2);
					session.Press(Keys.Enter);
					Press(session, Keys.Down, 2);
					Assert.Contains("Default controls:", Texts(session));
					session.Press(Keys.Escape);

					Assert.DoesNotContain("\"W\"", File.ReadAllText(GameSession.DataFile(InputControllerComponent.CustomControlsFileName)));
				}
			}
			finally
			{
				InputControllerComponent.ControlsCustom.Value.Controls.Clear();
				File.Delete(GameSession.DataFile(InputControllerComponent.CustomControlsFileName));
			}
		}
	}
}
