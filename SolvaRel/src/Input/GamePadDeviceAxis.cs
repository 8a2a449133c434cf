/*
 * Names six gamepad axes: X and Y of both thumbsticks, and both triggers.
 */
namespace SolvaRel.Input
{
    public enum GamePadDeviceAxis
    {
        LeftThumbStickX,
        LeftThumbStickY,
        RightThumbStickX,
        RightThumbStickY,
        LeftTrigger,
        RightTrigger
    }
}
