/*
 * Handles keyboard input. While this composite is focused, the style's Previous control moves
 * focus back and its Next control moves it forward. Previous is checked first, so it wins if both
 * are pressed. Input is then offered to the children.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;

using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;

namespace SolvaRel.Widgets
{
	public partial class CompositeWidget<TWidget, TCollection> : Widget
		where TWidget : Widget
		where TCollection : ICollection<TWidget>, new()
	{
		public override bool HandleInput(GameTime gameTime)
		{
			if (IsFocused)
			{
				if (Style.Controls.Previous.IsPressed())
				{
					ChangeFocusPrevious();
				}
				else if (Style.Controls.Next.IsPressed())
				{
					ChangeFocusNext();
				}
			}

			return HandleInputWidgets(gameTime);
		}
		protected bool HandleInputWidgets(GameTime gameTime)
		{
			foreach (TWidget widget in widgets)
			{
				// The first child that reports handling ends the loop with true. When
				// InputFallThrough is set, every child sees the input and the result comes from
				// the base widget.
				if (widget.HandleInput(gameTime) && !InputFallThrough)
					return true;
			}

			return base.HandleInput(gameTime);
		}
	}
}
