/*
 * Fights two creatures built on the inn screen's dungeon and checks the health each exchange
 * leaves, covering a dodge, defense, a critical strike that kills and thorns that reflect damage.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Overburdened.Components;
using Overburdened.Components.Items.Skills;
using Overburdened.Screens;
using SolvaRel.Framework;
using SolvaRel.Utility.Maths;
using Xunit;

namespace Overburdened.Tests
{
	public class FightTests
	{
		/// <summary>
		/// A frame of one sixtieth of a second, fed to both attack components on each step of a
		/// fight.
		/// </summary>
		private static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60.0));

		/// <summary>A creature of the inn's dungeon, built as monsters are, at full health.</summary>
		internal static CreatureComponent CreateCreature (GameSession session, Point point, int attack, int defense, int vitality, int speed)
		{
			InnPlayScreen inn = session.Game.ScreenManager.GetStateValue(ScreenNames.InnPlay) as InnPlayScreen;
			CreatureComponent creature = new CreatureComponent(session.Game.AssetRepository, inn.Dungeon, new PointComponent { Point = point });
			creature.Attributes.Attack = attack;
			creature.Attributes.Defense = defense;
			creature.Attributes.Vitality = vitality;
			creature.Attributes.Speed = speed;
			// Set as high as possible; the tests expect each creature to start at its vitality, as
			// the hero's 20 falls to 17 after a 3 point hit.
			creature.Health.Health = int.MaxValue;
			creature.PrepareEntity(new Entity());
			return creature;
		}

		/// <summary>
		/// The faster hero strikes, the foe strikes back if it still lives; answers whether the
		/// battle ended.
		/// </summary>
		internal static bool Fight (GameSession session, CreatureComponent hero, CreatureComponent foe)
		{
			AttackComponent.StartBattle(hero.Attack, foe.Attack, session.Game.Services.GetService<IRandomNumberService>());
			// At most 120 frames, two seconds at this frame length; stops as soon as the hero
			// leaves battle.
			for (int i = 0; i < 120 && hero.Attack.InBattle; i++)
			{
				hero.Attack.Update(Frame);
				foe.Attack.Update(Frame);
			}
			return !hero.Attack.InBattle;
		}

		[Fact]
		public void HitsAreDodgedOrReducedByDefenseAndACriticalStrikeKillsRaisingDeathOnce ()
		{
			using (GameSession session = new GameSession())
			{
				CreatureComponent hero = CreateCreature(session, new Point(2, 2), 10, 0, 20, 5);
				CreatureComponent foe = CreateCreature(session, new Point(3, 2), 3, 4, 15, 0);
				List<int[]> deaths = new List<int[]>();
				foe.Health.Death += (oldHealth, newHealth, difference) => deaths.Add(new[] { oldHealth, newHealth, difference });

				foe.Inventory.DefaultSkills.Add(new DodgeItemEventSkill { EventHandled = "SufferDamage" });
				Assert.True(Fight(session, hero, foe));
				Assert.True(hero.Attack.HitDodged);
				Assert.Equal(15, foe.Health.Health);
				// Foe attack 3 against hero defense 0 takes the hero from 20 to 17, while the
				// dodge leaves the foe at 15.
				Assert.Equal(17, hero.Health.Health);

				foe.Inventory.DefaultSkills.Clear();
				Assert.True(Fight(session, hero, foe));
				Assert.False(hero.Attack.HitDodged);
				Assert.Equal(15 - (10 - 4), foe.Health.Health);
				Assert.Equal(14, hero.Health.Health);
				Assert.Empty(deaths);

				hero.Inventory.DefaultSkills.Add(new CriticalStrikeItemEventSkill { EventHandled = "Attacking" });
				Assert.True(Fight(session, hero, foe));
				Assert.False(foe.Health.IsAlive);
				// The foe falls by 16 from 9 to -7 and the Death handler runs once with old
				// health, new health and difference; the hero keeps 14 as a dead foe does not
				// strike back.
				Assert.Equal(new[] { new[] { 9, 9 - 16, -16 } }, deaths);
				Assert.Equal(14, hero.Health.Health);
			}
		}

		[Fact]
		public void ThornsReflectPartOfTheDamageOntoTheAttackerAtTheEndOfItsTurn ()
		{
			using (GameSession session = new GameSession())
			{
				CreatureComponent hero = CreateCreature(session, new Point(2, 2), 10, 0, 20, 5);
				CreatureComponent foe = CreateCreature(session, new Point(3, 2), 0, 4, 15, 0);
				foe.Inventory.DefaultSkills.Add(new ThornsItemEventSkill
				{
					EventHandled = "SufferDamage",
					IsPercentage = true,
					Reflect = new Range<int>(50),
					SpriteEffect = null,
				});

				Assert.True(Fight(session, hero, foe));

				// Hero attack 10 less foe defense 4 deals 6; half of it, 3, is the hero's only
				// loss, since the foe's attack is 0, and ReflectedDamage is 0 again afterwards.
				Assert.Equal(15 - 6, foe.Health.Health);
				Assert.Equal(20 - 3, hero.Health.Health);
				Assert.Equal(0, hero.Attack.ReflectedDamage);
			}
		}
	}
}
