/*
 * Builds a TileSet from XML that names its texture, the tile size, the texture positions tiles
 * draw from, the tile list and animations. Appearance positions come either from serialized lists
 * or from a grid that steps across the texture in padded tile-sized cells. Tiles can be
 * serialized, generated from appearance indices, and then given collision and flip values by index
 * range. The handlers share one reader: each leaves it on the last node of its element, and the
 * caller's Read steps past that node. Tiles is read after Appearances so tile generation can count
 * the positions already loaded.
 */
using System;
using Num = System.Math;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SolvaRel.Assets;
using SolvaRel.Physics;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;
using SolvaRel.Widgets;

namespace SolvaRel.World.Loaders
{
    [AssetLoader("tileset", "xml", Allowed = new[] { typeof(TileSet) }, Priority = 16383)]
    public class TileSetAssetLoader : AssetLoader
    {
        private const string ElementTiles = "Tiles";
        private const string ElementAppearances = "Appearances";
        private const string ElementAnimations = "Animations";

        private const string ElementList = "List";
        private const string ElementGrid = "Grid";

        private const string ElementCollisions = "Collisions";
        private const string ElementFlips = "Flips";


        private const string AttributeIndexing = "indexing";

        // Width and height are per-tile pixel sizes, and both are required.
        protected override object Load<T>(ref Context<T> context)
        {
            using (var reader = context.Stream.CreateIgnoreCommentsAndWhitespace())
            {
                reader.RequireStartElement("TileSet");
                var tileSet = new TileSet(context.LoadSharedAsset<Texture2D>(reader.GetRequiredAttribute("texture")));

                tileSet.Width = int.Parse(reader.GetRequiredAttribute("width"));
                tileSet.Height = int.Parse(reader.GetRequiredAttribute("height"));

                // An empty TileSet element yields a tile set with no tiles, appearances or
                // animations.
                if (reader.IsEmptyElement)
                {
                    return tileSet;
                }

                // Read steps past the previous handler's last node; the loop ends at the closing
                // TileSet tag.
                while (reader.Read() && reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case ElementTiles:
                            DeserializeTiles(reader, tileSet);
                            break;
                        case ElementAppearances:
                            DeserializeAppearances(reader, tileSet);
                            break;
                        case ElementAnimations:
                            DeserializeList<TileAnimation>(reader, tileSet.Animations);
                            break;
                        default:
                            reader.ThrowInvalidNodeFoundException();
                            break;
                    }
                }

                return tileSet;
            }
        }

        // Padding and the default indexing mode come from the Appearances element itself and apply
        // to every List and Grid inside it.
        private void DeserializeAppearances(XmlReader reader, TileSet tileSet)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            var indexingDefault = GetIndexing(reader);
            var padding = GetPadding(reader);
            var paddedTileWidth = tileSet.Width + padding.Horizontal;
            var paddedTileHeight = tileSet.Height + padding.Vertical;

            // Maps cell indices to pixel positions: with tile width 16, a Horizontal padding of 2
            // and a Left padding of 1, index X 2 becomes 2 * 18 + 1 = 37.
            Func<Point, Point> indexedToPositionConverter = p => new Point
            {
                X = p.X * paddedTileWidth + padding.Left,
                Y = p.Y * paddedTileHeight + padding.Top
            };

