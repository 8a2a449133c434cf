/*
 * Entering the dead state first blocks the inventory from opening, then runs HandleDeath.
 */
namespace Overburdened.Components.States
{
	public class PlayerDead : PlayerState
	{
		public const string MachineKey = "Dead";

		protected override void OnEnter()
		{
			base.OnEnter();
			Player.Controller.CanOpenInventory = false;
			HandleDeath();
		}
	}
}
