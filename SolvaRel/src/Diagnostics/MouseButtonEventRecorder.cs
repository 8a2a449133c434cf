using SolvaRel.Diagnostics.Events;
using SolvaRel.Input;

namespace SolvaRel.Diagnostics
{
    /// <summary>
    /// Records the mouse buttons held down. The wheel buttons are left out: the wheel is recorded
    /// as a state, and a simulated wheel button would move it once more.
    /// </summary>
    public class MouseButtonEventRecorder : InputEventRecorder<MouseDevice>
    {
        protected override void Record(RecordSystem recordSystem, MouseDevice inputDevice, int? deviceId)
        {
            for (MouseButtons button = MouseButtons.Left; button <= MouseButtons.X2; button++)
            {
                if (inputDevice.IsDown(button))
                {
                    RecordInput(recordSystem, new InputButtonDiagnosticEvent { Device = Devices.Mouse, DeviceId = deviceId, ButtonId = (int)button });
                }
            }
        }
    }
}