            while (reader.Read() && reader.IsStartElement())
            {
                switch (reader.Name)
                {
                    case ElementList:
                        // A List may set its own indexing attribute; only then are its points
                        // treated as cell indices and converted.
                        DeserializeList(reader, tileSet.Appearances, GetIndexing(reader, indexingDefault) ? indexedToPositionConverter : null);
                        break;
                    case ElementGrid:
                        DeserializeGrid(reader, tileSet, indexingDefault, padding);
                        break;
                    default:
                        reader.ThrowInvalidNodeFoundException();
                        break;
                }
            }
        }

        private void DeserializeGrid(XmlReader reader, TileSet tileSet, bool indexing, Padding padding)
        {
            int gridCount;
            Point gridStart, gridSize;
            GetGridConfig(reader, tileSet, indexing, padding, out gridStart, out gridSize, out gridCount);

            var paddedTileWidth = tileSet.Width + padding.Horizontal;
            var paddedTileHeight = tileSet.Height + padding.Vertical;

            // Cells are filled row by row and stop once count positions are added: with size 7 by
            // 3 and count 10, the first row gives 7 and the second gives 3.
            for (int count = 0, i = 0; i < gridSize.Y && count < gridCount; i++)
            {
                // Left and Top padding are added per cell, so start gives the corner of the padded
                // cell rather than the tile itself.
                var y = gridStart.Y + i * paddedTileHeight + padding.Top;
                for (int j = 0; j < gridSize.X && count < gridCount; j++, count++)
                {
                    tileSet.Appearances.Add(new Point
                    {
                        X = gridStart.X + j * paddedTileWidth + padding.Left,
                        Y = y
                    });
                }
            }
        }

        private bool GetIndexing(XmlReader reader, bool defaultValue = false)
        {
            var value = reader.GetAttribute(AttributeIndexing);
            return value == null ? defaultValue : Boolean.Parse(value);
        }

        // The padding attribute sets all four sides, with 0 as default, and padLeft, padRight,
        // padTop or padBottom then override single sides.
        private Padding GetPadding(XmlReader reader)
        {
            var padding = Padding.ForAll(reader.GetAttributeConverted<int>("padding", 0));

            padding.Left = reader.GetAttributeConverted("padLeft", padding.Left);
            padding.Right = reader.GetAttributeConverted("padRight", padding.Right);
            padding.Top = reader.GetAttributeConverted("padTop", padding.Top);
            padding.Bottom = reader.GetAttributeConverted("padBottom", padding.Bottom);

            return padding;
        }

        // Reads the grid's start, size in cells and number of cells to use, filling defaults from
        // the texture's size.
        private void GetGridConfig(XmlReader reader, TileSet tileSet, bool indexing, Padding padding, out Point start, out Point size, out int count)
        {
            var paddedTileWidth = tileSet.Width + padding.Horizontal;
            var paddedTileHeight = tileSet.Height + padding.Vertical;

            start = new Point(GetGridAttribute(reader, "x"), GetGridAttribute(reader, "y"));

            // With indexing, start is given in cells and scaled by the padded tile size: x 2 with
            // stride 18 gives 36.
            if (GetIndexing(reader, indexing))
            {
                start = new Point(start.X * paddedTileWidth, start.Y * paddedTileHeight);
            }

            // Default sizes count the whole padded cells that fit from start to the texture edge;
            // 128 pixels from 0 with stride 18 gives 7. A start beyond the edge gives 0.
            var bounds = tileSet.Texture.Value.Bounds;
            size = new Point(
                GetGridAttribute(reader, "width", (Num.Max(bounds.Width - start.X, 0)) / paddedTileWidth),
                GetGridAttribute(reader, "height", (Num.Max(bounds.Height - start.Y, 0)) / paddedTileHeight));

            // Count defaults to every cell in the grid.
            var max = size.X * size.Y;
            count = GetGridAttribute(reader, "count", max);

            // A count above width times height raises an XML exception.
            if (count > max)
            {
                reader.ThrowXmlException("Invalid count attribute value ({0}) the maximum is {1}!", count, max);
            }
        }

        private int GetGridAttribute(XmlReader reader, string attribute, int defaultValue = 0)
        {
            var value = reader.GetAttribute(attribute);
            return value == null ? defaultValue : int.Parse(value);
        }

        private void DeserializeTiles(XmlReader reader, TileSet tileSet)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            var tiles = tileSet.Tiles;

            while (reader.Read() && reader.IsStartElement())
            {
                switch (reader.Name)
                {
                    case ElementList:
                        DeserializeList(reader, tiles);
                        break;
                    case ElementAppearances:
                        // The default case generates one tile per appearance, so Appearances must
                        // already have been read for it to count them.
                        DeserializeTileAppearances(reader, tiles, tileSet.Appearances.Count);
                        break;
                    case ElementCollisions:
                        // Collisions and Flips index into tiles added earlier, so they must follow
                        // the elements that create those tiles.
                        DeserializeTileProperty<Direction>(reader, tiles, (t, p) => t.Collision = p);
                        break;
                    case ElementFlips:
                        DeserializeTileProperty<SpriteEffects>(reader, tiles, (t, p) => t.Flip = p);
                        break;
                    default:
                        reader.ThrowInvalidNodeFoundException();
                        break;
                }
            }
        }

        // Adds tiles by appearance index from an inclusive range, a text list or all appearances;
        // the collision and flip attributes apply to each tile made here.
        private void DeserializeTileAppearances(XmlReader reader, List<Tile> tiles, int appearanceCount)
        {
            var from = reader.GetAttribute("from");
            var to = reader.GetAttribute("to");
            var collision = reader.GetAttribute("collision");
            // A missing or blank attribute gives None.
            var coll = String.IsNullOrWhiteSpace(collision) ? Direction.None : Enum<Direction>.Parse(collision);

            var flip = reader.GetAttribute("flip");
            var eff = String.IsNullOrWhiteSpace(flip) ? SpriteEffects.None : Enum<SpriteEffects>.Parse(flip);

            // from and to are inclusive: from 3 to 5 adds three tiles, for indices 3, 4 and 5.
            if (from != null && to != null)
            {
                var fromIndex = short.Parse(from);
                var toIndex = short.Parse(to);

                for (var i = fromIndex; i <= toIndex; i++)
                {
                    tiles.Add(new Tile(i, coll, eff));
                }
            }
            else if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement();

                // The content is a whitespace-separated list of shorts, such as "0 4 4 7", making
                // one tile per entry, repeats included.
                var indices = (short[])reader.ReadContentAs(typeof(short[]), null);

                foreach (var i in indices)
                {
                    tiles.Add(new Tile(i, coll, eff));
                }
            }
            else
            {
                // An empty element without a range makes one tile per appearance, numbered from 0.
                for (short i = 0; i < appearanceCount; i++)
                {
                    tiles.Add(new Tile(i, coll, eff));
                }
            }
        }

        // Sets one enum value on each tile in an inclusive index range; the value is parsed once
        // from the element's text.
        private void DeserializeTileProperty<TEnum>(XmlReader reader, List<Tile> tiles, Action<Tile, TEnum> setter) where TEnum : struct, IComparable, IFormattable, IConvertible
        {
            var fromIndex = Int32.Parse(reader.GetRequiredAttribute("from"));
            var toIndex = Int32.Parse(reader.GetRequiredAttribute("to"));

            // Step inside the element so its text can be read as the value; the reader is then
            // left on the closing tag.
            reader.ReadStartElement();
            var value = Enum<TEnum>.Parse(reader.ReadContentAsString());

            // Each index must name an existing tile, or tiles[i] throws
            // ArgumentOutOfRangeException.
            for (var i = fromIndex; i <= toIndex; i++)
            {
                setter(tiles[i], value);
            }
        }

        // Deserializes each child element as T and passes it through toEach before adding it to
        // list.
        private void DeserializeList<T>(XmlReader reader, List<T> list, Func<T, T> toEach = null)
        {
            // With no converter, each item is added unchanged.
            toEach = toEach ?? (e => e);

            // Read moves onto the first child; an empty element adds nothing.
            if (reader.IsEmptyElement || !reader.Read())
            {
                return;
            }

            var serializer = XmlSerializerCache.Instance.Get<T>();

            // Each Deserialize call consumes one whole child element, so the loop stops on the
            // list's closing tag and the caller steps past it.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                list.Add(toEach((T)serializer.Deserialize(reader)));
            }
        }
    }
}
