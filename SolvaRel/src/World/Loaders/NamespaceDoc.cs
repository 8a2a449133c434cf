using SolvaRel.Assets;
using SolvaRel.World;
using System.Runtime.CompilerServices;

namespace SolvaRel.World.Loaders
{
    /// <summary>
    /// Contains the <see cref="TileMapAssetLoader"/>.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
