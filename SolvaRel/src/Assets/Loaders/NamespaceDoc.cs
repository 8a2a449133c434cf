namespace SolvaRel.Assets.Loaders
{
    /// <summary>
    /// Contains classes that allow easy loading of an asset's source from an external place.
    /// This allows the game creator to choose how and where assets are loaded from, with no changes on the SolvaRel core library.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    class NamespaceDoc
    {

    }
}
