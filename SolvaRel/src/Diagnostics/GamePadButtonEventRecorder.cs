/*
 * Records one button event per held button, for each player index and each Buttons value, so that
 * a button held over consecutive frames becomes one event.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SolvaRel.Diagnostics.Events;
using SolvaRel.Input;
using SolvaRel.Utility;

namespace SolvaRel.Diagnostics
{
    /// <summary>
    /// Records the buttons held down on each game pad.
    /// </summary>
    public class GamePadButtonEventRecorder : InputEventRecorder<GamePadDevice>
    {
        protected override void Record(RecordSystem recordSystem, GamePadDevice inputDevice, int? deviceId)
        {
            foreach (PlayerIndex playerIndex in Enum<PlayerIndex>.GetValues())
            {
                GamePadDevice.GamePad gamePad = inputDevice[playerIndex];
                foreach (Buttons button in Enum<Buttons>.GetValues())
                {
                    if (gamePad.IsDown(button))
                    {
                        // The player index is set, so on replay the press goes only to that pad's
                        // events.
                        RecordInput(recordSystem, new InputButtonDiagnosticEvent { Device = Devices.GamePad, DeviceId = deviceId, PlayerIndex = playerIndex, ButtonId = (int)button });
                    }
                }
            }
        }
    }
}
