/*
 * Chooses whether a list widget lays out its items vertically or horizontally.
 */
namespace SolvaRel.Widgets
{
    public enum ListWidgetOrientation
    {
        Vertical,
        Horizontal
    }
}
