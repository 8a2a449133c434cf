using SolvaRel.Assets;
using SolvaRel.Utility;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CustomGlyphDictionary = System.Collections.Generic.Dictionary<char, SolvaRel.Graphics.SpriteFont.Glyph>;
using CharPair = SolvaRel.Utility.Pair<char, char>;

namespace SolvaRel.Graphics
{
	/// <summary>
	/// Bitmap font over one texture atlas. Measuring and drawing walk the same rules: space and tab
	/// use SpaceWidth and TabWidth, '\n' starts a line, kerning applies between consecutive chars,
	/// and CharacterSpacing is added between glyphs on a line.
	/// </summary>
	[Serializable]
	public class SpriteFont
	{
		/// <summary>
		/// Maps an ordered (previous, current) char pair to a pixel shift. It uses a custom
		/// comparer so lookups depend only on the two chars and not on how the pair type compares
		/// itself.
		/// </summary>
		[Serializable]
		public sealed class KerningTable : Dictionary<CharPair, int>
		{
			[Serializable]
			private class CharPairEqualityComparer : IEqualityComparer<CharPair>
			{
				public static readonly CharPairEqualityComparer Instance = new CharPairEqualityComparer();
				public bool Equals(CharPair x, CharPair y)
				{
					return x.Item1 == y.Item1 && x.Item2 == y.Item2;
				}
				public int GetHashCode(CharPair obj)
				{
					// Each char is 16 bits, so packing Item1 low and Item2 high gives a distinct
					// hash for every pair. For example, ('A','V') gives 0x41 | (0x56 << 16) =
					// 0x560041.
					return obj.Item1 | (obj.Item2 << 16);
				}
			}

			public KerningTable()
				: base(CharPairEqualityComparer.Instance)
			{
			}

			public KerningTable(int capacity)
				: base(capacity, CharPairEqualityComparer.Instance)
			{
			}

			public KerningTable(IDictionary<CharPair, int> dictionary)
				: base(dictionary, CharPairEqualityComparer.Instance)
			{
			}

			/// <summary>
			/// Deserialization constructor that Dictionary's ISerializable support requires.
			/// Without it the [Serializable] table could not be read back.
			/// </summary>
			private KerningTable(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}
		}

		/// <summary>
		/// Atlas region plus an optional advance. Equality compares values, so two glyphs with the
		/// same Source and Advance are equal even when they are different instances.
		/// </summary>
		[Serializable]
		public sealed class Glyph : IEquatable<Glyph>
		{
			/// <summary>
			/// A degenerate-region, <see cref="Rectangle.Empty"/>, <see cref="Source"/> with
			/// no defined <see cref="Advance"/> amount.
			/// </summary>
			public static readonly Glyph Empty = new Glyph();

			/// <summary>
			/// A <see cref="Rectangle"/> that defines the subregion of a font texture
			/// containing the glyph.
			/// </summary>
			public Rectangle Source;

			/// <summary>
			/// The number of pixels to advance as the next character as rendered.
			/// Assume that <see cref="Source"/> width if <c>null</c>.
			/// </summary>
			public int? Advance;

			/// <summary>
			/// Creates a new instance of <see cref="Glyph"/> using inputs
			/// for its internal fields.
			/// </summary>
			/// <param name="source">Rectangle region of font texture.</param>
			/// <param name="advance">Pixel amount to advance for next rendered glyph.</param>
			public Glyph(Rectangle source, int? advance = null)
			{
				Source = source;
				Advance = advance;
			}

			/// <summary>
			/// Initializes a new <see cref="Glyph"/> instance using <see cref="Empty"/>.
			/// </summary>
			public Glyph()
				: this(Rectangle.Empty) { }

			public override bool Equals(object obj) => Equals(obj as Glyph);

			/// <summary>
			/// Equal glyphs have equal Source and Advance, so they always produce equal hashes.
			/// </summary>
			public override int GetHashCode() => Source.GetHashCode() ^ Advance.GetHashCode();

			public override string ToString()
			{
				string advanceToString = "null";

				if (Advance.HasValue)
					advanceToString = Advance.Value.ToString();

				return $"{{Source:{Source} Advance:{advanceToString}}}";
			}

