/*
 * Physics namespace that holds only a documentation placeholder class.
 */
namespace SolvaRel.Physics
{
    class NamespaceDoc { }
}
