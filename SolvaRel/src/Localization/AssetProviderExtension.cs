using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SolvaRel.Assets;

namespace SolvaRel.Localization
{
    public static class AssetProviderExtension
    {
        /// <summary>
        /// Loads folder/cultureCode/assetName. If that fails, the same asset is loaded from the
        /// folders of the culture's fallback chain, and last from the fallbackCode folder; an
        /// empty fallbackCode adds no folder. Only the last failure is thrown.
        /// </summary>
        public static Asset<T> LoadLocalizedFolder<T>(this AssetProvider assets, string folder, string assetName,
            string cultureCode, CultureInfo cultureInfo, string fallbackCode, bool forceReload = false) where T : class
        {
            List<string> cultureCodes = new List<string>();
            cultureCodes.Add(cultureCode);
            foreach (string fallbackCultureName in cultureInfo.GetFallbackCultureNames())
            {
                if (!cultureCodes.Contains(fallbackCultureName)) cultureCodes.Add(fallbackCultureName);
            }
            if (!string.IsNullOrEmpty(fallbackCode) && !cultureCodes.Contains(fallbackCode)) cultureCodes.Add(fallbackCode);

            for (int i = 0; ; ++i)
            {
                try
                {
                    return assets.Load<T>(Path.Combine(folder, cultureCodes[i], assetName), forceReload);
                }
                catch (Exception)
                {
                    if (i == cultureCodes.Count - 1) throw;
                }
            }
        }

        /// <summary>
        /// Loads the asset from the folder named after the culture; see the overload above.
        /// </summary>
        public static Asset<T> LoadLocalizedFolder<T>(this AssetProvider assets, string folder, string assetName,
            CultureInfo cultureInfo, string fallbackCode, bool forceReload = false) where T : class
        {
            return assets.LoadLocalizedFolder<T>(folder, assetName, cultureInfo.Name, cultureInfo, fallbackCode, forceReload);
        }
    }
}
