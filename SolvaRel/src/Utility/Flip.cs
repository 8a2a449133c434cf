using System;
using Microsoft.Xna.Framework.Graphics;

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

    public static class FlipExtension
    {
        /// <summary>
        /// Returns whether every flag of flags is set.
        /// </summary>
        public static bool HasAll(this Flip flip, Flip flags)
        {
            return (flip & flags) == flags;
        }

        /// <summary>
        /// Horizontal and Vertical have the values of FlipHorizontally and FlipVertically, so the flags carry over as they are.
        /// </summary>
        public static SpriteEffects ToSpriteEffects(this Flip flip)
        {
            return (SpriteEffects)flip;
        }
    }
}
