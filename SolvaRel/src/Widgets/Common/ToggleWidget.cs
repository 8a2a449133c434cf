/*
 * A button that is always toggleable: the constructor sets IsToggleable, and IsToggleButton is
 * sealed to read the base value, drop every assignment, and never be serialized.
 */
using SolvaRel.Input;

namespace SolvaRel.Widgets.Common
{
    public class ToggleWidget : ButtonWidget
    {
        public const string DefaultName = "ToggleWidget";

        public ToggleWidget() : this(WidgetStyle.Empty.Value)
        {
        }

        public ToggleWidget(ControlTrigger hotKeys) : this(WidgetStyle.Empty.Value, hotKeys)
        {
        }

        public ToggleWidget(WidgetStyle style) : this(style, ControlTrigger.Empty.Value)
        {
        }

        public ToggleWidget(WidgetStyle style, ControlTrigger hotKeys) : base(style, hotKeys)
        {
            IsToggleable = true;
            Name = DefaultName;
        }

        public sealed override bool ShouldSerializeIsToggleButton()
        {
            return false;
        }

        public sealed override bool IsToggleButton
        {
            get { return base.IsToggleButton; }
            // Assignments are ignored, so the toggle mode set in the constructor cannot be changed
            // through this property.
            set { }
        }
    }
}
