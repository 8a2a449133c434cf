using System;
using System.Collections.Generic;

namespace SolvaRel.Assets
{
  /// <summary>
  /// A special asset provider that stores all assets as <see cref="caches"/>. Every module should have an private and internal asset cache.
  /// </summary>
  /// <remarks>
  /// Note: Always cache long lasting assets! So they won't get disposed by the garbage collector.
  /// </remarks>
  public class AssetCache : AssetProvider
  {
    /// <summary>
    /// The internal cache.
    /// </summary>
    private readonly Dictionary<string, Asset> cache = new Dictionary<string, Asset>(StringComparer.InvariantCultureIgnoreCase);

    /// <summary>
    /// The internal cache context.
    /// </summary>
    private readonly HashSet<Asset> cacheContext = new HashSet<Asset>();

    /// <summary>
    /// Gets the repository.
    /// </summary>
    public AssetRepository Repository { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this instance has no assets.
    /// </summary>
    public override bool IsEmpty { get { return cache.Count == 0; } }

    /// <summary>
    /// The cache registers itself with the repository on construction; Dispose removes it again.
    /// </summary>
    internal AssetCache(AssetRepository repository)
    {
      Repository = repository;
      Repository.AddCache(this);
    }

    public override Asset<T> Load<T>(string assetName, bool forceReload = false)
    {
      ThrowOnDisposed("Calling Load after Dispose");

      // The lookup uses the prepared name and ignores case, and its cast throws
      // InvalidCastException if the same name was loaded earlier under another type.
      if (!forceReload)
      {
        Asset asset = null;
        string preparedAssetName = Repository.PrepareAssetName(assetName);
        if (cache.TryGetValue(preparedAssetName, out asset))
          return (Asset<T>)asset;
      }
      
      var ret = Repository.RefrenceAsset<T>(this, assetName, forceReload);

      Cache(ret);
      // The context only guards against cycles within one Cache walk, so it is emptied after each
      // load.
      cacheContext.Clear();

      return ret;
    }

    /// <remarks>
    /// Note that a asset that is already cached will not be added to the context.
    /// </remarks>
    private void Cache(Asset asset)
    {
      // Do not cache cyclic references more than once per asset
      // (This also prevents infinite loops)
      if (cacheContext.Contains(asset))
        return;

      cacheContext.Add(asset);

      // An asset is referenced at most once per cache, so Unload can drop exactly one reference
      // per entry.
      if (!cache.ContainsKey(asset.PreparedName))
      {
        cache.Add(asset.PreparedName, asset);
        asset.Refrence();
      }

      // This asset might be previously cached but does that does not mean that its shared assets are
      for (int i = 0; i < asset.Shared.Count; ++i)
        Cache(asset.Shared[i]);
    }

    public override void Unload()
    {
      ThrowOnDisposed("Calling Unload after Dispose.");

      // Releases one reference per entry this cache added, including shared assets pulled in
      // through Cache.
      foreach (var asset in cache.Values)
        Repository.UnrefrenceAsset(asset, this);

      cache.Clear();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        Unload();

        // Unload has to run first, while Repository is still set.
        Repository.RemoveCache(this);
        Repository = null;
      }
    }

    public Dictionary<string, Asset>.ValueCollection.Enumerator GetEnumerator() { return cache.Values.GetEnumerator(); }
    protected override IEnumerator<Asset> GetEnumeratorImplementation() { return GetEnumerator(); }
  }
}
