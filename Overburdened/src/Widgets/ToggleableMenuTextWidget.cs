using Microsoft.Xna.Framework;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;

namespace Overburdened.Widgets
{
  /// <summary>
  /// A menu label that, when not toggled, swaps to the inactive font and adds a line graphic that
  /// crosses the label out.
  /// </summary>
  public class ToggleableMenuTextWidget : CompositeWidget
  {
		public new const string DefaultName = "ToggleableMenuTextWidget";
		public const int DisabledLineGraphicExtraWidget = 10;

		public TextWidget TextWidget { get; private set; }
		private CompositeWidget ToggleGraphicFrameWidget { get; set; }
		private Widget ToggleGraphicWidget { get; set; }

		/// <summary>
		/// The label starts toggled, and the crossing graphic is only added when the value changes
		/// to false.
		/// </summary>
		private bool isToggled = true;
    public bool IsToggled
    {
      get
      {
        return isToggled;
      }
      set
      {
        // OnToggledChanged runs only on a real change, so Add and Remove are never repeated.
        bool lastValue = IsToggled;
        isToggled = value;
        if (lastValue != value)
        {
          OnToggledChanged();
        }
      }
    }

    public ToggleableMenuTextWidget(string key)
      : base(OverburdenedGame.DefaultWidgetStyle)
    {
			Name = DefaultName;
			AutoRefreshLayout = false;

      MeasureTypes = MeasureTypes.WrapContent;
      Alignment = Alignment.TopLeft;

      TextWidget = Screens.MenuScreen.CreateMenuLabelWidget(key);
      Add(TextWidget);

			// The frame has zero size and is centered, so the line graphic is laid over the label
			// without changing how the widget is measured. The line starts at the text's size, as
			// a label turned off before its first arrange is measured with it, and a zero height
			// less the top padding would be negative.
			ToggleGraphicFrameWidget = new CompositeWidget() { AutoRefreshLayout = false, MeasureTypes = MeasureTypes.Absolute, AbsoluteSize = Size.Zero, Alignment = Alignment.Center };
			ToggleGraphicWidget = new Widget() { AutoRefreshLayout = false, MeasureTypes = MeasureTypes.Absolute, AbsoluteSize = TextWidget.GraphicSprite.CalculateHintSize(), Alignment = Alignment.Center, Padding = Padding.ForTop(-4), Graphic = OverburdenedGame.MenuTextInactiveGraphic };
			ToggleGraphicFrameWidget.Add(ToggleGraphicWidget);
    }

		public override void Arrange(Rectangle parentBounds)
		{
			base.Arrange(parentBounds);
			// The line is resized after arrange because it needs the label's measured size. It is
			// 10 px wider than the text so it reaches past both ends.
			ToggleGraphicWidget.AbsoluteSize = new Size(TextWidget.MeasuredSize.Width + DisabledLineGraphicExtraWidget, TextWidget.MeasuredSize.Height);
			ToggleGraphicWidget.RefreshLayout();
		}

    private void OnToggledChanged()
    {
      if (IsToggled)
      {
				TextWidget.GraphicSprite.Instance = OverburdenedGame.MenuFontInstance;
      	Remove(ToggleGraphicFrameWidget);
      }
      else 
      {
				TextWidget.GraphicSprite.Instance = OverburdenedGame.MenuFontInactiveInstance;
				Add(ToggleGraphicFrameWidget);
      }
			RefreshLayout();
    }
  }
}
