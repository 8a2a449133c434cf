using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SolvaRel.Utility;
using System.Globalization;

namespace SolvaRel.Assets
{
  /// <summary>
  /// Base class for all assets. Stores metadata, like preparred assetname, loadtime and shared assets. This metadata is stored by the asset (lifetime of asset).
  /// Knows the Value. Some implementation may run code on reload and unload if they subscribe to the events. See for example <see cref="GraphicsAsset{T}"/> and <see cref="SoundEffectAsset"/>.
  /// </summary>
  public abstract class Asset
  {
    /// <summary>
    /// Counts how many caches hold this asset; Refrence and Unrefrence change it by one, and
    /// neither checks for going below zero.
    /// </summary>
    private int refrenceCount;

    /// <summary>
    /// Defines an unload event handler.
    /// </summary>
    /// <param name="assetProvider">The asset provider.</param>
    /// <param name="reloading">if set to <c>true</c>, the asset is reloading.</param>
    public delegate void UnloadHandler(Asset asset, AssetProvider assetProvider, bool reloading);

    /// <summary>
    /// Defines a reload event handler.
    /// </summary>
    /// <param name="assetProvider">The asset provider.</param>
    public delegate void ReloadHandler(Asset asset, AssetProvider assetProvider);

    /// <summary>
    /// Occurs when the asset unloads. If <c>sener.Refrences</c> is 0 the value should be disposed. Every other implementation should call base.
    /// </summary>
    public event UnloadHandler OnUnload;

    /// <summary>
    /// Occurs when the assest should be reloaded.
    /// </summary>
    public event ReloadHandler OnReload;

    public static class NonNullable
    {
      /// <summary>
      /// Guards an assignment: a null wrapper, or a wrapper whose Value is null, is rejected before
      /// the field is changed.
      /// </summary>
      public static void Set<T>(ref Asset<T> field, Asset<T> value, string paramName = "value", string message = "")
        where T : class
      {
        Throw.ArgumentNull.If(Asset.Null(value), paramName, message);

        field = value;
      }
    }

    /// <summary>
    /// An empty read only collection, resuable from all assets that have no shared service assets.
    /// </summary>
    public static readonly ReadOnlyCollection<Asset> EmptyShared =
      new ReadOnlyCollection<Asset>(new List<Asset>(0));
    
    /// <summary>
    /// Gets the prepared name.
    /// </summary>
    public string PreparedName { get; private set; }

    /// <summary>
    /// Gets the name of the asset.
    /// </summary>
    public string AssetName { get; private set; }
        
    /// <summary>
    /// Gets the load time of the asset.
    /// </summary>
    public TimeSpan LoadTime { get; internal set; }

    /// <summary>
    /// Gets the load time of the asset without the shared assets.
    /// </summary>
    public TimeSpan LoadTimeWithoutSharedAssets { get; internal set; }

    /// <summary>
    /// Gets the culture info.
    /// </summary>
    public CultureInfo CultureInfo { get; internal set; }
    
    /// <summary>
    /// Gets the shared.
    /// </summary>
    public ReadOnlyCollection<Asset> Shared { get; internal set; }

    /// <summary>
    /// Gets a value indicating whether the asset should be loaded without any culture info.
    /// </summary>
    internal bool Global { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is suffient refrenced.
    /// </summary>
    internal bool IsRefrenced { get { return refrenceCount > 0; } }

    internal Asset(string preparedName, string assetName)
    {
      PreparedName = preparedName;
      AssetName = assetName;

      // Every asset starts with the single shared empty list, so no list is allocated for assets
      // without shared assets.
      Shared = EmptyShared;
    }

    internal void Refrence()
    {
      refrenceCount++;
    }

    internal void Unrefrence()
    {
      refrenceCount--;
    }

    protected internal virtual void HandleUnload(AssetProvider assetProvider, bool reloading = false)
    {
      // Handlers run before the timings and Shared are reset, so they can still read this
      // metadata.
      if (OnUnload != null)
        OnUnload(this, assetProvider, reloading);

      LoadTime = TimeSpan.Zero;
      LoadTimeWithoutSharedAssets = TimeSpan.Zero;
      Shared = EmptyShared;
    }
    protected internal virtual void HandleReload(AssetProvider assetProvider)
    {
      if (OnReload != null)
        OnReload(this, assetProvider);
    }
    
    public static Asset<T> Wrap<T>(T value, string name = null)
      where T : class
    {
      // A wrapped value has a null PreparedName, so AssetCache.Cache would fail on it as a
      // dictionary key.
      return new Asset<T>(null, name) { Value = value };
    }
    
    public static bool Null<T>(Asset<T> asset)
      where T : class
    {
      return asset == null || asset.Value == null;
    }

    public static bool NotNull<T>(Asset<T> asset)
      where T : class
    {
      return asset != null && asset.Value != null;
    }
  }  
}
