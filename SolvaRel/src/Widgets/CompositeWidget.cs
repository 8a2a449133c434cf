/*
 * Holds the composite's core state: the child collection, the measure constraints, the focused
 * child and its decorator, plus the properties used for XML. Add, Remove and Clear keep each
 * child's Parent in step with membership, move or clear focus, and refresh the layout. The
 * FocusedWidget setter is the single point that raises FocusedWidgetChanged, and it does so only
 * when the reference changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;

using Microsoft.Xna.Framework;

using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;
using System.Collections;

namespace SolvaRel.Widgets
{
	public partial class CompositeWidget<TWidget, TCollection>
		where TWidget : Widget
		where TCollection : ICollection<TWidget>, new()
	{
		public const string DefaultName = "CompositeWidget";

		protected readonly TCollection widgets;

		// Layout
		private MeasureConstraints measureConstraints;

		// Reverse list (for faster mouse input traversal)
		protected readonly IList<TWidget> reverseList;

		// Focus traversal
		private TWidget focusedWidget = default(TWidget);

		[XmlIgnore]
		public CompositeWidgetCollectionWrapper AsCollection
		{
			// A new wrapper is made on each access; it holds only a reference to this composite.
			get { return new CompositeWidgetCollectionWrapper(this); }
		}

		public int Count
		{
			get
			{
				return widgets.Count;
			}
		}
		public bool IsReadOnly
		{
			get
			{
				return widgets.IsReadOnly;
			}
		}

		/// <summary>
		/// Gets the children of this composite widget. Setting this property calls Clear first!
		/// </summary>
		[XmlIgnore]
		public IEnumerable<TWidget> Children
		{
			get
			{
				// Returns a copy, so callers can keep enumerating while the composite is changed.
				return new List<TWidget>(widgets);
			}
			set
			{
				// Clear detaches the old children first. Add then skips any item that already has
				// a Parent, so such items are silently left out.
				Clear();
				foreach (var widget in value)
				{
					Add(widget);
				}
			}
		}

		[XmlArrayItem("Child")]
		[XmlArray("Children")]
		public XmlSerializableWidget<TWidget>[] XmlChildren
		{
			get
			{
				// The array is sized to Count and filled in enumeration order.
				XmlSerializableWidget<TWidget>[] result = new XmlSerializableWidget<TWidget>[Count];

				int fill = 0;
				foreach (TWidget widget in widgets)
				{
					result[fill++] = new XmlSerializableWidget<TWidget>(widget);
				}

				return result;
			}
			set
			{
				Clear();
				foreach (XmlSerializableWidget<TWidget> widget in value)
				{
					Add(widget);
				}
			}
		}

		// Layout
		public MeasureConstraints MeasureConstraints
		{
			get { return measureConstraints; }
			set
			{
				this.ChangeValueAndRefreshLayoutAutomatic(ref measureConstraints, value, Count > 0);
			}
		}
		[XmlElement("MeasureConstraint")]
		public MeasureConstraint MeasureConstraintsCombined
		{
			// This property is write-only for XML, which is why
			// ShouldSerializeMeasureConstraintsCombined returns false.
			get { throw new InvalidOperationException("The \"MeasureConstraintsCombined\" property of the composite widget can only be set!"); }
			// The single constraint is passed as both constructor arguments.
			set { MeasureConstraints = new MeasureConstraints(value, value); }
		}

		// Focus traversal
		[DefaultValue(true)]
		public bool FocusCyclic
		{
			get;
			set;
		}

		[XmlIgnore]
		public TWidget FocusedWidget
		{
			get { return focusedWidget; }
			protected set
			{
				// The old value is captured before assignment so the change handler receives both
				// the old and the new child.
				TWidget oldFocusedWidget = FocusedWidget;
				focusedWidget = value;

				// The comparison is by reference; assigning the same child again, or null over
				// null, raises nothing.
				if (!ReferenceEquals(oldFocusedWidget, value))
				{
					OnFocusedWidgetChanged(oldFocusedWidget);
				}
			}
		}

		[XmlIgnore]
		public Action<TWidget, TWidget> FocusedWidgetChanged
		{
			get;
			set;
		}

		[XmlIgnore]
		public Widget FocusedWidgetDecorator
		{
			get;
			set;
		}

		[XmlElement("FocusedWidgetDecorator")]
		public XmlSerializableObject<Widget> XmlFocusedWidgetDecorator
		{
			get { return FocusedWidgetDecorator; }
			set { FocusedWidgetDecorator = value; }
		}

		[XmlIgnore]
		public bool HasActiveDecorator
		{
			// Draw, Update and the layout methods all check this, so the decorator is idle
			// whenever no child is focused.
			get { return FocusedWidget != null && FocusedWidgetDecorator != null; }
		}

		[DefaultValue(false)]
		public bool InputFallThrough
		{
			get;
			set;
		}

		public bool Contains(TWidget item)
		{
			return widgets.Contains(item);
		}
		public void CopyTo(TWidget[] array, int arrayIndex)
		{
			widgets.CopyTo(array, arrayIndex);
		}

		public void Add(TWidget item)
		{
			// Items that already have a parent, including children of this composite, are ignored,
			// as is the composite itself. This keeps an item from being added twice.
			if (item.Parent == null && !ReferenceEquals(item, this))
			{
				item.Parent = this;
				widgets.Add(item);

				// When the composite is already focused and gains its first child, that child
				// takes focus, as OnFocusReceived would have done.
				if (IsFocused && Count == 1)
				{
					SetFirstWidgetFocused();
				}

				OnChildWidgetAdded(item);
				RefreshLayoutAutomatic();
			}
		}
		public void Clear()
		{
			// Focus is cleared and subclasses are notified before the children are detached and
			// the collection is emptied.
			ClearFocusedWidgetFocus();
			OnChildWidgetsCleared();

			foreach (TWidget widget in widgets)
			{
				widget.Parent = null;
			}

			// The count is saved before clearing, so clearing an empty composite skips the layout
			// refresh.
			int oldCount = Count;
			widgets.Clear();

			if (oldCount > 0)
			{
				RefreshLayoutAutomatic();
			}
		}
		public bool Remove(TWidget item)
		{
			bool result = false;

			if (widgets.Contains(item))
			{
				item.Parent = null;

				if (FocusedWidget == item)
				{
					// The handover runs while the item is still in the collection, so the
					// previous/next search can find it by position.
					HandleFocusedWidgetRemoved();
				}

				result = widgets.Remove(item);

				OnChildWidgetRemoved(item);
				RefreshLayoutAutomatic();
			}

			return result;
		}
		protected virtual void HandleFocusedWidgetRemoved()
		{
			// Change the focus to the next widget, if there is one
			if (Count > 1)
			{
				// For children A, B, C: removing a focused A moves focus to B, removing C moves it
				// to B, and removing B moves it to A.
				if (widgets.First() == FocusedWidget) // If the removed widget was the first widget, shift focus to the next widget, otherwise to the previous
				{
					HandoverFocus(FindNextToFocusedWidget(), NullTriggerable.Instance);
				}
				else
				{
					HandoverFocus(FindPreviousToFocusedWidget(), NullTriggerable.Instance);
				}
			}
			else
			{
				ClearFocusedWidgetFocus(); // Clear focus here, because child->FocusLost event does not fire...
			}
		}

		public IEnumerator<TWidget> GetEnumerator()
		{
			return widgets.GetEnumerator();
		}
	}
}
