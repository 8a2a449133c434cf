namespace SolvaRel.Diagnostics
{
    #region Namespace Imports

    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using SolvaRel.Diagnostics.Events;
    using SolvaRel.Input;
    using SolvaRel.Tasking;
    using SolvaRel.Utility;

    #endregion

    /// <summary>
    /// The RecordSystem allow to record captured IDiagnosticEvent instances of supported common input devices, along with other if deemed relevant.
    /// </summary>
    /// <remarks>
    /// If one needs to support custom input methods, a custom IEventRecorder needs to be created, which if present in the EventRecorders list, will be used in the same sequence when recording any event.
    /// </remarks>
    [GameLoopTask(GameLoopTaskTypeFlag.BeginUpdate, RecordSystem.Priority)]
    public class RecordSystem : GameLoopTask
    {
        public const int Priority = 8388608;

        /// <summary>
        /// Contains the list of currently configured input devices setup, in order for one to revert back to the primary setup; used to periodically check whether an input device setup change occurred.
        /// </summary>
        private readonly List<Devices> inputDeviceSetup = new List<Devices>();

        /// <summary>
        /// Keeps track of the input system, to access the listed input devices and their status.
        /// </summary>
        private InputSystem inputSystem;

        /// <summary>
        /// The root event that once started, will contain the recorded events.
        /// </summary>
        public readonly EventStrip RootEvent = new EventStrip();

        /// <summary>
        /// Recorders run in list order every recorded frame; the order of the additions below
        /// therefore fixes the order of events within a frame.
        /// </summary>
        public readonly List<IEventRecorder> EventRecorders = new List<IEventRecorder>();

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordSystem" /> class.
        /// </summary>
        public RecordSystem(InputSystem inputSystem)
        {
            InputSystem = inputSystem;

            RecordRandomNumberServiceState = true;

            // The three shortcut properties point at the same instances held in the list. Removing
            // a recorder from the list leaves its shortcut set unless it is cleared separately.
            EventRecorders.Add(KeyEventRecorder = new KeyEventRecorder());
            EventRecorders.Add(MouseButtonEventRecorder = new MouseButtonEventRecorder());
            EventRecorders.Add(GamePadButtonEventRecorder = new GamePadButtonEventRecorder());
            EventRecorders.Add(new MouseStateEventRecorder());
            EventRecorders.Add(new GamePadStateEventRecorder());
            EventRecorders.Add(new GamePadAxisEventRecorder());

            // Starts with counter 0, not recording, and an empty root strip.
            Stop();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordSystem" /> class.
        /// </summary>
        public RecordSystem()
            : this(SolvaRel.Game.Instance.Services.GetService<InputSystem>())
        {
        }

        /// <summary>
        /// Starts the recording and increases the FrameCounter.
        /// </summary>
        public void Start()
        {
            IsStarted = true;

            if (RecordRandomNumberServiceState)
            {
                // Recorded at the current frame, before any input of that frame, so a replay can
                // restore the random state first.
                RecordEvent(RandomNumberServiceDiagnosticEvent.Record());
            }
        }

        /// <summary>
        /// Pauses the recording and the FrameCounter.
        /// </summary>
        public void Pause()
        {
            IsStarted = false;
        }

        /// <summary>
        /// Resets the FrameCounter and stops recording; thus the RootEvent will be emptied.
        /// </summary>
        public void Stop()
        {
            // Clearing the strip discards everything recorded so far; Pause keeps both the events
            // and the counter.
            FrameCounter = 0;
            IsStarted = false;
            RootEvent.EventsToPlay.Clear();
        }

        /// <summary>
        /// Stops, then Starts the FrameCounter and the recording.
        /// </summary>
        public void Restart()
        {
            // Ensures the random-state event lands at frame 0 in an empty strip.
            Stop();
            Start();
        }

        /// <summary>
        /// Resets the FrameCounter, without changing IsStarted property value.
        /// </summary>
        /// <param name="frameCounter">The new FrameCounter value to use.</param>
        public void Reset(int frameCounter = default(int))
        {
            Throw.ArgumentOutOfRange.If(frameCounter < 0, "frameCounter", frameCounter, "FrameCounter must be positive or 0!");

            FrameCounter = frameCounter;
        }

        /// <summary>
        /// Was the recording started or manually configured to perform the recording of IDiagnosticEvent instances if True.
        /// </summary>
        public bool IsStarted { get; private set; }

        /// <summary>
        /// The number of game-iterations since whence recording started, which are used to track events in a timely manner.
        /// </summary>
        public int FrameCounter { get; private set; }

        /// <summary>
        /// If set to True, no probe or recording will be attained, regardless whether recording was previously started.
        /// </summary>
        public bool FrameSkip { get; set; }

        /// <summary>
        /// Shortcut, if one wants to determine whether a KeyEventRecorder is configured and present, this provide a shortcut to it. If no such event recorder is present, null will be returned.
        /// </summary>
        public KeyEventRecorder KeyEventRecorder { get; set; }


        /// <summary>
        /// Shortcut, if one wants to determine whether a MouseButtonEventRecorder is configured and present, this provide a shortcut to it. If no such event recorder is present, null will be returned.
        /// </summary>
        public MouseButtonEventRecorder MouseButtonEventRecorder { get; set; }


        /// <summary>
        /// Shortcut, if one wants to determine whether a GamePadButtonEventRecorder is configured and present, this provide a shortcut to it. If no such event recorder is present, null will be returned.
        /// </summary>
        public GamePadButtonEventRecorder GamePadButtonEventRecorder { get; set; }

        /// <summary>
        /// Attains the InputSystem service.
        /// </summary>
        public InputSystem InputSystem
        {
            get
            {
                return inputSystem;
            }
            set
            {
                Throw.ArgumentNull.IsNull(value, "InputSystem", "InputSystem can not be null!");
                inputSystem = value;
            }
        }

        /// <summary>
        /// The list of available input devices that are equally polled every recorder game-iteration.
        /// </summary>
        public List<IInputDevice> InputDevices
        {
            get
            {
                return InputSystem.InputDevices;
            }
        }

        /// <summary>
        /// Determines whether the input device setup is unique since the last probing, thus the input device setup has not changed since.
        /// </summary>
        private bool IsInputDeviceSetupUnique
        {
            get
            {
                foreach (var inputDevice in InputDevices)
                {
                    var deviceType = inputDevice.DeviceType;
                    // Reports false as soon as two devices share a device type, and clears the
                    // list on every path, so each call starts from empty.
                    if (inputDeviceSetup.Contains(deviceType))
                    {
                        inputDeviceSetup.Clear();
                        return false;
                    }
                    inputDeviceSetup.Add(deviceType);
                }

                // Faster than performing a Count comparison.
                inputDeviceSetup.Clear();
                return true;
            }
        }

        /// <summary>
        /// If True, starting the recording also records the state of the random number service.
        /// </summary>
        public bool RecordRandomNumberServiceState { get; set; }

        /// <summary>
        /// Finalizes the started diagnostic recording of the next game-iteration.
        /// </summary>
        /// <param name="gameTime">The current game time state.</param>
        public override void BeginUpdate(GameTime gameTime)
        {
            if (IsStarted)
            {
                // Skipped frames still advance FrameCounter, so events recorded afterwards keep
                // their frame positions in time.
                if (!FrameSkip)
                {
                    // Evaluated once per frame, so every recorder sees the same answer.
                    var inputDeviceSetupUnique = IsInputDeviceSetupUnique;
                    foreach (var eventRecorder in EventRecorders)
                    { eventRecorder.Record(gameTime, this, inputDeviceSetupUnique); }
                }

                // Incremented after recording, so events of the first recorded frame carry frame
                // 0.
                ++FrameCounter;
            }
        }

        /// <summary>
        /// Records the event at the current FrameCounter.
        /// </summary>
        /// <param name="diagnosticEvent">The event to record.</param>
        public void RecordEvent(DiagnosticEvent diagnosticEvent)
        {
            // Recorded even when not started, using the counter value at that moment.
            RecordEvent(FrameCounter, diagnosticEvent);
        }

        /// <summary>
        /// Records the event at the current FrameCounter.
        /// </summary>
        /// <param name="startFrame">The FrameCounter relative to the parent file-system's startFrame.</param>
        /// <param name="diagnosticEvent">The event to record.</param>
        public void RecordEvent(int startFrame, DiagnosticEvent diagnosticEvent)
        {
            RootEvent.EventsToPlay.Add(new RelativeEvent(startFrame, diagnosticEvent));
        }

        /// <summary>
        /// Toggles the FrameSkip.
        /// </summary>
        /// <returns>The new FrameSkip state.</returns>
        public bool ToggleFrameSkip()
        {
            return FrameSkip = !FrameSkip;
        }
    }
}
