/*
 * Component whose Updateable property always returns true, while its Update does nothing.
 */
using Microsoft.Xna.Framework;

namespace SolvaRel.Framework
{
	public class UpdateableComponent : Component
	{
		public override void Update(GameTime gameTime)
		{
		}

		public override bool Updateable
		{
			get
			{
				return true;
			}
		}
	}
}