			public static bool operator ==(Glyph left, Glyph right)
			{
				if (ReferenceEquals(left, right))
					return true;

				// The casts to object stop this operator from calling itself recursively when
				// checking for null.
				if ((object)left == null || (object)right == null)
					return false;

				return left.Equals(right);
			}

			public static bool operator !=(Glyph left, Glyph right) => !(left == right);

			public bool Equals(Glyph other)
			{
				// The `!=` here goes through the operator above, which handles null without
				// recursing into Equals.
				return other != null
					? Source == other.Source && Advance == other.Advance
					: false;
			}

			/// <summary>
			/// The amount to use if shifting the glyph position on horizontal axis
			/// when rendering a <see cref="SpriteFont"/>. If <see cref="Advance"/> does
			/// not have a value then <see cref="Rectangle.Width"/> is used.
			/// </summary>
			public int HorizontalAdvance => Advance ?? Source.Width;
		}

		/// <summary>
		/// The texture asset is not serialized, so it has to be assigned again after
		/// deserialization.
		/// </summary>
		[NonSerialized]
		SolvaRel.Assets.Asset<Texture2D> texture;

		/// <summary>
		/// A texture atlas containing all the glyphs indicated by <see cref="GlyphTable"/>.
		/// </summary><remarks>
		/// It must be a value or else an <see cref="ArgumentNullException"/> is thrown.
		/// </remarks>
		public SolvaRel.Assets.Asset<Texture2D> Texture
		{
			get => texture;

			set
			{
				// Throws on a null asset, so a SpriteFont always holds a texture once constructed.
				Throw.ArgumentNull.If(Asset.Null(value), nameof(Texture));
				texture = value;
			}
		}

		/// <summary>
		/// The lookup table containing <see cref="Glyph"/> for character mapping.
		/// It must be non-<see langword="null"/> when initializing <see cref="SpriteFont"/>,
		/// you can use an empty table, however.
		/// </summary><remarks>
		/// This table should be populated after object initialization using any data,
		/// that can be modified or read, from releveant assets or code.
		/// </remarks>
		public readonly CustomGlyphDictionary GlyphTable;
		
		/// <summary>
		/// The amount of pixels that should separate every character.
		/// </summary>
		public float CharacterSpacing { get; set; }

		/// <summary>
		/// The width of the space (<c>' '</c>) character when rendered on a single line,
		/// which affects <see cref="SpriteFont"/> calculations, including line widths.
		/// Should be a non-negative number.
		/// </summary>
		public float SpaceWidth { get; set; }

		/// <summary>
		/// The width of the tab (<c>'\t'</c>) character when rendered on a single line,
		/// which affects <see cref="SpriteFont"/> calculations, including line widths.
		/// Should be a non-negative number.
		/// </summary>
		public float TabWidth { get; set; }

		/// <summary>
		/// The amount of pixels that should separate every line. When rendering, this
		/// value is multiplied by the vertical scale used for the <see cref="SpriteFont"/>.
		/// </summary>
		public float LineSpacing { get; set; }

		/// <summary>
		/// Should be a non-negative number that indicates the lowest possible height of a
		/// single line. In some cases, fonts are designed with character sizes in mind. This
		/// value is provided in the case that some characters make the text area much smaller
		/// than it was made to be.
		/// </summary>
		public float MinimumLineHeight { get; set; }

		/// <summary>
		/// Should be a <see cref="SpriteFont.Glyph"/> instance that determines the
		/// appearance of a character found that isn't inside <see cref="GlyphTable"/>.
		/// It can be <see cref="Glyph.Empty"/>, which basically makes the character
		/// invisible (but still affects the text area).
		/// </summary><exception cref="System.ArgumentNullException">
		/// The value of this property should be non-<see langword="null"/>. If it is then
		/// this property source will throw <see cref="ArgumentNullException"/>.
		/// </exception>
		public Glyph PlaceholderGlyph
		{
			get => placeholderGlyph;

			set
			{
				// Never null, so the placeholder branch of TryGetGlyph always yields a usable
				// glyph.
				SolvaRel.Utility.Throw.ArgumentNull.IsNull(value, nameof(PlaceholderGlyph));
				placeholderGlyph = value;
			}
		}
		private Glyph placeholderGlyph = Glyph.Empty;

