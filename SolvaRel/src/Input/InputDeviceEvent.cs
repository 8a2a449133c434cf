/*
 * Defines the simulated input events a device reads, namely button ids, state values and axis
 * positions, grouped into sets of lists. An InputDeviceEvent holds one default set that exists
 * from construction, plus per-player sets created on demand through ProvideDeviceEvents. Readers
 * use the indexer, which never creates a set. Clear empties every set but keeps the set objects.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SolvaRel.Utility;
using Microsoft.Xna.Framework.Input;

namespace SolvaRel.Input
{
    public struct InputButtonEvent
    {
        public readonly int ButtonId;

        public InputButtonEvent(int buttonId)
        {
            ButtonId = buttonId;
        }
    }

    public struct InputStateEvent
    {
        public readonly int StateId;
        public readonly int Value;

        public InputStateEvent(int stateId, int value)
        {
            StateId = stateId;
            Value = value;
        }
    }

    public struct InputPositionEvent
    {
        public readonly int AxisId;
        public readonly float Value;

        public InputPositionEvent(int axisId, float value)
        {
            // Positions must lie between -1 and 1 inclusive. Anything else throws before the event
            // is built, so consumers never see an out-of-range value.
            Throw.ArgumentOutOfRange.Inclusive(value, -1, 1, "value");

            AxisId = axisId;
            Value = value;
        }
    }

    public class InputDeviceEvent
    {
        public readonly DeviceEvents DefaultDeviceEvents;
        /// <summary>
        /// Stays null until a per-player set is first requested. It is then sized to the number of
        /// PlayerIndex values and filled one slot at a time.
        /// </summary>
        private DeviceEvents[] IndexedDeviceEvents;

        public InputDeviceEvent()
        {
            DefaultDeviceEvents = new DeviceEvents(this, null);
        }

        public DeviceEvents ProvideDeviceEvents(PlayerIndex? playerIndex)
        {
            // A null index returns the shared default set rather than a per-player one.
            return playerIndex == null ? DefaultDeviceEvents : ProvideDeviceEventsInternal(playerIndex.Value);
        }

        private DeviceEvents ProvideDeviceEventsInternal(PlayerIndex playerIndex)
        {
            if (IndexedDeviceEvents == null)
                IndexedDeviceEvents = new DeviceEvents[Enum<PlayerIndex>.GetValues().Count];

            var indexedDeviceEvent = IndexedDeviceEvents[(int)playerIndex];

            if (indexedDeviceEvent == null)
                indexedDeviceEvent = IndexedDeviceEvents[(int)playerIndex] = new DeviceEvents(this, playerIndex);

            return indexedDeviceEvent;
        }

        public void Clear()
        {
            DefaultDeviceEvents.Clear();

            if (IndexedDeviceEvents != null)
            {
                foreach (var deviceEvent in IndexedDeviceEvents)
                {
                    if (deviceEvent != null) deviceEvent.Clear();
                }
            }
        }

        public DeviceEvents this[PlayerIndex playerIndex]
        {
            // Returns null when no set was ever provided for that player; it never allocates.
            get { return IndexedDeviceEvents == null ? null : IndexedDeviceEvents[(int)playerIndex]; }
        }

        public class DeviceEvents
        {
            public readonly InputDeviceEvent InputDeviceEvent;
            public readonly PlayerIndex? PlayerIndex;
            public readonly List<InputButtonEvent> ButtonEvents = new List<InputButtonEvent>();
            public readonly List<InputStateEvent> StateEvents = new List<InputStateEvent>();
            public readonly List<InputPositionEvent> PositionEvents = new List<InputPositionEvent>();

            public DeviceEvents(InputDeviceEvent inputDeviceEvent, PlayerIndex? playerIndex)
            {
                InputDeviceEvent = inputDeviceEvent;
                PlayerIndex = playerIndex;
            }

            public void Clear()
            {
                ButtonEvents.Clear();
                StateEvents.Clear();
                PositionEvents.Clear();
            }

            public bool IsEmpty
            {
                get { return ButtonEvents.Count == 0 && StateEvents.Count == 0 && PositionEvents.Count == 0; }
            }
        }
    }
}
