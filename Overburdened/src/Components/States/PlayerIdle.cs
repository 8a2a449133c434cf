/*
 * Handles the player's directional input while standing still. A press starts a move to the next
 * tile, lets an interaction on that tile decide the outcome, phases the player through a wall, or
 * counts toward bumping a blocked wall. A bump is only reported after the same blocked direction
 * has been pushed for three quarters of a move's duration, tracked by firstHitWallTimer and
 * FirstHitWallDirection. Every transition goes through the private ChangeToState, which records
 * whether OnEnter should reset that timer the next time this state is entered. HitSameWall and
 * LastHitWallDirection count consecutive bumps in one direction and decide when phasing is
 * allowed.
 */
using System;
using SolvaRel.Framework;
using SolvaRel.Physics;
using SolvaRel.Sound;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;

namespace Overburdened.Components.States
{
    public class PlayerIdle : PlayerState
    {
        public const string MachineKey = "Idle";

        public PlayerIdle()
        {
            // The first entry into the state resets the bump timer.
            RestartFirstHitWallTimer = true;
            FirstHitWallDirection = Direction.None;
        }

        /// <summary>
        /// The interval is MovementTime × 3/4, so if a move took 400 ms a blocked direction would
        /// have to be held for 300 ms. The timer is only advanced in HandleHitWallTimeBlocked, so
        /// it counts only frames spent pushing the same blocked direction.
        /// </summary>
        private readonly TimerComponent firstHitWallTimer = new TimerComponent(TimeSpan.FromSeconds(PlayerComponent.MovementTime.TotalSeconds * 3.0 / 4.0), false, null, TimerComponent.AutoComplete.Continue);

        private bool RestartFirstHitWallTimer { get; set; }
        private Direction FirstHitWallDirection { get; set; }
        /// <summary>
        /// Counts consecutive bumps in LastHitWallDirection; a real step or a phase resets it to 0.
        /// </summary>
        public int HitSameWall { get; private set; }
        public Direction LastHitWallDirection { get; private set; }

        protected override void OnEnter()
        {
            base.OnEnter();

            // The flag comes from the transition that last left this state. After a HitWall
            // transition it is false, so the timer stays finished and the remembered direction is
            // kept, and pushing on in that direction bumps again without another wait.
            if (RestartFirstHitWallTimer)
            {
                RestartFirstHitWallBlock(Direction.None);
            }
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            var move = GatherTargetMovementInfo();
            if (move.Pressed)
            {
                HandleDirection(gameTime, move.Direction);
            }
        }

        public void HandleDirection(GameTime gameTime, Direction direction)
        {
            // A free tile is tried first, then phasing. Only when neither succeeds does the press
            // count toward a bump.
            if (CanMoveTowards(direction))
            {
                HandleMoveTowards(direction);
            }
            else if (!CanPhaseThroughWall(direction))
            {
                HandleHitWallTimeBlocked(gameTime, direction);
            }
        }

        private void HandleMoveTowards(Direction direction)
        {
            var target = MovementComponent.CalculateTarget(Player.Movement.Point, direction);

            if (Player.Creature.Dungeon.IsOccupiedTile(target, out EntityBase entity))
            {
                var interaction = entity.GetComponent("Interaction") as InteractionComponent;
                if (interaction != null)
                {
                    var result = interaction.MovementInteraction(Player);
                    // None cancels the step without a bump. HitWall plays a bump with sound off.
                    // Any other result lets the move go ahead below.
                    switch (result)
                    {
                        case InteractionResult.None:
                            RestartFirstHitWallTimer = true;
                            return;

                        case InteractionResult.HitWall:
                            HandleHitWall(direction, false);
                            // HandleHitWall's ChangeToState stored false; setting the flag
                            // afterwards overrides that, so the next OnEnter restarts the bump
                            // timer.
                            RestartFirstHitWallTimer = true;
                            return;
                    }
                }
            }

            HandleStartMoveTowards(direction);
        }

