/*
 * Moves a creature to a randomly chosen spawn point elsewhere in its dungeon when an item event
 * fires. The dungeon fills a reused list with candidate points, the creature's current tile is
 * dropped from it, and the context's random generator picks one of the rest. The skill always
 * reports false.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using SolvaRel.Utility.Maths;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("TeleportToRandomLocation")]
    public class TeleportToRandomLocationItemEventSkill : ItemEventSkill
    {
        /// <summary>
        /// Optional sprite effect played on the creature after it has moved; the inherited effect
        /// plays before the move, at the departure tile.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string ArrivalSpriteEffect { get; set; }

        protected override bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            DungeonComponent dungeon = affectedCreature.Dungeon;
            if (dungeon.CollectPossibleSpawnPoints(this.possibleSpawnPoints))
            {
                // Removing the current tile keeps the pick from leaving the creature where it
                // already stands.
                this.possibleSpawnPoints.Remove(affectedCreature.Point.Point);
                if (possibleSpawnPoints.Count > 0)
                {
                    Point spawn = context.Rng.NextItem(this.possibleSpawnPoints);
                    this.RemoveCharge(context.Creature);
                    this.TriggerSpriteEffect(affectedCreature);
                    this.PlaySoundEffect(affectedCreature);
                    this.possibleSpawnPoints.Clear();
                    affectedCreature.Point.Point = spawn;
                    AttackComponent attack = affectedCreature.Attack;
                    // A creature teleported out of a fight has its pending attack canceled.
                    if (attack.InBattle)
                    {
                        attack.Canceled = true;
                    }
                    TriggerSpriteEffect(this.ArrivalSpriteEffect, false, affectedCreature, affectedCreature.Flip);
                }
            }

            return false;
        }

        private readonly List<Point> possibleSpawnPoints = new List<Point>();
    }
}
