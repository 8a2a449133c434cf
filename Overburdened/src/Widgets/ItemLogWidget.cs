/*
 * Shows the item unlock log as a grid four slots wide with five rows visible at a time. At
 * construction each unlock record becomes an ItemWidget placed row by row into a Grid2. Unlocked
 * slots show their item and report its descriptor through SelectedUnlockSlotChanged when focused;
 * locked slots report null. HandleInput turns directional presses into moves of FocusedCoordinate,
 * scrolling FirstVisibleRowIndex when the target leaves the visible rows. After each scroll,
 * PrepareVisibleItemSlotWidgets rebuilds the child list from only the visible rows.
 */
using System;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Overburdened.Components.Items;
using System.Collections.Generic;
using SolvaRel.Services;

namespace Overburdened.Widgets
{
    public class ItemLogWidget : CompositeWidget<ItemWidget, List<ItemWidget>>
    {
        public const string DefaultName = "ItemLogWidget";

        private const int GridWidth = 4;
        public const int VisibleGridHeight = 5;

        /// <summary>
        /// With 20-unit slots, four columns by five visible rows come to 80 by 100, the absolute
        /// size set in the constructor.
        /// </summary>
        private const int SlotWidth = 20;
        private const int SlotHeight = 20;

        private Grid2<ItemWidget> gridLayout;
        /// <summary>
        /// Cell of the last placed slot, used as the target when focus enters from the end; it
        /// stays at (0,0) when there are no unlock records.
        /// </summary>
        private Point lastCoordinate;
        /// <summary>
        /// Raised with the focused slot's descriptor, or with null for a slot that is still locked.
        /// </summary>
        public event Action<ItemDescriptor> SelectedUnlockSlotChanged;

        public ItemLogWidget(WidgetStyle style, AssetProvider assets)
            : base(style)
        {
            Name          = DefaultName;
            AutoRefreshLayout = false;
            MeasureTypes = MeasureTypes.Absolute;
            AbsoluteSize = new Size(80, 100);

            Alignment    = Alignment.Center;
            Padding      = Padding.ForTop(4);

            InitializeUnlockSlotChildWidgets(assets);
            // Fills the child list with the first visible rows; the cell at (0,0) is only asked
            // for focus if this widget is already focused.
            PrepareVisibleItemSlotWidgets(gridLayout[0, 0]);
        }

        private void InitializeUnlockSlotChildWidgets(AssetProvider assets)
        {
            assets.Load<SpriteSheet>(AssetPaths.Graphics.ItemsXml);
            assets.Load<Texture2D>(AssetPaths.Graphics.ItemsBordersPng);
            var widgetSpriteSheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml);
            var iconSlotSprite = new SpriteComponent(widgetSpriteSheet, "IconSlot");

            var achievements = OverburdenedGame.ItemUnlocks;
            var itemDatabase = OverburdenedGame.ItemDatabase;
            var itemDescriptors = itemDatabase.Descriptors.Value;

            // Row count is the unlock count divided by the width, plus one when the full rows hold
            // fewer cells than there are item descriptors. For example, 10 unlocks and 10
            // descriptors give 10 / 4 = 2, and since 8 < 10 the grid gets 3 rows.
            var gridHeight = achievements.Count / GridWidth;
            if (gridHeight * GridWidth < itemDescriptors.Length)
            {
                gridHeight++;
            }
            gridLayout = new Grid2<ItemWidget>(GridWidth, gridHeight);

            FirstVisibleRowIndex = 0;

