using System.IO;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework.Audio;
using SolvaRel.Utility;

namespace SolvaRel.Assets.Loaders
{
    /// <summary>
    ///   <c>AssetLoader</c> capable of deserializing binary objects.
    /// </summary>
    [AssetLoader("bin", "dat")]
    public class BinaryAssetLoader : AssetLoader
    {
        public readonly BinaryFormatter BinaryFormatter = new BinaryFormatter();

        protected override object Load<T>(ref Context<T> context)
        {
            // Only the engine's and T's own types, and plain values and collections of them, are built.
            BinaryFormatter.Binder = new KnownTypesSerializationBinder(typeof(AssetLoader).Assembly, typeof(T).Assembly);
            return BinaryFormatter.Deserialize(context.Stream);
        }
    }
}
