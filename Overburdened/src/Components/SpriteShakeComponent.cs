/*
 * Nudges a position out and back along a direction. In the first half of the timer, it moves from
 * its rest point toward an offset of random length; the second half brings it back. The timer's
 * finish restores the rest point.
 */
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Physics;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;

using Microsoft.Xna.Framework;

using System;

namespace Overburdened.Components
{
	public class SpriteShakeComponent : UpdateableComponent
	{
		public const string DefaultName = "SpriteShake";
		public const string EntityKey = "SpriteShake";

		private readonly TimerComponent timer;
		private Wrapper<Vector2> position;

		private Vector2 startPosition;
		private Vector2 endPosition;


		public SpriteShakeComponent(Wrapper<Vector2> position, TimeSpan interval)
		{
			Name = DefaultName;

			Position = position;
			timer = new TimerComponent(interval, false, (t) => { Position.Value = startPosition; }, TimerComponent.AutoComplete.Stop);
		}

		public void Activate(Direction direction)
		{
			// Reactivating mid-shake snaps back to the rest point first, so offsets don't add up.
			if (timer.IsStarted)
			{
				Position.Value = startPosition;
			}
			else
			{
				startPosition = Position.Value;
			}

			float distance = Distance.Random(OverburdenedGame.AppearanceRng);

			Vector2 dir = direction.ToCoordinate().ToVector2();
			// For example, a distance of 3 along direction coordinate (1, 0) puts the end point 3
			// units along x.
			endPosition = startPosition + dir * distance;

			timer.Restart();
		}

		public override void Update(GameTime gameTime)
		{
			timer.Update(gameTime);

			if (timer.IsStarted)
			{
				Vector2 startPos;
				Vector2 endPos;

				// Doubling maps each half to 0..1: completion 0.75 becomes 1.5, minus 1 gives 0.5,
				// so the position is halfway back.
				Single completion = timer.Completion * 2.0f;

				if (timer.Completion < 0.5)
				{
					startPos = startPosition;
					endPos = endPosition;
				}
				else
				{
					startPos = endPosition;
					endPos = startPosition;

					completion -= 1.0f;
				}

				Position.Value = Vector2.Lerp(
					startPos,
					endPos,
					completion);
			}
		}

		public Range<float> Distance { get; set; }

		public Wrapper<Vector2> Position
		{
			get { return position; }
			set { NonNullable.Set(ref position, value); }
		}

		public bool IsStarted { get { return timer.IsStarted; } }
		public TimeSpan Interval { get { return timer.Interval; } set { timer.Interval = value; } }
	}
}
