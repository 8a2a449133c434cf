/*
 * Holds the two shared difficulty presets that the generator reads for per-level counts: Normal
 * uses monster Range(8,10), pickup Range(4,6) and chest counts 0, 1, 2 weighted 1, 2, 1, while
 * Nightmare uses Range(10,13), Range(3,5), weights 2, 3, 1 and sets IsNightmare.
 */
using SolvaRel.Utility.Maths;

namespace Overburdened.Components
{
    public class DungeonMode
    {
        public static readonly DungeonMode Normal;
        public static readonly DungeonMode Nightmare;

        static DungeonMode()
        {
            Normal = new DungeonMode
            {
                MonsterCount = new Range<int>(8, 10),
                PickupCount = new Range<int>(4, 6),
                ChestCount = new ProbabilitySumList<int>(new[] {
                    new Probability<int>(0, 1),
                    new Probability<int>(1, 2),
                    new Probability<int>(2, 1) })
            };

            Nightmare = new DungeonMode
            {
                MonsterCount = new Range<int>(10, 13),
                PickupCount = new Range<int>(3, 5),
                ChestCount = new ProbabilitySumList<int>(new[] {
                    new Probability<int>(0, 2),
                    new Probability<int>(1, 3),
                    new Probability<int>(2, 1) }),
                IsNightmare = true
            };
        }

        /// <summary>
        /// Sets the flag on both static presets at once, so code holding either instance sees the
        /// change.
        /// </summary>
        public static void SetTreasuryModes(bool value)
        {
            Normal.IsTreasury = value;
            Nightmare.IsTreasury = value;
        }

        public Range<int> MonsterCount { get; set; }
        public Range<int> PickupCount { get; set; }
        public ProbabilitySumList<int> ChestCount { get; set; }
        public bool IsNightmare { get; set; }
        public bool IsTreasury { get; set; }
    }
}
