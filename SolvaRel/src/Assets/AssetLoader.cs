#region Dependencies

using SolvaRel.Utility;
using SolvaRel.Utility.Reflection;
using System;
using System.IO;

#endregion Dependencies

namespace SolvaRel.Assets
{
    /// <summary>
    /// Base class of the loaders that create assets from raw data streams. Loaders are found through their
    /// <see cref="AssetLoaderAttribute"/> and need a public parameterless constructor.
    /// </summary>
    public abstract class AssetLoader
    {
        private AssetLoaderAttribute attribute;

        /// <summary>
        /// Holds the data of a single asset load: the opened stream and the context to load shared assets in.
        /// </summary>
        /// <typeparam name="T">Target type of the asset.</typeparam>
        public struct Context<T> where T : class
        {
            public readonly Stream Stream;
            public readonly AssetLoadContext BaseContext;

            /// <summary>
            /// Initializes a new load context.
            /// </summary>
            /// <param name="assetRepository">The repository loading the asset.</param>
            /// <param name="assetProvider">The provider the asset is loaded for, shared assets are loaded through it.</param>
            /// <param name="asset">The asset to load the value of.</param>
            /// <param name="force">Whether the load must be forced.</param>
            /// <param name="global">Whether the asset is globally loaded.</param>
            /// <param name="extension">The lowercased extension of the asset, without the dot.</param>
            /// <param name="stream">The stream of the asset raw data.</param>
            public Context(AssetRepository assetRepository, AssetProvider assetProvider, Asset<T> asset, bool force, bool global, string extension, Stream stream)
            {
                this.Stream = stream;

                // The unprepared name, so shared assets beside it are found relative to the root directory.
                this.BaseContext = new AssetLoadContext(assetRepository, assetProvider, asset.AssetName, force, global);
            }

            /// <summary>
            /// Loads a shared asset, by its name or beside the loaded asset.
            /// </summary>
            /// <typeparam name="TShared">The type of shared asset.</typeparam>
            /// <param name="assetName">The name of the shared asset.</param>
            /// <returns>The asset wrapping the loaded shared asset.</returns>
            public Asset<TShared> LoadSharedAsset<TShared>(string assetName)
                where TShared : class
            {
                return BaseContext.LoadSharedAsset<TShared>(assetName);
            }
        }

        /// <summary>
        /// Loads the value of the asset.
        /// </summary>
        public T LoadAsset<T>(ref Context<T> context) where T : class
        {
            return (T)Load(ref context);
        }

        /// <summary>
        /// Creates the value of the asset from the context stream.
        /// </summary>
        protected abstract object Load<T>(ref Context<T> context) where T : class;

        /// <summary>
        /// Gets the attribute of the concrete loader type.
        /// </summary>
        public AssetLoaderAttribute Attribute
        {
            get { return attribute ?? (attribute = AssetLoaderAttribute.GetAttribute(GetType())); }
        }
    }

