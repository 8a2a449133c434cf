namespace SolvaRel.Graphics.Loaders
{
    /// <summary>
    /// This namespace contains graphics asset loaders.
    /// </summary>
    class NamespaceDoc { }
}
