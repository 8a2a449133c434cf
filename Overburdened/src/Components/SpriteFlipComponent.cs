/*
 * Animates a sprite turning to face left or right. Setting LastDirection to a new Left or Right
 * value starts a 0.15 s timer that narrows the x scale. When the timer finishes, the target flip
 * is written to the sprite instance and the scale returns to one. StopFlip cancels the animation
 * and applies the facing at once.
 */
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Physics;
using SolvaRel.Utility;

using Microsoft.Xna.Framework;

using System;

namespace Overburdened.Components
{
	public class SpriteFlipComponent : UpdateableComponent
	{
		public const string DefaultName = "SpriteFlip";
		public const string EntityKey = "SpriteFlip";

		public static readonly TimeSpan FlipTime = TimeSpan.FromSeconds(0.15);
		public const float MaxScaleChange = 0.5f;

		private Instance instance = Instance.Empty;

		private readonly TimerComponent timer = new TimerComponent(FlipTime);

		private Direction? lastDirection = null;

		public SpriteFlipComponent()
		{
			Name = DefaultName;
			Scale = new Wrapper<Vector2>(Vector2.One);
			Flip = Flip.None;

			timer.OnComplete = TimerComponent.AutoComplete.Stop;
			timer.OnFinish = t =>
			{
				Flip = TargetFlip;
				Instance.Flip = Flip;

				Scale.Value = Vector2.One;
			};
		}

		public override void Update(GameTime gameTime)
		{
			timer.Update(gameTime);

			if (timer.IsStarted)
			{
				var halfCompletion = timer.Completion;
				// Traced: completion 0.2 gives a diff of 0.05 and x 0.95; completion 0.8 gives a
				// diff of 0.2 and x 0.7.
				var completionDiff = MaxScaleChange * (halfCompletion / 2.0f);

				if (halfCompletion < 0.5f)
				{
					Scale.Value = new Vector2(1.0f - completionDiff, 1);
				}
				else
				{
					Scale.Value = new Vector2(0.5f + completionDiff, 1);
				}
			}
		}

		private void OnLastDirectionChange()
		{
			if (LastDirection == null)
				return;

			// Any direction other than Left or Right keeps the current facing.
			switch (LastDirection.Value)
			{
				case Direction.Left:
					RestartFlipOnDirectionChange(SolvaRel.Utility.Flip.None);
					break;
				case Direction.Right:
					RestartFlipOnDirectionChange(SolvaRel.Utility.Flip.Horizontal);
					break;
			}
		}

		private void RestartFlipOnDirectionChange(Flip requiredFlip)
		{
			// Already facing the right way, so no flip is started; an active flip toward the other
			// side is cancelled.
			if (Flip != requiredFlip)
			{
				TargetFlip = requiredFlip;
				timer.Restart();
			}
			else if (TargetFlip != requiredFlip)
			{
				TargetFlip = requiredFlip;
				timer.Stop();
				Scale.Value = Vector2.One;
			}
		}

		public void StopFlip(Direction? newDirection)
		{
			timer.Stop();

			// Writes the field, not the property, so this doesn't start another flip.
			lastDirection = newDirection;
			if (newDirection != null)
			{
				Flip = TargetFlip = (newDirection.Value == Direction.Right ? Flip.Horizontal : Flip.None);
			}
			else
			{
				// Without a direction, the pending target is applied at once.
				Flip = TargetFlip;
			}

			Instance.Flip = Flip;

			Scale.Value = Vector2.One;
		}

		public Instance Instance
		{
			get { return instance; }
			set { NonNullable.Set(ref instance, value); }
		}

		public Wrapper<Vector2> Scale { get; private set; }

		public Flip Flip { get; set; }
		public Flip TargetFlip { get; private set; }

		public Direction? LastDirection
		{
			get { return lastDirection; }
			set
			{
				var oldDirection = lastDirection;
				lastDirection = value;

				// Setting the same direction again doesn't restart the animation.
				if (oldDirection != lastDirection)
				{
					OnLastDirectionChange();
				}
			}
		}
	}
}
