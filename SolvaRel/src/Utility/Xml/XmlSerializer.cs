/*
 * Wraps the framework XmlSerializer so that each Deserialize entry point hands its result to
 * HandleDeserialization before returning it. That step notifies objects that implement
 * IXmlDeserializationCallback and passes this serializer along to them.
 */
namespace SolvaRel.Utility.Xml
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Xml.Serialization;

	public class XmlSerializer : System.Xml.Serialization.XmlSerializer
	{
		public XmlSerializer(Type type)
			: base(type)
		{
		}

		protected override Object Deserialize(XmlSerializationReader reader)
		{
			return HandleDeserialization(base.Deserialize(reader));
		}

		/// <summary>
		/// These overloads are declared with new, not override, so they run only when called
		/// through a reference typed as this class; a base-typed reference reaches the framework
		/// methods directly.
		/// </summary>
		public new Object Deserialize(TextReader reader)
		{
			return HandleDeserialization(base.Deserialize(reader));
		}
		public new Object Deserialize(XmlReader reader)
		{
			return HandleDeserialization(base.Deserialize(reader));
		}
		public new Object Deserialize(Stream stream)
		{
			return HandleDeserialization(base.Deserialize(stream));
		}
		public new Object Deserialize(XmlReader xmlReader, string encodingStyle)
		{
			return HandleDeserialization(base.Deserialize(xmlReader, encodingStyle));
		}
		public new Object Deserialize(XmlReader xmlReader, XmlDeserializationEvents events)
		{
			return HandleDeserialization(base.Deserialize(xmlReader, events));
		}
		public new Object Deserialize(XmlReader xmlReader, string encodingStyle, XmlDeserializationEvents events)
		{
			return HandleDeserialization(base.Deserialize(xmlReader, encodingStyle, events));
		}

		/// <summary>
		/// Results that do not implement the interface, null included, come back unchanged; the
		/// callback runs before the caller receives the object.
		/// </summary>
		private Object HandleDeserialization(Object deserialized)
		{
			IXmlDeserializationCallback deserializationCallback = deserialized as IXmlDeserializationCallback;
			if (deserializationCallback != null)
			{
				deserializationCallback.OnXmlDeserialization(this);
			}
			return deserialized;
		}
	}
}
