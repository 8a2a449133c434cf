/*
 * Checks that resx files load as string tables, and that a fallback table fills from English the
 * keys the chosen culture lacks. Each test instance writes its files under a fresh temporary
 * folder, which its own asset repository reads. Dispose releases the repository and removes the
 * folder with everything in it.
 */
using System;
using System.IO;
using SolvaRel.Assets;
using SolvaRel.Localization;
using Xunit;

namespace Overburdened.Tests
{
	public sealed class StringTableTests : IDisposable
	{
		private readonly string root = Path.Combine(Path.GetTempPath(), "overburdened-strings-" + Guid.NewGuid());
		private readonly AssetRepository assets;

		public StringTableTests ()
		{
			assets = new AssetRepository(root);
		}

		private void WriteTable (string path, string data)
		{
			path = Path.Combine(root, path);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// Every file gets the same root, schema and resmimetype header, so tests pass only
			// their data elements.
			File.WriteAllText(path,
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<root>\n" +
				"  <xsd:schema id=\"root\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><xsd:element name=\"data\" /></xsd:schema>\n" +
				"  <resheader name=\"resmimetype\"><value>text/microsoft-resx</value></resheader>\n" +
				data + "</root>\n");
		}

		[Fact]
		public void ResxDataElementsBecomeStringsWithTheirComments ()
		{
			WriteTable("Items.resx",
				"  <data name=\"Axe\" xml:space=\"preserve\"><value>Axe</value><comment>a weapon</comment></data>\n" +
				"  <data name=\"AxeShort\" xml:space=\"preserve\"><value>Chops {0} wood</value></data>\n");

			StringTable table = assets.Load<StringTable>("Items.resx").Value;

			Assert.Equal("Axe", table.GetString("Axe"));
			Assert.Equal("a weapon", table.GetComment("Axe"));
			Assert.Equal("Chops {0} wood", table.GetString("AxeShort"));
			// The header's name is not a string key: only data elements become strings, and
			// unknown keys answer null.
			Assert.Null(table.GetString("resmimetype"));
		}

		[Fact]
		public void KeyMissingFromTheChosenCultureIsFoundInEnglish ()
		{
			WriteTable(Path.Combine("Strings", "de", "MenuLabels.resx"),
				"  <data name=\"Play\"><value>Spielen</value></data>\n");
			WriteTable(Path.Combine("Strings", "en", "MenuLabels.resx"),
				"  <data name=\"Play\"><value>Play</value></data>\n  <data name=\"Back\"><value>Back</value></data>\n");
			Settings settings = Settings.Instance.Value;
			string cultureInfoCode = settings.CultureInfoCode;
			// Settings is shared, so the culture is saved here and put back in finally.
			settings.CultureInfoCode = "de";

			try
			{
				FallbackStringTable table = FallbackStringTable.Load(assets, "MenuLabels.resx");

				Assert.Equal("Spielen", table.GetString("Play"));
				// Back is only in the English file; Quit is in neither file, so it answers null.
				Assert.Equal("Back", table.GetString("Back"));
				Assert.Null(table.GetString("Quit"));
			}
			finally
			{
				settings.CultureInfoCode = cultureInfoCode;
			}
		}

		public void Dispose ()
		{
			assets.Dispose();
			Directory.Delete(root, true);
		}
	}
}
