using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Overburdened.Components;
using Overburdened.Components.States;
using Overburdened.Screens;
using Overburdened.Tests.Menus;
using Overburdened.Widgets;
using SolvaRel.Assets;
using SolvaRel.Utility.Maths;
using SolvaRel.Widgets;
using Xunit;

namespace Overburdened.Tests.Run
{
	/// <summary>
	/// A run from the inn's trap door, played with simulated keys. After the entry fade the level
	/// is rebuilt from Data/Corridor.tmx: the hero at the west end of a corridor along map row 2,
	/// the stairs two tiles below him.
	/// </summary>
	public class RunTests
	{
		/// <summary>The black screen between normal levels: 0.5 s in, 2 s black, 1 s out.</summary>
		private const int LevelFrames = 220;
		/// <summary>One exchange of blows after a bump.</summary>
		private const int FightFrames = 60;
		private static readonly Point Start = new Point(3, 2);

		/// <summary>Rebuilds the current level from the corridor template.</summary>
		internal static void BuildCorridor (DungeonPlayScreen dungeon)
		{
			using (AssetRepository data = new AssetRepository(GameSession.DataFolder()))
			{
				DungeonProfile profile = new DungeonProfile { DungeonSetAssetName = AssetPaths.Graphics.Dungeon1Xml, LevelType = DungeonType.Diagnostic };
				dungeon.Generator.Generate(dungeon.Assets, data.Load<DungeonTemplate>("Corridor.tmx").Value, profile);
			}
		}

		/// <summary>The corridor tile count steps east of the start.</summary>
		internal static Point East (int count)
		{
			return Start + new Point(count, 0);
		}

		private static PickupDescriptor Pickup (DungeonPlayScreen dungeon, string name)
		{
			return dungeon.Dungeon.PickupDatabase.IndexingByName[name];
		}

		/// <summary>A poison whose misfortune always comes, as toxicity or as hallucination.</summary>
		private static PickupDescriptor Poison (bool toxic, int damage = 1)
		{
			return new PickupDescriptor
			{
				Name = "Test Poison",
				Type = PickupType.Poison,
				Sprite = "Poison",
				Sound = "Poison",
				MisfortuneSound = "Poison",
				BonusRange = new Range<int>(damage),
				Misfortune = 100,
				MisfortuneHallucination = toxic ? 100 : -1,
			};
		}

		/// <summary>The pop-up numbers and texts the dungeon shows.</summary>
		private static List<NotificationComponent> Notifications (DungeonPlayScreen dungeon)
		{
			FieldInfo field = typeof(NotificationSystem).GetField("notifications", BindingFlags.NonPublic | BindingFlags.Instance);
			return ((IEnumerable<NotificationComponent>)field.GetValue(dungeon.Dungeon.Notifications)).ToList();
		}

		[Fact]
		public void TheHeroWalksAndTakesTheStairsFromLevelToLevel ()
		{
			using (GameSession session = new GameSession())
			{
				DungeonPlayScreen dungeon = session.EnterTheDungeon();
				Assert.Equal(0, dungeon.Dungeon.Level);
				BuildCorridor(dungeon);

				session.Walk(Keys.Right);
				Assert.Equal(East(1), dungeon.Player.Creature.Point.Point);
				// Drawn around its origin, the hero's sprite covers his tile.
				BorderedSpriteComponent sprite = dungeon.Player.Creature.Sprite;
				Assert.Equal(PointComponent.PointToTileCorner(East(1)), sprite.Instance.Position.Value - sprite.Sprite.Origin);
				// Into the corridor wall: the hero bumps it and stays.
				session.Walk(Keys.Up);
				Assert.Equal(East(1), dungeon.Player.Creature.Point.Point);
				// Held against the wall, he bumps it: his sprite slides 30% of a tile toward it and
				// back, a little each frame.
				List<float> tops = new List<float>();
				for (int i = 0; i < 24; i++)
				{
					session.Frames(1, Keys.Up);
					tops.Add(sprite.Instance.Position.Value.Y);
				}
				float reach = PlayerHitWall.HitMovementCap * DungeonComponent.TileSize;
				Assert.Equal(reach, tops.Max() - tops.Min(), 3);
				Assert.All(tops.Zip(tops.Skip(1)), step => Assert.InRange(step.First - step.Second, -reach / 2, reach / 2));
				session.Frames(GameSession.StepFrames);

				session.Walk(Keys.Left);
				session.Walk(Keys.Down, 2);
				// The next level's name shows on a scroll whose middle is as tall as its ends.
				ListWidget scroll = MenuTests.Find<ListWidget>(MenuTests.Find<LevelNotificationWidget>(dungeon.RootWidget).Single())[0];
				Assert.Single(MenuTests.Find<Widget>(scroll).Select(piece => piece.Bounds.Height).Distinct());
				session.Frames(LevelFrames);

				// The next level of DungeonProfiles.csv is built from a template of Dungeons/.
				Assert.Equal(1, dungeon.Dungeon.Level);
				Assert.Same(dungeon.Dungeon.Profiles.Value[1], dungeon.Dungeon.CurrentProfile);
				Point hero = dungeon.Player.Creature.Point.Point;
				Assert.False(dungeon.Dungeon.IsWallTile(hero));
				Assert.NotEqual(hero, dungeon.Dungeon.Stairs.Point.Point);
				Assert.Contains(dungeon.Dungeon.Monsters, monster => monster.Descriptor != null);

				BuildCorridor(dungeon);
				session.Walk(Keys.Down, 2);
				// The shop follows with the short fade; its keeper greets the hero.
				session.Frames(LevelFrames);
				Assert.Equal(DungeonType.PickupShop, dungeon.Dungeon.CurrentProfile.LevelType);
				Assert.Equal(dungeon.Dungeon.ShopKeeper.Entity, dungeon.Dungeon.Entities[dungeon.Dungeon.ShopKeeper.Point.Point]);
				Assert.NotEqual(0, dungeon.SpeechBubbles.Count);
			}
		}

