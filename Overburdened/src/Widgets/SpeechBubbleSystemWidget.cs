/*
 * Hosts speech bubbles across the whole logical screen. It adds a bubble when one is pushed and
 * removes it once its fade cycle reports finished. Pushing can first fade out the bubbles already
 * shown, so older lines give way gradually rather than vanishing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Overburdened.Components;
using SolvaRel.Assets;
using SolvaRel.Widgets;
using SolvaRel.Utility;

namespace Overburdened.Widgets
{
	public class SpeechBubbleSystemWidget : CompositeWidget<SpeechBubbleWidget, List<SpeechBubbleWidget>>
	{
		public const String DefaultName = "SpeechBubbleSystemWidget";
		private readonly List<SpeechBubbleWidget> finished = new List<SpeechBubbleWidget>();

		public SpeechBubbleSystemWidget()
		{
			this.Name = SpeechBubbleSystemWidget.DefaultName;
			this.AutoRefreshLayout = false;
			this.AbsoluteSize = OverburdenedGame.LogicalResolution;
		}

		public void PushSpeechBubble(SpeechBubbleWidget speechBubbleWidget, String speechId, Boolean fadeOutOthers = true)
		{
			// Removing first keeps a re-pushed bubble from being listed twice. It also keeps the
			// bubble out of the FadeOutAll call below.
			this.Remove(speechBubbleWidget);

			if (fadeOutOthers)
			{
				this.FadeOutAll();
			}

			this.Add(speechBubbleWidget);
			speechBubbleWidget.Activate(speechId);
		}

		public void FadeOutAll()
		{
			foreach (SpeechBubbleWidget widget in this.widgets)
			{
				widget.FadeInOut.StartFadeOut();
			}
		}

		/// <summary>
		/// Finished bubbles are gathered into a separate list and removed afterwards, because
		/// removing them while enumerating widgets would break that enumeration. The list is
		/// cleared so it can be reused on the next frame.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			foreach (SpeechBubbleWidget widget in this.widgets)
			{
				if (widget.FadeInOut.IsFinished)
				{
					this.finished.Add(widget);
				}
			}

			foreach (SpeechBubbleWidget widget in this.finished)
			{
				this.Remove(widget);
			}

			this.finished.Clear();
		}
	}
}
