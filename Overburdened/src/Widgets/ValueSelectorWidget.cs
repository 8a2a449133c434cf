/*
 * Lets the user step through a fixed, non-empty list of values with left and right, or advance by
 * one with select. The list is copied into a read-only collection at construction. Every index is
 * reduced modulo the count, and ValueChanged fires only when the index actually changes.
 */
using System;
using System.Collections.ObjectModel;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using Microsoft.Xna.Framework;

namespace Overburdened.Widgets
{
	public class ValueSelectorWidget<T> : Widget
	{
		public const string DefaultName = "ValueSelectorWidget";

		public readonly ReadOnlyCollection<T> Values;

		public ValueSelectorWidget(WidgetStyle style, System.Collections.Generic.ICollection<T> values)
			: base( style )
		{
			Throw.ArgumentNull.IsNull( values, "values" );
			Throw.Argument.If( values.Count == 0, "At least one value must be passed in for the widget!", "values" );

			Values = new ReadOnlyCollection<T>( new System.Collections.Generic.List<T>( values ) );
			CyclicSelection = true;
		}

		public override bool HandleInput(GameTime gameTime)
		{
			if (IsFocused)
			{
				if (Controls.Select.IsPressed())
					return OnSelect();

				if (Controls.Left.IsPressed())
					return SetSelected( SelectedIndex - 1, Effects.Left );
				if (Controls.Right.IsPressed())
					return SetSelected( SelectedIndex + 1, Effects.Right );
			}
			return false;
		}

		protected override bool OnSelect()
		{
			// Select advances by one; past the last value it wraps only when cyclic selection is
			// on, otherwise the failure effect plays.
			SetSelected( SelectedIndex + 1, NullTriggerable.Instance );

			return base.OnSelect();
		}

		private bool SetSelected(int selected, ITriggerable handler)
		{
			// Out-of-range steps pass only when cyclic selection is on, and SetSelected then wraps
			// them, so with three values index 3 becomes 0.
			if ((0 <= selected && selected < Values.Count) || CyclicSelection)
			{
				handler.Trigger();
				SetSelected( selected );
			}
			else
				Style.Effects.HandoverFailed.Trigger();

			// Returns true even when the step fails, so the input still counts as handled.
			return true;
		}

		public void SetSelected(int selected)
		{
			int prevSelected = SelectedIndex;
			SelectedIndex = selected.Modulo( Values.Count );

			if (prevSelected != SelectedIndex)
				OnValueChanged();
		}

		private void OnValueChanged()
		{
			if (ValueChanged != null)
				ValueChanged( SelectedIndex, SelectedValue );
		}

		public event Action<int, T> ValueChanged;
		public int SelectedIndex { get; private set; }
		/// <summary>
		/// Read straight from Values, so it always matches SelectedIndex.
		/// </summary>
		public T SelectedValue { get { return Values[SelectedIndex]; } }

		public bool CyclicSelection { get; set; }
	}
}
