/*
 * Maps named actions to device input using control schemes that LoadControls stores in static
 * properties, so LoadControls must run before any Update. Each frame, Update samples the five
 * actions. It writes the four directions through the base Update helper and sets the inventory
 * flag directly. An action with an entry in the custom scheme is decided by that scheme alone;
 * otherwise it counts as pressed if any default scheme reports it down.
 */
using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Input;
using SolvaRel.Utility.Xml;
using Microsoft.Xna.Framework;

namespace Overburdened.Input
{
	public class InputControllerComponent : ControllerComponent
	{
		public const string DefaultName = "InputController";
		public const string CustomControlsFileName = "Controls.xml";

		#region ReservedControls (property)
		public static Asset<ControlTrigger> ReservedControls { get; private set; }
		#endregion
		#region ControlsDefault (property)
		public static Asset<ControlScheme[]> ControlsDefault { get; private set; }
		#endregion
		#region ControlsCustom (property)
		public static PersistentData<ControlScheme> ControlsCustom { get; private set; }
		#endregion

		public InputControllerComponent()
		{
			this.Name = InputControllerComponent.DefaultName;
		}

		public static void LoadControls(AssetProvider assets)
		{
			InputControllerComponent.ReservedControls = assets.Load<ControlTrigger>(AssetPaths.Controls.ReservedControlsXml, false);

			InputControllerComponent.ControlsDefault = assets.Load<ControlScheme[]>(AssetPaths.Controls.PlayerControlsXml, false);

			// Custom controls are read from Controls.xml through the game's fallback paths using
			// XmlFormatter, with a factory that creates a new ControlScheme.
			InputControllerComponent.ControlsCustom = PersistentData.CreateWithFallbackPaths<ControlScheme>(
				OverburdenedGame.CreatePersistentDataFallbackPaths(InputControllerComponent.CustomControlsFileName),
				new XmlFormatter(),
				() => new ControlScheme(),
				null
			);

			InputControllerComponent.ControlsCustom.Load();
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			Up = Update(Up, Check(ActionUp), gameTime);
			Down = Update(Down, Check(ActionDown), gameTime);
			Left = Update(Left, Check(ActionLeft), gameTime);
			Right = Update(Right, Check(ActionRight), gameTime);
			Inventory = Check(ActionInventory);
		}

		private bool Check(string action)
		{
			// A custom binding replaces the defaults entirely: if it is not down, the action is
			// false even when a default scheme reports it down.
			if (HasCustomControlFor(action))
				return ControlsCustom.Value.IsDown(action);

			foreach (ControlScheme control in ControlsDefault.Value)
				if (control.IsDown(action))
					return true;

			return false;
		}

		public static bool HasCustomControlFor(string action)
		{
			return ControlsCustom.Value.Controls.ContainsKey(action);
		}
	}
}
