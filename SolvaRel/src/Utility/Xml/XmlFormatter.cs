/*
 * Implements IFormatter by wrapping an object in an Object element whose type attribute names the
 * object's runtime type, with the contents written by a cached XmlSerializer for that type.
 * Deserialize reads that attribute, resolves the type through TypeCache and reads the inner
 * content with the cached serializer for the same type. A null graph is written as an empty Object
 * element, which reads back as null. Binder, Context and SurrogateSelector are not supported and
 * throw NotSupportedException.
 */
using SolvaRel.Utility.Reflection;

using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace SolvaRel.Utility.Xml
{

    /// <summary>
    /// Uses <see cref="XmlSerializerCache"/> 
    /// to utilize Xml Serialization.
    /// </summary>
    public class XmlFormatter : IFormatter
    {

        public const string ElementObject = "Object";
        public const string AttributeType = "type";

        /// <summary>
        /// Public and shared by every Serialize call; callers may change it, but Serialize always
        /// forces CloseOutput off.
        /// </summary>
        public readonly XmlWriterSettings XmlWriterSettings = new XmlWriterSettings();

        public XmlFormatter()
        {
            XmlWriterSettings.Indent = true;
            XmlWriterSettings.IndentChars = "\t";
        }

        public object Deserialize(Stream serializationStream)
        {
            object obj = null;
            using (var reader = XmlReaderExtension.CreateIgnoreCommentsAndWhitespace(serializationStream))
            {
                reader.MoveToContent();
                reader.RequireStartElement(ElementObject);

                // The attribute is read while the reader is still on the start element, before
                // ReadNonEmptyStartElement moves past it.
                var typeName = reader.GetAttribute(AttributeType);
                // An empty Object element skips this block and the result stays null.
                if (reader.ReadNonEmptyStartElement(ElementObject))
                {
                    var type = TypeCache.FindType(typeName, true, true);
                    var xmlSerialzer = XmlSerializerCache.Instance.Get(type);
                    obj = xmlSerialzer.Deserialize(reader);
                    reader.ReadEndElement();
                }
            }

            return obj;
        }

        public void Serialize(Stream serializationStream, object graph)
        {
            // Keeps the caller's stream open when the writer is disposed.
            XmlWriterSettings.CloseOutput = false;
            using (var writer = XmlWriter.Create(serializationStream, XmlWriterSettings))
            {
                writer.WriteStartElement(ElementObject);

                if (graph != null)
                {
                    var type = graph.GetType();
                    // The name written here has to be one that TypeCache.FindType can resolve
                    // again in Deserialize.
                    writer.WriteAttributeString(AttributeType, TypeName.ToPrettyFullName(type, true));

                    var xmlSerialzer = XmlSerializerCache.Instance.Get(type);
                    // Passes XmlSerializerCache.EmptyNamespaces to the serializer.
                    xmlSerialzer.Serialize(writer, graph, XmlSerializerCache.EmptyNamespaces);
                }

                writer.WriteEndElement();
            }
        }

        public SerializationBinder Binder
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public StreamingContext Context
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public ISurrogateSelector SurrogateSelector
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

    }
}
