/*
 * Tracks enabled, hovered, pressed, toggled and focused flags for a widget and shows a stateful
 * graphic chosen by them. Mouse callbacks and Toggle change the flags through their setters. Each
 * setter acts only on a real change: it recomputes State, pushes it to GraphicStateful through the
 * virtual UpdateGraphicStatefulStateIds, then raises its event. Focus changes refresh the graphic
 * the same way. A disabled widget skips input handling, and its mouse callbacks return true
 * without reaching the base.
 */
namespace SolvaRel.Widgets.Common
{
	using System;
	using System.ComponentModel;
	using System.Xml.Serialization;
	using static Framework.Component;
	using Graphics;
	using Input;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Utility;
	
	public class StatefulWidget : Widget
	{
		public const string DefaultName = "StatefulWidget";
		
		public delegate void WidgetStateChangeHandler(StatefulWidget statefulWidget);
		
		
		private StatefulGraphic<IScreenSpaceDrawable> graphicStateful;
		private bool isHovered;
		private bool isPressed;
		private bool isToggled;
		
		
		public StatefulWidget()
			: this(WidgetStyle.Empty.Value) { }
		
		public StatefulWidget(ControlTrigger hotKeys)
			: this(WidgetStyle.Empty.Value, hotKeys) { }
		
		public StatefulWidget(WidgetStyle style)
			: this(style, ControlTrigger.Empty.Value) { }
		
		public StatefulWidget(WidgetStyle style, ControlTrigger hotKeys)
			: base(style, hotKeys)
		{
			// Automatic layout refresh is off while the defaults are set and is turned back on at
			// the end. The graphic goes into the field directly, so the virtual state refresh,
			// which LabelWidget overrides to use its own fields, does not run before subclass
			// constructors.
			this.AutoRefreshLayout = false;
			this.MeasureTypes = MeasureTypes.WrapContent;
			this.graphicStateful = StatefulGraphic<IScreenSpaceDrawable>.Empty.Value;
			this.Name = DefaultName;
			this.AutoRefreshLayout = true;
		}
		
		protected override void OnMouseEnter(GameTime gameTime, MouseDevice mouse)
		{
			this.IsHovered = true;
			
			base.OnMouseEnter(gameTime, mouse);
		}
		
		protected override void OnMouseLeave(GameTime gameTime, MouseDevice mouse)
		{
			this.IsHovered = false;
			// Leaving also drops the press, and re-entering does not restore it.
			this.IsPressed = false;
			
			base.OnMouseLeave(gameTime, mouse);
		}
		
		protected override bool OnMouseDown(GameTime gameTime, MouseDevice mouse, MouseButtonFlags buttons)
		{
			// A press registers only when enabled. With ToggleOnDown the toggle happens here
			// instead of on click.
			this.IsPressed = this.IsEnabled;
			
			if (this.ToggleOnDown)
			{
				this.Toggle();
			}
			
			// A disabled widget returns true without calling the base handler.
			return !this.IsEnabled || base.OnMouseDown(gameTime, mouse, buttons);
		}
		
		protected override bool OnMouseUp(GameTime gameTime, MouseDevice mouse, MouseButtonFlags buttons)
		{
			// The press is kept until every mouse button is released.
			if (this.MouseButtonsPressed == MouseButtonFlags.None)
			{
				this.IsPressed = false;
			}
			
			return !this.IsEnabled || base.OnMouseUp(gameTime, mouse, buttons);
		}
		
		protected override bool OnMouseClick(GameTime gameTime, MouseDevice mouse, MouseButtonFlags buttons)
		{
			if (!this.ToggleOnDown)
			{
				this.Toggle();
			}
			
			return !this.IsEnabled || base.OnMouseClick(gameTime, mouse, buttons);
		}
		
		public override bool HandleInput(GameTime gameTime)
		{
			return this.IsEnabled && base.HandleInput(gameTime);
		}
		
		/// <summary>
		/// State includes Focused, so the graphic is refreshed when focus arrives or leaves, before
		/// the base handlers run.
		/// </summary>
		protected override void OnFocusReceived()
		{
			this.UpdateGraphicStatefulStateIds();
			
			base.OnFocusReceived();
		}
		
		protected override void OnFocusLost()
		{
			this.UpdateGraphicStatefulStateIds();
			
			base.OnFocusLost();
		}
		
		protected override Size MeasureContents(MeasureConstraints constraints, Size size)
		{
			Size measurement = base.MeasureContents(constraints, size);
			
			measurement.ExpandToFit(this.GraphicStateful.CalculateHintSize());
			
			return measurement;
		}
		
		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
			
			this.GraphicStateful.DrawInScreenSpace(gameTime, this.Bounds);
		}
		
		protected virtual void OnIsHoveredChanged()
		{
			this.UpdateGraphicStatefulStateIds();
			
			if (this.IsHoveredChanged != null)
			{
				this.IsHoveredChanged(this);
			}
		}
		
		protected virtual void OnIsPressedChanged()
		{
			this.UpdateGraphicStatefulStateIds();
			
			if (this.IsPressedChanged != null)
			{
				this.IsPressedChanged(this);
			}
		}
		
		public void Toggle()
		{
			this.Toggle(!this.IsToggled);
		}
		
		/// <summary>
		/// Ignored unless the widget is both toggleable and enabled, so otherwise IsToggled keeps
		/// its value.
		/// </summary>
		public void Toggle(bool isToggled)
		{
			if (this.IsToggleable && this.IsEnabled)
			{
				this.IsToggled = isToggled;
			}
		}
		
