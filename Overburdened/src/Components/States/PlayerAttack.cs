/*
 * Player state that switches back to Idle on the first update where the creature's attack no
 * longer reports being in battle.
 */
using Microsoft.Xna.Framework;

namespace Overburdened.Components.States
{
	public class PlayerAttack : PlayerState
	{
		public const string MachineKey = "Attack";

		protected override void Update(GameTime gameTime)
		{
			if (!Player.Creature.Attack.InBattle)
			{
				Machine.ChangeToState("Idle");
			}
		}
	}
}
