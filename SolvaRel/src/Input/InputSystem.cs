/*
 * Polls the registered input devices at the start of each game-loop update and clears them when
 * the game is deactivated. Devices reach the InputDevices list through the typed properties, whose
 * setters swap the old device out and the new one in. By default only the keyboard and mouse are
 * registered.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using SolvaRel.Tasking;
using At = SolvaRel.Tasking.GameLoopTaskAttribute;

namespace SolvaRel.Input
{
    /// <summary>
    /// 담당~ 입력 관려~ 디바이스들~
    /// </summary>
    [At(GameLoopTaskTypeFlag.BeginUpdate, 1 << 24)]
    public class InputSystem : GameLoopTask
    {
        /// <summary>
        /// Same value as the priority given in the class attribute.
        /// </summary>
        public const int Priority = 1 << 24;

        private KeyboardDevice keyboardDevice;
        private MouseDevice mouseDevice;
        private GamePadDevice gamePadDevice;

        public readonly List<IInputDevice> InputDevices = new List<IInputDevice>();
        
        public InputSystem()
        {
            // A virtual method runs from the constructor, so an override executes before the body
            // of any derived constructor.
            InitializeDevices();
        }

        protected virtual void InitializeDevices()
        {
            KeyboardDevice = new KeyboardDevice();
            MouseDevice = new MouseDevice();
        }

        protected void RegisterInputDevice<TInputDevice>(ref TInputDevice oldDevice, TInputDevice newDevice)
            where TInputDevice : IInputDevice
        {
            // Setting null only unregisters the old device. Setting the same instance again
            // removes it and appends it at the end of the list.
            if (oldDevice != null) InputDevices.Remove(oldDevice);
            if ((oldDevice = newDevice) != null) InputDevices.Add(oldDevice);
        }

        public override void BeginUpdate(GameTime gameTime)
        {
            // Polling is skipped while the game is inactive unless PollDevicesWhenInActive is set;
            // devices then keep whatever state Deactivated left them in.
            if (Game.Instance.IsActive || PollDevicesWhenInActive)
            {
                foreach (var inputDevice in InputDevices)
                {
                    inputDevice.Update();
                }
            }
        }

        public override void Deactivated()
        {
            // Clearing on deactivation keeps buttons that were held at that moment from staying
            // down while no updates arrive.
            if (!PollDevicesWhenInActive)
            {
                foreach (var inputDevice in InputDevices)
                {
                    inputDevice.Clear();
                }
            }
        }

        //---------------------------------
        // Public Members
        //---------------------------------
        
        public KeyboardDevice KeyboardDevice
        {
            get { return keyboardDevice; }
            set { RegisterInputDevice(ref keyboardDevice, value); }
        }

        public MouseDevice MouseDevice
        {
            get { return mouseDevice; }
            set { RegisterInputDevice(ref mouseDevice, value); }
        }

        public GamePadDevice GamePadDevice
        {
            get { return gamePadDevice; }
            set { RegisterInputDevice(ref gamePadDevice, value); }
        }

        public bool PollDevicesWhenInActive { get; set; }
    }
}