    /// <summary>
    /// Represents an asset loader, that loads assets of given extensions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class AssetLoaderAttribute : Attribute
    {
        /// <summary>
        /// Always holds at least one non-blank, lowercased extension once constructed.
        /// </summary>
        private string[] extensions;

        /// <summary>
        /// Constructs a new collection of extensions the asset loader can provi.
        /// </summary>
        /// <param name="extensions">The extensions the loader can proceed, a typical way of specifying an extension is ".someextension"</param>
        /// <exception cref="ArgumentException">If the loader can load no extensions at all, or provided extensions were null, or whitespace.</exception>
        public AssetLoaderAttribute(string extension) : this(new string[] { extension }) { }
        
        /// <summary>
        /// Constructs a new collection of extensions the asset loader can provi.
        /// </summary>
        /// <param name="extensions">The extensions the loader can proceed, a typical way of specifying an extension is ".someextension"</param>
        /// <exception cref="ArgumentException">If the loader can load no extensions at all, or provided extensions were null, or whitespace.</exception>
        public AssetLoaderAttribute(params string[] extensions)
        {
            Extensions = extensions;
        }

        /// <summary>
        /// Checks whether the <see cref="AssetLoader"/> which this attribute represents has the ability to load the extension of the asset.
        /// </summary>
        /// <param name="extension">Extension of the asset, to check loadability.</param>
        /// <returns>True if loadable, otherwise false.</returns>
        public bool IsExtensionLoadable(string extension)
        {
            // Stored extensions are lowercase, so the query is lowercased to make the match
            // case-insensitive.
            return Extensions.Find(extension.ToLowerConditional()); // true if loadable
        }

        /// <summary>
        /// Checks whether the <see cref="AssetLoader"/> which this attribute represents has the ability to load the type of the asset.
        /// </summary>
        /// <param name="type">Type of the asset, to check loadability.</param>
        /// <returns>True if loadable, otherwise false.</returns>
        public bool IsTypeLoadable(Type type)
        {
            // With Allowed set, only listed types pass; Restricted is then checked as well.
            if (Allowed != null && !Allowed.Find(type)) return false;
            if (Restricted != null && Restricted.Find(type)) return false;

            return true;
        }

        /// <summary>
        /// Checks whether the <see cref="AssetLoader"/> which this attribute represents can load the asset, given its type and extension.
        /// </summary>
        /// <param name="extension">The extension to try loading.</param>
        /// <param name="type">The Type of the asset to load.</param>
        /// <returns>True if loadable, otherwise false.</returns>
        public bool IsLoadable(string extension, Type type)
        {
            return IsExtensionLoadable(extension) && IsTypeLoadable(type);
        }

        /// <summary>
        /// Gets the current instance of the attribute that <see cref="AssetLoader"/> type represents.
        /// </summary>
        /// <param name="type">Concrete type of an <see cref="AssetLoader"/>, this can be retrieved from an instance using <see cref="Object.GetType()"/>.</param>
        /// <returns>An instance to the <see cref="AssetLoaderAttribute"/> of this loader type, or null if concrete type doesn't have the attribute specified.</returns>
        public static AssetLoaderAttribute GetAttribute(Type type)
        {
            return Attribute.GetCustomAttribute(type, typeof(AssetLoaderAttribute)) as AssetLoaderAttribute;
        }
                
        /// <summary>
        /// Gets the supported extensions by the <see cref="AssetLoader"/>. Basically a list of file extensions
        /// supported by this asset loader.
        /// </summary>
        public string[] Extensions { get { return extensions; } private set 
            {
                // The argument name is empty because the value comes from an attribute
                // constructor.
                Throw.ArgumentNull.IsNull(value, "");
                Throw.Argument.If(value.Length == 0, "A loader must support at least one extension!", "");
                
                for(int i = 0; i < value.Length; ++i) 
                {
                    if(string.IsNullOrWhiteSpace(value[i])) throw new ArgumentException("Extension is invalid!", string.Format("Extensions[{0}]",i));
                    // Lowercased in place, which also changes the array passed by the caller.
                    value[i] = value[i].ToLowerConditional();
                }
                
                extensions = value;
            } 
        }

        /// <summary>
        /// Gets the loader priority. Makes it possible to override loaders. Can be negative.
        /// </summary>
        public Int16 Priority { get; set; }

        /// <summary>
        /// Enables restricting assets allowed to be loaded by this loader. Specify allowed types.
        /// </summary>
        /// <remarks>Allowed and Restricted are mutual exclusion.</remarks>
        public Type[] Allowed { get; set; }

        /// <summary>
        /// Enables restricting assets allowed to be loaded by this loader. Specify restricted types.
        /// </summary>
        /// <remarks>Allowed and Restricted are mutual exclusion.</remarks>
        public Type[] Restricted { get; set; }
    }

    /// <summary>
    /// Resolves AssetLoaders for a certain type of asset and extension, using the <see cref= "AssetLoaderAttribute"/>.
    /// </summary>
    public static class AssetLoaderResolver
    {
        /// <summary>
        /// Per extension, a map from requested asset type to the loader chosen for it.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<Type, AssetLoader>>
            loaderTables = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<Type, AssetLoader>>();

        /// <summary>
        /// One shared loader instance per loader type, reused across extensions and asset types.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<Type, AssetLoader>
            loaderInstances = new System.Collections.Generic.Dictionary<Type, AssetLoader>();

        /// <summary>
        /// Hooks type discovery so loaders from assemblies loaded later can replace lower-priority
        /// cached choices.
        /// </summary>
        static AssetLoaderResolver()
        {
            TypeList.SubClassOf<AssetLoader>.Types.TypesChangedInternal += UpdateLoaderTables;
        }

        /// <summary>
        /// Retrieves a loader that is able to load the asset raw data.
        /// </summary>
        /// <typeparam name="TTarget">Target type of the asset.</typeparam>
        public static AssetLoader GetLoaderFor<TTarget>(string extension) where TTarget : class
        {
            // Lowercased so lookups match the lowercase keys the tables are filled with.
            extension = extension.ToLowerConditional();
            Type targetType = typeof(TTarget);

            // there is a table for this extension
            System.Collections.Generic.Dictionary<Type, AssetLoader> loaderTable = null;
            if (loaderTables.TryGetValue(extension, out loaderTable))
            {
                AssetLoader loader = null;

                // loader for this type is known (cached)
                if (loaderTable.TryGetValue(targetType, out loader)) return loader;
            }

            // A miss triggers a scan; a null result is not cached, so missing loaders are
            // rescanned on every call.
            return CacheLoaderInstanceFor(extension, targetType);
        }