		[Fact]
		public void ANightmareRunStartsWithTheNightmareAttributesAndMovesAlike ()
		{
			string unlocksFile = GameSession.DataFile("CommonUnlocks.xml");
			try
			{
				using (GameSession session = new GameSession())
				{
					// Nightmare opens once HardMode is unlocked, as after a finished run.
					GameSession.Unlock("HardMode");
					((InnPlayScreen)session.Game.ScreenManager.GetStateValue(ScreenNames.InnPlay)).Statue.InitializeUnlockState();

					DungeonPlayScreen dungeon = session.EnterTheDungeon(nightmare: true);

					Assert.True(dungeon.Mode.IsNightmare);
					Assert.True(dungeon.Dungeon.Mode.IsNightmare);
					AttributesComponent attributes = dungeon.Player.Creature.Attributes;
					Assert.Equal(new[] { 1, 0, 2, 1, 0 }, new[] { attributes.Attack, attributes.Defense, attributes.Vitality, attributes.Speed, attributes.Luck });
					Assert.Equal(2, dungeon.Player.Creature.Health.Health);

					BuildCorridor(dungeon);
					session.Walk(Keys.Right, 2);
					Assert.Equal(East(2), dungeon.Player.Creature.Point.Point);
				}
			}
			finally
			{
				File.Delete(unlocksFile);
			}
		}

		[Fact]
		public void BumpingAMonsterFightsItUntilItDiesLeavingGoldACorpseAndAKill ()
		{
			using (GameSession session = new GameSession())
			{
				DungeonPlayScreen dungeon = session.EnterTheDungeon();
				BuildCorridor(dungeon);
				PlayerComponent player = dungeon.Player;
				MonsterComponent rat = dungeon.Dungeon.CreateMonster(East(1), dungeon.Dungeon.MonsterDatabase.IndexingByName["Rat"]);
				rat.Creature.Inventory.Clear();
				rat.Creature.Attributes.Attack = 2;
				rat.Creature.Attributes.Vitality = 2;
				rat.Creature.Health.Health = 2;
				// No chance of a critical strike or a dodge of the hero's.
				player.Creature.Inventory.DefaultSkills.Clear();

				session.Press(Keys.Right, FightFrames);

				// One exchange of blows: each side loses what the other's attack exceeds its defense.
				Assert.Equal(2 - 1, rat.Creature.Health.Health);
				Assert.Equal(3 - 1, player.Creature.Health.Health);
				Assert.Equal(East(0), player.Creature.Point.Point);
				Assert.NotEmpty(Notifications(dungeon));

				session.Press(Keys.Right, FightFrames);

				Assert.InRange(player.Creature.Health.Health, 1, 2);
				Assert.Null(rat.Descriptor);
				Assert.Null(dungeon.Dungeon.Entities[East(1)]);
				Assert.Equal(1, player.Creature.Counters["MonsterRat"]);
				Assert.InRange(player.Gold, 1, 3);
				session.Walk(Keys.Right);
				Assert.Equal(East(1), player.Creature.Point.Point);
			}
		}

