namespace SolvaRel.Utility.Xml
{
	using System;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;
	using System.Collections.Generic;
	using Utility.Reflection;

	/// <summary>
	/// Wraps a value so its runtime type name is written as the "type" attribute, letting a derived
	/// or interface-typed value be read back as the same concrete type.
	/// </summary>
	[XmlRoot("Object")]
	public struct XmlSerializableObject<T> : IXmlSerializable
	{
		private const string AttributeType = "type";

		public T Object;
		/// <summary>
		/// Namespaces prefixed to a type name that fails to resolve as written; null means no
		/// fallback is tried.
		/// </summary>
		public readonly List<string> FallbackNamespaces;

		public XmlSerializableObject(T obj, List<string> fallbackNamespaces = null)
		{
			this.Object = obj;
			this.FallbackNamespaces = fallbackNamespaces;
		}

		private Type FindType(string name)
		{
			// Try to find type
			Type type = null;
			if (!TypeCache.TryFindType(name, out type) &&
				this.FallbackNamespaces != null)
			{
				// The first namespace in list order that resolves wins; if none does, the method
				// returns null.
				foreach (string fallback in this.FallbackNamespaces)
				{
					// Try to find type using fallback namespace.
					if (TypeCache.TryFindType(string.Format("{0}.{1}", fallback, name), out type))
					{
						break;
					}
				}
			}
			return type;
		}

		public static T ReadXml(XmlReader reader, List<string> fallbackNamespaces = null)
		{
			// Create dummy "XmlSerializableObject"...
			XmlSerializableObject<T> xmlSerializableObject = new XmlSerializableObject<T>(default(T), fallbackNamespaces);
			
			// ... to deserialize value.
			xmlSerializableObject.ReadXml(reader);

			// Return deserialized object.
			return xmlSerializableObject.Object;
		}

		public static void WriteXml(XmlWriter writer, T obj)
		{
			// Create dummy "XmlSerializableObject"...
			XmlSerializableObject<T> xmlSerializableObject = new XmlSerializableObject<T>((T)obj, null);

			// ... to serialize value.
			xmlSerializableObject.WriteXml(writer);
		}

		public static implicit operator T(XmlSerializableObject<T> obj)
		{
			return obj.Object;
		}

		public static implicit operator XmlSerializableObject<T>(T obj)
		{
			return new XmlSerializableObject<T>(obj);
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// Try to use the "type" attribute.
			Type type = null;
			string typeAttribute = reader.GetAttribute(AttributeType);
			if (typeAttribute != null)
			{
				// Find "type" attribute type.
				type = this.FindType(typeAttribute);
			}

			// Read the startElement. When it's an empty element, the serialized value is interpreted as "null".
			if (reader.ReadNonEmptyStartElement())
			{
				// The "type" attribute takes priority; the element name is only used as a type
				// name when the attribute is missing or unresolved.
				if (type == null)
				{
					// Find element name type.
					if ((type = this.FindType(reader.Name)) == null)
					{
						reader.ThrowXmlException("No type found for \"{0}\" attribute value: {1}, nor for object name: {2}", AttributeType, typeAttribute, reader.Name);
					}
				}

				// Get specialized serializer.
				var xmlSerializer = XmlSerializerCache.Instance.Get(type);

				// Read object using specialized serializer.
				this.Object = (T)xmlSerializer.Deserialize(reader);

				// Read end element.
				reader.ReadEndElement();
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			Type staticType = typeof(T);
			// Value types cannot be null, so they are always written with the static type;
			// reference types use the runtime type so subclasses survive the round trip.
			if (staticType.IsValueType ||
				this.Object != null)
			{
				// Write serialized object together with its type name.
				this.WriteXmlObject(writer, staticType.IsValueType ? staticType : this.Object.GetType());
			}
			else
			{
				// A null reference gets only the type attribute and no content, leaving an empty
				// element that ReadXml turns back into null.
				writer.WriteAttributeString(AttributeType, TypeName.ToPrettyFullName(staticType, true));
			}
		}
		
		private void WriteXmlObject(XmlWriter writer, Type type)
		{
			// Write object type name as an attribute.
			writer.WriteAttributeString(AttributeType, TypeName.ToPrettyFullName(type, true));

			// Get specialized serializer.
			var xmlSerializer = XmlSerializerCache.Instance.Get(type);

			// Serialize object using specialized serializer.
			xmlSerializer.Serialize(writer, this.Object, XmlSerializerCache.EmptyNamespaces);
		}
	}
}
