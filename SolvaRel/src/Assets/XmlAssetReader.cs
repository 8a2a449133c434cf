using SolvaRel.Utility.Xml;
using System.Xml;

namespace SolvaRel.Assets
{
    /// <summary>
    /// Supports reading of assets. Provides an asset context that can load shared assets safely.
    /// </summary>
    public class XmlAssetReader : XmlContextualReader
    {
        /// <summary>
        /// Initializes a new reader.
        /// </summary>
        /// <param name="reader">The original reader.</param>
        /// <param name="assetLoadContext">The load context of the source asset.</param>
        /// <param name="context">The context the reader functions in.</param>
        public XmlAssetReader(XmlReader reader, AssetLoadContext assetLoadContext, object context = null)
            : base(reader, context)
        {
            // The context struct is stored by value; each read of the property returns a fresh
            // copy, so its Directory is recomputed per call.
            this.AssetLoadContext = assetLoadContext;
        }

        /// <summary>
        /// Gets the load context of the source asset.
        /// </summary>
        public AssetLoadContext AssetLoadContext
        {
            get;
            // Fixed for the reader's lifetime, so every shared reference in the document resolves
            // against this one root asset.
            private set;
        }
    }
}
