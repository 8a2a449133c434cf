/*
 * Plays a player entity without human input. On each update it reads the player's state machine
 * and dungeon, and either ends the run or hands the idle turn to a subclass. When the machine is
 * "Dead" and the death menu is on top, or when the dungeon level reaches 40, the screen stack is
 * popped to "DungeonPlay", then "PauseMenu" and "HelpMenu" are pushed. IsFinished makes this
 * happen only once. Subclasses implement UpdateIdle and steer through MoveTowards, which feeds the
 * four directional states inherited from ControllerComponent.
 */
using SolvaRel.Framework;
using SolvaRel.Physics;
using SolvaRel.Widgets;
using Microsoft.Xna.Framework;
using Overburdened.Components;
using Game = SolvaRel.Game;

namespace Overburdened.Input
{
	public abstract class AIControllerComponent : ControllerComponent
	{
		public PlayerComponent Player { get; private set; }
		public bool IsFinished { get; private set; }
		public Direction LastDirection { get; private set; }
		
		/// <summary>
		/// Player comes from the entity's "Player" component. Update reads Player with no null
		/// check, so the entity needs a PlayerComponent before its first update.
		/// </summary>
		protected override void OnAdded<TKey>(TKey key)
		{
			base.OnAdded(key);

			this.Player = this.Entity.GetComponent("Player") as PlayerComponent;
			this.IsFinished = false;

			this.LastDirection = Direction.None;
		}

		public sealed override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			Machine playerMachine = this.Player.Machine;
			DungeonComponent dungeon = this.Player.Creature.Dungeon;

			if (playerMachine.KeyValue == "Dead")
			{
				// Player is dead.
				ScreenManager screens = Game.Instance.ScreenManager;

				// Waits for the death menu to be on top; IsFinished stops the screen pushes from
				// repeating on later frames.
				if (screens.KeyValue == "DeathMenu" && !this.IsFinished)
				{
					screens.PopStateUntil("DungeonPlay");
					screens.PushStateValue("PauseMenu");
					screens.PushStateValue("HelpMenu");

					this.IsFinished = true;

					OnFinished();
					MoveTowards(gameTime, Direction.None);
				}
			}
			else if (dungeon.Level >= 40)
			{
				if (!this.IsFinished)
				{
					ScreenManager screens = Game.Instance.ScreenManager;

					screens.PopStateUntil("DungeonPlay");
					screens.PushStateValue("PauseMenu");
					screens.PushStateValue("HelpMenu");

					this.IsFinished = true;

					OnFinished();
					MoveTowards(gameTime, Direction.None);
				}
			}
			else if (playerMachine.KeyValue == "Idle")
				UpdateIdle(gameTime);
			else
				MoveTowards(gameTime, Direction.None);
		}

		protected virtual void OnFinished() { }
		protected void CancelChoice()
		{
			ScreenManager screens = Game.Instance.ScreenManager;
			if (screens.KeyValue != "DungeonPlay")
				screens.PopStateUntil("DungeonPlay");
		}
		protected abstract void UpdateIdle(GameTime gameTime);

		protected bool CanMoveTo(Point target)
		{
			DungeonComponent dungeon = this.Player.Creature.Dungeon;
			return dungeon.IsValidTile(target) && !dungeon.IsWallTile(target);
		}
		/// <summary>
		/// Presses only the matching direction and releases the other three, so Direction.None
		/// releases all four. LastDirection keeps the request for subclasses to read.
		/// </summary>
		protected void MoveTowards(GameTime gameTime, Direction direction)
		{
			foreach (Direction current in DirectionExtension.DistinctFourWay)
				switch (current)
				{
					case Direction.Left:
						this.Left = this.Update(this.Left, direction == current, gameTime);
						break;
					case Direction.Up:
						this.Up = this.Update(this.Up, direction == current, gameTime);
						break;
					case Direction.Right:
						this.Right = this.Update(this.Right, direction == current, gameTime);
						break;
					case Direction.Down:
						this.Down = this.Update(this.Down, direction == current, gameTime);
						break;
				}

			this.LastDirection = direction;
		}
	}
}
