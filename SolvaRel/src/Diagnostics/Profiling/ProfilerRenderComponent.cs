/*
 * Renders profiler graphs: for each profile in Profiles, a header line, then a bar chart of
 * recorded entries with horizontal measure lines and their labels to the right, followed by a gap
 * of ProfileDistance. DrawProfiles passes one position that each DrawProfile advances to the
 * bottom of what it drew. Each profile uses two SpriteBatch pairs: one for text, then one with a
 * scissor-enabled rasterizer, during which the device scissor rectangle is narrowed to the chart
 * and restored after End. The single StringBuilder text is refilled right before each use.
 * CalculateHintSize repeats the layout without drawing to report the space needed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SolvaRel.Framework;
using Math = System.Math;
using Size = SolvaRel.Utility.Size;
using SpriteFont = SolvaRel.Graphics.SpriteFont;

namespace SolvaRel.Diagnostics.Profiling
{
	public class ProfilerRenderComponent : SpriteGraphicComponent
	{
		//-----------------------------------------------------------------------------
		// Fields
		//-----------------------------------------------------------------------------
		private IGraphicsDeviceService graphicsDeviceService;
		private ProfilerAppearance appearance;
		private BlendState blendState = DefaultBlendState;
		private List<Profile> profiles;
		/// <summary>
		/// Reused for every string this class measures or draws, so its contents only mean
		/// something between a Prepare call and the next Clear.
		/// </summary>
		readonly StringBuilder text = new StringBuilder();
		/// <summary>
		/// Built in the constructor with scissor testing on; without it the ScissorRectangle set in
		/// DrawProfile would not clip the bars and lines.
		/// </summary>
		RasterizerState rasterizerState;
		//-----------------------------------------------------------------------------
		// Properties
		//-----------------------------------------------------------------------------
		public IGraphicsDeviceService GraphicsDeviceService
		{
			get { return this.graphicsDeviceService; }
			set { NonNullable.Set(ref this.graphicsDeviceService, value); }
		}

		public ProfilerAppearance Appearance
		{
			get { return this.appearance; }
			set { NonNullable.Set(ref this.appearance, value); }
		}

		public BlendState BlendState
		{
			get { return this.blendState; }
			set { NonNullable.Set(ref this.blendState, value); }
		}

		public List<Profile> Profiles
		{
			get { return this.profiles; }
			set { NonNullable.Set(ref this.profiles, value); }
		}
		//-----------------------------------------------------------------------------
		public static readonly BlendState DefaultBlendState = BlendState.NonPremultiplied;
		//-----------------------------------------------------------------------------
		/* ### Constructors ### */
		//-----------------------------------------------------------------------------
		public ProfilerRenderComponent()
			: this(Game.Instance.Services.GetService<IGraphicsDeviceService>(), 
			new ProfilerAppearance(), new List<Profile>())
		{
		}

		/// <summary>
		/// Overloads fill any omitted argument with a new ProfilerAppearance or an empty profile
		/// list; those without a graphics service fetch it from Game.Instance.Services, which must
		/// be set up by then.
		/// </summary>
		public ProfilerRenderComponent(IGraphicsDeviceService graphicsDeviceService)
			: this(graphicsDeviceService, new ProfilerAppearance(), new List<Profile>())
		{
		}

		public ProfilerRenderComponent(ProfilerAppearance appearance)
			: this(Game.Instance.Services.GetService<IGraphicsDeviceService>(), 
			appearance, new List<Profile>())
		{
		}

		public ProfilerRenderComponent(List<Profile> profiles)
			: this(Game.Instance.Services.GetService<IGraphicsDeviceService>(), 
			new ProfilerAppearance(), profiles)
		{
		}

		public ProfilerRenderComponent(IGraphicsDeviceService graphicsDeviceService, 
			ProfilerAppearance appearance, List<Profile> profiles)
		{
			this.GraphicsDeviceService = graphicsDeviceService;
			this.Appearance = appearance;
			this.Profiles = profiles;

			this.rasterizerState = new RasterizerState
			{
				ScissorTestEnable = true
			};
		}
		//-----------------------------------------------------------------------------
		/* ### Draw ### */
		//-----------------------------------------------------------------------------
		protected internal override void DrawInstance(GameTime gameTime, Instance instance)
		{
			DrawProfiles(instance.Position.Value.ToPoint());
		}

		protected internal override void DrawInstanceInScreenSpace(GameTime gameTime, Instance instance, Rectangle destination)
		{
			// Only the top-left of destination is used; the profiles keep their own sizes and are
			// not scaled to it.
			DrawProfiles(destination.Location);
		}
		//-----------------------------------------------------------------------------
		private void DrawProfiles(Point position)
		{
			// position is passed by ref, so after DrawProfile it holds that profile's bottom and
			// the gap is added on top. Example: a profile at Y 0 with a 16 px header and Height
			// 100 ends at 116, and the next starts at 116 plus ProfileDistance.
			foreach(var profile in Profiles)
			{
				DrawProfile(profile, ref position);
				position.Y += Appearance.ProfileDistance;
			}
		}

		private void DrawProfile(Profile profile, ref Point position)
		{
			var profileAppearance = Appearance.FindAppearance(profile);
			var profileBounds = CalculateProfileBounds(profile, profileAppearance, position);

			// Must run before the chart batch begins, since it opens and ends its own SpriteBatch
			// pair and moves profileBounds down by the header height.
			DrawProfileText(profile, ref profileBounds, profileAppearance);

			SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState, null, null, rasterizerState);

			// With Deferred sorting sprites reach the device only at End, so the scissor rectangle
			// set next applies to this whole batch; restoring it before End would leave the chart
			// unclipped.
			DrawRectangle(profileBounds, profileAppearance.ColorBack);

			var device = GraphicsDeviceService.GraphicsDevice;
			var previousScissor = device.ScissorRectangle;
			// Intersecting with the current scissor keeps any outer clipping instead of widening
			// it to the chart.
			device.ScissorRectangle = Rectangle.Intersect(profileBounds, previousScissor);

			DrawAllEntries(profile, profileBounds, profileAppearance);
			DrawMeasureLines(profile, profileBounds, profileAppearance);

			SpriteBatch.End();

			device.ScissorRectangle = previousScissor;

			// Bottom already includes the header shift, so the caller continues below the chart.
			position.Y = profileBounds.Bottom;
		}

		private void DrawProfileText(Profile profile, ref Rectangle profileBounds, ProfilerAppearance.ProfileAppearance profileAppearance)
		{
			var font = profileAppearance.SelectFont(this.Appearance);
			// Without a font neither the header nor the measure labels are drawn, and the chart
			// starts right at the incoming position.
			if(font.NotNull())
			{
				var fontValue = font.Value;
				PrepareHeaderText(profile, profileAppearance);

				SpriteBatch.Begin();

				DrawText(font, profileBounds.Location, profileAppearance.ColorText);
				profileBounds.Y += (int)Math.Floor(fontValue.CalculateTextHeight(text));

				// Labels are placed against the already shifted bounds, so they line up with the
				// measure lines drawn later.
				DrawMeasureText(font, profileBounds, profileAppearance);
				SpriteBatch.End();
			}
		}

		private void DrawMeasureText(Asset<SpriteFont> font, Rectangle profileBounds, ProfilerAppearance.ProfileAppearance profileAppearance)
		{
			foreach(var measureLine in profileAppearance.MeasureLines)
			{
				double line = (double)measureLine;
				// Lines above HeightInMilliseconds would fall above the chart; DrawMeasureLines
				// and CalculateHintSizeMeasureText apply the same test.
				if(line <= profileAppearance.HeightInMilliseconds)
				{
					PrepareMeasureText(line, profileAppearance);
					var position = CalculateMeasureTextPosition(line, font.Value.CalculateTextHeight(text), profileBounds, profileAppearance);
					DrawText(font, position, profileAppearance.ColorText);
				}
			}
		}

		private void DrawText(Asset<SpriteFont> font, Point position, Color color)
		{
			font.Value.DrawText(SpriteBatch, text, position.ToVector2(), color, Vector2.One, 0f, true);
		}

		private void DrawAllEntries(Profile profile, Rectangle profileBounds, ProfilerAppearance.ProfileAppearance profileAppearance)
		{
			// Columns are laid out so the last ends at the right edge. Width is capped by
			// ProfileMaxWidth, so extra columns start left of the chart and are cut by the
			// scissor: 60 entries of 3 px against a 150 px cap start 30 px left, hiding the oldest
			// 10.
			int entryPositionX = profileBounds.Right - profile.MaxEntries * profileAppearance.EntryWidth;

			// queueIndex runs from MaxEntries down to 1 and a column draws only measurements
			// holding at least that many entries, so 3 entries with MaxEntries 5 leave the two
			// leftmost columns empty. Each drawn column takes the front entry and re-adds it at
			// the end, so entries appear oldest to newest left to right, and a queue holding no
			// more than MaxEntries ends in its original order.
			for(int queueIndex = profile.MaxEntries; queueIndex > 0; --queueIndex)
			{
				int entryPositionY = profileBounds.Bottom;
				foreach(var group in profile.Groups)
				{
					DrawGroupEntry(group, queueIndex, entryPositionX, ref entryPositionY, profileAppearance);
				}
				entryPositionX += profileAppearance.EntryWidth;
			}
		}

		private void DrawGroupEntry(Profile.Group group, int index, int entryPositionX, ref int entryPositionY, ProfilerAppearance.ProfileAppearance profileAppearance)
		{
			var groupAppearance = profileAppearance.FindAppearance(group);

			var default_ = group.Default;
			// The default measurement is drawn from the group's base into its own offset, while
			// the named measurements stack from the same base and, drawn later, cover the default
			// bar.
			int offsetY = entryPositionY;
			DrawMeasurementEntry(default_, index, entryPositionX, ref offsetY, profileAppearance, groupAppearance);

			foreach(var measurement in group.Measurements)
			{
				DrawMeasurementEntry(measurement, index, entryPositionX, ref entryPositionY, profileAppearance, groupAppearance);
			}

			// The next group starts on top of the default bar, so the default's height alone
			// decides where it begins.
			entryPositionY = offsetY;
		}

		private void DrawMeasurementEntry(Profile.Group.Measurement measurement, int index, int positionX, ref int positionY, 
			ProfilerAppearance.ProfileAppearance profileAppearance, ProfilerAppearance.ProfileAppearance.GroupAppearance groupAppearance)
		{
			if(measurement.Entries.Count >= index)
			{
				var entryTime = measurement.Entries.Dequeue();
				var timeSpan = entryTime;
				int entryHeight = CalculateEntryHeight(timeSpan.TotalMilliseconds, profileAppearance);

				// Screen Y grows downward, so the bar's top moves up by its height.
				positionY -= entryHeight;

				var color = groupAppearance.FindColor(measurement);
				DrawRectangle(new Rectangle(positionX, positionY, profileAppearance.EntryWidth, entryHeight), color);
				measurement.Entries.Enqueue(entryTime);
			}
		}

		private void DrawMeasureLines(Profile profile, Rectangle profileBounds, ProfilerAppearance.ProfileAppearance profileAppearance)
		{
			foreach(var measureLine in profileAppearance.MeasureLines)
			{
				double line = (double)measureLine;
				if(line <= profileAppearance.HeightInMilliseconds)
				{
					int entryHeight = CalculateEntryHeight(line, profileAppearance);
					// A 1 px rectangle across the chart at the height an entry of that many
					// milliseconds would reach.
					DrawLine(profileBounds.X, profileBounds.Bottom - entryHeight, 
						profileBounds.Width, profileAppearance.ColorMeasureLines);
				}
			}
		}

		private void DrawRectangle(Rectangle destinationRectangle, Color color)
		{
			// The shared 1x1 white pixel is stretched to the destination and tinted with color.
			SpriteBatch.Draw(Pixel.Instance.Value.Texture, destinationRectangle, color);
		}

		private void DrawLine(int x, int y, int width, Color color)
		{
			DrawRectangle(new Rectangle(x, y, width, 1), color);
		}
		//-----------------------------------------------------------------------------
		public static void AppendMillisec(StringBuilder text, double millisec, int decimalPlaces = 2, char decimalSign = ',')
		{
			// Whole values print with no decimals; otherwise the value is cut, not rounded, to
			// decimalPlaces. Example: 16.667 with 2 places prints "16,66". The fraction is
			// zero-padded, so 1.05 prints "1,05".
			int millisecInt = (int)millisec;
			// The int cast drops the fraction, so equality means millisec is whole.
			if(millisecInt == millisec)
			{
				text.Append(millisecInt);
			}
			else
			{
				int pow10 = (int)Math.Pow(10, decimalPlaces);
				// Converted to decimal before scaling: 0.29 times 100 in double is just below 29
				// and would truncate to 28, while the decimal keeps 0.29 and gives 29.
				millisecInt = (int)((decimal)millisec * pow10);
				text.Append(millisecInt / pow10);
				text.Append(decimalSign);
				text.Append((millisecInt % pow10).ToString().PadLeft(decimalPlaces, '0'));
			}
		}

		private void PrepareHeaderText(Profile profile, ProfilerAppearance.ProfileAppearance profileAppearance)
		{
			// Taken before Clear and also handed to a custom builder, so both formats show the
			// same value.
			var currentEntryTime = profile.CalculateCurrentEntryTime();
			text.Clear();

			// A HeaderTextBuilder replaces the default of name, a space and the current entry time
			// in milliseconds.
			if(profileAppearance.HeaderTextBuilder != null)
			{
				profileAppearance.HeaderTextBuilder(text, profile, currentEntryTime);
			}
			else
			{
				text.Append(profile.Name);
				text.Append(' ');
				AppendMillisec(text, currentEntryTime.TotalMilliseconds);
			}
		}

		private void PrepareMeasureText(double measureLine, ProfilerAppearance.ProfileAppearance profileAppearance)
		{
			text.Clear();

			if(profileAppearance.MeasureTextBuilder != null)
			{
				profileAppearance.MeasureTextBuilder(text, measureLine);
			}
			else
			{
				AppendMillisec(text, measureLine);
			}
		}

		private Rectangle CalculateProfileBounds(Profile profile, ProfilerAppearance.ProfileAppearance profileAppearance, Point position)
		{
			// One EntryWidth per possible entry, capped at ProfileMaxWidth; Height covers the
			// chart only, the header is added by callers.
			int width = Math.Min(profile.MaxEntries * profileAppearance.EntryWidth, (int)Appearance.ProfileMaxWidth);
			return new Rectangle(position.X, position.Y, width, profileAppearance.Height);
		}

		private Point CalculateMeasureTextPosition(double measureLine, float textHeight, Rectangle profileBounds, ProfilerAppearance.ProfileAppearance profileAppearance)
		{
			int lineHeight = CalculateEntryHeight(measureLine, profileAppearance);

			// Ceiling before the integer halving: text 15.2 px high gives 16 and a half of 8,
			// centering the label on its line.
			int halfTextHeight = (int)Math.Ceiling(textHeight) / 2;

			return new Point(profileBounds.Right + profileAppearance.MeasureTextDistance,
				profileBounds.Bottom - lineHeight - halfTextHeight);
		}

		private int CalculateEntryHeight(double entryHeight, ProfilerAppearance.ProfileAppearance profileAppearance)
		{
			// Height spans HeightInMilliseconds. Example: Height 100 and HeightInMilliseconds 33.3
			// turn 16.67 ms into 50.06, rounded to 50 px.
			return (int)Math.Round(profileAppearance.Height * (entryHeight / profileAppearance.HeightInMilliseconds));
		}
		//-----------------------------------------------------------------------------
		public override Size CalculateHintSize()
		{
			var result = Size.Zero;

			int bottom = 0;
			var last = Profiles.Count - 1;
			for(int i = 0; i <= last; i++)
			{
				var profile = Profiles[i];
				var profileHintSize = CalculateHintSizeProfile(profile, ref bottom);
				result.ExpandWidthToFit(profileHintSize.Width);
				result.Height += profileHintSize.Height;

				bottom += Appearance.ProfileDistance;

				// Every profile but the last raises the height to bottom, which counts the
				// following gap, so gaps appear only between profiles. Example: two 116 px
				// profiles with ProfileDistance 10 give 116, raised to 126, then 242.
				if(i < last)
				{
					result.ExpandHeightToFit(bottom);
				}
			}

			return result;
		}

		private Size CalculateHintSizeProfile(Profile profile, ref int bottom)
		{
			var result = Size.Zero;

			var profileAppearance = Appearance.FindAppearance(profile);
			// Laid out at the origin, so Bottom ends up as the profile's own height including the
			// header.
			var profileBounds = CalculateProfileBounds(profile, profileAppearance, Point.Zero);
			var font = profileAppearance.SelectFont(this.Appearance);
			if(font.NotNull())
			{
				PrepareHeaderText(profile, profileAppearance);

				var textSize = font.Value.CalculateTextSize(text, true);
				result.ExpandWidthToFit((int)textSize.X);

				profileBounds.Y += (int)textSize.Y;

				var measureTextSize = CalculateHintSizeMeasureText(font, profileBounds, profileAppearance);

				result.ExpandToFit(profileBounds.Width, profileBounds.Bottom);
				// Measure labels reach past the chart's right edge and, for a line at zero, half a
				// text height below it.
				result.ExpandToFit(measureTextSize);
			}
			else
			{
				result = profileBounds.CalculateSizeClamped();
			}

			// Adds this profile's height with header to the caller's running bottom.
			bottom += profileBounds.Bottom;

			return result;
		}

		private Size CalculateHintSizeMeasureText(Asset<SpriteFont> font, Rectangle profileBounds, 
			ProfilerAppearance.ProfileAppearance profileAppearance)
		{
			var result = Size.Zero;

			foreach(var measureLine in profileAppearance.MeasureLines)
			{
				double line = (double)measureLine;
				if(line <= profileAppearance.HeightInMilliseconds)
				{
					PrepareMeasureText(line, profileAppearance);
					var textSize = font.Value.CalculateTextSize(text, true);
					var position = CalculateMeasureTextPosition(line, textSize.Y, profileBounds, profileAppearance);
					result.ExpandToFit(position.X + (int)textSize.X, position.Y + (int)textSize.Y);
				}
			}

			return result;
		}
		//-----------------------------------------------------------------------------
	}
}
