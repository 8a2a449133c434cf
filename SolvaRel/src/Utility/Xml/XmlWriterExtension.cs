/*
 * Writes collections and values as XML in the layout the XmlReaderExtension readers parse back. A
 * list becomes a caller-named wrapper holding one serialized element per item. A dictionary
 * becomes a wrapper holding, per entry, an Item element with Key and Value wrappers, each holding
 * one serialized element. Every value goes through a cached serializer from
 * XmlSerializerCache.Instance together with EmptyNamespaces. The public ...Element overloads open
 * the wrapper, the private ...EndElement helpers write the content and close it, and the
 * ...Content methods can be called alone inside an element the caller already opened.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace SolvaRel.Utility.Xml
{
    /// <summary>
    /// Extends functionality of <see cref="XmlWriter"/>.
    /// </summary>
    public static class XmlWriterExtension
    {
        #region UCS List

        public static void WriteListElement<T>(this XmlWriter writer, IList<T> list, string localname, bool omitEmpty = false)
        {
            // WriteEmptyCollection returns true when the element should be written; an empty
            // collection with omitEmpty writes nothing, otherwise an empty list gives <Items />,
            // which the readers treat as empty.
            if (WriteEmptyCollection(omitEmpty, list))
            {
                writer.WriteStartElement(localname);
                writer.WriteListEndElement(list);
            }
        }

        public static void WriteListElement<T>(this XmlWriter writer, IList<T> list, string localname, string ns, bool omitEmpty = false)
        {
            if (WriteEmptyCollection(omitEmpty, list))
            {
                writer.WriteStartElement(localname, ns);
                writer.WriteListEndElement(list);
            }
        }

        public static void WriteListElement<T>(this XmlWriter writer, IList<T> list, string prefix, string localname, string ns, bool omitEmpty = false)
        {
            if (WriteEmptyCollection(omitEmpty, list))
            {
                writer.WriteStartElement(prefix, localname, ns);
                writer.WriteListEndElement(list);
            }
        }

        /// <summary>
        /// Shared tail of the three overloads: the start tag is already open, so this writes the
        /// items and then closes it.
        /// </summary>
        private static void WriteListEndElement<T>(this XmlWriter writer, IList<T> list)
        {
            writer.WriteListContent(list);
            writer.WriteEndElement();
        }

        public static void WriteListContent<T>(this XmlWriter writer, IList<T> list)
        {
            // The serializer is chosen by the static type T, so every item, including one of a
            // derived type, is written with the serializer built for T.
            XmlSerializer xmlSerializer = XmlSerializerCache.Instance.Get<T>();
            foreach (var item in list)
            {
                writer.WriteElement(xmlSerializer, item);
            }
        }

        #endregion

        #region UCS Dictionary

        public static void WriteDictionaryElement<TKey, TValue>(this XmlWriter writer, IDictionary<TKey, TValue> dictionary, string localname, bool omitEmpty = false)
        {
            if (WriteEmptyCollection(omitEmpty, dictionary))
            {
                writer.WriteStartElement(localname);
                writer.WriteDictionaryEndElement(dictionary);
            }
        }

        public static void WriteDictionaryElement<TKey, TValue>(this XmlWriter writer, IDictionary<TKey, TValue> dictionary, string localname, string ns, bool omitEmpty = false)
        {
            if (WriteEmptyCollection(omitEmpty, dictionary))
            {
                writer.WriteStartElement(localname, ns);
                writer.WriteDictionaryEndElement(dictionary);
            }
        }

        public static void WriteDictionaryElement<TKey, TValue>(this XmlWriter writer, IDictionary<TKey, TValue> dictionary, string prefix, string localname, string ns, bool omitEmpty = false)
        {
            if (WriteEmptyCollection(omitEmpty, dictionary))
            {
                writer.WriteStartElement(prefix, localname, ns);
                writer.WriteDictionaryEndElement(dictionary);
            }
        }

        private static void WriteDictionaryEndElement<TKey, TValue>(this XmlWriter writer, IDictionary<TKey, TValue> dictionary)
        {
            writer.WriteDictionaryContent(dictionary);
            writer.WriteEndElement();
        }

        public static void WriteDictionaryContent<TKey, TValue>(this XmlWriter writer, IDictionary<TKey, TValue> dictionary)
        {
            // Serializers are fetched once, before the loop, rather than per entry.
            XmlSerializer xmlSerializerKey = XmlSerializerCache.Instance.Get<TKey>();
            XmlSerializer xmlSerializerValue = XmlSerializerCache.Instance.Get<TValue>();
            // Entries come out in the dictionary's enumeration order; each becomes
            // <Item><Key>..</Key><Value>..</Value></Item>, the layout
            // ReadElementContentAsDictionary expects.
            foreach (var item in dictionary)
            {
                writer.WriteStartElement("Item");
                writer.WriteXmlWrappedElement("Key", xmlSerializerKey, item.Key);
                writer.WriteXmlWrappedElement("Value", xmlSerializerValue, item.Value);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Wraps one serialized value in a named element, so the string key "a" becomes
        /// &lt;Key&gt;&lt;string&gt;a&lt;/string&gt;&lt;/Key&gt;.
        /// </summary>
        private static void WriteXmlWrappedElement<TValue>(this XmlWriter writer, string name, XmlSerializer xmlSerializer, TValue value)
        {
            writer.WriteStartElement(name);
            writer.WriteElement(xmlSerializer, value);
            writer.WriteEndElement();
        }

        #endregion

        #region XmlSerializer

        public static void WriteElement<TValue>(this XmlWriter writer, XmlSerializer xmlSerializer, TValue value)
        {
            // EmptyNamespaces keeps xmlns:xsi and xmlns:xsd off every serialized element.
            xmlSerializer.Serialize(writer, value, XmlSerializerCache.EmptyNamespaces);
        }

        public static void WriteElement<TValue>(this XmlWriter writer, TValue value)
        {
            // Uses the cached strict serializer for TValue.
            writer.WriteElement(XmlSerializerCache.Instance.Get<TValue>(), value);
        }

        #endregion

        #region XmlSerializable

        /// <summary>
        /// Writes the wrapper element itself and leaves WriteXml to write only the content, as
        /// IXmlSerializable expects of its callers.
        /// </summary>
        public static void WriteSerializableElement<TXmlSerializable>(this XmlWriter writer, TXmlSerializable xmlSerializable, string localname) where TXmlSerializable : IXmlSerializable
        {
            writer.WriteStartElement(localname);
            writer.WriteSerializableEndElement(xmlSerializable);
        }

        public static void WriteSerializableElement<TXmlSerializable>(this XmlWriter writer, TXmlSerializable xmlSerializable, string localname, string ns) where TXmlSerializable : IXmlSerializable
        {
            writer.WriteStartElement(localname, ns);
            writer.WriteSerializableEndElement(xmlSerializable);
        }

        public static void WriteSerializableElement<TXmlSerializable>(this XmlWriter writer, TXmlSerializable xmlSerializable, string prefix, string localname, string ns) where TXmlSerializable : IXmlSerializable
        {
            writer.WriteStartElement(prefix, localname, ns);
            writer.WriteSerializableEndElement(xmlSerializable);
        }

        private static void WriteSerializableEndElement<TXmlSerializable>(this XmlWriter writer, TXmlSerializable xmlSerializable) where TXmlSerializable : IXmlSerializable
        {
            xmlSerializable.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion

        #region UCS Empty

        private static bool WriteEmptyCollection<T>(bool omitEmpty, ICollection<T> collection)
        {
            // Example: omitEmpty false always writes; omitEmpty true writes only when Count is
            // above zero.
            return !omitEmpty || collection.Count > 0;
        }

        #endregion
    }
}
