/*
 * Draws a sprite with a second texture behind it as a tinted border. For each instance, the border
 * texture is drawn first with the same sprite source and BorderColor in place of the instance
 * colour. The colour is then restored and the normal texture is drawn over it. World-space and
 * screen-space drawing both follow this order; the screen-space path uses a zero origin, so
 * rotation turns about the destination's top-left corner.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;

namespace Overburdened.Components
{
	public class BorderedSpriteComponent : SpriteComponent
	{
		public const string         DefaultName = "BorderedSprite";
		
		private Asset<Texture2D>     bordersTexture;
		
		
		
		public BorderedSpriteComponent(Asset<Texture2D> texture, Asset<Texture2D> bordersTexture, Instance instance) :
			this(texture, bordersTexture, Sprite.Empty, instance)
		{
		}
		
		public BorderedSpriteComponent(Asset<Texture2D> texture, Asset<Texture2D> bordersTexture, Sprite sprite) :
			this(texture, bordersTexture, sprite, Instance.Empty)
		{
		}
		
		public BorderedSpriteComponent(Asset<Texture2D> texture, Asset<Texture2D> bordersTexture, Sprite sprite, Instance instance) :
			base(texture, sprite, instance)
		{
			Initialize(bordersTexture);
		}
		
		public BorderedSpriteComponent(Asset<SpriteSheet> spriteSheet, Asset<Texture2D> bordersTexture, string key) :
			this(spriteSheet,bordersTexture, key, Instance.Empty)
		{
		}
		
		public BorderedSpriteComponent(Asset<SpriteSheet> spriteSheet, Asset<Texture2D> bordersTexture, string key, Instance instance) :
			base(spriteSheet, key, instance)
		{
			Initialize(bordersTexture);
		}
		
		/// <summary>
		/// Both the texture-based and the sprite-sheet-based constructors call this after the base
		/// class has set up the main texture; borders start white, so they show in the border
		/// texture's own colours.
		/// </summary>
		private void Initialize(Asset<Texture2D> bordersTexture)
		{
			Name = DefaultName;
			
			BordersTexture = bordersTexture;
			BorderColor    = Color.White;
		}
		
		
		
		protected override void DrawInstance(GameTime gameTime, Instance instance)
		{
			// The instance is changed in place, so its colour must be saved here and put back
			// before the main texture is drawn, or the main sprite would also be tinted with
			// BorderColor.
			Color originalColor = PrepareBorderInstance(instance);
			
			DrawSpriteInstance(BordersTexture, Sprite, instance);
			
			instance.Color = originalColor;
			
			base.DrawInstance(gameTime, instance);
		}
		
		protected override void DrawInstanceInScreenSpace(GameTime gameTime, Instance instance, Rectangle destination)
		{
			Color originalColor = PrepareBorderInstance(instance);
			
			DrawSpriteInScreenSpaceWithoutOrigin(BordersTexture, instance, destination);
			
			instance.Color = originalColor;
			
			// Both layers use the same Sprite.Source rectangle, so the border texture must share
			// the main texture's layout for the right region to be drawn.
			DrawSpriteInScreenSpaceWithoutOrigin((Asset<Texture2D>)Texture, instance, destination);
		}
		
		private void DrawSpriteInScreenSpaceWithoutOrigin(Asset<Texture2D> texture, Instance instance, Rectangle destination)
		{
			SpriteBatch.Draw(texture, destination, Sprite.Source, instance.Color, (float)instance.Rotation, Vector2.Zero, instance.Flip.ToSpriteEffects(), instance.Depth);
		}
		
		private Color PrepareBorderInstance(Instance instance)
		{
			Color originalColor = instance.Color;
			instance.Color = BorderColor;
			return originalColor;
		}
		
		
		
		public Asset<Texture2D> BordersTexture
		{
			get { return bordersTexture; }
			set { Asset.NonNullable.Set(ref bordersTexture, value, "value", ""); }
		}
		
		public Color BorderColor
		{
			get;
			set;
		}
	}
}
