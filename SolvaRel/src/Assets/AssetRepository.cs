#region Dependencies

using SolvaRel.Utility;
using SolvaRel.Utility.Reflection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;

#endregion Dependencies

namespace SolvaRel.Assets
{
    /// <summary>
    /// Loads and creates instances of any asset.
    /// 
    /// - Ensures that assets are loaded only once. Assets are kept inside a global cache that is flushed upon exit. You need
    /// to call <see cref="Unload()"/> or dispose the repository to unload the assets and free memory.
    /// 
    /// - Enumerates all loaded assets currently in memory.
    /// 
    /// - Taps into an <see cref="AssetLoader"/> system to provide assets that were written correctly. This way an <see cref="AssetCache"/> 
    /// (that can keep assets independent from the global cache, so they can be unloaded without effecting others) can stay
    /// totally decoupled from the <see cref="AssetRepository"/>.
    /// 
    /// - Tracks which assets are shared and how long they take to load.
    /// </summary>
    public class AssetRepository : AssetProvider
    {
        /// <summary>
        /// Only settable while the repository is empty, since prepared names already cached include
        /// the old root.
        /// </summary>
        private string rootDirectory;
        /// <summary>
        /// Keyed by prepared (root-joined) name, case-insensitively, so "A.png" and "a.png" share
        /// one entry.
        /// </summary>
        private readonly Dictionary<string, Asset> assets = new Dictionary<string, Asset>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// One entry per asset currently being loaded, innermost on top; the list gathers assets
        /// requested while that asset's loader runs and is created lazily, so it stays null for
        /// assets without dependencies.
        /// </summary>
        private readonly Stack<KeyValuePair<Asset, List<Asset>>> sharedAssetTracker = new Stack<KeyValuePair<Asset, List<Asset>>>();
        /// <summary>
        /// Names already force-reloaded in the current top-level load, so a shared dependency
        /// requested with force several times is reloaded only once; cleared when the tracker
        /// empties.
        /// </summary>
        private readonly HashSet<string> sharedAssetsLoaded = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        private readonly HashSet<AssetCache> caches = new HashSet<AssetCache>();

        /// <summary>
        /// Runs only across one outermost load; nested loads read Elapsed differences from it
        /// instead of starting their own timing.
        /// </summary>
        private readonly Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Initiates an AssetRepository subclass instance with the desired root directory.
        /// </summary>
        /// <param name="rootDirectory">Root directory for the repository.</param>
        public AssetRepository(string rootDirectory)
        {
            RootDirectory = rootDirectory;

            // Failures are wrapped in AssetLoadException unless this is turned off.
            WrapLoadException = true;
        }

        /// <summary>
        /// Looks for an already existing asset, and returns it, if found. If not, uses a fitting AssetLoader 
        /// to open stream references to the desired asset, and load it.
        /// 
        /// The type of the asset, as well as extension can be used to locate a fitting loader. If a special loader
        /// needs to be implemented, it should be made using the <see cref="AssetLoader"/> phylosophy (e.g., Type loadability
        /// and extension based searches.)
        /// </summary>
        /// <typeparam name="T">Target type.</typeparam>
        /// <param name="assetName">Path (relative or absolute, depending on root directory.)</param>
        /// <returns>The loaded or found asset.</returns>
        /// <exception cref="AssetLoadException">If any error occurs, an AssetLoadException gets thrown.</exception>
        public override Asset<T> Load<T>(string assetName, bool forceReload = false)
        {
            ThrowOnDisposed("Calling Load after Dispose.");

            // Loads through the repository are global, so later cache releases never unload them.
            return LoadExceptionWrapped<T>(this, assetName, forceReload, global: true);
        }

        private Asset<T> LoadExceptionWrapped<T>(AssetProvider assetProvider, string assetName, bool force, bool global) where T : class
        {
            // True only for the outermost call on the stack, which owns the stopwatch start and
            // reset.
            bool isMasterReference = false;

            try
            {
                // master reference operation?
                if (isMasterReference = !stopwatch.IsRunning) stopwatch.Start();

                return LoadInternal<T>(assetProvider, assetName, force, global);
            }
            catch (Exception e)
            {
                // Nested loads rethrow through here as well, so with wrapping enabled an inner
                // failure reaches the caller wrapped once per nesting level.
                if (WrapLoadException) throw AssetLoadException.Create<T>(assetName, e);
                else throw;
            }
            finally
            {
                // if master operation, reset stopwatch to free defenition for next master reference
                if (isMasterReference) stopwatch.Reset();
                
            } // end of try-catch-finally
        }

