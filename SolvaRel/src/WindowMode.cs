/*
 * Names the three window modes: windowed, fullscreen and borderless.
 */
namespace SolvaRel
{
    public enum WindowMode
    {
        Windowed,
        Fullscreen,
        Borderless
    }
}
