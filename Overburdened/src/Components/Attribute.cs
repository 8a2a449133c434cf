namespace Overburdened.Components
{
    using Items;
    using Items.Skills;
    using SolvaRel.Utility;
    using SolvaRel.Utility.Maths;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    ///		Attributes belong to <see cref="CreatureComponent"/>.
    /// </summary>
    public static class Attribute
    {
        /// <summary>
        /// Indexed by the int value of AttributeType, for example "NotificationSpeed". This relies
        /// on the enum values running from 0 to Count - 1.
        /// </summary>
        public static readonly ReadOnlyCollection<string> NotificationMapping;

        static Attribute()
        {
            string[] mapping = new string[Enum<AttributeType>.Count];
            foreach (AttributeType attributeType in Enum<AttributeType>.GetValues())
                mapping[(int)attributeType] = "Notification" + attributeType.ToString();

            Attribute.NotificationMapping = new ReadOnlyCollection<string>(mapping);
        }

        /// <summary>
        ///		Determines the attack against the target, including equipment bonuses.
        /// </summary>
        /// <param name="creature">
        ///		The creature of wich to obtain the attack power.
        /// </param>
        /// <returns>
        ///		The total amount of attack power on the attacker.
        /// </returns>
        public static int DetermineAttackPower(CreatureComponent creature)
            => DetermineAttackPower(creature, NullBonus.Instance);

        /// <summary>
        ///		Determines the attack against the target, including equipment bonuses.
        /// </summary>
        /// <param name="creature">
        ///		The creature of wich to obtain the attack power.
        /// </param>
        /// <param name="attributeBonus">
        ///		Specifies the attribute bonus container to apply.
        /// </param>
        /// <returns>
        ///		The total amount of attack power on the attacker.
        /// </returns>
        public static int DetermineAttackPower(CreatureComponent creature, IBonus attributeBonus)
        {
            // The base attribute plus the item bonuses; the contextual bonus is applied last.
            int attackpower = creature.Attributes.Attack + creature.Inventory.ItemAttributeBonuses.Attack;
            return attributeBonus.ApplyBonus(attackpower);
        }

        /// <summary>
        ///		Calculates the resulting attack after applying damage reduction.
        /// </summary>
        /// <param name="creature">
        ///		The creature of wich to mitigate the attack.
        /// </param>
        /// <param name="attack">
        ///		The attack that is applied to damage reduction.
        /// </param>
        /// <returns>
        ///		The result of the attack, if it is lower or equal to zero, <c>zero</c> will be returned!
        ///		(Meaning if no damage could be made, no damage will be applied).
        /// </returns>
        public static int DoDamageReduction(CreatureComponent creature, int attack)
            => DoDamageReduction(creature, attack, NullBonus.Instance);

        /// <summary>
        ///		Calculates the resulting attack after applying damage reduction.
        /// </summary>
        /// <param name="creature">
        ///		The creature of wich to mitigate the attack.
        /// </param>
        /// <param name="attack">
        ///		The attack that is applied to damage reduction.
        /// </param>
        /// <param name="attributeBonus">
        ///		The bonus to apply to the defense power of the creature that is suffering damage.
        /// </param>
        /// <returns>
        ///		The result of the attack, if it is lower or equal to zero, <c>zero</c> will be returned!
        ///		(Meaning if no damage could be made, no damage will be applied).
        /// </returns>
        public static int DoDamageReduction(CreatureComponent creature, int attack, IBonus attributeBonus)
        {
            int defense = creature.Attributes.Defense + creature.Inventory.ItemAttributeBonuses.Defense;
            defense = attributeBonus.ApplyBonus(defense);

            if (attack > 0)
            {
                // Defense can never push damage below 1 + attack / 10. With attack 25 and defense
                // 40 the result is max(-15, 3) = 3. With attack 9 it is 1. An attack of zero or
                // less gives 0.
                int minimumDamage = 1 + Math.Max(attack / 10, 0);
                return Math.Max(attack - defense, minimumDamage);
            }

            return 0;
        }

        /// <summary>
        ///		Calculates the initiative number of the specified creature.
        /// </summary>
        /// <param name="creature">
        ///		The creature of which to obtain the initiative attribute.
        /// </param>
        /// <returns>
        ///		The initiative number (greatly depending on speed and speed equipment).
        /// </returns>
        public static int DetermineInitiative(CreatureComponent creature)
            => DetermineInitiative(creature, NullBonus.Instance);

        /// <summary>
        ///		Calculates the initiative number of the specified creature.
        /// </summary>
        /// <param name="creature">
        ///		The creature of which to obtain the initiative attribute.
        /// </param>
        /// <param name="attributeBonus">
        ///		The bonus to apply to the initiative.
        /// </param>
        /// <returns>
        ///		The initiative number (greatly depending on speed and speed equipment).
        /// </returns>
        public static int DetermineInitiative(CreatureComponent creature, IBonus attributeBonus)
        {
            int speed = creature.Attributes.Speed + creature.Inventory.ItemAttributeBonuses.Speed;
            return attributeBonus.ApplyBonus(speed);
        }

        /// <summary>
        ///		Performs a luck trial and returns the calculated result. The more luck, the better the chance to
        ///		succeed at higher values.
        /// </summary>
        /// <param name="creature">
        ///		The creature of which to obtain the luck value.
        /// </param>
        /// <param name="rng">
        ///		The randomizer to use in this luck trial.
        /// </param>
        /// <returns>
        ///		A random number between 0 and 100 (inclusively) determined by luck.
        /// </returns>
        public static int DoLuckTrial(CreatureComponent creature, IRandomNumberGenerator rng)
            => DoLuckTrial(creature, rng, NullBonus.Instance);

        /// <summary>
        ///		Performs a luck trial and returns the calculated result. The more luck, the better the chance to
        ///		succeed at higher values.
        /// </summary>
        /// <param name="creature">
        ///		The creature of which to obtain the luck value.
        /// </param>
        /// <param name="rng">
        ///		The randomizer to use in this luck trial.
        /// </param>
        /// <param name="attributeBonus">
        ///		The bonus to apply to the luck value on this luck trial.
        /// </param>
        /// <returns>
        ///		A random number between 0 and 100 (inclusively) determined by luck.
        /// </returns>
        public static int DoLuckTrial(CreatureComponent creature, IRandomNumberGenerator rng, IBonus attributeBonus)
        {
            int luck = creature.Attributes.Luck + creature.Inventory.ItemAttributeBonuses.Luck;
            luck = attributeBonus.ApplyBonus(luck);

            // Luck is added to the roll and the sum is clamped to 0..100. A roll of 40 with luck
            // 15 gives 55, and a roll of 95 with luck 15 gives 100.
            return MathExtension.Clamp(rng.NextBelow(101) + luck, 0, 100);
        }

        /// <summary>
        ///		Does a luck trial and applies it to the given range (including minumum and maximum).
        /// </summary>
        /// <param name="creature">
        ///		The creature of which to obtain the luck value.
        /// </param>
        /// <param name="rng">
        ///		The randomizer to use in this luck trial.
        /// </param>
        /// <param name="minimum">
        ///		The minimum value of the range.
        /// </param>
        /// <param name="maximum">
        ///		The maximum value of the range.
        /// </param>
        /// <returns>
        ///		The value determined by the luck trial on the given range.
        /// </returns>
        public static int DoLuckTrialForRange(CreatureComponent creature, IRandomNumberGenerator rng, int minimum, int maximum)
            => DoLuckTrialForRange(creature, rng, minimum, maximum, NullBonus.Instance);

        /// <summary>
        ///		Does a luck trial and applies it to the given range (including minumum and maximum).
        /// </summary>
        /// <param name="creature">
        ///		The creature of which to obtain the luck value.
        /// </param>
        /// <param name="rng">
        ///		The randomizer to use in this luck trial.
        /// </param>
        /// <param name="minimum">
        ///		The minimum value of the range.
        /// </param>
        /// <param name="maximum">
        ///		The maximum value of the range.
        /// </param>
        /// <param name="attributeBonus">
        ///		The bonus to apply to the luck value on this luck trial.
        /// </param>
        /// <returns>
        ///		The value determined by the luck trial on the given range.
        /// </returns>
        public static int DoLuckTrialForRange(CreatureComponent creature, IRandomNumberGenerator rng, int minimum, int maximum, IBonus attributeBonus)
            => DoLuckTrialForRange(creature, rng, new Pair<int, int>(minimum, maximum), attributeBonus);

        /// <summary>
        ///		Does a luck trial and applies it to the given range (including minumum and maximum).
        /// </summary>
        /// <param name="creature">
        ///		The creature of which to obtain the luck value.
        /// </param>
        /// <param name="rng">
        ///		The randomizer to use in this luck trial.
        /// </param>
        /// <param name="range">
        ///		The range of min/max.
        /// </param>
        /// <returns>
        ///		The value determined by the luck trial on the given range.
        /// </returns>
        public static int DoLuckTrialForRange(CreatureComponent creature, IRandomNumberGenerator rng, Pair<int, int> range)
            => DoLuckTrialForRange(creature, rng, range, NullBonus.Instance);

        /// <summary>
        ///		Does a luck trial and applies it to the given range (including minumum and maximum).
        /// </summary>
        /// <param name="creature">
        ///		The creature of which to obtain the luck value.
        /// </param>
        /// <param name="rng">
        ///		The randomizer to use in this luck trial.
        /// </param>
        /// <param name="range">
        ///		The range of min/max.
        /// </param>
        /// <param name="attributeBonus">
        ///		The bonus to apply to the calculations of the result of the luck trial.
        /// </param>
        /// <returns>
        ///		The value determined by the luck trial on the given range.
        /// </returns>
        public static int DoLuckTrialForRange(CreatureComponent creature, IRandomNumberGenerator rng, Pair<int, int> range, IBonus attributeBonus)
        {
            int luck = DoLuckTrial(creature, rng, attributeBonus);
            // Maps the 0..100 trial onto the range. For 10..20 with luck 45: 10 + Math.Round(4.5)
            // = 14, because Math.Round rounds halves to even.
            float factor = luck / 100f;
            return range.Item1 + (int)Math.Round((range.Item2 - range.Item1) * factor);
        }

        /// <summary>
        ///		Does a luck trial for item type assignments. Items with equal item types can never exist.
        /// </summary>
        /// <param name="creature">
        ///		The creature of which to obtain the luck value.
        /// </param>
        /// <param name="rng">
        ///		The randomizer to use in this luck trial.
        /// </param>
        /// <returns>
        ///		The <see cref="ItemType"/> that has been determined by the luck trial.
        /// </returns>
        public static ItemType DoLuckTrialForItemType(CreatureComponent creature, IRandomNumberGenerator rng)
            => DoLuckTrialForItemType(creature, rng, NullBonus.Instance);

        /// <summary>
        ///		Does a luck trial for item type assignments. Items with equal item types can never exist.
        /// </summary>
        /// <param name="creature">
        ///		The creature of which to obtain the luck value.
        /// </param>
        /// <param name="rng">
        ///		The randomizer to use in this luck trial.
        /// </param>
        /// <returns>
        ///		The <see cref="ItemType"/> that has been determined by the luck trial.
        /// </returns>
        /// <param name="attributeBonus">
        ///		The bonus to apply to the calculations of the result of the luck trial.
        /// </param>
        public static ItemType DoLuckTrialForItemType(CreatureComponent creature, IRandomNumberGenerator rng, IBonus attributeBonus)
        {
            var emptySlots = creature.Inventory.EmptySlots;
            if (emptySlots.Count > 0)
            {
                int luck = DoLuckTrial(creature, rng, attributeBonus);
                // The threshold is the empty slots' share of all item types. With 2 empty of 8
                // types it is 25, and a trial of 25 or more picks among the empty slots.
                // Otherwise, or with no empty slots, any item type can come out, occupied ones
                // included.
                int threshold = (int)Math.Round(100 * (creature.Inventory.EmptySlots.Count / (float)Enum<ItemType>.Count));
                if (threshold <= luck)
                    return rng.NextItem(emptySlots);
            }

            return rng.NextItem(Enum<ItemType>.GetValues());
        }

        /// <summary>
        ///		Fires an <see cref="AttributeBonusEventContext"/> (with <see cref="AttributeType.Luck"/>)
        ///		and performs a luck trial and returns the calculated result. The more luck, the better the chance to
        ///		succeed at higher values. (Using the range for min-max bonus scaling)
        /// </summary>
        /// <param name="creature">
        ///		The creature of which to obtain the luck value.
        /// </param>
        /// <param name="itemEvent">
        ///		The event to fire that will subsequently modifiy the <see cref="AttributeBonusEventContext.GetBonusValue"/>.
        /// </param>
        /// <param name="rng">
        ///		The randomizer to use in this luck trial.
        /// </param>
        /// <param name="range">
        ///		The range that is used for min-max bonus value calculation.
        /// </param>
        /// <param name="attributeContext">
        ///		An event context for an attribute bonus. All values in this context besides the creature, the target,
        ///		and the AttributeType must be <c>zero</c>. The instance will be reset after calculating the result of this method.
        /// </param>
        /// <returns>
        ///		A random number within the given range, determined by luck.
        /// </returns>
        public static int DoLuckTrialEventForBonusValue(CreatureComponent creature,
            ItemEvent itemEvent,
            IRandomNumberGenerator rng, Range<int> range,
            AttributeBonusEventContext attributeContext)
        {
            // Target is not set here; whatever the caller stored stays in the context.
            attributeContext.Creature = creature;
            attributeContext.AttributeType = AttributeType.Luck;

            creature.Inventory.FireEvent(itemEvent, attributeContext);
            int result = DoLuckTrialForBonusValue(creature, rng, range, attributeContext);

            attributeContext.Reset();

            return result;
        }

        /// <summary>
        ///		Performs a luck trial and returns the calculated result, using the given range.
        ///		The more luck, the better the chance to succeed at higher values.
        /// </summary>
        /// <param name="creature">
        ///		The creature of which to obtain the luck value.
        /// </param>
        /// <param name="rng">
        ///		The randomizer to use in this luck trial.
        /// </param>
        /// <param name="range">
        ///		The range to use for calculating a luck value.
        /// </param>
        /// <returns>
        ///		A random number within the given range, determined by luck.
        /// </returns>
        public static int DoLuckTrialForBonusValue(CreatureComponent creature, IRandomNumberGenerator rng, Range<int> range)
            => DoLuckTrialForBonusValue(creature, rng, range, NullBonus.Instance);

        /// <summary>
        ///		Performs a luck trial and returns the calculated result, using the given range.
        ///		The more luck, the better the chance to succeed at higher values.
        /// </summary>
        /// <param name="creature">
        ///		The creature of which to obtain the luck value.
        /// </param>
        /// <param name="rng">
        ///		The randomizer to use in this luck trial.
        /// </param>
        /// <param name="range">
        ///		The range to use as the basis for calculating a luck value.
        /// </param>
        /// <param name="attributeBonus">
        ///		The bonus to apply to the luck value on this luck trial.
        /// </param>
        /// <returns>
        ///		A random number within the given range, determined by luck.
        /// </returns>
        public static int DoLuckTrialForBonusValue(CreatureComponent creature, IRandomNumberGenerator rng, Range<int> range, IBonus attributeBonus)
        {
            // A scalar range returns Min without drawing from the rng.
            if (range.IsScalar)
                return range.Min;

            return DoLuckTrialForRange(creature, rng, range, attributeBonus);
        }
    }
}