            var nextCoordinate = Point.Zero;
            foreach (var achievement in achievements)
            {
                // Recorded before advancing, so after the loop it holds the cell of the final slot
                // rather than the next free one.
                lastCoordinate = nextCoordinate;

                var descriptor = itemDatabase.IndexingByName[achievement.Descriptor.ExternalReference];
                var widget = new ItemWidget(assets, null, null, descriptor.Type)
                {
                    Name = $"UnlockSlot_{descriptor.Name}_Widget",
                    AutoRefreshLayout = false,
                    Style = Style,
                    Alignment = Alignment.TopLeft,
                    Graphic = iconSlotSprite
                };
                // A locked slot gets no ItemDescriptor, so it shows only the slot graphic while
                // still taking its place in the grid and in navigation.
                if (achievement.Status.IsUnlocked)
                {
                    widget.ItemDescriptor = descriptor;
                    widget.FocusReceived = () => OnSelectedDescriptorChanged(descriptor);
                }
                else
                {
                    widget.FocusReceived = OnSelectedDescriptorChangedNotUnlocked;
                }

                gridLayout[nextCoordinate] = widget;

                MoveToNextCoordinate(ref nextCoordinate);
            }
        }

        /// <summary>
        /// Advances in row-major order, wrapping at the grid width, so (3,0) is followed by (0,1).
        /// </summary>
        private void MoveToNextCoordinate(ref Point nextCoordinate)
        {
            nextCoordinate.X += 1;
            if (nextCoordinate.X == gridLayout.Width)
            {
                nextCoordinate.X = 0;
                nextCoordinate.Y += 1;
            }
        }

        /// <summary>
        /// Acts only while focused and handles one direction per call, checking Up, Down, Left and
        /// Right in that order. Left and right moves reuse the Up and Down effects.
        /// </summary>
        public override bool HandleInput(GameTime gameTime)
        {
            if (IsFocused)
            {
                var effects  = Style.Effects;
                var controls = Style.Controls;

                if (controls.Up.IsPressed())
                {
                    return TryHandoverFocus(new Point(0, -1), effects.Up);
                }
                else if (controls.Down.IsPressed())
                {
                    return TryHandoverFocus(new Point(0, 1), effects.Down);
                }
                else if (controls.Left.IsPressed())
                {
                    // If the step left fails at column 0, this offset wraps to the last column of
                    // the previous row, so (0,2) goes to (3,1). The Right offset (-3, 1) likewise
                    // turns (3,1) into (0,2).
                    var cyclicPoint = new Point(GridWidth - 1, -1);
                    return TryHandoverFocus(new Point(-1, 0), effects.Up, cyclicPoint);
                }
                else if (controls.Right.IsPressed())
                {
                    var cyclicPoint = new Point(1 - GridWidth, 1);
                    return TryHandoverFocus(new Point(1, 0), effects.Down, cyclicPoint);
                }
            }
            return false;
        }

        /// <summary>
        /// Tries the plain step first and then the wrapping offset, if one is given. If neither
        /// lands on a filled cell, it plays the HandoverFailed effect and returns false.
        /// </summary>
        private bool TryHandoverFocus(Point direction, ITriggerable handler, Point? cyclic = null)
        {
            var targetFocusedCoordinate = FocusedCoordinate.Add(direction);
            if (TryHandoverFocusToTarget(targetFocusedCoordinate, handler))
            {
                return true;
            }

            if (cyclic != null)
            {
                targetFocusedCoordinate = FocusedCoordinate.Add(cyclic.Value);
                if (TryHandoverFocusToTarget(targetFocusedCoordinate, handler))
                {
                    return true;
                }
            }

            Style.Effects.HandoverFailed.Trigger();

            return false;
        }

