/*
 * Represents one weighted outcome of an item roll and runs the luck trials for it.
 * DoLuckTrialForFortune draws a value below the list's probability sum to choose a fortune.
 * DoLuckTrialForItemLevel then draws a level within that fortune's range, and skips the trial when
 * the range is a single value.
 */
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;

namespace Overburdened.Components.Items
{
    public class ItemFortune
    {
        public uint Probability { get; set; }

        public bool HasItem { get; set; }

        public Range<int> Level { get; set; }

        public int DoLuckTrialForItemLevel(PlayerComponent player, IRandomNumberGenerator rng, IBonus attributeBonus)
        {

            Range<int> itemLevel = Level;
            if (itemLevel.IsScalar)
            {
                return Level.Min;
            }
            else
            {
                return Attribute.DoLuckTrialForRange(player.Creature, rng, Level, attributeBonus);
            }
        }

        public static ItemFortune DoLuckTrialForFortune(ProbabilitySumList<ItemFortune> probabilitySumList, PlayerComponent player, IRandomNumberGenerator rng, IBonus attributeBonus)
        {
            if (probabilitySumList != null && probabilitySumList.ProbabilitySum > 0)
            {
                // The draw covers 0 to sum - 1, so a sum of 4 gives a value from 0 to 3 for
                // SelectProbableItem to map onto an entry.
                int result = Attribute.DoLuckTrialForRange(player.Creature, rng, 0, (int)probabilitySumList.ProbabilitySum - 1, attributeBonus);
                return probabilitySumList.SelectProbableItem((uint)result);
            }

            return null;
        }
    }
}
