namespace SolvaRel.Diagnostics.Events
{
    #region Namespace Imports

    using System;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using SolvaRel.Utility;
    using SolvaRel.Utility.Reflection;
    using SolvaRel.Utility.Xml;

    #endregion

    /// <summary>
    /// The RelativeEvent represent an IDiagnosticEvent, with the FrameCounter relative to the parent's StartFrame.
    /// </summary>
    [Serializable]
    public struct RelativeEvent : IXmlSerializable
    {
        /// <summary>
        /// XML element name for a serialized RelativeEvent instance. (The singular type-name.)
        /// </summary>
        public static readonly string ElementName = typeof(RelativeEvent).Name;

        /// <summary>
        /// XML attribute name for a serialized RelativeEvent instance, which represent the relative starting frame.
        /// </summary>
        private const string AttributeStartFrame = "startFrame";

        /// <summary>
        /// XML attribute name for a serialized RelativeEvent instance, which references an external XML file as its contents.
        /// </summary>
        private const string AttributeInclude = "include";

        /// <summary>
        /// XML attribute name for a serialized RelativeEvent instance, which represents the type; required it the subject event is a sub-type, from within a different namespace.
        /// </summary>
        private const string AttributeType = "type";

        /// <summary>
        /// The starting frame, which is relative to the parent.
        ///  The actual frame is represented by the sum of the parent file-system's starting frame and this number.
        /// </summary>
        private int startFrame;

        /// <summary>
        /// The event at the recorded frame location.
        /// </summary>
        private DiagnosticEvent diagnosticEvent;

        /// <summary>
        /// Currently only populated when performing deserialization from an XML source; can be used to resolve relative information.
        /// </summary>
        private string baseURI;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelativeEvent" /> struct.
        /// </summary>
        /// <param name="startFrame">The FrameCounter relative to the parent file-system's startFrame.</param>
        /// <param name="diagnosticEvent">The IDiagnosticEvent to relatively record.</param>
        public RelativeEvent(int startFrame, DiagnosticEvent diagnosticEvent)
        {
            // The check runs before any field is assigned, so a struct built with this constructor
            // always carries an event; a default(RelativeEvent) still holds null.
            Throw.ArgumentNull.IsNull(diagnosticEvent, "diagnosticEvent", "A relative diagnostic event must be non-null!");

            this.startFrame = startFrame;
            this.diagnosticEvent = diagnosticEvent;
            baseURI = null;
        }

        /// <summary>
        /// Implicitly unpacks the RelativeEvent struct to get the embedded IDiagnosticEvent.
        /// </summary>
        /// <param name="relativeEvent">The relative event setup.</param>
        /// <returns>The IDiagnosticEvent</returns>
        public static implicit operator DiagnosticEvent(RelativeEvent relativeEvent)
        {
            // Returns null for a default instance, since only the constructor and ReadXml assign
            // the event.
            return relativeEvent.DiagnosticEvent;
        }

        /// <summary>
        /// The StartFrame, which is relative to the parent.
        ///  The actual frame is represented by the sum of the parent file-system's starting frame and this number.
        /// </summary>
        public int StartFrame
        {
            get
            {
                return startFrame;
            }
        }

        /// <summary>
        /// The recorded event at the relative frame location.
        /// </summary>
        public DiagnosticEvent DiagnosticEvent
        {
            get
            {
                return diagnosticEvent;
            }
        }

        /// <summary>
        /// In case this instance was loaded from an XML source, otherwise null.
        /// </summary>
        public string BaseURI
        {
            get
            {
                return baseURI;
            }
        }

        #region IXmlSerializable Implementation

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Captured first, so even an instance whose contents come from an include keeps the
            // location of the outer document.
            baseURI = reader.BaseURI;

            Type specializedType;
            string include;
            int? startFrame;
            // All attributes are read while the reader still sits on the start tag; once the
            // element is entered they are no longer reachable.
            ReadXmlRelativeEventAttributes(reader, out startFrame, out specializedType, out include);