		/// <summary>
		/// The lookup table containing how much pixels to shift horizontal position
		/// based on the current and previous <see langword="char"/> found during
		/// text size calculation and text rendering.
		/// </summary>
		public readonly KerningTable KerningData;

		/// <summary>
		/// Initializes a new instance of <see cref="SpriteFont"/> 
		/// </summary>
		public SpriteFont(SolvaRel.Assets.Asset<Texture2D> texture)
			: this(texture, new CustomGlyphDictionary(), new KerningTable()) { }

		/// <summary>
		/// The tables are checked before Texture is assigned, so a null table throws before the
		/// texture setter runs.
		/// </summary>
		public SpriteFont(SolvaRel.Assets.Asset<Texture2D> texture, CustomGlyphDictionary glyphTable, KerningTable kerningData)
		{
			Throw.ArgumentNull.IsNull(glyphTable, nameof(glyphTable));
			Throw.ArgumentNull.IsNull(kerningData, nameof(kerningData));

			Texture = texture;
			GlyphTable = glyphTable;
			KerningData = kerningData;
		}

		/// <summary>
		/// Attempt to get a <see cref="Glyph"/> instance that corresponds to a particular character.
		/// </summary>
		/// <param name="character">A lookup value for <see cref="GlyphTable"/>.</param>
		/// <param name="glyph">Returned value if the method returns <see langword="true"/>.</param>
		/// <param name="allowPlaceholder">Sets whether <see cref="PlaceholderGlyph"/> may be returned.</param>
		/// <returns>Whether the method returned a glyph.</returns>
		public bool TryGetGlyph(char character, out Glyph glyph, bool allowPlaceholder = true)
		{
			// A glyph defined in the table wins over the placeholder, even for whitespace and
			// '\n'.
			if (GlyphTable.TryGetValue(character, out glyph))
			{
				return true;
			}
			else
			{
				if (allowPlaceholder)
				{
					glyph = PlaceholderGlyph;
					return true;
				}
				else
				{
					// When no glyph is found, the out value is still non-null, so callers can read
					// Source and HorizontalAdvance without a null check.
					glyph = Glyph.Empty;
					return false;
				}
			}
		}

		/// <summary>
		/// Calculates the final pixel width of a single-lined <paramref name="text"/>.
		/// </summary>
		public float CalculateTextWidth(StringProxy text)
		{
			ThrowOnNullText(ref text);
			return CalculateTextWidth(text, 0, text.Length);
		}

		/// <summary>
		/// Calculates the final pixel width of a single-lined <paramref name="text"/>.
		/// </summary><param name="allowKerning">If <see langword="true"/> and <see cref="KerningData"/>
		/// is non-<see langword="null"/> and non-empty, then kerning is used when calculating size.</param>
		public float CalculateTextWidth(StringProxy text, int start, int length, bool allowKerning = true)
		{
			// The emptiness check below covers the whole text, not the start/length range. An
			// empty range on non-empty text still runs the loop zero times and returns 0.
			ThrowOnNullText(ref text);

			if (text.IsEmpty) return 0;

			float maximumWidth = 0;
			float currentLineWidth = 0;
			float currentLinePosition = 0;
			int currentLineLength = 0;
			int end = start + length;
			char previousChar = '\0';

			// The width of a line is the rightmost glyph edge reached, not the final pen position.
			// A glyph that is wider than its advance can therefore extend the line past where the
			// pen ends.
			for (int i = start; i < end; i++)
			{
				char ch = text[i];
				// Kerning is applied before the character is classified, so whitespace and '\n'
				// also receive a pair shift.
				ApplyKerningData(allowKerning, previousChar, ch, 1f, ref currentLinePosition);

				switch (ch)
				{
					case ' ':
						AdvanceLineWidth(ref currentLineWidth, ref currentLinePosition, ref currentLineLength, SpaceWidth, SpaceWidth);
						previousChar = ' '; // Do not access 'ch' from now, as this char is not actually rendered.
						continue;

					case '\t':
						AdvanceLineWidth(ref currentLineWidth, ref currentLinePosition, ref currentLineLength, TabWidth, TabWidth);
						previousChar = '\t';
						continue;

					// A '\n' only contributes width if the table defines a glyph for it; the
					// placeholder is never used here. previousChar is not reset, so kerning on the
					// next line pairs with the last char before the break.
					case '\n':
						if (TryGetGlyph(ch, out Glyph newLineGlyph, false))
						{
							AdvanceLineWidth(ref currentLineWidth, ref currentLinePosition, ref currentLineLength,
								newLineGlyph.Source.Width, newLineGlyph.HorizontalAdvance);
						}
						CalculateLineWidth(ref maximumWidth, currentLineWidth, currentLineLength);
						// Each line is measured on its own. maximumWidth keeps the widest line
						// seen so far.
						currentLineWidth = currentLinePosition = currentLineLength = 0;
						continue;
				}

				TryGetGlyph(ch, out Glyph glyph, true);
				AdvanceLineWidth(ref currentLineWidth, ref currentLinePosition, ref currentLineLength,
					glyph.Source.Width, glyph.HorizontalAdvance);
				previousChar = ch;
			}
			
			CalculateLineWidth(ref maximumWidth, currentLineWidth, currentLineLength);
			return maximumWidth;
		}

