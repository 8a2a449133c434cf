/*
 * Reads a TileMap from an XML stream. The root element names a tileset, loaded as a shared asset,
 * plus width, height and an optional default tile. Its children fill the grid row by row, either
 * from whitespace-separated integers or, once an Identifiers element has been read, from one
 * character per cell.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SolvaRel.Assets;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;

namespace SolvaRel.World.Loaders {
	[AssetLoader("tilemap", "xml", Allowed = new Type[] { typeof(TileMap) }, Priority = 16383)]
	public class TileMapAssetLoader : AssetLoader {
		#region Methods
		protected override object Load<T>(ref Context<T> context) {
			using (XmlReader xmlReader = XmlReaderExtension.CreateIgnoreCommentsAndWhitespace(context.Stream)) {
				return ReadElementContentAsTileMap(ref context, xmlReader);
			}
		}

		// Identifiers applies only to Tiles elements after it, since identifiers is still null for
		// earlier ones and their rows are parsed as integers. Each Tiles element restarts at row 0
		// and overwrites the rows it lists.
		protected TileMap ReadElementContentAsTileMap<T>(ref Context<T> context, XmlReader reader) where T : class {
			Throw.InvalidOperation.If(!reader.IsStartElement("TileMap"), "Missing XML start element (TileMap)!");

			//Set basic information
			TileMap tileMap = new TileMap(context.LoadSharedAsset<TileSet>(reader.GetRequiredAttribute("tileset")));
			int width = int.Parse(reader.GetRequiredAttribute("width"));
			int height = int.Parse(reader.GetRequiredAttribute("height"));

			//Initialize grid data
			string defaultAttr = reader.GetAttribute("default");
			if (defaultAttr != null) {
				tileMap.Grid.DefaultValue = int.Parse(defaultAttr);
			}

			tileMap.Grid.Initialize(width, height);

			//Grid elements
			Dictionary<char, int> identifiers = null;

			if (reader.ReadNonEmptyStartElement()) {
				while (reader.IsStartElement()) {
					switch (reader.Name) {
						case "Identifiers":
							identifiers = ReadElementContentAsIdentifiers(reader);
							break;
						case "Tiles":
							ReadElementContentAsTiles(reader, tileMap, identifiers);
							break;
						default:
							reader.ThrowInvalidNodeFoundException();
							break;
					}
				}

				reader.ReadEndElement();
			}

			return tileMap;
		}

		// Maps each character to its position, so ".#" maps '.' to 0 and '#' to 1. A repeated
		// character makes Add throw.
		private Dictionary<char, int> ReadElementContentAsIdentifiers(XmlReader reader) {
			Dictionary<char, int> identifiers = new Dictionary<char, int>();
			string identifiersString = reader.ReadElementContentAsString();

			for (int i = 0; i < identifiersString.Length; i++) {
				identifiers.Add(identifiersString[i], i);
			}

			return identifiers;
		}

		private void ReadElementContentAsTiles(XmlReader reader, TileMap tileMap, Dictionary<char, int> identifiers) {
			if (reader.ReadNonEmptyStartElement()) {
				int currentRow = 0;

				// Any child other than Row throws, and the loop stops at the Tiles end element.
				while (reader.NodeType != XmlNodeType.EndElement) {
					switch (reader.Name) {
						case "Row":
							ReadElementContentAsTileRow(reader, tileMap, currentRow, identifiers);
							currentRow++;
							break;
						default:
							reader.ThrowInvalidNodeFoundException();
							break;
					}
				}

				reader.ReadEndElement();
			}
		}

		private void ReadElementContentAsTileRow(XmlReader reader, TileMap tileMap, int row, Dictionary<char, int> identifiers) {
			Grid2<int> grid = tileMap.Grid;

			// Rows beyond the grid height are rejected. Cells not covered by fewer or shorter rows
			// are left untouched.
			Throw.ArgumentOutOfRange.If(row >= grid.Height, "Row", row, "Too many Row elements found!");

			if (identifiers != null) {
				string identifierString = reader.ReadElementContentAsString();

				ThrowArgumentOutOfRangeOnRowLengthError(tileMap, row, identifierString.Length);

				for (int i = 0; i < identifierString.Length; i++) {
					// A character missing from identifiers makes the dictionary indexer throw.
					// Items is indexed by column first, then row.
					grid.Items[i, row] = identifiers[identifierString[i]];
				}
			}
			else {
				int[] indices = (int[]) reader.ReadElementContentAs(typeof(int[]), null);

				ThrowArgumentOutOfRangeOnRowLengthError(tileMap, row, indices.Length);

				for (int i = 0; i < indices.Length; i++) {
					grid.Items[i, row] = indices[i];
				}
			}
		}

		// Only rows that are too wide are rejected. The check runs before any cell of the row is
		// written.
		private void ThrowArgumentOutOfRangeOnRowLengthError(TileMap tileMap, int row, int length) {
			int width = tileMap.Grid.Width;

			if (length > width) {
				throw new ArgumentOutOfRangeException("length", length, string.Format("Row #{0}, is wider ({1}) than the tile grid ({2})", row, length, width));
			}
		}
		#endregion
	}
}
