/*
 * Builds a SpriteSheet from an XML stream: the root SpriteSheet element names a shared texture,
 * and its children fill the sheet's sprite, animation and nine-patch tables. A
 * DefaultSpriteProperties child is read into a local value that later tables receive by reference,
 * so defaults only affect tables placed after it, and a later DefaultSpriteProperties replaces the
 * earlier one. Each table holds Entry elements with a name attribute wrapping either the plain
 * element, which gets the current defaults applied, or an Overwrite element whose content is kept
 * as deserialized. Unknown child names end in ThrowInvalidNodeFoundException.
 */
using System;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SolvaRel.Assets;
using SolvaRel.Utility.Xml;

namespace SolvaRel.Graphics.Loaders
{
    [AssetLoader(new[] { "spritesheet", "xml" },
        Allowed = new[] { typeof(SpriteSheet) }, Priority = 16383)]
    public class SpriteSheetAssetLoader : AssetLoader
    {
        private const string ElementEntry = "Entry";
        private const string ElementOverwrite = "Overwrite";

        private const string AttributeName = "name";

        /// <summary>
        /// Override this method to perform a conversion of a <see cref="Stream"/> into an object of a certain type.
        /// </summary>
        /// <param name="context">The context containing the current asset-name and the <see cref="Stream"/> to read from.</param>
        /// <returns>
        /// The asset converted from the specified <see cref="Stream"/>.
        /// </returns>
        protected override object Load<T>(ref Context<T> context)
        {
            using (var reader = context.Stream.CreateIgnoreCommentsAndWhitespace())
            {
                // MoveToContent skips the XML declaration and other leading non-content nodes so
                // the root element is current.
                reader.MoveToContent();

                reader.RequireStartElement("SpriteSheet");

                // The texture attribute is required and loaded as a shared asset through the
                // context before any table is read.
                var spriteSheet = new SpriteSheet(context.LoadSharedAsset<Texture2D>(reader.GetRequiredAttribute("texture")));

                // default value: every field is null, so Apply leaves sprites unchanged until a
                // DefaultSpriteProperties element is read.
                var properties = new DefaultSpriteProperties();

                // An empty root such as <SpriteSheet texture="x"/> yields a sheet with empty
                // tables; otherwise Read moves onto the first child.
                if (!reader.IsEmptyElement && reader.Read())
                {
                    // The loop stops at the root's end tag, so every handler below must consume
                    // its whole element and leave the reader on the next sibling.
                    while (reader.IsStartElement())
                    {
                        switch (reader.Name)
                        {
                            // Replaces the whole struct, so a field absent from the later element
                            // returns to null rather than keeping an earlier value.
                            case "DefaultSpriteProperties":
                                ReadElementContentAsDefaultSpriteProperties(reader, ref properties);
                                break;

                            case "SpriteTable":
                                ReadElementContentAsSpriteTable(reader, spriteSheet, ref properties);
                                break;

                            case "AnimationTable":
                                ReadElementContentAsAnimationTable(reader, spriteSheet, ref properties);
                                break;

                            case "NinePatchTable":
                                ReadElementContentAsNinePatchTable(reader, spriteSheet, ref properties);
                                break;

                            default:
                                reader.ThrowInvalidNodeFoundException();
                                break;
                        }
                    }
                }

                return spriteSheet;
            }
        }

        // XmlSerializer.Deserialize consumes the entire element including its end tag, which
        // leaves the reader on the next sibling as the loop in Load requires.
        private static void ReadElementContentAsDefaultSpriteProperties(XmlReader reader, ref DefaultSpriteProperties properties)
        {
            var serializer = XmlSerializerCache.Instance.Get<DefaultSpriteProperties>();

            properties = (DefaultSpriteProperties)serializer.Deserialize(reader);
        }

