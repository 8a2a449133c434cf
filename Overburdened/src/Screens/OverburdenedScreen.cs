using System;
using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Localization;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Overburdened.Components;
using Game = SolvaRel.Game;

namespace Overburdened.Screens
{
    /// <summary>
    /// A base screen that is used for all screens in the game.
    /// </summary>
    public class OverburdenedScreen : Screen
    {
        /// <summary>
        /// Is the player input disabled while this screen is visible.
        /// </summary>
        public bool TogglePlayerInput { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OverburdenedScreen"/> class.
        /// </summary>
        public OverburdenedScreen()
            : base(true, true, false, false, true)
        {
        }

        /// <summary>
        /// Handles screen enter.
        /// </summary>
        protected override void OnEnter()
        {
            // The base enter logic runs before player input is disabled, so the counter is raised
            // only once the screen is set up.
            base.OnEnter();

            // Optionally disable player input.
            if (TogglePlayerInput)
            {
                // Disabling raises a counter on each player controller; every screen that raises
                // it must lower it once in OnExit or the player stays locked.
                DisablePlayerInput();
            }
        }

        /// <summary>
        /// Handles common input for all screens.
        /// </summary>
        /// <param name="gameTime">The time passed since the last call to the method.</param>
        /// <returns><c>true</c>, if the message was handled; otherwise, <c>false</c>.</returns>
        protected override bool HandleInput(GameTime gameTime)
        {
            // Check for exit game.
            if (Game.Instance.InputSystem.KeyboardDevice.IsDown(Keys.F10))
            {
                // F10 quits at once from any screen and takes precedence over every other input
                // handled here or in the base class.
                return ExitGame();
            }
            
            // Check for the pressing of either [LeftAlt]+[Enter] or [RightAlt]+[Enter].
            else if (LeftAltEnter.Value.IsPressed() || RightAltEnter.Value.IsPressed())
            {
                // The state toggles between windowed and fullscreen.
                var windowMode = Settings.Instance.Value.WindowMode.ToggleFullscreen();

                // The change is applied on the game immediately.
                OverburdenedGame.ChangeScreenSetup(windowMode);

                // Store the new value in settings.
                Settings.Save();

                // Message is handled.
                return true;
            }

            // Only input not consumed by the F10 or Alt+Enter checks reaches the base handler.
            return base.HandleInput(gameTime);
        }

        /// <summary>
        /// Handles screen exit.
        /// </summary>
        protected override void OnExit()
        {
            // Optionally enable player input.
            if (TogglePlayerInput)
            {
                // This mirrors the increment in OnEnter; since both depend on the same flag,
                // changing TogglePlayerInput while the screen is shown would unbalance the
                // counter.
                EnablePlayerInput();
            }

            // Widgets are cleared only after the base exit logic, so the base class can still
            // reach them while exiting.
            base.OnExit();

            // Clear screen widgets.
            RootWidget = null;
            // Dropping the widget tree means a screen entered again must rebuild its widgets in
            // OnEnter.
            RootDrawable = RootUpdateable = null;
        }

        /// <summary>
        /// Loads a localized string based on a certain subpath.
        /// </summary>
        /// <param name="assets">The asset provider to use.</param>
        /// <param name="stringTableName">The asset name of the string table <see cref="StringTable"/>  with localized contents.</param>
        /// <param name="key">The key of the string to load.</param>
        /// <returns>The localized string.</returns>
        public static string LoadLocalizedString(AssetProvider assets, string stringTableName, string key)
        {
            // The settings are read once so both the culture code and the culture info come from
            // the same settings instance.
            Settings settings = Settings.Instance.Value;

            // Load localized version first.
            var localizedAsset = assets.LoadLocalizedFolder<StringTable>("Strings", stringTableName, settings.CultureInfoCode, settings.CultureInfo, "en");
            // A null result means the key is absent in the localized table, which triggers the
            // English fallback below.
            string result = localizedAsset.Value.GetString(key);

            // Fallback version: US english.
            if (result == null)
            {
                // The English table is loaded only when the key is missing from the localized one;
                // if English lacks the key too, null is returned.
                var englishAsset = assets.LoadLocalizedFolder<StringTable>("Strings", stringTableName, "en", Settings.DefaultCultureInfo, "");
                result = englishAsset.Value.GetString(key);
            }

            // Callers may receive null when the key exists in neither table.
            return result;
        }

        /// <summary>
        /// Creates a frame widget.
        /// </summary>
        /// <returns>The frame.</returns>
        public static CompositeWidget CreateFrameWidget()
        {
            // The frame always covers the full logical resolution, and its layout is refreshed
            // explicitly rather than automatically.
            return new CompositeWidget
            {
                AutoRefreshLayout = false,
                AbsoluteSize = OverburdenedGame.LogicalResolution
            };
        }

        /// <summary>
        /// Creates a text widget with all default values.
        /// </summary>
        /// <param name="text">The text to display.</param>
        /// <param name="select">The select handler.</param>
        /// <returns>The widget.</returns>
        public static TextWidget CreateTextWidgetDefault(StringProxy text, Func<bool> select = null, bool constraint = false)
        {
            // This passes the game-wide default style and font, with the same optional select
            // handler and width constraint.
            return CreateTextWidget(OverburdenedGame.DefaultWidgetStyle, OverburdenedGame.DefaultFont, text, select, constraint);
        }

        /// <summary>
        /// Creates a text widget.
        /// </summary>
        /// <param name="style">The style of the modal popup consisting of nine patch sprites.</param>
        /// <param name="font">The font.</param>
        /// <param name="text">The text to display.</param>
        /// <param name="select">The select handler.</param>
        /// <returns>The widget.</returns>
        public static TextWidget CreateTextWidget(WidgetStyle style, Asset<SpriteFont> font, StringProxy text, Func<bool> select = null, bool constraint = false)
        {
            // Text.
            SpriteTextComponent graphicText;
            if (constraint)
            {
                // Optionally constrain the width of the text widget to a maximal width.
                graphicText = new Components.ConstrainedSpriteTextComponent(font, 106, SolvaRel.Graphics.Instance.Empty);
                graphicText.Text = text;
            }
            else
            {
                // No width limit for the text widget.
                graphicText = new SpriteTextComponent(font, text);
            }

            // Layout is not refreshed automatically, so the caller must refresh the parent after
            // adding this widget.
            return new TextWidget(style, graphicText)
            {
                Select = select, 
                AutoRefreshLayout = false, 
                Alignment = Alignment.TopLeft
            };
        }

        /// <summary>
        /// Creates the input widget for back input.
        /// </summary>
        /// <param name="select">The function called when ESC is pressed.</param>
        /// <returns>The back base widget.</returns>
        public Widget CreateBackInputWidget(Func<bool> select = null)
        {
            // Without an explicit controls asset, the standard back controls are used.
            return CreateBackInputWidget(select, AssetPaths.Controls.ControlsBackXml);
        }

        /// <summary>
        /// Creates the input widget for back input.
        /// </summary>
        /// <param name="select">The function called when ESC is pressed.</param>
        /// <param name="controlAssetName">The name of the controls asset.</param>
        /// <returns>The back base widget.</returns>
        public Widget CreateBackInputWidget(Func<bool> select, string controlAssetName)
        {
            // A null select handler falls back to Back, which pops the current state.
            return new Widget
            {
                HotKeys = Assets.Load<ControlTrigger>(controlAssetName),
                Select = select ?? Back
            };
        }

        /// <summary>
        /// Pops the current state and thereby returns to the previous game menu state.
        /// </summary>
        /// <returns><c>true</c>, to signal the change of the widget state.</returns>
        protected bool Back()
        {
            // This returns to whichever screen lies below on the state stack.
            ScreenManager.PopState();
            return true;
        }

        /// <summary>
        /// Exits the game.
        /// </summary>
        /// <returns><c>true</c>, to signal the change of the widget state.</returns>
        protected bool ExitGame()
        {
            Game.Instance.Exit();
            return true;
        }

        /// <summary>
        /// Disables player input on all player entities.
        /// </summary>
        public void DisablePlayerInput()
        {
            // The same enable and disable logic is applied to both the inn screen and the dungeon
            // screen.
            ApplyToPlayerEntities(DisablePlayerInput);
        }

        /// <summary>
        /// Disables player input on a certain player entity.
        /// </summary>
        /// <param name="player">The player component.</param>
        protected void DisablePlayerInput(PlayerComponent player)
        {
            // A counter is used instead of a boolean, so stacked menus can each disable input and
            // the controls stay off until all of them re-enable it.
            player.Controller.IsActiveCounter += 1;
        }

        /// <summary>
        /// Enables player input on all player entities.
        /// </summary>
        public void EnablePlayerInput()
        {
            ApplyToPlayerEntities(EnablePlayerInput);
        }

        /// <summary>
        /// Enables player input on a certain player entity.
        /// </summary>
        /// <param name="player">The player component.</param>
        protected void EnablePlayerInput(PlayerComponent player)
        {
            // This must be paired with exactly one earlier increment, or the counter drifts.
            player.Controller.IsActiveCounter -= 1;
        }

        /// <summary>
        /// Applies an action to all player entities.
        /// </summary>
        /// <param name="action">The action to perform.</param>
        public void ApplyToPlayerEntities(Action<PlayerComponent> action)
        {
            // A state that is missing or is not a GamePlayScreen yields null and is skipped inside
            // ApplyToPlayerEntity.
            ApplyToPlayerEntity(ScreenManager.GetStateValue(ScreenNames.InnPlay) as GamePlayScreen, action);
            ApplyToPlayerEntity(ScreenManager.GetStateValue(ScreenNames.DungeonPlay) as GamePlayScreen, action);
        }

        /// <summary>
        /// Applies an action to a certain player entity.
        /// </summary>
        /// <param name="gamePlayScreen">The <see cref="GamePlayScreen"/> instance.</param>
        /// <param name="action">The action to perform.</param>
        private void ApplyToPlayerEntity(GamePlayScreen gamePlayScreen, Action<PlayerComponent> action)
        {
            // Screens without a player, for example before one has been created, are skipped
            // silently.
            if (gamePlayScreen != null && gamePlayScreen.Player != null)
            {
                action(gamePlayScreen.Player);
            }
        }

        /// <summary>
        /// Creates a <see cref="ControlAccelerator"/> lazily.
        /// </summary>
        /// <param name="controls">The controls to record.</param>
        /// <returns>The lazy accelerator.</returns>
        protected static Lazy<ControlAccelerator> CreateAccelerator(params Control[] controls)
        {
            // The accelerator is built on first access instead of during static initialization.
            return new Lazy<ControlAccelerator>(() => new ControlAccelerator(controls));
        }

        /// <summary>
        /// Gets the default font.
        /// </summary>
        /// <value>The default font.</value>
        public static Asset<SpriteFont> DefaultFont
        {
            get { return OverburdenedGame.DefaultFont; }
        }

        /// <summary>
        /// Gets the title font.
        /// </summary>
        /// <value>The title font.</value>
        public static Asset<SpriteFont> TitleFont
        {
            get { return OverburdenedGame.TitleFont; }
        }

        /// <summary>
        /// [LeftAlt]+[Enter] pressed.
        /// </summary>
        private static readonly Lazy<ControlAccelerator> LeftAltEnter = CreateAccelerator(Keys.LeftAlt, Keys.Enter);

        /// <summary>
        /// [RightAlt]+[Enter] pressed.
        /// </summary>
        private static readonly Lazy<ControlAccelerator> RightAltEnter = CreateAccelerator(Keys.RightAlt, Keys.Enter);

    }
}
