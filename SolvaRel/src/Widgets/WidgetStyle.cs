using System;
using SolvaRel.Utility;

namespace SolvaRel.Widgets
{
	/// <summary>
	/// The controls a widget answers to and the effects it plays, shared by the widgets of a
	/// menu.
	/// </summary>
	public class WidgetStyle
	{
		/// <summary>
		/// Style without controls and with silent effects.
		/// </summary>
		public static readonly Lazy<WidgetStyle> Empty = new Lazy<WidgetStyle>();

		private WidgetControls controls = new WidgetControls();
		private WidgetEffects effects = new WidgetEffects();

		public WidgetControls Controls
		{
			get { return (controls); }
			set { NonNullable.Set(ref controls, value, nameof(Controls)); }
		}

		public WidgetEffects Effects
		{
			get { return (effects); }
			set { NonNullable.Set(ref effects, value, nameof(Effects)); }
		}
	}
}