        /// <summary>
        /// Wraps LoadAsset so a failed first load leaves no half-built entry in the dictionary.
        /// </summary>
        private Asset<T> LoadInternal<T>(AssetProvider assetProvider, string assetName, bool force, bool global) where T : class
        {
            bool isFirstLoad = false;

            // retrieves prepared asset name.
            var preparedName = PrepareAssetName(assetName);

            // A failure while returning an existing asset leaves it cached; only an entry created
            // or reloaded by this call is removed.
            try
            {
                // returns the loaded or created asset.
                return LoadAsset<T>(assetProvider, assetName, preparedName, force, global, out isFirstLoad);
            }
            catch(Exception /* all exceptions pass through AssetLoadException.Create<T>, hence no specific catches */)
            {
                // only remove if it was first load, this handles concurrency
                if (isFirstLoad) assets.Remove(preparedName);

                throw; // rethrow exception
            }
        }

        /// <summary>
        /// Retrieves the asset from cache, or loads it if it wasn't loaded before.
        /// </summary>
        /// <exception cref="ArgumentNullException">If assetName is null.</exception>
        /// <exception cref="ArgumentException">If assetName is white space only.</exception>
        /// <exception cref="InvalidOperationException">If No loader was found, or loader returned an invalid instance.</exception>
        private Asset<T> LoadAsset<T>(AssetProvider assetProvider, string assetName, string preparedName, bool force, bool global, out bool firstLoad) where T : class
        {
            // Set before any throw so the caller's catch sees a defined value.
            firstLoad = false;
            
            // Remembers that HandleUnload ran so HandleReload is called only after a successful
            // reload.
            bool unload = false;

            // Get the asset, if it's been loaded before
            Asset asset = null;
            Asset<T> assetInstance = null;
            // A cached entry requested as another T throws InvalidCastException on the cast below.
            if (assets.TryGetValue(preparedName, out asset))
            {
                assetInstance = (Asset<T>)asset;

                // check for force (it can be for shared assets)
                if (force && !sharedAssetsLoaded.Contains(preparedName))
                {
                    // trigger unload (Since we need to reload below.)
                    assetInstance.HandleUnload(assetProvider, unload = true);

                    // Marks the name so other forced requests within this top-level load reuse the
                    // fresh value.
                    sharedAssetsLoaded.Add(assetInstance.PreparedName);

                    // set isFirstLoad to trigger a rebuffer (for shared assets)
                    firstLoad = true;
                }
                else
                {
                    // simple heristic to keep non-ownwd asset persistent if it's loaded as global at all
                    assetInstance.Global = assetInstance.Global ? true : global;

                    // update shared assets only (no reloads required)
                    UpdateSharedAssets(new KeyValuePair<Asset, List<Asset>>(assetInstance, null));

                    // return already loaded asset
                    return assetInstance;
                } // end of if-else
            } 
            else
            {
                // add sharing info to prevent future refreshes of this type
                if (force) sharedAssetsLoaded.Add(preparedName);

                // create new asset (it doesn't exist)
                assets[preparedName] = asset = assetInstance = new Asset<T>(preparedName, assetName); // always a first load

                // trigger buffer (for shared assets)
                firstLoad = true;
            } // end of if-else

            // load asset tracking shared objects
            LoadAssetWithTracking(assetProvider, assetInstance, force, global);

            // trigger reload (if an unload was triggered)
            if (unload) assetInstance.HandleReload(assetProvider);

            return assetInstance;
        }

        /// <summary>
        /// Pushes the asset as the current parent so nested loads record themselves as its
        /// dependencies.
        /// </summary>
        private void LoadAssetWithTracking<T>(AssetProvider assetProvider, Asset<T> asset, bool force, bool global) where T : class
        {
            // track asset to monitor shared assets
            sharedAssetTracker.Push(new KeyValuePair<Asset, List<Asset>>(asset, null));

            // simple heristic to keep non-ownwd asset persistent if it's loaded as global at all
            asset.Global = asset.Global ? true : global;

            // Every push must be matched by a pop on both paths, or Unload would report a load
            // still running.
            try
            {
                LoadAssetValue(assetProvider, asset, force, global);
            }
            catch (Exception)
            {
                // pop offending item from tracker, as loading failed
                sharedAssetTracker.Pop();

                // inform previous tracker instance about shared objects
                UpdateSharedAssets(new KeyValuePair<Asset, List<Asset>>());

                // The failed asset is not recorded in its parent's shared list.
                throw; // rethrow exception
            }
            
            // update shared asset tracker, and close assset entry.
            UpdateSharedAssets(sharedAssetTracker.Pop(), true);
        }

