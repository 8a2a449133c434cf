/*
 * A set of string tags that reads and writes XML as one child element per string, using the shared
 * string serializer from XmlSerializerCache.
 */
using System.Collections.Generic;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;
using System.Xml;
using System.Xml.Serialization;

namespace Overburdened.Components
{
    public class Tags : IXmlSerializable
    {
        public static readonly Tags None = new Tags();
        private HashSet<string> strings = new HashSet<string>();

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader.ReadNonEmptyStartElement())
            {
                var xmlSerializerString = XmlSerializerCache.Instance.Get<string>();
                // Reads child elements until a non-element node such as the closing tag.
                // Duplicates collapse in the HashSet, and ReadEndElement then consumes the
                // wrapper's end tag.
                while (reader.NodeType == XmlNodeType.Element)
                {
                    Strings.Add((string)xmlSerializerString.Deserialize(reader));
                }
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            var xmlSerializerString = XmlSerializerCache.Instance.Get<string>();
            // Only the children are written; the wrapper element comes from the caller, and
            // HashSet order is not defined.
            foreach (var str in Strings)
            {
                writer.WriteElement(xmlSerializerString, str);
            }
        }

        public HashSet<string> Strings
        {
            get { return strings; }
            set { NonNullable.Set(ref strings, value); }
        }
    }
}
