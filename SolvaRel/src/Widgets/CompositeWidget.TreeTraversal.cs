using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;

using Microsoft.Xna.Framework;

using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;

using Component = SolvaRel.Framework.Component;

namespace SolvaRel.Widgets
{
	public partial class CompositeWidget<TWidget, TCollection> : Widget
		where TWidget : Widget
		where TCollection : ICollection<TWidget>, new()
	{
		protected override Widget TraverseChildWidgets<T>(Component.HierarchyTraverseFunction<Widget, T> traverseFunction, T argument, int depth)
		{
			// Children are visited in collection order.
			return TraverseChildWidgetsHelper<TCollection, TWidget, T>(widgets, traverseFunction, argument, depth);
		}

		// Child traversal events
		protected virtual void OnChildWidgetAdded(TWidget widget) { }
		protected virtual void OnChildWidgetRemoved(TWidget widget) { }
		protected virtual void OnChildWidgetsCleared() { }

		// Focus traversal events
		protected override void OnFocusReceived()
		{
			// Focus first widget (first, because child widgets
			// can pass the focus back to this!)
			if (Count > 0)
			{
				// The Count check is needed because SetFirstWidgetFocused calls First(), which
				// throws on an empty collection.
				SetFirstWidgetFocused();
			}

			base.OnFocusReceived();
		}
		protected override void OnFocusLost()
		{
			// Clear focus of child widgets
			ClearFocusedWidgetFocus();

			// The child loses focus before this widget's own focus-lost handling runs.
			base.OnFocusLost();
		}
	}
}
