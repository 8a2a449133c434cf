/*
 * Empty internal class in SolvaRel.Utility.Xml with no members.
 */
namespace SolvaRel.Utility.Xml
{
    internal class NamespaceDoc
    {
    }
}
