/*
 * Wraps an existing XmlReader and adds a Context object that callers can attach and read back.
 * Each override hands its call straight to the wrapped reader, so the wrapper keeps no position of
 * its own: node type, depth, attributes and end-of-file all belong to the wrapped reader. Reading
 * through either object moves both. Derived readers, such as XmlAssetReader in this document, pass
 * the wrapped reader and context up through the constructor and add their own state. Code that
 * receives a plain XmlReader can then cast it back to reach that state. Close and Dispose also
 * reach the wrapped reader, so the wrapper takes ownership of it.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using static SolvaRel.Utility.Throw;

namespace SolvaRel.Utility.Xml
{
    /// <summary>
    /// Provides a reader that is aware of a <see cref="Context"/> object.
    /// </summary>
    public class XmlContextualReader : XmlReader
    {
        /// <summary>
        /// Initializes a new contextual reader, wrapping the original reader.
        /// </summary>
        /// <param name="reader">The original reader.</param>
        /// <param name="context">The context the reader functions in.</param>
        public XmlContextualReader(XmlReader reader, object context = null)
        {
            // The check runs before any assignment, so this constructor never leaves Reader null.
            // A null context is accepted and stored as is.
            ArgumentNull.IsNull(reader, "reader", "Reader can not be null!");

            // Reader has a private setter and is assigned only here. The wrapper therefore stays
            // bound to the same underlying reader for its whole lifetime.
            this.Reader = reader;
            // Context is only stored; no member of this class reads it. Consumers fetch it from
            // the reader themselves.
            this.Context = context;
        }

        /// <summary>
        /// Closes the wrapped reader.
        /// </summary>
        public override void Close()
        {
            // Closing the wrapper closes the reader that was passed in. A caller that still holds
            // that reader cannot keep reading from it afterwards.
            Reader.Close();
        }

        /// <summary>
        /// Closes the reader.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            // The base disposal runs first. The wrapped reader is disposed only when disposing is
            // true, which is the path taken by an explicit Dispose call.
            base.Dispose(disposing);

            if (disposing)
            {
                if (Reader != null)
                    Reader.Dispose();
            }
        }

        /// <summary>
        /// An out-of-range index goes to the wrapped reader unchanged, so its exception is the one
        /// the caller sees.
        /// </summary>
        public override string GetAttribute(int i)
        {
            return Reader.GetAttribute(i);
        }

        public override string GetAttribute(string name, string namespaceURI)
        {
            return Reader.GetAttribute(name, namespaceURI);
        }

        public override string GetAttribute(string name)
        {
            // AssetSource.ReadXml reads its "name" attribute through this overload. A null result
            // for an absent attribute is what tells AssetSource there is no shared asset name.
            return Reader.GetAttribute(name);
        }

        /// <summary>
        /// The wrapped reader's IsStartElement may first move past whitespace or comments to reach
        /// content. Because position is shared, that move also shows up on this wrapper.
        /// </summary>
        public override bool IsStartElement()
        {
            return Reader.IsStartElement();
        }

        public override bool IsStartElement(string name)
        {
            return Reader.IsStartElement(name);
        }

        public override bool IsStartElement(string localname, string ns)
        {
            return Reader.IsStartElement(localname, ns);
        }

        public override string LookupNamespace(string prefix)
        {
            return Reader.LookupNamespace(prefix);
        }

        /// <summary>
        /// MoveToAttribute and the other attribute moves below change the wrapped reader's current
        /// node. Calling MoveToElement afterwards returns to the owning element on that same
        /// reader.
        /// </summary>
        public override void MoveToAttribute(int i)
        {
            Reader.MoveToAttribute(i);
        }

        public override bool MoveToAttribute(string name)
        {
            return Reader.MoveToAttribute(name);
        }

        public override bool MoveToAttribute(string name, string ns)
        {
            return Reader.MoveToAttribute(name, ns);
        }

        /// <summary>
        /// Whatever nodes MoveToContent skips are skipped for the wrapper as well, since the
        /// wrapper has no separate cursor.
        /// </summary>
        public override XmlNodeType MoveToContent()
        {
            return Reader.MoveToContent();
        }

        public override bool MoveToElement()
        {
            return Reader.MoveToElement();
        }

        public override bool MoveToFirstAttribute()
        {
            return Reader.MoveToFirstAttribute();
        }

        public override bool MoveToNextAttribute()
        {
            return Reader.MoveToNextAttribute();
        }

        /// <summary>
        /// All forward movement happens here or in the other forwarded reads. Base-class helpers
        /// that this class does not override act only through these overrides, so they also end up
        /// moving the wrapped reader.
        /// </summary>
        public override bool Read()
        {
            return Reader.Read();
        }

        public override bool ReadAttributeValue()
        {
            return Reader.ReadAttributeValue();
        }

        /// <summary>
        /// The typed content reads below keep the wrapped reader's conversion rules. A value that
        /// cannot be converted throws from the wrapped reader, not from this class.
        /// </summary>
        public override object ReadContentAs(Type returnType, IXmlNamespaceResolver namespaceResolver)
        {
            return Reader.ReadContentAs(returnType, namespaceResolver);
        }

        public override int ReadContentAsBase64(byte[] buffer, int index, int count)
        {
            return Reader.ReadContentAsBase64(buffer, index, count);
        }

        public override int ReadContentAsBinHex(byte[] buffer, int index, int count)
        {
            return Reader.ReadContentAsBinHex(buffer, index, count);
        }

        public override bool ReadContentAsBoolean()
        {
            return Reader.ReadContentAsBoolean();
        }

        public override DateTime ReadContentAsDateTime()
        {
            return Reader.ReadContentAsDateTime();
        }

        public override decimal ReadContentAsDecimal()
        {
            return Reader.ReadContentAsDecimal();
        }

        public override double ReadContentAsDouble()
        {
            return Reader.ReadContentAsDouble();
        }

        public override float ReadContentAsFloat()
        {
            return Reader.ReadContentAsFloat();
        }

        public override int ReadContentAsInt()
        {
            return Reader.ReadContentAsInt();
        }

        public override long ReadContentAsLong()
        {
            return Reader.ReadContentAsLong();
        }

        public override object ReadContentAsObject()
        {
            return Reader.ReadContentAsObject();
        }

        public override string ReadContentAsString()
        {
            return Reader.ReadContentAsString();
        }

        /// <summary>
        /// The element-content reads consume the whole element, start tag through end tag, on the
        /// wrapped reader. The wrapper is then positioned on the following node.
        /// </summary>
        public override object ReadElementContentAs(Type returnType, IXmlNamespaceResolver namespaceResolver)
        {
            return Reader.ReadElementContentAs(returnType, namespaceResolver);
        }

        public override object ReadElementContentAs(Type returnType, IXmlNamespaceResolver namespaceResolver, string localName, string namespaceURI)
        {
            return Reader.ReadElementContentAs(returnType, namespaceResolver, localName, namespaceURI);
        }

        public override int ReadElementContentAsBase64(byte[] buffer, int index, int count)
        {
            return Reader.ReadElementContentAsBase64(buffer, index, count);
        }

        public override int ReadElementContentAsBinHex(byte[] buffer, int index, int count)
        {
            return Reader.ReadElementContentAsBinHex(buffer, index, count);
        }

        public override bool ReadElementContentAsBoolean()
        {
            return Reader.ReadElementContentAsBoolean();
        }

        public override bool ReadElementContentAsBoolean(string localName, string namespaceURI)
        {
            return Reader.ReadElementContentAsBoolean(localName, namespaceURI);
        }

        public override DateTime ReadElementContentAsDateTime()
        {
            return Reader.ReadElementContentAsDateTime();
        }

        public override DateTime ReadElementContentAsDateTime(string localName, string namespaceURI)
        {
            return Reader.ReadElementContentAsDateTime(localName, namespaceURI);
        }

        public override decimal ReadElementContentAsDecimal()
        {
            return Reader.ReadElementContentAsDecimal();
        }

        public override decimal ReadElementContentAsDecimal(string localName, string namespaceURI)
        {
            return Reader.ReadElementContentAsDecimal(localName, namespaceURI);
        }

        public override double ReadElementContentAsDouble()
        {
            return Reader.ReadElementContentAsDouble();
        }

        public override double ReadElementContentAsDouble(string localName, string namespaceURI)
        {
            return Reader.ReadElementContentAsDouble(localName, namespaceURI);
        }

        public override float ReadElementContentAsFloat()
        {
            return Reader.ReadElementContentAsFloat();
        }

        public override float ReadElementContentAsFloat(string localName, string namespaceURI)
        {
            return Reader.ReadElementContentAsFloat(localName, namespaceURI);
        }

        public override int ReadElementContentAsInt()
        {
            return Reader.ReadElementContentAsInt();
        }

        public override int ReadElementContentAsInt(string localName, string namespaceURI)
        {
            return Reader.ReadElementContentAsInt(localName, namespaceURI);
        }

        public override long ReadElementContentAsLong()
        {
            return Reader.ReadElementContentAsLong();
        }

        public override long ReadElementContentAsLong(string localName, string namespaceURI)
        {
            return Reader.ReadElementContentAsLong(localName, namespaceURI);
        }

        public override object ReadElementContentAsObject()
        {
            return Reader.ReadElementContentAsObject();
        }

        public override object ReadElementContentAsObject(string localName, string namespaceURI)
        {
            return Reader.ReadElementContentAsObject(localName, namespaceURI);
        }

        public override string ReadElementContentAsString()
        {
            return Reader.ReadElementContentAsString();
        }

        public override string ReadElementContentAsString(string localName, string namespaceURI)
        {
            return Reader.ReadElementContentAsString(localName, namespaceURI);
        }

        /// <summary>
        /// ReadElementString and the related overloads behave exactly as on the wrapped reader,
        /// including any exception when the current node is not the expected element.
        /// </summary>
        public override string ReadElementString()
        {
            return Reader.ReadElementString();
        }

        public override string ReadElementString(string name)
        {
            return Reader.ReadElementString(name);
        }

        public override string ReadElementString(string localname, string ns)
        {
            return Reader.ReadElementString(localname, ns);
        }

        /// <summary>
        /// AssetSource.ReadXml calls this after reading an element's content to consume the closing
        /// tag. A mismatched node therefore fails inside the wrapped reader.
        /// </summary>
        public override void ReadEndElement()
        {
            Reader.ReadEndElement();
        }

        public override string ReadInnerXml()
        {
            return Reader.ReadInnerXml();
        }

        public override string ReadOuterXml()
        {
            return Reader.ReadOuterXml();
        }

        /// <summary>
        /// ReadStartElement and its overloads check and step past the start tag on the wrapped
        /// reader. The named overloads compare against that reader's current name.
        /// </summary>
        public override void ReadStartElement()
        {
            Reader.ReadStartElement();
        }

        public override void ReadStartElement(string name)
        {
            Reader.ReadStartElement(name);
        }

        public override void ReadStartElement(string localname, string ns)
        {
            Reader.ReadStartElement(localname, ns);
        }

        public override string ReadString()
        {
            return Reader.ReadString();
        }

        /// <summary>
        /// The subtree reader comes directly from the wrapped reader and is not wrapped again. Code
        /// handed that reader cannot reach Context, and for an XmlAssetReader it cannot reach the
        /// AssetLoadContext either. AssetSource.ReadXmlShared rejects a reader of that kind through
        /// its Argument.If check.
        /// </summary>
        public override XmlReader ReadSubtree()
        {
            return Reader.ReadSubtree();
        }

        /// <summary>
        /// The ReadTo methods return false when no match is found. The wrapped reader decides where
        /// it is left in that case, and the wrapper reports that same position.
        /// </summary>
        public override bool ReadToDescendant(string name)
        {
            return Reader.ReadToDescendant(name);
        }

        public override bool ReadToDescendant(string localName, string namespaceURI)
        {
            return Reader.ReadToDescendant(localName, namespaceURI);
        }

        public override bool ReadToFollowing(string name)
        {
            return Reader.ReadToFollowing(name);
        }

        public override bool ReadToFollowing(string localName, string namespaceURI)
        {
            return Reader.ReadToFollowing(localName, namespaceURI);
        }

        public override bool ReadToNextSibling(string name)
        {
            return Reader.ReadToNextSibling(name);
        }

        public override bool ReadToNextSibling(string localName, string namespaceURI)
        {
            return Reader.ReadToNextSibling(localName, namespaceURI);
        }

        /// <summary>
        /// ReadValueChunk is only usable when the wrapped reader allows it, as CanReadValueChunk
        /// below reports.
        /// </summary>
        public override int ReadValueChunk(char[] buffer, int index, int count)
        {
            return Reader.ReadValueChunk(buffer, index, count);
        }

        /// <summary>
        /// Skip moves past the current element and all of its children on the wrapped reader.
        /// </summary>
        public override void Skip()
        {
            Reader.Skip();
        }

        public override void ResolveEntity()
        {
            Reader.ResolveEntity();
        }

        /// <summary>
        /// This property and every property after it report the state of the wrapped reader's
        /// current node. None of them is cached, so each read reflects the latest move.
        /// </summary>
        public override int AttributeCount
        {
            get { return Reader.AttributeCount; }
        }

        public override string BaseURI
        {
            get { return Reader.BaseURI; }
        }

        public override bool CanReadBinaryContent
        {
            get { return Reader.CanReadBinaryContent; }
        }

        public override bool CanReadValueChunk
        {
            get { return Reader.CanReadValueChunk; }
        }

        public override bool CanResolveEntity
        {
            get { return Reader.CanResolveEntity; }
        }

        public override int Depth
        {
            get { return Reader.Depth; }
        }

        public override bool EOF
        {
            get { return Reader.EOF; }
        }

        public override bool HasAttributes
        {
            get { return Reader.HasAttributes; }
        }

        public override bool HasValue
        {
            get { return Reader.HasValue; }
        }

        public override bool IsDefault
        {
            get { return Reader.IsDefault; }
        }

        /// <summary>
        /// IsEmptyElement is true only while the wrapped reader is positioned on a self-closing
        /// start tag. Once the reader moves on, the value changes.
        /// </summary>
        public override bool IsEmptyElement
        {
            get { return Reader.IsEmptyElement; }
        }

        public override string LocalName
        {
            get { return Reader.LocalName; }
        }

        public override string Name
        {
            get { return Reader.Name; }
        }

        public override XmlNameTable NameTable
        {
            get { return Reader.NameTable; }
        }

        public override string NamespaceURI
        {
            get { return Reader.NamespaceURI; }
        }

        /// <summary>
        /// AssetSource.ReadXml checks this value for EndElement right after the start element. That
        /// check is how it tells an element with no content apart from one holding a serialized
        /// asset.
        /// </summary>
        public override XmlNodeType NodeType
        {
            get { return Reader.NodeType; }
        }

        public override string Prefix
        {
            get { return Reader.Prefix; }
        }

        public override char QuoteChar
        {
            get { return Reader.QuoteChar; }
        }

        public override ReadState ReadState
        {
            get { return Reader.ReadState; }
        }

        public override IXmlSchemaInfo SchemaInfo
        {
            get { return Reader.SchemaInfo; }
        }

        /// <summary>
        /// These are the wrapped reader's settings, not settings of the wrapper. They may be null
        /// for readers that were not built with settings.
        /// </summary>
        public override XmlReaderSettings Settings
        {
            get { return Reader.Settings; }
        }

        public override string Value
        {
            get { return Reader.Value; }
        }

        public override Type ValueType
        {
            get { return Reader.ValueType; }
        }

        public override string XmlLang
        {
            get { return Reader.XmlLang; }
        }

        public override XmlSpace XmlSpace
        {
            get { return Reader.XmlSpace; }
        }

        /// <summary>
        /// The indexers look up attributes on the wrapped reader's current element by position or
        /// by name. For a missing name they return what the wrapped reader returns.
        /// </summary>
        public override string this[int i]
        {
            get { return Reader[i]; }
        }

        public override string this[string name]
        {
            get { return Reader[name]; }
        }

        public override string this[string name, string namespaceURI]
        {
            get { return Reader[name, namespaceURI]; }
        }

        /// <summary>
        /// Gets the wrapped reader.
        /// </summary>
        public XmlReader Reader
        {
            // The getter is public and the setter private, so derived readers can read Reader but
            // cannot swap it after construction.
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the contextual object that the reader operates within.
        /// </summary>
        public object Context
        {
            // Context can be replaced at any time, even while reading. Code that reads it partway
            // through a document sees whichever value was set last.
            get;
            set;
        }
    }
}
