/*
 * Caches one XmlSerializer per type on top of Cache. Get<T> looks up typeof(T), and since Factory
 * is never set here, a miss falls through to the FactoryMethod override, which builds a serializer
 * and subscribes the two strict handlers. Those handlers throw XmlException on any unknown element
 * or attribute, so deserialization fails instead of skipping them. Instance is the shared cache
 * that the reader and writer extensions use.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace SolvaRel.Utility.Xml
{
    public class XmlSerializerCache : Cache<Type, XmlSerializer>
    {
        public static readonly XmlSerializerCache
            Instance = new XmlSerializerCache();
        public static readonly XmlSerializerNamespaces
            EmptyNamespaces = new XmlSerializerNamespaces();
        public readonly static XmlElementEventHandler
            StrictUnknownElementHandler = StrictUnknownElement;
        public readonly static XmlAttributeEventHandler
            StrictUnknownAttributeHandler = StrictUnknownAttribute;

        static XmlSerializerCache()
        {
            // A single mapping of empty prefix to empty namespace stops XmlSerializer from
            // emitting the default xsi and xsd declarations when serializing.
            EmptyNamespaces.Add(string.Empty, string.Empty);
        }

        public XmlSerializer Get<T>()
        {
            return Get(typeof(T));
        }

        protected override XmlSerializer FactoryMethod(Type key)
        {
            var xmlSerializer = new XmlSerializer(key);
            UseStrict(xmlSerializer);
            return xmlSerializer;
        }

        public static void UseStrict(XmlSerializer xmlSerializer)
        {
            xmlSerializer.UnknownElement += StrictUnknownElementHandler;
            xmlSerializer.UnknownAttribute += StrictUnknownAttributeHandler;
        }

        public static void RemoveStrict(XmlSerializer xmlSerializer)
        {
            // Removal works because UseStrict added these same static delegate instances.
            xmlSerializer.UnknownElement -= StrictUnknownElementHandler;
            xmlSerializer.UnknownAttribute -= StrictUnknownAttributeHandler;
        }

        private static void StrictUnknownElement(object sender, XmlElementEventArgs e)
        {
            throw new XmlException(string.Format("Unknown XML element \"{0}\" encountered!", e.Element.Name), null, e.LineNumber, e.LinePosition);
        }

        private static void StrictUnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
            throw new XmlException(string.Format("Unknown XML attribute \"{0}\" encountered!", e.Attr.Name), null, e.LineNumber, e.LinePosition);
        }
    }
}
