namespace SolvaRel.Assets
{
    /// <summary>
    /// Contains classes that deal with the asset management of the game.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    class NamespaceDoc
    {
        
    }
}
