/*
 * Plays as a weighted random walker. Each idle turn closes any open menu, adds the creature's
 * maximum health to its health, weighs the four directions, and moves one step the chosen way.
 * Stairs next to the creature take priority. An occupied tile weighs 20 with a pickup and 10
 * otherwise, a free tile weighs 15 but only 1 if it reverses the last move, and a blocked tile
 * weighs 1.
 */
using SolvaRel.Framework;
using SolvaRel.Physics;
using SolvaRel.Utility.Maths;
using Microsoft.Xna.Framework;
using Overburdened.Components;
using Game = SolvaRel.Game;

namespace Overburdened.Input
{
	public class MonkeyAIControllerComponent : AIControllerComponent
	{
		public const string DefaultName = "MonkeyAIController";

		private readonly ProbabilitySumList<Direction> possibleDirections = new ProbabilitySumList<Direction>();

		
		public MonkeyAIControllerComponent()
		{
			this.Name = MonkeyAIControllerComponent.DefaultName;
		}

		protected override void UpdateIdle(GameTime gameTime)
		{
			CancelChoice();
			this.Player.Creature.Health.Health += this.Player.Creature.Health.MaxHealth;
			
			RandomNumberService randomNumberService = Game.Instance.RandomNumberService;
			Point currentPoint = this.Player.Creature.Point.Point;

			// For example: a free tile to the left gets 15, a free tile to the right that reverses
			// the last move gets 1, a wall above gets 1 and a pickup below gets 20, so down gets
			// 20 of 37.
			foreach (Direction direction in DirectionExtension.DistinctFourWay)
			{
				Point target = MovementComponent.CalculateTarget(currentPoint, direction);
				EntityBase occupant;

				if (CanMoveTo(target))
					if (this.Player.Creature.Dungeon.IsOccupiedTile(target, out occupant))
					{
						if (occupant.GetComponent("Interaction") as StairsComponent != null)
						{
							// Stairs override every other choice: clearing and then breaking
							// leaves that direction as the only entry, whatever was added before.
							this.possibleDirections.Clear();
							Possible(direction, 1);
							break;
						}

						Possible(direction, occupant.GetComponent("Pickup") != null ? 20U : 10U);
					}
					else
						Possible(direction, direction == this.LastDirection.Mirror() ? 1U : 15U);
				else
					Possible(direction, 1);
			}

			Direction chosenDirection = randomNumberService.NextProbableItem(this.possibleDirections);
			// Emptied after each pick so the next turn starts with no weights.
			this.possibleDirections.Clear();

			MoveTowards(gameTime, chosenDirection);
		}

		private void Possible(Direction direction, uint probability)
		{
			this.possibleDirections.Add(direction, probability);
		}
	}
}
