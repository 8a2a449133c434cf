using SolvaRel.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace SolvaRel.Graphics
{
	/// <summary>
	/// A sprite graphic component, which is a <see cref="GraphicComponent"/> for a single <see cref="Sprite"/>.
	/// </summary>
	public abstract class SpriteGraphicComponent : GraphicComponent
	{
		/// <summary>
		/// Creates a new sprite graphic component without a specific sprite..
		/// </summary>
		public SpriteGraphicComponent() : this(Instance.Empty)
		{
		}

		/// <summary>
		/// Creates a new sprite graphic component for the given sprite.
		/// </summary>
		/// <param name="instance">THe <see cref="Instance"/>.</param>
		public SpriteGraphicComponent(Instance instance) : base(instance)
		{
			// Requires a SpriteBatch to be registered as a game service before any sprite
			// component is created; the setter throws if none is found.
			SpriteBatch = Game.Instance.Services.GetService<SpriteBatch>();
		}

		[XmlIgnore]
		/// <summary>
		/// Gets or sets the sprite batch to draw with.
		/// 
		/// This property is not serialized as the instance would try to serialize its texture.
		/// You normally set the <see cref="SolvaRel.Framework.Game.GraphicsDevice"/> anyway.
		/// </summary>
		public SpriteBatch SpriteBatch
		{
			get
			{
				return spriteBatch;
			}
			set
			{
				Throw.ArgumentNull.IsNull(value, "SpriteBatch");
				spriteBatch = value;
			}
		}

		protected void DrawSpriteInstance(Texture2D texture, Sprite sprite, Instance instance)
		{
			// World space drawing uses the instance position and scale around the sprite origin.
			spriteBatch.Draw(texture, instance.Position, sprite.Source, instance.Color, instance.Rotation, sprite.Origin, instance.Scale, instance.Flip.ToSpriteEffects(), instance.Depth);
		}

		protected void DrawSpriteInstanceInScreenSpace(Texture2D texture, Sprite sprite, Instance instance, Rectangle destination)
		{
			// Screen space drawing stretches to the destination and ignores the instance position
			// and scale, but still applies rotation around the sprite origin.
			spriteBatch.Draw(texture, destination, sprite.Source, instance.Color, instance.Rotation, sprite.Origin, instance.Flip.ToSpriteEffects(), instance.Depth);
		}

		SpriteBatch spriteBatch;
	}
}
