/*
 * A value-type view that exposes a composite widget as an ICollection<TWidget>. Every member
 * forwards to the composite's own method or property of the same name, so changes made through the
 * view still update each child's Parent, the focus and the layout as the composite's Add, Remove
 * and Clear do. The struct holds only a reference, so every copy acts on the same composite.
 */
using System;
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
		public struct CompositeWidgetCollectionWrapper : ICollection<TWidget>
		{
			public readonly CompositeWidget<TWidget, TCollection> CompositeWidget;
			public CompositeWidgetCollectionWrapper(CompositeWidget<TWidget, TCollection> compositeWidget)
			{
				Throw.ArgumentNull.IsNull(compositeWidget, "compositeWidget");

				this.CompositeWidget = compositeWidget;
			}

			public void Add(TWidget item)
			{
				CompositeWidget.Add(item);
			}
			public void Clear()
			{
				CompositeWidget.Clear();
			}
			public bool Contains(TWidget item)
			{
				return CompositeWidget.Contains(item);
			}
			public void CopyTo(TWidget[] array, int arrayIndex)
			{
				CompositeWidget.CopyTo(array, arrayIndex);
			}
			public bool Remove(TWidget item)
			{
				return CompositeWidget.Remove(item);
			}

			public int Count
			{
				get { return CompositeWidget.Count; }
			}
			public bool IsReadOnly
			{
				get { return CompositeWidget.IsReadOnly; }
			}

			/// <summary>
			/// Both enumerator forms return the composite's enumerator, which comes straight from
			/// its underlying collection.
			/// </summary>
			IEnumerator<TWidget> IEnumerable<TWidget>.GetEnumerator()
			{
				return CompositeWidget.GetEnumerator();
			}
			IEnumerator IEnumerable.GetEnumerator()
			{
				return CompositeWidget.GetEnumerator();
			}
		}
	}
}
