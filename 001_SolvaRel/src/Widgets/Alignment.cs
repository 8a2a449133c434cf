namespace SolvaRel.Widgets
{
    /// <summary>
    /// Absolute comes first in each enum, so it is the default value.
    /// </summary>
    public enum CommonAlignment
    {
        Absolute,
        Start,
        Center,
        End
    }

    public enum HorizontalAlignment
    {
        Absolute,
        Left,
        Center,
        Right
    }

    public enum VerticalAlignment
    {
        Absolute,
        Top,
        Center,
        Bottom
    }
}
