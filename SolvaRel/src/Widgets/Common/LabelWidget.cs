/*
 * Shows a text string through a child TextWidget, using a stateful text graphic that picks a
 * sprite text component for the current State. On each state refresh the text moves from the old
 * current component to the new one, and that component is handed to TextWidget. The label measures
 * the text child, arranges it inside its own Bounds and draws it after the stateful background.
 */
namespace SolvaRel.Widgets.Common
{
	using static Framework.Component;
	using Graphics;
	using Input;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Utility;
	
	public class LabelWidget : StatefulWidget
	{
		public const string DefaultName = "LabelWidget";
		
		
		private StatefulGraphic<SpriteTextComponent> graphicStatefulText;
		private TextWidget textWidget;
		private StringProxy text;
		
		
		public LabelWidget()
			: this(WidgetStyle.Empty.Value) { }
		
		public LabelWidget(ControlTrigger hotKeys)
			: this(WidgetStyle.Empty.Value, hotKeys) { }
		
		public LabelWidget(WidgetStyle style)
			: this(style, ControlTrigger.Empty.Value) { }
		
		public LabelWidget(WidgetStyle style, ControlTrigger hotKeys)
			: base(style, hotKeys)
		{
			this.text = "";
			// Set through the field so the virtual state refresh does not run during construction.
			this.graphicStatefulText = StatefulGraphic<SpriteTextComponent>.Empty.Value;
			// The text child is created centred and parented here. It receives no sprite until the
			// first state refresh.
			this.textWidget =
				new TextWidget(style, null)
				{
					AutoRefreshLayout = false,
					Alignment = Alignment.Center
				};
			this.textWidget.AutoRefreshLayout = true;
			this.textWidget.Parent = this;
			this.Name = DefaultName;
		}
		
		protected override Size MeasureContents(MeasureConstraints constraints, Size size)
		{
			// Starts from the stateful background's hint size, then grows it to fit the text
			// child's padded size, which is measured here first.
			Size measurement = base.MeasureContents(constraints, size);
			
			this.TextWidget.Measure(constraints, size);
			measurement.ExpandToFit(this.TextWidget.PaddedMeasuredSize);
			
			return measurement;
		}
		
		public override void Arrange(Rectangle parentBounds)
		{
			base.Arrange(parentBounds);
			
			this.TextWidget.Arrange(this.Bounds);
		}
		
		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
			
			this.TextWidget.Draw(gameTime);
		}
		
		protected override void UpdateGraphicStatefulStateIds()
		{
			base.UpdateGraphicStatefulStateIds();
			
			// Clearing the old component before switching leaves the text only in the component
			// for the current state. The new component then gets the text and is passed to
			// TextWidget.
			this.UpdateCurrentGraphicText("");
			
			this.GraphicStatefulText.CurrentStateIds = this.State;
			
			this.UpdateCurrentGraphicText(this.Text);
			
			this.UpdateTextWidget();
		}
		
		private void UpdateCurrentGraphicText(StringProxy text)
		{
			if (this.CurrentGraphicText != null)
			{
				this.CurrentGraphicText.Text = text;
			}
		}
		
		private void UpdateTextWidget()
		{
			this.textWidget.GraphicSprite = this.CurrentGraphicText;
		}
		
		protected override Widget TraverseChildWidgets<T>(HierarchyTraverseFunction<Widget, T> traverseFunction, T argument, int depth)
		{
			return this.TextWidget.TraverseWidgets(traverseFunction, argument, depth);
		}
		
		public bool ShouldSerializeGraphicStatefulText()
		{
			return this.GraphicStatefulText != StatefulGraphic<SpriteTextComponent>.Empty.Value;
		}
		
		public bool ShouldSerializeText()
		{
			return this.Text != "";
		}
		
		public StatefulGraphic<SpriteTextComponent> GraphicStatefulText
		{
			get
			{
				return this.graphicStatefulText;
			}
			set
			{
				NonNullable.Set(ref this.graphicStatefulText, value, "GraphicStatefulText", "Graphic cannot be set to null!");
				this.UpdateGraphicStatefulStateIds();
			}
		}
		
		public SpriteTextComponent CurrentGraphicText
		{
			get
			{
				return this.GraphicStatefulText.CurrentGraphicTyped;
			}
		}
		
		public TextWidget TextWidget
		{
			get
			{
				return this.textWidget;
			}
			set
			{
				// The replacement must be non-null and have no parent. The old child is detached
				// and loses its sprite, and the new one gets the current component before being
				// parented.
				Throw.ArgumentNull.IsNull(value, "TextWidget", "Widget cannot be null!");
				Throw.Argument.If(value.Parent != null, "Parent of \"TextWidget\" must be null!", "");
				
				if (this.textWidget != value)
				{
					this.textWidget.Parent = null;
					this.textWidget.GraphicSprite = null;
					
					this.textWidget = value;
					this.UpdateTextWidget();
					
					this.textWidget.Parent = this;
					
					this.RefreshLayoutAutomatic();
				}
			}
		}
		
		public StringProxy Text
		{
			get
			{
				return this.text;
			}
			set
			{
				// A null StringProxy is rejected.
				Throw.ArgumentNull.If(value.IsNull, "Text", "StringProxy cannot be null!");
				
				StringProxy old = this.Text;
				this.text = value;
				
				// If the current state has no text component, the value is only stored and written
				// in on the next state refresh, with no layout refresh. Otherwise layout is
				// refreshed only when the text changed.
				if (this.CurrentGraphicText != null)
				{
					this.CurrentGraphicText.Text = this.text;
					
					if (old != value)
					{
						this.RefreshLayoutAutomatic();
					}
				}
			}
		}
	}
}
