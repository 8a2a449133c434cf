using System.Xml.Serialization;
using SolvaRel.Utility.Maths;

namespace Overburdened.Components.Items.Skills {
    [XmlRoot("Bonus")]
    public class BonusItemEventSkill : ItemEventSkill {
        /// <summary>
        /// Gets or sets whether this bonus is in percentage.
        /// </summary>
        public bool IsPercentage { get; set; }

        /// <summary>
        /// Gets or sets the amount of bonus.
        /// </summary>
        public Range<int> Amount { get; set; }

        /// <summary>
        /// Only BonusEventContext accepts this skill; any other context returns false and is left
        /// unchanged. Amounts are added rather than assigned, so several skills stack within one
        /// event.
        /// </summary>
        protected override bool TakeEffect(string name, CreatureComponent affectedCreature, ItemEventContext context) {
            var ctxt = context as BonusEventContext;

            if (ctxt != null) {
                int amount = DetermineAmount(affectedCreature, context, Amount);

                // The same determined amount goes either to the percentage gain or to the flat
                // gain, never to both.
                if (IsPercentage) {
                    ctxt.PercentageGain += amount;
                } else {
                    ctxt.Gain += amount;
                }

                return true;
            }

            return false;
        }
    }
}
