/*
 * Namespace root that holds only a documentation placeholder class.
 */
namespace SolvaRel
{
    class NamespaceDoc { }
}
