/*
 * Draws the composite in a fixed order: the widget's own base drawing first, then each child in
 * collection order, then the focus decorator last. This puts the decorator after the focused
 * child.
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
		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);

			foreach (TWidget widget in widgets)
			{
				widget.Draw(gameTime);
			}

			DrawActiveDecorator(gameTime);
		}

		protected void DrawActiveDecorator(GameTime gameTime)
		{
			// The decorator is drawn only while a child holds focus and a decorator is set.
			if (HasActiveDecorator)
			{
				FocusedWidgetDecorator.Draw(gameTime);
			}
		}
	}
}
