namespace SolvaRel.Widgets.Common
{
	using Graphics;
	using Microsoft.Xna.Framework;
	using Utility;
	
	/// <summary>
	/// Widget that shows a sprite over its graphic and by default takes the size of the sprite.
	/// </summary>
	public class SpriteWidget : Widget
	{
		public const string DefaultName = "SpriteWidget";
		
		
		private SpriteComponent graphicSprite;
		
		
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
			: base(style)
		{
			this.AutoRefreshLayout = false;
			this.MeasureTypes = MeasureTypes.WrapContent;
			this.graphicSprite = graphicSprite;
			this.Name = DefaultName;
			this.AutoRefreshLayout = true;
		}
		
		protected override Size MeasureContents(MeasureConstraints constraints, Size size)
		{
			Size measurement = base.MeasureContents(constraints, size);
			
			if (this.GraphicSprite != null)
			{
				measurement.ExpandToFit(this.GraphicSprite.CalculateHintSize());
			}
			
			return measurement;
		}
		
		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
			
			if (this.GraphicSprite != null)
			{
				this.GraphicSprite.DrawInScreenSpace(gameTime, this.Bounds);
			}
		}
		
		public SpriteComponent GraphicSprite
		{
			get
			{
				return this.graphicSprite;
			}
			set
			{
				if (this.graphicSprite != value)
				{
					this.graphicSprite = value;
					this.RefreshLayoutAutomatic();
				}
			}
		}
	}
}
