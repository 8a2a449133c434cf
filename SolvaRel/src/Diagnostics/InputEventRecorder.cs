using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SolvaRel.Diagnostics.Events;
using SolvaRel.Input;

namespace SolvaRel.Diagnostics
{
    /// <summary>
    /// Base of the recorders of one device type. Input given on consecutive recorded frames is
    /// recorded as one event lasting that many frames: input seen again on the frame after its
    /// event's last frame lengthens that event, other input starts a new event.
    /// </summary>
    public abstract class InputEventRecorder<TInputDevice> : IEventRecorder where TInputDevice : class, IInputDevice
    {
        /// <summary>
        /// The events recorded or lengthened on the last recorded frame, and on the current one.
        /// </summary>
        private List<RelativeEvent> lastEvents = new List<RelativeEvent>();
        private List<RelativeEvent> currentEvents = new List<RelativeEvent>();

        public void Record(GameTime gameTime, RecordSystem recordSystem, bool uniqueInputDeviceSetup)
        {
            List<IInputDevice> inputDevices = recordSystem.InputDevices;
            for (int i = 0; i < inputDevices.Count; i++)
            {
                TInputDevice inputDevice = inputDevices[i] as TInputDevice;
                // With one device per type the replay finds the device by its type, so the id is
                // only recorded when that would be ambiguous.
                if (inputDevice != null) Record(recordSystem, inputDevice, uniqueInputDeviceSetup ? (int?)null : i);
            }

            List<RelativeEvent> events = lastEvents;
            lastEvents = currentEvents;
            currentEvents = events;
            currentEvents.Clear();
        }

        /// <summary>
        /// Records the current input of one device through RecordInput.
        /// </summary>
        protected abstract void Record(RecordSystem recordSystem, TInputDevice inputDevice, int? deviceId);

        /// <summary>
        /// Lengthens the event of the same input from the last frame, or records the new one.
        /// </summary>
        protected void RecordInput(RecordSystem recordSystem, InputDiagnosticEvent inputEvent)
        {
            int frameCounter = recordSystem.FrameCounter;

            foreach (RelativeEvent lastEvent in lastEvents)
            {
                // A frame skipped or a recording restarted in between breaks the run of frames.
                DiagnosticEvent diagnosticEvent = lastEvent.DiagnosticEvent;
                if (lastEvent.StartFrame + diagnosticEvent.DurationInFrames + 1 == frameCounter &&
                    ((InputDiagnosticEvent)diagnosticEvent).IsSameInput(inputEvent))
                {
                    diagnosticEvent.DurationInFrames++;
                    currentEvents.Add(lastEvent);
                    return;
                }
            }

            recordSystem.RecordEvent(frameCounter, inputEvent);
            currentEvents.Add(new RelativeEvent(frameCounter, inputEvent));
        }
    }
}
