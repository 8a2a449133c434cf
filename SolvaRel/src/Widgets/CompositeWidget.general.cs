/*
 * The constructors create the empty child collection, choose the list used for reverse mouse
 * traversal, make focus cyclic by default and set the default name.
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
	[XmlRoot("CompositeWidget")]
	public partial class CompositeWidget<TWidget, TCollection> : Widget
		where TWidget : Widget
		where TCollection : ICollection<TWidget>, new()
	{
		public CompositeWidget() : this(WidgetStyle.Empty.Value) { }
		public CompositeWidget(WidgetStyle style)
			: base(style)
		{
			widgets = new TCollection();
			// If TCollection is itself an IList<TWidget>, it is reused so that mouse handling can
			// index it directly; otherwise mouse handling fills and clears a separate list on each
			// event.
			reverseList = widgets as IList<TWidget> ?? new List<TWidget>();
			FocusCyclic = true;
			Name = DefaultName;
		}
	}
}
