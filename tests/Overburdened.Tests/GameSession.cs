using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Overburdened.Components;
using Overburdened.Components.Items.Skills;
using Overburdened.Input;
using Overburdened.Screens;
using SolvaRel.Input;
using SolvaRel.Services;
using SolvaRel.Sound;
using SolvaRel.Widgets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Overburdened.Tests
{
	/// <summary>
	/// Starts the game behind the store check, creating OverburdenedGame as Program.Main does after
	/// it, and steps it frame by frame with input simulated through the engine's devices.
	/// </summary>
	public sealed class GameSession : IDisposable
	{
		/// <summary>The files the game keeps; the first path it tries is beside the program.</summary>
		public static readonly string[] DataFiles = { Settings.FileName, HallOfFame.FileName,
			InputControllerComponent.CustomControlsFileName, "ItemUnlocks.xml", "MonsterUnlocks.xml",
			"CommonUnlocks.xml" };

		/// <summary>Frames for one step of the hero (0.2 s) with some to spare.</summary>
		public const int StepFrames = 16;
		/// <summary>The black screen on entering the dungeon from the inn: 0.5 s in, 2.5 s black, 1 s out.</summary>
		public const int EntryFrames = 250;

		public readonly OverburdenedGame Game;

		static GameSession ()
		{
			// The game reads Assets/ relative to the working directory; each test run starts as a
			// first start.
			Directory.SetCurrentDirectory(AppContext.BaseDirectory);
			foreach (string file in DataFiles)
			{
				File.Delete(DataFile(file));
			}
		}

		public GameSession ()
		{
			ResetSound();
			Game = new OverburdenedGame();
			try
			{
				Game.RunOneFrame();
			}
			catch
			{
				try
				{
					Dispose();
				}
				catch
				{
					// A game that failed to start may not dispose cleanly; the start's error counts.
				}
				throw;
			}
			// The devices are driven by the test from here on, as during a replay.
			Game.GameLoopTasks.Remove(Game.InputSystem);
			Game.InactiveSleepTime = TimeSpan.Zero;
			// A frame runs one fixed step, however long a busy machine kept it waiting: a lagging
			// machine never catches up with a second update that would read a simulated key twice
			// as pressed.
			Game.MaxElapsedTime = Game.TargetElapsedTime;
		}

		public static string DataFile (string name)
		{
			return Path.Combine(AppContext.BaseDirectory, name);
		}

		/// <summary>The Data/ folder beside the calling test's source file.</summary>
		public static string DataFolder ([CallerFilePath] string file = "")
		{
			return Path.Combine(Path.GetDirectoryName(file), "Data");
		}

		/// <summary>The screen on top of the screen manager's stack.</summary>
		public Screen Screen => Game.ScreenManager.CurrentValue;

		/// <summary>Runs frames with the given keys held.</summary>
		public void Frames (int count, params Keys[] held)
		{
			for (int i = 0; i < count; i++)
			{
				InputDeviceEvent keys = new InputDeviceEvent();
				keys.DefaultDeviceEvents.ButtonEvents.AddRange(held.Select(k => new InputButtonEvent((int)k)));
				Game.InputSystem.KeyboardDevice.Simulate(keys);
				Game.RunOneFrame();
			}
		}

		/// <summary>Presses and releases a key, then lets the game settle.</summary>
		public void Press (Keys key, int settleFrames = 2)
		{
			Frames(1, key);
			Frames(settleFrames);
		}

		/// <summary>Runs frames until the condition holds, for at most the given count.</summary>
		public void FramesUntil (int count, Func<bool> condition)
		{
			for (int i = 0; i < count && !condition(); i++)
				Frames(1);
		}

		/// <summary>Moves the hero the given number of steps, each pressed and given time to end.</summary>
		public void Walk (Keys direction, int steps = 1)
		{
			for (int i = 0; i < steps; i++)
				Press(direction, StepFrames);
		}

		/// <summary>Moves the focus by the given key presses and selects the entry.</summary>
		public void Choose (Keys direction, int steps)
		{
			for (int i = 0; i < steps; i++)
				Press(direction);
			Press(Keys.Enter);
		}

		/// <summary>Skips the title with a key and waits for its 1 s fade to end.</summary>
		public InnPlayScreen EnterTheInn ()
		{
			Press(Keys.Space, 80);
			return Assert.IsType<InnPlayScreen>(Screen);
		}

		/// <summary>Skips the title and opens the main menu with the back control.</summary>
		public void OpenMainMenu ()
		{
			EnterTheInn();
			Press(Keys.Escape);
			Assert.IsType<MainMenuScreen>(Screen);
		}

		/// <summary>
		/// Walks from the inn's start onto the trap door and enters the dungeon in normal mode, or
		/// in nightmare mode, the start menu's second entry; waits for the black screen to end.
		/// </summary>
		public DungeonPlayScreen EnterTheDungeon (bool nightmare = false)
		{
			EnterTheInn();
			Walk(Keys.Up, 3);
			if (nightmare)
				Press(Keys.Down);
			Press(Keys.Enter, EntryFrames);
			return Assert.IsType<DungeonPlayScreen>(Screen);
		}

		/// <summary>Fires the event of a common unlock until it is unlocked, as finished runs do.</summary>
		public static void Unlock (string externalReference)
		{
			AchievementSystem unlocks = OverburdenedGame.CommonUnlocks;
			Achievement unlock = unlocks.First(a => a.Descriptor.ExternalReference == externalReference);
			for (int i = 0; i < 100 && !unlock.Status.IsUnlocked; i++)
				unlocks.FireEvent(unlock.Descriptor.EventNames[0]);
			Assert.True(unlock.Status.IsUnlocked);
		}

		/// <summary>
		/// Disposing a MonoGame game closes OpenAL for good but leaves it marked initialized, so the
		/// sound system is set up afresh after any game that ran before in this process.
		/// </summary>
		public static void ResetSound ()
		{
			FieldInfo state = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
			state.SetValue(null, Enum.ToObject(state.FieldType, 0));
			SoundEffect.Initialize();
		}

		/// <summary>Ends the game as Program.Main does, then clears what the engine keeps in statics.</summary>
		public void Dispose ()
		{
			try
			{
				Game.Dispose();
			}
			finally
			{
				SteamService.Instance.Shutdown();
				// The game's audio categories hang off the engine's static root, so the next game
				// finds it as in a new process.
				AudioSystem.RootCategory.SubCategories.Clear();
				// The two skills count their holders in statics, which a new process starts at zero.
				foreach (Type skill in new[] { typeof(MonsterHealthBarItemEventSkill), typeof(PhaseThroughWallsItemEventSkill) })
					skill.GetField("counter", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
			}
		}
	}
}
