/*
 * Shakes a shared position wrapper around a rest point for a set time. A long timer spans the
 * whole shake, and a shorter, self-resetting timer marks each hop. Each time the short timer
 * fires, a new random target is picked around the rest point, and Update interpolates toward it.
 * When the long timer finishes, both timers stop and the position returns to the rest point.
 */
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;

using Microsoft.Xna.Framework;

using System;

namespace Overburdened.Components
{
	public class ShakeComponent : SolvaRel.Framework.UpdateableComponent
	{
		public const string DefaultName = "Shake";

		private readonly IRandomNumberGenerator rng;
		private Wrapper<Vector2> position = Wrapper<Vector2>.Instance.Value;
		private readonly TimerComponent timer = new TimerComponent();
		private readonly TimerComponent timerFrequency = new TimerComponent();

		public ShakeComponent()
		{
			Name = DefaultName;
			rng = OverburdenedGame.AppearanceRng;

			timer.OnFinish = OnFinish;
			timerFrequency.OnFinish = OnFinishFrequency;
			timerFrequency.OnComplete = TimerComponent.AutoComplete.Reset;
		}

		public void Start(ShakeProperties shakeProperties)
		{
			Start(shakeProperties.Seconds, shakeProperties.MaxDistance, shakeProperties.Frequency);
		}

		public void Start(float seconds, float maxDistance, float frequency)
		{
			// Only a fresh shake records the rest point; restarting mid-shake keeps the original,
			// so the sprite doesn't settle at a displaced spot.
			if (!timer.IsStarted)
			{
				PositionStart = Position;
			}

			timer.Interval = TimeSpan.FromSeconds(seconds);
			// Frequency is the number of hops per shake: 1 second at frequency 4 picks a new
			// target every 0.25 s. Zero gives a maximal interval, so only the first target is
			// used.
			timerFrequency.Interval = frequency == 0 ? TimeSpan.MaxValue : TimeSpan.FromSeconds(seconds / frequency);

			timer.Restart();
			timerFrequency.Restart();

			MaxDistance = maxDistance;
			// Picks the first target now rather than one hop later.
			OnFinishFrequency(timerFrequency);
		}

		private void OnFinish(TimerComponent t)
		{
			timer.Stop();
			timerFrequency.Stop();
			Position.Value = PositionStart;
		}

		private void OnFinishFrequency(TimerComponent t)
		{
			float distance = timer.CompletionInverse * MaxDistance;
			var direction = rng.NextFloatBetween(0, 360).UnitFromDegrees();

			// Each hop begins where the position currently is, not at the last target, so the
			// motion has no jumps.
			PositionFrequencyStart = Position;
			// Targets are offsets from the rest point, not from the current position, so repeated
			// hops don't drift.
			PositionFrequency = PositionStart + direction * distance;
		}

		public override void Update(GameTime gameTime)
		{
			timerFrequency.Update(gameTime);
			timer.Update(gameTime);

			if (timer.IsStarted)
			{
				Position.Value = Vector2.Lerp(PositionFrequencyStart, PositionFrequency, timerFrequency.Completion);
			}
		}

		public Wrapper<Vector2> Position
		{
			get { return position; }
			set { SolvaRel.Utility.NonNullable.Set(ref position, value); }
		}

		private Vector2 PositionStart { get; set; }

		private Vector2 PositionFrequencyStart { get; set; }
		private Vector2 PositionFrequency { get; set; }

		private float MaxDistance { get; set; }
	}
}
