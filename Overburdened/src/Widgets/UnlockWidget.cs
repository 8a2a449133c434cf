/*
 * Shows one unlock notice, a localized Unlocked label beside a bordered sprite, faded in and out
 * by a FadeInOutComponent. Activate loads the sprite and border, hides everything, refreshes the
 * layout and starts the fade. Each Update advances the fade and sets the label, sprite and border
 * colours from its completion. On Appear the colours are set fully visible; on Finished they go
 * transparent and the sprite is reset to the pixel texture with an empty sprite.
 * UnlockSystemWidget reads FadeInOut to know when the next notice may start.
 */
using System;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Overburdened.Components;
using Overburdened.Screens;

namespace Overburdened.Widgets
{
	public class UnlockWidget : ListWidget
	{
		public const string DefaultName = "UnlockWidget";

		private readonly FadeInOutComponent fadeInOut;

		public UnlockWidget(AssetProvider assets)
		{
			Name = DefaultName;
			AutoRefreshLayout = false;

			Alignment = Alignment.Center;

			MeasureTypes = MeasureTypes.WrapContent;
			Orientation = ListWidgetOrientation.Horizontal;
			ChildWidgetDistance = 12;
			Padding = new Padding( 12, 12, 8, 8 );

			var menuLabelsAsset = OverburdenedScreen.LoadLocalizedString( assets, "MenuLabels.resx", "Unlocked" );
			var fontAsset = assets.Load<SolvaRel.Graphics.SpriteFont>( AssetPaths.Fonts.FontLargeXml );
			UnlockedText = new TextWidget( new SpriteTextComponent( fontAsset, menuLabelsAsset, new Instance() ) ) { AutoRefreshLayout = false, Alignment = Alignment.CenterLeft };
			Add( UnlockedText );

			Asset<Texture2D> emptyTextureAsset = Pixel.Instance.Value.Texture;
			Add( SpriteWidget = new SpriteWidget( BorderedSprite = new BorderedSpriteComponent( emptyTextureAsset, emptyTextureAsset, new Instance() ) ) { AutoRefreshLayout = false, Alignment = Alignment.TopLeft } );

			BorderColor = Color.Transparent;

			fadeInOut = new FadeInOutComponent( TimeSpan.FromSeconds( 0.25 ), TimeSpan.FromSeconds( 1.5 ), TimeSpan.FromSeconds( 0.75 ) );
			fadeInOut.Appear += OnAppear;
			fadeInOut.Finished += OnFinished;
		}

		public void Activate(Asset<Texture2D> texture, Sprite sprite, Asset<Texture2D> borderTexture, Color borderColor)
		{
			Prepare( texture, sprite, borderTexture, borderColor );
			// Colours start transparent so the new sprite isn't shown before the fade's first
			// update.
			UpdateColors( Color.Transparent, Color.Transparent, Color.Transparent );
			// Layout is refreshed here because the new sprite can change the measured size.
			RefreshLayout();
			fadeInOut.Activate();
		}

		private void OnAppear()
		{
			Color fontColor = OverburdenedGame.Colors.Value["MenuFont"];
			UpdateColors( fontColor, Color.White, BorderColor );
		}

		private void OnFinished()
		{
			UpdateColors( Color.Transparent, Color.Transparent, Color.Transparent );
			Asset<Texture2D> emptyTextureAsset = Pixel.Instance.Value.Texture;
			Prepare( emptyTextureAsset, Sprite.Empty, emptyTextureAsset, Color.Transparent );
		}

		private void Prepare(Asset<Texture2D> texture, Sprite sprite, Asset<Texture2D> borderTexture, Color borderColor)
		{
			BorderedSprite.Texture = texture;
			BorderedSprite.Sprite = sprite;
			BorderedSprite.BordersTexture = borderTexture;
			// Only the full border colour is stored; Update derives the faded colour from it every
			// frame instead of overwriting it.
			BorderColor = borderColor;
		}

		public override void Update(GameTime gameTime)
		{
			fadeInOut.Update( gameTime );

			float completion = fadeInOut.Completion;

			// All three colours use the same completion, so label, sprite and border fade
			// together.
			Color fontColor = OverburdenedGame.Colors.Value["MenuFont"].MakeTransparent( completion );
			Color spriteColor = Color.White.MakeTransparent( completion );
			Color borderColor = BorderColor.MakeTransparent( completion );
			UpdateColors( fontColor, spriteColor, borderColor );
		}

		private void UpdateColors(Color fontColor, Color spriteColor, Color borderColor)
		{
			UnlockedText.GraphicSprite.Instance.Color = fontColor;
			BorderedSprite.Instance.Color = spriteColor;
			BorderedSprite.BorderColor = borderColor;
		}

		public FadeInOutComponent FadeInOut
		{
			get { return fadeInOut; }
		}

		private TextWidget UnlockedText { get; set; }
		private SpriteWidget SpriteWidget { get; set; }
		private BorderedSpriteComponent BorderedSprite { get; set; }

		/// <summary>
		/// Full border colour of the current notice, kept so each frame can derive the faded one.
		/// </summary>
		public Color BorderColor { get; private set; }
	}
}