        /// <summary>
        /// Extension is taken without the dot and lowercased, e.g. "Tex/Hero.PNG" gives "png".
        /// </summary>
        private void LoadAssetValue<T>(AssetProvider assetProvider, Asset<T> asset, bool force, bool global) where T : class
        {
            string extension = Path.GetExtension(asset.PreparedName).Replace(".", string.Empty).ToLowerConditional();
            AssetLoader loader = AssetLoaderResolver.GetLoaderFor<T>(extension);

            // Thrown before the stream is opened, so nothing needs disposing here.
            if (loader == null) throw new InvalidOperationException(string.Format("No AssetLoader found for extension: \"{0}\", and type: {1}", extension, typeof(T)));

            // Elapsed captured now; nested loads run inside LoadAsset, so the difference includes
            // them and parents subtract child times later.
            TimeSpan oldLoadTime = stopwatch.Elapsed;

            // allow load any asset, but decouple stream generic type from loader's generic type coupled with extension
            Stream stream = OpenStream(asset.PreparedName);

            // setup context
            var context = new AssetLoader.Context<T>(this, assetProvider, asset, force, global, extension, stream);

            try
            {
                // load and create the value
                asset.Value = loader.LoadAsset(ref context);

                // calcuate load times
                asset.LoadTime = stopwatch.Elapsed - oldLoadTime;
                // Incremented rather than assigned because children already subtracted their times
                // from it, e.g. 0 - 30ms child + 100ms total = 70ms own.
                asset.LoadTimeWithoutSharedAssets += asset.LoadTime;
            }
            finally
            {
                // Loaders must finish reading inside LoadAsset; the stream is always closed
                // afterwards.
                if (stream != null) stream.Dispose(); // close memory
            }
        }

        /// <summary>
        /// Opens a file stream.
        /// </summary>
        /// <param name="assetName">A file name with it's absolute path.</param>
        /// <returns>An opened file stream.</returns>
        protected virtual Stream OpenStream(string assetName)
        {
            return File.OpenRead(assetName);
        }

        /// <summary>
        /// Prepares names to use with caching. Default implementation checks for nulls and joins asset name with root directory.
        /// </summary>
        /// <param name="assetName">Name of the asset, that needs to be prepared.</param>
        /// <returns>Prepared name.</returns>
        protected internal virtual string PrepareAssetName(string assetName)
        {
            // Null and whitespace names are rejected before any lookup.
            Throw.ArgumentNull.IsNull(assetName, "assetName");
            Throw.Argument.If(string.IsNullOrWhiteSpace(assetName), "String is empty or white-space only!", "assetName");

            // Both slash kinds become the platform separator so "a/b" and "a\\b" map to one key.
            assetName = ReplaceDirectorySeparatorChar(assetName, '\\');
            assetName = ReplaceDirectorySeparatorChar(assetName, '/');
            
            // An absolute assetName makes Path.Combine ignore the root directory.
            return Path.Combine(this.RootDirectory, assetName);
        }

        private static string ReplaceDirectorySeparatorChar(string assetName, char possibleDirectorySeparatorChar)
        {
            return possibleDirectorySeparatorChar != Path.DirectorySeparatorChar ?
                    assetName.Replace(possibleDirectorySeparatorChar, Path.DirectorySeparatorChar) : assetName;
        }

        /// <summary>
        /// Copies the finished child's dependency list onto it, then records it as a dependency of
        /// the parent now on top of the tracker.
        /// </summary>
        private void UpdateSharedAssets(KeyValuePair<Asset, List<Asset>> assetEntry, bool subtractLoadTime = false)
        {
            Asset key = assetEntry.Key;

            // if shared assets created a shared list, update it
            if (assetEntry.Value != null) key.Shared = new ReadOnlyCollection<Asset>(assetEntry.Value);

            // if assets were tracked...
            if (sharedAssetTracker.Count > 0)
            {
                // A default entry from a failed load has a null key, so only the shared-set
                // housekeeping runs.
                if (key != null)
                {
                    // didn't pop the last asset, so get the last asset
                    var lastEntry = sharedAssetTracker.Peek();

                    // move shared records
                    UpdateParentSharedAssets(key, lastEntry);

                    // subtract non-shared (with parent) loadtime
                    if(subtractLoadTime) lastEntry.Key.LoadTimeWithoutSharedAssets -= key.LoadTime;
                }
            }
            else sharedAssetsLoaded.Clear(); // collect-sweep cycle. remove previously configured shared operations
        }

