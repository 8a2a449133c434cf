/*
 * Declares an empty internal class with no members in the loaders namespace.
 */
namespace Overburdened.Components.Loaders
{
    class NamespaceDoc
    {
    }
}
