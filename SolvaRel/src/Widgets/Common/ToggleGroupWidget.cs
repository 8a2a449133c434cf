/*
 * Keeps at most one child toggle switched on, like a radio group, and tracks that child in
 * CurrentToggled. The list base's add, remove and clear hooks attach or detach a handler on each
 * child's IsToggledChanged. When the current child changes, the handler clears the selection or,
 * if AllowNoToggled is false, turns that child back on. When any other child changes, the handler
 * switches the old current child off and makes the new one current. While AllowNoToggled is false,
 * the first child is turned on when it is added, when the current child is removed, or when the
 * flag is cleared with nothing selected.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using SolvaRel.Input;

namespace SolvaRel.Widgets.Common
{
    public class ToggleGroupWidget : ListWidget<ToggleWidget, List<ToggleWidget>>
    {
        public const string DefaultName = "ToggleGroupWidget";

        private bool allowNoToggled;

        public ToggleGroupWidget() : this(WidgetStyle.Empty.Value)
        {
        }

        public ToggleGroupWidget(WidgetStyle style) : base(style)
        {
            Name = DefaultName;
        }

        protected override void OnChildWidgetAdded(ToggleWidget widget)
        {
            if (widget.IsToggled)
            {
                // A second child that arrives already on is switched off. The handler is attached
                // only afterwards, so this Toggle does not re-enter the group.
                if (CurrentToggled != null)
                    widget.Toggle();
                else
                    CurrentToggled = widget;
            }
            widget.IsToggledChanged += OnChildWidgetToggled;

            // The first child added to a group that requires a selection is turned on. This Toggle
            // now goes through the handler, which makes it current.
            if (Count == 1 && !AllowNoToggled && !widget.IsToggled)
                widget.Toggle();
        }

        protected override void OnChildWidgetRemoved(ToggleWidget widget)
        {
            widget.IsToggledChanged -= OnChildWidgetToggled;

            if (CurrentToggled == widget)
            {
                CurrentToggled = null;
                // Removing the selected child passes the selection to the child now at index 0,
                // unless an empty selection is allowed.
                if (Count > 0 && !AllowNoToggled)
                    this[0].Toggle();
            }
        }

        protected override void OnChildWidgetsCleared()
        {
            foreach (ToggleWidget child in widgets)
            {
                child.IsToggledChanged -= OnChildWidgetToggled;
            }

            // Clearing leaves no children, so nothing is toggled on here even when AllowNoToggled
            // is false.
            CurrentToggled = null;
        }

        private void OnChildWidgetToggled(StatefulWidget statefulWidget)
        {
            ToggleWidget toggleWidget = statefulWidget as ToggleWidget;

            // The handler is detached while it runs, so a Toggle made below on this same child
            // does not call it again recursively.
            toggleWidget.IsToggledChanged -= OnChildWidgetToggled;

            // A change on the current child is treated as it being turned off. A change on any
            // other child is treated as that child being turned on.
            if (CurrentToggled == statefulWidget)
            {
                OnChildWidgetToggledCurrent();
            }
            else
            {
                OnChildWidgetToggledOther(toggleWidget);
            }

            toggleWidget.IsToggledChanged += OnChildWidgetToggled;
        }

        private void OnChildWidgetToggledCurrent()
        {
            if (AllowNoToggled)
            {
                CurrentToggled = null;
            }
            else
            {
                // Toggling the current child again turns it back on, so the last selection cannot
                // be cleared by the user.
                CurrentToggled.Toggle();
            }
        }

        private void OnChildWidgetToggledOther(ToggleWidget toggleWidget)
        {
            if (CurrentToggled != null)
            {
                // The old child's handler is detached around its Toggle, so switching it off is
                // not read as a new selection.
                CurrentToggled.IsToggledChanged -= OnChildWidgetToggled;
                CurrentToggled.Toggle();
                CurrentToggled.IsToggledChanged += OnChildWidgetToggled;
            }
            CurrentToggled = toggleWidget;
        }

        [XmlIgnore]
        public ToggleWidget CurrentToggled { get; private set; }

        [DefaultValue(false)]
        public bool AllowNoToggled
        {
            get { return allowNoToggled; }
            set
            {
                allowNoToggled = value;
                // Setting the flag to false with nothing selected turns on the first child
                // immediately.
                if (!value && (CurrentToggled == null) && (Count > 0))
                {
                    this[0].Toggle();
                }
            }
        }
    }
}
