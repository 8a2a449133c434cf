/*
 * Updates the base widget, then each child in collection order, then the focus decorator, but only
 * while a child is focused and a decorator is set.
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
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			foreach (TWidget widget in widgets)
			{
				widget.Update(gameTime);
			}

			if (HasActiveDecorator)
			{
				FocusedWidgetDecorator.Update(gameTime);
			}
		}
	}
}
