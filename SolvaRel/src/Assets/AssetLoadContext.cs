using static SolvaRel.Utility.Throw;
using System.IO;

namespace SolvaRel.Assets
{
    /// <summary>
    /// Encapsulates data and functionality related to the loading of an asset in its original load context.
    /// 
    /// To load assets of sub-components directly, without the risk of corruption by external asset content managers, use this contextual functionality.
    /// </summary>
    public struct AssetLoadContext
    {
        /// <summary>
        /// A struct: copies share the repository and provider, but each copy has its own cached
        /// directory, so a copy returned by value from a property recomputes Directory on every
        /// read.
        /// </summary>
        private readonly AssetRepository assetRepository;
        private readonly AssetProvider assetProvider;
        public readonly string Name;
        public readonly bool Force;
        public readonly bool Global;

        private string directory;

        /// <summary>
        /// Initializes a new asset load context.
        /// </summary>
        /// <param name="assetRepository">The load context asset repository.</param>
        /// <param name="assetProvider">The load context asset provider.</param>
        /// <param name="name">The root asset name.</param>
        /// <param name="force">whether the load must be forced.</param>
        /// <param name="global">Whether the asset is globally loaded.</param>
        public AssetLoadContext(AssetRepository assetRepository, AssetProvider assetProvider, string name, bool force, bool global)
        {
            // Name is not checked and may be null; only Directory fails on it.
            ArgumentNull.IsNull(assetRepository, "assetRepository");
            ArgumentNull.IsNull(assetProvider, "assetProvider");

            this.assetRepository = assetRepository;
            this.assetProvider = assetProvider;
            this.Name = name;
            this.Force = force;
            this.Global = global;

            this.directory = null;
        }

        /// <summary>
        /// Loads a shared asset.
        /// </summary>
        /// <typeparam name="TShared">The type of shared asset.</typeparam>
        /// <param name="assetName">The name of the shared asset.</param>
        /// <returns>The asset wrapping the loaded shared asset.</returns>
        public Asset<TShared> LoadSharedAsset<TShared>(string assetName)
            where TShared : class
        {
            Asset<TShared> result = null;
            try
            {
                // The name is tried as given first; any exception, not only a missing asset,
                // switches to the path beside the root asset.
                result = assetProvider.Load<TShared>(assetName, Force);
            }
            catch (System.Exception)
            {
                // Example: Name "Levels/Forest/map" and assetName "tiles" give
                // "Levels\Forest\tiles". If this load also throws, that exception propagates and
                // the first one is lost.
                var toLoad = Path.Combine(Directory, assetName);
                result = assetProvider.Load<TShared>(toLoad, Force);
            }
            return result;
        }

        /// <summary>
        /// Prepares an asset name for loading.
        /// </summary>
        /// <param name="assetName">The asset name.</param>
        /// <returns>The prepared asset name.</returns>
        public string PrepareAssetName(string assetName)
        {
            return this.assetRepository.PrepareAssetName(assetName);
        }

        /// <summary>
        /// Gets the root directory of the assets.
        /// </summary>
        public string RootDirectory
        {
            get { return this.assetRepository.RootDirectory; }
        }

        /// <summary>
        /// Gets the directory of the load context root asset.
        /// </summary>
        public string Directory
        {
            // A null Name yields a null directory, which is never cached and makes Path.Combine
            // throw.
            get { return this.directory ?? (this.directory = Path.GetDirectoryName(Name)); }
        }
    }
}
