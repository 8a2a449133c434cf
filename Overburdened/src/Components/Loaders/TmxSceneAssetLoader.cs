/*
 * Builds a TileMap from a TMX map document, filling its grid from the CSV data of the tile layer.
 * Load checks that the root element is "map", creates the TileMap from the loader's tileSet, and
 * then descends through map, layer, data and the CSV text, one method per level. Each level reads
 * the child elements it knows and skips all others with reader.Skip(), so the reader always ends
 * up after the element it started on. A layer resizes the grid before its data is read, and the
 * CSV reader writes cells into that grid.
 */
namespace Overburdened.Components.Loaders
{
    using System;
    using System.Xml;

    using SolvaRel.Assets;
    using SolvaRel.Utility.Xml;
    using SolvaRel.World;

    [AssetLoader("tmx", Allowed = new[] { typeof(TileMap) }, Priority = short.MaxValue)]
    public class TmxSceneAssetLoader : TmxAssetLoader
    {
        protected override object Load<T>(ref AssetLoader.Context<T> context)
        {
            // Comments and whitespace are ignored, so the reader steps only over elements and the
            // CSV text. The using block disposes the reader before the map is returned.
            using (XmlReader reader = context.Stream.CreateIgnoreCommentsAndWhitespace())
            {
                ThrowOnInvalidStartElementException(reader, "map");
                var tileMap = new TileMap(this.tileSet.Value);
                // An empty "map" element, or one with no children, fails with an XmlException. A
                // map with children but no layer still returns an empty TileMap.
                if (reader.ReadNonEmptyStartElement())
                {
                    ReadTileMap(reader, tileMap);
                    reader.ReadEndElement();
                }
                else
                {
                    reader.ThrowXmlException("Missing \"map\" child nodes!");
                }

                return tileMap;
            }
        }

        private static void ReadTileMap(XmlReader reader, TileMap tileMap)
        {
            while (reader.IsStartElement())
            {
                // Tileset elements are skipped like any unknown element, so the tiles come only
                // from the loader's own tileSet.
                switch (reader.Name)
                {
                    case "tileset":
                        reader.Skip();
                        break;

                    case "layer":
                        ReadElementContentAsTileMap(reader, tileMap);
                        break;

                    default:
                        reader.Skip();
                        break;
                }
            }
        }

        private static void ReadElementContentAsTileMap(XmlReader reader, TileMap tileMap)
        {
            // A layer with no name, or one that EqualsIgnoreCase matches to "Tiles", is read. Any
            // other named layer is skipped. Each layer that is read resizes the same grid again,
            // so a later one replaces the earlier size and cells.
            string name = reader.GetAttribute("name");
            if (!string.IsNullOrEmpty(name) && !EqualsIgnoreCase(name, "Tiles"))
            {
                reader.Skip();
                return;
            }

            // Each attribute falls back to 16 when it is missing, which gives a 16 by 16 grid.
            int width = reader.GetAttributeConverted<int>("width", 16);
            int height = reader.GetAttributeConverted<int>("height", 16);
            tileMap.Grid.Resize(width, height);

            if (reader.ReadNonEmptyStartElement())
            {
                ReadTileMapProperties(reader, tileMap);
                reader.ReadEndElement();
            }
        }

        private static void ReadTileMapProperties(XmlReader reader, TileMap tileMap)
        {
            while (reader.IsStartElement())
            {
                switch (reader.Name)
                {
                    case "data":
                        ReadElementContentAsTileMapData(reader, tileMap);
                        break;

                    default:
                        reader.Skip();
                        break;
                }
            }
        }

        private static void ReadElementContentAsTileMapData(
            XmlReader reader,
            TileMap tileMap)
        {
            string encoding = reader.GetAttribute("encoding");
            // Only data with no encoding attribute, or one matching "csv", is parsed. Other
            // encodings, such as base64, are skipped and leave the resized grid unfilled.
            if (!string.IsNullOrEmpty(encoding) && !EqualsIgnoreCase(encoding, "csv"))
            {
                reader.Skip();
                return;
            }

            if (reader.ReadNonEmptyStartElement())
            {
                ReadContentAsTileMapDataCSV(reader, tileMap);
                reader.ReadEndElement();
            }
        }

        // Fills the grid row by row, with x moving fastest, taking one token per cell in order.
        // For example, a 3x2 grid with tokens 1,2,x,4 sets (0,0)=1, (1,0)=2, (2,0)=-1 and (0,1)=4,
        // then returns because index 4 reaches the token count. The cells after that keep whatever
        // Resize left in them. Tokens beyond Width*Height are ignored.
        private static void ReadContentAsTileMapDataCSV(XmlReader reader, TileMap tileMap)
        {
            string content = reader.ReadContentAsString();
            // Split is given StringSplitOptions.None, so empty tokens stay in the list and take a
            // cell each. int.TryParse rejects an empty token, which turns that cell into -1.
            string[] tiles = content.Split(csvSeparator, StringSplitOptions.None);
            var grid = tileMap.Grid;

            int index = 0;
            for (int y = 0; y < grid.Height; y++)
            {
                for (int x = 0; x < grid.Width; x++)
                {
                    // int.TryParse accepts leading and trailing whitespace, so line breaks around
                    // a number still parse. Anything else that is not an integer becomes -1.
                    if (!int.TryParse(tiles[index], out var tileId))
                    {
                        tileId = -1;
                    }

                    grid[x, y] = tileId;

                    if (++index >= tiles.Length)
                    {
                        return;
                    }
                }
            }
        }
    }
}
