/*
 * Shows the bindings for one input action and lets the player record a custom keyboard key or
 * gamepad button for it. ReinitializeLayout rebuilds the vertical list into one of three layouts:
 * default bindings per device, the current custom binding, or a prompt while input is awaited.
 * AwaitControl switches to the prompt. HandleInput then polls the devices each frame and rejects
 * controls that are reserved or already bound to another action. It stores an accepted control in
 * the custom scheme and hands focus back to ActionWidget. The text widgets are created once in the
 * constructor and reused across rebuilds.
 */
namespace Overburdened.Widgets
{
    using System;
    using System.Collections.Generic;
    using SolvaRel;
    using SolvaRel.Assets;
    using SolvaRel.Graphics;
    using SolvaRel.Input;
    using SolvaRel.Utility;
    using SolvaRel.Widgets;
    using SolvaRel.Widgets.Common;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;
    using Overburdened.Input;
    using Overburdened.Screens;

    public class ControlOptionWidget : ListWidget
    {
        public const string DefaultName = "ControlOptionWidget";
        private const int PaddingDeviceTop = 10;
        private const int PaddingButtonsTop = 4;

        /// <summary>
        /// Key into every control scheme's Controls map.
        /// </summary>
        public readonly string Action;
        /// <summary>
        /// Receives focus again when awaiting ends, whether it succeeds or is cancelled.
        /// </summary>
        public readonly Widget ActionWidget;

        /// <summary>
        /// Raised after a new custom control is stored and ControlWidget is updated, before the
        /// layout switches back.
        /// </summary>
        public event Action CustomControlSelected;

        public ControlOptionWidget(AssetProvider assets, string action, Widget actionWidget)
            : base(OverburdenedGame.DefaultWidgetStyle)
        {
            Name = DefaultName;

            AutoRefreshLayout = false;
            Alignment = Alignment.Center;
            MeasureTypes = MeasureTypes.WrapContent;
            Orientation = ListWidgetOrientation.Vertical;

            Action = action;
            ActionWidget = actionWidget;

            var settings = Settings.Instance.Value;

            // Localized button names; ControlToLocalizedString falls back to the raw enum name
            // when a key has no entry.
            ButtonStrings = FallbackStringTable.Load(assets, "Buttons.resx");

            DefaultControlsWidget = CreateCenteredTooltipTextWidget("DefaultControlsTooltip");

            CustomControlWidget = CreateCenteredTooltipTextWidget("CustomControlTooltip");

            KeyboardWidget = CreateCenteredTooltipTextWidget("KeyboardTooltip");
            KeyboardWidget.Padding = Padding.ForTop(PaddingDeviceTop);

            KeysWidget = CreateCenteredControlsWidget(CollectLocalizedControlStrings(Devices.Keyboard));
            KeysWidget.Padding = Padding.ForTop(PaddingButtonsTop);

            GamepadWidget = CreateCenteredTooltipTextWidget("GamepadTooltip");
            GamepadWidget.Padding = Padding.ForTop(PaddingDeviceTop);

            // The Inventory action keeps its gamepad buttons on one line, while other actions put
            // each button on its own line.
            var separator = (action == "Inventory") ? ", " : ",\n";
            ButtonsWidget = CreateCenteredControlsWidget(CollectLocalizedControlStrings(Devices.GamePad, separator));
            ButtonsWidget.Padding = Padding.ForTop(PaddingButtonsTop);

            // Empty text when the action has no custom binding.
            ControlWidget = CreateCenteredControlsWidget(CollectLocalizedCustomControlString());
            ControlWidget.Padding = Padding.ForTop(PaddingButtonsTop);

            AwaitingDeviceWidget = CreateCenteredTooltipTextWidget("AwaitingDeviceTooltip");
            AwaitingDeviceWidget.Padding = Padding.ForTop(PaddingDeviceTop);

            AwaitingControlWidget = CreateCenteredTooltipTextWidget("AwaitingControlTooltip");
            AwaitingControlWidget.Padding = Padding.ForTop(PaddingButtonsTop);

            // IsAwaitingControl is still false here, so the first layout is the custom or the
            // default one.
            ReinitializeLayout();
        }

        static TextWidget CreateCenteredTooltipTextWidget(string key)
        {
            var widget = MenuScreen.CreateMenuTextWidget(OverburdenedGame.DefaultFont, key, null, true);
            widget.Alignment = Alignment.TopCenter;
            return widget;
        }

