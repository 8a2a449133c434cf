/*
 * Declares an empty internal class in the profiling namespace with no members.
 */
namespace SolvaRel.Diagnostics.Profiling
{
    internal class NamespaceDoc
    {       
    }
}
