/*
 * Abstract base for dungeon screens. OnEnter creates the timers, dungeon, player and speech
 * bubbles in a fixed order, and asks the subclass for the tile set, dungeon generation and widgets
 * before wiring the update and draw lists. Outside treasury mode, the UnlocksAllowed time frame
 * opens on entry and closes on player death or exit. The gold trophy event fires once per visit. A
 * player death schedules a narrator line and then the death menu. It also drives a boss spell-cast
 * sequence that grows crystal rings around the Buzzard while shortening the interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Widgets;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using SolvaRel.Physics;
using System.IO;
using SolvaRel.Sound;
using Overburdened.Components;
using Overburdened.Widgets;
using SolvaRel.Services;
using SolvaRel.World;

namespace Overburdened.Screens
{
	public abstract class GamePlayScreen : OverburdenedScreen
	{
		public PlayerComponent Player { get; private set; }

		public DungeonComponent Dungeon { get; private set; }

		public MonsterComponent Buzzard { get; set; }

		private int SpellCastCounter { get; set; }

		private DungeonMode mode = DungeonMode.Normal;

		public DungeonMode Mode
		{
			get { return this.mode; }
			set { NonNullable.Set(ref mode, value, "value", ""); }
		}

		public SpeechBubbleSystemWidget SpeechBubbles { get; private set; }
		private SpeechBubbleWidget SpeechBubbleNarrator { get; set; }

		public TimerSystem Timers { get; private set; }

		public TimerComponent InventoryOpenedSince { get; private set; }

		/// <summary>
		/// The inventory can open only after this timer finishes; Update advances it here rather
		/// than through Timers.
		/// </summary>
		public bool CanOpenInventory { get { return InventoryOpenedSince.IsFinished; } }

		public bool IsInCutScene { get; private set; }

		private bool GoldCollectedHandled { get; set; }

		public static readonly TimeSpan InventoryPauseTime = TimeSpan.FromSeconds(0.2d);

		public GamePlayScreen()
		{
			InventoryOpenedSince = new TimerComponent(InventoryPauseTime, true);
		}
		protected override void OnEnter()
		{
			base.OnEnter();

			var commonUnlocks = OverburdenedGame.CommonUnlocks;
			var trophyUnlocks = OverburdenedGame.TrophyUnlocks;
			// Treasury runs open no UnlocksAllowed frame, and StopUnlocksAllowedTimeFrame checks
			// the same condition before closing it.
			if (!Mode.IsTreasury)
			{
				commonUnlocks.StartTimeFrame(UnlockTimeFrames.UnlocksAllowed);
				trophyUnlocks.StartTimeFrame(UnlockTimeFrames.UnlocksAllowed);
			}

			// Reset on every entry, so HandlePlayerGoldUnlock can report once per visit.
			this.GoldCollectedHandled = false;
			this.Timers = new TimerSystem(); // timer system must be present for ProvideDungeonTileSet()

			var tileSet = this.ProvideDungeonTileSet();
			Dungeon = new DungeonComponent(Assets, tileSet, OverburdenedGame.ItemDatabase);
			// The dungeon copies the screen's Mode, so Mode must be set before the screen is
			// entered.
			Dungeon.Mode = Mode;

			CollectDeathSpeechIds();
			SpeechBubbleNarrator = new SpeechBubbleWidget(Assets);

			// The player is built against the existing dungeon, and its StayDead event starts the
			// death sequence.
			Player = PlayerComponent.CreateEntity(Assets, Dungeon);
			Player.StayDead += OnPlayerDeath;

			// Generation runs after the player exists, so the subclass has both dungeon and player
			// available.
			GenerateDungeon();

			// speech bubble widget must be last but one (right before frame widget) so that it receives input before other widgets
			// downside though, speech bubbles are shown above dungeon only. using another system (independent from frame widget) 
			// would make it draw over all other widgets.
			SpeechBubbles = new SpeechBubbleSystemWidget();

			var frame = CreateFrameWidget();
			PrepareWidgets(frame);

			SpeechBubbles.RefreshLayout();
			frame.RefreshLayout();

			// Update order runs timers first and the frame last.
			RootUpdateable = new ListComposition(true)
			{
				Timers,
				Dungeon,
				Player.Entity,
				SpeechBubbles,
				frame,
			};

			// Draw order is dungeon, then bubbles, then frame, so later entries paint over earlier
			// ones.
			RootDrawable = new ListComposition(true)
			{
				Dungeon,
				SpeechBubbles,
				frame,
			};

			RootWidget = frame;
		}

		private void CollectDeathSpeechIds()
		{
			// Collects Death1, Death2 and so on until the first missing key; a gap such as a
			// missing Death3 ends the list at Death2.
			var table = FallbackStringTable.Load(Assets, "Speech.resx");
			var index = 1;
			var key = "Death" + index;
			while (table.GetString(key) != null)
			{
				deathSpeechIds.Add(key);
				index += 1;
				key = "Death" + index;
			}
		}

		private readonly List<string> deathSpeechIds = new List<string>();

		private void OnPlayerDeath()
		{
			HandlePlayerGoldUnlock();
			StopUnlocksAllowedTimeFrame();

			// The narrator speaks at 1 s and stays visible for 3 s, so it is gone around 4 s,
			// before the death menu at 5 s.
			Timers.StartTimer(TimeSpan.FromSeconds(1), TimerDeathSpeech, TimerComponent.AutoComplete.Stop);
			Timers.StartTimer(TimeSpan.FromSeconds(5), TimerEnterDeathMenu, TimerComponent.AutoComplete.Stop);
		}

		private void TimerEnterDeathMenu(TimerComponent t)
		{
			ScreenManager.PushStateValue("DeathMenu");
		}

		private void TimerDeathSpeech(TimerComponent t)
		{
			SpeechBubbleNarrator.FadeInOut.ResetVisibleTime(TimeSpan.FromSeconds(3));
			// Centres the narrator bubble on the logical resolution using integer halves.
			SpeechBubbleNarrator.PositionOnTopOf(new Vector2(OverburdenedGame.LogicalResolution.Width / 2, OverburdenedGame.LogicalResolution.Height / 2));

			var speechId = OverburdenedGame.AppearanceRng.NextItem(deathSpeechIds);
			PushSpeechBubble(SpeechBubbleNarrator, speechId, true);
		}

		public const string MusicDirectory = "Music";
		public static readonly string AmbianceDirectory = Path.Combine("Sound", "Ambiance");

		protected void PlayLoop(LoopingSoundStackSystem loops, string name, string directory)
		{
			// A null, empty or whitespace name stops the current loop instead of starting a new
			// one.
			if (String.IsNullOrWhiteSpace(name))
			{
				loops.StopCurrentLoop();
				return;
			}

			var path = Path.Combine(directory, name);
			loops.StartOrContinueLoop(path);
		}

		protected void CreateNineTileEffect(Point around, string effectSmall, string effectTiny)
		{
			var fourOffsets = DirectionExtension.CoordinatesFourWay;
			var eightOffsets = DirectionExtension.CoordinatesEightWay;

			// Neighbours that are also in the four-way list, the orthogonal ones, get the small
			// effect; the diagonals get the tiny one.
			for (var i = 0; i < eightOffsets.Count; i++)
			{
				var offset = eightOffsets[i];
				var coordinate = around.Add(offset);
				if (fourOffsets.IndexOf(offset) > -1)
				{
					Dungeon.Effects.CreateEffect(coordinate, effectSmall, Flip.None);
				}
				else
				{
					Dungeon.Effects.CreateEffect(coordinate, effectTiny, Flip.None);
				}
			}
		}

		protected SpeechBubbleWidget CreateSpeechBubbleOnTopOf(Point coordinate)
		{
			var result = new SpeechBubbleWidget(Assets, Player);
			// Converts the tile coordinate to a pixel position before placing the bubble.
			result.PositionOnTopOf(PointComponent.PointToPosition(coordinate));
			return result;
		}

		protected SpeechBubbleWidget CreateSpeechBubbleToBottomOf(Point coordinate)
		{
			var result = new SpeechBubbleWidget(Assets, Player);
			result.PositionToBottomOf(PointComponent.PointToPosition(coordinate));
			return result;
		}

		protected void PushSpeechBubble(SpeechBubbleWidget speechBubbleWidget, string speechId, bool fadeOutOthers = true)
		{
			SpeechBubbles.PushSpeechBubble(speechBubbleWidget, speechId, fadeOutOthers);
		}

		protected static void PlaySpeechSound(Asset<SoundWave> sound)
		{
			// Pitch varies randomly by up to 0.1 either way, so repeated mumbles sound different.
			AudioSystem.Play(sound, OverburdenedGame.CategorySound, pitch: OverburdenedGame.AppearanceRng.NextFloatBetween(-0.1f, +0.1f));
		}

		protected bool IsPlayerSpeechSoundPlaying()
		{
			foreach (var sound in Player.MumblingSounds)
			{
				if (AudioSystem.IsPlaying(sound)) return true;
			}

			return false;
		}

		protected void HandlePlayerGoldUnlock()
		{
			// Both player death and OnExit call this, and the flag keeps the GoldCollected event
			// to one report of Player.GoldMax per visit.
			if (GoldCollectedHandled) return;

			GoldCollectedHandled = true;
			var trophies = OverburdenedGame.TrophyUnlocks;
			var maxGold = Player.GoldMax;

			if (trophies != null) trophies.FireEvent(UnlockEvent.GoldCollected, maxGold);
		}

		protected override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			InventoryOpenedSince.Update(gameTime);
		}

		protected virtual void StartCutScene()
		{
			DisablePlayerInput();
			IsInCutScene = true;
		}

		protected virtual void StopCutScene()
		{
			EnablePlayerInput();
			IsInCutScene = false;
		}

		protected override void OnExit()
		{
			// Pending death or spell timers are cancelled before the references they use are
			// cleared below.
			Timers.CancelAllTimers();

			HandlePlayerGoldUnlock();
			StopUnlocksAllowedTimeFrame();

			base.OnExit();

			Player = null;
			Dungeon = null;
			Buzzard = null;
			// Mode returns to Normal, so the next entry runs Normal unless Mode is set again
			// beforehand.
			Mode = DungeonMode.Normal;
			SpeechBubbles = null;
			SpeechBubbleNarrator = null;
			Timers = null;
		}

		private void StopUnlocksAllowedTimeFrame()
		{
			var commonUnlocks = OverburdenedGame.CommonUnlocks;
			var trophyUnlocks = OverburdenedGame.TrophyUnlocks;
			if (!Mode.IsTreasury)
			{
				if (commonUnlocks != null) commonUnlocks.StopTimeFrame(UnlockTimeFrames.UnlocksAllowed);
				if (trophyUnlocks != null) trophyUnlocks.StopTimeFrame(UnlockTimeFrames.UnlocksAllowed);
			}
		}

		protected abstract Asset<TileSet> ProvideDungeonTileSet();

		protected abstract void GenerateDungeon();

		protected abstract void PrepareWidgets(CompositeWidget frameWidget);

		protected void TimerStartSpellCast(TimerComponent t)
		{
			this.SpellCastCounter = 0;
			// The ring timer starts at 0.125 s and resets after each tick, so it repeats until
			// TimerSpellRing stops it.
			Timers.QueueTimer(SpellCastStartInterval, TimerSpellRing, TimerComponent.AutoComplete.Reset);
		}

		protected void TimerSpellRing(TimerComponent t)
		{
			this.SpellCastCounter += 1;
			// On the first tick the Buzzard switches to its cast sprite and screams.
			if (SpellCastCounter == 1) TimerBuzzardScreamStart(null);

			CreateSpellRing(Buzzard.Creature.Point.Point, SpellCastCounter);
			// Twenty rings, each interval 0.9 times the last (0.125, 0.1125, 0.10125 s and so on),
			// give about 1.1 s in total before the sprite returns to Boss.
			if (SpellCastCounter == 20)
			{
				t.Stop();
				TimerBuzzardScreamFinished(null);
			}
			else
			{
				t.Interval = TimeSpan.FromSeconds(t.Interval.TotalSeconds * 0.9d);
			}
		}

		private void CreateSpellRing(Point center, int r)
		{
			// Scans the square from center−r to center+r inclusive. A tile joins the ring when its
			// rounded distance equals r: for r = 2, offset (2,1) at about 2.24 is included, while
			// (2,2) at about 2.83 rounds to 3 and is not.
			var indexEnumerator = new ArrayExtension.IndexEnumerator2(center.X - r, center.Y - r, center.X + r + 1, center.Y + r + 1);
			foreach (var current in indexEnumerator)
			{
				var d = current.Sub(center).ToVector2();
				var dlen = (int)Math.Round(d.Length());
				if (dlen == r)
				{
					Dungeon.Effects.CreateEffect(current, "Crystal");
				}
			}
		}

		protected void TimerBuzzardScreamStart(TimerComponent t)
		{
			SwapBuzzardSprite("BossCast");
			AudioSystem.Play(Assets.Load<SoundWave>(AssetPaths.Sound.Monsters.DeathBuzzardWav), OverburdenedGame.CategorySound, pitch: OverburdenedGame.AppearanceRng.NextFloatBetween(-0.2f, +0.2f));
		}

		protected void TimerBuzzardScreamFinished(TimerComponent t)
		{
			SwapBuzzardSprite("Boss");
		}

		private void SwapBuzzardSprite(string name)
		{
			var creature = Buzzard.Creature;
			// Looks the sprite up by name in the creature's own sheet, swapping between Boss and
			// BossCast.
			creature.Sprite.Sprite = creature.SpriteSheet.Value.SpriteTable[name];
		}

		private static readonly TimeSpan SpellCastStartInterval = TimeSpan.FromSeconds(0.125d);
	}
}
