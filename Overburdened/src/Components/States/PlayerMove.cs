/*
 * Advances the player's tile-to-tile movement each frame. Once the movement stops, it returns the
 * machine to Idle and then triggers the arrival interaction of any entity on the reached tile that
 * has an Interaction component.
 */
using SolvaRel.Framework;
using Microsoft.Xna.Framework;

namespace Overburdened.Components.States
{
    public class PlayerMove : PlayerState
    {
        public const string MachineKey = "Move";

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            var movement = Player.Movement;
            movement.Update(gameTime);

            if (!movement.IsMoving)
            {
                // Idle is requested before the arrival interaction runs.
                Player.Machine.ChangeToStateValue(PlayerIdle.MachineKey);
                if (Player.Creature.Dungeon.IsOccupiedTile(movement.Point, out EntityBase entity))
                {
                    var interaction = entity.GetComponent("Interaction") as InteractionComponent;
                    if (interaction != null)
                    {
                        interaction.ReachedInteraction(Player);
                    }
                }
            }
        }
    }
}
