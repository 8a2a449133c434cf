/*
 * Defines mouse buttons twice: MouseButtonFlags as combinable bits, with All holding every bit,
 * and MouseButtons as sequential indices. Each flag equals 1 shifted by the index of the same
 * name, so Right, index 2, becomes 4.
 */
using System;

namespace SolvaRel.Input
{
    [Flags]
    public enum MouseButtonFlags
    {
        None        = 0,
        Left        = 1,
        Middle      = 1 << 1,
        Right       = 1 << 2,
        X1          = 1 << 3,
        X2          = 1 << 4,
        WheelUp     = 1 << 5,
        WheelDown   = 1 << 6,
        All         = Left | Middle | Right | X1 | X2 | WheelUp | WheelDown
    }

    public enum MouseButtons
    {
        Left,
        Middle,
        Right,
        X1,
        X2,
        WheelUp,
        WheelDown
    }
}
