/*
 * These methods follow the XmlSerializer ShouldSerialize convention. Children are written only if
 * there are any. Measure constraints are written only when they differ from None. The combined
 * constraint is never written, because its getter throws. The decorator is written whenever one is
 * set.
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
		public bool ShouldSerializeXmlChildren()
		{
			return Count > 0;
		}
		public bool ShouldSerializeMeasureConstraints()
		{
			return MeasureConstraints != MeasureConstraints.None;
		}
		public bool ShouldSerializeMeasureConstraintsCombined()
		{
			return false;
		}
		public bool ShouldSerializeXmlFocusedWidgetDecorator()
		{
			return FocusedWidgetDecorator != null; // Don't use "HasDecorator" here, as this might deactivate the decorator!
		}
	}
}
