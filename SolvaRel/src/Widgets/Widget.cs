/*
 * Provides the base UI element. It turns mouse moves and button presses into enter, hover, leave,
 * down, up and click callbacks, and triggers selection from focus or hot keys. It also measures,
 * positions and draws one graphic. Layout runs as Measure then Arrange: Measure fills MeasuredSize
 * from the measure types, padding and content hint, and Arrange turns it into Bounds using the
 * alignment. Changing a layout property calls RefreshLayoutAutomatic, which climbs to the parent
 * or, at the root, lays out against the game viewport; focus changes and traversal also pass
 * between a widget and its Parent.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

using Component = SolvaRel.Framework.Component;
using GameComponent = SolvaRel.Framework.GameComponent;

#endregion

namespace SolvaRel.Widgets
{
	public class Widget : GameComponent
	{
		#region Messages

		/// <summary>
		/// Raised when a widget acts on another as its child although that widget's Parent is not
		/// this one.
		/// </summary>
		public const string MessageNonChild = "Non-child widget calling parent!";

		#endregion

		#region Constants

		public const string DefaultName = "Widget";

		#endregion

		#region Static Fields

		/// <summary>
		/// Namespace lists handed to the XML reader when widgets and graphics are deserialized; the
		/// graphic list also carries both widget namespaces.
		/// </summary>
		public static readonly List<string>
			FallbackNamespacesWidget = new List<string>(new[]
				{ "SolvaRel.Widgets", "SolvaRel.Widgets.Common" }),
			FallbackNamespacesGraphic = new List<string>(new[]
				{ "SolvaRel.Graphics", "SolvaRel.Widgets",
				"SolvaRel.Widgets.Common" });

		#endregion

		#region Delegates

		/// <summary>
		/// Returning false tells the widget that the handler declined the button event; see
		/// OnMouseDown for how a missing handler counts.
		/// </summary>
		public delegate bool MouseButtonHandler(GameTime gameTime, MouseDevice mouse, MouseButtonFlags buttons);
		public delegate void MouseMoveHandler(GameTime gameTime, MouseDevice mouse);
		public delegate void MouseOverlapHandler(GameTime gameTime, MouseDevice mouse, Widget overlapping);

		#endregion

		#region Nested Classes

		/// <summary>
		/// Wraps a widget so XmlSerializer reads and writes it through XmlSerializableObject,
		/// passing the widget fallback namespaces on read; the implicit conversion unwraps it back
		/// to TWidget.
		/// </summary>
		[XmlRoot("Widget")]
		public struct XmlSerializableWidget<TWidget> : System.Xml.Serialization.IXmlSerializable where TWidget : Widget
		{
			#region Constructors

			public XmlSerializableWidget(TWidget widget)
			{
				this.Widget = widget;
			}

			#endregion

			#region Conversion Operators

			public static implicit operator TWidget(XmlSerializableWidget<TWidget> obj) { return obj.Widget; }

			#endregion

			#region IXmlSerializable Implementations

			/// <summary>
			/// Returns null, as IXmlSerializable implementations are expected to.
			/// </summary>
			public System.Xml.Schema.XmlSchema GetSchema() { return (null); }

			public void ReadXml(System.Xml.XmlReader reader)
			{
				this.Widget = Utility.Xml.XmlSerializableObject<TWidget>.ReadXml(
					reader, SolvaRel.Widgets.Widget.FallbackNamespacesWidget);
			}

			public void WriteXml(System.Xml.XmlWriter writer)
			{
				Utility.Xml.XmlSerializableObject<TWidget>.WriteXml(writer, this.Widget);
			}

			#endregion

			#region Fields

			public TWidget Widget;

			#endregion
		}
		
		/// <summary>
		/// Same wrapper for drawables, reading with the graphic fallback namespaces; XmlGraphic
		/// uses it to put Graphic into XML.
		/// </summary>
		[XmlRoot("Graphic")]
		public struct XmlSerializableGraphic<TGraphic> : System.Xml.Serialization.IXmlSerializable where TGraphic : IScreenSpaceDrawable
		{
			#region Constructors

			public XmlSerializableGraphic(TGraphic graphic)
			{
				Graphic = graphic;
			}

			#endregion

			#region Conversion Operators

			public static implicit operator TGraphic(XmlSerializableGraphic<TGraphic> obj) { return obj.Graphic; }

			#endregion

			#region IXmlSerializable Implementations

			public System.Xml.Schema.XmlSchema GetSchema() { return (null); }

			public void ReadXml(System.Xml.XmlReader reader)
			{
				Graphic = Utility.Xml.XmlSerializableObject<TGraphic>.ReadXml(
					reader, Widget.FallbackNamespacesGraphic);
			}

			public void WriteXml(System.Xml.XmlWriter writer)
			{
				Utility.Xml.XmlSerializableObject<TGraphic>.WriteXml(writer, Graphic);
			}

			#endregion

			#region Fields

			public TGraphic Graphic;

			#endregion
		}
		
		#endregion
		
		#region Constructors

		public Widget()
			: this(WidgetStyle.Empty.Value)
		{}
		
		public Widget(ControlTrigger hotKeys)
			: this(WidgetStyle.Empty.Value, hotKeys)
		{}

		public Widget(WidgetStyle style)
			: this(style, ControlTrigger.Empty.Value)
		{}

		/// <summary>
		/// Sets the defaults the other constructors rely on: all mouse buttons handled, automatic
		/// layout refresh on, and the default name.
		/// </summary>
		public Widget(WidgetStyle style, ControlTrigger hotKeys)
		{
			Style = style;
			HotKeys = hotKeys;
			MouseButtonsHandled = MouseButtonFlags.All;
			AutoRefreshLayout = true;
			Name = DefaultName;
		}

		#endregion

		#region Methods

		/* General */

		public virtual Widget HandleMouseMove(GameTime gameTime, MouseDevice mouse, 
			Widget underMousePrevious = null, Widget underMouseCurrent = null)
		{
			// ReSharper disable once UnusedVariable
			var bounds = HandleMoveInPaddedBounds ? PaddedBounds : Bounds;

			// The return value is the widget now under the mouse, threaded from widget to widget.
			// When none has claimed it yet, this widget tests its own bounds and may claim it;
			// otherwise the given widget is returned unchanged and this one only reacts to being
			// covered.
			if (underMouseCurrent == null)
			{
				return HandleMouseMoveCapturing(gameTime, mouse, underMousePrevious, underMouseCurrent);
			}

			HandleMouseMoveAlreadyCaptured(gameTime, mouse, underMousePrevious, underMouseCurrent);

			return underMouseCurrent;
		}

		/// <summary>
		/// Inside the bounds (PaddedBounds when HandleMoveInPaddedBounds is set), enter is raised
		/// on the first move and hover on later ones, judged against underMousePrevious. Outside,
		/// leave is raised only if this was the previous owner, then outside, and null is returned.
		/// </summary>
		private Widget HandleMouseMoveCapturing(GameTime gameTime, MouseDevice mouse, Widget underMousePrevious,
			Widget underMouseCurrent)
		{
			var bounds = HandleMoveInPaddedBounds ? PaddedBounds : Bounds;

			if (bounds.Contains(mouse.ViewportPositionCurrent))
			{
				if (underMousePrevious != this)
				{
					OnMouseEnter(gameTime, mouse);
				}
				else
				{
					OnMouseHover(gameTime, mouse);
				}

				return (this);
			}

			if (underMousePrevious == this)
			{
				OnMouseLeave(gameTime, mouse);
			}

			OnMouseOutside(gameTime, mouse);

			return (null);
		}

		/// <summary>
		/// Another widget owns the mouse, so if this one owned it before it gets a leave event
		/// first, even with the cursor still inside its bounds; then overlapped is raised with the
		/// owner when inside, else outside.
		/// </summary>
		private void HandleMouseMoveAlreadyCaptured(GameTime gameTime, MouseDevice mouse, 
			Widget underMousePrevious, Widget underMouseCurrent)
		{
			if (underMousePrevious == this)
			{
				OnMouseLeave(gameTime, mouse);
			}

			var bounds = HandleMoveInPaddedBounds ? PaddedBounds : Bounds;

			if (bounds.Contains(mouse.ViewportPositionCurrent))
			{
				OnMouseOverlapped(gameTime, mouse, underMouseCurrent);
				return;
			}

			OnMouseOutside(gameTime, mouse);
		}
		
		protected virtual void OnMouseEnter(GameTime gameTime, MouseDevice mouse)
		{
			MouseEnter?.Invoke(gameTime, mouse);
		}

		protected virtual void OnMouseHover(GameTime gameTime, MouseDevice mouse)
		{
			MouseHover?.Invoke(gameTime, mouse);
		}

		/// <summary>
		/// Clearing the pressed buttons means a button pressed over this widget and released after
		/// the mouse left yields no click in HandleMouseUp.
		/// </summary>
		protected virtual void OnMouseLeave(GameTime gameTime, MouseDevice mouse)
		{
			MouseButtonsPressed = MouseButtonFlags.None;
			MouseLeave?.Invoke(gameTime, mouse);
		}

		protected virtual void OnMouseOutside(GameTime gameTime, MouseDevice mouse)
		{
			MouseOutside?.Invoke(gameTime, mouse);
		}

		protected virtual void OnMouseOverlapped(GameTime gameTime, MouseDevice mouse, Widget overlapping)
		{
			MouseOverlapped?.Invoke(gameTime, mouse, overlapping);
		}

		/// <summary>
		/// Tests Bounds, not PaddedBounds, whatever HandleMoveInPaddedBounds says. Only handled
		/// buttons are recorded as pressed, and before the handler runs, so a later click can still
		/// follow a declined down. Example: Left|Right with only Left handled records Left.
		/// </summary>
		public virtual Widget HandleMouseDown(GameTime gameTime, MouseDevice mouse, MouseButtonFlags buttons)
		{
			if (HandlesAnyMouseButtonsOf(buttons))
			{
				if (Bounds.Contains(mouse.ViewportPositionCurrent))
				{
					MouseButtonsPressed |= buttons & MouseButtonsHandled;

					if (OnMouseDown(gameTime, mouse, buttons))
					{
						return this;
					}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// With no handler the comparison is null == false, which is false, so the widget claims
		/// the event; only a handler returning false declines it. With several handlers attached,
		/// the last one's result counts.
		/// </summary>
		protected virtual bool OnMouseDown(GameTime gameTime, MouseDevice mouse, MouseButtonFlags buttons)
		{
			return !(MouseDown?.Invoke(gameTime, mouse, buttons) == false);
		}

		/// <summary>
		/// Up and click are judged separately and either returning true makes this widget the
		/// handler. A click fires only for released buttons still recorded as pressed. Example:
		/// pressed is Left|Right and Left is released, so pressed becomes Left, a click for Left is
		/// raised, and Right stays recorded.
		/// </summary>
		public virtual Widget HandleMouseUp(GameTime gameTime, MouseDevice mouse, MouseButtonFlags buttons)
		{
			Widget handling = null;

			if (HandlesAnyMouseButtonsOf(buttons))
			{
				if (Bounds.Contains(mouse.ViewportPositionCurrent))
				{
					var pressed = buttons & MouseButtonsPressed;
					// Drops the released buttons and masks what remains to the handled set.
					MouseButtonsPressed &= ~buttons & MouseButtonsHandled;
					
					if (OnMouseUp(gameTime, mouse, buttons))
					{
						handling = this;
					}
					
					if (pressed != MouseButtonFlags.None && OnMouseClick(gameTime, mouse, pressed))
					{
						handling = this;
					}
				}
			}

			return handling;
		}

		protected virtual bool OnMouseUp(GameTime gameTime, MouseDevice mouse, MouseButtonFlags buttons)
		{
			return !(MouseUp?.Invoke(gameTime, mouse, buttons) == false);
		}

		protected virtual bool OnMouseClick(GameTime gameTime, MouseDevice mouse, MouseButtonFlags buttons)
		{
			return !(MouseClick?.Invoke(gameTime, mouse, buttons) == false);
		}

		/// <summary>
		/// True when at least one given button is in MouseButtonsHandled; an empty set never
		/// matches.
		/// </summary>
		protected bool HandlesAnyMouseButtonsOf(MouseButtonFlags buttons)
		{
			return ((buttons & MouseButtonsHandled) != 0);
		}

		/// <summary>
		/// A focused widget whose Select control is pressed returns the select result at once,
		/// skipping hot keys. Otherwise hot keys are checked, and the short-circuit runs OnSelect
		/// only when they are pressed.
		/// </summary>
		public virtual bool HandleInput(GameTime gameTime)
		{
			if (IsFocused)
			{
				if (Controls.Select.IsPressed())
				{
					return OnSelect();
				}
			}
			
			// Otherwise, check hot keys.
			return HotKeys.IsPressed() && OnSelect();
		}

		/// <summary>
		/// The select effect fires before the handler even when no Select handler is set, and in
		/// that case false is returned.
		/// </summary>
		protected virtual bool OnSelect()
		{
			Effects.Select.Trigger();

			return (Select?.Invoke() == true);
		}

		/* Layout */

		public virtual void Measure(MeasureConstraints constraints, Utility.Size size)
		{
			// Content is measured first only when a dimension wraps content, since only then does
			// its hint feed the desired size. After clamping by the constraints, the content is
			// measured again at the final MeasuredSize with no constraints so it can fit the size
			// it actually got; that second result is discarded.
			var contentSize = Size.Zero;

			if (MeasureTypes.WrapsContent)
			{
				contentSize = MeasureContents(constraints, size);
			}

			var desiredSize = CalculateDesiredSize(size, contentSize);

			MeasuredSize = CalculateConstrainedSize(constraints, size, desiredSize);
		
			MeasureContents(MeasureConstraints.None, MeasuredSize);
		}

		/// <summary>
		/// The base widget's content is its graphic, so the graphic's hint size is the content
		/// size; overrides can measure other content.
		/// </summary>
		protected virtual Utility.Size MeasureContents(MeasureConstraints constraints, Utility.Size size)
		{
			return (Graphic.CalculateHintSize());
		}

		/// <summary>
		/// Each dimension picks the absolute size, the given size minus padding, or the content
		/// hint by its measure type. Example: width 200 with left and right padding of 10 gives 180
		/// for FillParent; a hint of 64 gives 64 for WrapContent.
		/// </summary>
		protected Utility.Size CalculateDesiredSize(Utility.Size size, Utility.Size contentHintSize)
		{
			var desiredSize = new Utility.Size();
			var measureType = MeasureTypes;

			desiredSize.ExpandWidthToFit(CalculateDesiredSizeDimension(measureType.Width, AbsoluteSize.Width,
				size.Width - (Padding.Left + Padding.Right), contentHintSize.Width));
			desiredSize.ExpandHeightToFit(CalculateDesiredSizeDimension(MeasureTypes.Height, AbsoluteSize.Height,
				size.Height - (Padding.Top + Padding.Bottom), contentHintSize.Height));

			return (desiredSize);
		}

		/// <summary>
		/// Any value outside the three handled members throws.
		/// </summary>
		public static int CalculateDesiredSizeDimension(MeasureType measureType, int absolute, int parent, int content)
		{
			switch (measureType)
			{
				case MeasureType.Absolute:
					return (absolute);
				case MeasureType.FillParent:
					return (parent);
				case MeasureType.WrapContent:
					return (content);
				default:
					throw new ArgumentOutOfRangeException(
						nameof(measureType), measureType, "Invalid enum value!");
			}
		}

		/// <summary>
		/// Applies each dimension's constraint against the given size minus padding. Example:
		/// desired width 300, size 200, horizontal padding 20: Maximum gives 180, Exact gives 180
		/// whatever was desired, None keeps 300.
		/// </summary>
		protected Utility.Size CalculateConstrainedSize(MeasureConstraints constraints, Utility.Size size, Utility.Size desired)
		{
			var desiredSize = new Utility.Size();

			desiredSize.ExpandWidthToFit(CalculateConstrainedSizeDimension(
				constraints.Width, desired.Width, size.Width - Padding.Horizontal));
			desiredSize.ExpandHeightToFit(CalculateConstrainedSizeDimension(
				constraints.Height, desired.Height, size.Height - Padding.Vertical));

			return (desiredSize);
		}
		
		public static int CalculateConstrainedSizeDimension(MeasureConstraint constraint, int desired, int max)
		{
			switch (constraint)
			{
				case MeasureConstraint.None:
					return (desired);
				case MeasureConstraint.Maximum:
					return (Math.Min(desired, max));
				case MeasureConstraint.Exact:
					return (max);
				default:
					throw new ArgumentOutOfRangeException(nameof(constraint), constraint, "Invalid enum value!");
			}
		}
		
		/// <summary>
		/// Returns the padded size so a parent reserves room for the child's padding as well as its
		/// content.
		/// </summary>
		protected static Utility.Size MeasureChildWidget(Widget child, MeasureConstraints constraints, Utility.Size size)
		{
			child.Measure(constraints, size);
			return (child.PaddedMeasuredSize);
		}

		public virtual void Arrange(Rectangle parentBounds)
		{
			CalculateBounds(parentBounds);
		}

		/// <summary>
		/// Bounds take MeasuredSize, which excludes padding, so Bounds is the content area and the
		/// padding lies around it, as PaddedBounds shows.
		/// </summary>
		protected void CalculateBounds(Rectangle parentBounds)
		{
			var position = CalculatePosition(parentBounds);
			Bounds = new Rectangle(position.X, position.Y, MeasuredSize.Width,
				MeasuredSize.Height);
		}

		/// <summary>
		/// The available range is the parent bounds inset by this widget's own padding; Absolute
		/// alignment uses AbsolutePosition as is, not offset by the parent.
		/// </summary>
		protected Point CalculatePosition(Rectangle parentBounds)
		{
			int x = CalculateStartPosition(Alignment.Horizontal.ToCommon(), AbsolutePosition.X, 
				parentBounds.Left + Padding.Left, parentBounds.Right - Padding.Right, MeasuredSize.Width),
				y = CalculateStartPosition(Alignment.Vertical.ToCommon(), AbsolutePosition.Y, 
				parentBounds.Top + Padding.Top, parentBounds.Bottom - Padding.Bottom, MeasuredSize.Height);

			return (new Point(x, y));
		}

		/// <summary>
		/// Example with range 10 to 110 and size 40: Start gives 10, End gives 70, Center gives 10
		/// + (100 - 40) / 2 = 40. Integer division drops an odd pixel, and a size wider than the
		/// range starts before rangeStart when centered or end-aligned.
		/// </summary>
		public static int CalculateStartPosition(CommonAlignment alignment, int absolute, int rangeStart,
			int rangeEnd, int size)
		{
			switch (alignment)
			{
				case CommonAlignment.Absolute:
					return (absolute);
				case CommonAlignment.Start:
					return (rangeStart);
				case CommonAlignment.Center:
					return (rangeStart + (rangeEnd - rangeStart - size) / 2);
				case CommonAlignment.End:
					return (rangeEnd - size);
				default:
					throw new ArgumentOutOfRangeException(nameof(alignment), alignment,
						"Invalid enum value!");
			}
		}
		
		/// <summary>
		/// Refreshes even when AutoRefreshLayout is off; RefreshLayoutAutomatic respects that flag.
		/// </summary>
		public void RefreshLayout()
		{
			RefreshLayout(true);
		}

		protected void RefreshLayoutAutomatic()
		{
			RefreshLayout(false);
		}

		// ReSharper disable once MemberCanBePrivate.Global
		protected void RefreshLayout(bool forced)
		{
			// A child hands the refresh to its parent, which decides how much to redo; a widget
			// without a parent is the root and is laid out against the game viewport with no
			// constraints.
			if (forced || AutoRefreshLayout)
			{
				if (Parent != null)
				{
					Parent.RefreshChildWidgetLayout(this, forced);
				}
				else
				{
					RefreshLayout(MeasureConstraints.None, Game.Instance.Viewport.Bounds);
				}
			}
		}

		/// <summary>
		/// Measure must come before Arrange, because Arrange positions with MeasuredSize.
		/// </summary>
		public void RefreshLayout(MeasureConstraints constraints, Rectangle bounds)
		{
			Measure(constraints, new Utility.Size(bounds.Width, bounds.Height));
			Arrange(bounds);
		}

		/// <summary>
		/// When this parent wraps content its own size depends on the child, so it refreshes itself
		/// and the refresh may climb further; a non-forced refresh stops here if this parent has
		/// AutoRefreshLayout off. Otherwise only the child is laid out again inside this parent's
		/// current Bounds.
		/// </summary>
		protected virtual void RefreshChildWidgetLayout(Widget child, bool forced)
		{
			// Rejects, with MessageNonChild, a widget whose Parent is not this one.
			ThrowInvalidOperationForNonChlid(child);

			if (MeasureTypes.WrapsContent)
			{
				RefreshLayout(forced);
			}
			else
			{
				child.RefreshLayout(MeasureConstraints.None, Bounds);
			}
		}

		/// <summary>
		/// The value is always stored, but layout is refreshed only when condition holds and the
		/// value really changed, and only after the store so the refresh sees the new value.
		/// </summary>
		protected void ChangeValueAndRefreshLayoutAutomatic<T>(ref T value, T other,
			bool condition = true) where T : IEquatable<T>
		{
			if (condition)
			{
				if (!value.Equals(other))
				{
					value = other;

					RefreshLayoutAutomatic();
					return;
				}
			}

			value = other;
		}

		protected void ThrowInvalidOperationForNonChlid(Widget child)
		{
			Throw.InvalidOperation.If(child.Parent != this, MessageNonChild);
		}

		/* Events */

		protected virtual void OnMeasuredSizeChanged(Size oldSize)
		{
			MeasuredSizeChanged?.Invoke(oldSize, MeasuredSize);
		}

		protected virtual void OnBoundsChanged(Rectangle oldBounds)
		{
			BoundsChanged?.Invoke(oldBounds, Bounds);
		}

		/// <summary>
		/// AbsoluteSize is used only by a dimension measured as Absolute, so other changes need no
		/// refresh. The check compares integer sizes, so a float change that converts to the same
		/// Size triggers nothing.
		/// </summary>
		private void CheckAbsoluteSizeChanged(Size old)
		{
			if (HasAbsoluteSizeChanged(old, AbsoluteSize))
			{
				RefreshLayoutAutomatic();
			}
		}

		private bool HasAbsoluteSizeChanged(Size old, Size current)
		{
			return (HasAbsoluteSizeDimensionChanged(MeasureTypes.Width, old.Width, current.Width)
				|| HasAbsoluteSizeDimensionChanged(MeasureTypes.Height, old.Height, current.Height));
		}

		private bool HasAbsoluteSizeDimensionChanged(MeasureType dimension, int old, int current)
		{
			return (dimension == MeasureType.Absolute && old != current);
		}

		private void CheckAbsolutePositionChanged(Point old)
		{
			if (HasAbsolutePositionChanged(old, AbsolutePosition))
			{
				RefreshLayoutAutomatic();
			}
		}

		/// <summary>
		/// Likewise a position change matters only on an axis whose alignment is Absolute.
		/// </summary>
		private bool HasAbsolutePositionChanged(Point old, Point current)
		{
			return (HasAbsolutePositionDimensionChanged(Alignment.Vertical.ToCommon(), old.Y, current.Y)
				|| HasAbsolutePositionDimensionChanged(Alignment.Horizontal.ToCommon(), old.X, current.X));
		}

		private bool HasAbsolutePositionDimensionChanged(CommonAlignment alignment, int old, int current)
		{
			return (alignment == CommonAlignment.Absolute && old != current);
		}

		/* Drawing */

		public override void Draw(GameTime gameTime)
		{
			// The graphic fills Bounds, so the padding stays outside the drawn area.
			Graphic.DrawInScreenSpace(gameTime, Bounds);
		}

		/* Focus */

		public virtual void RequestFocus()
		{
			// Does nothing when already focused, so FocusReceived is not raised twice.
			if (!IsFocused)
			{
				ReceiveFocus();
				OnFocusReceived();
			}
		}

		/// <summary>
		/// The flag is set before the parent is told, so the parent sees this widget as focused.
		/// The base OnChildWidgetFocusReceived always throws, so a parent must override it for a
		/// child to take focus.
		/// </summary>
		protected void ReceiveFocus()
		{
			IsFocused = true;
			Parent?.OnChildWidgetFocusReceived(this);
		}

		protected virtual void OnChildWidgetFocusReceived(Widget child)
		{
			ThrowNonChildWidgetExceptions();
		}

		protected virtual void OnFocusReceived()
		{
			FocusReceived?.Invoke();
		}

		/// <summary>
		/// The parent is told before this widget's own FocusLost handler runs.
		/// </summary>
		public virtual void ClearFocus()
		{
			if (IsFocused)
			{
				IsFocused = false;
				Parent?.OnChildWidgetFocusLost(this);
				OnFocusLost();
			}
		}
		
		protected virtual void OnChildWidgetFocusLost(Widget child)
		{
			ThrowNonChildWidgetExceptions();
		}

		protected virtual void OnFocusLost()
		{
			FocusLost?.Invoke();
		}

		/// <summary>
		/// Throws every time it is called; the base child-focus callbacks rely on that.
		/// </summary>
		protected void ThrowNonChildWidgetExceptions()
		{
			throw new InvalidOperationException(MessageNonChild);
		}

		/* Component Hierarchy */

		public Widget FindWidget(string name)
		{
			// Returns the widget on which the find function stops the traversal, or null.
			return (TraverseWidgets<string>(Component.FindTraverseFunction<Widget>, name));
		}

		public void FindWidget(string name, ICollection<Widget> widgets)
		{
			// The name and the target collection travel to the find function together as one pair.
			TraverseWidgets<Pair<string, ICollection<Widget>>>(Component.FindTraverseFunction<Widget>,
				new Pair<string, ICollection<Widget>>(name, widgets));
		}

		public Widget TraverseWidgets(Component.HierarchyTraverseFunction<Widget, object> traverseFunction,
			object argument = null, int depth = 0)
		{
			return (TraverseWidgets<object>(traverseFunction, argument, depth));
		}

		public virtual Widget TraverseWidgets<T>(Component.HierarchyTraverseFunction<Widget, T> traverseFunction,
			T argument = default(T), int depth = 0)
		{
			// Continue descends into the children one level deeper, SkipChildren prunes this
			// subtree and yields null, and Return stops with this widget.
			TraverseResult result = traverseFunction(this, argument, depth);

			switch (result)
			{
				case TraverseResult.Continue:
					return (TraverseChildWidgets(traverseFunction, argument, depth + 1));
				case TraverseResult.SkipChildren:
					return (null);
				case TraverseResult.Return:
					return (this);
				default:
					throw new ArgumentOutOfRangeException(
						"", result, "Invalid TraverseResult enum value!");
			}
		}

		protected virtual Widget TraverseChildWidgets<T>(Component.HierarchyTraverseFunction<Widget, T> traverseFunction,
			T argument, int depth)
		{
			// A plain widget has no child widgets, so nothing below it is found.
			return (null);
		}

		public static Widget TraverseChildWidgetsHelper<TEnumerable, TWidget, T>(
			TEnumerable widgets, Component.HierarchyTraverseFunction<Widget, T> traverseFunction,
			T argument, int depth)
			where TEnumerable : IEnumerable<TWidget>
			where TWidget : Widget
		{
			// Visits widgets in enumeration order and stops at the first subtree that returns a
			// widget; an empty sequence gives null.
			Widget found = null;

			foreach (TWidget widget in widgets)
			{
				found = widget.TraverseWidgets(traverseFunction, argument, depth);

				if (found != null)
				{
					break;
				}
			}

			return (found);
		}

		protected override Component TraverseChildren<T>(
			Component.HierarchyTraverseFunction<Component, T> traverseFunction, T argument, int depth)
		{
			// Routes the general component traversal to the widget children, so both traversal
			// paths see the same children.
			return (TraverseChildWidgets(traverseFunction, argument, depth));
		}

		/* Serialization */

		public virtual bool ShouldSerializeMouseButtonsHandled()
		{
			// XmlSerializer calls these ShouldSerialize methods to leave out members at their
			// default; here the default is all buttons handled, as the constructor sets.
			return MouseButtonsHandled != MouseButtonFlags.All;
		}

		public bool ShouldSerializeHotKeys()
		{
			return HotKeys.Controls.Count > 0;
		}

		public bool ShouldSerializeXmlGraphic()
		{
			// The null drawable is the field's starting value, so it is left out of the XML.
			return (Graphic != NullScreenSpaceDrawable.Instance);
		}

		public virtual bool ShouldSerializeMeasureTypes()
		{
			return (MeasureTypes != MeasureTypes.Absolute);
		}

		public bool ShouldSerializeMeasureTypesCombined()
		{
			return (false);
		}

		public bool ShouldSerializeAbsoluteSize()
		{
			return (AbsoluteSize != Size.Zero);
		}

		public bool ShouldSerializeAbsolutePosition()
		{
			return (AbsolutePosition != Point.Zero);
		}

		public bool ShouldSerializeAlignment()
		{
			return (Alignment != Alignment.Absolute);
		}

		public bool ShouldSerializePadding()
		{
			return (Padding != Padding.None);
		}

		#endregion

		#region Properties

		/* General */

		[XmlIgnore]
		public Widget Parent { get; internal set; }
		
		[XmlIgnore]
		public WidgetStyle Style
		{
			get { return (style); }
			set { NonNullable.Set(ref style, value, nameof(Style)); }
		}

		/// <summary>
		/// Controls and Effects are read through Style on every access, so replacing Style replaces
		/// them too.
		/// </summary>
		public WidgetControls Controls => (Style.Controls);

		[XmlIgnore]
		public WidgetEffects Effects => (Style.Effects);

		/* Input */

		/// <summary>
		/// Gets or sets whether the mouse handling should be done from the padded bounds instead of the actual bounds.
		/// </summary>
		[DefaultValue(false)]
		public bool HandleMoveInPaddedBounds { get; set; }
		
		[XmlIgnore]
		public MouseMoveHandler MouseEnter { get; set; }
		
		[XmlIgnore]
		public MouseMoveHandler MouseHover { get; set; }
		
		[XmlIgnore]
		public MouseMoveHandler MouseLeave { get; set; }
		
		[XmlIgnore]
		public MouseMoveHandler MouseOutside { get; set; }
		
		[XmlIgnore]
		public MouseOverlapHandler MouseOverlapped { get; set; }
		
		[XmlIgnore]
		public MouseButtonHandler MouseDown { get; set; }
		
		[XmlIgnore]
		public MouseButtonHandler MouseUp { get; set; }
		
		[XmlIgnore]
		public MouseButtonHandler MouseClick { get; set; }

		public MouseButtonFlags MouseButtonsHandled
		{
			get { return (mouseButtonsHandled); }
			set
			{
				// Rejects values outside 0 to 127 taken as an integer.
				Throw.ArgumentOutOfRange.Inclusive((int)value, 0, 127, nameof(value));

				mouseButtonsHandled = value;
				// Drops pressed buttons that are no longer handled, keeping MouseButtonsPressed
				// within MouseButtonsHandled.
				MouseButtonsPressed &= value;
			}
		}
		
		/// <summary>
		/// Buttons pressed over this widget and not yet released; cleared when the mouse leaves.
		/// </summary>
		[XmlIgnore]
		public MouseButtonFlags MouseButtonsPressed { get; protected set; }

		public ControlTrigger HotKeys
		{
			get { return (hotKeys); }
			set { NonNullable.Set(ref hotKeys, value, nameof(HotKeys)); }
		}

		/* Graphics */

		[XmlIgnore]
		public IScreenSpaceDrawable Graphic
		{
			get { return (graphic); }
			set
			{
				// Layout is refreshed only for a different drawable, since its hint size feeds
				// content measuring.
				if (graphic != value)
				{
					NonNullable.Set(ref graphic, value, nameof(Graphic));
					RefreshLayoutAutomatic();
				}
			}
		}

		[XmlElement("Graphic")]
		public XmlSerializableGraphic<IScreenSpaceDrawable> XmlGraphic
		{
			get { return new XmlSerializableGraphic<IScreenSpaceDrawable>(Graphic); }
			// Assigning through Graphic means that deserializing also refreshes the layout.
			set { Graphic = value.Graphic; }
		}

		/* Layout */

		public MeasureTypes MeasureTypes
		{
			get { return (measureTypes); }
			set { this.ChangeValueAndRefreshLayoutAutomatic(ref measureTypes, value); }
		}

		/// <summary>
		/// Lets XML give one measure type for both width and height; it can only be set, and
		/// ShouldSerializeMeasureTypesCombined keeps the serializer from reading its throwing
		/// getter.
		/// </summary>
		[XmlElement("MeasureType")]
		public MeasureType MeasureTypesCombined
		{
			get
			{
				throw new InvalidOperationException(
					"The \"MeasureTypesCombined\" property of the widget can only be set!");
			}
			set
			{
				MeasureTypes = new MeasureTypes(value, value);
			}
		}

		public Size AbsoluteSize
		{
			// Stored as a float vector so AbsoluteSizeF can hold fractions; this property converts
			// to and from Size.
			get { return (absoluteSizeF.ToSize()); }
			set
			{
				// The old value is read before storing so the change check compares the two
				// integer sizes.
				Size old = AbsoluteSize;

				absoluteSizeF = value.ToVector2();
				CheckAbsoluteSizeChanged(old);
			}
		}

		[XmlIgnore]
		public Vector2 AbsoluteSizeF
		{
			get { return (absoluteSizeF); }
			set
			{
				Size old = AbsoluteSize;

				absoluteSizeF = value;
				CheckAbsoluteSizeChanged(old);
			}
		}

		public Point AbsolutePosition
		{
			// Stored as a float vector like the size, with the old Point read before storing for
			// the change check.
			get { return (absolutePositionF.ToPoint()); }
			set
			{
				Point old = AbsolutePosition;

				absolutePositionF = MathExtension.ToVector2(value);
				CheckAbsolutePositionChanged(old);
			}
		}

		[XmlIgnore]
		public Vector2 AbsolutePositionF
		{
			get { return (absolutePositionF); }
			set
			{
				Point old = AbsolutePosition;

				absolutePositionF = value;
				CheckAbsolutePositionChanged(old);
			}
		}

		public Alignment Alignment
		{
			get { return (alignment); }
			set { this.ChangeValueAndRefreshLayoutAutomatic(ref alignment, value); }
		}
		
		public Padding Padding
		{
			get { return (padding); }
			set { this.ChangeValueAndRefreshLayoutAutomatic(ref padding, value); }
		}

		[XmlIgnore]
		public Size MeasuredSize
		{
			get { return (measuredSize); }
			protected set
			{
				// MeasuredSizeChanged fires only on a real change, with the old and new size.
				Size old = MeasuredSize;

				measuredSize = value;

				if (old != value)
				{
					OnMeasuredSizeChanged(old);
				}
			}
		}

		[XmlIgnore]
		public Action<Size, Size> MeasuredSizeChanged { get; set; }
		
		[XmlIgnore]
		public Size PaddedMeasuredSize
		{
			get
			{
				// Example: measured 100x40 with padding 5 on every side gives 110x50.
				var size = MeasuredSize;
				var padding = Padding;

				size.Width += padding.Horizontal;
				size.Height += padding.Vertical;

				return size;
			}
		}
		
		[XmlIgnore]
		public Rectangle Bounds
		{
			get { return (bounds); }
			protected set
			{
				Rectangle old = Bounds;

				bounds = value;

				if (old != value)
				{
					OnBoundsChanged(old);
				}
			}
		}

		[XmlIgnore]
		public Action<Rectangle, Rectangle> BoundsChanged { get; set; }
		
		[XmlIgnore]
		public Rectangle PaddedBounds
		{
			get
			{
				// Example: Bounds (50, 50, 100, 40) with padding 5 on every side gives (45, 45,
				// 110, 50).
				var bounds = Bounds;
				var padding = Padding;

				bounds.X -= padding.Left;
				bounds.Y -= padding.Top;
				bounds.Width += padding.Left + padding.Right;
				bounds.Height += padding.Top + padding.Bottom;

				return bounds;
			}
		}

		/// <summary>
		/// When false, property changes no longer relayout; a call to RefreshLayout() still does.
		/// </summary>
		[XmlIgnore]
		public bool AutoRefreshLayout { get; set; }
		
		/* Focus */

		[XmlIgnore]
		public Func<bool> Select { get; set; }
		
		[XmlIgnore]
		public bool IsFocused { get; protected set; }

		[XmlIgnore]
		public Action FocusReceived { get; set; }

		[XmlIgnore]
		public Action FocusLost { get; set; }

		#endregion

		#region Fields

		private WidgetStyle style;
		private ControlTrigger hotKeys;
		private MouseButtonFlags mouseButtonsHandled;
		/// <summary>
		/// Starts as the null drawable rather than null, so Draw and MeasureContents can call it
		/// without a check.
		/// </summary>
		private IScreenSpaceDrawable graphic = NullScreenSpaceDrawable.Instance;
		private MeasureTypes measureTypes;
		private Vector2 absoluteSizeF;
		private Vector2 absolutePositionF;
		private Alignment alignment;
		private Padding padding;
		private Size measuredSize;
		private Rectangle bounds;

		#endregion
	}
}
