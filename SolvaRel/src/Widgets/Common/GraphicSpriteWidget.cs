namespace SolvaRel.Widgets.Common
{
	using Graphics;
	using Microsoft.Xna.Framework;
	using Utility;
	
	/// <summary>
	/// Widget that shows a sprite graphic over its graphic and by default takes the size of that
	/// sprite; the base of SpriteWidget and TextWidget.
	/// </summary>
	public abstract class GraphicSpriteWidget<TSprite> : Widget
		where TSprite : SpriteGraphicComponent
	{
		private TSprite graphicSprite;
		
		
		/// <summary>
		/// The sprite may be null; nothing is then shown or measured for it.
		/// </summary>
		protected GraphicSpriteWidget(WidgetStyle style, TSprite graphicSprite, string name)
			: base(style)
		{
			this.AutoRefreshLayout = false;
			this.MeasureTypes = MeasureTypes.WrapContent;
			this.graphicSprite = graphicSprite;
			this.Name = name;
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
		
		public TSprite GraphicSprite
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
