/*
 * Namespace for sound loaders that holds only a documentation placeholder class.
 */
namespace SolvaRel.Sound.Loaders
{
    class NamespaceDoc { }
}
