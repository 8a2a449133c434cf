/*
 * Declares an empty, member-less class inside the SolvaRel.Utility namespace.
 */
using System.Runtime.CompilerServices;

namespace SolvaRel.Utility
{
    [CompilerGenerated]
    class NamespaceDoc { }
}
