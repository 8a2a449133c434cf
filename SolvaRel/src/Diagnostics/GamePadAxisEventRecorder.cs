/*
 * Turns the six axis readings of each connected game pad into position events, one per axis not at
 * rest, and hands them to RecordInput of the base recorder. A reading equal to the one on the
 * previous frame lengthens that event rather than adding one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SolvaRel.Diagnostics.Events;
using SolvaRel.Input;
using SolvaRel.Utility;

namespace SolvaRel.Diagnostics
{
    /// <summary>
    /// Records the thumb stick and trigger positions of each connected game pad; a position at
    /// rest, 0, is not recorded, since the replay starts every frame from 0.
    /// </summary>
    public class GamePadAxisEventRecorder : InputEventRecorder<GamePadDevice>
    {
        protected override void Record(RecordSystem recordSystem, GamePadDevice inputDevice, int? deviceId)
        {
            foreach (PlayerIndex playerIndex in Enum<PlayerIndex>.GetValues())
            {
                GamePadState current = inputDevice[playerIndex].Current;
                // A pad that is not connected records no axis events at all for that player.
                if (current.IsConnected)
                {
                    RecordAxis(recordSystem, deviceId, playerIndex, GamePadDeviceAxis.LeftThumbStickX, current.ThumbSticks.Left.X);
                    RecordAxis(recordSystem, deviceId, playerIndex, GamePadDeviceAxis.LeftThumbStickY, current.ThumbSticks.Left.Y);
                    RecordAxis(recordSystem, deviceId, playerIndex, GamePadDeviceAxis.RightThumbStickX, current.ThumbSticks.Right.X);
                    RecordAxis(recordSystem, deviceId, playerIndex, GamePadDeviceAxis.RightThumbStickY, current.ThumbSticks.Right.Y);
                    RecordAxis(recordSystem, deviceId, playerIndex, GamePadDeviceAxis.LeftTrigger, current.Triggers.Left);
                    RecordAxis(recordSystem, deviceId, playerIndex, GamePadDeviceAxis.RightTrigger, current.Triggers.Right);
                }
            }
        }

        private void RecordAxis(RecordSystem recordSystem, int? deviceId, PlayerIndex playerIndex, GamePadDeviceAxis axis, float value)
        {
            // The comparison is exact, so any reading off zero, however small, is recorded.
            if (value != 0)
            {
                // IsSameInput compares Value exactly, so a stick that moves slightly from one
                // frame to the next starts a new event on each frame.
                RecordInput(recordSystem, new InputPositionDiagnosticEvent { Device = Devices.GamePad, DeviceId = deviceId, PlayerIndex = playerIndex, AxisId = (int)axis, Value = value });
            }
        }
    }
}
