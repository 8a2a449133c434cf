#region Dependencies

using System;
using System.IO;
using System.Text;

#endregion Dependencies

namespace SolvaRel.Utility
{
    /// <summary>
    /// String extension methods.
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// Checks whether string is in lowercase.
        /// </summary>
        public static bool IsLower(this string str)
        {
            // Non-letters count as lowercase, so "abc1" and "" are both lower.
            for (int i = 0; i < str.Length; i++)
                if (char.IsUpper(str[i])) return false;

            return true;
        }

        /// <summary>
        /// Checks whether string is in uppercase.
        /// </summary>
        public static bool IsUpper(this string str)
        {
            for (int i = 0; i < str.Length; i++)
                if (char.IsLower(str[i])) return false;

            return true;
        }

        /// <summary>
        /// Converts the string to lowercase if it's not already in lowercase.
        /// </summary>
        public static string ToLowerConditional(this string str)
        {
            // Returns the same instance when already lowercase, avoiding an allocation; ToLower
            // uses the current culture.
            return str.IsLower() ? str : str.ToLower();
        }

        /// <summary>
        /// Converts the string to uppercase if it's not already in uppercase.
        /// </summary>
        public static string ToUpperConditional(this string str)
        {
            return str.IsUpper() ? str : str.ToUpper();
        }

        /// <summary>
        /// Converts a string to a Stream
        /// </summary>
        /// <param name="str">String to convert to a stream.</param>
        /// <param name="target">Target stream. If null, a MemoryStream will be created.</param>
        /// <param name="encoding">Encoding to use to write string.</param>
        public static Stream ToStream(this string str, Stream target = null, Encoding encoding = null, bool rewind = true)
        {
            var stream = target ?? new MemoryStream();
            // The writer is not disposed, which would close the target stream; Encoding.Default is
            // the system ANSI code page.
            var writer = new StreamWriter(stream, encoding ?? Encoding.Default);
            // Rewinding goes back to where writing started, not to zero, for a target that already
            // holds data.
            long oldPosition = stream.Position;

            writer.Write(str); // write string
            writer.Flush(); // flush buffer to stream

            if(rewind) stream.Position = oldPosition;

            return stream;
        }
    }
}