		protected virtual void OnIsToggledChanged()
		{
			this.UpdateGraphicStatefulStateIds();
			
			if (this.IsToggledChanged != null)
			{
				this.IsToggledChanged(this);
			}
		}
		
		public void Enable()
		{
			this.IsEnabled = true;
		}
		
		public void Disable()
		{
			this.IsEnabled = false;
		}
		
		public void ToggleIsEnabled()
		{
			this.IsEnabled = !this.IsEnabled;
		}
		
		private bool isEnabled = true;
		
		public event WidgetStateChangeHandler IsEnabledChanged;
		public event WidgetStateChangeHandler Enabled;
		public event WidgetStateChangeHandler Disabled;
		
		protected virtual void OnIsEnabledChanged()
		{
			this.UpdateGraphicStatefulStateIds();
			
			if (this.IsEnabledChanged != null)
			{
				this.IsEnabledChanged(this);
			}
		}
		
		protected virtual void OnEnabled()
		{
			if (this.Enabled != null)
			{
				this.Enabled(this);
			}
		}
		
		protected virtual void OnDisabled()
		{
			if (this.Disabled != null)
			{
				this.Disabled(this);
			}
		}
		
		/// <summary>
		/// Override point for subclasses that mirror State into their own graphics. LabelWidget and
		/// ButtonWidget call this base first.
		/// </summary>
		protected virtual void UpdateGraphicStatefulStateIds()
		{
			this.GraphicStateful.CurrentStateIds = this.State;
		}
		
		/// <summary>
		/// Bit flags combined by State. Enabled and Disabled are complementary, so exactly one of
		/// them is set. Example: an enabled, hovered, pressed widget gives 0x01 | 0x02 | 0x04 =
		/// 0x07, and a disabled toggled one gives 0x08 | 0x20 = 0x28.
		/// </summary>
		[Flags]
		public enum StateIds
		{
			None = 0x00, // 0000 0000
			Enabled = 0x01, // 0000 0001
			Hovered = 0x02, // 0000 0010
			Pressed = 0x04, // 0000 0100
			Toggled = 0x08, // 0000 1000
			Focused = 0x10, // 0001 0000
			Disabled = 0x20 // 0010 0000
		}
		
		private static void ConcatStateId(ref StateIds stateIds, bool isSet, StateIds value)
		{
			if (isSet)
			{
				stateIds |= value;
			}
		}
		
		/// <summary>
		/// XmlSerializer writes MeasureTypes only when it differs from the WrapContent default set
		/// in the constructor.
		/// </summary>
		public override bool ShouldSerializeMeasureTypes()
		{
			return this.MeasureTypes != MeasureTypes.WrapContent;
		}
		
		public bool ShouldSerializeGraphicStateful()
		{
			return this.GraphicStateful != StatefulGraphic<IScreenSpaceDrawable>.Empty.Value;
		}
		
		public StatefulGraphic<IScreenSpaceDrawable> GraphicStateful
		{
			get
			{
				return this.graphicStateful;
			}
			set
			{
				NonNullable.Set(ref this.graphicStateful, value, "GraphicStateful", "Graphic cannot be set to null!");
				this.UpdateGraphicStatefulStateIds();
			}
		}
		
		[DefaultValue(true)]
		public bool IsEnabled
		{
			get
			{
				return this.isEnabled;
			}
			
			set
			{
				// On a change, the graphic refresh and IsEnabledChanged come first, then Enabled
				// or Disabled. Disabling then clears IsPressed, which refreshes the graphic again
				// and raises IsPressedChanged. During the first refresh, State can therefore still
				// carry Pressed together with Disabled.
				if (this.IsEnabled != value)
				{
					this.isEnabled = value;
					this.OnIsEnabledChanged();
					
					if (value)
					{
						this.OnEnabled();
					}
					else
					{
						this.OnDisabled();
						this.IsPressed = false;
					}
				}
			}
		}
		
		[XmlIgnore()]
		public bool IsHovered
		{
			get
			{
				return this.isHovered;
			}
			protected set
			{
				if (this.IsHovered != value)
				{
					this.isHovered = value;
					this.OnIsHoveredChanged();
				}
			}
		}
		
		[XmlIgnore()]
		public bool IsPressed
		{
			get
			{
				return this.isPressed;
			}
			protected set
			{
				if (this.IsPressed != value)
				{
					this.isPressed = value;
					this.OnIsPressedChanged();
				}
			}
		}
		
		[XmlIgnore()]
		public bool IsToggleable { get; protected set; }
		
		[XmlIgnore()]
		public bool IsToggled
		{
			get
			{
				return this.isToggled;
			}
			protected set
			{
				if (this.IsToggled != value)
				{
					this.isToggled = value;
					this.OnIsToggledChanged();
				}
			}
		}
		
		public event WidgetStateChangeHandler IsHoveredChanged;
		public event WidgetStateChangeHandler IsPressedChanged;
		public event WidgetStateChangeHandler IsToggledChanged;
		
		[DefaultValue(false)]
		public bool ToggleOnDown { get; set; }
		
		public StateIds State
		{
			get
			{
				StateIds state = StateIds.None;
				ConcatStateId(ref state, this.IsEnabled, StateIds.Enabled);
				ConcatStateId(ref state, this.IsHovered, StateIds.Hovered);
				ConcatStateId(ref state, this.IsPressed, StateIds.Pressed);
				ConcatStateId(ref state, this.IsToggled, StateIds.Toggled);
				// Built fresh on each read from the flags; there is no stored copy to keep in
				// sync.
				ConcatStateId(ref state, this.IsFocused, StateIds.Focused);
				ConcatStateId(ref state, !this.IsEnabled, StateIds.Disabled);
				return state;
			}
		}
	}
}
