using Microsoft.Xna.Framework.Input;

namespace SolvaRel.Input
{
    /// <summary>
    /// Turns key presses into typed text after the US keyboard layout, with shift and caps lock
    /// read from the game's keyboard device.
    /// </summary>
    public static class KeyboardTextInput
    {
        /// <summary>
        /// Returns the character the key types, or an empty string for keys that type none.
        /// </summary>
        public static string KeyCodeToUnicode(Keys key)
        {
            var keyboard = Game.Instance.InputSystem.KeyboardDevice;
            bool shift = keyboard.IsDown(Keys.LeftShift) || keyboard.IsDown(Keys.RightShift);

            if (key >= Keys.A && key <= Keys.Z)
            {
                // Caps lock inverts shift for letters only.
                char letter = (char)('a' + (key - Keys.A));
                return (shift != keyboard.Current.CapsLock ? char.ToUpperInvariant(letter) : letter).ToString();
            }
            if (key >= Keys.D0 && key <= Keys.D9)
                return (shift ? ")!@#$%^&*(" : "0123456789")[key - Keys.D0].ToString();
            if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
                return ((char)('0' + (key - Keys.NumPad0))).ToString();

            switch (key)
            {
                case Keys.Space: return " ";
                case Keys.OemMinus: return shift ? "_" : "-";
                case Keys.OemPlus: return shift ? "+" : "=";
                case Keys.OemComma: return shift ? "<" : ",";
                case Keys.OemPeriod: return shift ? ">" : ".";
                case Keys.OemQuestion: return shift ? "?" : "/";
                case Keys.OemSemicolon: return shift ? ":" : ";";
                case Keys.OemQuotes: return shift ? "\"" : "'";
                case Keys.OemOpenBrackets: return shift ? "{" : "[";
                case Keys.OemCloseBrackets: return shift ? "}" : "]";
                case Keys.OemPipe: return shift ? "|" : "\\";
                case Keys.OemTilde: return shift ? "~" : "`";
                case Keys.Multiply: return "*";
                case Keys.Add: return "+";
                case Keys.Subtract: return "-";
                case Keys.Decimal: return ".";
                case Keys.Divide: return "/";
                default: return "";
            }
        }
    }
}
