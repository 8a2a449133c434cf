/*
 * Names the mouse's non-button values: X, Y and scroll wheel.
 */
namespace SolvaRel.Input
{
    public enum MouseDeviceState
    {
        X,
        Y,
        ScrollWheel
    }
}
