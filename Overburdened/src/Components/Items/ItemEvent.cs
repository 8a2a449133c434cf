/*
 * Enumerates item-related game events, covering dungeon transitions, combat steps, chest opening,
 * each kind of pickup, gold loot, kills, counter changes and death.
 */
using SolvaRel.Framework;
using Microsoft.Xna.Framework;

namespace Overburdened.Components.Items
{
	public enum ItemEvent
	{
		NextDungeonReached,
		NextDungeonEntered,
		Initiative,
		Attacking,
		Defending,
		SufferDamage,
		InflictDamage,
		OpenChest,
		ItemPickup,
		GoldPickup,
		AttributePickup,
		HealthPickup,
		PoisonPickup,
		GoldLoot,
		CreatureKilled,
		CounterChanged,
		Death,
	}
}
