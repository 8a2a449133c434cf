/*
 * Spawns a random pickup from the current dungeon profile at a randomly chosen spawn point when
 * its item event fires, and can play a sprite effect at that point.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using SolvaRel.Utility.Maths;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("SpawnPickup")]
    public class SpawnPickupItemEventSkill : ItemEventSkill
    {
        /// <summary>
        /// Reusable buffer of candidate points owned by this skill instance. It is cleared after a
        /// successful spawn so the next call starts from an empty list.
        /// </summary>
        private readonly List<Microsoft.Xna.Framework.Point> possibleSpawnPoints = new List<Microsoft.Xna.Framework.Point>();

        public string PickupSpawnSpriteEffect { get; set; }

        /// <seealso cref="ItemEventSkill.TakeEffect" />
        protected override bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context)
        {
            DungeonComponent dungeon = affectedCreature.Dungeon;
            // When collecting spawn points reports failure, nothing is spawned and false is
            // returned.
            if (dungeon.CollectPossibleSpawnPoints(possibleSpawnPoints))
            {
                IRandomNumberGenerator rng = context.Rng;
                var point = rng.NextItem(possibleSpawnPoints);

                var pickup = dungeon.CurrentProfile.RandomPickup(dungeon.PickupDatabase, rng);
                dungeon.CreatePickup(point, pickup);
                if (PickupSpawnSpriteEffect != null)
                {
                    dungeon.Effects.CreateEffect(point, PickupSpawnSpriteEffect);
                }

                possibleSpawnPoints.Clear();
                return true;
            }

            return false;
        }
    }
}
