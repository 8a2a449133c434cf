/*
 * Declares an empty internal class with no members in this namespace.
 */
namespace Overburdened.Components.Items.Skills
{
    class NamespaceDoc
    {
    }
}
