/*
 * Enumerates gamepad state values; Connectivity is the only member.
 */
namespace SolvaRel.Input
{
    public enum GamePadDeviceState
    {
        Connectivity
    }
}