		/// <summary>
		/// lineWidth tracks the far edge as position + glyph width. For example, at position 10 a
		/// glyph 8 wide with advance 6 gives width 18 and moves the position to 16.
		/// </summary>
		private void AdvanceLineWidth(
			ref float lineWidth, ref float linePosition, ref int lineLength,
			float glyphWidth, float advance)
		{
			lineWidth = Math.Max(lineWidth, linePosition + glyphWidth);
			linePosition += advance;
			lineLength++;
		}

		/// <summary>
		/// Spacing counts gaps, not glyphs. A line of 4 glyphs with CharacterSpacing 2 gains 3 × 2
		/// = 6 pixels, and an empty line gains nothing.
		/// </summary>
		private void CalculateLineWidth(ref float width, float lineWidth, int lineLength)
		{
			if (lineLength > 0)
			{
				lineWidth += (lineLength - 1) * CharacterSpacing;
			}
			width = Math.Max(width, lineWidth);
		}

		/// <summary>
		/// Calculates the aggregated height of a <paramref name="text"/>, including
		/// character height and spacing, where the rendered text may have multiple lines.
		/// </summary>
		public float CalculateTextHeight(StringProxy text)
		{
			ThrowOnNullText(ref text);
			return CalculateTextHeight(text, 0, text.Length);
		}

		/// <summary>
		/// Calculates the aggregated height of a <paramref name="text"/>, including
		/// character height and spacing, where the rendered text may have multiple lines.
		/// </summary>
		public float CalculateTextHeight(StringProxy text, int start, int length)
		{
			ThrowOnNullText(ref text);

			// Every line is at least MinimumLineHeight tall. Empty text therefore measures one
			// line of that height.
			float currentLineHeight = MinimumLineHeight;

			if (text.IsEmpty) return currentLineHeight;

			// Kerning and width play no part in height; only glyph Source heights are compared.
			float totalHeight = 0;
			int end = start + length;

			for (int i = start; i < end; i++)
			{
				char ch = text[i];

				switch (ch)
				{
					case '\t':
						GetGlyphHeightIfLarger(ch, ref currentLineHeight, false);
						continue;

					case '\n':
						// Rendering a newline means using 'LineSpacing' value for its
						// vertical separation with other lines. Despite the original
						// height, which is ignored, it may be line height.
						GetGlyphHeightIfLarger('\n', ref currentLineHeight, false);
						// The line spacing is added after every '\n', so text ending in '\n' is
						// taller by one spacing plus a minimum-height line.
						totalHeight += currentLineHeight + LineSpacing;
						currentLineHeight = MinimumLineHeight;
						continue;

					case ' ':
						GetGlyphHeightIfLarger(ch, ref currentLineHeight, false);
						continue;

					// If a non-whitespace is not found, but there is still a line,
					// allow using placeholder glyph to adjust height.
					default:
						GetGlyphHeightIfLarger(ch, ref currentLineHeight);
						break;
				}
			}

			// Adding 'currentLineHeight' because it is a line with no new-line glyph.
			return totalHeight + currentLineHeight;
		}

