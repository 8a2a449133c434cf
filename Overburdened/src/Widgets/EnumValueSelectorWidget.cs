/*
 * A value selector whose choices come from Enum<TEnum>.GetValues() for the given enum type, taken
 * once when the widget is built.
 */
using System;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using Microsoft.Xna.Framework;

namespace Overburdened.Widgets
{
	public class EnumValueSelectorWidget<TEnum> : ValueSelectorWidget<TEnum> where TEnum : struct, IComparable, IFormattable, IConvertible
	{
		public const string DefaultName = "EnumValueSelectorWidget";

		public EnumValueSelectorWidget(WidgetStyle style)
			: base( style, Enum<TEnum>.GetValues() )
		{
			Name = DefaultName;
		}
	}
}
