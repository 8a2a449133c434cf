/*
 * Shows a sequence of sprites from one sprite sheet, holding each for a while and then crossfading
 * to the next, looping back to the first after the last. Two bordered sprite layers share the
 * widget's bounds: GraphicSprite holds the current key and GraphicOverlay the following one. The
 * visible timer and the fade timer hand control to each other, so the cycle runs visible, then
 * fade, then visible again. Update drives both timers and sets the layer colours, and the
 * CurrentSpriteIndex setter keeps the two layers on consecutive keys.
 */
using System;
using System.Collections.ObjectModel;

using Microsoft.Xna.Framework;

using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;

using Overburdened.Components;

namespace Overburdened.Widgets
{
	public class SpriteCycleWidget : Widget
	{
		public const string DefaultName = "SpriteCycleWidget";

		public readonly ReadOnlyCollection<string> SpriteKeys;

		private int currentSpriteIndex;

		private readonly TimerComponent timerVisible;
		private readonly TimerComponent timerFade;

		public SpriteCycleWidget(Asset<SpriteSheet> spriteSheet, Asset<Microsoft.Xna.Framework.Graphics.Texture2D> bordersTexture, string[] spriteKeys)
		{
			Name = DefaultName;
			AutoRefreshLayout = false;

			MeasureTypes = MeasureTypes.WrapContent;
			Alignment = Alignment.TopLeft;

			// Both layers start on the first key, so an empty key array fails here. Setting
			// CurrentSpriteIndex at the end of the constructor moves the overlay on to the
			// following key.
			GraphicSprite = new BorderedSpriteComponent(spriteSheet, bordersTexture, spriteKeys[0], new Instance());
			GraphicOverlay = new BorderedSpriteComponent(spriteSheet, bordersTexture, spriteKeys[0], new Instance());
			UpdateColor(GraphicSprite, Color.White);
			UpdateColor(GraphicOverlay, Color.Transparent);

			SpriteKeys = Array.AsReadOnly(spriteKeys);

			timerFade = new TimerComponent(TimeSpan.FromSeconds(1), false, OnFadeFinished, TimerComponent.AutoComplete.Stop);
			timerVisible = new TimerComponent(TimeSpan.FromSeconds(1.75), true, OnVisibleFinished, TimerComponent.AutoComplete.Stop);

			CurrentSpriteIndex = 0;
		}

		private void OnFadeFinished(TimerComponent t)
		{
			// At the end of a fade the overlay is fully shown. Stepping the index gives the base
			// layer that same key and moves the overlay on, so the swap back to opaque white and
			// transparent shows no jump.
			CurrentSpriteIndex++;
			UpdateColor(GraphicSprite, Color.White);
			UpdateColor(GraphicOverlay, Color.Transparent);
			timerVisible.Restart();
		}

		private void OnVisibleFinished(TimerComponent t)
		{
			timerFade.Restart();
		}

		// This should technically be measured from the border texture actually (because of the
		// overlapping nine path borders), but its close enough this way.
		protected override Size MeasureContents(MeasureConstraints constraints, Size size)
		{
			Size s = GraphicSprite.CalculateHintSize();
			s.ExpandToFit(GraphicOverlay.CalculateHintSize());
			return s;
		}

		public override void Update(GameTime gameTime)
		{
			if (timerFade.IsStarted)
			{
				// During a fade the overlay gets Completion c and the base layer 1 - c, so the two
				// always sum to one.
				float c = timerFade.Completion;
				UpdateColor(GraphicOverlay, Color.White.MakeTransparent(c));
				UpdateColor(GraphicSprite, Color.White.MakeTransparent(1.0f - c));
			}

			// Colours are set before the timers advance, so each frame uses the previous frame's
			// completion.
			timerFade.Update(gameTime);
			timerVisible.Update(gameTime);
		}

		private void UpdateColor(BorderedSpriteComponent spriteComponent, Color color)
		{
			spriteComponent.Instance.Color = color;
			spriteComponent.BorderColor = color;
		}

		private void UpdateSprite(BorderedSpriteComponent spriteComponent, int index)
		{
			SpriteSheetSource cs = spriteComponent.Source;
			spriteComponent.Source = new SpriteSheetSource(cs.SpriteSheet, SpriteKeys[index]);
		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);

			Microsoft.Xna.Framework.Rectangle b = Bounds;

			GraphicSprite.DrawInScreenSpace(gameTime, b);
			GraphicOverlay.DrawInScreenSpace(gameTime, b);
		}

		private BorderedSpriteComponent GraphicSprite { get; set; }
		private BorderedSpriteComponent GraphicOverlay { get; set; }

		public int CurrentSpriteIndex
		{
			get
			{
				return currentSpriteIndex;
			}
			set
			{
				// With three keys, setting 3 wraps to 0 and the overlay gets key 1. Setting 2
				// gives the overlay (2 + 1) % 3 = 0.
				currentSpriteIndex = value.Modulo(SpriteKeys.Count);
				UpdateSprite(GraphicSprite, currentSpriteIndex);
				UpdateSprite(GraphicOverlay, (currentSpriteIndex + 1) % SpriteKeys.Count);
			}
		}
	}
}