        private static AssetLoader CacheLoaderInstanceFor(string extension, Type type)
        {
            Type loaderType = null;
            // The first match is always taken; later ones replace it only with strictly higher
            // priority, so ties keep the earlier type.
            Int16 maximumPriority = Int16.MinValue;

            // for modding support, cache iteration is triggered when new types are loaded
            var cacheReadonly = TypeList.SubClassOf<AssetLoader>.Types.Readonly;

            // look for priority loader
            for (Int32 i = 0; i < cacheReadonly.Count; ++i)
            {
                AssetLoaderAttribute attribute = AssetLoaderAttribute.GetAttribute(cacheReadonly[i]);

                if(attribute != null && attribute.IsLoadable(extension, type))
                {
                    if (loaderType == null || maximumPriority < attribute.Priority)
                    {
                        loaderType = cacheReadonly[i];
                        maximumPriority = attribute.Priority;
                    }
                }
            }

            return CacheAssetLoader(loaderType, extension, type);
        }

        private static AssetLoader CacheAssetLoader(Type assetLoaderType, string extension, Type type)
        {
            // if found a loader of high enough priority
            AssetLoader loader = null;
            
            if (assetLoaderType != null)
            {
                // setup table by extension
                var loaderTable = CacheTypeLoaderTable(extension);

                // create a cached asset loader instance
                if (!loaderInstances.TryGetValue(assetLoaderType, out loader))
                {
                    // Needs a public parameterless constructor.
                    loader = Activator.CreateInstance(assetLoaderType) as AssetLoader;
                    loaderInstances[assetLoaderType] = loader;
                }

                // store for the target type
                loaderTable[type] = loader;
            }

            return loader;
        }

        private static System.Collections.Generic.Dictionary<Type, AssetLoader> CacheTypeLoaderTable(string extension)
        {
            // setup table by extension
            System.Collections.Generic.Dictionary<Type, AssetLoader> loaderTable = null;
            if (!loaderTables.TryGetValue(extension, out loaderTable))
            {
                loaderTable = new System.Collections.Generic.Dictionary<Type, AssetLoader>();
                loaderTables[extension] = loaderTable;
            }

            return loaderTable;
        }

        /// <summary>
        /// Runs on newly discovered loader types; it only replaces existing table entries and never
        /// adds new ones.
        /// </summary>
        private static void UpdateLoaderTables(System.Collections.ObjectModel.ReadOnlyCollection<Type> loaderTypes)
        {
            bool anyUpdated = false;

            // update priority tables
            foreach (var loaderType in loaderTypes)
            {
                // update extension tables
                AssetLoaderAttribute attribute = AssetLoaderAttribute.GetAttribute(loaderType);

                if(attribute != null)
                {
                    UpdateTypeLoaderTables(loaderType, attribute, ref anyUpdated);
                }
            }

            // update instances
            if (anyUpdated)
            {
                // Rebuilt from the tables so instances no longer chosen for any entry are dropped.
                loaderInstances.Clear();

                foreach (var loaderTable in loaderTables.Values)
                    foreach (var loader in loaderTable.Values)
                        loaderInstances[loader.GetType()] = loader;
            }
        }

        private static void UpdateTypeLoaderTables(Type type, AssetLoaderAttribute attribute, ref bool anyUpdated)
        {
            // Created at most once per type, and only if it wins some entry.
            AssetLoader cachedInstance = null; // create lazy instance

            for (Int32 j = 0; j < attribute.Extensions.Length; ++j)
            {
                System.Collections.Generic.Dictionary<Type, AssetLoader> loaderTable = null;

                // for this extension, we have loaders cached
                if (loaderTables.TryGetValue(attribute.Extensions[j], out loaderTable))
                {
                    var typesToUpdate = GetTypeLoadersToUpdate(loaderTable, attribute);
                    if (typesToUpdate != null)
                    {
                        cachedInstance = cachedInstance ?? Activator.CreateInstance(type) as AssetLoader;

                        UpdateTypeLoaders(typesToUpdate, loaderTable, cachedInstance);

                        anyUpdated = true;
                    }
                }
            }
        }

        private static System.Collections.Generic.List<Type> GetTypeLoadersToUpdate(System.Collections.Generic.Dictionary<Type, AssetLoader> loaderTable, AssetLoaderAttribute attribute)
        {
            System.Collections.Generic.List<Type> typesToUpdate = null;

            foreach (var loaderEntry in loaderTable)
                if (TypeLoaderUpdateRequired(loaderEntry, attribute))
                {
                    typesToUpdate = typesToUpdate ?? new System.Collections.Generic.List<Type>();
                    typesToUpdate.Add(loaderEntry.Key);
                }

            return typesToUpdate;
        }

        private static bool TypeLoaderUpdateRequired(System.Collections.Generic.KeyValuePair<Type, AssetLoader> loader, AssetLoaderAttribute attribute)
        {
            // Only strictly higher priority replaces an existing choice.
            return attribute.IsTypeLoadable(loader.Key) && attribute.Priority > loader.Value.Attribute.Priority;
        }

        private static void UpdateTypeLoaders(System.Collections.Generic.List<Type> typesToUpdate, System.Collections.Generic.Dictionary<Type, AssetLoader> loaderTable, AssetLoader loader)
        {
            foreach (var typeToUpdate in typesToUpdate)
                loaderTable[typeToUpdate] = loader;
        }
    }
}
