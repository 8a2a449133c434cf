/*
 * Lets a drawable component draw in the middle of a batch: when BatchDrawer is between Begin and
 * End, it ends that batch, lets the component draw, then begins the batch again; otherwise the
 * component draws directly.
 */
using SolvaRel.Framework;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;

namespace SolvaRel.Graphics
{
	public sealed class InterveningDrawableComponent : DrawableComponent
	{
		//-----------------------------------------------------------------------------
		// Fields
		//-----------------------------------------------------------------------------
		public const string DefaultName = "InterveningDrawable";

		private IBatchDrawer batchDrawer;
		private Component drawableComponent;
		//-----------------------------------------------------------------------------
		// Properties
		//-----------------------------------------------------------------------------
		public IBatchDrawer BatchDrawer
		{
			get { return this.batchDrawer; }
			set { NonNullable.Set(ref this.batchDrawer, value); }
		}

		public Component DrawableComponent
		{
			get { return this.drawableComponent; }
			set
			{
				// Only components whose Drawable flag is set are accepted; any other throws an
				// argument exception.
				Throw.Argument.If(!value.Drawable, "Component must be drawable!", "DrawableComponent");
				this.drawableComponent = value;
			}
		}
		//-----------------------------------------------------------------------------
		public InterveningDrawableComponent(IBatchDrawer batchDrawer, Component drawableComponent)
		{
			this.Name = DefaultName;
			this.BatchDrawer = batchDrawer;
			this.DrawableComponent = drawableComponent;
		}
		//-----------------------------------------------------------------------------
		public override void Draw(GameTime gameTime)
		{
			if(this.BatchDrawer.InBeginEndPair)
			{
				// Ending first lets the component draw while the drawer is closed; Begin
				// afterwards puts the drawer back in the open state its caller left it in.
				this.BatchDrawer.End();
				this.DrawableComponent.Draw(gameTime);
				this.BatchDrawer.Begin();
			}
			else
			{
				this.DrawableComponent.Draw(gameTime);
			}
		}
		//-----------------------------------------------------------------------------
	}
}