		[Fact]
		public void WalkingOverPickupsGrantsThemAndBumpingAChestOpensItForItsPrice ()
		{
			using (GameSession session = new GameSession())
			{
				DungeonPlayScreen dungeon = session.EnterTheDungeon();
				BuildCorridor(dungeon);
				PlayerComponent player = dungeon.Player;
				CreatureComponent hero = player.Creature;
				DungeonComponent level = dungeon.Dungeon;
				level.CreatePickup(East(1), Pickup(dungeon, "Large Gold Sack"));
				level.CreatePickup(East(2), Pickup(dungeon, "Attack Potion"));
				level.CreatePickup(East(3), Pickup(dungeon, "Vitality Potion"));
				level.CreatePickup(East(4), Pickup(dungeon, "Health Potion"));
				level.CreatePickup(East(5), Poison(toxic: false));
				level.CreatePickup(East(6), Poison(toxic: true));
				level.CreateChest(East(7), level.ChestDatabase.IndexingByName["Small"]);

				session.Walk(Keys.Right, 2);
				Assert.InRange(player.Gold, 3, 6);
				Assert.Equal(2, hero.Attributes.Attack);

				session.Walk(Keys.Right, 2);
				Assert.Equal(4, hero.Health.MaxHealth);
				Assert.Equal(4, hero.Health.Health);
				Assert.Equal(1, hero.Counters["Pickup Health Potion"]);

				// Hallucinating: a fright the first time, and fake monsters on the next level.
				session.Walk(Keys.Right);
				Assert.Equal(1, player.HallucinationsToCreate);
				Assert.NotEqual(0, dungeon.SpeechBubbles.Count);
				Assert.Equal(4, hero.Health.Health);

				session.Walk(Keys.Right);
				Assert.Equal(3, hero.Health.Health);
				Assert.Equal(East(6), hero.Point.Point);
				Assert.DoesNotContain(level.Entities, entity => entity != null && entity.Name == PickupComponent.EntityName);

				// Bumping the chest pays its price and puts its item into the empty slot.
				int gold = player.Gold;
				session.Walk(Keys.Right);
				Assert.Equal(1, hero.Counters["ChestSmall"]);
				Assert.Equal(gold - 1, player.Gold);
				Assert.NotNull(hero.Inventory.LastPickedUp);
				Assert.Same(hero.Inventory.LastPickedUp, hero.Inventory[hero.Inventory.LastPickedUp.Type]);
				Assert.Equal(East(6), hero.Point.Point);
			}
		}

		[Fact]
		public void ThePauseMenuResumesOpensInventoryAndOptionsRestartsAndExitsToTheInn ()
		{
			using (GameSession session = new GameSession())
			{
				DungeonPlayScreen dungeon = session.EnterTheDungeon();
				DungeonComponent firstRun = dungeon.Dungeon;

				session.Press(Keys.Escape);
				Assert.IsType<PauseMenuScreen>(session.Screen);
				session.Press(Keys.Enter);
				Assert.Same(dungeon, session.Screen);

				session.Press(Keys.Escape);
				session.Press(Keys.Down);
				session.Press(Keys.Enter);
				Assert.IsType<InventoryMenuScreen>(session.Screen);
				session.Press(Keys.Escape);
				Assert.IsType<PauseMenuScreen>(session.Screen);
				session.Press(Keys.Down);
				session.Press(Keys.Enter);
				Assert.IsType<OptionsMenuScreen>(session.Screen);
				session.Press(Keys.Escape);
				Assert.IsType<PauseMenuScreen>(session.Screen);

				// Restart: a new run, through the inn.
				session.Press(Keys.Down);
				session.Press(Keys.Down);
				session.Press(Keys.Enter, GameSession.EntryFrames);
				Assert.Same(dungeon, session.Screen);
				Assert.NotSame(firstRun, dungeon.Dungeon);
				Assert.Equal(0, dungeon.Dungeon.Level);

				session.Press(Keys.Escape);
				for (int i = 0; i < 5; i++)
					session.Press(Keys.Down);
				session.Press(Keys.Enter, 80);
				InnPlayScreen inn = Assert.IsType<InnPlayScreen>(session.Screen);
				Point start = inn.Player.Movement.Point;
				session.Press(Keys.Left, GameSession.StepFrames);
				Assert.Equal(start + new Point(-1, 0), inn.Player.Movement.Point);
			}
		}

		[Fact]
		public void TheHeroDiesTheNarratorSpeaksAndTheDeathMenuRetriesTheRun ()
		{
			using (GameSession session = new GameSession())
			{
				DungeonPlayScreen dungeon = session.EnterTheDungeon();
				BuildCorridor(dungeon);
				PlayerComponent player = dungeon.Player;
				dungeon.Dungeon.CreatePickup(East(1), Poison(toxic: true, damage: 5));

				session.Walk(Keys.Right);
				Assert.True(player.IsStayingDead);
				Assert.Equal("Test Poison", player.KilledByPickup);
				// Dead, the hero no longer moves and the game cannot be paused.
				session.Walk(Keys.Right);
				session.Press(Keys.Escape);
				Assert.Equal(East(1), player.Creature.Point.Point);
				Assert.Same(dungeon, session.Screen);

				session.Frames(60);
				Assert.NotEqual(0, dungeon.SpeechBubbles.Count);
				session.Frames(4 * 60);
				Assert.IsType<DeathMenuScreen>(session.Screen);

				session.Press(Keys.Enter, GameSession.EntryFrames);
				Assert.Same(dungeon, session.Screen);
				Assert.NotSame(player, dungeon.Player);
				Assert.False(dungeon.Player.IsStayingDead);
				Assert.Equal(3, dungeon.Player.Creature.Health.Health);
				Assert.Equal(0, dungeon.Dungeon.Level);
			}
		}
	}
}
