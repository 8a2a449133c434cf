/*
 * Builds the level exit: an entity with interaction, point and sprite components, whose sprite
 * draws the pixel texture with an empty sprite at the point's position. Moving into the exit
 * returns MoveTowards, and reaching it tells the player the end of the level was reached.
 */
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Physics;
using SolvaRel.Utility;

using Microsoft.Xna.Framework;

namespace Overburdened.Components
{
	public class StairsComponent : InteractionComponent
	{
		public StairsComponent() : base(null, null)
		{
			// The handlers are set here because C# doesn't allow instance methods to be passed in
			// the base constructor call.
			MovementHandler = MoveImplementation;
			ReachedHandler = ReachedImplementation;

			Point = new PointComponent();
			Sprite = new SpriteComponent(Pixel.Instance.Value.Texture, SolvaRel.Graphics.Sprite.Empty, new Instance(Point.Position));
		}

		public static StairsComponent CreateEntity()
		{
			var interactable = new StairsComponent();
			var stairs = new Entity(0, 0, 0);

			stairs.AddComponent("Interaction", interactable);
			stairs.AddComponent("Point", interactable.Point);
			stairs.AddComponent("Sprite", interactable.Sprite);

			return interactable;
		}

		private InteractionResult MoveImplementation(PlayerComponent player)
		{
			return InteractionResult.MoveTowards;
		}

		private void ReachedImplementation(PlayerComponent player)
		{
			player.OnEndOfLevelReached();
		}

		public PointComponent Point { get; private set; }
		public SpriteComponent Sprite { get; private set; }
	}
}
