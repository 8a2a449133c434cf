/*
 * Describes one level's content: the dungeon set asset, weighted name lists for chests, pickups
 * and monsters, the level type, and presentation strings. RandomChest, RandomPickup and
 * RandomMonster draw a name by weight and look it up by name in the given database, so every name
 * in a list must exist there.
 */
using SolvaRel.Utility.Maths;
using System;

namespace Overburdened.Components
{
    public class DungeonProfile
    {
        private string nameId;
        private string nameResumeId;

        public ChestDescriptor RandomChest(ChestDatabase chests, IRandomNumberGenerator rng)
        {
            return Random(chests, this.ChestProbabilities, rng);
        }

        public PickupDescriptor RandomPickup(PickupDatabase pickups, IRandomNumberGenerator rng)
        {
            return Random(pickups, this.PickupProbabilities, rng);
        }

        public MonsterDescriptor RandomMonster(MonsterDatabase monsters, IRandomNumberGenerator rng)
        {
            return Random(monsters, this.MonsterProbabilities, rng);
        }

        /// <summary>
        /// Shared draw used by the three public methods; the probabilities list holds names, not
        /// descriptors.
        /// </summary>
        private static T Random<T>(DescriptorDatabase<T> database, ProbabilitySumList<string> probabilities, IRandomNumberGenerator rng) where T : Descriptor
        {
            string name = rng.NextProbableItem(probabilities);
            return database.IndexingByName[name];
        }

        /// <summary>
        /// Only DustEffect and MoveSound get defaults; the other strings stay null until set.
        /// </summary>
        public DungeonProfile()
        {
            this.DustEffect = "Dust";
            this.MoveSound = "Normal";
        }

        public string DungeonSetAssetName { get; set; }
        public ProbabilitySumList<string> ChestProbabilities { get; set; }
        public ProbabilitySumList<string> PickupProbabilities { get; set; }
        public ProbabilitySumList<string> MonsterProbabilities { get; set; }
        public DungeonType LevelType { get; set; }

        public string DustEffect { get; set; }
        public string MoveSound { get; set; }
        public string Music { get; set; }
        public string Ambiance { get; set; }
        public string TimedEffects { get; set; }

        public string NameId
        {
            get { return this.nameId; }
            // Keeps NameResumeId in step with NameId: for example, "Level1" gives "Level1Resume",
            // while a null or whitespace name gives null.
            set
            {
                this.nameId = value;
                this.nameResumeId = String.IsNullOrWhiteSpace(value)
                    ? null
                    : value + "Resume";
            }
        }

        public string NameResumeId
        {
            get { return this.nameResumeId; }
        }

        public int NameIndex { get; set; }
        public string Trophy { get; set; }
    }
}
