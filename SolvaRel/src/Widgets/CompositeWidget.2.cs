/*
 * Closes the generic parameters step by step: CompositeWidget<TCollection> fixes the item type to
 * Widget, and CompositeWidget also fixes the collection to List<Widget>. XmlRoot serializes both
 * under the name CompositeWidget; constructors only forward the style.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;

namespace SolvaRel.Widgets
{
    [XmlRoot("CompositeWidget")]
    public class CompositeWidget<TCollection> : CompositeWidget<Widget, TCollection>
        where TCollection : ICollection<Widget>, new()
    {
        public CompositeWidget()
        {

        }

        public CompositeWidget(WidgetStyle style)
            : base(style)
        {

        }
    }

    [XmlRoot("CompositeWidget")]
    public class CompositeWidget : CompositeWidget<List<Widget>>
    {
        public CompositeWidget()
        {

        }

        public CompositeWidget(WidgetStyle style)
            : base(style)
        {

        }
    }
}