        static TextWidget CreateCenteredControlsWidget(string text)
        {
            var widget = OverburdenedScreen.CreateTextWidgetDefault(text, null, true);
            widget.Alignment = Alignment.TopCenter;
            widget.GraphicSprite.Instance = OverburdenedGame.MenuFontInstance;
            return widget;
        }

        /// <summary>
        /// Keeps this action's binding from each default scheme whose binding belongs to the given
        /// device. Two matching schemes give two names joined by the separator, and no match gives
        /// an empty string.
        /// </summary>
        string CollectLocalizedControlStrings(Devices device, string separator = ", ")
        {
            var list = new List<string>();
            foreach (var controlScheme in InputControllerComponent.ControlsDefault.Value)
            {
                Control control;
                if (controlScheme.Controls.TryGetValue(this.Action, out control) && control.Device == device)
                {
                    list.Add(ControlToLocalizedString(control));
                }
            }
            return string.Join(separator, list);
        }

        string CollectLocalizedCustomControlString()
        {
            var text = "";

            Control control;
            if (InputControllerComponent.ControlsCustom.Value.Controls.TryGetValue(this.Action, out control))
            {
                text = ControlToLocalizedString(control);
            }

            return text;
        }

        string ControlToLocalizedString(Control control)
        {
            var enumName = ControlToEnumString(control);

            var name = ButtonStrings.GetString(enumName);
            // A null lookup means no localized name exists, so the enum name is shown as is.
            return name ?? enumName;
        }

        static string ControlToEnumString(Control control)
        {
            switch (control.Device)
            {
                case Devices.Keyboard: return Enum<Keys>.GetName((Keys)control);
                case Devices.GamePad: return Enum<Buttons>.GetName((Buttons)control);
                // Devices other than keyboard and gamepad give an empty name.
                default: return "";
            }
        }

        public void AwaitControl()
        {
            // Only switches to the prompt layout; the capture happens in HandleInput on later
            // frames while the widget is focused.
            IsAwaitingControl = true;
            ReinitializeLayout();
            RefreshLayout();
        }

        public override bool HandleInput(GameTime gameTime)
        {
            // Returns false unless the widget is focused and awaiting, which leaves the input to
            // other widgets.
            if (IsFocused && IsAwaitingControl)
            {
                // Back leaves the prompt without changing the binding and plays the failure
                // effect.
                if (OverburdenedGame.ControlsBack.Value.IsPressed())
                {
                    return CancelAwaitingControl(Effects.HandoverFailed);
                }

                bool disallowedControl;
                Control allowedControl;
                if (IsCustomAllowedControlPressed(out disallowedControl, out allowedControl))
                {
                    // The indexer adds the binding or replaces an existing one.
                    InputControllerComponent.ControlsCustom.Value.Controls[this.Action] = allowedControl;
                    ControlWidget.Text = CollectLocalizedCustomControlString();

                    OnCustomControlSelected();

                    // Success also goes through the cancel path, which restores focus, plays the
                    // given effect and returns to a layout that now shows the custom binding.
                    return CancelAwaitingControl(Effects.Select);
                }

                // Only rejected controls were pressed, so the failure effect plays, the input is
                // consumed and the widget keeps waiting.
                if (disallowedControl)
                {
                    Effects.HandoverFailed.Trigger();
                    return true;
                }
            }
            return false;
        }

        bool CancelAwaitingControl(ITriggerable handler)
        {
            this.ClearFocus();
            this.ActionWidget.RequestFocus();
            handler.Trigger();
            // The flag is cleared before ReinitializeLayout so that the rebuild picks the custom
            // or default layout instead of the prompt.
            IsAwaitingControl = false;
            ReinitializeLayout();
            RefreshLayout();
            return true;
        }

        void OnCustomControlSelected()
        {
            if (CustomControlSelected != null) CustomControlSelected();
        }

