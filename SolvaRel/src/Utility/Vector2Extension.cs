/*
 * Extension methods that build, flip, clamp and convert XNA Vector2 values. Angle helpers turn a
 * float into a unit vector, with degrees going through the radian form. Conversions to Point and
 * Size either truncate each component by cast or apply a caller's float-to-int function. The
 * clamped Size variants then send both integers through one private helper that floors them at
 * zero.
 */
using Microsoft.Xna.Framework;

using System;

namespace SolvaRel.Utility
{

    public static class Vector2Extension
    {

        /// <summary>
        /// Returns the unit vector at that angle, measured from +X. For example, 0 gives (1, 0).
        /// </summary>
        public static Vector2 UnitFromRadian(this float radian)
        {
            return new Vector2((float)Math.Cos(radian), (float)Math.Sin(radian));
        }

        public static Vector2 UnitFromDegrees(this float degrees)
        {
            // 90 degrees becomes pi/2, giving about (0, 1); float rounding leaves X close to zero
            // rather than exactly zero.
            return UnitFromRadian(MathHelper.ToRadians(degrees));
        }

        public static Vector2 Negate(this Vector2 vector2)
        {
            return Vector2.Negate(vector2);
        }

        public static Vector2 NegateX(this Vector2 vector2)
        {
            return new Vector2(-vector2.X, vector2.Y);
        }

        public static Vector2 NegateY(this Vector2 vector2)
        {
            return new Vector2(vector2.X, -vector2.Y);
        }

        public static Vector2 Clamp(this Vector2 vector2, Vector2 min, Vector2 max)
        {
            // Each axis is clamped separately, so (5, -3) with min (0, 0) and max (4, 4) gives (4,
            // 0).
            return new Vector2(vector2.X.Clamp(min.X, max.X), vector2.Y.Clamp(min.Y, max.Y));
        }

        public static Vector2 Clamp(this Vector2 vector2, float min, float max)
        {
            return new Vector2(vector2.X.Clamp(min, max), vector2.Y.Clamp(min, max));
        }

        /// <summary>
        /// The cast truncates toward zero, so -1.7 becomes -1. Use the overload that takes a
        /// conversion for other rounding.
        /// </summary>
        public static Point ToPoint(this Vector2 vector2)
        {
            return new Point((int)vector2.X, (int)vector2.Y);
        }

        public static Point ToPoint(this Vector2 vector2, Func<float, int> conversion)
        {
            // The conversion runs once per component, X first. A rounding function here turns -1.7
            // into -2, where the plain cast gives -1.
            return new Point(conversion(vector2.X), conversion(vector2.Y));
        }

        public static Size ToSize(this Vector2 vector2)
        {
            // Negative components pass through unchanged; use ToSizeClamped to keep width and
            // height at zero or above.
            return new Size((int)vector2.X, (int)vector2.Y);
        }

        public static Size ToSize(this Vector2 vector2, Func<float, int> conversion)
        {
            return new Size(conversion(vector2.X), conversion(vector2.Y));
        }

        /// <summary>
        /// Negative components become 0, so a scaled or flipped vector never produces a negative
        /// size.
        /// </summary>
        public static Size ToSizeClamped(this Vector2 vector2)
        {
            return ToSizeClamped((int)vector2.X, (int)vector2.Y);
        }

        public static Size ToSizeClamped(this Vector2 vector2, Func<float, int> conversion)
        {
            return ToSizeClamped(conversion(vector2.X), conversion(vector2.Y));
        }

        private static Size ToSizeClamped(int width, int height)
        {
            // The upper bound is int.MaxValue, so only the zero floor has any effect: (-3, 7)
            // becomes width 0, height 7.
            return new Size(width.Clamp(0, int.MaxValue), height.Clamp(0, int.MaxValue));
        }

    }
}
