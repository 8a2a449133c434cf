/*
 * Keeps the mouse's current and previous frame states and derives positions, movement, wheel
 * deltas, wheel-as-button states, button flags and viewport-scaled positions from them. Update
 * shifts Current into Previous, applies cursor capture, then recomputes IsAnyButtonDown and the
 * viewport positions; capture rewrites Current, so the later steps must come after it. Capture
 * warps the OS cursor to the viewport center each frame and rebuilds Current from how far the
 * cursor strayed from that center. Simulate builds a MouseState from recorded events and sends it
 * through the same Update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using SolvaRel.Input;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SolvaRel.Input
{
    public class MouseDevice : InputDevice<MouseButtons>
    {
        #region Member Variables

        [XmlIgnore]
        public MouseState Current { get; private set; }
        [XmlIgnore]
        public MouseState Previous { get; private set; }

        /// <summary>
        /// Captures the mouse to the middle of the viewport; while the game is inactive only if <see cref="MouseDevice.CaptureWhenInActive"/> is set
        /// </summary>
        public bool CaptureMouse { get; set; }

        public bool CaptureWhenInActive { get; set; }

        /// <summary>
        /// When set, a captured position is clamped into this rectangle on both axes; null leaves
        /// it unbounded.
        /// </summary>
        public Rectangle? CaptureClampBounds { get; set; }

        public Point PositionCurrent
        {
            get { return new Point(Current.X, Current.Y); }
        }
        public Point PositionPrevious
        {
            get { return new Point(Previous.X, Previous.Y); }
        }
        /// <summary>
        /// While capture is on, both ends are rebuilt positions, so this is the relative motion and
        /// not the warp to center.
        /// </summary>
        public Point PositionMove
        {
            get { return PositionCurrent.Sub(PositionPrevious); }
        }

        [XmlIgnore]
        public Point ViewportPositionCurrent { get; private set; }
        [XmlIgnore]
        public Point ViewportPositionPrevious { get; private set; }

        public int WheelCurrent
        {
            get { return Current.ScrollWheelValue; }
        }
        public int WheelPrevious
        {
            get { return Previous.ScrollWheelValue; }
        }
        public int WheelMove
        {
            get { return WheelCurrent - WheelPrevious; }
        }

        /// <summary>
        /// Pressed on any frame the wheel value rose: previous 120 and current 240 give WheelMove
        /// 120, so WheelUp is Pressed and WheelDown Released.
        /// </summary>
        public ButtonState WheelUpCurrent
        {
            get { return WheelMove > 0 ? ButtonState.Pressed : ButtonState.Released; }
        }
        /// <summary>
        /// Stored rather than derived, because once Current moves into Previous the older wheel
        /// delta is lost; Update saves it before the shift.
        /// </summary>
        [XmlIgnore]
        public ButtonState WheelUpPrevious { get; private set; }

        public ButtonState WheelDownCurrent
        {
            get { return WheelMove < 0 ? ButtonState.Pressed : ButtonState.Released; }
        }
        [XmlIgnore]
        public ButtonState WheelDownPrevious { get; private set; }

        /// <summary>
        /// A button whose underlying value is n sets bit 1 &lt;&lt; n, so the flag layout follows
        /// the MouseButtons values; the other three flag properties build their masks the same way.
        /// </summary>
        public MouseButtonFlags ButtonsPressed
        {
            get
            {
                MouseButtonFlags flags = MouseButtonFlags.None;
                foreach (MouseButtons button in Enum<MouseButtons>.GetValues())
                {
                    if (IsPressed(button)) flags |= (MouseButtonFlags)(1 << (int)button);
                }
                return flags;
            }
        }
        public MouseButtonFlags ButtonsDown
        {
            get
            {
                MouseButtonFlags flags = MouseButtonFlags.None;
                foreach (MouseButtons button in Enum<MouseButtons>.GetValues())
                {
                    if (IsDown(button)) flags |= (MouseButtonFlags)(1 << (int)button);
                }
                return flags;
            }
        }
        public MouseButtonFlags ButtonsReleased
        {
            get
            {
                MouseButtonFlags flags = MouseButtonFlags.None;
                foreach (MouseButtons button in Enum<MouseButtons>.GetValues())
                {
                    if (IsReleased(button)) flags |= (MouseButtonFlags)(1 << (int)button);
                }
                return flags;
            }
        }
        public MouseButtonFlags ButtonsUp
        {
            get
            {
                MouseButtonFlags flags = MouseButtonFlags.None;
                foreach (MouseButtons button in Enum<MouseButtons>.GetValues())
                {
                    if (IsUp(button)) flags |= (MouseButtonFlags)(1 << (int)button);
                }
                return flags;
            }
        }

        /// <summary>
        /// Tests shared by the four query methods; pressed and released also need the previous
        /// state, while up and down ignore it.
        /// </summary>
        private ButtonStateQuery isUp = (current, previous) => current == ButtonState.Released;
        private ButtonStateQuery isDown = (current, previous) => current == ButtonState.Pressed;
        private ButtonStateQuery isReleased = (current, previous) => current == ButtonState.Released && previous == ButtonState.Pressed;
        private ButtonStateQuery isPressed = (current, previous) => current == ButtonState.Pressed && previous == ButtonState.Released;

        /// <summary>
        /// One slot per MouseButtons value, indexed by button id; Simulate marks held buttons here
        /// and resets every slot to Released afterwards.
        /// </summary>
        private readonly ButtonState[] simulateBuffer = new ButtonState[Enum<MouseButtons>.Count];

        #endregion

        #region Methods for updating state

        public override void Update()
        {
            Update(Mouse.GetState());
        }

        /// <summary>
        /// Two empty updates make both Current and Previous empty, so no pressed or released edge
        /// carries into the next frame.
        /// </summary>
        public override void Clear()
        {
            Update(new MouseState());
            Update(new MouseState());
        }

        public override void Simulate(InputDeviceEvent inputDeviceEvent)
        {
            var deviceEvents = inputDeviceEvent.DefaultDeviceEvents;

            Point position; int scrollWheel;
            // Position and wheel start from the current state, so only the values named by state
            // events change.
            SimulateMouseState(deviceEvents.StateEvents, out position, out scrollWheel);

            foreach (InputButtonEvent buttonEvent in deviceEvents.ButtonEvents)
                simulateBuffer[(int)buttonEvent.ButtonId] = ButtonState.Pressed;

            // Wheel buttons are not passed to MouseState; instead a held WheelUp adds 1 and a held
            // WheelDown subtracts 1 from the wheel value, which WheelUpCurrent or WheelDownCurrent
            // then read as a press. Holding both cancels out.
            SimulateScrollState(ref scrollWheel, MouseButtons.WheelUp, 1);
            SimulateScrollState(ref scrollWheel, MouseButtons.WheelDown, -1);
            // Slots 0 to 4 fill MouseState's left, middle, right, X1 and X2 arguments in that
            // order.
            Update(new MouseState(position.X, position.Y, scrollWheel, simulateBuffer[0],
                simulateBuffer[1], simulateBuffer[2], simulateBuffer[3], simulateBuffer[4]));
            simulateBuffer.SetAllValues(ButtonState.Released);
        }

        private void SimulateMouseState(List<InputStateEvent> stateEvents, out Point position, out int scrollWheel)
        {
            position = PositionCurrent;
            scrollWheel = WheelCurrent;
            foreach (InputStateEvent stateEvent in stateEvents)
            {
                switch ((MouseDeviceState)stateEvent.StateId)
                {
                    case MouseDeviceState.X: position.X = stateEvent.Value; break;
                    case MouseDeviceState.Y: position.Y = stateEvent.Value; break;
                    case MouseDeviceState.ScrollWheel: scrollWheel = stateEvent.Value; break;
                    default: throw new ArgumentOutOfRangeException("StateId", stateEvent.StateId, "Invalid MouseDevice.State enum value");
                }
            }

            var game = Game.Instance;
            // While capture is on, or was on at the last Update, the simulated position is
            // rewritten as an offset from the viewport center, and Update's capture step turns it
            // back into relative motion. Example: current (100,100), event X 110 and center
            // (400,300) give (410,300); HandleMouseCaptured takes the distance (10,0) and adds it
            // to previous (100,100), giving (110,100).
            if ((CaptureMouse || captureMousePrevious) && (game.IsActive || CaptureWhenInActive))
            {
                position = position.Sub(PositionCurrent);
                position = position.Add(game.Viewport.Bounds.Center);
            }
        }

        private void SimulateScrollState(ref int scrollWheel, MouseButtons wheelButton, int sign)
        {
            if (simulateBuffer[(int)wheelButton] == ButtonState.Pressed)
                scrollWheel += sign;
        }

        public void Update(MouseState current)
        {
            // The wheel states must be saved before Current is replaced, because they are computed
            // from Current and Previous.
            WheelUpPrevious = WheelUpCurrent;
            WheelDownPrevious = WheelDownCurrent;
            Previous = Current;
            Current = current;

            UpdateMouseCapturedState();

            // Wheel buttons are part of the scan, so a frame with wheel movement reports a button
            // down.
            IsAnyButtonDown = false;
            ReadOnlyCollection<MouseButtons> values = Enum<MouseButtons>.GetValues();
            for (int i = 0; i < values.Count; i++)
            {
                if (IsAnyButtonDown = IsDown(values[i])) break;
            }

            UpdateViewportPositions();
        }

        private void UpdateMouseCapturedState()
        {
            Point center;
            // While capturing, Current is rebuilt and the OS cursor is warped back to center, so
            // the next frame's position is measured from the center again.
            if (CaptureMouse)
            {
                if (ShouldCaptureMouse(out center))
                {
                    HandleMouseCaptured(center);
                    Mouse.SetPosition(center.X, center.Y);
                }
            }
            else if (captureMousePrevious)
            {
                if (ShouldCaptureMouse(out center))
                {
                    HandleMouseCaptured(center);
                    Mouse.SetPosition(PositionCurrent.X, PositionCurrent.Y);
                }
            }
            // Updated last so that HandleMouseCaptured above still sees whether the previous frame
            // was captured.
            captureMousePrevious = CaptureMouse;
        }

        /// <summary>
        /// Capture applies only while the game is active, unless CaptureWhenInActive is set; center
        /// stays Point.Zero when capture does not apply.
        /// </summary>
        private bool ShouldCaptureMouse(out Point center)
        {
            center = Point.Zero;
            var game = Game.Instance;
            if (game.IsActive || CaptureWhenInActive)
            {
                center = game.Viewport.Bounds.Center;
                return true;
            }
            return false;
        }

        private void HandleMouseCaptured(Point center)
        {
            Point newPos;
            // After a captured frame the cursor sat at the center, so its offset from the center
            // is the movement to add to the previous position. On the first captured frame the
            // cursor has not yet been warped, so the raw position is kept.
            if (captureMousePrevious)
            {
                Point distance = PositionCurrent.Sub(center);
                newPos = PositionPrevious.Add(distance);
            }
            else
                newPos = PositionCurrent;

            if (CaptureClampBounds != null)
            {
                var bounds = CaptureClampBounds.Value;
                newPos.X = newPos.X.Clamp(bounds.Left, bounds.Right);
                newPos.Y = newPos.Y.Clamp(bounds.Top, bounds.Bottom);
            }
            Current = CopyCurrentWithPosition(newPos.X, newPos.Y);
        }

        public void SetPosition(Point position)
        {
            SetPosition(position.X, position.Y);
        }

        /// <summary>
        /// Updates the stored Current as well as the OS cursor, so the next Update takes this as
        /// Previous and PositionMove shows no jump; CopyCurrentWithPosition keeps the wheel and
        /// buttons.
        /// </summary>
        public void SetPosition(int x, int y)
        {
            Current = CopyCurrentWithPosition(x, y);
            Mouse.SetPosition(x, y);
        }

        private MouseState CopyCurrentWithPosition(int x, int y)
        {
            return new MouseState(x, y, Current.ScrollWheelValue, Current.LeftButton, Current.MiddleButton,
                                  Current.RightButton, Current.XButton1, Current.XButton2);
        }

        /// <summary>
        /// Sets the "viewport positions" of the <see cref="PositionCurrent"/> and <see cref="PositionPrevious" />.
        /// The "viewport positions" describe the positions <see cref="PositionCurrent"/> and <see cref="PositionPrevious"/>
        /// would be with the game resized from its <see cref="ClientBounds"/> to its <see cref="ViewportResolution"/>.
        /// </summary>
        private void UpdateViewportPositions()
        {
            ViewportPositionPrevious = ViewportPositionCurrent;

            // Fit the mouse positions from the client bounds into the viewport bounds
            Game game = Game.Instance;
            Size clientSize = game.ClientBounds.CalculateSizeClamped();
            Size viewportResolution = game.ViewportResolution;
            // Example: client 800x600, viewport 1600x1200 and cursor (400,300) give norms of 0.5
            // and a viewport position of (800,600); the int cast truncates fractions. Equal sizes
            // copy the position unchanged.
            if (clientSize != viewportResolution)
            {
                float xNorm = (float)PositionCurrent.X / clientSize.Width;
                float yNorm = (float)PositionCurrent.Y / clientSize.Height;
                ViewportPositionCurrent = new Point((int)(viewportResolution.Width * xNorm), (int)(viewportResolution.Height * yNorm));
            }
            else
                ViewportPositionCurrent = PositionCurrent;
        }

        #endregion

        #region Query Methods

        public override bool IsUp(MouseButtons button, PlayerIndex? playerIndex = null)
        {
            return QueryButtonState(button, isUp);
        }

        public override bool IsDown(MouseButtons button, PlayerIndex? playerIndex = null)
        {
            return QueryButtonState(button, isDown);
        }

        public override bool IsReleased(MouseButtons button, PlayerIndex? playerIndex = null)
        {
            return QueryButtonState(button, isReleased);
        }

        public override bool IsPressed(MouseButtons button, PlayerIndex? playerIndex = null)
        {
            return QueryButtonState(button, isPressed);
        }

        private delegate bool ButtonStateQuery(ButtonState current, ButtonState previous);
        /// <summary>
        /// Wheel buttons are answered from the stored wheel states and the others from the matching
        /// MouseState fields; any other value throws. The four query methods ignore playerIndex.
        /// </summary>
        private bool QueryButtonState(MouseButtons button, ButtonStateQuery query)
        {
            switch (button)
            {
                case MouseButtons.Left: return query(this.Current.LeftButton, this.Previous.LeftButton);
                case MouseButtons.Middle: return query(this.Current.MiddleButton, this.Previous.MiddleButton);
                case MouseButtons.Right: return query(this.Current.RightButton, this.Previous.RightButton);
                case MouseButtons.X1: return query(this.Current.XButton1, this.Previous.XButton1);
                case MouseButtons.X2: return query(this.Current.XButton2, this.Previous.XButton2);
                case MouseButtons.WheelUp: return query(this.WheelUpCurrent, this.WheelUpPrevious);
                case MouseButtons.WheelDown: return query(this.WheelDownCurrent, this.WheelDownPrevious);
                default: throw new ArgumentOutOfRangeException("button", button, "Invalid Mouse.Button enum value");
            }
        }

        #endregion

        #region Other

        public override Devices DeviceType
        {
            get { return Devices.Mouse; }
        }

        /// <summary>
        /// Capture setting as seen by the last Update; it lets the capture logic run one more frame
        /// after CaptureMouse is cleared.
        /// </summary>
        private bool captureMousePrevious;
        #endregion
    }
}
