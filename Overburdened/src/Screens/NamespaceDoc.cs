using SolvaRel;
using SolvaRel.Framework;
using SolvaRel.Utility;
using SolvaRel.Widgets;

namespace Overburdened.Screens
{
    /// <summary>
    /// Documentation in the form of a CS-file.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
