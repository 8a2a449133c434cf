/*
 * Draws text word-wrapped to MaxWidth and aligned within the destination, and measures the size
 * that wrapping needs. Drawing and CalculateHintSize walk the characters with the same running
 * width. A space records a break point, a newline ends the line at once, and a character that
 * would reach MaxWidth ends the line at the last break and carries the partial word to the next
 * line. MaxLength limits the characters laid out and MaxDrawLength only those drawn, so line
 * breaks do not depend on MaxDrawLength.
 */
using System;
using Microsoft.Xna.Framework;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;

namespace Overburdened.Components
{
	public class ConstrainedSpriteTextComponent : SpriteTextComponent
	{
		public ConstrainedSpriteTextComponent(Asset<SpriteFont> font, int maxWidth, Instance instance) :
			base(font, instance)
		{
			MaxWidth     = maxWidth;
			Alignment    = HorizontalAlignment.Center;
			
			// Setting both limits to int.MaxValue lays out and draws the whole text.
			MaxLength    = int.MaxValue;
			MaxDrawLength = int.MaxValue;
		}
		
		
		
		protected override void DrawInstanceInScreenSpace(GameTime gameTime, Instance instance, Rectangle destination)
		{
			SpriteFont font       = SpriteFont.Value;
			StringProxy text      = Text;
			
			int startIndexWord    = 0;
			int indexLastWord     = 0;
			Rectangle destWord    = destination;
			
			float size            = 0.0f;
			float heightLine      = font.MinimumLineHeight;
			
			float lineWidth       = 0.0f;
			float lineHeight      = 0.0f;
			
			int lines             = 0;
			
			SpriteFont.Glyph glyph = null;
			
			int textLength        = Math.Min(text.Length, MaxLength);
			int textDrawLength    = Math.Min(text.Length, MaxDrawLength);
			
			for(int i = 0; i < textLength; i++)
			{
				Vector2 wordBounds = new Vector2(0, font.CalculateTextHeight(text, i, 1));
				
				if(font.TryGetGlyph(text[i], out glyph)) wordBounds.X = glyph.HorizontalAdvance;
				
				// The comparison is strict, so a character that would make the width exactly
				// MaxWidth already wraps.
				if((size + wordBounds.X) < MaxWidth)
				{
					size += wordBounds.X;
					
					if(char.IsWhiteSpace(text[i]))
					{
						if(text[i] == '\n')
						{
							indexLastWord = i;
							lineWidth     = size;
							
							lineHeight    = heightLine;
							heightLine    = font.MinimumLineHeight;
							
							int indexNext = indexLastWord + 1;
							// The drawn range ends after the newline (i + 1), and the next line
							// starts right after it.
							DrawAlignedTextInScreenSpace(startIndexWord, Math.Min(indexNext, textDrawLength), destWord, lineWidth);
							
							startIndexWord = indexNext;
							
							destWord.X    = destination.X;
							
							if(lines > 0) destWord.Y += (int)font.LineSpacing;
							destWord.Y += (int)lineHeight;
							
							// Here lineWidth equals size, so size restarts at the newline's own
							// advance.
							size = size - lineWidth + wordBounds.X;
							
							heightLine = Math.Max(heightLine, wordBounds.Y);
							
							lines++;
						}
						else
						{
							// A space only records a break candidate: lineWidth includes the
							// space, and any characters after it move to the next line if wrapping
							// happens.
							indexLastWord = i;
							lineWidth     = size;
							lineHeight    = Math.Max(heightLine, wordBounds.Y);
							
							heightLine    = font.MinimumLineHeight;
						}
					}
				}
				else
				{
					// With MaxWidth 50 and each advance 10, "ab cd" reaches 30 at the space
					// (lineWidth 30, indexLastWord 2) and 40 at c, and d would make 50; so "ab "
					// is drawn and size becomes 40 - 30 + 10 = 20 for "cd".
					int indexNext = indexLastWord + 1;
					DrawAlignedTextInScreenSpace(startIndexWord, Math.Min(indexNext, textDrawLength), destWord, lineWidth);
					
					startIndexWord = indexNext;
					
					destWord.X     = destination.X;
					
					if(lines > 0) destWord.Y += (int)font.LineSpacing;
					destWord.Y += (int)lineHeight;
					
					size = size - lineWidth + wordBounds.X;
					
					heightLine = Math.Max(heightLine, wordBounds.Y);
					
					lines++;
				}
			}
			
			// The last line uses the running size as its width and is drawn up to textDrawLength.
			DrawAlignedTextInScreenSpace(startIndexWord, textDrawLength, destWord, size);
		}
		
