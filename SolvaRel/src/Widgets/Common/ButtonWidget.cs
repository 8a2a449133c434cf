/*
 * Extends the label into a button that answers the left mouse button by default, starts out
 * non-toggleable and can hold an optional child GraphicWidget. On every state refresh the stateful
 * graphic's current image is handed to GraphicWidget. When GraphicWidget is set, measuring,
 * drawing and traversal include it. With no GraphicWidget, each override falls back to the label's
 * behaviour.
 */
namespace SolvaRel.Widgets.Common
{
	using System.Xml.Serialization;
	using static Framework.Component;
	using Graphics;
	using Input;
	using Microsoft.Xna.Framework;
	using Utility;
	
	public class ButtonWidget : LabelWidget
	{
		public const string DefaultName = "ButtonWidget";
		public const MouseButtonFlags DefaultMouseButtonsHandled = MouseButtonFlags.Left;
		
		
		private Widget graphicWidget;
		
		
		public ButtonWidget()
			: this(WidgetStyle.Empty.Value) { }
		
		public ButtonWidget(ControlTrigger hotKeys)
			: this(WidgetStyle.Empty.Value, hotKeys) { }
		
		public ButtonWidget(WidgetStyle style)
			: this(style, ControlTrigger.Empty.Value) { }
		
		public ButtonWidget(WidgetStyle style, ControlTrigger hotKeys)
			: base(style, hotKeys)
		{
			this.IsToggleable = false;
			this.MouseButtonsHandled = DefaultMouseButtonsHandled;
			this.Name = DefaultName;
		}
		
		/// <summary>
		/// Selecting flips IsToggled, but Toggle does nothing when the button is not toggleable or
		/// is disabled. The result is true if the base handled selection or IsToggled actually
		/// changed.
		/// </summary>
		protected override bool OnSelect()
		{
			bool oldIsToggled = this.IsToggled;
			
			this.Toggle();
			
			return base.OnSelect() || oldIsToggled != this.IsToggled;
		}
		
		/// <summary>
		/// Base measuring is skipped here. The size starts from the widget's own Graphic hint and
		/// grows to fit both children, so the stateful graphic counts only through GraphicWidget.
		/// </summary>
		protected override Size MeasureContents(MeasureConstraints constraints, Size size)
		{
			if (this.GraphicWidget == null)
			{
				return base.MeasureContents(constraints, size);
			}
			
			Size measurement = this.Graphic.CalculateHintSize();
			
			measurement.ExpandToFit(Widget.MeasureChildWidget(this.TextWidget, constraints, size));
			measurement.ExpandToFit(Widget.MeasureChildWidget(this.GraphicWidget, constraints, size));
			
			return measurement;
		}
		
		public override void Arrange(Rectangle parentBounds)
		{
			base.Arrange(parentBounds);
			
			if (this.GraphicWidget != null)
			{
				this.GraphicWidget.Arrange(this.Bounds);
			}
		}
		
		/// <summary>
		/// base.Draw is skipped, so StatefulWidget does not draw the stateful graphic itself. It
		/// reaches the screen through GraphicWidget, drawn after the background Graphic and before
		/// the text.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			if (this.GraphicWidget == null)
			{
				base.Draw(gameTime);
				return;
			}
			
			this.Graphic.DrawInScreenSpace(gameTime, this.Bounds);
			this.GraphicWidget.Draw(gameTime);
			this.TextWidget.Draw(gameTime);
		}
		
		protected override void UpdateGraphicStatefulStateIds()
		{
			base.UpdateGraphicStatefulStateIds();
			
			this.UpdateGraphicWidget();
		}
		
		private void UpdateGraphicWidget()
		{
			if (this.GraphicWidget != null)
			{
				this.GraphicWidget.Graphic = this.GraphicStateful.CurrentGraphic;
			}
		}
		
		/// <summary>
		/// GraphicWidget is visited first, and the text child only when that returns null, so the
		/// first non-null result wins.
		/// </summary>
		protected override Widget TraverseChildWidgets<T>(HierarchyTraverseFunction<Widget, T> traverseFunction, T argument, int depth)
		{
			Widget result = null;
			if (this.GraphicWidget != null)
			{
				result = this.GraphicWidget.TraverseWidgets(traverseFunction, argument, depth);
				if (result == null)
				{
					result = base.TraverseChildWidgets(traverseFunction, argument, depth);
				}
			}
			else
			{
				result = base.TraverseChildWidgets(traverseFunction, argument, depth);
			}
			return result;
		}
		
		public override bool ShouldSerializeMouseButtonsHandled()
		{
			return this.MouseButtonsHandled != DefaultMouseButtonsHandled;
		}
		
		public bool ShouldSerializeXmlGraphicWidget()
		{
			return this.GraphicWidget != null;
		}
		
		public virtual bool ShouldSerializeIsToggleButton()
		{
			return this.IsToggleButton;
		}
		
		[XmlIgnore()]
		public Widget GraphicWidget
		{
			get
			{
				return this.graphicWidget;
			}
			set
			{
				// Null is allowed and removes the graphic child; a widget that already has a
				// parent is rejected.
				Throw.Argument.If(value != null && value.Parent != null, "Parent of \"GraphicWidget\" must be null!", "");
				
				if (this.graphicWidget != value)
				{
					if (this.graphicWidget != null)
					{
						// The detached widget loses its parent and gets the null drawable, so it
						// stops showing this button's image.
						this.graphicWidget.Parent = null;
						this.graphicWidget.Graphic = NullScreenSpaceDrawable.Instance;
					}
					
					this.graphicWidget = value;
					
					if (this.graphicWidget != null)
					{
						this.UpdateGraphicWidget();
						this.graphicWidget.Parent = this;
					}
					
					this.RefreshLayoutAutomatic();
				}
			}
		}
		
		/// <summary>
		/// Serialized as the GraphicWidget element, only when one is set. Assigning it goes through
		/// GraphicWidget's setter, so the parent check applies.
		/// </summary>
		[XmlElement("GraphicWidget")]
		public XmlSerializableWidget<Widget> XmlGraphicWidget
		{
			get
			{
				return new XmlSerializableWidget<Widget>(this.GraphicWidget);
			}
			set
			{
				this.GraphicWidget = value;
			}
		}
		
		/// <summary>
		/// Public access to IsToggleable, whose setter is protected. It is serialized only when
		/// true.
		/// </summary>
		public virtual bool IsToggleButton
		{
			get
			{
				return this.IsToggleable;
			}
			set
			{
				this.IsToggleable = value;
			}
		}
	}
}
