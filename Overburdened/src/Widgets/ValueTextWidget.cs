/*
 * A right-aligned number text that pulses when its value changes: StartValueChangeAnimation
 * restarts a quarter-second timer, and each Update scales the text up and back down while the
 * timer runs, refreshing the layout at every step.
 */
using System;
using System.Text;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Microsoft.Xna.Framework;

namespace Overburdened.Widgets
{
	public class ValueTextWidget : TextWidget
	{
		public const string DefaultName = "ValueTextWidget";

		private const float TextScaleChange = 0.75f;

		private readonly TimerComponent valueChangeTimer;

		public ValueTextWidget(Asset<SpriteFont> font)
			: base( InitializeText( font ) )
		{
			Name = DefaultName;
			Alignment = Alignment.CenterRight;
			valueChangeTimer = new TimerComponent( TimeSpan.FromSeconds( 0.25 ), false, OnValueChangeFinished, TimerComponent.AutoComplete.Stop );
		}

		private static SpriteTextComponent InitializeText(Asset<SpriteFont> font)
		{
			return new SpriteTextComponent( font, new StringBuilder( 2 ), new Instance { Scale = Wrapper.Wrap(Vector2.One) } );
		}

		public void StartValueChangeAnimation()
		{
			valueChangeTimer.Restart();
			RefreshTextScale( Vector2.One );
		}

		private void OnValueChangeFinished(TimerComponent t)
		{
			// Puts the scale back to 1 once the timer completes.
			RefreshTextScale( Vector2.One );
		}

		public override void Update(GameTime gameTime)
		{
			valueChangeTimer.Update( gameTime );

			if (valueChangeTimer.IsStarted)
			{
				Vector2 textScale = Vector2.One;

				// Doubling the completion splits the pulse into two halves: at completion 0.25
				// this gives 0.5, still in the eased growth towards scale 1.75, and the second
				// half eases back to 1.
				float valueChangeCompletion = valueChangeTimer.Completion * 2;
				if (valueChangeCompletion <= 1f)
				{
					textScale += Vector2.One * Ease.CubicOut( valueChangeCompletion, 0, TextScaleChange );
				}
				else
				{
					textScale += Vector2.One * Ease.CubicIn( valueChangeCompletion - 1f, TextScaleChange, 0f );
				}
				RefreshTextScale( textScale );
			}
		}

		private void RefreshTextScale(Vector2 scale)
		{
			GraphicSprite.Instance.Scale.Value = scale;
			RefreshLayout();
		}
	}
}
