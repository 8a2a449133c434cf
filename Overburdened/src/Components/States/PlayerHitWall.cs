/*
 * Plays the player's bump against a blocked cell in two timed phases. Setting Direction records
 * the current position and a target 30% of the way to the next cell. On entering, the hit phase
 * eases toward that target while a perpendicular squash runs. When the hit phase ends, an optional
 * sound plays, the position snaps to the target and recovery starts. Recovery moves back linearly,
 * snaps to the start position and returns to Idle.
 */
using SolvaRel.Physics;
using SolvaRel.Sound;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;

using Microsoft.Xna.Framework;

using System;

namespace Overburdened.Components.States
{
	public class PlayerHitWall : PlayerState
	{
		public const string MachineKey = "HitWall";
		public const Single HitMovementCap = 0.3f;

		/// <summary>
		/// Each phase lasts 0.45 of a normal move, and the squash spans both phases: if a move took
		/// 0.2 s, each phase would take 0.09 s and the squash 0.18 s.
		/// </summary>
		private static readonly TimeSpan CappedMovementTime = TimeSpan.FromSeconds(PlayerComponent.MovementTime.TotalSeconds * HitMovementCap * 1.5);
		private static readonly TimeSpan StretchTime = TimeSpan.FromSeconds(CappedMovementTime.TotalSeconds * 2.0);

		private readonly TimerComponent timerHit = new TimerComponent(CappedMovementTime, false, null, TimerComponent.AutoComplete.Stop);
		private readonly TimerComponent timerRecover = new TimerComponent(CappedMovementTime, false, null, TimerComponent.AutoComplete.Stop);

		private Vector2 currentPosition;
		private Direction direction;
		private Vector2 targetPosition;

		public PlayerHitWall()
		{
			timerHit.OnFinish = (t) =>
				{
					if (PlaySound)
					{
						AudioSystem.Play(Player.SoundHitWall, OverburdenedGame.CategorySound, 1.0f, 0.0f, OverburdenedGame.AppearanceRng.NextFloatBetween(-0.075f, 0.075f));
					}

					Player.Movement.Position.Value = targetPosition;
					timerRecover.Restart();
				};
			timerRecover.OnFinish = (t) =>
				{
					Player.Movement.Position.Value = currentPosition;
					Machine.ChangeToState("Idle");
				};

			PlaySound = true;
		}

		protected override void OnEnter()
		{
			base.OnEnter();

			// This is reset on every entry, so silencing the bump means setting it false after
			// entering.
			PlaySound = true;

			timerHit.Restart();

			var stretch = Player.Creature.Stretch;
			stretch.Easing = Ease.ExponentialIn;
			// A sideways hit passes Vertical, which makes the stretch narrow x and grow y; a
			// vertical hit does the opposite.
			if ((Direction & Direction.Horizontal) != 0)
			{
				stretch.Activate(StretchTime, Direction.Vertical);
			}
			else
			{
				stretch.Activate(StretchTime, Direction.Horizontal);
			}
		}

		protected override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			// Recovery is updated first, so a recovery that the hit phase starts in this frame
			// only begins moving on the next frame.
			UpdateTimer(gameTime, timerRecover, targetPosition, currentPosition, Ease.Linear);
			UpdateTimer(gameTime, timerHit, currentPosition, targetPosition, Ease.CubicIn);
		}

		private void UpdateTimer(GameTime gameTime, TimerComponent timer, Vector2 current, Vector2 target, Func<Single, Single, Single, Single> ease)
		{
			timer.Update(gameTime);

			if (timer.IsStarted)
			{
				// targetPosition already holds the 30% offset, so the difference is used as is.
				// From 0 to a 10-unit target point 3 away, the sprite moves smoothly to 3 by the
				// time the phase ends.
				var diff = target - current;
				Player.Movement.Position.Value = current + (diff * ease(timer.Completion, 0, 1));
			}
		}

		public Direction Direction
		{
			get { return direction; }
			set
			{
				Enum<Direction>.SetDefinedValue(ref direction, value, "Direction");

				// Direction must be set before entering, because OnEnter and both phases use the
				// positions computed here.
				currentPosition = Player.Movement.Position;
				var target = MovementComponent.CalculateTarget(Player.Movement.Point, value);
				targetPosition = PointComponent.PointToPosition(target);
				targetPosition = currentPosition + ((targetPosition - currentPosition) * HitMovementCap);
			}
		}

		public Boolean PlaySound { get; set; }
	}
}
