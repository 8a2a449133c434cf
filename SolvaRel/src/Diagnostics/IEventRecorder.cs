/*
 * Declares a recorder called with the frame's GameTime, a RecordSystem and a
 * unique-input-device-setup flag.
 */
using Microsoft.Xna.Framework;

namespace SolvaRel.Diagnostics
{
    public interface IEventRecorder
    {
        void Record(GameTime gameTime, RecordSystem recordSystem, bool uniqueInputDeviceSetup);
    }
}