		/// <summary>
		/// When allowPlaceholder is false and the char has no glyph, the height is left unchanged.
		/// </summary>
		private void GetGlyphHeightIfLarger(char c, ref float height, bool allowPlaceholder = true)
		{
			if (TryGetGlyph(c, out Glyph glyph, allowPlaceholder))
			{
				height = Math.Max(height, glyph.Source.Height);
			}
		}

		/// <summary>
		/// Calculates the final pixel size of a single or multiple-lined <paramref name="text"/>.
		/// </summary>
		/// <param name="allowKerning">If <see langword="true"/> and <see cref="KerningData"/>
		/// is available, then kerning is used when calculating size.</param>
		public Vector2 CalculateTextSize(StringProxy text, bool allowKerning = true)
		{
			ThrowOnNullText(ref text);
			return CalculateTextSize(text, 0, text.Length, allowKerning);
		}

		/// <summary>
		/// Calculates the final pixel size of a single or multiple-lined <paramref name="text"/>.
		/// </summary>
		/// <param name="allowKerning">If <see langword="true"/> and <see cref="KerningData"/>
		/// is available, then kerning is used when calculating size.</param>
		public Vector2 CalculateTextSize(StringProxy text, int start, int length, bool allowKerning = true)
		{
			// The value returned here should match the CalculateTextWidth and CalculateTextHeight
			// rules. The X and Y parts are built together in one pass.
			ThrowOnNullText(ref text);

			// Kerning and 'CharacterSpacing' aside, empty text has size of (0, MinLineHeight).
			Vector2 currentLineSize = new Vector2(0, MinimumLineHeight);

			// The emptiness check covers the whole text, not the range. For empty text the result
			// is (0, MinimumLineHeight).
			if (text.IsEmpty) return currentLineSize;

			// XNA vectors are value types, that's why this is completely valid.
			Vector2 textSize = Vector2.Zero;
			// How much pixels have advanced, horizontally, to place next glyph.
			float currentLinePosition = 0;
			// How many glyphs were used on this line.
			int currentLineLength = 0;
			int end = start + length;
			char previousChar = '\0';

			for (int i = start; i < end; i++)
			{
				char ch = text[i];
				ApplyKerningData(allowKerning, previousChar, ch, 1f, ref currentLinePosition);

				// Using default won't break anything, just gonna search for a
				// glyph and append its size data to the current line.
				switch (ch)
				{
					case ' ':
						const int whiteSpace = ' ';
						previousChar = (char)whiteSpace;
						AdvanceLineSizeWithWhiteSpace((char)whiteSpace, ref currentLineSize, ref currentLinePosition,
							ref currentLineLength, SpaceWidth);
						continue;

					case '\t':
						const int tab = '\t';
						previousChar = (char)tab;
						AdvanceLineSizeWithWhiteSpace((char)tab, ref currentLineSize, ref currentLinePosition,
							ref currentLineLength, TabWidth);
						continue;

					case '\n':
						// If it isn't found, it might means user clamped glyph count.
						if (TryGetGlyph('\n', out Glyph newLineGlyph, false))
						{
							AdvanceLineSizeWithGlyph(ref currentLineSize, ref currentLinePosition, newLineGlyph);
							// The '\n' only counts toward spacing gaps when it has a glyph of its
							// own.
							currentLineLength++;
						}
						// LineSpacing is passed only for lines that end in '\n'. The final line
						// gets no trailing spacing.
						CalculateLineSize(ref textSize, currentLineSize, currentLineLength, LineSpacing);
						currentLineSize = new Vector2(0, MinimumLineHeight);
						currentLinePosition = currentLineLength = 0;
						previousChar = '\0';
						continue;
				}

				// This is always true, because the placeholder is allowed. Unknown chars still
				// take up the placeholder's area.
				if (TryGetGlyph(ch, out Glyph glyph, true))
				{
					AdvanceLineSizeWithGlyph(ref currentLineSize, ref currentLinePosition, glyph);
				}

				currentLineLength++;
				previousChar = ch;
			}

			// Flushes the last line, which has no '\n' after it.
			CalculateLineSize(ref textSize, currentLineSize, currentLineLength);

			return textSize;
		}

