/*
 * Checks a creature against two tag sets: every MustHave tag must be present and no CantHave tag
 * may be. Both checks share MeetsTagRequirements, where existance chooses which way a match fails.
 */
using SolvaRel.Utility;

namespace Overburdened.Components
{
    public class TagRequirements
    {
        public static readonly TagRequirements None = new TagRequirements();
        private Tags mustHave = Tags.None;
        private Tags cantHave = Tags.None;

        public bool RequirementsMet(CreatureComponent creature)
        {
            return MeetsMustHaveRequirements(creature) && MeetsCantHaveRequirements(creature);
        }

        private bool MeetsMustHaveRequirements(CreatureComponent creature)
        {
            return MeetsTagRequirements(creature, MustHave, false);
        }

        private bool MeetsCantHaveRequirements(CreatureComponent creature)
        {
            return MeetsTagRequirements(creature, CantHave, true);
        }

        /// <summary>
        /// An empty set always passes. A null creature fails the must-have check (existance false)
        /// and passes the can't-have check (existance true). Example: with MustHave {undead} and
        /// CantHave {boss}, a creature tagged {undead, boss} passes the first check but fails the
        /// second.
        /// </summary>
        private static bool MeetsTagRequirements(CreatureComponent creature, Tags tags, bool existance)
        {
            if (tags.Strings.Count > 0)
            {
                if (creature == null)
                {
                    return existance;
                }

                foreach (var str in tags.Strings) {
                    if (creature.Tags.Strings.Contains(str) == existance)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public Tags MustHave
        {
            get => mustHave;
            set => NonNullable.Set(ref mustHave, value);
        }

        public Tags CantHave
        {
            get => cantHave;
            set => NonNullable.Set(ref cantHave, value);
        }
    }
}
