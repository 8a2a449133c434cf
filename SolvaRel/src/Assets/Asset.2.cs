using System;

namespace SolvaRel.Assets
{
	/// <summary>
	/// Wraps a preloaded asset.
	/// </summary>
	/// <typeparam name="T">The type of the loaded asset.</typeparam>
	[System.Diagnostics.DebuggerDisplay ("Name = {AssetName}, Prepared = {PreparedName}, Type = {Type}")]
	public sealed class Asset<T> : Asset
		where T : class
	{
		/// <summary>
		/// Called right before the asset is unloaded.
		/// </summary>
		public delegate void AssetUnloadHandler(Asset<T> asset, AssetProvider assetProvider, bool reloading);

		/// <summary>
		/// Called right after the asset has been reloaded.
		/// </summary>
		public delegate void AssetReloadHandler(Asset<T> asset, AssetProvider assetProvider);

		/// <summary>
		/// Triggered right before the asset is unloaded.
		/// You should not modify the asset in this event.
		/// </summary>
		public event AssetUnloadHandler OnUnloadAsset;

		/// <summary>
		/// Triggered when the asset has been reloaded.
		/// </summary>
		public event AssetReloadHandler OnReloadAsset;

		internal Asset(string preparedName, string assetName) : 
			base(preparedName, assetName)
		{}

		/// <summary>
		/// Gets the real asset if it exists.
		/// </summary>
		/// <param name="asset">The child asset container.</param>
		public static implicit operator T(Asset<T> asset)
		{
			// A null wrapper converts to null instead of throwing.
			if (asset == null)
				return null;
			return asset.Value;
		}

		/// <summary>
		/// The loaded asset.
		/// </summary>
		public T Value { get; internal set; }

		/// <inheritdoc/>
		protected internal override void HandleUnload (AssetProvider assetProvider, bool reloading = false)
		{
			// Handlers run before the base unload and disposal, so they still see the loaded
			// Value.
			if (this.OnUnloadAsset != null)
				this.OnUnloadAsset (this, assetProvider, reloading);

			base.HandleUnload (assetProvider, reloading);

			// Only values whose type implements IDisposable are disposed.
			var disposable = this.Value as IDisposable;
			if (disposable != null)
				disposable.Dispose ();

			// After unload, the implicit conversion to T yields null.
			this.Value = null;
		}

		/// <inheritdoc/>
		protected internal override void HandleReload (AssetProvider assetProvider)
		{
			// Handlers run before base.HandleReload.
			if (this.OnReloadAsset != null)
				this.OnReloadAsset (this, assetProvider);

			base.HandleReload (assetProvider);
		}

		/// <summary>
		/// The type of the loaded asset.
		/// </summary>
		Type Type => typeof(T);
	}
}
