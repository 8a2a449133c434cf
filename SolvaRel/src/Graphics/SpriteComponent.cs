using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Texture2D = Microsoft.Xna.Framework.Graphics.Texture2D;
using Vector2 = Microsoft.Xna.Framework.Vector2;


namespace SolvaRel.Graphics
{
    /// <summary>
    /// Represents a SpriteGraphicComponent that holds its own Texture and Sprite references.
    /// </summary>
    public class SpriteComponent : SpriteGraphicComponent, IXmlDeserializationCallback
    {
        /// <summary>
        /// Default name of SpriteComponent.
        /// </summary>
        public const string DefaultName = "Sprite";


        #region Fields

        /// <summary>
        /// Field for Texture.
        /// </summary>
        private Asset<Texture2D> texture;

        /// <summary>
        /// Field for Sprite.
        /// </summary>
        private Sprite sprite;

        /// <summary>
        /// Invalid means the component holds its own Texture and Sprite rather than following a
        /// sprite sheet.
        /// </summary>
        private SpriteSheetSource source = SpriteSheetSource.Invalid;

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of SpriteComponent.
        /// </summary>
        public SpriteComponent(Asset<Texture2D> texture)
            : this(texture, instance: Instance.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of SpriteComponent.
        /// </summary>
        public SpriteComponent(Asset<Texture2D> texture, Instance instance)
            : this(texture, Sprite.FullTexture, instance)
        {
        }

        /// <summary>
        /// Initializes a new instance of SpriteComponent.
        /// </summary>
        public SpriteComponent(Asset<Texture2D> texture, Sprite sprite)
            : this(texture, sprite, instance: Instance.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of SpriteComponent.
        /// </summary>
        public SpriteComponent(Asset<Texture2D> texture, Sprite sprite, Instance instance)
            : base(instance)
        {
            // Each setter detaches from any source, so a component built from a texture never
            // follows sheet reloads.
            this.Texture = texture;
            this.Sprite = sprite;

            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of SpriteComponent.
        /// </summary>
        public SpriteComponent(Asset<SpriteSheet> spriteSheet, string key)
            : this(spriteSheet, key, instance: Instance.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of SpriteComponent.
        /// </summary>
        public SpriteComponent(Asset<SpriteSheet> spriteSheet, string key, Instance instance)
            : this(source: new SpriteSheetSource(spriteSheet, key), instance: instance)
        {
        }

        /// <summary>
        /// Initializes a new instance of SpriteComponent.
        /// </summary>
        public SpriteComponent(SpriteSheetSource source)
            : this(source, instance: Instance.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of SpriteComponent.
        /// </summary>
        public SpriteComponent(SpriteSheetSource source, Instance instance)
            : base(instance)
        {
            // The sheet constructor needs a valid source because Texture and Sprite are taken from
            // it immediately.
            Throw.Argument.If(!source.IsValid, "Source must be valid on initialization!", "source");

            // Initialize runs after the content is set up, so Name is assigned last in every
            // constructor.
            this.SyncSource(source);

            this.Initialize();
        }

        /// <summary>
        /// Initializes new instance of the SpriteComponent class using default values.
        /// </summary>
        public SpriteComponent()
        {
            this.Initialize();
        }
        #endregion


        #region Initialization

        /// <summary>
        /// Initializes SpriteComponent.
        /// </summary>
        private void Initialize()
        {
            this.Name = SpriteComponent.DefaultName;
        }

        #endregion


        #region Draw

        /// <summary>
        /// Analogous to GraphicComponent in a specific local space.
        /// </summary>
        protected internal override void DrawInstance(GameTime gameTime, Instance instance)
        {
            this.DrawSpriteInstance(this.Texture, this.Sprite, instance);
        }

        /// <summary>
        /// Analogous to GraphicComponent in a specific local space.
        /// </summary>
        protected internal override void DrawInstanceInScreenSpace(GameTime gameTime, Instance instance, Rectangle destination)
        {
            this.DrawSpriteInstanceInScreenSpace(this.Texture, this.Sprite, instance, destination);
        }

        #endregion


        #region Utility

        /// <summary>
        /// Analogous to GraphicComponent.
        /// </summary>
        public override Size CalculateHintSize()
        {
            Vector2 baseSize = this.Sprite.CalculateSize(this.Texture).ToVector2();
            // The sprite size is multiplied by the instance scale before being clamped to a Size.
            baseSize *= this.Instance.Scale;

            return baseSize.ToSizeClamped();
        }

        #endregion


        #region IDisposable

        /// <summary>
        /// Analogous to Object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Base disposal runs first. Detaching afterwards removes the reload handler, so a
            // disposed component is not resynced by later reloads.
            base.Dispose(disposing);

            if (disposing)
            {
                this.DetachSource();

                this.texture = null;
                this.sprite = null;
            }
        }

        #endregion


        #region Logic for source

        /// <summary>
        /// Texture and Sprite are set first because their setters detach the old source. Attaching
        /// the new source last is what keeps it in place.
        /// </summary>
        private void SyncSource(SpriteSheetSource spriteSheetSource)
        {
            // Setting Texture detaches the previous source, which drops its reload handler before
            // the new one is attached.
            this.Texture = spriteSheetSource.Texture;
            this.Sprite = spriteSheetSource.RetrieveSprite();

            SpriteSheetSource.Attach(ref this.source, spriteSheetSource, this.OnSourceReload);
        }

        private void DetachSource()
        {
            SpriteSheetSource.Detach(ref this.source, this.OnSourceReload);
        }

        private void OnSourceReload(Asset<SpriteSheet> spriteSheet, AssetProvider assetProvider)
        {
            // On reload, the texture and sprite are pulled again from the current source, and the
            // handler is reattached by SyncSource.
            this.SyncSource(this.Source);
        }

        #endregion


        #region Properties

        /// <summary>
        /// Gets or sets the texture.
        /// </summary>
        public AssetSource<Texture2D> Texture
        {
            get
            {
                return this.texture;
            }
            set
            {
                // Setting Texture by hand cuts the link to the sprite sheet, so a later reload
                // cannot overwrite it.
                Asset.NonNullable.Set(ref this.texture, value, "Texture");

                this.DetachSource();
            }
        }

        /// <summary>
        /// Gets or sets the sprite.
        /// </summary>
        public Sprite Sprite
        {
            get
            {
                return this.sprite;
            }
            set
            {
                // A null Sprite is rejected, and setting one by hand also detaches the sprite
                // sheet source.
                NonNullable.Set(ref this.sprite, value, SpriteComponent.DefaultName);

                this.DetachSource();
            }
        }

        public SpriteSheetSource Source
        {
            get
            {
                return this.source;
            }
            set
            {
                // Assigning an equal source does nothing, which avoids detaching and reattaching
                // the handler.
                if (this.source != value)
                {
                    if (value.IsValid)
                    {
                        this.SyncSource(value);
                    }
                    else
                    {
                        // For an invalid source, the existing Texture and Sprite are kept and only
                        // the reload link is dropped.
                        this.DetachSource();

                        this.source = value;
                    }
                }
            }
        }

        #endregion


        #region Custom serialization

        /// <summary>
        /// A component writes either its own Texture and Sprite or a valid Source, never both.
        /// </summary>
        public bool ShouldSerializeTexture()
        {
            return !this.source.IsValid;
        }

        public bool ShouldSerializeSprite()
        {
            return !this.source.IsValid;
        }

        public bool ShouldSerializeSource()
        {
            return this.source.IsValid;
        }

        public void OnXmlDeserialization(object sender)
        {
            // The deserialized source is saved because the Texture and Sprite setters below detach
            // it.
            var source = this.Source;

            // Reassigning through the setters applies the null check, and a missing sprite falls
            // back to the full texture.
            this.Texture = this.texture;
            this.Sprite = this.sprite ?? Sprite.FullTexture;
            // The source is put back through the field, not the property, so SyncSource does not
            // overwrite the deserialized Texture and Sprite.
            this.source = source;

            SpriteSheetSource complete = this.Source;
            if (complete.IsValid)
            {
                // Only a valid source is attached, so later reloads resync this component.
                this.Source.Attach(this.OnSourceReload);
            }
        }

        #endregion
    }
}