        bool IsCustomAllowedControlPressed(out bool disallowedControl, out Control allowedControl)
        {
            disallowedControl = false;
            // A placeholder value that goes with a false result; the caller reads allowedControl
            // only when the method returns true.
            allowedControl = (Keys)0;

            var inputSystem = SolvaRel.Game.Instance.InputSystem;
            var keyboard = inputSystem.KeyboardDevice;
            // The keyboard is checked before the gamepad, so a key wins when both devices are
            // pressed. Within a device, the first allowed value in enum order wins. A rejected key
            // seen earlier leaves disallowedControl true even when a later key is accepted.
            if (keyboard.IsAnyButtonDown)
            {
                foreach (var key in Enum<Keys>.GetValues())
                {
                    if (keyboard.IsPressed(key))
                    {
                        if (IsCustomControlAllowed(key))
                        {
                            allowedControl = key;
                            return true;
                        }

                        disallowedControl = true;
                    }
                }
            }

            var gamepad = inputSystem.GamePadDevice;
            if (gamepad.IsAnyButtonDown)
            {
                foreach (var button in Enum<Buttons>.GetValues())
                {
                    if (gamepad.IsPressed(button))
                    {
                        if (IsCustomControlAllowed(button))
                        {
                            allowedControl = button;
                            return true;
                        }

                        disallowedControl = true;
                    }
                }
            }
            return false;
        }

        bool IsCustomControlAllowed(Control control)
        {
            // Reserved controls are rejected before any action is checked.
            if (InputControllerComponent.ReservedControls.Value.Controls.Contains(control)) return false;

            var actions = ControllerComponent.Actions;
            // Every other action must not use this control, while this action's own current
            // binding may be chosen again.
            for (int i = 0; i < actions.Count; i++)
            {
                var action = actions[i];
                if (action != this.Action)
                {
                    if (!IsCustomControlAllowed(control, action)) return false;
                }
            }

            return true;
        }

        bool IsCustomControlAllowed(Control control, string action)
        {
            Control customControl;
            // A custom binding replaces an action's defaults, so the defaults are checked only
            // when no custom binding exists. For example, a key that is another action's default
            // becomes free once that action has a different custom binding.
            if (InputControllerComponent.ControlsCustom.Value.Controls.TryGetValue(action, out customControl))
            {
                return customControl != control;
            }

            foreach (var controlScheme in InputControllerComponent.ControlsDefault.Value)
            {
                Control defaultControl;
                if (controlScheme.Controls.TryGetValue(action, out defaultControl))
                {
                    if (defaultControl == control) return false;
                }
            }

            return true;
        }

        public void ReinitializeLayout()
        {
            // Clear only removes the shared widgets from the list; the layouts below add them back
            // rather than recreating them.
            Clear();

            if (IsAwaitingControl)
            {
                InitializeAwaitingControlLayout();
            }
            else
            {
                if (InputControllerComponent.HasCustomControlFor(this.Action))
                {
                    InitializeCustomControlLayout();
                }
                else
                {
                    InitializeDefaultLayout();
                }
            }

            RefreshLayout();
        }

        void InitializeAwaitingControlLayout()
        {
            Add(CustomControlWidget);
            Add(AwaitingDeviceWidget);
            Add(AwaitingControlWidget);
        }

        void InitializeCustomControlLayout()
        {
            Add(CustomControlWidget);
            // Reached only after HasCustomControlFor returned true, so the lookup expects an
            // existing entry.
            var control = InputControllerComponent.ControlsCustom.Value.Controls[this.Action];
            // A device label is added only for keyboard or gamepad; any other device shows the
            // binding without a label.
            switch (control.Device)
            {
                case Devices.Keyboard:
                    Add(KeyboardWidget);
                    break;
                case Devices.GamePad:
                    Add(GamepadWidget);
                    break;
            }
            Add(ControlWidget);
        }

        void InitializeDefaultLayout()
        {
            Add(DefaultControlsWidget);
            Add(KeyboardWidget);
            Add(KeysWidget);
            Add(GamepadWidget);
            Add(ButtonsWidget);
        }

        FallbackStringTable ButtonStrings { get; set; }
        TextWidget DefaultControlsWidget { get; set; }
        TextWidget KeyboardWidget { get; set; }
        TextWidget KeysWidget { get; set; }
        TextWidget GamepadWidget { get; set; }
        TextWidget ButtonsWidget { get; set; }
        TextWidget CustomControlWidget { get; set; }
        TextWidget ControlWidget { get; set; }
        TextWidget AwaitingDeviceWidget { get; set; }
        TextWidget AwaitingControlWidget { get; set; }
        bool IsAwaitingControl { get; set; }
    }
}
