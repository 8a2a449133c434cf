using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Xunit;

using SpriteFont = SolvaRel.Graphics.SpriteFont;

namespace Overburdened.Tests.Widgets
{
	public sealed class ListWidgetTests : IDisposable
	{
		private readonly AssetRepository assets = new AssetRepository(GameSession.DataFolder());
		private readonly KeyboardDevice keyboard = new KeyboardDevice();

		public void Dispose ()
		{
			assets.Dispose();
		}

		/// <summary>Simulates a keyboard frame with the given keys held.</summary>
		private void Hold (params Keys[] keys)
		{
			var inputDeviceEvent = new InputDeviceEvent();
			foreach (Keys key in keys)
				inputDeviceEvent.DefaultDeviceEvents.ButtonEvents.Add(new InputButtonEvent((int)key));
			keyboard.Simulate(inputDeviceEvent);
		}

		[Fact]
		public void ListMovesFocusAndSelectsWithTheMenuControlsAndPlaysTheEffects ()
		{
			WidgetControls controls = assets.Load<WidgetControls>("MenuControls.xml");
			controls.Up.Keyboard = controls.Down.Keyboard = controls.Select.Keyboard = keyboard;
			string played = "";
			var style = new WidgetStyle
			{
				Controls = controls,
				Effects = new WidgetEffects
				{
					Down = new Triggerable(() => played += "down "),
					Select = new Triggerable(() => played += "select "),
					HandoverFailed = new Triggerable(() => played += "failed ")
				}
			};
			var list = new ListWidget(style) { AutoRefreshLayout = false, FocusCyclic = false };
			int selected = -1;
			for (int i = 0; i < 2; i++)
			{
				int index = i;
				list.Add(new Widget(style) { AutoRefreshLayout = false, Select = () => { selected = index; return true; } });
			}
			list.RequestFocus();
			Assert.Equal(0, list.FocusedIndex);

			Hold(Keys.Down);
			list.HandleInput(new GameTime());
			Assert.Equal(1, list.FocusedIndex);

			// The last entry has nothing below it, and the list does not cycle.
			Hold();
			Hold(Keys.Down);
			list.HandleInput(new GameTime());
			Assert.Equal(1, list.FocusedIndex);

			Hold(Keys.Enter);
			Assert.True(list.HandleInput(new GameTime()));
			Assert.Equal(1, selected);
			Assert.Equal("down failed select ", played);
		}
	}

	/// <summary>
	/// Text sprites draw with the sprite batch of a running engine game.
	/// </summary>
	public sealed class TextWidgetTests : IDisposable
	{
		private readonly SolvaRel.Game game = new SolvaRel.Game();
		private readonly Texture2D texture;

		public TextWidgetTests ()
		{
			game.RunOneFrame();
			texture = new Texture2D(game.GraphicsDevice, 1, 1);
		}

		public void Dispose ()
		{
			texture.Dispose();
			game.Dispose();
		}

		[Fact]
		public void TextWidgetIsMeasuredByItsTextAndPlacedInsideItsPadding ()
		{
			// Each of the four characters takes the 5x7 placeholder glyph.
			var font = new SpriteFont(texture.Wrap(null)) { PlaceholderGlyph = new SpriteFont.Glyph(new Rectangle(0, 0, 5, 7)) };
			var text = new TextWidget(new SpriteTextComponent(font.Wrap(null), "abcd"))
			{
				AutoRefreshLayout = false,
				Alignment = Alignment.BottomCenter,
				Padding = new Padding(3, 5, 2, 4)
			};

			text.RefreshLayout(MeasureConstraints.None, new Rectangle(10, 20, 100, 50));
			// Centred between 13 and 105, with its bottom 4 above the bottom at 70.
			Assert.Equal(new Rectangle(49, 59, 20, 7), text.Bounds);
			Assert.Equal(new Size(28, 13), text.PaddedMeasuredSize);

			// The width may not exceed what the padding leaves of 24, the height takes all of 50.
			text.RefreshLayout(new MeasureConstraints(MeasureConstraint.Maximum, MeasureConstraint.Exact), new Rectangle(10, 20, 24, 50));
			Assert.Equal(new Rectangle(13, 22, 16, 44), text.Bounds);
		}
	}
}
