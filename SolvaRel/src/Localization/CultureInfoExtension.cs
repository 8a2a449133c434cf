using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace SolvaRel.Localization
{
    public static class CultureInfoExtension
    {
        /// <summary>
        /// Names the culture and then its parents, without the invariant culture; e.g. "de-AT"
        /// gives "de-AT", "de".
        /// </summary>
        public static ReadOnlyCollection<string> GetFallbackCultureNames(this CultureInfo cultureInfo)
        {
            List<string> names = new List<string>();

            // The invariant culture has an empty name and is its own parent, so the walk ends
            // there.
            for (CultureInfo culture = cultureInfo; !string.IsNullOrEmpty(culture.Name); culture = culture.Parent)
            {
                names.Add(culture.Name);
            }

            return names.AsReadOnly();
        }
    }
}
