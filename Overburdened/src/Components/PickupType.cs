/*
 * Kinds of pickup: items, dusty items, gold, attributes, health and poison.
 */
namespace Overburdened.Components
{
	public enum PickupType
	{
		Item,
		DustyItem,
		Gold,
		Attribute,
		Health,
		Poison,
	}
}
