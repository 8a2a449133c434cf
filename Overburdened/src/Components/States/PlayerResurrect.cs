/*
 * Runs the player's death and revival. Entering the state handles the death, restarts a two-second
 * timer and raises the controller's IsActiveCounter. Update drives the timer, and its
 * FinishResurrection callback restores health, puts the Player sprite back, returns to Idle and
 * lowers the counter again.
 */
using System;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;

namespace Overburdened.Components.States
{
    public class PlayerResurrect : PlayerState
    {
        public const string MachineKey = "Resurrect";

        private readonly TimerComponent timer = new TimerComponent();

        /// <summary>
        /// The timer stops when done, so the same timer is restarted on every death.
        /// </summary>
        public PlayerResurrect()
        {
            timer = new TimerComponent(TimeSpan.FromSeconds(2.0), false, FinishResurrection, TimerComponent.AutoComplete.Stop);
        }

        protected override void OnEnter()
        {
            base.OnEnter();

            HandleDeath();
            timer.Restart();
            // Must stay paired with the decrement in FinishResurrection.
            ++Player.Controller.IsActiveCounter;
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            timer.Update(gameTime);
        }

        private void FinishResurrection(TimerComponent t)
        {
            var creature = Player.Creature;

            var health = creature.Health;
            health.Health = creature.ResurrectHealth;

            var sprite = creature.Sprite;
            var current = sprite.Source;
            // Only the frame changes: the new source keeps the current sprite sheet and selects
            // its Player entry.
            var resurrected = new SpriteSheetSource(current.SpriteSheet, "Player");
            sprite.Source = resurrected;

            Machine.ChangeToState(PlayerIdle.MachineKey);

            --Player.Controller.IsActiveCounter;
        }
    }
}
