using System;
using Microsoft.Xna.Framework;
using SolvaRel.Utility;


namespace SolvaRel.Utility
{
    /// <summary>
    /// Provides math extensions.
    /// </summary>
    public static class MathExtension
    {

        #region Modulo

        /// <summary>
        /// Performs the modulo operation.
        /// </summary>
        public static int Modulo(this int dividend, int divisor)
        {
            // C# % keeps the sign of the dividend. Adding the divisor gives a result in [0,
            // divisor) for a positive divisor. For example, -7 and 3 give (-1+3)%3 = 2. A divisor
            // of zero throws.
            return ((dividend % divisor) + divisor) % divisor;
        }

        /// <summary>
        /// Performs the modulo operation.
        /// </summary>
        public static long Modulo(this long dividend, long divisor)
        {
            // This is the same as the int overload. The addition can overflow when the remainder
            // plus the divisor exceeds the long range.
            return ((dividend % divisor) + divisor) % divisor;
        }

        #endregion


        #region Range Extensions

        /// <summary>
        /// Returns if value is in range between from and to, both inclusive.
        /// </summary>
        public static bool InRangeInclusive<T>(this T value, T from, T to) where T : IComparable<T>
        {
            return value.CompareTo(from) >= 0 && value.CompareTo(to) <= 0;
        }

        /// <summary>
        /// Returns if value is in range between from and to, both exclusive.
        /// </summary>
        public static bool InRangeExclusive<T>(this T value, T from, T to) where T : IComparable<T>
        {
            return value.CompareTo(from) > 0 && value.CompareTo(to) < 0;
        }

        #endregion


        #region Clamp

        /// <summary>
        /// Clamps the specified value within a specific range.
        /// </summary>
        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
        {
            // The max check comes first, so with min greater than max, any value above max returns
            // max.
            return value.CompareTo(max) <= 0
                ? value.CompareTo(min) >= 0
                    ? value
                    : min
                : max;
        }

        #endregion


        #region Utility

        /// <summary>
        /// Provides a component-wise addition.
        /// </summary>
        public static Point Add(this Point a, Point b)
        {
            return new Point(a.X + b.X, a.Y + b.Y);
        }

        /// <summary>
        /// Provides a component-wise subtraction.
        /// </summary>
        public static Point Sub(this Point a, Point b)
        {
            return new Point(a.X - b.X, a.Y - b.Y);
        }

        /// <summary>
        /// Returns a converted point.
        /// </summary>
        public static Vector2 ToVector2(this Point point)
        {
            return new Vector2(point.X, point.Y);
        }

        /// <summary>
        /// Returns a normalized float within bounds [0.0f, PiMul2).
        /// </summary>
        public static float NormalizeRadian(this float radians)
        {
            // The loops run once for each full turn out of range, so very large values take many
            // passes. For example, -1 becomes 2π-1.
            while (radians < 0.0f)
            {
                radians += MathHelper.TwoPi;
            }

            while (radians >= MathHelper.TwoPi)
            {
                radians -= MathHelper.TwoPi;
            }

            return radians;
        }

        /// <summary>
        /// Returns a normalized float within bounds [0.0f, 360.0f).
        /// </summary>
        public static float NormalizeDegrees(this float degrees)
        {
            // For example, -30 becomes 330 and 720 becomes 0.
            while (degrees < 0.0f)
            {
                degrees += 360.0f;
            }

            while (degrees >= 360.0f)
            {
                degrees -= 360.0f;
            }

            return degrees;
        }

        #endregion
    }
}
