/*
 * Measures and arranges the composite and its children. Measure works in two passes. When the
 * widget wraps content, the children are measured first to find a desired size. That size is
 * constrained and stored as MeasuredSize. The children are then measured again against that final
 * size.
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
		public override void Measure(MeasureConstraints constraints, Size size)
		{
			Size desiredSize = Size.Zero;

			if (MeasureTypes.WrapsContent)
			{
				desiredSize = MeasureContents(constraints, size);
			}

			Size constrainedDesiredSize = CalculateDesiredSize(size, desiredSize);

			MeasuredSize = CalculateConstrainedSize(constraints, size, constrainedDesiredSize);

			// The second pass uses this widget's MeasureConstraints property, not the constraints
			// parameter, and its result is discarded; it only lets the children measure against
			// the final size.
			MeasureContents(MeasureConstraints, MeasuredSize);
		}
		protected override Size MeasureContents(MeasureConstraints constraints, Size size)
		{
			Size contentSize = base.MeasureContents(constraints, size);

			foreach (TWidget widget in widgets)
			{
				// The content size starts from the base content size and is expanded by each
				// child's measured size.
				contentSize.ExpandToFit(MeasureChildWidget(widget, constraints, size));
			}

			return contentSize;
		}
		public override void Arrange(Rectangle parentBounds)
		{
			base.Arrange(parentBounds);

			foreach (TWidget widget in widgets)
			{
				// Children are arranged inside this widget's Bounds, which base.Arrange has just
				// set, not inside parentBounds.
				widget.Arrange(Bounds);
			}

			// This runs after the children are arranged because the decorator is laid out over the
			// focused child's new bounds.
			RefreshDecoratorLayout();
		}

		protected override void RefreshChildWidgetLayout(Widget child, bool forced)
		{
			ThrowInvalidOperationForNonChlid(child);

			// A wrapping composite's own size depends on its children, so the whole layout is
			// refreshed; otherwise only the child is re-laid out within the current bounds.
			if (MeasureTypes.WrapsContent)
			{
				RefreshLayout(forced);
			}
			else
			{
				child.RefreshLayout(MeasureConstraints, Bounds);
			}
		}
		protected virtual void RefreshDecoratorLayout()
		{
			if (HasActiveDecorator) // Refresh decorator
			{
				// The decorator gets no measure constraints and is laid out over the focused
				// child's bounds.
				FocusedWidgetDecorator.RefreshLayout(MeasureConstraints.None, FocusedWidget.Bounds);
			}
		}
	}
}
