using SolvaRel.Input;

namespace SolvaRel.Widgets
{
	/// <summary>
	/// The triggers for moving focus and selecting in widgets; read from XML, where a trigger left
	/// out is never pressed.
	/// </summary>
	public class WidgetControls
	{
		public ControlTrigger Up { get; set; } = ControlTrigger.Empty.Value;

		public ControlTrigger Down { get; set; } = ControlTrigger.Empty.Value;

		public ControlTrigger Left { get; set; } = ControlTrigger.Empty.Value;

		public ControlTrigger Right { get; set; } = ControlTrigger.Empty.Value;

		public ControlTrigger Previous { get; set; } = ControlTrigger.Empty.Value;

		public ControlTrigger Next { get; set; } = ControlTrigger.Empty.Value;

		public ControlTrigger Select { get; set; } = ControlTrigger.Empty.Value;
	}
}
