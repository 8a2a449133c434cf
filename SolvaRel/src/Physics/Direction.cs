/*
 * Byte-sized flags for four directions, with Horizontal, Vertical and All as unions, four diagonal
 * pairs, and aliases that reverse the name order for the same value, such as UpLeft equal to
 * LeftUp, 5.
 */
using System;

namespace SolvaRel.Physics
{
    [Flags]
    public enum Direction : byte
    {
        None = 0,

        Left = 1,
        Right = 1 << 1,
        Up = 1 << 2,
        Down = 1 << 3,

        Horizontal = Left | Right,
        Vertical = Up | Down,

        All = Horizontal | Vertical,

        // Diagonal Movement
        LeftUp = Left | Up,
        UpRight = Up | Right,
        RightDown = Right | Down,
        DownLeft = Down | Left,

        // Alias
        UpLeft = LeftUp,
        RightUp = UpRight,
        DownRight = RightDown,
        LeftDown = DownLeft
    }
}
