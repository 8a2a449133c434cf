/*
 * Closes the generics the same way for ListWidget: ListWidget<TList> fixes the items to Widget,
 * and ListWidget fixes the list to List<Widget>. Constructors only forward the style to the base.
 */
using System.Collections.Generic;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;

namespace SolvaRel.Widgets
{
    public class ListWidget<TList> : ListWidget<Widget, TList>
        where TList : IList<Widget>, new()
    {
        public ListWidget()
        {

        }

        public ListWidget(WidgetStyle style)
            : base(style)
        {

        }
    }

    public class ListWidget : ListWidget<List<Widget>>
    {
        public ListWidget()
        {
            
        }

        public ListWidget(WidgetStyle style)
            : base(style)
        {
            
        }
    }
}