		private void CalculateLineSize(ref Vector2 textSize, Vector2 lineSize, int lineLength, float heightSpacing = 0)
		{
			CalculateLineWidth(ref textSize.X, lineSize.X, lineLength);
			// Heights accumulate line by line while the width takes the maximum across lines.
			textSize.Y += lineSize.Y + heightSpacing;
		}

		private void AdvanceLineSizeWithWhiteSpace(char whiteSpace,
			ref Vector2 currentLineSize, ref float currentLinePosition, ref int currentLineLength,
			float preferredWidth)
		{
			GetGlyphHeightIfLarger(whiteSpace, ref currentLineSize.Y, false);
			AdvanceLineWidth(ref currentLineSize.X, ref currentLinePosition, ref currentLineLength,
				preferredWidth, preferredWidth);
		}

		private void AdvanceLineSizeWithGlyph(ref Vector2 currentLineSize, ref float currentLinePosition, Glyph glyph)
		{
			// This is a throwaway counter, because the callers count glyphs themselves. It stops
			// the line length from being incremented twice.
			int noAdjust = 0;
			Rectangle source = glyph.Source;
			AdvanceLineWidth(ref currentLineSize.X, ref currentLinePosition, ref noAdjust,
				source.Width, glyph.HorizontalAdvance);
			currentLineSize.Y = Math.Max(currentLineSize.Y, source.Height);
		}

		/// <summary>
		/// Draws a text using some specified <see cref="SpriteFont"/> to a <see cref="SpriteBatch"/>
		/// that is currently <see cref="SpriteBatch.Begin"/>-ed.
		/// </summary>
		/// <param name="position">The starting (top-left) position of the first rendered glyph.</param>
		/// <param name="allowKerning">If <see langword="true"/> and <see cref="KerningData"/>
		/// is available, then kerning is used when calculating size.</param>
		public void DrawText(SpriteBatch spriteBatch, StringProxy text, Vector2 position,
			Color color, Vector2 scale, float depth, bool allowKerning = true)
		{
			ThrowOnNullText(ref text);
			DrawText(spriteBatch, text, 0, text.Length, position, color, scale, depth, allowKerning);
		}

		/// <summary>
		/// Draws a text using some specified <see cref="SpriteFont"/> to a <see cref="SpriteBatch"/>
		/// that is currently <see cref="SpriteBatch.Begin"/>-ed.
		/// </summary>
		/// <param name="position">The starting (top-left) position of the first rendered glyph.</param>
		/// <param name="allowKerning">If <see langword="true"/> and <see cref="KerningData"/>
		/// is available, then kerning is used when calculating size.</param>
		public void DrawText(SpriteBatch spriteBatch, StringProxy text, int start, int length,
			Vector2 position, Color color, Vector2 scale, float depth, bool allowKerning = true)
		{
			// Nothing is drawn for empty text or an empty range. SpriteBatch must already be
			// inside Begin/End.
			ThrowOnNullText(ref text);

			// Values assigned because we can't use 'position' directly as we
			// need it to advance the next glyph location.
			Vector2 glyphPosition = position;
			// Line height is tracked in scaled pixels here, unlike the measure methods, which work
			// unscaled.
			float currentLineHeight = MinimumLineHeight * scale.Y;
			int end = start + length;
			char previousChar = '\0';

			for (int i = start; i < end; i++)
			{
				char ch = text[i];
				// The kerning shift is multiplied by the horizontal scale, matching the scaled
				// glyph positions.
				ApplyKerningData(allowKerning, previousChar, ch, scale.X, ref glyphPosition.X);
				
				switch (ch)
				{
					case ' ':
						DrawWhiteSpaceGlyph(spriteBatch, ' ', SpaceWidth, ref glyphPosition,
							ref currentLineHeight, color, scale, depth);
						previousChar = ' '; // Do not access 'ch' from now, as this char is not actually rendered.
						continue;

					case '\t':
						DrawWhiteSpaceGlyph(spriteBatch, '\t', TabWidth, ref glyphPosition,
							ref currentLineHeight, color, scale, depth);
						previousChar = '\t';
						continue;

					case '\n':
						// Drawing new-line means that we need to advance the position to
						// 'position.X' on the horizontal axis, and height on veritcal axes,
						// including an addition of the biggest rendered glyph on this line.
						DrawGlyph(spriteBatch, '\n', out Glyph newLineGlyph, false, position, color, scale, depth);
						glyphPosition.X = position.X;
						// The vertical step uses the newline glyph's HorizontalAdvance, not its
						// height. With no '\n' glyph, Glyph.Empty gives an advance of 0, so the
						// step is the line height plus LineSpacing, both scaled.
						glyphPosition.Y += Math.Max(currentLineHeight, newLineGlyph.HorizontalAdvance * scale.Y) +
							(LineSpacing * scale.Y);
						currentLineHeight = MinimumLineHeight * scale.Y;
						// Reset so that kerning does not pair across lines.
						previousChar = '\0';
						continue;
				}

				DrawTextGlyph(spriteBatch, ch, true, ref glyphPosition, ref currentLineHeight,
					color, scale, depth);
				previousChar = ch;
			}
		}

