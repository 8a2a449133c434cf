using System.Collections;
using System.Collections.Generic;
using System.Linq;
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
		/// <summary>
		/// Changes the focus to the previous widget
		/// </summary>
		public virtual void ChangeFocusPrevious()
		{
			// Nothing happens unless this widget has focus and has children; a single child
			// triggers the failure effect because there is nowhere to move.
			if (IsFocused && Count > 0)
			{
				if (Count == 1)
				{
					Style.Effects.HandoverFailed.Trigger();
				}
				else
				{
					if (FocusedWidget == widgets.First())
					{
						// The focused widget is the first widget, therefore wrap the focus around

						if (FocusCyclic)
						{
							HandoverFocus(widgets.Last(), Style.Effects.Previous);
						}
						else
						{
							Style.Effects.HandoverFailed.Trigger();
						}
					}
					else
					{
						// The focused widget is not the first widget, therefore jump to the previous one

						HandoverFocus(FindPreviousToFocusedWidget(), Style.Effects.Previous);
					}
				}
			}
		}

		/// <summary>
		/// Changes the focus to the next widget
		/// </summary>
		public virtual void ChangeFocusNext()
		{
			// Same rules as ChangeFocusPrevious, mirrored at the last child.
			if (IsFocused && Count > 0)
			{
				if (Count == 1)
				{
					Style.Effects.HandoverFailed.Trigger();
				}
				else
				{
					if (FocusedWidget == widgets.Last())
					{
						// The focused widget is the last widget, therefore wrap the focus around

						if (FocusCyclic)
						{
							HandoverFocus(widgets.First(), Style.Effects.Next);
						}
						else
						{
							Style.Effects.HandoverFailed.Trigger();
						}
					}
					else
					{
						// The focused widget is not the last widget, therefore jump to the next one

						HandoverFocus(FindNextToFocusedWidget(), Style.Effects.Next);
					}
				}
			}
		}

		private TWidget FindPreviousToFocusedWidget()
		{
			// Returns null when the focused child is the first one; if no child matches, the last
			// child is returned.
			TWidget previous = default(TWidget);

			foreach (TWidget widget in widgets)
			{
				if (widget == FocusedWidget)
				{
					break;
				}

				previous = widget;
			}

			return previous;
		}
		private TWidget FindNextToFocusedWidget()
		{
			// If no child is focused, the first child is returned, because current starts out null
			// and matches; null when the focused child is last.
			TWidget current = default(TWidget);

			foreach (TWidget widget in widgets)
			{
				if (current == FocusedWidget)
				{
					return widget;
				}

				current = widget;
			}

			return null;
		}

		protected void HandoverFocus(TWidget widget, ITriggerable handler)
		{
			// The effect fires before focus actually moves.
			handler.Trigger();
			SetWidgetFocused(widget);
		}

		protected virtual void SetFirstWidgetFocused()
		{
			SetWidgetFocused(widgets.First());
		}
		protected virtual void SetLastWidgetFocused()
		{
			SetWidgetFocused(widgets.Last());
		}
		protected virtual void SetWidgetFocused(TWidget widget)
		{
			widget.RequestFocus();
			// The decorator follows the newly focused child's bounds, so its layout is refreshed
			// after every focus change.
			RefreshDecoratorLayout();
		}

		/// <summary>
		/// Clears the focused widget's focus
		/// </summary>
		public virtual void ClearFocusedWidgetFocus()
		{
			if (FocusedWidget != null)
			{
				FocusedWidget.ClearFocus();
			}
		}

		protected override void OnChildWidgetFocusReceived(Widget child)
		{
			ThrowInvalidOperationForNonChlid(child);

			if (IsFocused)
			{
				ClearFocusedWidgetFocus(); // Stop the focus handover message bounce between child widget and this composite widget
			}
			else
			{
				ReceiveFocus(); // This composite widget was not focused, but got the focus through a direct click on the child
			}

			// Assigned after the previous child's focus is cleared, so the new child is the value
			// that remains.
			FocusedWidget = (TWidget)child;
		}
		protected override void OnChildWidgetFocusLost(Widget child)
		{
			ThrowInvalidOperationForNonChlid(child);

			FocusedWidget = default(TWidget);
		}
		protected virtual void OnFocusedWidgetChanged(TWidget oldFocusedWidget)
		{
			if (FocusedWidgetChanged != null)
			{
				// The handler gets the old value first, then the new one; either may be null.
				FocusedWidgetChanged(oldFocusedWidget, FocusedWidget);
			}
		}
	}
}
