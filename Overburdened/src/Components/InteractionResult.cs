/*
 * Outcomes of an interaction: nothing, hitting a wall, or moving towards it.
 */
namespace Overburdened.Components
{
	public enum InteractionResult
	{
		None,
		HitWall,
		MoveTowards
	}
}
