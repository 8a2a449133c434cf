/*
 * Deserializes an asset of type T from its stream with a cached XmlSerializer, reading through a
 * reader that skips comments and whitespace, wrapped in an XmlAssetReader.
 */
using System.Xml.Serialization;
using SolvaRel.Utility.Xml;

namespace SolvaRel.Assets.Loaders
{
    [AssetLoader("xml")]
    public class XmlAssetLoader : AssetLoader
    {
        protected override object Load<T>(ref Context<T> context)
        {
            // Both readers are disposed when the asset is returned or when deserialization throws.
            using (var reader = context.Stream.CreateIgnoreCommentsAndWhitespace())
            using (var assetReader = new XmlAssetReader(reader, context.BaseContext))
            {
                var serializer = XmlSerializerCache.Instance.Get<T>();
                var asset = serializer.Deserialize(assetReader);
                return asset;
            }
        }
    }
}
