/*
 * Integer helpers for flat and percentage bonuses, plus a routine that lets a creature's inventory
 * fill a bonus context before applying and resetting it.
 */
namespace Overburdened.Components
{
    using System;
    using Items;
    using Items.Skills;

    public static class Bonus
    {
        public static int Apply(int value, int bonus, int percentageBonus)
        {
            value += bonus;
            // The percentage is taken from the already raised value: 10 with bonus 5 and 20
            // percent gives 15 + 3 = 18.
            value += IntegerPercentage(value, percentageBonus);
            return value;
        }

        public static int IntegerPercentage(int value, int percentage)
            => (int)Math.Round(value * (percentage / 100f));

        public static int DoBonusEvent(CreatureComponent creature, ItemEvent itemEvent, int amount, BonusEventContext bonusContext)
        {
            bonusContext.Creature = creature;

            creature.Inventory.FireEvent(itemEvent, bonusContext);
            amount = bonusContext.ApplyBonus(amount);
            bonusContext.Reset();

            return amount;
        }
    }
}
