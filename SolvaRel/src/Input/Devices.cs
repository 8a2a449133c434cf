/*
 * Serializable enum naming three input device kinds: keyboard, mouse and gamepad.
 */
using System;

namespace SolvaRel.Input
{
    [Serializable]
    public enum Devices
    {
        Keyboard,
        Mouse,
        GamePad
    }
}
