/*
 * Builds the main menu: a titled frame holding the book widget, whose first page lists seven
 * entries, each paired with a tooltip through PreparePageBSwapperWidget. Most entries open a
 * sub-menu by state name through EnterSubMenu, while Story goes through EnterStoryPlay and Exit
 * calls ExitGame. Every widget is created anew on each OnEnter, which runs the base setup first
 * and ends by making the frame the screen's root widget, drawable and updateable.
 */
using System;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using SolvaRel.Utility;
using Overburdened.Widgets;

namespace Overburdened.Screens
{
    /// <summary>
    /// The main menu screen.
    /// </summary>
    public class MainMenuScreen : MenuScreen
    {
        #region public

        protected override void OnEnter()
        {
            // BookWidget is used below but not created in this method, so the base setup has to
            // run before anything else.
            base.OnEnter();

            CompositeWidget frameWidget;
            frameWidget = CreateTitledFrameWidget();

            CreateBookHeaderWidget("HeaderMainMenu");

            TextWidget startWidget;
            // Each label is built with the action run when it is chosen, and the action returns
            // bool; the lambdas pass the sub-menu's state name to EnterSubMenu.
            startWidget = CreateMenuLabelWidget("Start", () => EnterSubMenu("StartMenu"));

            TextWidget startTooltip;
            startTooltip = CreateTooltipWidget("StartTooltip");

            TextWidget optionsWidget;
            optionsWidget = CreateMenuLabelWidget("Options", () => EnterSubMenu("OptionsMenu"));

            TextWidget optionsTooltip;
            optionsTooltip = CreateTooltipWidget("OptionsTooltip");

            TextWidget helpWidget;
            helpWidget = CreateMenuLabelWidget("Help", () => EnterSubMenu("HelpMenu"));

            TextWidget helpTooltip;
            helpTooltip = CreateTooltipWidget("HelpTooltip");

            TextWidget storyWidget;
            storyWidget = CreateMenuLabelWidget("Story", EnterStoryPlay);

            TextWidget storyTooltip;
            storyTooltip = CreateTooltipWidget("StoryTooltip");

            TextWidget progressWidget;
            progressWidget = CreateMenuLabelWidget("Progress", () => EnterSubMenu("ProgressMenu"));

            TextWidget progressTooltip;
            progressTooltip = CreateTooltipWidget("ProgressTooltip");

            TextWidget creditsWidget;
            creditsWidget = CreateMenuLabelWidget("Credits", () => EnterSubMenu("CreditsMenu"));

            TextWidget creditsTooltip;
            creditsTooltip = CreateTooltipWidget("CreditsTooltip");

            TextWidget exitWidget;
            exitWidget = CreateMenuLabelWidget("Exit", ExitGame);

            TextWidget exitTooltip;
            exitTooltip = CreateTooltipWidget("ExitTooltip");

            ListWidget bookListWidget;
            bookListWidget = CreateMenuListWidget();
            // Spacing and padding are set here for this list only; the options menu keeps whatever
            // CreateMenuListWidget gives.
            bookListWidget.ChildWidgetDistance = 3;
            bookListWidget.Padding = Padding.ForTopLeft(12, 6);
            // Each entry pairs a label with its tooltip, and the order of these calls is the order
            // of the entries in the list.
            bookListWidget.Add(PreparePageBSwapperWidget(startWidget, startTooltip));
            bookListWidget.Add(PreparePageBSwapperWidget(optionsWidget, optionsTooltip));
            bookListWidget.Add(PreparePageBSwapperWidget(helpWidget, helpTooltip));
            bookListWidget.Add(PreparePageBSwapperWidget(storyWidget, storyTooltip));
            bookListWidget.Add(PreparePageBSwapperWidget(progressWidget, progressTooltip));
            bookListWidget.Add(PreparePageBSwapperWidget(creditsWidget, creditsTooltip));
            bookListWidget.Add(PreparePageBSwapperWidget(exitWidget, exitTooltip));
            // The decorator marks whichever entry has focus, and focus is requested on the list as
            // a whole rather than on one entry.
            bookListWidget.FocusedWidgetDecorator = CreateMenuFocusedWidgetDecorator();
            bookListWidget.RequestFocus();

            BookWidget.PageA.Add(bookListWidget);

            frameWidget.Add(BookWidget);
            frameWidget.Add(bookListWidget);
            frameWidget.Add(CreateBackInputWidget());
            // Layout is refreshed once, after all children have been added.
            frameWidget.RefreshLayout();

            // The chained assignment makes the frame the root for widgets, drawing and updating in
            // one statement.
            RootUpdateable = RootDrawable = RootWidget = frameWidget;
        }

        #endregion

        #region implementation

        /// <summary>
        /// Looks up the story screen by state name and sets EnteredFromMainMenu before pushing that
        /// state, so the flag is already set when the screen is entered. The object stored under
        /// "StoryPlay" must be a StoryPlayScreen, because the as cast gives null for any other type
        /// and the next line dereferences it.
        /// </summary>
        private bool EnterStoryPlay()
        {
            StoryPlayScreen storyPlayScreen;
            storyPlayScreen = ScreenManager.GetStateValue("StoryPlay") as StoryPlayScreen;
            storyPlayScreen.EnteredFromMainMenu = true;
            ScreenManager.PushStateValue("StoryPlay");
            return true;
        }

        #endregion
    }
}
