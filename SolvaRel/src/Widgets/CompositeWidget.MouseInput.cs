/*
 * Routes mouse move, down and up events to the children in reverse collection order. reverseList
 * is either the child collection itself, when that collection is an IList, or a scratch list that
 * is filled at the start of each event and emptied at the end. Down and up stop at the first child
 * that returns a handler. Move visits every child and threads underMouseCurrent through them. Each
 * event then falls back to the base widget.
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
		public override Widget HandleMouseMove(GameTime gameTime, MouseDevice mouse, Widget underMousePrevious = null, Widget underMouseCurrent = null)
		{
			PrepareReverseList();

			// Indexing from Count - 1 down to 0 visits children in reverse order; for children A,
			// B, C the order is C, B, A.
			for (int i = reverseList.Count - 1; i >= 0; i--)
			{
				TWidget widget = reverseList[i];

				underMouseCurrent = widget.HandleMouseMove(gameTime, mouse, underMousePrevious, underMouseCurrent);
			}

			ClearReverseList();

			return base.HandleMouseMove(gameTime, mouse, underMousePrevious, underMouseCurrent);
		}
		public override Widget HandleMouseDown(GameTime gameTime, MouseDevice mouse, MouseButtonFlags buttons)
		{
			PrepareReverseList();

			for (int i = reverseList.Count - 1; i >= 0; i--)
			{
				TWidget widget = reverseList[i];

				Widget handler = widget.HandleMouseDown(gameTime, mouse, buttons);

				if (handler != null)
				{
					// The scratch list is emptied before the early return so the next event does
					// not append a second copy of the children.
					ClearReverseList();

					return handler;
				}
			}

			ClearReverseList();

			return base.HandleMouseDown(gameTime, mouse, buttons);
		}
		public override Widget HandleMouseUp(GameTime gameTime, MouseDevice mouse, MouseButtonFlags buttons)
		{
			PrepareReverseList();

			for (int i = reverseList.Count - 1; i >= 0; i--)
			{
				TWidget widget = reverseList[i];

				Widget handler = widget.HandleMouseUp(gameTime, mouse, buttons);

				if (handler != null)
				{
					ClearReverseList();

					return handler;
				}
			}

			ClearReverseList();

			return base.HandleMouseUp(gameTime, mouse, buttons);
		}

		protected void PrepareReverseList()
		{
			// When reverseList is the child collection itself, it already holds the children, and
			// adding them would duplicate them inside the live collection.
			if (!ReferenceEquals(widgets, reverseList))
			{
				foreach (TWidget widget in widgets)
				{
					reverseList.Add(widget);
				}
			}
		}
		protected void ClearReverseList()
		{
			// Clearing when reverseList is the child collection would remove every child.
			if (!ReferenceEquals(widgets, reverseList))
			{
				reverseList.Clear();
			}
		}
	}
}
