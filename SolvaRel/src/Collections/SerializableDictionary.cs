using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SolvaRel.Utility.Xml;

namespace SolvaRel.Collections
{
    /// <summary>
    /// A dictionary that is XML serializable, as &lt;Item&gt;&lt;Key/&gt;&lt;Value/&gt;&lt;/Item&gt; per entry.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
            : base()
        {
        }

        public SerializableDictionary(int capacity)
            : base(capacity)
        {
        }

        protected SerializableDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the wrapping element with its items into the dictionary.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            reader.ReadElementContentAsDictionary(this);
        }

        /// <summary>
        /// Writes the items; the wrapping element is written by the caller.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteDictionaryContent(this);
        }
    }
}
