/*
 * Resolves named strings from a table for the configured culture, falling back to an English
 * table. Load asks the asset provider for both tables from the "Strings" folder under the same
 * table name, and GetString reads the desired table first.
 */
using SolvaRel.Assets;
using SolvaRel.Localization;

namespace Overburdened
{
	public struct FallbackStringTable
	{
		private Asset<StringTable> StringTable;
		private Asset<StringTable> FallbackTable;

		#region Constructor
		
		private FallbackStringTable(Asset<StringTable> stringTable, Asset<StringTable> fallbackTable)
		{
			this.StringTable = stringTable;
			this.FallbackTable = fallbackTable;
		}
		
		#endregion

		public static FallbackStringTable Load(AssetProvider assets, string stringTableName)
		{
			Settings settings = Settings.Instance.Value;
			Asset<StringTable> desiredTable = assets.LoadLocalizedFolder<StringTable>(
					"Strings", stringTableName,
					settings.CultureInfoCode, settings.CultureInfo,
					"en", false
			);
			Asset<StringTable> fallbackTable = assets.LoadLocalizedFolder<StringTable>(
					"Strings", stringTableName,
					"en", Settings.DefaultCultureInfo,
					"", false
			);

			return new FallbackStringTable(desiredTable, fallbackTable);
		}
		
		public string GetString(string name)
		{
			string value = this.StringTable.Value.GetString(name);

			// A null result means the name is absent from the desired table; an empty string still
			// counts as found and is returned as is.
			if (value == null)
				value = this.FallbackTable.Value.GetString(name);

			return value;
		}
	}
}
