/*
 * Shows one localized line of speech inside a nine-patch bubble anchored above or below a screen
 * point. The bubble fades in over 0.25 s, stays for 2 s and fades out over 1 s. Callers position
 * it with PositionOnTopOf or PositionToBottomOf, then call Activate with a speech key. Each Update
 * advances the fade component and recolors the bubble and text by its completion. Positioning also
 * gives the fade component an auto-hide region measured in dungeon tiles.
 */
using System;
using Microsoft.Xna.Framework;
using Overburdened.Components;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;

namespace Overburdened.Widgets
{
	public class SpeechBubbleWidget : CompositeWidget
	{
		/// <summary>
		/// Half a tile vertically, so the bubble anchor sits that far above or below the given
		/// point.
		/// </summary>
		public static readonly Vector2 DefaultPositionOffset = new Vector2(0, DungeonComponent.TileDimensionsHalf.Y);
		public static readonly TimeSpan DefaultAppearInterval = TimeSpan.FromSeconds(0.25);
		public static readonly TimeSpan DefaultVisibleInterval = TimeSpan.FromSeconds(2);
		public static readonly TimeSpan DefaultDisappearInterval = TimeSpan.FromSeconds(1);

		public const String DefaultName = "SpeechBubbleWidget";

		private CompositeWidget ContainerWidget { get; set; }
		private NinePatchSpriteComponent NinePatchGraphic { get; set; }
		private TextWidget NameWidget { get; set; }

		public FadeInOutComponent FadeInOut { get; private set; }
		private FallbackStringTable SpeechTable { get; set; }

		public SpeechBubbleWidget(AssetProvider assets, PlayerComponent player = null)
		{
			this.Name = SpeechBubbleWidget.DefaultName;
			this.AutoRefreshLayout = false;
			this.Alignment = Alignment.Absolute;

			var widgetsSpriteSheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml, throwIfNotFound: false);

			// Gets its own Instance so UpdateColors can change this bubble's color without
			// affecting others.
			this.NinePatchGraphic = new NinePatchSpriteComponent(
				widgetsSpriteSheet, "SpeechBubble",
				new Instance());

			this.ContainerWidget = new CompositeWidget
			{
				AutoRefreshLayout = false,
				Alignment = Alignment.BottomCenter,
				MeasureTypes = MeasureTypes.WrapContent,
				Graphic = this.NinePatchGraphic,
			};

			this.Add(this.ContainerWidget);

			this.NameWidget = new TextWidget(new ConstrainedSpriteTextComponent(OverburdenedGame.DefaultFont, 100, new Instance()))
			{
				Padding = Padding.ForTopLeft(1, 6),
				Alignment = Alignment.Center,
			};

			this.ContainerWidget.Add(this.NameWidget);

			this.FadeInOut = new FadeInOutComponent(
				timeAppear: SpeechBubbleWidget.DefaultAppearInterval,
				timeVisible: SpeechBubbleWidget.DefaultVisibleInterval,
				timeDisappear: SpeechBubbleWidget.DefaultDisappearInterval)
			{
				Player = player,
			};

			Settings settings = Settings.Instance.Value;

			this.SpeechTable = FallbackStringTable.Load(assets, "Speech.resx");
		}

		/// <summary>
		/// Bottom-center alignment makes the bubble grow upward from the anchor. The hide region is
		/// recomputed because it depends on that alignment.
		/// </summary>
		public void PositionOnTopOf(Vector2 screenPosition)
		{
			this.AbsolutePositionF = screenPosition - SpeechBubbleWidget.DefaultPositionOffset;
			this.ContainerWidget.Alignment = Alignment.BottomCenter;
			this.UpdateFadeAutoHideRegion();
		}

		public void PositionToBottomOf(Vector2 screenPosition)
		{
			this.AbsolutePositionF = screenPosition + SpeechBubbleWidget.DefaultPositionOffset;
			this.ContainerWidget.Alignment = Alignment.TopCenter;
			this.UpdateFadeAutoHideRegion();
		}

		/// <summary>
		/// Converts the anchor to whole tiles relative to the dungeon origin and shifts it 2 tiles
		/// left to center the 5-wide region. For bubbles above the point it also shifts the region
		/// 3 tiles up to cover them. For example, an anchor 7 tiles right and 10 down with
		/// bottom-center alignment yields a region at (5,7) sized 5×3.
		/// </summary>
		private void UpdateFadeAutoHideRegion()
		{
			Vector2 delta = this.AbsolutePositionF - DungeonComponent.InstancePosition;
			Point position = new Point((Int32)(delta.X / DungeonComponent.TileDimensions.X), (Int32)(delta.Y / DungeonComponent.TileDimensions.Y));

			position.X -= SpeechBubbleWidget.WorldGridSizeWidthHalf;
			if (this.ContainerWidget.Alignment == Alignment.BottomCenter)
			{
				position.Y -= SpeechBubbleWidget.WorldGridSize.Height;
			}

			this.FadeInOut.AutoHideRegion = new Rectangle(position.X, position.Y,
				SpeechBubbleWidget.WorldGridSize.Width, SpeechBubbleWidget.WorldGridSize.Height);
		}

		/// <summary>
		/// The layout is refreshed right after the text changes so the bubble fits the new line.
		/// Reactivation restarts the fade and applies its current colors. Plain activation starts
		/// the bubble fully transparent.
		/// </summary>
		public void Activate(String speechId, Boolean reactivate = true)
		{
			this.NameWidget.Text = this.SpeechTable.GetString(speechId);
			this.RefreshLayout();

			if (reactivate)
			{
				this.FadeInOut.Reactivate();
				this.UpdateFadeInOutColors();
			}

			else
			{
				this.FadeInOut.Activate();
				this.UpdateColors(Color.Transparent, Color.Transparent);
			}
		}

		/// <summary>
		/// The fade is advanced before recoloring, so the colors always match this frame's
		/// completion.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			this.FadeInOut.Update(gameTime);
			this.UpdateFadeInOutColors();
		}

		private void UpdateFadeInOutColors()
		{
			Single completion = this.FadeInOut.Completion;
			Color menuFontColor = OverburdenedGame.Colors.Value["MenuFont"];

			// The same completion value fades the white bubble and the menu-font text together.
			this.UpdateColors(Color.White.MakeTransparent(completion), menuFontColor.MakeTransparent(completion));
		}

		private void UpdateColors(Color color, Color font)
		{
			this.NinePatchGraphic.Instance.Color = color;
			this.NameWidget.GraphicSprite.Instance.Color = font;
		}

		/// <summary>
		/// The hide region is 5 tiles wide and 3 tall. 2 is the integer half of that width.
		/// </summary>
		private static readonly Size WorldGridSize = new Size(5, 3);
		private static readonly Int32 WorldGridSizeWidthHalf = 2;
	}
}
