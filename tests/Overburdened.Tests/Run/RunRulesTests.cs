/*
 * Checks the rules that levels and encounters follow. The first test regenerates the entered
 * dungeon for every profile with each template that profile uses, then checks per level type:
 * normal levels, the boss level and the two shops. The other tests rebuild the level as the
 * corridor from RunTests, place one monster, chest or pickup a tile east of the hero and hold
 * Right, then read counters, gold and health. ToMap, Entities and StairsReachable are the helpers
 * the checks use.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Overburdened.Components;
using Overburdened.Screens;
using SolvaRel.Framework;
using SolvaRel.Utility.Maths;
using Xunit;

namespace Overburdened.Tests.Run
{
	/// <summary>
	/// The rules a run rests on: levels built from the game's templates and profiles, monsters'
	/// turns, chests and pickups.
	/// </summary>
	public class RunRulesTests
	{
		/// <summary>Template cells lie in the map two columns and one row in.</summary>
		private static Point ToMap (Point templateCell)
		{
			// For example template cell (0, 0) is map tile (2, 1).
			return templateCell + new Point(2, 1);
		}

		private static List<EntityBase> Entities (DungeonComponent level, string name)
		{
			// Empty slots in Entities are null and are skipped.
			return level.Entities.Where(entity => entity != null && entity.Name == name).ToList();
		}

		/// <summary>Whether the stairs can be walked to from the hero, walls only in the way.</summary>
		private static bool StairsReachable (DungeonComponent level)
		{
			// Depth-first flood fill over the four neighbours: points off the map or on walls are
			// dropped, and seen.Add fails on a repeat, so each tile is expanded once and the loop
			// ends. Monsters and pickups do not block the walk.
			HashSet<Point> seen = new HashSet<Point>();
			Stack<Point> open = new Stack<Point>();
			open.Push(level.Player.Creature.Point.Point);
			while (open.Count > 0)
			{
				Point point = open.Pop();
				if (!level.IsValidTile(point) || level.IsWallTile(point) || !seen.Add(point))
					continue;
				foreach (Point step in new[] { new Point(1, 0), new Point(-1, 0), new Point(0, 1), new Point(0, -1) })
					open.Push(point + step);
			}
			return seen.Contains(level.Stairs.Point.Point);
		}

		[Fact]
		public void EachLevelOfTheRunIsBuiltFromItsTemplateAndProfile ()
		{
			using (GameSession session = new GameSession())
			{
				DungeonPlayScreen dungeon = session.EnterTheDungeon();
				DungeonComponent level = dungeon.Dungeon;
				DungeonProfile[] profiles = level.Profiles.Value;
				Assert.Equal(DungeonType.Boss, profiles.Last().LevelType);
				Assert.Contains(profiles, profile => profile.LevelType == DungeonType.PickupShop);
				Assert.Contains(profiles, profile => profile.LevelType == DungeonType.ItemShop);
				List<string> templates = dungeon.TemplateAssetFilenames.ToList();
				// At least two templates, so normal levels are tried with more than one.
				Assert.True(templates.Count >= 2);

				foreach (DungeonProfile profile in profiles)
				{
					// Normal levels are tried with every template; the boss level uses the boss
					// template and every other type the shop template.
					IEnumerable<string> names = profile.LevelType == DungeonType.Normal ? templates
						: new[] { profile.LevelType == DungeonType.Boss ? AssetPaths.Entities.BossTmx : AssetPaths.Entities.ShopTmx };
					foreach (string name in names)
					{
						DungeonTemplate template = session.Game.AssetRepository.Load<DungeonTemplate>(name).Value;
						// The checks read the level captured before the loop, so they rely on
						// Generate rebuilding that same DungeonComponent.
						dungeon.Generator.Generate(dungeon.Assets, template, profile);
						Point hero = level.Player.Creature.Point.Point;
						// The template name is the assertion message, so a failure names the
						// template that broke it.
						Assert.False(level.IsWallTile(hero), name);
						List<EntityBase> pickups = Entities(level, PickupComponent.EntityName);

						switch (profile.LevelType)
						{
							case DungeonType.Normal:
								Assert.True(StairsReachable(level), name);
								List<EntityBase> monsters = Entities(level, MonsterComponent.EntityName);
								// Not every monster or pickup cell needs filling, but at least one
								// must be.
								Assert.InRange(monsters.Count, 1, template.MonsterCoordinates.Count);
								Assert.InRange(pickups.Count, 1, template.PickupCoordinates.Count);
								// Every monster placed must come from the profile's list of
								// monster probabilities.
								Assert.All(level.Monsters, monster => Assert.Contains(profile.MonsterProbabilities, p => p.Item == monster.Descriptor.Name));
								break;
							case DungeonType.Boss:
								// No way on; the boss first among the monster cells, the others its corpses.
								Assert.False(level.IsValidTile(level.Stairs.Point.Point));
								Assert.Same(dungeon.Buzzard, level.Monsters.Single());
								Assert.Equal(ToMap(template.MonsterCoordinates[0]), dungeon.Buzzard.Creature.Point.Point);
								List<string> potions = pickups.Select(entity => ((PickupComponent)entity.GetComponent(PickupComponent.EntityKey)).Descriptor.Name).ToList();
								// The boss level holds 10 large poison potions and small ones on
								// every other pickup cell, so 14 pickup cells give 4 small ones.
								Assert.Equal(10, potions.Count(potion => potion == "Large Poison Potion"));
								Assert.Equal(template.PickupCoordinates.Count - 10, potions.Count(potion => potion == "Small Poison Potion"));
								break;
							default:
								// The keeper behind his counter and as many priced offers as the hero may choose from.
								Assert.True(StairsReachable(level), name);
								Assert.Equal(ToMap(template.MonsterCoordinates[0]), level.ShopKeeper.Point.Point);
								List<PickupComponent> offers = pickups.Select(entity => (PickupComponent)entity.GetComponent(PickupComponent.EntityKey)).ToList();
								// The shop shows exactly ShopChoiceCount offers, each with a
								// price.
								Assert.Equal(level.ShopChoiceCount, offers.Count);
								Assert.All(offers, offer => Assert.True(offer.Cost.HasCost));
								// A pickup shop never shows the same pickup twice.
								if (profile.LevelType == DungeonType.PickupShop)
									Assert.Equal(offers.Count, offers.Select(offer => offer.Descriptor).Distinct().Count());
								else
								{
									// Items, each shown once, and dusty items of unknown make.
									List<PickupComponent> items = offers.Where(offer => offer.Descriptor.Type == PickupType.Item).ToList();
									Assert.All(offers, offer => Assert.True(offer.Descriptor.Type == PickupType.DustyItem || offer.ItemDescriptor != null));
									Assert.Equal(items.Count, items.Select(offer => offer.ItemDescriptor).Distinct().Count());
								}
								break;
						}
					}
				}
			}
		}

		[Fact]
		public void ASkeletonRisesOnceAtHalfHealthWhileTheHeroWaitsThenStaysDead ()
		{
			using (GameSession session = new GameSession())
			{
				DungeonPlayScreen dungeon = session.EnterTheDungeon();
				RunTests.BuildCorridor(dungeon);
				PlayerComponent player = dungeon.Player;
				// Attack 10 fells the skeleton with one bump and clearing the default skills
				// leaves no critical strike or dodge, so the counts below hold on every run.
				player.Creature.Attributes.Attack = 10;
				player.Creature.Attributes.Speed = 10;
				player.Creature.Inventory.DefaultSkills.Clear();
				MonsterComponent skeleton = dungeon.Dungeon.CreateMonster(RunTests.East(1), dungeon.Dungeon.MonsterDatabase.IndexingByName["Skeleton"]);

				session.Press(Keys.Right, 30);

				// Risen after its resurrect time, the hero held meanwhile.
				Assert.Equal(1, player.Creature.Counters["MonsterSkeleton"]);
				// The first kill is counted but drops no gold, since the skeleton rises again.
				Assert.Equal(0, player.Gold);
				// While it rises the hero's controller is held; after 60 frames it is free and the
				// skeleton is back at half its maximum health.
				Assert.NotEqual(0, player.Controller.IsActiveCounter);
				session.Frames(60);
				Assert.Equal(0, player.Controller.IsActiveCounter);
				Assert.Equal(skeleton.Creature.Health.MaxHealth / 2, skeleton.Creature.Health.Health);

				session.Press(Keys.Right, 30);

				Assert.Equal(2, player.Creature.Counters["MonsterSkeleton"]);
				// The second kill is final: the descriptor is cleared and only now are 1 to 3 gold
				// dropped.
				Assert.Null(skeleton.Descriptor);
				Assert.InRange(player.Gold, 1, 3);
				Assert.Equal(0, player.Controller.IsActiveCounter);
			}
		}

		[Fact]
		public void AChestTheHeroCannotPayStaysShutAndLeavesHisGold ()
		{
			using (GameSession session = new GameSession())
			{
				DungeonPlayScreen dungeon = session.EnterTheDungeon();
				RunTests.BuildCorridor(dungeon);
				PlayerComponent player = dungeon.Player;
				dungeon.Dungeon.CreateChest(RunTests.East(1), dungeon.Dungeon.ChestDatabase.IndexingByName["Large"]);
				player.Gold = 3;

				session.Press(Keys.Right, GameSession.StepFrames);
				// With 3 gold the bump neither opens the chest nor takes any gold.
				Assert.Equal(0, player.Creature.Counters["ChestLarge"]);
				Assert.Equal(3, player.Gold);

				player.Gold = 4;
				session.Press(Keys.Right, GameSession.StepFrames);
				Assert.Equal(1, player.Creature.Counters["ChestLarge"]);
				// With 4 gold the chest opens and takes all 4.
				Assert.Equal(0, player.Gold);
				// Opening the chest does not move the hero onto its tile.
				Assert.Equal(RunTests.East(0), player.Creature.Point.Point);
			}
		}

		[Fact]
		public void APoisonSparedItsMisfortuneWorksAsThePotionItTurnsInto ()
		{
			using (GameSession session = new GameSession())
			{
				DungeonPlayScreen dungeon = session.EnterTheDungeon();
				RunTests.BuildCorridor(dungeon);
				CreatureComponent hero = dungeon.Player.Creature;
				// Misfortune -1 keeps the bad effect from ever coming, and TypeSwap's single entry
				// of weight 1 makes Defense Potion the only thing the poison can turn into.
				PickupDescriptor poison = new PickupDescriptor
				{
					Name = "Test Poison",
					Type = PickupType.Poison,
					Sprite = "Poison",
					Sound = "Poison",
					Misfortune = -1,
					TypeSwap = new ProbabilitySumList<string> { { "Defense Potion", 1u } },
				};
				dungeon.Dungeon.CreatePickup(RunTests.East(1), poison);

				session.Press(Keys.Right, GameSession.StepFrames);

				Assert.Equal(2, hero.Attributes.Defense);
				// Health is untouched and no hallucination is queued, so none of the poison's
				// misfortune took effect.
				Assert.Equal(3, hero.Health.Health);
				// The pickup counter is keyed by the poison's own name, not by the potion it
				// turned into.
				Assert.Equal(1, hero.Counters["Pickup Test Poison"]);
				Assert.Equal(0, dungeon.Player.HallucinationsToCreate);
			}
		}
	}
}
