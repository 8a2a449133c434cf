using System.Collections.Generic;

namespace SolvaRel.Localization
{
    /// <summary>
    /// Localized strings by name, as read from a .resx file; each string may carry a comment for
    /// its translators.
    /// </summary>
    public class StringTable
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        private readonly Dictionary<string, string> comments = new Dictionary<string, string>();

        /// <summary>
        /// A name added again replaces the earlier string and comment.
        /// </summary>
        public void Add(string name, string value, string comment)
        {
            strings[name] = value;
            comments[name] = comment;
        }

        /// <summary>
        /// Returns null for a name the table lacks, so a caller can fall back on another table.
        /// </summary>
        public string GetString(string name)
        {
            string value;
            strings.TryGetValue(name, out value);
            return value;
        }

        /// <summary>
        /// Returns null for a name the table lacks or a string without a comment.
        /// </summary>
        public string GetComment(string name)
        {
            string comment;
            comments.TryGetValue(name, out comment);
            return comment;
        }
    }
}
