/*
 * Records the mouse X, Y and wheel value as three state events on every frame.
 */
using Microsoft.Xna.Framework.Input;
using SolvaRel.Diagnostics.Events;
using SolvaRel.Input;

namespace SolvaRel.Diagnostics
{
    /// <summary>
    /// Records the mouse position and wheel value.
    /// </summary>
    public class MouseStateEventRecorder : InputEventRecorder<MouseDevice>
    {
        protected override void Record(RecordSystem recordSystem, MouseDevice inputDevice, int? deviceId)
        {
            MouseState current = inputDevice.Current;
            // Unlike the game pad axes, zero values are recorded too. A state keeps its event only
            // while the value stays the same, so moving the mouse starts new events.
            RecordState(recordSystem, deviceId, MouseDeviceState.X, current.X);
            RecordState(recordSystem, deviceId, MouseDeviceState.Y, current.Y);
            RecordState(recordSystem, deviceId, MouseDeviceState.ScrollWheel, current.ScrollWheelValue);
        }

        private void RecordState(RecordSystem recordSystem, int? deviceId, MouseDeviceState state, int value)
        {
            // No player index is set, so the replay gives the state to every player.
            RecordInput(recordSystem, new InputStateDiagnosticEvent { Device = Devices.Mouse, DeviceId = deviceId, StateId = (int)state, Value = value });
        }
    }
}
