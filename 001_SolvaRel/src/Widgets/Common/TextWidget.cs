namespace SolvaRel.Widgets.Common
{
	using Graphics;
	using Microsoft.Xna.Framework;
	using Utility;
	
	/// <summary>
	/// Widget that shows a text sprite over its graphic and by default takes the size of the
	/// text.
	/// </summary>
	public class TextWidget : Widget
	{
		public const string DefaultName = "TextWidget";
		
		
		private SpriteTextComponent graphicSprite;
		
		
		public TextWidget(SpriteTextComponent graphicSprite)
			: this(WidgetStyle.Empty.Value, graphicSprite) { }
		
		/// <summary>
		/// The text sprite may be null, as for the text child of a label before it has a state
		/// graphic; nothing is then shown or measured for the text.
		/// </summary>
		public TextWidget(WidgetStyle style, SpriteTextComponent graphicSprite)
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
		
		public SpriteTextComponent GraphicSprite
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
