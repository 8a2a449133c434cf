/*
 * Extension helpers on XmlReader for parsing XML by hand. They create readers that skip comments,
 * whitespace and processing instructions, read required or typed attributes, and assert start
 * elements. They also read lists and dictionaries whose items are deserialized with serializers
 * from XmlSerializerCache.Instance. Errors are raised as XmlException carrying the reader's line
 * and position, or 0 and 0 when the reader has no line info. The list and dictionary readers first
 * consume the wrapper start tag with ReadNonEmptyStartElement, then loop while the current node is
 * an element, and finally consume the wrapper's end tag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;

namespace SolvaRel.Utility.Xml
{
    /// <summary>
    /// Extends functionality of <see cref="XmlReader"/>.
    /// </summary>
    public static class XmlReaderExtension
    {
        // Allow ignoring comments, whitespaces and processing instructions.
        public static readonly XmlReaderSettings IgnoreCommentsAndWhitespaceSettings = CreateIgnoreCommentsAndWhitespaceSettings();

        /// <summary>
        /// Both factories pass the one shared settings object; use
        /// CreateIgnoreCommentsAndWhitespaceSettings for a private copy to change.
        /// </summary>
        public static XmlReader CreateIgnoreCommentsAndWhitespace(this Stream stream)
        {
            return XmlReader.Create(stream, IgnoreCommentsAndWhitespaceSettings);
        }

        public static XmlReader CreateIgnoreCommentsAndWhitespace(string inputUri)
        {
            return XmlReader.Create(inputUri, IgnoreCommentsAndWhitespaceSettings);
        }

        /// <summary>
        /// Returns a fresh instance on each call; the chained assignment sets all three Ignore
        /// flags to true.
        /// </summary>
        public static XmlReaderSettings CreateIgnoreCommentsAndWhitespaceSettings()
        {
            var xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.IgnoreComments =
                xmlReaderSettings.IgnoreWhitespace =
                xmlReaderSettings.IgnoreProcessingInstructions =
                true;
            return xmlReaderSettings;
        }


        #region Attribute

        /// <summary>
        /// Presence test only: an attribute written as name="" yields an empty string, not null,
        /// and so counts as present.
        /// </summary>
        public static bool HasAttirbute(this XmlReader reader, string attributeName)
        {
            return reader.GetAttribute(attributeName) != null;
        }

        public static bool HasAttirbute(this XmlReader reader, string attributeName, string namespaceURI)
        {
            return reader.GetAttribute(attributeName, namespaceURI) != null;
        }

        /// <summary>
        /// Throws XmlException with the reader's position when the attribute is absent; an empty
        /// value is returned unchanged.
        /// </summary>
        public static string GetRequiredAttribute(this XmlReader reader, string attributeName)
        {
            return CheckRequiredAttribute(reader, attributeName, reader.GetAttribute(attributeName));
        }

        public static string GetRequiredAttribute(this XmlReader reader, string attributeName, string namespaceURI)
        {
            return CheckRequiredAttribute(reader, attributeName, reader.GetAttribute(attributeName, namespaceURI));
        }

        /// <summary>
        /// An absent attribute yields defaultValue; otherwise the text goes through
        /// Convert.ChangeType with the invariant culture, so value="1.5" gives 1.5 as a double
        /// under any machine culture, and malformed text such as "abc" for int throws
        /// FormatException rather than XmlException.
        /// </summary>
        public static T GetAttributeConverted<T>(this XmlReader reader, string attributeName, T defaultValue = default(T)) where T : IConvertible
        {
            return ConvertAttributeValue(reader.GetAttribute(attributeName), defaultValue);
        }

        public static T GetAttributeConverted<T>(this XmlReader reader, string attributeName, string namespaceURI, T defaultValue = default(T)) where T : IConvertible
        {
            return ConvertAttributeValue(reader.GetAttribute(attributeName, namespaceURI), defaultValue);
        }

        private static T ConvertAttributeValue<T>(string attribute, T defaultValue = default(T)) where T : IConvertible
        {
            if (attribute == null)
            {
                return defaultValue;
            }
            else
            {
                return (T)Convert.ChangeType(attribute, typeof(T), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// attributeId only fills the message text.
        /// </summary>
        private static string CheckRequiredAttribute(XmlReader reader, object attributeId, string attribute)
        {
            if (attribute == null)
            {
                int lineNumber, linePosition;
                reader.GetLineInfo(out lineNumber, out linePosition);
                throw new XmlException(string.Format("Missing XML attribute ({0})!", attributeId), null, lineNumber, linePosition);
            }

            return attribute;
        }

        #endregion


        #region Element

        /// <summary>
        /// Reports 0 and 0 and returns false when the reader lacks IXmlLineInfo or has no line
        /// info; the throwing helpers ignore the result and pass these values on.
        /// </summary>
        public static bool GetLineInfo(this XmlReader reader, out int lineNumber, out int linePosition)
        {
            var lineInfo = reader as IXmlLineInfo;
            if (lineInfo != null && lineInfo.HasLineInfo())
            {
                lineNumber = lineInfo.LineNumber;
                linePosition = lineInfo.LinePosition;
                return true;
            }
            else
            {
                lineNumber = 0;
                linePosition = 0;
                return false;
            }
        }

        #region XmlReader.ReadStartElement Extension

        // XmlReader.ReadStartElement will automatically move a non empty XElement as XmlReader's current node.
        // However, we need to know if the current node is a non empty element or not after ReadStartElement is called (in case  of XmlReader.IsEmptyElement will return false)
        // so we have to pass that as return value of ReadStartElement method.
        
        // Note that on final call of XmlReader.ReadEndElement on the last empty element node as argument, the XmlReader.Read will be called 
        // and so the .IsEmptyElement of this XmlReader extension might be inaccurate!
        // So do not call the IsEmptyElement method call right after XmlReader.ReadEndElement for empty elements.
        
        public static bool ReadNonEmptyStartElement(this XmlReader reader)
        {
            // IsEmptyElement must be read before ReadStartElement, which moves past the tag: for
            // <a/> the whole element is consumed and false comes back, so the caller must not call
            // ReadEndElement; for <a>..</a> true comes back and the caller must later consume
            // </a>.
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            return !isEmptyElement;
        }

        /// <summary>
        /// ReadStartElement throws XmlException if the current content node is not an element with
        /// this name.
        /// </summary>
        public static bool ReadNonEmptyStartElement(this XmlReader reader, string name)
        {
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement(name);
            return !isEmptyElement;
        }

        public static bool ReadNonEmptyStartElement(this XmlReader reader, string localname, string ns)
        {
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement(localname, ns);
            return !isEmptyElement;
        }

        #endregion

        #region Assert element

        /// <summary>
        /// Declared void but always throws; the message goes through string.Format, so literal
        /// braces in it must be doubled.
        /// </summary>
        public static void ThrowXmlException(this XmlReader reader, string message, params object[] args)
        {
            ThrowXmlException(reader, null, message, args);
        }

        public static void ThrowXmlException(this XmlReader reader, Exception innerException, string message, params object[] args)
        {
            int lineNumber, linePosition;
            reader.GetLineInfo(out lineNumber, out linePosition);
            throw new XmlException(string.Format(message, args), innerException, lineNumber, linePosition);
        }

        public static void ThrowInvalidNodeFoundException(this XmlReader reader)
        {
            // Uses the name of the current node, which is empty for text nodes.
            ThrowXmlException(reader, "Invalid XML node ({0}) found!", reader.Name);
        }

        public static void RequireStartElement(this XmlReader reader)
        {
            // IsStartElement first moves to content, so leading comments or whitespace are skipped
            // before the test.
            if (!reader.IsStartElement())
            {
                ThrowXmlException(reader, "Missing XML start element!");
            }
        }

        public static void RequireStartElement(this XmlReader reader, string name)
        {
            if (!reader.IsStartElement(name))
            {
                ThrowXmlException(reader, "Missing XML start element ({0})!", name);
            }
        }

        public static void RequireStartElement(this XmlReader reader, string localname, string ns)
        {
            if (!reader.IsStartElement(localname, ns))
            {
                // The placeholders swap order: localname "Item" in ns "urn:a" prints as
                // (urn:a:Item).
                ThrowXmlException(reader, "Missing XML start element ({1}:{0})!", localname, ns);
            }
        }

        #endregion

        #region XmlReader.Read...Element Extension

        public static T ReadElement<T>(this XmlReader reader, XmlSerializer xmlSerializer)
        {
            // The result of Deserialize is cast to T, so a serializer built for another type makes
            // the cast throw InvalidCastException.
            return (T)xmlSerializer.Deserialize(reader);
        }

        public static T ReadElement<T>(this XmlReader reader)
        {
            // Uses the shared strict serializer, so unknown child elements or attributes inside
            // the element make deserialization fail through its XmlException handlers.
            return reader.ReadElement<T>(XmlSerializerCache.Instance.Get<T>());
        }

        // Do not use XmlReader.ReadElementContent..., since it moves XmlReader.Read one time more and some positions
        // like the last element (of a list) will be lost when reading lists ending with that element.
        
        // An accurate XmlReader.IsEmptyElement value does not get guaranteed.
        
        #endregion

        #region XmlReader.ReadElementContentAs Extension

        public static T ReadElementContentAs<T>(this XmlReader reader, IXmlNamespaceResolver namespaceResolver = null)
        {
            // Reads the current element's text content converted to T and leaves the reader past
            // its end tag.
            return (T)reader.ReadElementContentAs(typeof(T), namespaceResolver);
        }

        public static T ReadElementContentAs<T>(this XmlReader reader, IXmlNamespaceResolver namespaceResolver, string localName, string namespaceURI)
        {
            return (T)reader.ReadElementContentAs(typeof(T), namespaceResolver, localName, namespaceURI);
        }

        #endregion

        #region XmlReader.ReadElementContentAs{List|Dictionary} Extension

        // Note that ReaderElementAsList or ReadElementContentAsDictionary methods don't deserialize the element as itself,
        // they only parse it. So the XmlRootAttribute or XmlTypeAttribute of an element might be ignored.

        #region List

        public static List<T> ReadElementContentAsList<T>(this XmlReader reader)
        {
            // Starts a new list; the wrapper's start tag is consumed here, before the internal
            // reader runs.
            return reader.ReadElementContentAsListInternal(new List<T>(), reader.ReadNonEmptyStartElement());
        }

        public static List<T> ReadElementContentAsList<T>(this XmlReader reader, string name)
        {
            return reader.ReadElementContentAsListInternal(new List<T>(), reader.ReadNonEmptyStartElement(name));
        }

        public static List<T> ReadElementContentAsList<T>(this XmlReader reader, string localname, string ns)
        {
            return reader.ReadElementContentAsListInternal(new List<T>(), reader.ReadNonEmptyStartElement(localname, ns));
        }

        public static void ReadElementContentAsList<T>(this XmlReader reader, List<T> list)
        {
            // Appends to the caller's list without clearing it.
            reader.ReadElementContentAsListInternal(list, reader.ReadNonEmptyStartElement());
        }

        public static void ReadElementContentAsList<T>(this XmlReader reader, List<T> list, string name)
        {
            reader.ReadElementContentAsListInternal(list, reader.ReadNonEmptyStartElement(name));
        }

        public static void ReadElementContentAsList<T>(this XmlReader reader, List<T> list, string localname, string ns)
        {
            reader.ReadElementContentAsListInternal(list, reader.ReadNonEmptyStartElement(localname, ns));
        }

        /// <summary>
        /// nonEmpty is the result of ReadNonEmptyStartElement; when it is false the reader is left
        /// untouched and the list is returned as given.
        /// </summary>
        private static List<T> ReadElementContentAsListInternal<T>(this XmlReader reader, List<T> list, bool nonEmpty)
        {
            // If the current node is a start element, ReadStartElement should have been called before calling this method.
            if (nonEmpty)
            {
                var xmlSerializer = XmlSerializerCache.Instance.Get<T>();
                // Deserialize consumes one whole item and leaves the reader on the next node; the
                // loop stops at the wrapper's end tag, which ReadEndElement then consumes.
                // NodeType is tested without skipping other node kinds, so items are expected back
                // to back, as a reader with IgnoreCommentsAndWhitespaceSettings delivers them.
                // Example: <Items><int>1</int><int>2</int></Items> with T int yields [1, 2].
                while (reader.NodeType == XmlNodeType.Element)
                {
                    list.Add((T)xmlSerializer.Deserialize(reader));
                }
                reader.ReadEndElement();
            }

            return list;
        }

        #endregion

        #region UCS Dictionary

        public static Dictionary<TKey, TValue> ReadElementContentAsDictionary<TKey, TValue>(this XmlReader reader)
        {
            var dictionary = new Dictionary<TKey, TValue>();
            // The creating overloads delegate to the filling overloads with a new Dictionary.
            reader.ReadElementContentAsDictionary<TKey, TValue>(dictionary);
            return dictionary;
        }

        public static Dictionary<TKey, TValue> ReadElementContentAsDictionary<TKey, TValue>(this XmlReader reader, string name)
        {
            var dictionary = new Dictionary<TKey, TValue>();
            reader.ReadElementContentAsDictionary<TKey, TValue>(dictionary, name);
            return dictionary;
        }

        public static Dictionary<TKey, TValue> ReadElementContentAsDictionary<TKey, TValue>(this XmlReader reader, string localname, string ns)
        {
            var dictionary = new Dictionary<TKey, TValue>();
            reader.ReadElementContentAsDictionary<TKey, TValue>(dictionary, localname, ns);
            return dictionary;
        }

        public static void ReadElementContentAsDictionary<TKey, TValue>(this XmlReader reader, IDictionary<TKey, TValue> dictionary)
        {
            // Adds to the caller's dictionary; existing entries stay.
            reader.ReadElementContentAsDictionaryInternal(dictionary, reader.ReadNonEmptyStartElement());
        }

        public static void ReadElementContentAsDictionary<TKey, TValue>(this XmlReader reader, IDictionary<TKey, TValue> dictionary, string name)
        {
            reader.ReadElementContentAsDictionaryInternal(dictionary, reader.ReadNonEmptyStartElement(name));
        }

        public static void ReadElementContentAsDictionary<TKey, TValue>(this XmlReader reader, IDictionary<TKey, TValue> dictionary, string localname, string ns)
        {
            reader.ReadElementContentAsDictionaryInternal(dictionary, reader.ReadNonEmptyStartElement(localname, ns));
        }

        /// <summary>
        /// Each child must be an Item holding Key then Value in that order, each wrapping one
        /// serialized element. Example with string keys and int values:
        /// &lt;Map&gt;&lt;Item&gt;&lt;Key&gt;&lt;string&gt;a&lt;/string&gt;&lt;/Key&gt;&lt;Value&gt;&lt;int&gt;1&lt;/int&gt;&lt;/Value&gt;&lt;/Item&gt;&lt;/Map&gt;
        /// yields {"a": 1}.
        /// </summary>
        private static IDictionary<TKey, TValue> ReadElementContentAsDictionaryInternal<TKey, TValue>(this XmlReader reader, IDictionary<TKey, TValue> dictionary, bool nonEmpty)
        {
            // If the current node is a start element, ReadStartElement should have been called before calling this method.
            if (nonEmpty)
            {
                var xmlSerializerKey = XmlSerializerCache.Instance.Get<TKey>();
                var xmlSerializerValue = XmlSerializerCache.Instance.Get<TValue>();
                while (reader.NodeType == XmlNodeType.Element)
                {
                    // Throws XmlException if a child element has any other name.
                    reader.ReadStartElement("Item");

                    TKey key = reader.ReadXmlElementItemValue<TKey>("Key", xmlSerializerKey);
                    TValue value = reader.ReadXmlElementItemValue<TValue>("Value", xmlSerializerValue);
                    // Add throws ArgumentException on a repeated key, so duplicate Items stop the
                    // read partway, with the earlier entries already added.
                    dictionary.Add(key, value);
                    reader.ReadEndElement();
                }
                reader.ReadEndElement();
            }

            return dictionary;
        }

        /// <summary>
        /// Enters the named wrapper, deserializes the one element inside it, and consumes the
        /// wrapper's end tag; a second element inside the wrapper makes ReadEndElement throw.
        /// </summary>
        private static TValue ReadXmlElementItemValue<TValue>(this XmlReader reader, string name, XmlSerializer xmlSerializer)
        {
            reader.ReadStartElement(name);
            TValue value = (TValue)xmlSerializer.Deserialize(reader);
            reader.ReadEndElement();
            return value;
        }

        #endregion

        #endregion

        #endregion
    }
}
