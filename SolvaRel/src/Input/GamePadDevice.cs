/*
 * Tracks four gamepads, one per PlayerIndex, and answers button queries either for one pad or for
 * all of them together. Update polls each pad's live state. Clear resets each pad to an empty
 * state. Simulate builds each pad's state from an InputDeviceEvent rather than from hardware. All
 * three first reset the device-wide IsConnected and IsAnyButtonDown flags, pass each pad through a
 * GamePad object that keeps its current and previous state, and then fold that pad's flags back
 * in. Press and release queries compare those two states, so each edge lasts only until the next
 * Update, Clear or Simulate call.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using SolvaRel.Utility;
using Microsoft.Xna.Framework.Input;
using XnaInput = Microsoft.Xna.Framework.Input;

namespace SolvaRel.Input
{
    public class GamePadDevice : InputDevice<Buttons>
    {
        /// <summary>
        /// Number of PlayerIndex values. Every loop over gamePads runs to this count, so it has to
        /// match the length of the array built in the constructor.
        /// </summary>
        public static readonly int DeviceCount = Enum<PlayerIndex>.GetValues().Count;

        /// <summary>
        /// One GamePad per player, stored so that element i has PlayerIndex i. The indexer and
        /// QueryButtonState both rely on this when they cast the index to int.
        /// </summary>
        private readonly GamePad[] gamePads;

        //--------------------------------------
        // ButtonStateQueries
        //--------------------------------------

        private readonly ButtonStateQuery isUp = (gamePad, button) => gamePad.IsUp(button);

        /// <summary>
        /// The four queries are kept in fields so that each call into QueryButtonState reuses the
        /// same delegate instance. isDown also serves as the blocking test for the other three.
        /// </summary>
        private readonly ButtonStateQuery isDown = (gamePad, button) => gamePad.IsDown(button);

        private readonly ButtonStateQuery isReleased = (gamePad, button) => gamePad.IsReleased(button);

        private readonly ButtonStateQuery isPressed = (gamePad, button) => gamePad.IsPressed(button);

        /// <summary>
        /// Single-element scratch array that collects the OR of every simulated button id for the
        /// pad being built. SimulateGamePad resets it to zero after each pad.
        /// </summary>
        private Buttons[] simulateBuffer = new Buttons[1];
        
        public GamePadDevice()
        {
            // Order matters here: entry i must hold PlayerIndex i, with One at 0 through Four at
            // 3.
            gamePads = new []
            {
                new GamePad(this, PlayerIndex.One),
                new GamePad(this, PlayerIndex.Two),
                new GamePad(this, PlayerIndex.Three),
                new GamePad(this, PlayerIndex.Four)
            };
        }

        public override void Update()
        {
            // UpdateState only ever ORs into the device flags, so they have to be cleared before
            // the loop; otherwise a pad that went idle would leave them set.
            PrepareStateUpdate();

            for (int i = 0; i < DeviceCount; i++)
            {
                var gamePad = gamePads[i];

                gamePad.Update();

                UpdateState(gamePad);
            }
        }

        public override void Clear()
        {
            PrepareStateUpdate();

            for (int i = 0; i < DeviceCount; i++)
            {
                var gamePad = gamePads[i];
                
                // Each pad is cleared through two empty states, which can fire that pad's
                // OnDisconnected once if it was connected.
                gamePad.Clear();
                
                UpdateState(gamePad);
            }
        }

        public override void Simulate(InputDeviceEvent inputDeviceEvent)
        {
            PrepareStateUpdate();

            for (int i = 0; i < DeviceCount; i++)
            {
                var gamePad = gamePads[i];

                // Each pad gets a state built from the event's default set plus its own per-player
                // set, so a default event reaches all four pads.
                gamePad.Update(SimulateGamePad(inputDeviceEvent, gamePad.PlayerIndex));

                UpdateState(gamePad);
            }
        }

        //----------------------------------------
        // State Update
        //----------------------------------------

        private void PrepareStateUpdate()
        {
            IsConnected = false;
            IsAnyButtonDown = false;
        }

        private void UpdateState(GamePad gamePad)
        {
            // One connected pad makes the whole device count as connected. Likewise, one held
            // button on any pad sets IsAnyButtonDown.
            IsConnected |= gamePad.Current.IsConnected;
            IsAnyButtonDown |= gamePad.IsAnyButtonDown;
        }

        //----------------------------------------
        // Simulation
        //----------------------------------------

        private GamePadState SimulateGamePad(InputDeviceEvent inputDeviceEvent, PlayerIndex playerIndex)
        {
            // Connectivity is decided first. A pad that ends up disconnected gets an empty state
            // and none of the button or axis events.
            bool connectivity = SimulateConnectivity(inputDeviceEvent, playerIndex);

            if (connectivity)
            {
                InputDeviceEvent.DeviceEvents defaultDeviceEvents = inputDeviceEvent.DefaultDeviceEvents;
                InputDeviceEvent.DeviceEvents indexedDeviceEvents = inputDeviceEvent[playerIndex];
                
                // Sticks and triggers start at rest, not at the pad's current state, so an axis
                // with no event in this call reads zero.
                GamePadThumbSticks thumbSticks = new GamePadThumbSticks(Vector2.Zero, Vector2.Zero);
                GamePadTriggers triggers = new GamePadTriggers(0, 0);
                
                // The default set is applied first and the per-player set second, so for the same
                // axis the per-player value wins, while buttons from both sets accumulate.
                // Example: default LeftTrigger 0.5 and then indexed LeftTrigger 1 gives 1.
                SimulateGamePadState(defaultDeviceEvents, ref thumbSticks, ref triggers);
                if (indexedDeviceEvents != null) SimulateGamePadState(indexedDeviceEvents, ref thumbSticks, ref triggers);

                GamePadState gamePadState = new GamePadState(
                    thumbSticks.Left,
                    thumbSticks.Right,
                    triggers.Left,
                    triggers.Right,
                    simulateBuffer
                );
                // Reset so that the next pad simulated starts with no buttons.
                simulateBuffer[0] = 0;
                return gamePadState;
            }

            // A default GamePadState has IsConnected false, so every GamePad query treats this pad
            // as not connected.
            return new GamePadState();
        }

        private bool SimulateConnectivity(InputDeviceEvent inputDeviceEvent, PlayerIndex playerIndex)
        {
            // Starts from the pad's current connection, so sets without a Connectivity event leave
            // it as it is. The default set and then the per-player set may overwrite it, and the
            // last Connectivity event wins.
            bool connectivity = this[playerIndex].Current.IsConnected;
            
            InputDeviceEvent.DeviceEvents defaultDeviceEvents = inputDeviceEvent.DefaultDeviceEvents;
            InputDeviceEvent.DeviceEvents indexedDeviceEvents = inputDeviceEvent[playerIndex];
                
            SimulateConnectivityState(defaultDeviceEvents, ref connectivity);
            if (indexedDeviceEvents != null) SimulateConnectivityState(indexedDeviceEvents, ref connectivity);

            return connectivity;
        }

        private void SimulateConnectivityState(InputDeviceEvent.DeviceEvents deviceEvents, ref bool connectivity)
        {
            foreach (var stateEvent in deviceEvents.StateEvents)
            {
                // Only Connectivity state ids are accepted; any other id throws.
                Throw.Argument.If(
                    (GamePadDeviceState)stateEvent.StateId != GamePadDeviceState.Connectivity,
                    "Invalid GamePadDevice.State enum value",
                    "StateId");

                // Any nonzero value means connected: 1 or -1 connect the pad, and 0 disconnects
                // it.
                connectivity = stateEvent.Value != 0;
            }
        }

        private void SimulateGamePadState(
            InputDeviceEvent.DeviceEvents deviceEvents,
            ref GamePadThumbSticks thumbSticks,
            ref GamePadTriggers triggers)
        {
            SimulateGamePadPositions(deviceEvents.PositionEvents, ref thumbSticks, ref triggers);

            foreach (var buttonEvent in deviceEvents.ButtonEvents)
            {
                // The id is cast to the Buttons flags enum and ORed in, so a repeated id changes
                // nothing and several ids combine into one mask.
                simulateBuffer[0] |= (Buttons)buttonEvent.ButtonId;
            }
        }

        private void SimulateGamePadPositions(
            System.Collections.Generic.List<InputPositionEvent> positionEvents,
            ref GamePadThumbSticks thumbSticks,
            ref GamePadTriggers triggers)
        {
            // The incoming values are copied so that an axis without an event keeps what an
            // earlier set wrote. The structs are rebuilt from these locals at the end.
            Vector2 leftThumbStick = thumbSticks.Left, rightThumbStick = thumbSticks.Right;
            float leftTrigger = triggers.Left, rightTrigger = triggers.Right;

            foreach (var positionEvent in positionEvents)
            {
                // Each event overwrites exactly one axis, and a later event for the same axis
                // replaces an earlier one. Values come from InputPositionEvent, so they lie
                // between -1 and 1.
                switch ((GamePadDeviceAxis)positionEvent.AxisId)
                {
                    case GamePadDeviceAxis.LeftThumbStickX:
                        leftThumbStick.X = positionEvent.Value;
                        break;
                    case GamePadDeviceAxis.LeftThumbStickY:
                        leftThumbStick.Y = positionEvent.Value;
                        break;
                    case GamePadDeviceAxis.RightThumbStickX:
                        rightThumbStick.X = positionEvent.Value;
                        break;
                    case GamePadDeviceAxis.RightThumbStickY:
                        rightThumbStick.Y = positionEvent.Value;
                        break;
                    case GamePadDeviceAxis.LeftTrigger:
                        leftTrigger = positionEvent.Value;
                        break;
                    case GamePadDeviceAxis.RightTrigger:
                        rightTrigger = positionEvent.Value;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(
                            "AxisId",
                            positionEvent.AxisId,
                            "Invalid GamePadDevice.Axis enum value");
                }
            }

            thumbSticks = new GamePadThumbSticks(leftThumbStick, rightThumbStick);
            triggers = new GamePadTriggers(leftTrigger, rightTrigger);
        }

        //-------------------------------------------
        // ButtonState Query
        //-------------------------------------------

        public override bool IsUp(Buttons button, PlayerIndex? playerIndex = null)
        {
            // With no index, this is true only when no pad holds the button down. Disconnected
            // pads count as up.
            return QueryButtonState(playerIndex, button, isUp, isDown);
        }

        public override bool IsDown(Buttons button, PlayerIndex? playerIndex = null)
        {
            // No blocking test is passed: with no index, this is true as soon as any pad holds the
            // button.
            return QueryButtonState(playerIndex, button, isDown, null);
        }

        public override bool IsReleased(Buttons button, PlayerIndex? playerIndex = null)
        {
            // With no index, this is true when some pad just released the button and no other pad
            // still holds it.
            return QueryButtonState(playerIndex, button, isReleased, isDown);
        }

        public override bool IsPressed(Buttons button, PlayerIndex? playerIndex = null)
        {
            // With no index, this is true when some pad pressed the button this update and no
            // other pad still holds it. Example: pad One presses A while pad Two has held A since
            // the last update. Pad Two fails isPressed but passes isDown, so the result is false.
            return QueryButtonState(playerIndex, button, isPressed, isDown);
        }

        /// <summary>
        /// With an index, only that pad is asked. Without one, a pad that meets query counts toward
        /// the result, while a pad that fails query but meets cannot returns false at once. The
        /// answer is true only if at least one pad counted, and the order of the pads does not
        /// change the result.
        /// </summary>
        private bool QueryButtonState(
            PlayerIndex? playerIndex,
            Buttons button,
            ButtonStateQuery query,
            ButtonStateQuery cannot)
        {
            if (playerIndex != null)
            {
                return query(gamePads[(int)playerIndex], button);
            }

            int numFulfilled = 0;

            for (int i = 0; i < DeviceCount; i++)
            {
                if (query(gamePads[i], button))
                {
                    numFulfilled++;
                    continue;
                }
                if (cannot != null && cannot(gamePads[i], button)) return false;
            }
            
            return numFulfilled > 0;
        }

        //---------------------------------------
        // Public Members
        //---------------------------------------

        public override Devices DeviceType
        {
            get { return Devices.GamePad; }
        }

        public GamePad this[PlayerIndex playerIndex]
        {
            get { return gamePads[(int)playerIndex]; }
        }

        [XmlIgnore]
        public bool IsConnected { get; private set; }

        /// <summary>
        /// Per-player wrapper that keeps the last two states and derives connection and button
        /// transitions from them.
        /// </summary>
        public class GamePad
        {
            public readonly GamePadDevice GamePadDevice;
            public readonly PlayerIndex PlayerIndex;
            
            internal GamePad(GamePadDevice gamePad, PlayerIndex playerIndex)
            {
                GamePadDevice = gamePad;
                PlayerIndex = playerIndex;
            }

            public void Update()
            {
                // Polls the live hardware state for this player.
                Update(XnaInput.GamePad.GetState(PlayerIndex));
            }

            public void Clear()
            {
                // Two empty updates leave both Previous and Current disconnected, so no press or
                // release edge survives. Only the first of the two can fire OnDisconnected.
                Update(new GamePadState());
                Update(new GamePadState());
            }

            public void Update(GamePadState current)
            {
                // Shifts the history by one: every Update, live or simulated, turns the old
                // current state into the previous one.
                Previous = Current;
                Current = current;

                // A disconnected pad always reports no button down.
                IsAnyButtonDown = false;

                if (Current.IsConnected)
                {
                    // Scans every Buttons value and stops at the first one held. The assignment
                    // inside the condition both records and tests the result.
                    var buttonList = Enum<Buttons>.GetValues();
                    for (int i = 0; i < buttonList.Count; i++)
                    {
                        if (IsAnyButtonDown = this.IsDown(buttonList[i])) break;
                    }

                    // At most one callback runs per update, and only on the update where the
                    // connection flag changes.
                    if (JustConnected() && OnConnected != null)
                    {
                        OnConnected();
                        return;
                    }
                }
                else if (JustDisconnected() && OnDisconnected != null)
                {
                    OnDisconnected();
                    return;
                }
            }

            public bool JustConnected()
            {
                return !Previous.IsConnected && Current.IsConnected;
            }

            public bool JustDisconnected()
            {
                return Previous.IsConnected && !Current.IsConnected;
            }

            public bool IsUp(Buttons button)
            {
                // A disconnected pad reports every button as up.
                return Current.IsConnected ? Current.IsButtonUp(button) : true;
            }

            public bool IsDown(Buttons button)
            {
                return Current.IsConnected ? Current.IsButtonDown(button) : false;
            }

            public bool IsReleased(Buttons button)
            {
                // Released means up now and down in a connected previous state. Because a
                // disconnected pad reads as up, unplugging a pad while a button is held reports
                // that button released once.
                return IsUp(button) ? Previous.IsConnected ? Previous.IsButtonDown(button) : false : false;
            }

            public bool IsPressed(Buttons button)
            {
                // Pressed means down now and either up before or previously disconnected. A button
                // already held at the moment a pad connects therefore counts as pressed once.
                return IsDown(button) ? Previous.IsConnected ? Previous.IsButtonUp(button) : true : false;
            }

            [XmlIgnore]
            public GamePadState Current { get; private set; }
            
            [XmlIgnore]
            public GamePadState Previous { get; private set; }

            [XmlIgnore]
            public bool IsAnyButtonDown { get; private set; }

            public Action OnConnected { get; set; }

            public Action OnDisconnected { get; set; }
        }

        /// <summary>
        /// Shared signature of the cached per-pad queries that are passed into QueryButtonState.
        /// </summary>
        private delegate bool ButtonStateQuery(GamePad gamePad, Buttons button);
    }
}
