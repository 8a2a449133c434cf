using SolvaRel.Utility;

namespace SolvaRel.Widgets
{
	/// <summary>
	/// The effects widgets trigger when focus moves, when a selection is made and when focus
	/// cannot move on; an effect left unset does nothing.
	/// </summary>
	public class WidgetEffects
	{
		public ITriggerable Up { get; set; } = NullTriggerable.Instance;

		public ITriggerable Down { get; set; } = NullTriggerable.Instance;

		public ITriggerable Left { get; set; } = NullTriggerable.Instance;

		public ITriggerable Right { get; set; } = NullTriggerable.Instance;

		public ITriggerable Previous { get; set; } = NullTriggerable.Instance;

		public ITriggerable Next { get; set; } = NullTriggerable.Instance;

		public ITriggerable Select { get; set; } = NullTriggerable.Instance;

		public ITriggerable HandoverFailed { get; set; } = NullTriggerable.Instance;
	}
}