        /// <summary>
        /// KeyValuePair is immutable, so a new list is attached by replacing the top entry;
        /// parentEntry must be the current top.
        /// </summary>
        private void UpdateParentSharedAssets(Asset asset, KeyValuePair<Asset, List<Asset>> parentEntry)
        {
            var parentSharedAssets = parentEntry.Value;

            // if asset didn't have any dependacies before, initiate a list
            if (parentSharedAssets == null)
            {
                // Allocated on the first dependency only, keeping dependency-free assets at a null
                // list.
                parentSharedAssets = new List<Asset>();

                sharedAssetTracker.Pop();

                sharedAssetTracker.Push(new KeyValuePair<Asset, List<Asset>>(parentEntry.Key, parentSharedAssets));
            }

            // store newly loaded asset unless it's been loaded before, for current instance.
            if (!parentSharedAssets.Contains(asset)) parentSharedAssets.Add(asset);
        }

        /// <summary>
        /// Creates a subcache for the current asset repository. Repository keeps a refrence for the newly
        /// created cache. The cache allows you to load assets bypassing the memory. The assets loaded
        /// by a cache each have unique instances per cache. Not only the assets loaded by the repository,
        /// but assets loaded by other different caches are different in instance as well.
        /// 
        /// Destroying the cache removes this refrence and the assets loaded by this cache will be collected
        /// by the Garbage Collector when there is no objects refrencing the assets normally (i.e. such as
        /// assets loaded through the repository.)
        /// </summary>
        public AssetCache CreateCache()
        {
            // The cache is expected to register itself through AddCache.
            return new AssetCache(this);
        }

        /// <summary>
        /// Used to refrence a cache in the repository. This method is internal to a cache to make its instances
        /// poolable (reusable) by the repository.
        /// </summary>
        /// <param name="cache">Cache to add as an owner.</param>
        /// <exception cref="InvalidOperationException">
        /// If attempting to add a cache that is already refrenced.
        /// If attempting to add a cache after repository has been disposed.
        /// </exception>
        internal void AddCache(AssetCache cache)
        {
            // Caches are refused after Dispose, so none outlive the repository.
            ThrowOnDisposed("Trying to create a cache for the repository after Dispose.");

            // Duplicate registration throws instead of being ignored, catching double
            // initialisation of a pooled cache.
            Throw.InvalidOperation.If(caches.Contains(cache), "Trying to add an already owned cache to the repository.");

            caches.Add(cache);
        }

        /// <summary>
        /// Used to remove a refrence to a cache in the repository. This method is internal to a cache to make its instances
        /// poolable (reusable) by the repository.
        /// </summary>
        /// <param name="cache">Cache to remove from owners.</param>
        /// <exception cref="InvalidOperationException">
        /// If attempting to remove a cache that doesn't exist in the repository.
        /// </exception>
        internal void RemoveCache(AssetCache cache)
        {
            // Remove's result doubles as the existence check, so removing an unknown cache throws.
            Throw.InvalidOperation.If(!caches.Remove(cache), "Trying to remove a cache, not owned by the repository.");
        }

        /// <summary>
        /// If destroyed, removes all refrences to the cache in the repository. You must dispose the cache object.
        /// Make sure there are no assets being refrenced by the objects, otherwise behaviour will be strange
        /// because they are at semi-disposed state (asset is destroyed, but object is not, therefore value is null)
        /// 
        /// If not destroyed, only unloads the cache. In both cases, ability to load assets via cached asset providers
        /// is disabled.
        /// </summary>
        public void DestroyCache()
        {
            // add a copy of the list, since RemoveCache modifies
            List<AssetCache> cachesCopy = new List<AssetCache>(caches);

            // dispose refrenced caches to force repository to first delete them, so they will not be used!
            foreach (var cache in cachesCopy) cache.Dispose();
        }

        /// <summary>
        /// If destroyed, removes the refrence to the cache in the repository. You must dispose the cache object.
        /// Make sure there are no assets being refrenced by the objects, otherwise behaviour will be strange
        /// because they are at semi-disposed state (asset is destroyed, but object is not, therefore value is null)
        /// 
        /// If not destroyed, only unloads the cache. In both cases, ability to load assets via the cached asset
        /// provider is disabled.
        /// </summary>
        /// <param name="cache">Cache to destroy.</param>
        /// <exception cref="InvalidOperationException">
        /// If attempting to destroy a cache that is not owned by the repository.
        /// </exception>
        public void DestroyCache(AssetCache cache)
        {
            // Checks ownership before disposing, so a foreign cache is not touched.
            Throw.InvalidOperation.If(cache.Repository != this, "Trying to destroy a cache, not owned by the repository.");
            
            // Iterating caches while a cache removes itself would fail; this overload disposes one
            // cache only.
            cache.Dispose(); // calls RemoveCache indirectly
        }

