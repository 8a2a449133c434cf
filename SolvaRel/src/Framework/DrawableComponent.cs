using Microsoft.Xna.Framework;

namespace SolvaRel.Framework
{
	/// <summary>
	/// Describes a component which can be drawn.
	/// </summary>
	public class DrawableComponent : Component
	{
		/// <inheritdoc/>
		public override void Draw(GameTime gameTime)
		{
		}

		/// <inheritdoc/>
		/// <value><c>true</c> for this class.</value>
		public override bool Drawable { get { return true; } }
	}
}
