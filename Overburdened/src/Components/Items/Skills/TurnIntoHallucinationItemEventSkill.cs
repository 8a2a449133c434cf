/*
 * Replaces one randomly chosen living monster, other than the event's target, with a hallucination
 * on the same tile with the same sprite and facing. TakeEffect fills a reused candidate list,
 * converts one candidate and clears the list, so the list is empty between calls. It reports true
 * only when a monster was replaced.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("TurnIntoHallucination")]
    public class TurnIntoHallucinationItemEventSkill : ItemEventSkill
    {

        protected override bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            DungeonComponent dungeon = context.Creature.Dungeon;
            this.CollectAliveMonsters(dungeon, context.Target);
            if (this.monsters.Count > 0)
            {
                this.TurnRandomMonsterIntoHallucination(dungeon, context.Rng);
                this.monsters.Clear();
                return true;
            }
            
            return false;
        }

        private void CollectAliveMonsters(DungeonComponent dungeon, CreatureComponent target)
        {
            foreach (MonsterComponent monster in dungeon.Monsters)
            {
                CreatureComponent creature = monster.Creature;
                // Dead monsters and the current target are left out, so when only the target is
                // alive the list stays empty and TakeEffect returns false.
                if (creature != target && creature.Health.IsAlive)
                {
                    this.monsters.Add(monster);
                }
            }
        }

        private void TurnRandomMonsterIntoHallucination(DungeonComponent dungeon, IRandomNumberGenerator rng)
        {
            MonsterComponent monster = rng.NextItem(this.monsters);
            MonsterDescriptor monsterDescriptor = monster.Descriptor;
            CreatureComponent creature = monster.Creature;
            // Position, facing and descriptor are read before the monster is removed, then reused
            // to place the hallucination.
            Point point = creature.Point.Point;
            Flip flip = creature.Flip.Flip;

            dungeon.RemoveMonster(monster);
            dungeon.CreateHallucination(point, rng, monsterDescriptor.Sprite, flip);
        }

        private readonly List<MonsterComponent> monsters = new List<MonsterComponent>();
    }
}
