/*
 * Plays back a recorded tree of diagnostic events, one frame per game update, and feeds the input
 * it produces into the live input devices. Start, Pause, Stop and Restart only change flags and
 * the frame counter. BeginUpdate does the work while IsReplaying holds: it asks RootEvent to
 * replay the current frame, then pushes every per-device buffer handed out by
 * ProvideSimulationBuffer into its device. Failures are reported through ExceptionCaptured as
 * DiagnosticException carrying the frame number, and the end of the event stream is reported
 * through Finished.
 */
using System;
using System.Collections.Generic;

using SolvaRel.Input;
using SolvaRel.Graphics;
using SolvaRel.Tasking;
using SolvaRel.Utility;

namespace SolvaRel.Diagnostics
{
    [GameLoopTask(GameLoopTaskTypeFlag.BeginUpdate, ReplaySystem.Priority)]
    public class ReplaySystem : GameLoopTask, IReplaySystem
    {
		#region Fields
		public const int Priority = 33554432;

        private InputSystem inputSystem;
        /// <summary>
        /// One reusable event buffer per device index, grown on demand; an entry's position matches
        /// the device's position in InputSystem.InputDevices.
        /// </summary>
        private readonly List<InputDeviceEvent> InputEvents = new List<InputDeviceEvent>();
		#endregion
	
		#region Constructor
		public ReplaySystem(InputSystem inputSystem)
        {
            InputSystem = inputSystem;
            Stop();
        }

        public ReplaySystem() : this(Game.Instance.Services.GetService<InputSystem>())
        { }
		#endregion

		#region Methods
		/// <summary>
		/// Start leaves FrameCounter as it is, so calling it after Pause resumes at the same frame;
		/// Restart resets the counter first.
		/// </summary>
		public void Start()
        {
            IsStarted = true;
            IsPaused = false;
            IsFinished = false;
        }
        public void Pause()
        {
            if (IsReplaying) IsPaused = true;
        }
        public void Stop()
        {
            FrameCounter = 0;
            IsStarted = IsPaused = IsFinished = false;
        }
        public void Restart()
        {
            FrameCounter = 0;
            Start();
        }
        public override void BeginUpdate(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (IsReplaying)
            {
                if (RootEvent != null)
                {
					bool hasNext = false;
					
					try
					{
						// The root is replayed with default(int) and the current frame; a false
						// result means no frame follows this one.
						hasNext = RootEvent.Replay(this, default(int), FrameCounter);
					}
					catch(DiagnosticException exception)
					{
						//The current frame counter value is added to the exception here,
						//since child events can not access the frame counter.
						exception.FrameCounter = FrameCounter;
						OnExceptionCaptured(exception);
						// Returning skips input simulation and leaves FrameCounter unchanged, so
						// unless the handler stops or pauses the replay, the same frame is tried
						// again on the next update.
						return;
					}
					catch(Exception exception)
					{
						DiagnosticException diagnosticException = new DiagnosticException(exception.Message, exception, FrameCounter);
						diagnosticException.PushEventInfo(default(int), RootEvent.GetType(), null);
						OnExceptionCaptured(diagnosticException);
						return;
					}
                    
                    SimulateInputEvents();
                    // The last frame's input is still simulated before OnFinished: when Replay
                    // returns false at frame 10, frame 10's input is applied, FrameCounter stays
                    // 10 and IsFinished becomes true.
                    if (hasNext) FrameCounter++;
                    else OnFinished();
                }
                else OnFinished();
            }
        }
        protected virtual void OnFinished()
        {
            IsFinished = true;
            if (Finished != null) Finished();
        }
		protected virtual void OnExceptionCaptured(Exception ex)
		{
			if (ExceptionCaptured != null) ExceptionCaptured(ex);
		}

		/// <summary>
		/// A null deviceId selects the first device of deviceType. Otherwise the id must index
		/// InputDevices and that device's type must match, else an argument exception is thrown.
		/// </summary>
		public InputDeviceEvent ProvideSimulationBuffer(int? deviceId, Devices deviceType)
        {
            if (deviceId != null) return ProvideInputEventFor(deviceId.Value, deviceType);
            return ProvideInputEventFor(deviceType);
        }
        private InputDeviceEvent ProvideInputEventFor(int deviceId, Devices deviceType)
        {
            Utility.Throw.ArgumentOutOfRange.ICollection(deviceId, InputDevices);
            Utility.Throw.Argument.If(InputDevices[deviceId].DeviceType != deviceType, "Input device type does not match for the given id!", "deviceType");

            return ProvideInputEventForInternal(deviceId);
        }
        private InputDeviceEvent ProvideInputEventFor(Devices deviceType)
        {
            List<IInputDevice> inputDevices = InputSystem.InputDevices;
            for (int i = 0; i < inputDevices.Count; i++)
            {
                if (inputDevices[i].DeviceType == deviceType) return ProvideInputEventForInternal(i);
            }
            throw new ArgumentException("No input device found with the given type!", "deviceType");
        }
        private InputDeviceEvent ProvideInputEventForInternal(int deviceId)
        {
            // Fills gaps with empty buffers; asking for device 2 with an empty list adds three
            // events and returns the third.
            while (InputEvents.Count <= deviceId)
                InputEvents.Add(new InputDeviceEvent());

            return InputEvents[deviceId];
        }
        private void SimulateInputEvents()
        {
            for (int i = 0; i < InputDevices.Count; i++)
            {
                InputDeviceEvent inputDeviceEvent = ProvideInputEventForInternal(i);

                InputDevices[i].Simulate(inputDeviceEvent);
                // Clearing after simulation keeps one frame's input from being applied again on
                // the next frame.
                inputDeviceEvent.Clear();
            }
        }
		#endregion

		#region Properties
		public bool IsStarted { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsFinished { get; private set; }
        public bool IsReplaying { get { return IsStarted && !IsPaused && !IsFinished; } }

        public int FrameCounter { get; private set; }

        public Action Finished { get; set; }
		public Action<Exception> ExceptionCaptured { get; set; }

		public DiagnosticEvent RootEvent { get; set; }
        public InputSystem InputSystem
        {
            get { return inputSystem; }
            set
            {
                Utility.Throw.ArgumentNull.IsNull(value, "InputSystem", "InputSystem can not be null!");
                inputSystem = value;
            }
        }
        private List<IInputDevice> InputDevices { get { return InputSystem.InputDevices; } }
		#endregion
	}
}
