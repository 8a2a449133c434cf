using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SolvaRel.Utility;

namespace SolvaRel.Assets
{
    /// <summary>
    /// Base for asset sources; enumeration goes through GetEnumeratorImplementation so the public
    /// GetEnumerator returns a disposable IEnumerator&lt;Asset&gt;.
    /// </summary>
    public abstract class AssetProvider : DisposableResource, IEnumerable<Asset>
    {
        /// <summary>
        /// forceReload asks for the asset to be loaded again even when already present; what that
        /// means is up to the derived provider.
        /// </summary>
        public abstract Asset<T> Load<T>( string assetName, bool forceReload = false ) where T : class;

        /// <summary>
        /// Loads like <see cref="Load{T}(string, bool)"/>; with throwIfNotFound false, a missing asset file
        /// gives null instead of an exception.
        /// </summary>
        public Asset<T> Load<T>( string assetName, bool throwIfNotFound, bool forceReload = false ) where T : class
        {
            try
            {
                return Load<T>(assetName, forceReload);
            }
            catch (Exception e) when (!throwIfNotFound && (e is AssetLoadException ? e.InnerException : e) is FileNotFoundException or DirectoryNotFoundException)
            {
                return null;
            }
        }

        public abstract void Unload();

        /// <summary>
        /// Retrieves an enumerator for the assets that the provider contains. This method exists solely
        /// to guarantee that GetEnumerator() always returns a disposable type.
        /// </summary>
        /// <returns>An enumerator which allows to enumerate the assets in the provider.</returns>
        protected abstract IEnumerator<Asset> GetEnumeratorImplementation();

        /// <summary>
        /// Gets a boolean indicating whether or not the asset provider is currently empty.
        /// </summary>
        /// <returns>True if the asset provider is currently empty; false otherwise.</returns>
        public abstract bool IsEmpty { get; }

        /// <inheritdoc/>
        public IEnumerator<Asset> GetEnumerator()
        {
            return GetEnumeratorImplementation();
        }

        /// <inheritdoc/>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic path forwards to the generic one so both enumerate the same assets.
            return GetEnumerator();
        }
    }
}
