/*
 * Declares an empty, memberless class inside the Overburdened namespace.
 */
namespace Overburdened
{
    class NamespaceDoc{}
}
