/*
 * Shows the monster log as a two-page book, with the log of unlock slots on page A and the
 * selected monster's description on page B. When the log's selected slot changes, its event passes
 * the MonsterDescriptor to SelectedUnlockSlotChanged, which refreshes the description and re-lays
 * out the book. Both widgets are kept in properties between OnEnter and OnExit.
 */
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Widgets;
using SolvaRel.Utility;
using Overburdened.Components;
using Overburdened.Widgets;

namespace Overburdened.Screens
{
    /// <summary>
    /// The monster log main menu.
    /// </summary>
    public class MonsterLogMenuScreen : MenuScreen
    {
        #region public

        protected override void OnEnter()
        {
            base.OnEnter();

            CompositeWidget frameWidget;
            frameWidget = CreateTitledFrameWidget();

            CreateBookHeaderWidget("HeaderMonsterLog");

            MonsterDescriptionWidget = new MonsterDescriptionWidget(Assets);

            MonsterLogWidget = new MonsterLogWidget(OverburdenedGame.DefaultWidgetStyle, Assets);
            // The handler writes to MonsterDescriptionWidget, so that widget has to exist before
            // this subscription.
            MonsterLogWidget.SelectedUnlockSlotChanged += SelectedUnlockSlotChanged;
            MonsterLogWidget.FocusedWidgetDecorator = CreateSlotSelectorWidget();
            MonsterLogWidget.RequestFocus();

            BookWidget.PageA.Add(MonsterLogWidget);
            BookWidget.PageB.Add(MonsterDescriptionWidget);

            frameWidget.Add(BookWidget);
            frameWidget.Add(CreateBackInputWidget());
            frameWidget.RefreshLayout();

            RootUpdateable = RootDrawable = RootWidget = frameWidget;
        }

        #endregion

        #region implementation

        private void SelectedUnlockSlotChanged(MonsterDescriptor descriptor)
        {
            MonsterDescriptionWidget.RefreshDescription(descriptor);
            // The description can change size, so the whole book is re-laid out and not only page
            // B.
            BookWidget.RefreshLayout();
        }

        protected override void OnExit()
        {
            // References are dropped before the base exit, and OnEnter creates both widgets again
            // on the next entry.
            MonsterLogWidget = null;
            MonsterDescriptionWidget = null;
            base.OnExit();
        }

        private MonsterLogWidget MonsterLogWidget
        {
            get;
            set;
        }

        private MonsterDescriptionWidget MonsterDescriptionWidget
        {
            get;
            set;
        }

        #endregion
    }
}
