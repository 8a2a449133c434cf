/*
 * Holds a texture asset and three name-keyed tables of sprites, animations and nine-patches, which
 * AnimatedSpriteComponent reads by animation name. Every setter passes its value to a
 * Throw.ArgumentNull guard before storing it. The shorter constructors fill in empty dictionaries
 * for the tables they do not take. All constructors assign through these setters, so construction
 * runs the same guards as later assignment.
 */
using System.Collections.Generic;

using SolvaRel.Assets;
using SolvaRel.Utility;

using Microsoft.Xna.Framework.Graphics;

namespace SolvaRel.Graphics
{

    /// <summary>
    /// SpriteSheets can be deserialized with 
    /// the <see cref="XmlFormatter"/>
    /// with the <see cref="XmlSerializerCache"/>
    /// </summary>
    public class SpriteSheet
    {

        /// <summary>
        /// Starts with three empty tables, to be filled through the table properties.
        /// </summary>
        public SpriteSheet(Asset<Texture2D> texture) :
            this(texture, new Dictionary<string, Sprite>(), new Dictionary<string, SpriteAnimation>(), new Dictionary<string, SpriteNinePatch>()) { }

        /// <summary>
        /// The nine-patch table starts empty.
        /// </summary>
        public SpriteSheet(Asset<Texture2D> texture, Dictionary<string, Sprite> spriteTable, Dictionary<string, SpriteAnimation> animationTable) :
            this(texture, spriteTable, animationTable, new Dictionary<string, SpriteNinePatch>()) { }

        public SpriteSheet(Asset<Texture2D> texture, Dictionary<string, Sprite> spriteTable, Dictionary<string, SpriteAnimation> animationTable, Dictionary<string, SpriteNinePatch> ninePatchTable)
        {
            // Assigning through the properties rather than the fields makes the constructor run
            // the setter guards.
            this.Texture = texture;
            this.SpriteTable = spriteTable;
            this.AnimationTable = animationTable;
            this.NinePatchTable = ninePatchTable;
        }

        public Asset<Texture2D> Texture
        {
            get { return texture; }
            set
            {
                // The texture is checked with Asset.Null rather than the plain IsNull guard used
                // by the tables.
                Throw.ArgumentNull.If(Asset.Null(value), "Texture");
                texture = value;
            }
        }

        public Dictionary<string, Sprite> SpriteTable
        {
            get { return spriteTable; }
            set
            {
                Throw.ArgumentNull.IsNull(value, "SpriteTable");
                spriteTable = value;
            }
        }

        public Dictionary<string, SpriteAnimation> AnimationTable
        {
            get { return animationTable; }
            set
            {
                Throw.ArgumentNull.IsNull(value, "AnimationTable");
                animationTable = value;
            }
        }

        public Dictionary<string, SpriteNinePatch> NinePatchTable
        {
            get { return ninePatchTable; }
            set
            {
                Throw.ArgumentNull.IsNull(value, "NinePatchTable");
                ninePatchTable = value;
            }
        }

        /// <summary>
        /// The sprite of the given key in the <see cref="SpriteTable"/>; a missing key throws.
        /// </summary>
        public Sprite this[string key]
        {
            get { return SpriteTable[key]; }
        }

        /// <summary>
        /// Backing fields, written only through the guarded setters.
        /// </summary>
        private Asset<Texture2D> texture;
        private Dictionary<string, Sprite> spriteTable;
        private Dictionary<string, SpriteAnimation> animationTable;
        private Dictionary<string, SpriteNinePatch> ninePatchTable;

    }
}
