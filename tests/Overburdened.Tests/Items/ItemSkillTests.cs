/*
 * Tests of the item event skills, run inside a GameSession either on creatures made through
 * FightTests or on the hero of a dungeon entered from the inn. One test checks by reflection that
 * the item database uses every concrete ItemEventSkill class and every ItemType. The others pick
 * up named items or swap skills in the inventory's DefaultSkills, then check attributes, health,
 * counters and dungeon rules through fights, pickups walked onto and next-level events fired on
 * the player. Fights are chained on the same creatures, so each expected health builds on the
 * fight before it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Overburdened.Components;
using Overburdened.Components.Items;
using Overburdened.Components.Items.Skills;
using Overburdened.Screens;
using SolvaRel.Utility.Maths;
using Xunit;

namespace Overburdened.Tests.Items
{
	public class ItemSkillTests
	{
		/// <summary>
		/// Looks items up by name in the database the game holds statically.
		/// </summary>
		private static ItemDescriptor Item (string name) => OverburdenedGame.ItemDatabase.IndexingByName[name];

		[Fact]
		public void TheItemTypesHoldAnItemForEverySkillAndEverySlot ()
		{
			using (GameSession session = new GameSession())
			{
				ItemDescriptor[] items = OverburdenedGame.ItemDatabase.Descriptors.Value;
				// Collects skill types one level deep: each item skill, the skills inside a
				// composite plus the composite, and a requirement plus the skill it triggers; a
				// composite of two skills adds three types.
				var skills = items.SelectMany(i => i.Skills).Select(s => s.Skill)
					.SelectMany(s => s is CompositeItemEventSkill c ? c.Skills.Select(x => x.Skill).Append(s) : s is RequirementItemEventSkill r ? new[] { s, r.TriggeredSkill.Skill } : new[] { s })
					.Select(s => s.GetType()).ToHashSet();
				// IsSubclassOf counts indirect subclasses too, so every concrete skill class in
				// that assembly is included.
				var skillClasses = typeof(ItemEventSkill).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(ItemEventSkill)) && !t.IsAbstract);

				// Except leaves the classes no item reaches; empty means each is used by some
				// item.
				Assert.Empty(skillClasses.Except(skills));
				Assert.Empty(Enum.GetValues<ItemType>().Except(items.Select(i => i.Type)));
			}
		}

		[Fact]
		public void BattleSkillsGiveTheFirstStrikeASecondStrikeAMissALifeStealADodgeAndAResurrection ()
		{
			using (GameSession session = new GameSession())
			{
				// The slower hero strikes first with the Scarf and twice with a jab: the foe dies unanswered.
				CreatureComponent hero = FightTests.CreateCreature(session, new Point(2, 2), 10, 0, 20, 0);
				CreatureComponent foe = FightTests.CreateCreature(session, new Point(3, 2), 3, 4, 12, 5);
				hero.Inventory.Pickup(Item("Scarf"));
				hero.Inventory.DefaultSkills.Add(new JabItemEventSkill { EventHandled = "Attacking" });
				FightTests.Fight(session, hero, foe);
				Assert.False(foe.Health.IsAlive);
				Assert.Equal(20, hero.Health.Health);
				// Emptying the Scarf's slot takes back the first strike it gave.
				hero.Inventory[ItemType.Scarf] = null;
				Assert.False(hero.Attack.AlwaysInitiate);

				// A miss leaves the foe whole; the foe, now first, strikes and the hero steals half of its own hits.
				foe = FightTests.CreateCreature(session, new Point(3, 2), 3, 4, 30, 5);
				hero.Inventory.DefaultSkills.Clear();
				hero.Inventory.DefaultSkills.Add(new MissItemEventSkill { EventHandled = "Attacking" });
				FightTests.Fight(session, hero, foe);
				Assert.Equal(30, foe.Health.Health);
				// The miss leaves the foe at 30; the foe's hit takes the hero from 20 to 17, so it
				// costs 3.
				Assert.Equal(17, hero.Health.Health);
				hero.Inventory.DefaultSkills.Clear();
				hero.Inventory.DefaultSkills.Add(new VampiricItemEventSkill { EventHandled = "InflictDamage", IsPercentage = true, LifeSteal = new Range<int>(50), SpriteEffect = null });
				FightTests.Fight(session, hero, foe);
				Assert.Equal(30 - 6, foe.Health.Health);
				// The hero's hit costs the foe 6, half of which, 3, makes up for the foe's hit of
				// 3: 17 − 3 + 3.
				Assert.Equal(17 - 3 + 3, hero.Health.Health);

				// A composite passes the blow on to its dodge only for the events it handles itself.
				var dodge = new XmlItemEventSkill { Skill = new DodgeItemEventSkill { EventHandled = "SufferDamage" } };
				var composite = new CompositeItemEventSkill { Skills = new[] { dodge } };
				hero.Inventory.DefaultSkills.Clear();
				hero.Inventory.DefaultSkills.Add(composite);
				FightTests.Fight(session, hero, foe);
				Assert.Equal(17 - 3, hero.Health.Health);
				// The composite without its own EventHandled does not pass the blow on: the hero
				// takes 3 again while the foe drops from 24 to 18.
				Assert.Equal(18, foe.Health.Health);
				composite.EventHandled = "SufferDamage";
				FightTests.Fight(session, hero, foe);
				// With the composite handling SufferDamage, the dodge avoids the blow and the hero
				// stays at 14.
				Assert.Equal(17 - 3, hero.Health.Health);

				// The Amulet brings the dead hero back once with half its health; resurrected, the Bear makes every strike critical.
				hero.Inventory.DefaultSkills.Clear();
				hero.Inventory.Pickup(Item("Amulet"));
				hero.Inventory.Pickup(Item("Bear"));
				// Routes the hero's death to HandleDeath, through which the Amulet's resurrection
				// is asserted below.
				hero.Health.Death += (oldHealth, newHealth, difference) => hero.HandleDeath();
				// At 1 health the foe's next hit kills the hero.
				hero.Health.Health = 1;
				FightTests.Fight(session, hero, foe);
				Assert.True(hero.Resurrected);
				Assert.Equal(0, hero.Counters["AmuletCharges"]);
				// Half of the 23 health the hero's vitality and items give.
				Assert.Equal(12, hero.ResurrectHealth);
				// Starts the next fight from the resurrected health of 12.
				hero.Health.Health = hero.ResurrectHealth;
				FightTests.Fight(session, hero, foe);
				// The foe, at 18 − 6 = 12 after the previous fight, now takes a critical hit: the
				// usual 6 becomes 2 × 10 − 4 = 16.
				Assert.Equal(12 - (2 * 10 - 4), foe.Health.Health);
			}
		}

		[Fact]
		public void HeldItemsSetTheHerosAndTheDungeonsRulesUntilTheyAreDropped ()
		{
			using (GameSession session = new GameSession())
			{
				DungeonPlayScreen dungeon = session.EnterTheDungeon();
				DungeonComponent level = dungeon.Dungeon;
				PlayerComponent player = dungeon.Player;
				InventoryComponent inventory = player.Creature.Inventory;
				string[] items = { "Helmet", "Scarf", "Belt", "Trousers", "Key", "Boots", "Backpack", "Parrot" };
				// Recorded before pickup to check the Parrot-era +1 and its return afterwards.
				int choices = level.ShopChoiceCount;

				foreach (string name in items)
					Assert.True(inventory.Pickup(Item(name)));

				Assert.True(player.Creature.Attack.InterruptImmunity);
				Assert.True(player.Creature.Attack.AlwaysInitiate);
				Assert.True(level.MonsterHealthBars.IsVisible);
				Assert.Equal(20, level.ShopCostReducedPercentage);
				Assert.Equal(1, level.ChestCostReduced);
				Assert.True(player.CanPhaseThroughWalls);
				Assert.Equal(choices + 1, level.ShopChoiceCount);
				Assert.True(level.ShopMultiChoice);

				// Each item is dropped by emptying the slot of its type; every rule below returns
				// to its value before the pickups.
				foreach (string name in items)
					inventory[Item(name).Type] = null;

				Assert.False(player.Creature.Attack.InterruptImmunity);
				Assert.False(player.Creature.Attack.AlwaysInitiate);
				Assert.False(level.MonsterHealthBars.IsVisible);
				Assert.Equal(0, level.ShopCostReducedPercentage);
				Assert.Equal(0, level.ChestCostReduced);
				Assert.False(player.CanPhaseThroughWalls);
				Assert.Equal(choices, level.ShopChoiceCount);
				Assert.False(level.ShopMultiChoice);
			}
		}

		[Fact]
		public void EventSkillsActOnPickupsAndNewLevels ()
		{
			using (GameSession session = new GameSession())
			{
				DungeonPlayScreen dungeon = session.EnterTheDungeon();
				DungeonComponent level = dungeon.Dungeon;
				PlayerComponent player = dungeon.Player;
				CreatureComponent hero = player.Creature;
				InventoryComponent inventory = hero.Inventory;

				// The Purse adds half to the gold, the Horseshoe a point of Luck to each Speed potion.
				inventory.Pickup(Item("Purse"));
				inventory.Pickup(Item("Horseshoe"));
				// Recorded before the pickups so each assertion checks a difference.
				int gold = player.Gold, speed = hero.Attributes.Speed, luck = hero.Attributes.Luck, attack = hero.Attributes.Attack;
				var sack = new PickupDescriptor { Name = "Sack", Type = PickupType.Gold, BonusRange = new Range<int>(4) };
				session.Press(InventoryTests.PlaceBesideTheHero(dungeon, sack, out _), GameSession.StepFrames);
				// The sack's 4 gold plus half of it makes 6.
				Assert.Equal(gold + 6, player.Gold);
				session.Press(InventoryTests.PlaceBesideTheHero(dungeon, level.PickupDatabase.IndexingByName["Speed Potion"], out _), GameSession.StepFrames);
				session.Press(InventoryTests.PlaceBesideTheHero(dungeon, level.PickupDatabase.IndexingByName["Attack Potion"], out _), GameSession.StepFrames);
				Assert.Equal(speed + 1, hero.Attributes.Speed);
				Assert.Equal(luck + 1, hero.Attributes.Luck);
				// The Attack potion adds no Luck: the Horseshoe acts on the Speed potion only.
				Assert.Equal(attack + 1, hero.Attributes.Attack);

				// The Flask raises Vitality when the stairs are reached.
				int vitality = hero.Attributes.Vitality;
				inventory.Pickup(Item("Flask"));
				// Fires the event directly, without walking onto the stairs.
				player.FireNextDungeonReached();
				Assert.Equal(vitality + 1, hero.Attributes.Vitality);

				// On a new level the Horn calls a rat, three times at most, the Lute lays a pickup,
				// the Orb turns a monster into a hallucination and a poison makes the hero see things.
				inventory.Pickup(Item("Horn"));
				inventory.Pickup(Item("Lute"));
				// Offers counts every pickup on the level, so it also sees the pickup the Lute
				// lays.
				int monsters = level.Monsters.Count(), pickups = ShopTests.Offers(level).Count;
				player.FireNextDungeonEntered();
				Assert.Equal(monsters + 1, level.Monsters.Count());
				Assert.Equal(pickups + 1, ShopTests.Offers(level).Count);
				player.FireNextDungeonEntered();
				player.FireNextDungeonEntered();
				player.FireNextDungeonEntered();
				Assert.Equal(monsters + 3, level.Monsters.Count());
				// Four firings give three rats: the counter stops the Horn at three.
				Assert.Equal(3, hero.Counters["HornSummons"]);

				// Empties the necklace slot before the Orb is picked up.
				inventory[ItemType.Necklace] = null;
				inventory.Pickup(Item("Orb"));
				inventory.DefaultSkills.Add(new PoisonItemEventSkill { EventHandled = "NextDungeonEntered", AffectsTarget = false });
				int hallucinations = player.HallucinationsToCreate;
				player.FireNextDungeonEntered();
				// From three extra monsters down to two: no new rat, and the Orb takes one monster
				// away.
				Assert.Equal(monsters + 2, level.Monsters.Count());
				Assert.Equal(hallucinations + 1, player.HallucinationsToCreate);

				// Hurt, the hero may be carried off to another free tile.
				Point at = hero.Point.Point;
				inventory.DefaultSkills.Add(new TeleportToRandomLocationItemEventSkill { EventHandled = "SufferDamage" });
				// One point of damage fires SufferDamage, which the teleport skill handles.
				hero.Health.HandleDamageSuffered(1, false, hero, false);
				Assert.NotEqual(at, hero.Point.Point);
			}
		}
	}
}
