namespace SolvaRel.Widgets.Common
{
	using Graphics;
	using Microsoft.Xna.Framework;
	using Utility;
	
	/// <summary>
	/// Widget that shows a sprite over its graphic and by default takes the size of the sprite.
	/// </summary>
	public class SpriteWidget : GraphicSpriteWidget<SpriteComponent>
	{
		public const string DefaultName = "SpriteWidget";
		
		
		public SpriteWidget()
			: this(WidgetStyle.Empty.Value) { }
		
		public SpriteWidget(SpriteComponent graphicSprite)
			: this(WidgetStyle.Empty.Value, graphicSprite) { }
		
		public SpriteWidget(WidgetStyle style)
			: this(style, null) { }
		
		/// <summary>
		/// The sprite may be null; nothing is then shown or measured for it.
		/// </summary>
		public SpriteWidget(WidgetStyle style, SpriteComponent graphicSprite)
			: base(style, graphicSprite, DefaultName) { }
		
	}
}