		private void DrawAlignedTextInScreenSpace(int startIndex, int lastIndex, Rectangle destination, float width)
		{
			int offset = 0;
			
			switch(Alignment)
			{
				// Centring rounds half the free space: a 100-wide destination with a 61-wide line
				// gives Math.Round(19.5) = 20. Left alignment keeps an offset of 0.
				case HorizontalAlignment.Center: offset = (int)Math.Round((destination.Width - width) / 2.0f); break;
				case HorizontalAlignment.Right:  offset = (int)Math.Round(destination.Width - width);          break;
			}
			
			destination.X += offset;
			
			DrawTextInstanceInScreenSpace(startIndex, lastIndex - startIndex, Instance, destination);
		}
		
		public override Size CalculateHintSize()
		{
			SpriteFont font       = SpriteFont.Value;
			StringProxy text      = Text;
			
			int startIndexWord    = 0;
			int indexLastWord     = 0;
			Vector2 sizeText      = Vector2.Zero;
			
			float size            = 0.0f;
			float heightLine      = font.MinimumLineHeight;
			
			float lineWidth       = 0.0f;
			float lineHeight      = 0.0f;
			
			int lines             = 0;
			
			SpriteFont.Glyph glyph = null;
			
			int textLength = Math.Min(text.Length, MaxLength);
			for(int i = 0; i < textLength; i++)
			{
				Vector2 wordBounds = new Vector2(0, font.CalculateTextHeight(text, i, 1));
				
				if(font.TryGetGlyph(text[i], out glyph)) wordBounds.X = glyph.HorizontalAdvance;
				
				if((size + wordBounds.X) < MaxWidth)
				{
					// Unlike drawing, measuring adds CharacterSpacing before each character after
					// the first on a line.
					if(startIndexWord < i) size += font.CharacterSpacing;
					
					size += wordBounds.X;
					
					if(char.IsWhiteSpace(text[i]))
					{
						if(text[i] == '\n')
						{
							indexLastWord = i;
							lineWidth     = size;
							
							lineHeight    = heightLine;
							heightLine    = font.MinimumLineHeight;
							
							startIndexWord = indexLastWord + 1;
							
							sizeText.X = Math.Max(sizeText.X, lineWidth);
							
							// Line spacing is added only between lines, so the first line adds
							// just its height.
							if(lines > 0) sizeText.Y += font.LineSpacing;
							sizeText.Y += lineHeight;
							
							size = size - lineWidth + wordBounds.X;
							
							heightLine = Math.Max(heightLine, wordBounds.Y);
							
							lines++;
						}
						else
						{
							heightLine = Math.Max(heightLine, wordBounds.Y);
							
							indexLastWord = i;
							lineWidth     = size;
							lineHeight    = heightLine;
							
							heightLine    = font.MinimumLineHeight;
						}
					}
				}
				else
				{
					startIndexWord = indexLastWord + 1;
					
					sizeText.X = Math.Max(sizeText.X, lineWidth);
					
					if(lines > 0) sizeText.Y += font.LineSpacing;
					sizeText.Y += lineHeight;
					
					size = size - lineWidth + wordBounds.X;
					
					heightLine = Math.Max(heightLine, wordBounds.Y);
					
					lines++;
				}
			}
			
			// The unfinished last line counts toward width and height; the total is then scaled by
			// Instance.Scale and clamped to a Size.
			sizeText.X = Math.Max(sizeText.X, size);
			
			if(lines > 0) sizeText.Y += font.LineSpacing;
			sizeText.Y += heightLine;
			
			sizeText *= Instance.Scale;
			
			return sizeText.ToSizeClamped();
		}
		
		
		
		public int MaxWidth { get; set; }
		
		public HorizontalAlignment Alignment { get; set; }
		
		
		
		public int MaxLength { get; set; }
		
		public int MaxDrawLength { get; set; }
	}
}