        /// <summary>
        /// An out-of-range or empty cell returns false with nothing changed. A target above the
        /// visible rows becomes the first visible row; a target below them becomes the last one.
        /// For example, with rows 0-4 visible, a move to row 5 sets FirstVisibleRowIndex to 5 - 5 +
        /// 1 = 1.
        /// </summary>
        private bool TryHandoverFocusToTarget(Point targetFocusedCoordinate, ITriggerable handler)
        {
            if (gridLayout.IsValidIndex(targetFocusedCoordinate))
            {
                var targetFocusedWidget = gridLayout[targetFocusedCoordinate];
                if (targetFocusedWidget != null)
                {
                    if (targetFocusedCoordinate.Y < FirstVisibleRowIndex)
                    {
                        FirstVisibleRowIndex = targetFocusedCoordinate.Y;

                        PrepareVisibleItemSlotWidgets(targetFocusedWidget);
                    }
                    else if (targetFocusedCoordinate.Y >= (FirstVisibleRowIndex + VisibleGridHeight))
                    {
                        FirstVisibleRowIndex = (targetFocusedCoordinate.Y - VisibleGridHeight) + 1;

                        PrepareVisibleItemSlotWidgets(targetFocusedWidget);
                    }
                    FocusedCoordinate = targetFocusedCoordinate;

                    HandoverFocus(targetFocusedWidget, handler);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the children from the visible rows, placing each slot with a padding offset.
        /// For example, column 2 in the second visible row gets top 20 and left 40. The focus flag
        /// is cleared while children are added and restored afterwards; if it was set, the target
        /// slot then requests focus.
        /// </summary>
        private void PrepareVisibleItemSlotWidgets(ItemWidget targetFocusedWidget)
        {
            Clear();

            var isFocused = IsFocused;
            IsFocused = false;
            {
                // Grids shorter than five rows show all their rows.
                var gridHeight = Math.Min(GridHeight, VisibleGridHeight);
                for (var gridX = 0; gridX < GridWidth; gridX++)
                {
                    for (var gridY = 0; gridY < gridHeight; gridY++)
                    {
                        var childY = FirstVisibleRowIndex + gridY;
                        var widget = gridLayout[gridX, childY];
                        if (widget != null)
                        {
                            widget.Padding = Padding.ForTopLeft(gridY * SlotHeight, gridX * SlotWidth);
                            Add(widget);
                        }
                    }
                }
            }
            IsFocused = isFocused;

            if (isFocused)
            {
                targetFocusedWidget.RequestFocus();
            }
            RefreshLayout();
        }

        public int FirstVisibleRowIndex { get; private set; }
        public Point FocusedCoordinate { get; private set; }
        public int GridHeight => gridLayout.Height;

        protected override void OnFocusLost()
        {
            // (-1,-1) marks that no cell is focused, so the next entry goes through
            // SetFirstWidgetFocused or SetLastWidgetFocused.
            FocusedCoordinate = new Point(-1, -1);
            base.OnFocusLost();
        }

        /// <summary>
        /// Entering from the start always focuses (0,0) and scrolls back to the top only if the
        /// view was scrolled.
        /// </summary>
        protected override void SetFirstWidgetFocused()
        {
            FocusedCoordinate = Point.Zero;

            var targetFocusedWidget = gridLayout[FocusedCoordinate];
            if (FirstVisibleRowIndex != 0)
            {
                FirstVisibleRowIndex = 0;

                PrepareVisibleItemSlotWidgets(targetFocusedWidget);
            }
            SetWidgetFocused(targetFocusedWidget);
        }

        protected override void SetLastWidgetFocused()
        {
            FocusedCoordinate = lastCoordinate;

            var targetFocusedWidget = gridLayout[FocusedCoordinate];
            // Scrolls only when the last slot sits below the visible rows, putting its row at the
            // bottom of the view.
            if (lastCoordinate.Y >= (FirstVisibleRowIndex + VisibleGridHeight))
            {
                FirstVisibleRowIndex = (lastCoordinate.Y - VisibleGridHeight) + 1;

                PrepareVisibleItemSlotWidgets(targetFocusedWidget);
            }
            SetWidgetFocused(targetFocusedWidget);
        }

        /// <summary>
        /// Parameterless adapter, because FocusReceived on locked slots takes no arguments; it
        /// reports null as the selection.
        /// </summary>
        private void OnSelectedDescriptorChangedNotUnlocked()
        {
            OnSelectedDescriptorChanged(null);
        }
        private void OnSelectedDescriptorChanged(ItemDescriptor descriptor)
        {
            SelectedUnlockSlotChanged?.Invoke(descriptor);
        }
    }
}