            // An include replaces the inline contents: the included file supplies the event and,
            // unless overridden below, the start frame.
            if (include != null)
            {
                // Recurses into ReadXml with a new reader, so the included file may itself include
                // another; baseURI is then overwritten with the included file's location.
                ReadXmlInclude(include);
                // The outer element may still be written with a separate end tag, but it must
                // contain nothing before that tag.
                if (reader.ReadNonEmptyStartElement())
                {
                    if (reader.NodeType != XmlNodeType.EndElement)
                        reader.ThrowXmlException("DiagnosticEvent can't be specified when including contents from another URI!");
                    reader.ReadEndElement();
                }
            }
            else
            {
                // Without an include, the element must hold exactly one child event element; an
                // empty element has nothing to deserialize.
                if (reader.IsEmptyElement)
                    reader.ThrowXmlException("No diagnostic event found!");

                reader.ReadStartElement();
                // An explicit type attribute wins; otherwise the child element's name selects the
                // sub-type.
                specializedType = ReadXmlResolveTypeFromEventName(reader, specializedType);
                // The "as" cast leaves the field null, without an error, if the serializer yields
                // something that is not a DiagnosticEvent.
                diagnosticEvent = XmlSerializerCache.Instance.Get(specializedType).Deserialize(reader) as DiagnosticEvent;
                reader.ReadEndElement();
            }

            // Applied last, so a startFrame on the outer element overrides the value read from an
            // included file. If neither sets it, the field keeps whatever it held before ReadXml
            // was called.
            if (startFrame != null)
            {
                this.startFrame = startFrame.Value;
            }
        }

        private void ReadXmlInclude(string path)
        {
            using (var incReader = XmlReaderExtension.CreateIgnoreCommentsAndWhitespace(path))
            {
                // The included file's root must be an element named after this struct, the same
                // shape as an inline RelativeEvent.
                incReader.RequireStartElement(GetType().Name);
                ReadXml(incReader);
            }
        }

        /// <summary>
        /// Each value stays null when its attribute is absent, so the caller can tell "not given"
        /// apart from a parsed value such as 0.
        /// </summary>
        private static void ReadXmlRelativeEventAttributes(XmlReader reader, out int? startFrame, out Type type, out  string include)
        {
            startFrame = null;
            {
                var attributeValue = reader.GetAttribute("startFrame");
                int value;
                if (attributeValue != null)
                {
                    if (!int.TryParse(attributeValue, out value))
                        reader.ThrowXmlException("Invalid \"startFrame\" attribute integer value: {0}!", attributeValue);
                    startFrame = value;
                }
            }

            type = null;
            {
                var attributeValue = reader.GetAttribute("type");
                if (attributeValue != null)
                {
                    // An unknown type name is treated as a format error rather than falling back
                    // to the element name.
                    type = DiagnosticEvent.FindSubType(attributeValue, true);
                    if (type == null)
                        reader.ThrowXmlException("No matching DiagnosticEvent sub-type found for full-name: \"{0}\"!", attributeValue);
                }
            }

            include = reader.GetAttribute("include");
        }

        private Type ReadXmlResolveTypeFromEventName(XmlReader reader, Type type)
        {
            if (type == null)
            {
                // Here reader.Name is the child element's name, because the caller has already
                // stepped inside the RelativeEvent element.
                type = DiagnosticEvent.FindSubType(reader.Name, true);
                if (type == null)
                    reader.ThrowXmlException("No matching DiagnosticEvent sub-type found for event-node-name: \"{0}\"!", reader.Name);
            }
            return type;
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // The start frame is always written, including 0, so a read-back value never depends
            // on an include.
            writer.WriteAttributeString("startFrame", StartFrame.ToString());
            var eventType = DiagnosticEvent.GetType();
            // The type attribute is only written when the event's namespace is not one of the
            // fallback namespaces; for those, ReadXml must be able to resolve the type from the
            // element name alone.
            if (DiagnosticEvent.FallbackNamespaces.IndexOf(eventType.Namespace) == -1)
                writer.WriteAttributeString("type", eventType.FullName);
            // The empty namespaces keep the child element free of xmlns declarations.
            XmlSerializerCache.Instance.Get(eventType).Serialize(writer, DiagnosticEvent, XmlSerializerCache.EmptyNamespaces);
        }


        #endregion IXmlSerializable Implementation
    }
}
