/*
 * Builds a DungeonTemplate from an XML document whose root is a DungeonTemplate element. The
 * root's child elements can come in any order. The tile map is read by the inherited
 * TileMapAssetLoader reader, and the coordinate lists by generic list readers. After that, the
 * template's OnXmlDeserialization hook runs with the reader.
 */
using System;
using System.IO;
using System.Xml;
using SolvaRel.Assets;
using SolvaRel.Utility.Xml;
using SolvaRel.World.Loaders;

namespace Overburdened.Components.Loaders
{
    [AssetLoader(new string[] { Extension },
        Allowed = new Type[] { typeof(DungeonTemplate) },
        Priority = short.MaxValue)]
    public class DungeonTemplateAssetLoader : TileMapAssetLoader
    {
        public const string Extension = "xml";

        protected override object Load<T>(ref Context<T> context)
        {
            using (XmlReader reader = context.Stream.CreateIgnoreCommentsAndWhitespace())
            {
                return this.ReadElementContentAsDungeonTemplate(ref context, reader);
            }
        }

        private DungeonTemplate ReadElementContentAsDungeonTemplate<T>(ref Context<T> context, XmlReader reader) where T : class
        {
            if (!reader.IsStartElement("DungeonTemplate"))
            {
                reader.ThrowInvalidNodeFoundException();
            }

            // An empty root, or one with nothing after its start tag, is rejected. IsEmptyElement
            // is tested before Read because Read moves past the start tag.
            if (reader.IsEmptyElement || !reader.Read())
            {
                reader.ThrowXmlException("Empty DungeonTemplate node found!");
            }

            DungeonTemplate template = new DungeonTemplate();
            this.ReadDungeonTemplateChildNodes(ref context, reader, template);
            // ReadEndElement consumes the closing root tag, so OnXmlDeserialization runs only
            // after every child has been read.
            reader.ReadEndElement();
            template.OnXmlDeserialization(reader);
            return template;
        }

        private void ReadDungeonTemplateChildNodes<T>(ref Context<T> context, XmlReader reader, DungeonTemplate dungeonTemplate) where T : class
        {
            // Loops while the cursor is on a start element. Every branch consumes its element,
            // which moves the loop forward, and a repeated element replaces the earlier value. An
            // unknown element name throws.
            while (reader.IsStartElement())
            {
                switch (reader.Name)
                {
                    case "TileMap":
                        // Asset.Wrap turns the inline tile map into the asset reference the
                        // template stores.
                        dungeonTemplate.TileMap = Asset.Wrap(this.ReadElementContentAsTileMap(ref context, reader));
                        break;
                    case "OptionalWallCoordinates":
                        dungeonTemplate.OptionalWallCoordinates = reader.ReadElementContentAsList<Microsoft.Xna.Framework.Point>();
                        break;
                    case "StartEndCoordinates":
                        dungeonTemplate.StartEndCoordinates = reader.ReadElementContentAsList<DungeonTemplate.StartEndCoordinate>();
                        break;
                    case "MonsterCoordinates":
                        dungeonTemplate.MonsterCoordinates = reader.ReadElementContentAsList<Microsoft.Xna.Framework.Point>();
                        break;
                    case "PickupCoordinates":
                        dungeonTemplate.PickupCoordinates = reader.ReadElementContentAsList<Microsoft.Xna.Framework.Point>();
                        break;
                    case "ChestCoordinates":
                        dungeonTemplate.ChestCoordinates = reader.ReadElementContentAsList<Microsoft.Xna.Framework.Point>();
                        break;
                    default:
                        reader.ThrowInvalidNodeFoundException();
                        break;
                }
            }
        }
    }
}
