using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SolvaRel.Assets;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;

namespace SolvaRel.Graphics
{
    /// <summary>
    /// Renders a nine-patch sprite.
    /// </summary>
    public class NinePatchSpriteComponent : SpriteGraphicComponent, IXmlDeserializationCallback
    {
        /// <summary>
        /// The default name of the nine-patch sprite component.
        /// </summary>
        public const string DefaultName = "NinePatchSprite";

        /// <summary>
        /// The backing field for the texture.
        /// </summary>
        private Asset<Texture2D> texture;

        /// <summary>
        /// The backing field for the nine-patch sprite.
        /// </summary>
        private SpriteNinePatch sprite;

        /// <summary>
        /// Initializes a new instance of the <see cref="NinePatchSpriteComponent"/> class.
        /// </summary>
        /// <param name="texture">The texture to draw the sprite from.</param>
        public NinePatchSpriteComponent(Asset<Texture2D> texture)
            : this(texture, Instance.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NinePatchSpriteComponent"/> class.
        /// </summary>
        /// <param name="texture">The texture to draw the sprite from.</param>
        /// <param name="instance">The instance to apply on the sprite.</param>
        public NinePatchSpriteComponent(Asset<Texture2D> texture, Instance instance)
            : this(texture, SpriteNinePatch.FullTexture, instance)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NinePatchSpriteComponent"/> class.
        /// </summary>
        /// <param name="texture">The texture to draw the sprite from.</param>
        /// <param name="sprite">The nine-patch sprite to draw.</param>
        public NinePatchSpriteComponent(Asset<Texture2D> texture, SpriteNinePatch sprite)
            : this(texture, sprite, Instance.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NinePatchSpriteComponent"/> class.
        /// </summary>
        /// <param name="texture">The texture to draw the sprite from.</param>
        /// <param name="sprite">The nine-patch sprite to draw.</param>
        /// <param name="instance">The instance to apply on the sprite.</param>
        public NinePatchSpriteComponent(Asset<Texture2D> texture, SpriteNinePatch sprite, Instance instance)
            : base(instance)
        {
	        // Goes through the Texture setter, so any attached sheet source is detached and null
	        // is rejected.
	        Texture = (AssetSource<Texture2D>)texture;
            Sprite = sprite;

            Initialize();
        }

        /// <summary>
        /// The recorded source from which the texture and sprite is retrieved.
        /// </summary>
        private SpriteSheetSource source = SpriteSheetSource.Invalid;

        /// <summary>
        /// Initializes a new instance of the <see cref="NinePatchSpriteComponent"/> class.
        /// </summary>
        /// <param name="spriteSheet">The sprite sheet containing the requested sprite.</param>
        /// <param name="key">The key of the requested sprite.</param>
        public NinePatchSpriteComponent(Asset<SpriteSheet> spriteSheet, string key)
            : this(spriteSheet, key, Instance.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NinePatchSpriteComponent"/> class.
        /// </summary>
        /// <param name="spriteSheet">The sprite sheet containing the requested sprite.</param>
        /// <param name="key">The key of the requested sprite.</param>
        /// <param name="instance">The instance to apply on the sprite.</param>
        public NinePatchSpriteComponent(Asset<SpriteSheet> spriteSheet, string key, Instance instance)
            : this(new SpriteSheetSource((AssetSource<SpriteSheet>)spriteSheet, key), instance)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NinePatchSpriteComponent"/> class.
        /// </summary>
        /// <param name="source">The source from which to retrieve the texture and sprite.</param>
        public NinePatchSpriteComponent(SpriteSheetSource source)
            : this(source, Instance.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NinePatchSpriteComponent"/> class.
        /// </summary>
        /// <param name="source">The source from which to retrieve the texture and sprite.</param>
        /// <param name="instance">The instance to apply on the sprite.</param>
        public NinePatchSpriteComponent(SpriteSheetSource source, Instance instance)
            : base(instance)
        {
	        // An invalid source would leave Texture and Sprite unset, so it is refused here rather
	        // than left to fail when drawing.
	        Throw.Argument.If(!source.IsValid, "Source must be valid on initialization!", "source");

            SyncSource(source);
            Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NinePatchSpriteComponent"/> class.
        /// </summary>
        public NinePatchSpriteComponent()
        {
	        Initialize();
        }

        private void Initialize()
        {
	        Name = DefaultName;
        }

        /// <summary>
        /// Draws the instanced nine-patch sprite of the component.
        /// </summary>
        /// <param name="gameTime">The current game time.</param>
        /// <param name="instance">The instance to draw.</param>
        protected internal override void DrawInstance(Microsoft.Xna.Framework.GameTime gameTime, Instance instance)
        {
            Sprite.Draw(SpriteBatch, (Texture2D)Texture, instance);
        }

        /// <summary>
        /// Draws the instanced nine-patch sprite of the component.
        /// </summary>
        /// <param name="gameTime">The current game time.</param>
        /// <param name="instance">The instance to draw.</param>
        /// <param name="destination">The destination of the draw in screen space.</param>
        protected internal override void DrawInstanceInScreenSpace(Microsoft.Xna.Framework.GameTime gameTime, Instance instance, Microsoft.Xna.Framework.Rectangle destination)
        {
            Sprite.Draw(SpriteBatch, (Texture2D)Texture, instance, destination);
        }

        /// <summary>
        /// Calculates the hint size of the component.
        /// </summary>
        /// <returns>The hint size.</returns>
        public override Size CalculateHintSize()
        {
            // The hint is the sprite's natural size scaled by the component instance, clamped to a
            // valid Size.
            Vector2 size = Sprite.CalculateSize((Texture2D)Texture).ToVector2();
            size *= (Vector2)Instance.Scale;
            return size.ToSizeClamped();
        }

        /// <summary>
        /// Releases the unmanaged resources used by the object and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Detaching after base disposal still unsubscribes the reload callback, so a later
            // sheet reload cannot touch a disposed component.
            base.Dispose(disposing);

            if (disposing)
            {
	            DetachSource();
	            texture = null;
	            sprite = null;
            }
        }

        private void SyncSource(SpriteSheetSource spriteSheetSource)
        {
            // Assigning Texture and Sprite detaches the current source through their setters.
            // Attach runs last, so the new source is recorded and subscribed again.
            Texture = (AssetSource<Texture2D>)spriteSheetSource.Texture;
            Sprite = spriteSheetSource.RetrieveNinePatch();
            SpriteSheetSource.Attach(ref source, spriteSheetSource, OnSourceReload);
        }

        private void DetachSource()
        {
            SpriteSheetSource.Detach(ref source, OnSourceReload);
        }

        private void OnSourceReload(Asset<SpriteSheet> spriteSheet, AssetProvider assetProvider)
        {
            // Re-reads texture and sprite from the same source after the sheet reloads. SyncSource
            // reattaches it, because the setters detach it.
            SyncSource(Source);
        }

        #region Serialization

        /// <summary>
        /// Determines whether the <see cref="Texture"/> property should be serialized.
        /// </summary>
        /// <returns>True if the <see cref="Texture"/> property should be serialized; otherwise false.</returns>
        public bool ShouldSerializeTexture()
        {
            // Texture and Sprite are serialized only when there is no sheet source; otherwise the
            // source alone is written and both are rebuilt from it.
            return !source.IsValid;
        }

        /// <summary>
        /// Determines whether the <see cref="Sprite"/> property should be serialized.
        /// </summary>
        /// <returns>True if the <see cref="Sprite"/> property should be serialized; otherwise false.</returns>
        public bool ShouldSerializeSprite()
        {
            return !source.IsValid;
        }

        /// <summary>
        /// Determines whether the <see cref="Source"/> property should be serialized.
        /// </summary>
        /// <returns>True if the <see cref="Source"/> property should be serialized; otherwise false.</returns>
        public bool ShouldSerializeSource()
        {
            return source.IsValid;
        }

        /// <summary>
        /// Reaches when the object is deserialized from Xml, immediately after all properties have been set.
        /// </summary>
        /// <param name="sender">The object deserialized.</param>
        public void OnXmlDeserialization(object sender)
        {
            // The setters below detach the source, so it is saved first and restored afterwards.
            // Then only the reload callback is re-subscribed, because deserialization set the
            // fields directly.
            var previousSource = Source;
            Texture = (AssetSource<Texture2D>)texture;
            Sprite = sprite;

            source = previousSource;
            var currentSource = Source;
            if (currentSource.IsValid)
            {
                Source.Attach(OnSourceReload);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets the texture to draw the sprite from.
        /// </summary>
        public AssetSource<Texture2D> Texture
        {
            get { return (AssetSource<Texture2D>)texture; }
            set
            {
                // Rejects null and then drops any sheet source, since an explicit texture
                // overrides it.
                Asset.NonNullable.Set(ref texture, (Asset<Texture2D>)value, "Texture", string.Empty);
                DetachSource();
            }
        }

        /// <summary>
        /// Gets and sets the nine-patch sprite to draw.
        /// </summary>
        public SpriteNinePatch Sprite
        {
            get { return sprite; }
            set
            {
                NonNullable.Set(ref sprite, value, "Sprite", string.Empty);
                DetachSource();
            }
        }

        /// <summary>
        /// Gets and sets the source from which to retrieve the texture and sprite.
        /// </summary>
        public SpriteSheetSource Source
        {
            get { return source; }
            set
            {
                // Leaves things alone when the source is unchanged, so no redundant reload or
                // re-subscription happens.
                if (source != value)
                {
                    if (value.IsValid)
                    {
                        SyncSource(value);
                    }
                    else
                    {
                        // An invalid source detaches the old one but keeps the current texture and
                        // sprite.
                        DetachSource();
                        source = value;
                    }
                }
            }
        }

        #endregion
    }
}
