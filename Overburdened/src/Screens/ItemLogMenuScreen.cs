/*
 * Shows the item log as a two-page book: the log grid with a scroll bar on the first page and the
 * selected entry's description on the second. Every selection change from ItemLogWidget goes
 * through SelectedUnlockSlotChanged, which moves the scroll bar knob and refreshes the
 * description. OnEnter calls it once so both match the initial focus.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SolvaRel;
using SolvaRel.Framework;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using SolvaRel.Input;
using SolvaRel.Localization;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using Overburdened.Components;
using Overburdened.Widgets;
using Overburdened.Components.Items;

namespace Overburdened.Screens
{
    public class ItemLogMenuScreen : MenuScreen
    {
        private ItemLogWidget ItemLogWidget { get; set; }

        private ItemDescriptionWidget ItemDescriptionWidget { get; set; }

        /// <summary>
        /// Filled in by CreateScrollBarWidget through ref; SelectedUnlockSlotChanged moves it, so
        /// it must exist before the first selection call.
        /// </summary>
        private Widget scrollBarKnobWidget;

        protected override void OnEnter()
        {
            base.OnEnter();

            var rootWidget = CreateTitledFrameWidget();

            CreateBookHeaderWidget("HeaderItemLog");

            ItemDescriptionWidget = new ItemDescriptionWidget(Assets)
            {
                AutoRefreshLayout = false,
                Padding = Padding.ForTop(14)
            };

            ItemLogWidget = new ItemLogWidget(Overburdened.OverburdenedGame.DefaultWidgetStyle, Assets)
            {
                Padding = Padding.ForRight(16)
            };
            ItemLogWidget.SelectedUnlockSlotChanged += SelectedUnlockSlotChanged;
            ItemLogWidget.FocusedWidgetDecorator = CreateSlotSelectorWidget();
            // The scroll bar's height follows the log widget's height.
            Widget scrollbarWidget = CreateScrollBarWidget(ItemLogWidget.AbsoluteSize.Height, ref scrollBarKnobWidget);

            ItemLogWidget.RequestFocus();
            BookWidget.PageA.Add(ItemLogWidget);
            BookWidget.PageA.Add(scrollbarWidget);

            BookWidget.PageB.Add(ItemDescriptionWidget);

            rootWidget.Add(BookWidget);
            rootWidget.Add(CreateBackInputWidget());

            rootWidget.RefreshLayout();

            SelectedUnlockSlotChanged(ItemLogWidget.FocusedWidget.ItemDescriptor);

            RootWidget = rootWidget;
            RootDrawable = RootUpdateable = rootWidget;
        }

        /// <summary>
        /// The knob offset is 12 plus the track length (widget height minus 36), scaled by how far
        /// the first visible row is through GridHeight - 5 scrollable rows. E.g. height 236,
        /// GridHeight 15, first visible row 5: progress 5/10 = 0.5, offset 12 + 100 = 112.
        /// </summary>
        private void SelectedUnlockSlotChanged(ItemDescriptor descriptor)
        {
            int i = ItemLogWidget.FirstVisibleRowIndex;
            int count = ItemLogWidget.GridHeight - 5;
            float progress = (float)i / (float)count;
            int height = ItemLogWidget.AbsoluteSize.Height - 36;
            scrollBarKnobWidget.Padding = Padding.ForTop(12 + (int)Math.Round(height * progress));

            // An empty slot has no descriptor, so the description is built from the slot's type
            // alone.
            if (descriptor == null)
            {
                ItemDescriptionWidget.RefreshDescription(null, ItemLogWidget.FocusedWidget.SlotType, false);
                BookWidget.RefreshLayout();
                scrollBarKnobWidget.RefreshLayout();
            }
            else
            {
                ItemDescriptionWidget.RefreshDescription(descriptor, descriptor.Type, false);
                BookWidget.RefreshLayout();
            }
        }

        protected override void OnExit()
        {
            // Drops references so this visit's widgets aren't kept after the screen closes.
            ItemLogWidget = null;
            ItemDescriptionWidget = null;
            scrollBarKnobWidget = null;

            base.OnExit();
        }

    }
}
