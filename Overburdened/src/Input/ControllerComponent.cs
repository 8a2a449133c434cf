/*
 * Base for components that supply movement and inventory intent: four directional
 * BufferedInputState values and an inventory flag. Subclasses set these on each frame, and
 * consumers read them through IsUp, IsDown, IsLeft, IsRight and IsInventory. Reads report pressed
 * only while IsActiveCounter is zero, so a nonzero count mutes them without touching the stored
 * states. Actions lists the same five action names as the constants.
 */
using System.Collections.ObjectModel;
using SolvaRel.Framework;
using Microsoft.Xna.Framework;

namespace Overburdened.Input
{
	public abstract class ControllerComponent : UpdateableComponent
	{
		public const string EntityKey = "Controller";
		public const string ActionUp = "Up",
			ActionDown = "Down", ActionLeft = "Left", ActionRight = "Right", ActionInventory = "Inventory";

		public static readonly ReadOnlyCollection<string> Actions = new ReadOnlyCollection<string>(new string[]
			{
				ActionUp, ActionDown, ActionLeft, ActionRight, ActionInventory
			});

		#region IsActive (property)
		private int isActiveCounter;
		public int IsActiveCounter { get { return this.isActiveCounter; } set { this.isActiveCounter = value; } }
		/// <summary>
		/// Any nonzero count, negative ones included, makes the controller inactive.
		/// </summary>
		private bool IsActive { get { return this.IsActiveCounter == 0; } }
		#endregion
		
		#region Up
		private BufferedInputState up;
		public bool IsUp { get { return Check(this.Up); } }
		public BufferedInputState Up { get { return this.up; } protected set { this.up = value; } }
		#endregion
		#region Down
		private BufferedInputState down;
		public bool IsDown { get { return Check(this.Down); } }
		public BufferedInputState Down { get { return this.down; } protected set { this.down = value; } }
		#endregion
		#region Left
		private BufferedInputState left;
		public bool IsLeft { get { return Check(this.Left); } }
		public BufferedInputState Left { get { return this.left; } protected set { this.left = value; } }
		#endregion
		#region Right
		private BufferedInputState right;
		public bool IsRight { get { return Check(this.Right); } }
		public BufferedInputState Right { get { return this.right; } protected set { this.right = value; } }
		#endregion
		#region Inventory
		private bool inventory = false;
		public bool CanOpenInventory { get; set; }
		/// <summary>
		/// Also needs CanOpenInventory, which starts false, so inventory input is ignored until
		/// something enables it.
		/// </summary>
		public bool IsInventory { get { return this.IsActive && this.CanOpenInventory && this.Inventory; } }
		protected bool Inventory { get { return this.inventory; } set { this.inventory = value; } }
		#endregion

		public ControllerComponent()
		{
			this.isActiveCounter = 0;
		}
		
		/// <summary>
		/// The state is a struct passed by value, so the caller must store the returned copy or the
		/// update is lost.
		/// </summary>
		protected BufferedInputState Update(BufferedInputState bufferedInputState, bool pressed, GameTime gameTime)
		{
			bufferedInputState.Update(pressed, gameTime.ElapsedGameTime);
			return bufferedInputState;
		}

		private bool Check(BufferedInputState bufferedInputState)
		{
			return this.IsActive && bufferedInputState.Pressed;
		}
	}
}
