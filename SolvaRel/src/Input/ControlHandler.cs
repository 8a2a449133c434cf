/*
 * Answers up, down, released and pressed queries for a Control by sending it to the keyboard,
 * mouse or gamepad that control.Device names, cast to that device's own button enum. Each kind of
 * query is a tuple of three delegates, one per device. ControlStateQuery picks the delegate by
 * device, and derived handlers pass in the tuple they need. A device left unset falls back on the
 * one the game's InputSystem holds, looked up again on every access rather than stored.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SolvaRel.Input
{
    /// <summary>
    ///   Answers state queries for <c>Control</c>s on the device each control belongs to.
    ///   Devices that are not set are taken from the game's <c>InputSystem</c>.
    /// </summary>
    [Serializable]
    public class ControlHandler
    {
        /// <summary>
        /// Item1 serves keyboards, Item2 mice and Item3 gamepads with the handler's player index.
        /// The tuples are static, so every handler shares one set of delegates.
        /// </summary>
        protected static readonly Tuple<Func<KeyboardDevice, Control, bool>,
            Func<MouseDevice, Control, bool>,
            Func<GamePadDevice, Control, PlayerIndex?, bool>>
            isUpHandler = Tuple.Create<Func<KeyboardDevice, Control, bool>,
                Func<MouseDevice, Control, bool>,
                Func<GamePadDevice, Control, PlayerIndex?, bool>>(
                (keyboard, control) => keyboard.IsUp((Keys)control),
                (mouse, control) => mouse.IsUp((MouseButtons)control),
                (gamepad, control, playerIndex) => gamepad.IsUp((Buttons)control, playerIndex)),
            isDownHandler = Tuple.Create<Func<KeyboardDevice, Control, bool>,
                Func<MouseDevice, Control, bool>,
                Func<GamePadDevice, Control, PlayerIndex?, bool>>(
                (keyboard, control) => keyboard.IsDown((Keys)control),
                (mouse, control) => mouse.IsDown((MouseButtons)control),
                (gamepad, control, playerIndex) => gamepad.IsDown((Buttons)control, playerIndex)),
            isReleasedHandler = Tuple.Create<Func<KeyboardDevice, Control, bool>,
                Func<MouseDevice, Control, bool>,
                Func<GamePadDevice, Control, PlayerIndex?, bool>>(
                (keyboard, control) => keyboard.IsReleased((Keys)control),
                (mouse, control) => mouse.IsReleased((MouseButtons)control),
                (gamepad, control, playerIndex) => gamepad.IsReleased((Buttons)control, playerIndex)),
            isPressedHandler = Tuple.Create<Func<KeyboardDevice, Control, bool>,
                Func<MouseDevice, Control, bool>,
                Func<GamePadDevice, Control, PlayerIndex?, bool>>(
                (keyboard, control) => keyboard.IsPressed((Keys)control),
                (mouse, control) => mouse.IsPressed((MouseButtons)control),
                (gamepad, control, playerIndex) => gamepad.IsPressed((Buttons)control, playerIndex));

        /// <summary>
        /// Left out of serialization, so a deserialized handler has null here and queries the
        /// InputSystem's keyboard instead.
        /// </summary>
        [NonSerialized]
        private KeyboardDevice keyboard;
        [NonSerialized]
        private MouseDevice mouse;
        [NonSerialized]
        private GamePadDevice gamePad;

        /// <summary>
        ///   Constructs a <c>ControlHandler</c> on the devices of the game's <c>InputSystem</c>.
        /// </summary>
        public ControlHandler()
        {
        }

        /// <summary>
        ///   Constructs a <c>ControlHandler</c> with the given devices.
        /// </summary>
        public ControlHandler(
            KeyboardDevice keyboard, MouseDevice mouse, GamePadDevice gamepad = null, PlayerIndex? playerIndex = null)
        {
            // The values go through the setters. A null argument, including the default gamepad,
            // leaves its field null, so that device falls back on the InputSystem's one rather
            // than being absent.
            Keyboard = keyboard;
            Mouse = mouse;
            GamePad = gamepad;
            PlayerIndex = playerIndex;
        }

        /// <summary>
        ///   Queries the control on its device; a control whose device is missing is never in the
        ///   queried state.
        /// </summary>
        protected bool ControlStateQuery(
            Control control, Tuple<Func<KeyboardDevice, Control, bool>,
                Func<MouseDevice, Control, bool>,
                Func<GamePadDevice, Control, PlayerIndex?, bool>> stateHandler)
        {
            switch (control.Device)
            {
                case Devices.Keyboard:
                    // Keyboard returns null only when both the field and the InputSystem's
                    // keyboard are null; in that case the control counts as not in any state, so
                    // IsUp is false too.
                    return Keyboard != null && stateHandler.Item1(Keyboard, control);
                case Devices.Mouse:
                    return Mouse != null && stateHandler.Item2(Mouse, control);
                case Devices.GamePad:
                    return GamePad != null && stateHandler.Item3(GamePad, control, PlayerIndex);
                default:
                    // An unknown device is treated as an error and throws, unlike a missing
                    // device, which quietly answers false.
                    throw new ArgumentOutOfRangeException("control", control.Device, "Invalid Devices enum value!");
            }
        }

        public KeyboardDevice Keyboard
        {
            // Evaluated on each get, so a handler whose field is null follows whatever keyboard
            // the InputSystem holds at query time. It needs Game.Instance to be set whenever the
            // field is null.
            get { return keyboard ?? Game.Instance.InputSystem.KeyboardDevice; }
            set { keyboard = value; }
        }

        public MouseDevice Mouse
        {
            get { return mouse ?? Game.Instance.InputSystem.MouseDevice; }
            set { mouse = value; }
        }

        public GamePadDevice GamePad
        {
            get { return gamePad ?? Game.Instance.InputSystem.GamePadDevice; }
            set { gamePad = value; }
        }

        /// <summary>
        ///   The player whose gamepad is queried; null queries every gamepad.
        /// </summary>
        public PlayerIndex? PlayerIndex { get; set; }
    }
}
