/*
 * Lists the five attribute kinds, matching the five properties of IAttributes.
 */
namespace Overburdened.Components
{
	public enum AttributeType
	{
		Attack,
		Defense,
		Vitality,
		Speed,
		Luck
	};
}
