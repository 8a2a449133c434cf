namespace SolvaRel
{
    public static class WindowModeExtensions
    {
        public static bool IsFullscreenMode(this WindowMode windowMode)
        {
            return windowMode == WindowMode.Fullscreen || windowMode == WindowMode.Borderless;
        }

        /// <summary>
        /// A fullscreen mode turns windowed; windowed turns fullscreen, or borderless when preferred.
        /// </summary>
        public static WindowMode ToggleFullscreen(this WindowMode windowMode, bool preferBorderless = false)
        {
            if (windowMode.IsFullscreenMode()) return WindowMode.Windowed;
            return preferBorderless ? WindowMode.Borderless : WindowMode.Fullscreen;
        }

        /// <summary>
        /// Switches the game window to the mode and applies the pending graphics changes. Borderless
        /// is fullscreen without a display mode switch.
        /// </summary>
        public static void Apply(this WindowMode windowMode, Game game)
        {
            var graphics = game.GraphicsDeviceManager;
            graphics.HardwareModeSwitch = windowMode == WindowMode.Fullscreen;
            graphics.IsFullScreen = windowMode.IsFullscreenMode();
            graphics.ApplyChanges();
        }
    }
}
