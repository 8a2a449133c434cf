/*
 * Records the connectivity of every player's pad on every frame as a state event of 1 or 0.
 */
using Microsoft.Xna.Framework;
using SolvaRel.Diagnostics.Events;
using SolvaRel.Input;
using SolvaRel.Utility;

namespace SolvaRel.Diagnostics
{
    /// <summary>
    /// Records whether each game pad is connected, as 1 or 0.
    /// </summary>
    public class GamePadStateEventRecorder : InputEventRecorder<GamePadDevice>
    {
        protected override void Record(RecordSystem recordSystem, GamePadDevice inputDevice, int? deviceId)
        {
            foreach (PlayerIndex playerIndex in Enum<PlayerIndex>.GetValues())
            {
                // Disconnected pads are recorded as 0 rather than skipped. IsSameInput compares
                // Value, so a pad connecting or disconnecting starts a new event.
                int connectivity = inputDevice[playerIndex].Current.IsConnected ? 1 : 0;
                RecordInput(recordSystem, new InputStateDiagnosticEvent { Device = Devices.GamePad, DeviceId = deviceId, PlayerIndex = playerIndex, StateId = (int)GamePadDeviceState.Connectivity, Value = connectivity });
            }
        }
    }
}
