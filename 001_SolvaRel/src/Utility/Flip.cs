using System;

namespace SolvaRel.Utility
{
    /// <summary>
    /// Both sets both bits, so either flag can be tested alone.
    /// </summary>
    [Flags]
    public enum Flip : byte
    {
        None        = 0,
        Horizontal  = 1,
        Vertical    = 1 << 1,
        Both        = Horizontal | Vertical
    }
}
