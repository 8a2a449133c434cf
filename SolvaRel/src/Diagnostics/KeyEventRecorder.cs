/*
 * Records each key reported pressed in the keyboard's current state as a button event, lengthened
 * while held.
 */
using Microsoft.Xna.Framework.Input;
using SolvaRel.Diagnostics.Events;
using SolvaRel.Input;

namespace SolvaRel.Diagnostics
{
    /// <summary>
    /// Records the keys held down.
    /// </summary>
    public class KeyEventRecorder : InputEventRecorder<KeyboardDevice>
    {
        protected override void Record(RecordSystem recordSystem, KeyboardDevice inputDevice, int? deviceId)
        {
            foreach (Keys key in inputDevice.Current.GetPressedKeys())
            {
                // No player index is set, so on replay the key goes to every player.
                RecordInput(recordSystem, new InputButtonDiagnosticEvent { Device = Devices.Keyboard, DeviceId = deviceId, ButtonId = (int)key });
            }
        }
    }
}
