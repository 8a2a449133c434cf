/*
 * Names three sizing kinds: absolute, fill parent, or wrap content.
 */
namespace SolvaRel.Widgets
{
    public enum MeasureType
    {
        Absolute,
        FillParent,
        WrapContent
    }
}
