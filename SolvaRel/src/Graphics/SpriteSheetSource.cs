/*
 * Names one sprite or nine-patch inside a sprite sheet asset as a sheet source plus a string key,
 * and looks the entry up in the sheet's tables when asked. The static Attach and Detach swap a
 * stored source while adding or removing a reload handler on its asset. Detach resets the field to
 * Invalid.
 */
using SolvaRel.Assets;

namespace SolvaRel.Graphics
{
    public struct SpriteSheetSource : System.IEquatable<SpriteSheetSource>
    {
        /// <summary>
        /// The default value has a null Key, so IsValid is false for it.
        /// </summary>
        public static readonly SpriteSheetSource Invalid = new SpriteSheetSource();

        public AssetSource<SpriteSheet> SpriteSheet;
        public string Key;

        public bool IsValid { get { return Asset.NotNull(SpriteSheet.Asset) && Key != null; } }

        public Asset<Microsoft.Xna.Framework.Graphics.Texture2D> Texture { get { return SpriteSheet.Value.Texture; } }

        public SpriteSheetSource(AssetSource<SpriteSheet> spriteSheet, string key)
        {
            SpriteSheet = spriteSheet;
            Key = key;
        }

        public override bool Equals(object obj) { return obj is SpriteSheetSource && Equals((SpriteSheetSource)obj); }

        public override int GetHashCode()
        {
            var h = SpriteSheet.GetHashCode();
            // A null key is skipped rather than dereferenced, leaving just the sheet hash.
            return (Key == null) ? h : (h ^ Key.GetHashCode());
        }

        public Sprite RetrieveSprite() { return SpriteSheet.Value.SpriteTable[Key]; }

        public SpriteNinePatch RetrieveNinePatch() { return SpriteSheet.Value.NinePatchTable[Key]; }

        public void Attach(Asset<SpriteSheet>.AssetReloadHandler reloadHandler)
        {
            SpriteSheet.Asset.OnReloadAsset += reloadHandler;
        }

        public void Detach(Asset<SpriteSheet>.AssetReloadHandler reloadHandler)
        {
            SpriteSheet.Asset.OnReloadAsset -= reloadHandler;
        }

        public static void Attach(ref SpriteSheetSource source, SpriteSheetSource targetSource, Asset<SpriteSheet>.AssetReloadHandler reloadHandler)
        {
            // The new source is stored before subscribing, so the handler goes onto targetSource's
            // asset.
            source = targetSource;
            source.Attach(reloadHandler);
        }

        public static void Detach(ref SpriteSheetSource source, Asset<SpriteSheet>.AssetReloadHandler reloadHandler)
        {
            // An Invalid source is not unsubscribed, so calling Detach on it, or twice in a row,
            // just reassigns Invalid.
            if (source.IsValid)
                source.Detach(reloadHandler);
            source = Invalid;
        }

        public static bool operator ==(SpriteSheetSource left, SpriteSheetSource right) { return left.Equals(right); }
        public static bool operator !=(SpriteSheetSource left, SpriteSheetSource right) { return !(left == right); }

        /// <summary>
        /// Equality needs the same asset instance, not merely an equal one, plus keys that match by
        /// string value.
        /// </summary>
        public bool Equals(SpriteSheetSource other) { return ReferenceEquals(SpriteSheet.Asset, other.SpriteSheet.Asset) && Key == other.Key; }
    }
}