		private void ApplyKerningData(bool allow, char previous, char current, float scale,
			ref float glyphPosition)
		{
			if (allow)
			{
				glyphPosition += GetKerningData(previous, current) * scale;
			}
		}

		private int GetKerningData(char previous, char current)
		{
			int value = 0;
			KerningData.TryGetValue(new CharPair(previous, current), out value);
			return value;
		}

		private void DrawTextGlyph(SpriteBatch spriteBatch, char c, bool allowPlaceholder,
			ref Vector2 glyphPosition, ref float lineHeight, Color color, Vector2 scale, float depth)
		{
			DrawGlyph(spriteBatch, c, out Glyph glyph, allowPlaceholder, glyphPosition, color, scale, depth);
			// CharacterSpacing is added after every glyph, including the last, while the measuring
			// methods count only the gaps between glyphs.
			glyphPosition.X += (glyph.HorizontalAdvance + CharacterSpacing) * scale.X;
			StretchLineHeight(ref lineHeight, glyph.Source.Height * scale.Y);
		}

		private void DrawWhiteSpaceGlyph(SpriteBatch spriteBatch, char ws, float whiteSpaceWidth,
			ref Vector2 glyphPosition, ref float lineHeight, Color color, Vector2 scale, float depth)
		{
			DrawGlyph(spriteBatch, ws, out Glyph glyph, false, glyphPosition, color, scale, depth);
			// Horizontal advance is forced into the white space width instead of
			// the glyph's own advance.
			glyphPosition.X += (whiteSpaceWidth + CharacterSpacing) * scale.X;
			StretchLineHeight(ref lineHeight, glyph.Source.Height * scale.Y);
		}

		private void DrawGlyph(SpriteBatch spriteBatch, char c, out Glyph glyph, bool allowPlaceholder,
			Vector2 position, Color color, Vector2 scale, float depth)
		{
			if (TryGetGlyph(c, out glyph, allowPlaceholder))
			{
				// Origin is zero, so the position is the glyph's top-left and the scale grows it
				// right and down.
				spriteBatch.Draw(texture, position, glyph.Source, color, 0, Vector2.Zero, scale, SpriteEffects.None, depth);
			}
		}

		private void StretchLineHeight(ref float lineHeight, float glyphHeight)
		{
			lineHeight = Math.Max(lineHeight, glyphHeight);
		}

		/// <summary>
		/// Passed by ref to avoid copying the struct proxy; the value itself is not changed.
		/// </summary>
		private void ThrowOnNullText(ref StringProxy text)
		{
			Throw.ArgumentNull.If(text.IsNull, nameof(text), "Cannot be uninitialized textual proxy.");
		}
	}
}