        private void HandleStartMoveTowards(Direction direction)
        {
            var movement = Player.Movement;
            var creature = Player.Creature;
            var dungeon = creature.Dungeon;

            var effect = dungeon.CurrentProfile.DustEffect;
            if (!string.IsNullOrWhiteSpace(effect))
            {
                dungeon.Effects.CreateEffect(movement.Point, effect, Flip.None);
            }

            Player.PlayMoveSound();
            movement.StartToMove(direction);
            creature.Flip.LastDirection = direction;
            // A real step ends the bump streak, so phasing needs three fresh bumps.
            HitSameWall = 0;

            // Passing true makes the return to Idle after this move start a fresh bump wait.
            ChangeToState(PlayerMove.MachineKey, true);
        }

        private void HandleHitWallTimeBlocked(GameTime gameTime, Direction direction, bool playSound = true)
        {
            // There are four cases. Finished with the same direction bumps. Finished with a new
            // direction, or unfinished with a new direction, restarts the wait for that direction.
            // Unfinished with the same direction only advances the timer. For example, holding
            // right against a wall restarts once, advances each frame until finished, then bumps.
            if (firstHitWallTimer.IsFinished)
            {
                if (FirstHitWallDirection == direction)
                {
                    HandleHitWall(direction, playSound);
                }
                else
                {
                    RestartFirstHitWallBlock(direction);
                }
            }
            else if (FirstHitWallDirection == direction)
            {
                firstHitWallTimer.Update(gameTime);
            }
            else
            {
                RestartFirstHitWallBlock(direction);
            }
        }

        private void RestartFirstHitWallBlock(Direction direction)
        {
            FirstHitWallDirection = direction;
            firstHitWallTimer.Restart();
        }

        private void HandleHitWall(Direction direction, bool playSound = true)
        {
            // A bump in a new direction starts the count at 1, and repeats add 1 each, so three
            // bumps to the right give HitSameWall = 3.
            if (LastHitWallDirection != direction)
            {
                LastHitWallDirection = direction;
                HitSameWall = 1;
            }
            else
            {
                HitSameWall++;
            }

            var state = Machine.GetState("HitWall") as PlayerHitWall;
            state.Direction = direction;

            Player.Creature.Flip.LastDirection = direction;
            ChangeToState("HitWall", false);

            state.PlaySound = playSound;
        }

        private bool CanPhaseThroughWall(Direction direction)
        {
            // Requires at least three earlier bumps in this same direction, so the fourth push
            // after three bumps to the right is the one that phases.
            if (Player.CanPhaseThroughWalls && HitSameWall >= 3 && LastHitWallDirection == direction)
            {
                var movement = Player.Movement;
                var creature = Player.Creature;
                var dungeon = creature.Dungeon;

                var target0 = MovementComponent.CalculateTarget(movement.Point, direction);
                // The check is made from target0, one tile over. The landing tile target1, two
                // tiles away, only has to pass IsValidTile.
                if (CanMoveTowards(dungeon, target0, direction))
                {
                    var target1 = MovementComponent.CalculateTarget(target0, direction);
                    if (dungeon.IsValidTile(target1))
                    {
                        dungeon.Effects.CreateEffect(movement.Point, PlayerState.EffectPhaseThroughWalls, creature.Flip.Flip);
                        AudioSystem.Play(Player.SoundPhase, OverburdenedGame.CategorySound);

                        // Point is set directly, so the player lands at once without entering the
                        // Move state. The bump streak and the bump timer are both cleared.
                        movement.Point = target1;
                        HitSameWall = 0;
                        RestartFirstHitWallBlock(Direction.None);
                        return true;
                    }
                }
            }

            return false;
        }

        private void ChangeToState(string key, bool restartFirstHitWallTimer = true)
        {
            // Stored for OnEnter, so it affects the next entry into this state, not the current
            // frame.
            RestartFirstHitWallTimer = restartFirstHitWallTimer;
            Machine.ChangeToState(key);
        }
    }
}
