namespace SolvaRel.Graphics
{
    /// <summary>
    /// This library contains graphics functionality and abstractions.
    /// </summary>
    class NamespaceDoc { }
}
