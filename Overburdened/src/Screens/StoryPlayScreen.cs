/*
 * Plays a scripted scene on a fixed timeline. Entering loads the speech strings and a mumbling
 * sound, swaps in a scene map with the player and stairs parked off the map, spawns the boss
 * monster at a set tile and disables player input. Six queued timers drive the scene from one
 * second to twenty, and the last one sets IsFinished so the next Update leaves the screen. Leaving
 * by the back input cancels all timers. OnExit restores input and tells the InnPlay screen the
 * scene ended, unless EnteredFromMainMenu is set.
 */
using System;
using Microsoft.Xna.Framework;
using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Diagnostics;
using SolvaRel.Input;
using SolvaRel.Sound;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using SolvaRel.World;

namespace Overburdened.Screens
{
	public partial class StoryPlayScreen : GamePlayScreen
	{
		private static readonly Point BuzzardLocation = new Point(9, 5);

		private Widgets.StoryNotificationWidget StoryWidget { get; set; }
		private int SpellCastCounter { get; set;}
		private FallbackStringTable SpeechStrings { get; set; }
		private Asset<SoundWave> SoundMumblingOldGuy { get; set; }

		private bool IsFinished { get; set; }
		public bool EnteredFromMainMenu { get; set; }

		protected override void OnEnter ()
		{
			base.OnEnter();
			IsFinished = false;
			// Make sure Settings are loaded
			Settings settings = Settings.Instance.Value;

			SpeechStrings = FallbackStringTable.Load(Assets, "Speech.resx");
			SoundMumblingOldGuy = Assets.Load<SoundWave>(AssetPaths.Sound.Mumbling2Wav);

			PrepareEntities();
			DisablePlayerInput(Player);
		}

		protected override Asset<TileSet> ProvideDungeonTileSet()
		{
			Asset<TileSet> tileSet = Assets.Load<TileSet>(AssetPaths.Graphics.TilesSceneXml);
			// When the tile set asset reloads, it is attached again to the dungeon's current map.
			tileSet.OnReload += delegate
				{
					Dungeon.TileMap.Value.TileSet = tileSet;
				};
			return tileSet;
		}

		protected override void GenerateDungeon()
		{
			Asset<TileSet> tileSet = Dungeon.TileMap.Value.TileSet;
			Asset<TileMap> tileMap = Assets.Load<TileMap>(AssetPaths.Entities.BuzzardTmx);
			tileMap.Value.TileSet = Dungeon.TileMap.Value.TileSet;
			// After the map asset reloads, the scene tile set is attached again to the dungeon's
			// map.
			tileMap.OnReload += delegate
			{
				Dungeon.TileMap.Value.TileSet = tileSet;
			};
			Dungeon.TileMap = tileMap;
			// (-1, -1) lies outside the map's tile coordinates, which keeps the stairs and the
			// player out of the scene.
			Dungeon.SetStairsPosition(new Point(-1, -1));
			Player.Movement.Point = new Point(-1, -1);
		}

		private void PrepareEntities ()
		{
			Buzzard = Dungeon.CreateMonster(BuzzardLocation, Dungeon.MonsterDatabase.IndexingByName["Boss"]);
			Buzzard.Creature.Flip.StopFlip(SolvaRel.Physics.Direction.Left);

			// Delays count from the moment the timers are queued. For example, the second story
			// page appears at 9.25 s, which is 1.25 s after the spell cast starts at 8 s.
			Timers.QueueTimer(TimeSpan.FromSeconds(1.0), TimerStartStory);
			Timers.QueueTimer(TimeSpan.FromSeconds(8.0), TimerStartSpellCast);
			Timers.QueueTimer(TimeSpan.FromSeconds(9.25), TimerContinueStory);
			Timers.QueueTimer(TimeSpan.FromSeconds(16.25), TimerBuzzardScreamStart);
			Timers.QueueTimer(TimeSpan.FromSeconds(17.75), TimerBuzzardScreamFinished);
			Timers.QueueTimer(TimeSpan.FromSeconds(20.0), TimerFinish);
		}

		protected override void PrepareWidgets(CompositeWidget frameWidget)
		{
			StoryWidget = new Widgets.StoryNotificationWidget(Assets);
			StoryWidget.TextFadeInStarts = delegate
				{
					PlaySpeechSound(SoundMumblingOldGuy);
				};
			frameWidget.Add(StoryWidget);
			frameWidget.Add(CreateBackInputWidget(CancelStoryScene));
		}

		private void TimerStartStory(TimerComponent t)
		{
			PrepareStoryWidget("Story1_1", "Story1_2", "Story1_3");
			StoryWidget.FadeInOut.Activate();
		}

		private void TimerContinueStory(TimerComponent t)
		{
			PrepareStoryWidget("Story2_1", "Story2_2", "Story2_3");
		}

		/// <summary>
		/// Joins three speech strings and records the cumulative character count at the end of each
		/// part. For parts of length 10, 20 and 5, the counts are 10, 30 and 35.
		/// </summary>
		private void PrepareStoryWidget(string textId1, string textId2, string textId3)
		{
			string text1 = SpeechStrings.GetString(textId1);
			string text2 = SpeechStrings.GetString(textId2);
			string text3 = SpeechStrings.GetString(textId3);
			string fullText = string.Format("{0}{1}{2}", text1, text2, text3);

			StoryWidget.Initialize(fullText);

			StoryWidget.DrawnCharacterCounts.Add(text1.Length);
			StoryWidget.DrawnCharacterCounts.Add(text1.Length + text2.Length);
			StoryWidget.DrawnCharacterCounts.Add(text1.Length + text2.Length + text3.Length);
		}

		private void TimerFinish(TimerComponent t)
		{
			IsFinished = true;
		}

		/// <summary>
		/// Timers are cancelled first, so no queued step fires after leaving. In game,
		/// EnteredFromMainMenu is set before Back so that OnExit skips LeavingStoryPlay, and the
		/// InnPlay screen is told through CancelStoryPlay instead.
		/// </summary>
		private bool CancelStoryScene()
		{
			Timers.CancelAllTimers();
			if (EnteredFromMainMenu)
			{
				Back();
			}
			else {
				EnteredFromMainMenu = true;
				Back();
				InnPlayScreen play = ScreenManager.GetStateValue("InnPlay") as InnPlayScreen;
				play.CancelStoryPlay();
			}
			return true;
		}

		protected override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			if (IsFinished)
			{
				Back();
			}
		}

		/// <summary>
		/// Clears the state kept for this visit. EnteredFromMainMenu is reset last, so each later
		/// entry takes the in-game path unless a caller sets it again.
		/// </summary>
		protected override void OnExit ()
		{
			IsFinished = false;
			EnablePlayerInput(Player);
			StoryWidget = null;
			SpeechStrings = default(FallbackStringTable);
			SoundMumblingOldGuy = null;
			base.OnExit();
			if (!EnteredFromMainMenu)
			{
				InnPlayScreen play = ScreenManager.GetStateValue("InnPlay") as InnPlayScreen;
				play.LeavingStoryPlay();
			}
			EnteredFromMainMenu = false;
		}
	}
}
