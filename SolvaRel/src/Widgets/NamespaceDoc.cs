/*
 * Empty internal class in the SolvaRel.Widgets namespace, with no members.
 */
namespace SolvaRel.Widgets
{
    internal class NamespaceDoc
    {
    }
}
