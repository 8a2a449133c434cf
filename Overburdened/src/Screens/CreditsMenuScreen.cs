/*
 * Builds the credits menu: a titled frame holds a book whose left page lists link entries and a
 * Back entry, and whose right page shows the credit text. Selecting a link entry hands its URL to
 * the operating system shell, and if starting that process throws, the entry plays its failure
 * effect. OnEnter assembles the whole tree after base.OnEnter, refreshes the layout once, and
 * makes the frame both root widget and root drawable.
 */
using System;
using SolvaRel.Graphics;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Microsoft.Xna.Framework.Input;

namespace Overburdened.Screens
{
    public class CreditsMenuScreen : MenuScreen
    {
		protected override void OnEnter()
		{
			base.OnEnter();

			var rootWidget = CreateTitledFrameWidget();
			CreateBookHeaderWidget("HeaderCredits");

			var backWidget = CreateMenuLabelWidget("Back", Back);

			var leftWidget = CreateMenuListWidget();
			leftWidget.Add(CreateGotoSiteWidget("YouTube", "https://www.youtube.com/channel/example-channel"));
			leftWidget.Add(CreateGotoSiteWidget("Twitter", "https://twitter.com/example_dev"));
			leftWidget.Add(CreateGotoSiteWidget("Website", "https://studio.example/about/"));
			leftWidget.Add(CreateGotoSiteWidget("Email", "mailto:contact@studio.example"));
			leftWidget.Add(backWidget);
			leftWidget.FocusedWidgetDecorator = CreateMenuFocusedWidgetDecorator();
			// Back starts with focus, so the cursor opens on it rather than on the first link.
			backWidget.RequestFocus();

			BookWidget.PageA.Add(leftWidget);
			BookWidget.PageB.Add(CreateCreditsTooltipWidget());

			rootWidget.Add(BookWidget);
			rootWidget.Add(CreateBackInputWidget());
			// Layout is refreshed once, after the book and the back-input widget have both been
			// added.
			rootWidget.RefreshLayout();

			var rootDrawable = rootWidget;
			RootWidget = rootWidget;
			RootDrawable = rootDrawable;
    	}

		private Widget CreateGotoSiteWidget(string labelKey, string url)
		{
			var label = CreateMenuLabelWidget(labelKey, null);
			// The lambda captures the label itself, so a failure plays its effect on the entry
			// that was actually selected.
			label.Select = () => TryGotoSite(label, url);
			return label;
		}

		private bool TryGotoSite(Widget widget, string url)
		{
			var p = new System.Diagnostics.Process();
			try
			{
				// With shell execute on, a web address or mailto target opens in its registered
				// handler instead of being run as a program.
				p.StartInfo.UseShellExecute = true;
				p.StartInfo.FileName = url;
				// Returns what Start reports; any exception is caught below and turned into false
				// plus the visual effect.
				return p.Start();
			}
			catch (Exception)
			{
				widget.Style.Effects.HandoverFailed.Trigger();
				return false;
			}
		}


		public static Widget CreateCreditsTooltipWidget()
		{
			// Fixed width of 114 with height filling the parent; entries stack vertically and are
			// centred, 4 apart, below 16 of top padding.
			var rootWidget = new ListWidget
			{
				AutoRefreshLayout = false,
				MeasureTypes = new MeasureTypes(MeasureType.Absolute, MeasureType.FillParent),
				AbsoluteSize = new SolvaRel.Utility.Size(114, 0),
				Alignment = Alignment.TopCenter,
				Padding = Padding.ForTop(16),
				Orientation = ListWidgetOrientation.Vertical,
				ChildWidgetDistance = 4,
			};

			rootWidget.Add(CreateCreditsTooltipEntryWidget("CreditsTooltipDevelopedBy"));
			rootWidget.Add(CreateCreditsTooltipTitleEntryWidget("CreditsTooltipName"));
			rootWidget.Add(CreateCreditsTooltipTitleEntryWidget("CreditsTooltipCompany"));

			// Only the thanks line passes true for the constraint flag, and it gets 4 of extra top
			// padding to set it apart.
			var thanksWidget = CreateCreditsTooltipEntryWidget("CreditsTooltipThanks", true);
			thanksWidget.Padding = Padding.ForTop(4);
			rootWidget.Add(thanksWidget);

			return rootWidget;
		}

		private static TextWidget CreateCreditsTooltipEntryWidget(string labelKey, bool constraint = false)
		{
			var widget = CreateMenuTextWidgetSmall(labelKey, null, constraint);
			widget.Alignment = Alignment.TopCenter;
			return widget;
		}

		private static TextWidget CreateCreditsTooltipTitleEntryWidget(string labelKey)
		{
			var widget = CreateCreditsTooltipEntryWidget(labelKey);
			// Title entries reuse the plain entry setup and only swap in the title font.
			widget.GraphicSprite.SpriteFont = OverburdenedGame.TitleFont;
			return widget;
		}
    }
}
