/*
 * Reads an XML list of item descriptors into an ItemDescriptor array. Load walks the
 * ArrayOfItemDescriptor root and ReadItemDescriptor handles each child. The per-property switches
 * dispatch on element name, either to plain value reads or to nested readers for attributes and
 * skills. Each reading loop runs while the cursor sits on an element, so every branch must consume
 * its whole element or the loop would never end.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SolvaRel.Assets;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;
using Overburdened.Components.Items;

namespace Overburdened.Components.Loaders
{
    /// <summary>
    /// Registered for the same xml extension as DungeonTemplateAssetLoader, but only for
    /// ItemDescriptor[] requests and with the lowest priority value.
    /// </summary>
    [AssetLoader(new string[] { DungeonTemplateAssetLoader.Extension },
        Allowed = new Type[] { typeof(ItemDescriptor[]) },
        Priority = short.MinValue)]
    public class ItemDescriptorArrayAssetLoader : AssetLoader
    {
        protected override object Load<T>(ref Context<T> context)
        {
            using (XmlReader reader = context.Stream.CreateIgnoreCommentsAndWhitespace())
            using (XmlAssetReader assetReader = new XmlAssetReader(reader, context.BaseContext))
            {
                // 256 is only the starting capacity; the list grows as needed.
                List<ItemDescriptor> descriptors = new List<ItemDescriptor>(256);
                // When ReadNonEmptyStartElement returns false, the loop and the end tag are
                // skipped and an empty array is returned.
                if (assetReader.ReadNonEmptyStartElement("ArrayOfItemDescriptor"))
                {
                    while (assetReader.NodeType == XmlNodeType.Element)
                    {
                        descriptors.Add(this.ReadItemDescriptor(assetReader));
                    }
                    assetReader.ReadEndElement();
                }

                return descriptors.ToArray();
            }
        }

        // Returns a descriptor even for an empty ItemDescriptor element, with every property left
        // as the constructor set it.
        private ItemDescriptor ReadItemDescriptor(XmlReader reader)
        {
            ItemDescriptor descriptor = new ItemDescriptor();
            if (reader.ReadNonEmptyStartElement("ItemDescriptor"))
            {
                while (reader.NodeType == XmlNodeType.Element)
                {
                    this.ReadItemDescriptorProperty(reader, descriptor);
                }
                reader.ReadEndElement();
            }

            return descriptor;
        }

        // Property elements may come in any order; a repeated one overwrites the earlier value,
        // and an unknown name throws. Each ReadElementContentAs call consumes the element, which
        // moves the caller's loop forward.
        private void ReadItemDescriptorProperty(XmlReader reader, ItemDescriptor itemDescriptor)
        {
            switch (reader.Name)
            {
                case "Name":
                    itemDescriptor.Name = reader.ReadElementContentAsString();
                    break;
                case "Type":
                    itemDescriptor.Type = Enum<ItemType>.ParseName(reader.ReadElementContentAsString());
                    break;
                case "Sprite":
                    itemDescriptor.Sprite = reader.ReadElementContentAsString();
                    break;
                case "Sound":
                    itemDescriptor.Sound = reader.ReadElementContentAsString();
                    break;
                case "Level":
                    itemDescriptor.Level = reader.ReadElementContentAsInt();
                    break;
                case "Attributes":
                    itemDescriptor.Attributes = this.ReadElementContentAsAttributes(reader);
                    break;
                case "Skills":
                    itemDescriptor.Skills = this.ReadElementContentAsItemEventSkills(reader);
                    break;
                case "ChargeBased":
                    // ReadElementContentAsBoolean follows XML Schema rules, so true, false, 1 and
                    // 0 are accepted.
                    itemDescriptor.ChargeBased = reader.ReadElementContentAsBoolean();
                    break;
                case "ChargesMax":
                    itemDescriptor.ChargesMax = reader.ReadElementContentAsInt();
                    break;
                case "ChargeCounter":
                    itemDescriptor.ChargeCounter = reader.ReadElementContentAsString();
                    break;
                default:
                    reader.ThrowInvalidNodeFoundException();
                    break;
            }
        }

        // Stat elements that are missing keep their ItemAttributes defaults, and an empty
        // Attributes element gives an ItemAttributes with all defaults.
        private ItemAttributes ReadElementContentAsAttributes(XmlReader reader)
        {
            ItemAttributes itemAttributes = new ItemAttributes();
            if (reader.ReadNonEmptyStartElement())
            {
                while (reader.NodeType == XmlNodeType.Element)
                {
                    this.ReadItemAttributesProperty(reader, itemAttributes);
                }

                reader.ReadEndElement();
            }

            return itemAttributes;
        }

        // Each stat is read as an int; an unknown stat name throws.
        private void ReadItemAttributesProperty(XmlReader reader, ItemAttributes itemAttributes)
        {
            switch (reader.Name)
            {
                case "Attack":
                    itemAttributes.Attack = reader.ReadElementContentAsInt();
                    break;
                case "Defense":
                    itemAttributes.Defense = reader.ReadElementContentAsInt();
                    break;
                case "Vitality":
                    itemAttributes.Vitality = reader.ReadElementContentAsInt();
                    break;
                case "Speed":
                    itemAttributes.Speed = reader.ReadElementContentAsInt();
                    break;
                case "Luck":
                    itemAttributes.Luck = reader.ReadElementContentAsInt();
                    break;
                default:
                    reader.ThrowInvalidNodeFoundException();
                    break;
            }
        }

        // Each child element becomes one XmlItemEventSkill, whose ReadXml must consume that
        // element. Skills keep their document order, and an empty Skills element gives an empty
        // array.
        private XmlItemEventSkill[] ReadElementContentAsItemEventSkills(XmlReader reader)
        {
            List<XmlItemEventSkill> xmlItemEventSkills = new List<XmlItemEventSkill>();
            if (reader.ReadNonEmptyStartElement())
            {
                while (reader.NodeType == XmlNodeType.Element)
                {
                    XmlItemEventSkill xmlItemEventSkill = new XmlItemEventSkill();
                    xmlItemEventSkill.ReadXml(reader);
                    xmlItemEventSkills.Add(xmlItemEventSkill);
                }

                reader.ReadEndElement();
            }

            return xmlItemEventSkills.ToArray();
        }

        private static void ThrowOnInvalidStartElementException(XmlReader reader, string name)
        {
            if (!reader.IsStartElement(name))
            {
                reader.ThrowInvalidNodeFoundException();
            }
        }
    }
}
