/*
 * Wraps a single ItemEventSkill so XmlSerializer can read and write skills whose concrete type is
 * only known at run time. Writing records the concrete type in a type attribute and serializes the
 * skill as a child element. Reading resolves the type from that attribute or, failing that, from
 * the child element's name. It then deserializes with a cached serializer for that type.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using SolvaRel.Utility.Reflection;
using SolvaRel.Utility.Xml;

namespace Overburdened.Components.Items
{

    /// <summary>
    /// Derived items from this class in order to get XML (de)serialization to work correctly.
    /// </summary>
    /// <seealso cref="ItemEventSkill"/>
    /// <seealso cref="Overburdened.Components.Items.Skills"/>
    [XmlRoot("Skill")]
    public struct XmlItemEventSkill : IXmlSerializable
    {
        private const string AttributeType = "type";
        private const string FallbackNamespace = "Overburdened.Components.Items.Skills";

        public const string TypeNameExtension = "ItemEventSkill";

        /// <summary>
        /// Tries four names in order: the name plus the extension in the skills namespace, the
        /// plain name in that namespace, the name plus the extension anywhere, and the plain name
        /// anywhere. For Jab, the first lookup asks for
        /// Overburdened.Components.Items.Skills.JabItemEventSkill. The last lookup's result is
        /// returned even when it fails, so callers check for null.
        /// </summary>
        public static Type FindType(string name, string typeNameExtension = TypeNameExtension)
        {
            Type type;
            if (TryFindTypeFallbackNamespace(name + typeNameExtension, out type))
            {
                return type;
            }

            if (TryFindTypeFallbackNamespace(name, out type))
            {
                return type;
            }

            if (TypeCache.TryFindType(name + typeNameExtension, out type))
            {
                return type;
            }

            TypeCache.TryFindType(name, out type);
            return type;
        }

        private static bool TryFindTypeFallbackNamespace(string name, out Type type)
        {
            return TypeCache.TryFindType(FallbackNamespace + "." + name, out type);
        }

        public ItemEventSkill Skill;

        #region IXmlSerializable Members

        /// <summary>
        /// Returns null, as IXmlSerializable implementations are expected to.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Type skillType = null;
            var attrb = reader.GetAttribute(AttributeType);
            // The type attribute, when present and resolvable, takes precedence over the element
            // name.
            if (attrb != null)
            {
                skillType = FindType(attrb);
            }

            if (reader.ReadNonEmptyStartElement())
            {
                // Without a resolved attribute, the current element name is used; a Jab element
                // maps to JabItemEventSkill.
                if (skillType == null)
                {
                    skillType = FindType(reader.Name);
                    if (skillType == null)
                    {
                        reader.ThrowXmlException("No type found for \"{0}\" attribute value: {1}, nor for \"{2}\" implementation name: {3}", AttributeType, attrb, typeof(ItemEventSkill).Name, reader.Name);
                    }
                }

                Skill = (ItemEventSkill)XmlSerializerCache.Instance.Get(skillType).Deserialize(reader);
                // Consumes the wrapper's end tag after the skill element has been deserialized.
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // A null skill writes only the base type name and no child element.
            if (Skill == null)
            {
                writer.WriteAttributeString(AttributeType, typeof(ItemEventSkill).ToPrettyFullName());
            }
            else
            {
                Type skillType = Skill.GetType();
                writer.WriteAttributeString(AttributeType, skillType.ToPrettyFullName());

                System.Xml.Serialization.XmlSerializer serializer = XmlSerializerCache.Instance.Get(skillType);
                serializer.Serialize(writer, Skill, XmlSerializerCache.EmptyNamespaces);
            }
        }

        #endregion
    }

}