        /// <summary>
        /// Adds or updates refrence count.
        /// </summary>
        /// <typeparam name="T">Concrete asset type.</typeparam>
        /// <param name="assetName">Name of the asset to refrence.</param>
        /// <param name="force">Force refresh?</param>
        /// <returns>Refrenced asset.</returns>
        internal Asset<T> RefrenceAsset<T>(AssetProvider assetProvider, string assetName, bool force) where T : class
        {
            // Non-global load: the asset may be dropped once no cache refers to it.
            return LoadExceptionWrapped<T>(assetProvider, assetName, force, global: false);
        }

        /// <summary>
        /// Removes a refrence to the asset. If refrences become zero, asset unloads itself from this repository.
        /// </summary>
        /// <param name="asset">Asset to remove refrence to.</param>
        /// <exception cref="InvalidOperationException">If an attempt to dereference un-refrenced asset.</exception>
        internal void UnrefrenceAsset(Asset asset, AssetProvider assetProvider)
        {
            // Decrements first; an asset loaded globally at any time stays cached at zero
            // references.
            asset.Unrefrence();

            // remove from repository cache if it was loaded within this context only
            if (!asset.IsRefrenced && !asset.Global)
            {
                // HandleUnload runs before removal so it still sees the asset registered.
                asset.HandleUnload(assetProvider);

                assets.Remove(asset.PreparedName);
            }
        }

        /// <summary>
        /// Unloads assets and destroys subcaches. Repository keeps operational with the builtin asset provider after this.
        /// </summary>
        public override void Unload() { Unload(false); }

        /// <summary>
        /// Destroys the cache if specified in process, for more info read the overloaded method.
        /// </summary>
        /// <param name="destroyCaches">Flag to destroy cache.</param>
        /// <exception cref="InvalidOperationException">
        /// If repository is being used to load an asset.
        /// </exception>
        public void Unload(bool destroyCaches)
        {
            // Blocks unloading from inside a loader call, which would clear assets the outer load
            // still tracks.
            ThrowOnDisposed("Calling Unload after Dispose.");
            Throw.InvalidOperation.If(sharedAssetTracker.Count > 0, "Attempting to unload the repository while loading an asset.");

            // Destroying disposes caches, which removes them from the set; otherwise the caches
            // stay registered and are only emptied.
            if (destroyCaches) DestroyCache();
            else foreach (var cache in caches) cache.Unload();

            // Every asset is unloaded before the dictionary is cleared, so no value is left loaded
            // after Clear.
            foreach (var asset in assets.Values) asset.HandleUnload(this);

            assets.Clear();
        }

        /// <summary>
        /// Disposes the loader with all its childs and loaded assets.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Unload(true) checks ThrowOnDisposed, so it must run before the disposed state is
            // set.
            if(disposing) Unload(true); // destroy everything
        }

        /// <summary>
        /// Enumerates all assets.
        /// </summary>
        /// <returns>A dictionary enumerator.</returns>
        public Dictionary<string, Asset>.ValueCollection.Enumerator GetEnumerator()
        {
            // Returns the struct enumerator to avoid boxing in foreach.
            return assets.Values.GetEnumerator();
        }

        protected override IEnumerator<Asset> GetEnumeratorImplementation()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// True if there are no owned assets.
        /// </summary>
        /// <remarks>
        /// This overridden method touches on the the Dictionary.Count property only. This is
        /// a generic collection which maintains a constant property ("Count" or any other convention)
        /// that defines the number of instances in a collection. So, it is constant time operation.
        /// </remarks>
        public sealed override bool IsEmpty { get { return assets.Count == 0; } }

        /// <summary>
        /// Root directory for relative refrences to assets.
        /// </summary>
        /// <exception cref="InvalidOperationException">If repository is not empty.</exception>
        public string RootDirectory
        {
            get { return rootDirectory; }
            set
            {
                // The empty check runs first, so setting the root on a non-empty repository throws
                // even for a null value.
                Throw.InvalidOperation.If(!IsEmpty, "RootDirectory can only be set if repository is empty!");
                Throw.ArgumentNull.IsNull(value, "rootDirectory");

                rootDirectory = value;
            }
        }

        /// <summary>
        /// Wrap loading errors?
        /// </summary>
        public bool WrapLoadException { get; set; }
    }
}
