/*
 * Summons a monster, found by its MonsterDescriptor name, at a random spawn point when its item
 * event fires. An optional per-creature counter limits how many summons one creature can make. The
 * counter is checked before spawning and raised only after a monster is created. An optional
 * sprite effect is then played on the new monster.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SolvaRel.Utility.Maths;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("SummonMonster")]
    public class SummonMonsterItemEventSkill : ItemEventSkill
    {
        public SummonMonsterItemEventSkill()
        {
            // With a Counter set but no MaxCount, the limit is effectively unbounded.
            MaxCount = Int32.MaxValue;
        }

        /// <summary>
        /// Reusable buffer of candidate points, cleared after each successful summon.
        /// </summary>
        private readonly List<Microsoft.Xna.Framework.Point> possibleSpawnPoints = new List<Microsoft.Xna.Framework.Point>();

        public string Counter { get; set; }

        public int MaxCount { get; set; }

        public string MonsterDescriptor { get; set; }

        public string SummonSpriteEffect { get; set; }

        #region TakeEffect

        /// <seealso cref="ItemEventSkill.TakeEffect" />
        protected override bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            if (this.CounterAllowsSummon(affectedCreature))
            {
                DungeonComponent dungeon = affectedCreature.Dungeon;
                // If collecting spawn points fails, no monster is created and the counter stays
                // unchanged.
                if (dungeon.CollectPossibleSpawnPoints(this.possibleSpawnPoints))
                {
                    var point = context.Rng.NextItem(this.possibleSpawnPoints);
                    var monsterDescriptor = dungeon.MonsterDatabase.IndexingByName[this.MonsterDescriptor];
                    MonsterComponent spawnedMonster = dungeon.CreateMonster(point, monsterDescriptor);
                    this.CreateSummonSpriteEffect(spawnedMonster);

                    this.IncrementCounter(affectedCreature);
                    this.possibleSpawnPoints.Clear();
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Counters

        /// <summary>
        /// Without a Counter there is no limit. Otherwise a counter value of 2 with MaxCount 2
        /// blocks any further summons.
        /// </summary>
        private bool CounterAllowsSummon(CreatureComponent affectedCreature)
        {
            return Counter == null || affectedCreature.Counters[Counter] < MaxCount;
        }

        private void IncrementCounter(CreatureComponent affectedCreature)
        {
            if (Counter != null)
            {
                affectedCreature.Counters[Counter]++;
            }
        }

        #endregion

        private void CreateSummonSpriteEffect(MonsterComponent monster)
        {
            if (SummonSpriteEffect != null)
            {
                var monsterCreature = monster.Creature;
                TriggerSpriteEffect(SummonSpriteEffect, false, monsterCreature, monsterCreature.Flip);
            }
        }
    }
}
