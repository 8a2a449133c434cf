/*
 * Lays out child widgets in one row or column and moves keyboard focus between them. HandleInput
 * maps Up/Down or Left/Right, depending on Orientation, to previous/next focus moves. Each move
 * plays an effect and hands focus to a neighbouring index, wrapping only when FocusCyclic is set.
 * Measuring adds child sizes plus ChildWidgetDistance gaps, or, when children overlap, offsets
 * each child by its index times the distance. Arrange places the children the same way inside
 * Bounds. FocusedIndex follows the focused child and is adjusted by insert, remove and replace,
 * and FocusedIndexChanged is raised when it changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using SolvaRel.Input;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;

namespace SolvaRel.Widgets
{
    public class ListWidget<TWidget, TList> : CompositeWidget<TWidget, TList>
        where TWidget : Widget
        where TList : IList<TWidget>, new()
    {
        /// <summary>
        /// A value-type IList view that forwards every member to the wrapped list widget. Adds,
        /// removes and index sets made through it therefore go through the widget's own methods and
        /// hooks.
        /// </summary>
        public struct ListWidgetListWrapper : IList<TWidget>
        {
            public readonly ListWidget<TWidget, TList> ListWidget;

            public ListWidgetListWrapper(ListWidget<TWidget, TList> listWidget)
            {
                Throw.ArgumentNull.IsNull(listWidget, "listWidget");
                ListWidget = listWidget;
            }

            public void Add(TWidget item)
            {
                ListWidget.Add(item);
            }

            public void Clear()
            {
                ListWidget.Clear();
            }

            public bool Contains(TWidget item)
            {
                return ListWidget.Contains(item);
            }

            public void CopyTo(TWidget[] array, int arrayIndex)
            {
                ListWidget.CopyTo(array, arrayIndex);
            }

            public bool Remove(TWidget item)
            {
                return ListWidget.Remove(item);
            }

            public int Count
            {
                get { return ListWidget.Count; }
            }

            public bool IsReadOnly
            {
                get { return ListWidget.IsReadOnly; }
            }

            public int IndexOf(TWidget item)
            {
                return ListWidget.IndexOf(item);
            }

            public void Insert(int index, TWidget item)
            {
                ListWidget.Insert(index, item);
            }

            public void RemoveAt(int index)
            {
                ListWidget.RemoveAt(index);
            }

            public TWidget this[int index]
            {
                get { return ListWidget[index]; }
                set { ListWidget[index] = value; }
            }

            IEnumerator<TWidget> IEnumerable<TWidget>.GetEnumerator() {
                return ListWidget.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return ListWidget.GetEnumerator();
            }
        }

        /// <summary>
        /// The value FocusedIndex holds when no child has focus.
        /// </summary>
        public const int NoneFocused = -1;
        public const string DefaultName = "ListWidget";

        private ListWidgetOrientation orientation;

        private float childWidgetDistanceF;
        private bool childWidgetsOverlap;
        /// <summary>
        /// Changed only through the FocusedIndex setter, so that every change raises the event.
        /// </summary>
        private int focusedIndex = NoneFocused;

        public ListWidget() : this(WidgetStyle.Empty.Value)
        {
        }

        public ListWidget(WidgetStyle style) : base(style)
        {
            Name = DefaultName;
        }

        public override bool HandleInput(GameTime gameTime)
        {
            // Focus keys are read only while this list holds focus. Child input is handled in
            // either case, and its result is returned.
            if (IsFocused)
            {
                switch (Orientation)
                {
                    case ListWidgetOrientation.Vertical:
                        HandleFocusChange(Controls.Up, Controls.Down, Effects.Up, Effects.Down);
                        break;
                    case ListWidgetOrientation.Horizontal:
                        HandleFocusChange(Controls.Left, Controls.Right, Effects.Left, Effects.Right);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("Orientation", Orientation, "Invalid enum value!");
                }
            }
            return HandleInputWidgets(gameTime);
        }

        private void HandleFocusChange(ControlTrigger previous, ControlTrigger next, ITriggerable handlerPrevious, ITriggerable handlerNext)
        {
            // The previous move takes priority: if both triggers are pressed in one update, only
            // the previous move happens.
            if (previous.IsPressed())
            {
                ChangeFocusPrevious(handlerPrevious);
            }
            else if (next.IsPressed())
            {
                ChangeFocusNext(handlerNext);
            }
        }

        public override void ChangeFocusPrevious()
        {
            ChangeFocusPrevious(Effects.Previous);
        }

        /// <summary>
        /// With one child there is nowhere to move, so the failure effect plays. Example: Count 3
        /// and FocusedIndex 0 move focus to index 2 when FocusCyclic is true, and play the failure
        /// effect when it is false.
        /// </summary>
        private void ChangeFocusPrevious(ITriggerable handlerPrevious)
        {
            if (IsFocused && Count > 0)
            {
                if (Count == 1)
                {
                    Style.Effects.HandoverFailed.Trigger();
                }
                else
                {
                    if (FocusedIndex == 0)
                    {
                        if (FocusCyclic)
                            HandoverFocus(Count - 1, handlerPrevious);
                        else
                            Style.Effects.HandoverFailed.Trigger();
                    }
                    else
                    {
                        HandoverFocus(FocusedIndex - 1, handlerPrevious);
                    }
                }
            }
        }

        public override void ChangeFocusNext()
        {
            ChangeFocusNext(Effects.Next);
        }

        /// <summary>
        /// Mirrors the previous move. Example: Count 3 and FocusedIndex 2 wrap to index 0 when
        /// FocusCyclic is true, and otherwise play the failure effect.
        /// </summary>
        private void ChangeFocusNext(ITriggerable handlerNext)
        {
            if (IsFocused && Count > 0)
            {
                if (Count == 1)
                {
                    Style.Effects.HandoverFailed.Trigger();
                }
                else
                {
                    if (FocusedIndex == Count - 1)
                    {
                        if (FocusCyclic)
                            HandoverFocus(0, handlerNext);
                        else
                            Style.Effects.HandoverFailed.Trigger();
                    }
                    else
                    {
                        HandoverFocus(FocusedIndex + 1, handlerNext);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the move effect before focusing the child at index. Callers that want a silent
        /// move pass NullTriggerable.Instance.
        /// </summary>
        protected void HandoverFocus(int index, ITriggerable handler)
        {
            handler.Trigger();
            SetWidgetFocused(index);
        }

        protected override void SetFirstWidgetFocused()
        {
            SetWidgetFocused(0);
        }

        protected override void SetLastWidgetFocused()
        {
            SetWidgetFocused(widgets.Count - 1);
        }

        protected void SetWidgetFocused(int index)
        {
            SetWidgetFocused(widgets[index]);
        }

        protected override void OnChildWidgetFocusReceived(Widget child)
        {
            base.OnChildWidgetFocusReceived(child);
            // The index is found by searching the list, so it matches the child's current
            // position.
            FocusedIndex = IndexOf((TWidget) child);
        }

        protected override void OnChildWidgetFocusLost(Widget child)
        {
            base.OnChildWidgetFocusLost(child);
            // Any child losing focus resets the index. It is set again when a child next receives
            // focus.
            FocusedIndex = NoneFocused;
        }

        protected virtual void OnFocusedIndexChanged(int oldFocusedIndex)
        {
            // Handlers receive the old and new index. For example, (2, -1) means focus left the
            // child at index 2.
            if (FocusedIndexChanged != null)
                FocusedIndexChanged(oldFocusedIndex, FocusedIndex);
        }

        protected override Size MeasureContents(MeasureConstraints constraints, Size size)
        {
            switch (Orientation)
            {
                case ListWidgetOrientation.Vertical:
                    if (ChildWidgetsOverlap)
                    {
                        return MeasureContentsVerticalOverlap(constraints, size);
                    }
                    return MeasureContentsVertical(constraints, size);
                case ListWidgetOrientation.Horizontal:
                    if (ChildWidgetsOverlap)
                    {
                        return MeasureContentsHorizontalOverlap(constraints, size);
                    }
                    return MeasureContentsHorizontal(constraints, size);
                default:
                    throw new ArgumentOutOfRangeException("Orientation", Orientation, "Invalid enum value!");
            }
        }

        /// <summary>
        /// Each child starts ChildWidgetDistance lower than the one before it. The height is
        /// therefore the largest value of child height plus i times the distance. Example: heights
        /// 20, 20 and 30 with distance 5 give max(20, 25, 40) = 40, and the width is that of the
        /// widest child.
        /// </summary>
        private Size MeasureContentsVerticalOverlap(MeasureConstraints constraints, Size size)
        {
            Size max = Size.Zero;
            for (int i = 0; i < widgets.Count; ++i)
            {
                Size widgetSize = MeasureContentsChildWidget(constraints, size, i);
                max.ExpandToFit(widgetSize.Width, widgetSize.Height + i * ChildWidgetDistance);
            }

            return ExpandSizeToFitGraphicHintSize(max);
        }

        /// <summary>
        /// Children are stacked. The height is the sum of their heights plus one gap between each
        /// pair, and the width is that of the widest child. Example: heights 20, 30 and 10 with
        /// distance 5 give 20+5+30+5+10 = 70.
        /// </summary>
        private Size MeasureContentsVertical(MeasureConstraints constraints, Size size)
        {
            Size max = Size.Zero;
            int lastIndex = widgets.Count - 1;
            for (int i = 0; i <= lastIndex; ++i)
            {
                Size widgetSize = MeasureContentsChildWidget(constraints, size, i);
                max.ExpandWidthToFit(widgetSize.Width);
                max.Height += widgetSize.Height;
                // No gap is added after the last child, so n children get n-1 gaps.
                if (i < lastIndex)
                    max.Height += ChildWidgetDistance;
            }

            return ExpandSizeToFitGraphicHintSize(max);
        }

        /// <summary>
        /// Like the vertical overlap case with axes swapped: each child is shifted right by i times
        /// the distance.
        /// </summary>
        private Size MeasureContentsHorizontalOverlap(MeasureConstraints constraints, Size size)
        {
            Size max = Size.Zero;
            for (int i = 0; i < widgets.Count; ++i)
            {
                Size widgetSize = MeasureContentsChildWidget(constraints, size, i);
                max.ExpandToFit(widgetSize.Width + i * ChildWidgetDistance, widgetSize.Height);
            }

            return ExpandSizeToFitGraphicHintSize(max);
        }

        /// <summary>
        /// Like the vertical stack with axes swapped: widths and gaps add up, and the height is
        /// that of the tallest child.
        /// </summary>
        private Size MeasureContentsHorizontal(MeasureConstraints constraints, Size size)
        {
            Size max = Size.Zero;
            int lastIndex = widgets.Count - 1;
            for (int i = 0; i <= lastIndex; ++i)
            {
                Size widgetSize = MeasureContentsChildWidget(constraints, size, i);
                max.ExpandHeightToFit(widgetSize.Height);
                max.Width += widgetSize.Width;
                if (i < lastIndex)
                    max.Width += ChildWidgetDistance;
            }

            return ExpandSizeToFitGraphicHintSize(max);
        }

        private Size MeasureContentsChildWidget(MeasureConstraints constraints, Size size, int index)
        {
            TWidget child = widgets[index];
            child.Measure(constraints, size);
            // The padded size is used, so child padding counts toward the list's content size.
            return child.PaddedMeasuredSize;
        }

        private Size ExpandSizeToFitGraphicHintSize(Size size)
        {
            // The content size is never smaller than the graphic's hint size, even with no
            // children.
            size.ExpandToFit(Graphic.CalculateHintSize());
            return size;
        }

        public override void Arrange(Rectangle parentBounds)
        {
            // Bounds are computed first because every arrange branch receives them. With no
            // children, only the decorator layout is refreshed.
            CalculateBounds(parentBounds);

            if (widgets.Count > 0)
            {
                switch (Orientation)
                {
                    case ListWidgetOrientation.Vertical:
                        if (ChildWidgetsOverlap)
                        {
                            ArrangeVerticalOverlap(Bounds);
                        }
                        else
                        {
                            ArrangeVertical(Bounds);
                        }
                        break;

                    case ListWidgetOrientation.Horizontal:
                        if (ChildWidgetsOverlap)
                        {
                            ArrangeHorizontalOverlap(Bounds);
                        }
                        else
                        {
                            ArrangeHorizontal(Bounds);
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("Orientation", Orientation, "Invalid enum value!");
                }
            }

            base.RefreshDecoratorLayout();
        }

        /// <summary>
        /// Every child gets the remaining rectangle, which moves down and shrinks by
        /// ChildWidgetDistance after each child. Example: top 0, height 100 and distance 10 give
        /// three children (0,100), (10,90) and (20,80).
        /// </summary>
        private void ArrangeVerticalOverlap(Rectangle boundsLeft)
        {
            int lastIndex = widgets.Count - 1;
            for (int i = 0; i < lastIndex; ++i)
            {
                TWidget child = widgets[i];
                child.Arrange(boundsLeft);
                boundsLeft.Y += ChildWidgetDistance;
                boundsLeft.Height -= ChildWidgetDistance;
            }
            // The last child is arranged after the loop, because no remainder is needed after it.
            // Arrange calls this only when there is at least one child.
            TWidget lastChild = widgets[lastIndex];
            lastChild.Arrange(boundsLeft);
        }

        /// <summary>
        /// Each child is arranged in the remaining space. The remainder then starts below the
        /// child's padded height plus the gap and shrinks by the same amount, never going below
        /// zero height. Example: top 0, height 100, child heights 30 and 40, distance 5 put the
        /// second child at Y 35 with height 65 and the third at Y 80 with height 20.
        /// </summary>
        private void ArrangeVertical(Rectangle boundsLeft)
        {
            int lastIndex = widgets.Count - 1;
            for (int i = 0; i < lastIndex; ++i)
            {
                Rectangle widgetBounds = ArrangeChildWidget(boundsLeft, i);
                boundsLeft.Y += widgetBounds.Height + ChildWidgetDistance;
                boundsLeft.Height = Math.Max(0, boundsLeft.Height - widgetBounds.Height - ChildWidgetDistance);
            }
            TWidget lastChild = widgets[lastIndex];
            lastChild.Arrange(boundsLeft);
        }

        /// <summary>
        /// Horizontal form of the overlap layout: the remainder moves right and narrows by
        /// ChildWidgetDistance after each child.
        /// </summary>
        private void ArrangeHorizontalOverlap(Rectangle boundsLeft)
        {
            int lastIndex = widgets.Count - 1;
            for (int i = 0; i < lastIndex; ++i)
            {
                TWidget child = widgets[i];
                child.Arrange(boundsLeft);
                boundsLeft.X += ChildWidgetDistance;
                boundsLeft.Width -= ChildWidgetDistance;
            }
            TWidget lastChild = widgets[lastIndex];
            lastChild.Arrange(boundsLeft);
        }

        /// <summary>
        /// Horizontal form of the stacked layout: the remainder starts after each child's padded
        /// width plus the gap, and its width is clamped at zero.
        /// </summary>
        private void ArrangeHorizontal(Rectangle boundsLeft)
        {
            int lastIndex = widgets.Count - 1;
            for (int i = 0; i < lastIndex; ++i)
            {
                Rectangle widgetBounds = ArrangeChildWidget(boundsLeft, i);
                boundsLeft.X += widgetBounds.Width + ChildWidgetDistance;
                boundsLeft.Width = Math.Max(0, boundsLeft.Width - widgetBounds.Width - ChildWidgetDistance);
            }
            TWidget lastChild = widgets[lastIndex];
            lastChild.Arrange(boundsLeft);
        }

        private Rectangle ArrangeChildWidget(Rectangle boundsLeft, int index)
        {
            TWidget child = widgets[index];
            child.Arrange(boundsLeft);
            // Padded bounds are returned, so the next child starts after this child's padding.
            return child.PaddedBounds;
        }

        protected override void RefreshChildWidgetLayout(Widget child, bool forced)
        {
            ThrowInvalidOperationForNonChlid(child);
            // A layout change in any child refreshes the whole list, because the list's size and
            // the positions of its children depend on every child.
            RefreshLayout(forced);
        }

        public bool ShouldSerializeChildWidgetDistance()
        {
            // This compares the truncated int, so a ChildWidgetDistanceF of 0.5 counts as 0 and is
            // not written.
            return ChildWidgetDistance != 0;
        }

        public bool ShouldSerializeChildWidgetsOverlap()
        {
            return ChildWidgetsOverlap;
        }

        public int IndexOf(TWidget item)
        {
            return widgets.IndexOf(item);
        }

        public void Insert(int index, TWidget item)
        {
            // Index may equal Count, which appends. A widget that already has a parent, or the
            // list itself, is skipped without error.
            Throw.ArgumentOutOfRange.Inclusive(index, 0, Count, "index");
            if (item.Parent == null && item != this)
            {
                item.Parent = this;
                widgets.Insert(index, item);
                // Inserting the first child into a focused list focuses that child. Inserting at
                // or before the focused index shifts FocusedIndex up: focus at 2 with an insert at
                // 1 becomes 3.
                if (IsFocused)
                {
                    if (Count == 1)
                    {
                        SetFirstWidgetFocused();
                    }
                    else if (FocusedIndex >= index)
                    {
                        FocusedIndex += 1;
                    }
                }
                // The subclass hook runs after the widget is in the list and focus is settled, so
                // hooks such as ToggleGroupWidget's see the new Count.
                OnChildWidgetAdded(item);
                RefreshLayoutAutomatic();
            }
        }

        public void RemoveAt(int index)
        {
            TWidget item = widgets[index];
            item.Parent = null;
            // Focus is handed off while the widget is still in the list, so the neighbour indices
            // refer to the layout before removal. Example: focus on index 0 of three, then
            // removing 0, moves focus to index 1, which becomes 0 after the shift below.
            if (FocusedIndex == index)
            {
                HandleFocusedWidgetRemoved();
            }
            widgets.RemoveAt(index);
            if (FocusedIndex > index)
            {
                FocusedIndex -= 1;
            }
            OnChildWidgetRemoved(item);
            RefreshLayoutAutomatic();
        }

        protected override void HandleFocusedWidgetRemoved()
        {
            // The previous neighbour is preferred. Index 1 is used only when the first child is
            // removed, and focus is cleared when no other child remains. All these moves are
            // silent.
            if (Count > 1)
            {
                if (FocusedIndex > 0)
                {
                    HandoverFocus(FocusedIndex - 1, NullTriggerable.Instance);
                }
                else
                {
                    HandoverFocus(1, NullTriggerable.Instance);
                }
            }
            else
            {
                ClearFocusedWidgetFocus();
            }
        }

        public TWidget this[int index]
        {
            get { return widgets[index]; }
            set
            {
                // The index must name an existing slot, so replacing cannot append. A widget that
                // already has a parent is ignored.
                Throw.ArgumentOutOfRange.If(Count == 0, "index", index, "");
                Throw.ArgumentOutOfRange.Inclusive(index, 0, Count - 1, "index");
                if (value.Parent == null)
                {
                    TWidget old = widgets[index];
                    old.Parent = null;
                    widgets[index] = value;
                    value.Parent = this;
                    // If the replaced child had focus, focus passes to the new child. The remove
                    // hook then runs before the add hook, so subclasses see the old widget leave
                    // before the new one arrives.
                    if (FocusedIndex == index)
                    {
                        old.ClearFocus();
                        SetWidgetFocused(value);
                    }
                    OnChildWidgetRemoved(old);
                    OnChildWidgetAdded(value);
                    RefreshLayoutAutomatic();
                }
            }
        }

        [XmlIgnore]
        public ListWidgetListWrapper AsList
        {
            // A new wrapper is created on each read. It holds only a reference to this widget.
            get { return new ListWidgetListWrapper(this); }
        }

        public ListWidgetOrientation Orientation
        {
            get { return orientation; }
            set
            {
                ListWidgetOrientation oldOrientation = Orientation;
                Enum<ListWidgetOrientation>.SetDefinedValue(ref orientation, value, "Orientation");
                // The layout is refreshed only on a real change with two or more children, because
                // a single child is placed the same way in either orientation.
                if (oldOrientation != value && widgets.Count > 1)
                {
                    RefreshLayoutAutomatic();
                }
            }
        }

        [DefaultValue(0)]
        public int ChildWidgetDistance
        {
            // The float is truncated, so 2.7 becomes 2. Measuring and arranging use this int.
            get { return (int) childWidgetDistanceF; }
            set { ChildWidgetDistanceF = value; }
        }

        [XmlIgnore]
        public float ChildWidgetDistanceF
        {
            get { return childWidgetDistanceF; }
            set
            {
                // Negative values throw; zero is allowed.
                Throw.ArgumentOutOfRange.If(value < 0, "ChildWidgetDistance", value, "ChildWidgetDistance must be positive or 0!");
                int old = ChildWidgetDistance;
                childWidgetDistanceF = value;
                // The layout is refreshed only when the truncated value changes, so going from 2.2
                // to 2.8 does not refresh it.
                if ((old != ChildWidgetDistance) && (widgets.Count > 1))
                {
                    RefreshLayoutAutomatic();
                }
            }
        }

        [DefaultValue(false)]
        public bool ChildWidgetsOverlap
        {
            get { return childWidgetsOverlap; }
            set { this.ChangeValueAndRefreshLayoutAutomatic(ref childWidgetsOverlap, value, Count > 1); }
        }

        [XmlIgnore]
        public int FocusedIndex
        {
            get { return focusedIndex; }
            private set
            {
                // The private setter raises OnFocusedIndexChanged only when the value actually
                // changes.
                int oldFocusedIndex = focusedIndex;
                focusedIndex = value;
                if (oldFocusedIndex != value)
                {
                    OnFocusedIndexChanged(oldFocusedIndex);
                }
            }
        }

        [XmlIgnore]
        public Action<int, int> FocusedIndexChanged { get; set; }
    }
}
