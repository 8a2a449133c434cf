using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using SolvaRel.Diagnostics;
using System.Collections;

namespace SolvaRel.Utility
{
    /// <summary>
    ///   Contains methods used for evaluating error-conditions and throwing <c>Exception</c>s.
    /// </summary>
    public static class Throw
    {
        /// <summary>
        ///   Throws <c>AccessViolationException</c> based on a specified condition.
        /// </summary>
        public static class AccessViolation
        {
            /// <summary>
            ///   Throws <c>AccessViolationException</c> if the specified condition is <c>true</c>.
            /// </summary>
            [DebuggerHidden]
            public static void If(bool condition, string message = "")
            {
                // DebuggerHidden on these helpers keeps the debugger from stepping into them, so
                // the break shows in the caller.
                if (condition) throw new AccessViolationException(message);
            }
        }

        /// <summary>
        ///   Throws <c>ArgumentException</c> based on a specified condition.
        /// </summary>
        public static class Argument
        {
            /// <summary>
            ///   Throws <c>ArgumentException</c> if the specified condition is <c>true</c>.
            /// </summary>
            [DebuggerHidden]
            public static void If(bool condition, string message = "", string paramName = "")
            {
                // Argument order here is message, then paramName, which is the reverse of
                // ArgumentNull.
                if (condition) throw new ArgumentException(message, paramName);
            }
        }

        /// <summary>
        ///   Throws <c>ArgumentNullException</c> based on a specified condition.
        /// </summary>
        public static class ArgumentNull
        {
            /// <summary>
            ///   Throws <c>ArgumentNullException</c> if the speciefied <c>argument</c> is <c>null</c>.
            /// </summary>
            [DebuggerHidden]
            public static void IsNull(object argument, string paramName = "", string message = "")
            {
                // Argument order here is paramName, then message, matching the
                // ArgumentNullException constructor.
                if (argument == null) throw new ArgumentNullException(paramName, message);
            }

            /// <summary>
            ///   Throws <c>ArgumentNullException</c> if the specified condition is <c>true</c>.
            /// </summary>
            [DebuggerHidden]
            public static void If(bool condition, string paramName = "", string message = "")
            {
                if (condition) throw new ArgumentNullException(paramName, message);
            }
        }

        /// <summary>
        ///   Throws <c>ArgumentOutOfRangeException</c> based on a specified condition.
        /// </summary>
        public static class ArgumentOutOfRange
        {
            /// <summary>
            ///   Throws <c>ArgumentOutOfRangeException</c> if the specified value is out of the specified bounds:
            ///   [min, max].
            /// </summary>
            [DebuggerHidden]
            public static void Inclusive<T>(T value, T min, T max, string paramName = "") where T : IComparable<T>
            {
                // The message shows the bounds. For example, Inclusive(x, 0, 10) reports "Value
                // must be in the [0, 10] range!".
                if (!value.InRangeInclusive(min, max))
                    throw new ArgumentOutOfRangeException(paramName, value, RangeString('[', min, max, ']'));
            }

            /// <summary>
            ///   Throws <c>ArgumentOutOfRangeException</c> if the specified value is out of the specified bounds:
            ///   (min, max).
            /// </summary>
            [DebuggerHidden]
            public static void Exclusive<T>(T value, T min, T max, string paramName = "") where T : IComparable<T>
            {
                // Same as Inclusive, but the message uses parentheses, as in "(0, 10)".
                if (!value.InRangeExclusive(min, max))
                    throw new ArgumentOutOfRangeException(paramName, value, RangeString('(', min, max, ')'));
            }

            /// <summary>
            ///   Throws <c>ArgumentOutOfRangeException</c> if the specified condition is <c>true</c>.
            /// </summary>
            [DebuggerHidden]
            public static void If<T>(bool condition, string paramName = "", T value = default(T), string message = "")
            {
                // T must be given explicitly unless a value argument lets the compiler infer it.
                if (condition) throw new ArgumentOutOfRangeException(paramName, value, message);
            }


            /// <summary>
            ///   Throws <c>ArgumentOutOfRangeException</c> if the specified index is out of the <c>ICollection</c> 
            ///   upper-bound index.
            /// </summary>
            [DebuggerHidden]
            public static void ICollection(int index, ICollection collection)
            {
                Collection(index, collection.Count);
            }

            /// <summary>
            ///   Throws <c>ArgumentOutOfRangeException</c> if the specified index is out of the <c>ICollection<T></c> 
            ///   upper-bound index.
            /// </summary>
            [DebuggerHidden]
            public static void Collection<T>(int index, ICollection<T> collection)
            {
                Collection(index, collection.Count);
            }

            /// <summary>
            /// Valid indices are 0 to count - 1. With count 3, index 3 throws, and an empty
            /// collection rejects every index.
            /// </summary>
            private static void Collection(int index, int count)
            {
                // The formatted text is passed as the sole constructor argument, which
                // ArgumentOutOfRangeException takes as the parameter name.
                if (index < 0 || count <= index)
                    throw new ArgumentOutOfRangeException(
                        string.Format("Index ({0}) is outside the bounds of the collection ({1})!", index, count));
            }
        }

        /// <summary>
        ///   Throws <c>InvalidCastException</c> based on a specified condition.
        /// </summary>
        public static class InvalidCast
        {
            /// <summary>
            ///   Throws <c>InvalidCastException</c> if the specified condition is <c>true</c>.
            /// </summary>
            [DebuggerHidden]
            public static void If(bool condition, string message = "")
            {
                if (condition) throw new InvalidCastException(message);
            }
        }

        /// <summary>
        ///   Throws <c>InvalidOperationException</c> based on a specified condition.
        /// </summary>
        public static class InvalidOperation
        {
            /// <summary>
            ///   Throws <c>InvalidOperationException</c> if the specified condition is <c>true</c>.
            /// </summary>
            [DebuggerHidden]
            public static void If(bool condition, string message = "")
            {
                if (condition) throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        ///   Throws <c>ObjectDisposedException</c> based on a specified condition.
        /// </summary>
        public static class ObjectDisposed
        {
            /// <summary>
            ///   Throws <c>ObjectDisposedException</c> if the specified condition is <c>true</c>.
            /// </summary>
            [DebuggerHidden]
            public static void If(bool isDisposed, string message = "")
            {
                // The text is passed as the exception's object name.
                if (isDisposed) throw new ObjectDisposedException(message);
            }
        }

        /// <summary>
        ///   Throws <c>DiagnosticException</c> based on a specified condition.
        /// </summary>
        public static class Diagnostic
        {
            /// <summary>
            ///   Throws <c>DiagnosticException(-1)</c> if the specified condition is <c>true</c>.
            /// </summary>
            [DebuggerHidden]
            public static void If(bool condition, string message = "", Exception innerException = null)
            {
                // The third argument passed to DiagnosticException is always -1 here.
                if (condition) throw new DiagnosticException(message, innerException, -1);
            }
        }

        /// <summary>
        /// Builds the range text from the given brackets; for example, '[', 0, 10, ']' gives "[0,
        /// 10]".
        /// </summary>
        private static string RangeString<T>(char open, T min, T max, char close) where T : IComparable<T>
        {
            return string.Format("Value must be in the {0}{1}, {2}{3} range!", open, min, max, close);
        }
    }
}
