/*
 * Names three measurement constraints: none, a maximum, or an exact size.
 */
namespace SolvaRel.Widgets
{
    public enum MeasureConstraint
    {
        None,
        Maximum,
        Exact
    }
}
