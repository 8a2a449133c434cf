namespace SolvaRel.Widgets.Common
{
	using System;
	using Microsoft.Xna.Framework;
	using Utility;
	
	/// <summary>
	/// Stateful widget holding a progress of 0 to Steps - 1, which the left and right controls
	/// change while it is focused. The progress graphic widget is laid out over the part of the
	/// bounds the progress covers.
	/// </summary>
	public class ProgressWidget : StatefulWidget
	{
		public const string DefaultName = "ProgressWidget";
		
		
		private StatefulWidget progressGraphicWidget;
		private int progress;
		
		
		public ProgressWidget(WidgetStyle style)
			: base(style)
		{
			this.Steps = 2;
			this.Name = DefaultName;
		}
		
		public override bool HandleInput(GameTime gameTime)
		{
			if (this.IsEnabled && this.IsFocused)
			{
				if (this.Controls.Left.IsPressed())
				{
					return this.ChangeProgress(this.Progress - 1, this.Effects.Left);
				}
				if (this.Controls.Right.IsPressed())
				{
					return this.ChangeProgress(this.Progress + 1, this.Effects.Right);
				}
			}
			
			return base.HandleInput(gameTime);
		}
		
		/// <summary>
		/// A step past either end only plays the failure effect; the input counts as handled
		/// either way.
		/// </summary>
		private bool ChangeProgress(int progress, ITriggerable handler)
		{
			if (0 <= progress && progress < this.Steps)
			{
				handler.Trigger();
				this.Progress = progress;
			}
			else
			{
				this.Effects.HandoverFailed.Trigger();
			}
			
			return true;
		}
		
		public override void Arrange(Rectangle parentBounds)
		{
			base.Arrange(parentBounds);
			
			this.ArrangeProgressGraphicWidget();
		}
		
		/// <summary>
		/// The progress graphic widget keeps its padding and gets the share of the padded width
		/// the progress covers. For example, a width of 50 with padding 2 on either side at
		/// progress 5 of 11 steps gives 4 + 46 * 5 / 10 = 27.
		/// </summary>
		private void ArrangeProgressGraphicWidget()
		{
			if (this.ProgressGraphicWidget != null)
			{
				Rectangle bounds = this.Bounds;
				int padding = this.ProgressGraphicWidget.Padding.Horizontal;
				bounds.Width = padding + (bounds.Width - padding) * this.Progress / Math.Max(1, this.Steps - 1);
				
				this.ProgressGraphicWidget.RefreshLayout(MeasureConstraints.None, bounds);
			}
		}
		
		protected override void RefreshChildWidgetLayout(Widget child, bool forced)
		{
			this.ThrowInvalidOperationForNonChlid(child);
			this.ArrangeProgressGraphicWidget();
		}
		
		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
			
			if (this.ProgressGraphicWidget != null)
			{
				this.ProgressGraphicWidget.Draw(gameTime);
			}
		}
		
		protected virtual void OnProgressChanged(int oldProgress)
		{
			this.ArrangeProgressGraphicWidget();
			
			if (this.ProgressChanged != null)
			{
				this.ProgressChanged(oldProgress, this.Progress);
			}
		}
		
		public StatefulWidget ProgressGraphicWidget
		{
			get
			{
				return this.progressGraphicWidget;
			}
			set
			{
				Throw.Argument.If(value != null && value.Parent != null, "Parent of \"ProgressGraphicWidget\" must be null!", "");
				
				if (this.progressGraphicWidget != value)
				{
					if (this.progressGraphicWidget != null)
					{
						this.progressGraphicWidget.Parent = null;
					}
					
					this.progressGraphicWidget = value;
					
					if (this.progressGraphicWidget != null)
					{
						this.progressGraphicWidget.Parent = this;
						this.ArrangeProgressGraphicWidget();
					}
				}
			}
		}
		
		/// <summary>
		/// The number of progress values, counting 0.
		/// </summary>
		public int Steps { get; set; }
		
		/// <summary>
		/// Values outside 0 to Steps - 1 are clamped.
		/// </summary>
		public int Progress
		{
			get
			{
				return this.progress;
			}
			set
			{
				int old = this.progress;
				this.progress = value.Clamp(0, this.Steps - 1);
				
				if (old != this.progress)
				{
					this.OnProgressChanged(old);
				}
			}
		}
		
		/// <summary>
		/// Receives the old and the new progress.
		/// </summary>
		public event Action<int, int> ProgressChanged;
	}
}
