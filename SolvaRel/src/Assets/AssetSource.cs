using static SolvaRel.Utility.Throw;
using SolvaRel.Utility.Xml;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SolvaRel.Assets
{
    /// <summary>
    /// A serializable/deserializable asset extracted from its load context. may be a shared asset.
    /// </summary>
    /// <typeparam name="T">The class type of the asset source.</typeparam>
    public struct AssetSource<T> : IXmlSerializable
        where T : class
    {
        /// <summary>
        /// Its presence marks a reference to a shared asset; without it the element holds the asset
        /// inline or nothing.
        /// </summary>
        private const string AttributeName = "name";

        /// <summary>
        /// The underlying asset.
        /// </summary>
        public Asset<T> Asset;

        /// <summary>
        /// Initializes a new asset source with the context-free asset.
        /// </summary>
        public AssetSource(Asset<T> asset)
        {
            this.Asset = asset;
        }

        public static implicit operator Asset<T>(AssetSource<T> assetSource)
        {
            return assetSource.Asset;
        }

        /// <summary>
        /// Relies on Asset&lt;T&gt;'s own conversion to T.
        /// </summary>
        public static implicit operator T(AssetSource<T> assetSource)
        {
            return assetSource.Asset;
        }

        public static implicit operator AssetSource<T>(Asset<T> asset)
        {
            return new AssetSource<T>(asset);
        }

        /// <summary>
        /// This member is reserved. It returns null
        /// </summary>
        /// <returns>Always null.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Read before the start element is consumed, while the reader still sits on the
            // element that carries the attribute.
            var name = reader.GetAttribute(AttributeName);
            if (reader.ReadNonEmptyStartElement())
            {
                // An element with a name and no content is a shared reference; an element with
                // neither leaves Asset unchanged, which is null for a new source.
                if (reader.NodeType == XmlNodeType.EndElement)
                    this.ReadXmlEmpty(reader, name);
                else
                    this.ReadXmlAsset(reader, name);

                // Only the non-empty path has an end tag to consume.
                reader.ReadEndElement();
            }
            else
                this.ReadXmlEmpty(reader, name);
        }

        private void ReadXmlEmpty(XmlReader reader, string name)
        {
            if (name != null)
                this.ReadXmlShared(reader, name);
        }

        private void ReadXmlShared(XmlReader reader, string name)
        {
            var xmlAssetReader = reader as XmlAssetReader;

            // Only an XmlAssetReader carries the load context, so shared references cannot be read
            // through a plain reader.
            Argument.If(xmlAssetReader == null, "The reader must be an XmlAssetReader instance!", "reader");

            this.Asset = xmlAssetReader.AssetLoadContext.LoadSharedAsset<T>(name);
        }

        private void ReadXmlAsset(XmlReader reader, string name)
        {
            if (name != null)
            {
                // A name together with inline content is rejected rather than preferring one of
                // them.
                reader.ThrowXmlException("Ambiguous asset source encountered!");
            }

            var serializer = XmlSerializerCache.Instance.Get<T>();
            var t = serializer.Deserialize(reader) as T;

            // Wrap is given no name, and WriteXml writes assets without an AssetName back inline,
            // which keeps the round trip.
            this.Asset = Assets.Asset.Wrap(t, null);
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">Receives the serialized data.</param>
        public void WriteXml(XmlWriter writer)
        {
            // Writes an element with no attribute and no content, which ReadXml reads back as a
            // null asset.
            if (this.Asset == null)
                return; //Leaves a null element

            // A named asset is written as a reference only; its content is not serialized.
            if (this.Asset.AssetName != null)
            {
                writer.WriteAttributeString(AttributeName, this.Asset.AssetName);
            }
            else
            {
                var serializer = XmlSerializerCache.Instance.Get<T>();
                serializer.Serialize(writer, this.Value, XmlSerializerCache.EmptyNamespaces);
            }
        }

        /// <summary>
        /// Gets whether the asset is null.
        /// </summary>
        public bool IsNullAsset { get { return Assets.Asset.Null(this.Asset); } }

        /// <summary>
        /// The asset value.
        /// </summary>
        public T Value { get { return this.Asset.Value; } }
    }
}
