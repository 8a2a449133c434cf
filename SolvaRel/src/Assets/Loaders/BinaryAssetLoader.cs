using System.IO;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework.Audio;

namespace SolvaRel.Assets.Loaders
{
    /// <summary>
    ///   <c>AssetLoader</c> capable of deserializing binary objects.
    /// </summary>
    [AssetLoader("bin", "dat")]
    public class BinaryAssetLoader : AssetLoader
    {
        public readonly BinaryFormatter BinaryFormatter = new BinaryFormatter();

        /// <summary>
        /// Reads from the stream's current position; the returned graph's type comes from the
        /// stream, not from T.
        /// </summary>
        protected override object Load<T>(ref Context<T> context)
        {
            return BinaryFormatter.Deserialize(context.Stream);
        }
    }
}
