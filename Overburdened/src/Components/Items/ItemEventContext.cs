/*
 * Carries the creature and the optional target that an item event concerns, together with the
 * random number generator that skills roll with. The generator comes from the game's service
 * container when the context is built. Reset and SetUp change only Creature and Target and leave
 * the generator in place, so one instance can be reused across events. Empty is a single shared
 * instance.
 */
using SolvaRel;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;

namespace Overburdened.Components.Items
{
    public class ItemEventContext
    {
        private IRandomNumberGenerator rng;

        public static readonly ItemEventContext Empty = new ItemEventContext();

        public CreatureComponent Creature { get; set; }
        public CreatureComponent Target { get; set; }
        public IRandomNumberGenerator Rng { get { return rng; } set { NonNullable.Set(ref rng, value); } }

        public ItemEventContext()
        {
            rng = Game.Instance.Services.GetService<IRandomNumberService>();
        }

        public void SetUp(CreatureComponent creature, CreatureComponent target)
        {
            Creature = creature;
            Target = target;
        }

        /// <summary>
        /// Virtual so that derived contexts can clear their own fields as well, and the generator
        /// is kept.
        /// </summary>
        public virtual void Reset()
        {
            Creature = null;
            Target = null;
        }
    }
}
