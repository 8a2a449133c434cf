/*
 * Turns image files and XML font descriptions into drawable graphics. Image files are decoded
 * straight to textures on the game's graphics device. A font description names its texture, which
 * is loaded as a shared asset, and then lists its spacing values, glyph rectangles and kerning
 * pairs. The font parser moves one XmlReader forward through the document: each helper consumes
 * exactly the element it is given, so the next child is where the caller's loop resumes.
 */
using System;
using System.IO;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SolvaRel.Assets;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;

namespace SolvaRel.Graphics.Loaders
{
    /// <summary>
    /// Registers this loader for png, gif and jpg files and allows only Texture2D as the requested
    /// type.
    /// </summary>
    [AssetLoader("png", "gif", "jpg", Allowed = new[] { typeof(Texture2D) })]
    public class TextureAssetLoader : AssetLoader
    {
        private readonly GraphicsDevice graphicsDevice;

        public TextureAssetLoader() : base()
        {
            // The graphics device is looked up once, when the loader is built, so the game's
            // graphics service must already be registered at that point.
            this.graphicsDevice = ((IGraphicsDeviceService)Game.Instance.Services.GetService<IGraphicsDeviceService>()).GraphicsDevice;
        }

        protected override object Load<T>(ref Context<T> context)
        {
            // Decodes the whole stream into a new texture on the stored device, whatever the
            // requested T.
            return Texture2D.FromStream(this.graphicsDevice, context.Stream);
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return this.graphicsDevice; }
        }
    }

    /// <summary>
    /// Claims the font and xml extensions for SpriteFont requests.
    /// </summary>
    [AssetLoader("font", "xml", Allowed = new[] { typeof(SpriteFont) }, Priority = 16383)]
    public class SpriteFontAssetLoader : AssetLoader
    {
        protected override object Load<T>(ref Context<T> context)
        {
            // The reader skips comments and whitespace, so the IsStartElement checks below see
            // only elements and text.
            using (var reader = context.Stream.CreateIgnoreCommentsAndWhitespace())
            {
                reader.RequireStartElement("Font");

                // The texture goes through the context's shared-asset loading, keyed by the path
                // in the texture attribute.
                var texture = context.LoadSharedAsset<Texture2D>(reader.GetRequiredAttribute("texture"));
                var font = new SpriteFont(texture);

                // Optional width and height on the root are defaults for every glyph rectangle,
                // letting glyphs give only a position.
                var commonWidth = this.GetDimension(reader, "width");
                var commonHeight = this.GetDimension(reader, "height");

                // Read steps onto the first child; an empty Font element keeps the default values
                // and has no glyphs.
                if (!reader.IsEmptyElement && reader.Read())
                {
                    // Each case consumes its whole element, so IsStartElement lands on the next
                    // sibling and turns false at the closing Font tag.
                    while (reader.IsStartElement())
                    {
                        switch (reader.Name)
                        {
                            case "CharacterSpacing":
                                font.CharacterSpacing = reader.ReadElementContentAsFloat();
                                break;
                            case "SpaceWidth":
                                font.SpaceWidth = reader.ReadElementContentAsFloat();
                                break;
                            case "TabWidth":
                                font.TabWidth = reader.ReadElementContentAsFloat();
                                break;
                            case "LineSpacing":
                                font.LineSpacing = reader.ReadElementContentAsFloat();
                                break;
                            case "MinimumLineHeight":
                                font.MinimumLineHeight = reader.ReadElementContentAsFloat();
                                break;
                            case "PlaceholderGlyph":
                                font.PlaceholderGlyph = this.ReadElementContentAsGlyph(reader, commonWidth, commonHeight);
                                break;
                            case "GlyphTable":
                                this.ReadElementContentAsGlyphTable(reader, font, commonWidth, commonHeight);
                                break;
                            case "KerningData":
                                this.ReadElementContentAsKerningTable(reader, font);
                                break;
                            default:
                                reader.ThrowInvalidNodeFoundException();
                                break;
                        }
                    }
                }

                return font;
            }
        }

        private int? GetDimension(XmlReader reader, string attributeName)
        {
            var dimension = reader.GetAttribute(attributeName);
            // An absent attribute gives null; a present one must parse as an int or int.Parse
            // throws.
            return dimension == null ? (int?)null : int.Parse(dimension);
        }

        // Parses whitespace-separated integers into a rectangle, filling missing sizes from the
        // font-wide defaults.
        private Rectangle ReadElementContentAsRectangle(XmlReader reader, int? commonWidth, int? commonHeight)
        {
            var array = (int[])reader.ReadElementContentAs(typeof(int[]), null);

            // Two values are x and y with both common sizes; four are a full rectangle; any other
            // count raises an XML exception.
            switch (array.Length)
            {
                // Both defaults are required here; Value on a missing one throws
                // InvalidOperationException.
                case 2:
                    return new Rectangle(array[0], array[1], commonWidth.Value, commonHeight.Value);
                // Three values supply whichever size has no default, with width checked first:
                // with only commonHeight 16, "0 32 8" gives (0, 32, 8, 16). When both defaults
                // exist, three values fall through to the exception.
                case 3:
                    if (!commonWidth.HasValue)
                    {
                        return new Rectangle(array[0], array[1], array[2], commonHeight.Value);
                    }
                    if (!commonHeight.HasValue)
                    {
                        return new Rectangle(array[0], array[1], commonWidth.Value, array[2]);
                    }
                    break;
                case 4:
                    return new Rectangle(array[0], array[1], array[2], array[3]);
            }

            reader.ThrowXmlException("Invalid XML rectangle content!");
            return Rectangle.Empty;
        }

        #region Deserialize helpers

        private void ReadElementContentAsGlyphTable(XmlReader reader, SpriteFont font, int? commonWidth, int? commonHeight)
        {
            // The helper's result decides whether the table has entries to read; when it returns
            // false nothing more is read.
            if (!reader.ReadNonEmptyStartElement())
            {
                return;
            }

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                this.ReadElementContentAsGlyphTableEntry(reader, font, commonWidth, commonHeight);
            }

            // Consumes the closing GlyphTable tag so the caller's loop sees the next sibling.
            reader.ReadEndElement();
        }

        private void ReadElementContentAsGlyphTableEntry(XmlReader reader, SpriteFont font, int? commonWidth, int? commonHeight)
        {
            // Attributes are read before the content, because reading the element's content moves
            // the reader past it.
            var number = reader.GetAttribute("number");

            // "number" is a decimal character code for one glyph; for example "65" maps the char
            // 'A'.
            if (number != null)
            {
                var glyph = this.ReadElementContentAsGlyph(reader, commonWidth, commonHeight);
                font.GlyphTable.Add(Convert.ToChar(int.Parse(number)), glyph);
            }
            else
            {
                var codes = reader.GetRequiredAttribute("codes");
                var glyph = this.ReadElementContentAsGlyph(reader, commonWidth, commonHeight);

                // Every character of the codes string shares the same glyph object, so "abc" adds
                // three entries from one rectangle.
                foreach (var ch in codes)
                {
                    font.GlyphTable.Add(ch, glyph);
                }
            }
        }

        private SpriteFont.Glyph ReadElementContentAsGlyph(XmlReader reader, int? commonWidth, int? commonHeight)
        {
            // Advance is optional; when it is missing the glyph gets null.
            var advance = reader.GetAttribute("advance");
            var rectangle = this.ReadElementContentAsRectangle(reader, commonWidth, commonHeight);

            return new SpriteFont.Glyph(rectangle, advance == null ? (int?)null : int.Parse(advance));
        }

        private void ReadElementContentAsKerningTable(XmlReader reader, SpriteFont font)
        {
            if (!reader.ReadNonEmptyStartElement())
            {
                return;
            }

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name == "Kerning")
                {
                    this.ReadElementContentAsKerningData(reader, font);
                }
                else
                {
                    reader.ThrowInvalidNodeFoundException();
                }
            }

            reader.ReadEndElement();
        }

        // A pair is given either as decimal codes in first and second, or as two character strings
        // whose every combination gets the same value.
        private void ReadElementContentAsKerningData(XmlReader reader, SpriteFont font)
        {
            var first = reader.GetAttribute("first");

            if (first != null)
            {
                var second = reader.GetRequiredAttribute("second");
                var kerning = this.ReadKerningValue(reader);
                var key = new Pair<char, char>(Convert.ToChar(int.Parse(first)), Convert.ToChar(int.Parse(second)));

                font.KerningData[key] = kerning;
            }
            else
            {
                var firstChars = reader.GetRequiredAttribute("firstCodes");
                var secondChars = reader.GetRequiredAttribute("secondCodes");
                var kerning = this.ReadKerningValue(reader);

                // Indexer assignment lets a later entry overwrite an earlier pair: firstCodes "AV"
                // with secondCodes "ov" sets the four pairs A-o, A-v, V-o and V-v.
                foreach (var f in firstChars)
                {
                    foreach (var s in secondChars)
                    {
                        font.KerningData[new Pair<char, char>(f, s)] = kerning;
                    }
                }
            }
        }

        private int ReadKerningValue(XmlReader reader)
        {
            // An empty Kerning element carries its amount in the value attribute; a non-empty one
            // holds it as text content.
            if (reader.IsEmptyElement)
            {
                var kerning = Int32.Parse(reader.GetRequiredAttribute("value"));

                // Steps past the empty element so the table loop continues with the next sibling.
                reader.ReadStartElement();
                return kerning;
            }

            return reader.ReadElementContentAsInt();
        }

        #endregion
    }
}
