namespace SolvaRel.Widgets.Common
{
	using Graphics;
	using Microsoft.Xna.Framework;
	using Utility;
	
	/// <summary>
	/// Widget that shows a text sprite over its graphic and by default takes the size of the
	/// text.
	/// </summary>
	public class TextWidget : GraphicSpriteWidget<SpriteTextComponent>
	{
		public const string DefaultName = "TextWidget";
		
		
		public TextWidget(SpriteTextComponent graphicSprite)
			: this(WidgetStyle.Empty.Value, graphicSprite) { }
		
		/// <summary>
		/// The text sprite may be null, as for the text child of a label before it has a state
		/// graphic; nothing is then shown or measured for the text.
		/// </summary>
		public TextWidget(WidgetStyle style, SpriteTextComponent graphicSprite)
			: base(style, graphicSprite, DefaultName) { }
		
		
		/// <summary>
		/// The text of the text sprite; layout is refreshed only when the text changed.
		/// </summary>
		public StringProxy Text
		{
			get
			{
				return this.GraphicSprite.Text;
			}
			set
			{
				StringProxy old = this.Text;
				this.GraphicSprite.Text = value;
				
				if (old != value)
				{
					this.RefreshLayoutAutomatic();
				}
			}
		}
	}
}
