/*
 * Builds a DungeonTemplate from a Tiled TMX map. Load first makes a default 16 by 10 template and
 * then walks the map's children. A 16 by 10 CSV tile layer rewrites the grid and records optional
 * wall tiles. Object groups named StartEnd, Monster, Pickup and Chest fill coordinate lists from
 * pixel positions divided by 24. Anything else is skipped, and the template's OnXmlDeserialization
 * hook runs at the end with this loader.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using SolvaRel.Utility.Xml;
using SolvaRel.World;

namespace Overburdened.Components.Loaders
{
    [AssetLoader(new string[] { Extension },
        Allowed = new Type[] { typeof(DungeonTemplate) },
        Priority = short.MaxValue)]
    public class TmxAssetLoader : AssetLoader
    {
        public const string Extension = "tmx";
        // Tile ids as read from the TMX layer; ProcessTemplateTile maps wall, floor and optional
        // tiles to grid values.
        public const int TileIdWall = 1;
        public const int TileIdFloor = 2;
        public const int TileIdOptional = 3;
        // Expected object gid for each object group; IdStartEnd is also the grid value written for
        // every tile that is not a wall.
        public const int IdStartEnd = 4;
        public const int IdMonster = 5;
        public const int IdPickup = 6;
        public const int IdChest = 7;
        protected static readonly char[] csvSeparator = new char[] { ',' };

        // Created on first use, then shared by every template this loader instance builds; its
        // texture comes from Pixel.Instance.
        protected readonly Lazy<Asset<TileSet>> tileSet;

        public TmxAssetLoader()
        {
            this.tileSet = new Lazy<Asset<TileSet>>(() => {
                return Asset.Wrap<TileSet>(new TileSet(Pixel.Instance.Value.Texture));
            });
        }

        protected override object Load<T>(ref Context<T> context)
        {
            using (XmlReader reader = context.Stream.CreateIgnoreCommentsAndWhitespace())
            {
                // The root must be a map element or the reader throws; a map with no children also
                // throws.
                ThrowOnInvalidStartElementException(reader, "map");
                DungeonTemplate template = this.InitializeDefaultTemplate();
                if (reader.ReadNonEmptyStartElement())
                {
                    ReadDungeonTemplateProperties(reader, template);
                    reader.ReadEndElement();
                }
                else
                {
                    reader.ThrowXmlException("Missing \"map\" child nodes!");
                }

                template.OnXmlDeserialization(this);
                return template;
            }
        }

        // DefaultValue is set to IdStartEnd before Resize(16, 10), and Point.Zero is also written
        // with it. StartEndCoordinates is left unset here; ReadContentAsStartEndCoordinates
        // creates it on demand.
        private DungeonTemplate InitializeDefaultTemplate()
        {
            DungeonTemplate template = new DungeonTemplate();
            Asset<TileMap> tileSetRef = Asset.Wrap<TileMap>(new TileMap(this.tileSet.Value));
            Grid2<int> grid = tileSetRef.Value.Grid;
            grid[Point.Zero] = grid.DefaultValue = IdStartEnd;
            grid.Resize(16, 10);
            template.TileMap = tileSetRef;
            template.OptionalWallCoordinates = new List<Point>();
            template.MonsterCoordinates = new List<Point>();
            template.PickupCoordinates = new List<Point>();
            template.ChestCoordinates = new List<Point>();

            return template;
        }

        // Children are handled in document order; tileset elements and unknown elements are
        // skipped whole.
        private static void ReadDungeonTemplateProperties(XmlReader reader, DungeonTemplate template)
        {
            while (reader.IsStartElement())
            {
                switch (reader.Name)
                {
                    case "tileset":
                        reader.Skip();
                        break;
                    case "layer":
                        ReadElementContentAsTileMap(reader, template);
                        break;
                    case "objectgroup":
                        ReadElementContentAsObjectGroup(reader, template);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
        }
        // A layer is accepted only when it is unnamed or named Tiles (in any case) and is sized
        // exactly 16 by 10. A missing width or height defaults to 16, so a layer without a height
        // is skipped.
        private static void ReadElementContentAsTileMap(XmlReader reader, DungeonTemplate template)
        {
            string layerName = reader.GetAttribute("name");
            if (!String.IsNullOrEmpty(layerName) && !EqualsIgnoreCase(layerName, "Tiles"))
            {
                reader.Skip();
                return;
            }

            int layerWidth = reader.GetAttributeConverted<int>("width", 16);
            int layerHeight = reader.GetAttributeConverted<int>("height", 16);
            if (layerWidth != 16 || layerHeight != 10)
            {
                reader.Skip();
                return;
            }

            if (reader.ReadNonEmptyStartElement())
            {
                ReadTileMapProperties(reader, template);
                reader.ReadEndElement();
            }
        }

        private static void ReadTileMapProperties(XmlReader reader, DungeonTemplate template)
        {
            while (reader.IsStartElement())
            {
                switch (reader.Name)
                {
                    case "data":
                        ReadElementContentAsTileMapData(reader, template);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
        }

        // A data element without an encoding attribute is read as CSV; any encoding other than csv
        // (in any case) is skipped.
        private static void ReadElementContentAsTileMapData(XmlReader reader, DungeonTemplate template)
        {
            string enconding = reader.GetAttribute("encoding");
            if (!String.IsNullOrEmpty(enconding) && !EqualsIgnoreCase(enconding, "csv"))
            {
                reader.Skip();
                return;
            }

            if (reader.ReadNonEmptyStartElement())
            {
                ReadContentAsTileMapDataCSV(reader, template);
                reader.ReadEndElement();
            }
        }

        // Fills the grid row by row, with x from 0 to 15 inside y from 0 to 9, using one id per
        // cell. Cells that do not parse, such as an empty entry from a trailing comma, become
        // floor; Int32.TryParse accepts surrounding whitespace and newlines. Example: the text 1,2
        // sets (0,0) to 0 and (1,0) to IdStartEnd and then stops, leaving later cells untouched.
        // Ids past the 160th are ignored.
        private static void ReadContentAsTileMapDataCSV(XmlReader reader, DungeonTemplate template)
        {
            string tiles = reader.ReadContentAsString();
            string[] tileIds = tiles.Split(csvSeparator, StringSplitOptions.None);
            Grid2<int> grid = template.TileMap.Value.Grid;

            int tileIdIndex = 0;
            int id;
            for (int y = 0; y < 10; y++)
            {
                for (int x = 0; x < 16; x++)
                {
                    if (!Int32.TryParse(tileIds[tileIdIndex], out id))
                    {
                        id = TileIdFloor;
                    }
                    grid[x, y] = ProcessTemplateTile(id, x, y, template);
                    if (++tileIdIndex >= tileIds.Length)
                    {
                        return;
                    }
                }
            }
        }

        // Walls become 0 and every other id becomes IdStartEnd. Optional tiles also have their
        // cell recorded in OptionalWallCoordinates.
        private static int ProcessTemplateTile(int tileId, int x, int y, DungeonTemplate template)
        {
            switch (tileId)
            {
                case TileIdWall:
                    return 0;
                case TileIdFloor:
                    return IdStartEnd;
                case TileIdOptional:
                    template.OptionalWallCoordinates.Add(new Point(x, y));
                    return IdStartEnd;
                default:
                    return IdStartEnd;
            }
        }

        // The group name picks the list and the gid each object must carry; groups with any other
        // name, or no name, are skipped.
        private static void ReadElementContentAsObjectGroup(XmlReader reader, DungeonTemplate template)
        {
            string groupName = reader.GetAttribute("name");
            switch (groupName)
            {
                case "StartEnd":
                    ReadContentAsStartEndCoordinates(reader, template);
                    break;
                case "Monster":
                    ReadContentAsCoordinates(reader, IdMonster, template.MonsterCoordinates);
                    break;
                case "Pickup":
                    ReadContentAsCoordinates(reader, IdPickup, template.PickupCoordinates);
                    break;
                case "Chest":
                    ReadContentAsCoordinates(reader, IdChest, template.ChestCoordinates);
                    break;
                default:
                    reader.Skip();
                    break;
            }
        }

        // Valid objects are paired in document order: the first is a start, the next is its end,
        // and so on. An unpaired last object is dropped, and invalid objects are passed over
        // without breaking a pair. Several StartEnd groups append to the same list.
        private static void ReadContentAsStartEndCoordinates(XmlReader reader, DungeonTemplate template)
        {
            List<DungeonTemplate.StartEndCoordinate> coordinates = template.StartEndCoordinates ?? new List<DungeonTemplate.StartEndCoordinate>();
            if (reader.ReadNonEmptyStartElement())
            {
                Point? startPoint = null;
                while (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "object":
                            int x, y;
                            if (ReadAndValidateElementContentAsObject(reader, IdStartEnd, out x, out y))
                            {
                                if (!startPoint.HasValue)
                                {
                                    startPoint = new Point(x, y);
                                }
                                else
                                {
                                    coordinates.Add(new DungeonTemplate.StartEndCoordinate(startPoint.Value, new Point(x, y)));
                                    startPoint = null;
                                }
                            }
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
                
                reader.ReadEndElement();
            }

            template.StartEndCoordinates = coordinates;
        }

        // Adds one point for each object that carries the required gid and lies inside the 16 by
        // 10 grid; other children are skipped.
        private static void ReadContentAsCoordinates(XmlReader reader, int requiredGid, List<Point> coordinates)
        {
            if (reader.ReadNonEmptyStartElement())
            {
                while (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "object":
                            int x, y;
                            if (ReadAndValidateElementContentAsObject(reader, requiredGid, out x, out y))
                            {
                                coordinates.Add(new Point(x, y));
                            }
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }

                reader.ReadEndElement();
            }
        }

        private static bool ReadAndValidateElementContentAsObject(XmlReader reader, int requiredGid, out int x, out int y)
        {
            int gid;
            ReadElementContentAsObject(reader, requiredGid, out gid, out x, out y);
            return gid == requiredGid && IsValidCoordinate(x, y);
        }

        // An object without a gid takes defaultGid and so passes the gid check.
        private static void ReadElementContentAsObject(XmlReader reader, int defaultGid, out int gid, out int x, out int y)
        {
            gid = reader.GetAttributeConverted<int>("gid", defaultGid);
            x = GetCoordinateAttribute(reader, "x", 16);
            // Tiled anchors a tile object at its bottom-left corner, so the pixel y lands one row
            // below the tile, and subtracting 1 moves it back. Example: x=48 and y=72 give the
            // point (2, 2).
            y = GetCoordinateAttribute(reader, "y", 11) - 1;
            reader.Skip();
        }

        // Converts a pixel attribute to a tile index using 24-pixel tiles and integer division. A
        // missing attribute defaults to maxValue*24, which yields maxValue and so fails
        // IsValidCoordinate. A missing x gives 16; a missing y gives 11, which becomes 10 after
        // the row shift.
        private static int GetCoordinateAttribute(XmlReader reader, string name, int maxValue)
        {
            return reader.GetAttributeConverted<int>(name, maxValue * 24) / 24;
        }

        private static bool IsValidCoordinate(int x, int y)
        {
            return 0 <= x && x < 16 && 0 <= y && y < 10;
        }

        private static bool TryParseRangeCSV(string value, out Range<int> range)
        {
            string[] values = value.Split(csvSeparator, StringSplitOptions.RemoveEmptyEntries);
            range = default(Range<int>);
            switch (values.Length)
            {
                case 1:
                    int val;
                    if (Int32.TryParse(values[0], out val))
                    {
                        range = new Range<int>(val);
                        return true;
                    }
                    break;
                case 2:
                    int min, max;
                    if (Int32.TryParse(values[0], out min) && Int32.TryParse(values[1], out max))
                    {
                        range = new Range<int>(min, max);
                        return true;
                    }
                    break;
            }
            return false;
        }

        // Culture-invariant, case-insensitive comparison. The name must not be null, which the
        // callers ensure by checking for null or empty first.
        protected static bool EqualsIgnoreCase(string name, string value)
        {
            return name.Equals(value, StringComparison.InvariantCultureIgnoreCase);
        }

        // Throws through the reader unless the cursor is on, or moves to, a start element with the
        // given name.
        protected static void ThrowOnInvalidStartElementException(XmlReader reader, string name)
        {
            if (!reader.IsStartElement(name))
            {
                reader.ThrowInvalidNodeFoundException();
            }
        }
    }
}
