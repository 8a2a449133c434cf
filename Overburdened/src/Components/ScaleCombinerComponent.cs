/*
 * Each update overwrites a shared scale wrapper with the flip component's scale plus the stretch
 * component's scale, so both sprite effects drive one sprite scale.
 */
using Microsoft.Xna.Framework;


namespace Overburdened.Components
{
	public class ScaleCombinerComponent : SolvaRel.Framework.UpdateableComponent
	{
		public const string DefaultName = "ScaleCombiner";
		public const string EntityKey = "ScaleCombiner";

		public ScaleCombinerComponent(SolvaRel.Utility.Wrapper<Vector2> scale, SpriteFlipComponent flip, SpriteStretchComponent stretch)
		{
			Name = DefaultName;
			SolvaRel.Utility.NonNullable.Set(ref Scale, scale);
			SolvaRel.Utility.NonNullable.Set(ref Flip, flip);
			SolvaRel.Utility.NonNullable.Set(ref Stretch, stretch);
		}

		public readonly SolvaRel.Utility.Wrapper<Vector2> Scale;
		public readonly SpriteFlipComponent Flip;
		public readonly SpriteStretchComponent Stretch;

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			// Adding works because flip scale rests at one and stretch scale is an offset around
			// zero: (0.9, 1) plus (0.25, -0.25) gives (1.15, 0.75).
			Scale.Value = Flip.Scale.Value + Stretch.Scale.Value;
		}
	}
}
