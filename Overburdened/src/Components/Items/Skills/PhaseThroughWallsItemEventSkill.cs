/*
 * Gives the player wall phasing while items with this skill are held. Pickup increments a static
 * count shared by all instances and sets the flag on the creature's player component. Drop
 * decrements it and clears the flag only at zero, so pickups and drops must pair up.
 */
using System.Xml.Serialization;

namespace Overburdened.Components.Items.Skills
{
    [XmlRoot("PhaseThroughWalls")]
    public class PhaseThroughWallsItemEventSkill : ItemEventSkill
    {
        #region HandleEvents

        /// <seealso cref="ItemEventSkill.HandleItemPickup" />
        public override void HandleItemPickup(CreatureComponent creature)
        {
            base.HandleItemPickup(creature);
            // A static count shared by all instances; phasing is turned off only when the last
            // holder drops its item.
            ++counter;
            if (creature != null)
            {
                // A creature without a player component still changes the count but sets no flag.
                var player = creature.Entity.GetComponent(PlayerComponent.DefaultName) as PlayerComponent;
                if (player != null)
                {
                    player.CanPhaseThroughWalls = true;
                }
            }
        }

        /// <seealso cref="ItemEventSkill.HandleItemDrop" />
        public override void HandleItemDrop(CreatureComponent creature)
        {
            --counter;
            // If the creature is null when the count reaches zero, the flag keeps its last value.
            if (counter == 0 && creature != null)
            {
                var player = creature.Entity.GetComponent(PlayerComponent.DefaultName) as PlayerComponent;
                if (player != null)
                {
                    player.CanPhaseThroughWalls = false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Not tied to any creature, so pickups by any creature count toward it.
        /// </summary>
        private static int counter;
    }
}
