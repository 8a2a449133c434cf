using System;
using System.Xml.Serialization;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;

namespace SolvaRel.Input
{
    /// <summary>
    /// Base of the devices: button queries take the device's own button enum, and the
    /// <see cref="IInputDevice"/> id forms cast the id to that enum.
    /// </summary>
    public abstract class InputDevice<TButton> : IInputDevice
        where TButton : struct, IComparable, IFormattable, IConvertible
    {
        public abstract void Update();
        public abstract void Clear();
        public abstract void Simulate(InputDeviceEvent inputDeviceEvent);

        public abstract bool IsUp(TButton button, PlayerIndex? playerIndex = null);
        public abstract bool IsDown(TButton button, PlayerIndex? playerIndex = null);
        public abstract bool IsReleased(TButton button, PlayerIndex? playerIndex = null);
        public abstract bool IsPressed(TButton button, PlayerIndex? playerIndex = null);

        public bool IsUp(int buttonId, PlayerIndex? playerIndex = null)
        {
            return IsUp(Enum<TButton>.Convert.Value(buttonId), playerIndex);
        }
        public bool IsDown(int buttonId, PlayerIndex? playerIndex = null)
        {
            return IsDown(Enum<TButton>.Convert.Value(buttonId), playerIndex);
        }
        public bool IsReleased(int buttonId, PlayerIndex? playerIndex = null)
        {
            return IsReleased(Enum<TButton>.Convert.Value(buttonId), playerIndex);
        }
        public bool IsPressed(int buttonId, PlayerIndex? playerIndex = null)
        {
            return IsPressed(Enum<TButton>.Convert.Value(buttonId), playerIndex);
        }

        public abstract Devices DeviceType { get; }

        /// <summary>
        /// Set by each device when it takes a new state.
        /// </summary>
        [XmlIgnore]
        public bool IsAnyButtonDown { get; protected set; }
    }
}