        // Reads <SpriteTable><Entry name="a">…</Entry>…</SpriteTable>; each pass reads one Entry,
        // and the ReadEndElement inside the loop closes that Entry while the one after it closes
        // SpriteTable.
        private static void ReadElementContentAsSpriteTable(XmlReader reader, SpriteSheet spriteSheet, ref DefaultSpriteProperties properties)
        {
            if (reader.ReadNonEmptyStartElement())
            {
                // Fetched once and reused for every entry of this table.
                var serializer = XmlSerializerCache.Instance.Get<Sprite>();

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    var name = ReadElementEntry(reader);

                    var sprite = ReadElementContentAsSprite(reader, serializer, ref properties);

                    spriteSheet.SpriteTable.Add(name, sprite);

                    reader.ReadEndElement();
                }

                reader.ReadEndElement();
            }
        }

        // A Sprite element is deserialized and then adjusted by the current defaults; for example,
        // with SourceXMultiplier 16 a Source X of 2 becomes 32. Content inside Overwrite skips the
        // defaults entirely.
        private static Sprite ReadElementContentAsSprite(XmlReader reader, XmlSerializer serializer, ref DefaultSpriteProperties properties)
        {
            Sprite sprite = null;

            switch (reader.Name)
            {
                case "Sprite":
                    sprite = (Sprite)serializer.Deserialize(reader);

                    properties.Apply(sprite);

                    break;

                case ElementOverwrite:
                    sprite = ReadOverwriteElement<Sprite>(reader, serializer);

                    break;

                default:
                    reader.ThrowInvalidNodeFoundException();

                    break;
            }

            return sprite;
        }

