namespace SolvaRel.Diagnostics
{
    /// <summary>
    /// Documentation holder for the diagnostics namespace.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
