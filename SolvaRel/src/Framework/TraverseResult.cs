/*
 * Enumerates three traversal outcomes: continue, skip the children, or return.
 */
namespace SolvaRel.Framework
{
    public enum TraverseResult
    {
        Continue,
        SkipChildren,
        Return
    }
}
