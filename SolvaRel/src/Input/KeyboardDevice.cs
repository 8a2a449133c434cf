/*
 * Tracks the keyboard as a current and previous KeyboardState, so a press or release is an edge
 * between two consecutive Updates. Real input, clearing and simulated events all end in
 * Update(KeyboardState), which shifts the states and recomputes IsAnyButtonDown.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using SolvaRel.Input;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SolvaRel.Input
{
    public class KeyboardDevice : InputDevice<Keys>
    {
        /// <summary>
        /// Sized by the number of Keys names; holds the keys for one simulated state and is reset
        /// after each use.
        /// </summary>
        private readonly Keys[] simulateBuffer = new Keys[Enum<Keys>.GetNames().Count];
        /// <summary>
        /// Event keys are gathered here first so that a key listed twice appears only once in the
        /// buffer.
        /// </summary>
        private readonly HashSet<Keys> simulateKeys = new HashSet<Keys>();

        [XmlIgnore]
        public KeyboardState Current { get; private set; }

        [XmlIgnore]
        public KeyboardState Previous { get; private set; }

        public override void Update()
        {
            Update(Keyboard.GetState());
        }

        public override void Clear()
        {
            Update(new KeyboardState());
            // Called twice so that Previous is empty too, leaving no pressed or released edge for
            // the next frame.
            Update(new KeyboardState());
        }

        public override void Simulate(InputDeviceEvent inputDeviceEvent)
        {
            // An event with no default device events simulates every key up.
            if (!inputDeviceEvent.DefaultDeviceEvents.IsEmpty)
            {
                foreach (InputButtonEvent buttonEvent in inputDeviceEvent.DefaultDeviceEvents.ButtonEvents)
                    simulateKeys.Add((Keys)buttonEvent.ButtonId);

                int buttonCount = 0;
                foreach (Keys simulateKey in simulateKeys)
                {
                    simulateBuffer[buttonCount++] = simulateKey;
                    // Stops once the buffer is full so that extra keys cannot overrun it.
                    if (simulateBuffer.Length == buttonCount)
                        break;
                }

                simulateKeys.Clear();
                // Unused tail slots are filled with the last real key rather than left as zero;
                // an event without button events simulates an empty state.
                if (buttonCount == 0)
                    Update(new KeyboardState());
                else
                {
                    simulateBuffer.SetValues(buttonCount, simulateBuffer.Length, simulateBuffer[buttonCount - 1]);
                    Update(new KeyboardState(simulateBuffer));
                }
                simulateBuffer.SetAllValues((Keys)0);
            }
            else
                Update(new KeyboardState());
        }

        public void Update(KeyboardState current)
        {
            Previous = Current;
            Current = current;

            IsAnyButtonDown = false;
            ReadOnlyCollection<Keys> values = Enum<Keys>.GetValues();
            for (int i = 0; i < values.Count; i++)
            {
                // Assignment inside the condition: the loop stops at the first key that is down,
                // leaving IsAnyButtonDown true; if no key is down it ends false.
                if (IsAnyButtonDown = IsDown(values[i])) break;
            }
        }

        public override bool IsUp(Keys key, PlayerIndex? playerIndex = null)
        {
            return Current.IsKeyUp(key);
        }
        public override bool IsDown(Keys key, PlayerIndex? playerIndex = null)
        {
            return Current.IsKeyDown(key);
        }
        public override bool IsReleased(Keys key, PlayerIndex? playerIndex = null)
        {
            return Current.IsKeyUp(key) && Previous.IsKeyDown(key);
        }
        /// <summary>
        /// Example: a key held for three Updates is pressed only on the first, down on all three,
        /// and released on the Update after it goes up. playerIndex is ignored.
        /// </summary>
        public override bool IsPressed(Keys key, PlayerIndex? playerIndex = null)
        {
            return Current.IsKeyDown(key) && Previous.IsKeyUp(key);
        }

        public override Devices DeviceType
        {
            get { return Devices.Keyboard; }
        }
    }
}
