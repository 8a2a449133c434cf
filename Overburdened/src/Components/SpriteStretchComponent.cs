/*
 * Briefly squashes and stretches a sprite. The scale wrapper holds an offset from zero, which
 * eases out to a target and back over the given interval and is reset when the timer finishes. A
 * horizontal direction changes x by factorStretch and y by factorSqueeze; a vertical one swaps the
 * axes.
 */
using SolvaRel.Framework;
using SolvaRel.Physics;
using SolvaRel.Utility;

using Microsoft.Xna.Framework;

using System;

namespace Overburdened.Components
{
	public class SpriteStretchComponent : UpdateableComponent
	{
		public const string DefaultName = "SpriteStretch";
		public const string EntityKey = "SpriteStretch";

		public const float DefaultFactor = 0.25f;
		private readonly TimerComponent timer;
		private Wrapper<Vector2> scale;

		private Vector2 startScale;
		private Vector2 endScale;

		private EasingFunction easing = Ease.ExponentialIn;


		public SpriteStretchComponent()
		{
			Name = DefaultName;

			Scale = new Wrapper<Vector2>();
			timer = new TimerComponent(TimerComponent.MinInterval, false, (t) => { Scale.Value = startScale; }, TimerComponent.AutoComplete.Stop);
		}

		public void Activate(TimeSpan interval, Direction direction, float factorStretch = DefaultFactor, float factorSqueeze = -DefaultFactor)
		{
			// startScale is only ever set to zero, so a restart mid-run first snaps the offset
			// back to zero.
			if (timer.IsStarted)
			{
				Scale.Value = startScale;
			}
			else
			{
				startScale = Vector2.Zero;
			}

			if ((direction & Direction.Horizontal) != 0)
			{
				endScale = new Vector2(factorStretch, factorSqueeze);
			}
			else if ((direction & Direction.Vertical) != 0)
			{
				endScale = new Vector2(factorSqueeze, factorStretch);
			}

			timer.Interval = interval;
			timer.Restart();
		}

		public override void Update(GameTime gameTime)
		{
			timer.Update(gameTime);

			if (timer.IsStarted)
			{
				// These locals shadow the fields, which are read below through this.
				Vector2 startScale;
				Vector2 endScale;

				Single completion = timer.Completion * 2.0f;

				// Each half gets its own eased 0-to-1 progress; with the defaults, a horizontal
				// stretch at Completion 0.25 is eased half-progress from (0, 0) toward (0.25,
				// -0.25).
				if (timer.Completion < 0.5)
				{
					startScale = this.startScale;
					endScale = this.endScale;
				}
				else
				{
					startScale = this.endScale;
					endScale = this.startScale;

					completion -= 1.0f;
				}

				Scale.Value = Vector2.Lerp(
					startScale,
					endScale,
					Easing(completion, 0, 1));
			}
		}

		public EasingFunction Easing
		{
			get { return easing; }
			set { NonNullable.Set(ref easing, value); }
		}

		public Wrapper<Vector2> Scale
		{
			get { return scale; }
			set { NonNullable.Set(ref scale, value); }
		}

		public bool IsStarted { get { return timer.IsStarted; } }
		public TimeSpan Interval { get { return timer.Interval; } set { timer.Interval = value; } }
	}
}