        // Same Entry layout as the sprite table, but each entry must hold a SpriteAnimation
        // element, read by the animation itself via ReadXmlInternal; the entry's name attribute is
        // the table key.
        private static void ReadElementContentAsAnimationTable(XmlReader reader, SpriteSheet spriteSheet, ref DefaultSpriteProperties properties)
        {
            if (reader.ReadNonEmptyStartElement())
            {
                // The context stores a copy of the defaults, taken when this table starts.
                var context = new SpriteSheetContext(spriteSheet, properties);

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    var index = ReadElementEntry(reader);

                    reader.RequireStartElement("SpriteAnimation");

                    var spriteAnimation = new SpriteAnimation();

                    // ReadXmlInternal has to leave the reader at the Entry's end tag, because
                    // ReadEndElement below requires it next.
                    spriteAnimation.ReadXmlInternal(reader, ref context);

                    spriteSheet.AnimationTable.Add(index, spriteAnimation);

                    reader.ReadEndElement();
                }

                reader.ReadEndElement();
            }
        }

        // Same Entry layout as the sprite table, with SpriteNinePatch elements or Overwrite
        // wrappers.
        private static void ReadElementContentAsNinePatchTable(XmlReader reader, SpriteSheet spriteSheet, ref DefaultSpriteProperties properties)
        {
            if (reader.ReadNonEmptyStartElement())
            {
                var serializer = XmlSerializerCache.Instance.Get<SpriteNinePatch>();

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    var name = ReadElementEntry(reader);

                    var ninePatch = ReadElementContentAsSpriteNinePatch(reader, serializer, ref properties);

                    spriteSheet.NinePatchTable.Add(name, ninePatch);

                    reader.ReadEndElement();
                }

                reader.ReadEndElement();
            }
        }

        // Nine patches receive only the Source adjustments; the origin defaults are not applied to
        // them.
        private static SpriteNinePatch ReadElementContentAsSpriteNinePatch(XmlReader reader, XmlSerializer serializer, ref DefaultSpriteProperties properties)
        {
            SpriteNinePatch spriteNinePatch = null;

            switch (reader.Name)
            {
                case "SpriteNinePatch":
                    spriteNinePatch = (SpriteNinePatch)serializer.Deserialize(reader);

                    properties.Apply(spriteNinePatch);

                    break;

                case ElementOverwrite:
                    spriteNinePatch = ReadOverwriteElement<SpriteNinePatch>(reader, serializer);

                    break;

                default:
                    reader.ThrowInvalidNodeFoundException();

                    break;
            }

            return spriteNinePatch;
        }

        // The name attribute is read before ReadStartElement, because that call moves past the
        // Entry start tag and its attributes can no longer be read; the reader ends on the Entry's
        // first child.
        private static string ReadElementEntry(XmlReader reader)
        {
            reader.RequireStartElement(ElementEntry);

            var name = reader.GetRequiredAttribute(AttributeName);

            reader.ReadStartElement();

            return name;
        }

        // Consumes <Overwrite>, the element read by ReadElement, then </Overwrite>; nothing may
        // follow that element inside Overwrite, since ReadEndElement requires the end tag next.
        private static T ReadOverwriteElement<T>(XmlReader reader, XmlSerializer serializer)
        {
            reader.ReadStartElement();

            var element = reader.ReadElement<T>(serializer);

            reader.ReadEndElement();

            return element;
        }

        // Each field left null keeps the sprite's own value; multipliers scale Source X and Y,
        // while SourceWidth and SourceHeight replace its size.
        public struct DefaultSpriteProperties
        {
            public int? SourceXMultiplier;
            public int? SourceYMultiplier;
            public int? SourceWidth;
            public int? SourceHeight;
            public float? OriginX;
            public float? OriginY;

            public void Apply(Sprite sprite)
            {
                // A sprite without Source stays without one. The rectangle is copied out, changed
                // and written back, because the Value of a nullable Rectangle cannot be modified
                // in place.
                if (sprite.Source.HasValue)
                {
                    var source = sprite.Source.Value;

                    ApplyToSource(ref source);

                    sprite.Source = source;
                }

                // Origin is changed through a copy and assigned back, since a property returns a
                // copy of the struct.
                var origin = sprite.Origin;

                ApplyOrigin(ref origin);

                sprite.Origin = origin;
            }

            public void Apply(SpriteNinePatch spriteNinePatch)
            {
                if (spriteNinePatch.Source.HasValue)
                {
                    var source = spriteNinePatch.Source.Value;

                    ApplyToSource(ref source);

                    spriteNinePatch.Source = source;
                }
            }

            private void ApplyToSource(ref Rectangle source)
            {
                ApplyMultipliers(ref source);
                ApplySize(ref source);
            }

            private void ApplyMultipliers(ref Rectangle source)
            {
                source.X = ApplyMultiplier(source.X, SourceXMultiplier);
                source.Y = ApplyMultiplier(source.Y, SourceYMultiplier);
            }

            private static int ApplyMultiplier(int position, int? multiplier)
            {
                if (!multiplier.HasValue)
                {
                    return position;
                }

                return position * multiplier.Value;
            }

            private void ApplySize(ref Rectangle source)
            {
                source.Width = SourceWidth ?? source.Width;
                source.Height = SourceHeight ?? source.Height;
            }

            private void ApplyOrigin(ref Vector2 origin)
            {
                origin.X = OriginX ?? origin.X;
                origin.Y = OriginY ?? origin.Y;
            }

            /// <summary>
            /// The getter throws, so the property can only be set, for example by XmlSerializer.
            /// With SourceHorizontal 16 and SourceVertical 16, a Source of (3, 1, 1, 1) becomes
            /// (48, 16, 16, 16).
            /// </summary>
            public int SourceHorizontal
            {
                get { throw new InvalidOperationException("The \"SourceHorizontal\" property can only be set!"); }
                set
                {
                    SourceXMultiplier = value;
                    SourceWidth = value;
                }
            }

            public int SourceVertical
            {
                get { throw new InvalidOperationException("The \"SourceVertical\" property can only be set!"); }
                set
                {
                    SourceYMultiplier = value;
                    SourceHeight = value;
                }
            }

            /// <summary>
            /// XmlSerializer calls ShouldSerialize methods named after a property and leaves the
            /// property out when they return false, so the throwing getters are never read during
            /// serialization.
            /// </summary>
            public bool ShouldSerializeSourceHorizontal()
            {
                return false;
            }

            public bool ShouldSerializeSourceVertical()
            {
                return false;
            }
        }

        // Carries the sheet and a copy of the defaults into SpriteAnimation.ReadXmlInternal; Empty
        // has a null Instance and all-null defaults.
        public struct SpriteSheetContext
        {
            public static readonly SpriteSheetContext Empty = new SpriteSheetContext();

            public readonly SpriteSheet Instance;
            public readonly DefaultSpriteProperties Properties;

            public SpriteSheetContext(SpriteSheet instance, DefaultSpriteProperties properties)
            {
                Instance = instance;
                Properties = properties;
            }
        }
    }
}
