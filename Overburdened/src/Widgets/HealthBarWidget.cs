/*
 * Draws a vertical health bar for a HealthComponent, with the current and maximum health as
 * numbers over it and a death icon beside it. The constructor builds the widget tree once and
 * subscribes to the component's HealthChanged and MaxHealthChanged events. Each event rewrites the
 * texts, computes new bar heights and may restart a one-second timer. While that timer runs,
 * Update eases one bar from HealthOldHeight toward its target height, and the timer callback snaps
 * the bar to its exact target at the end. Layout refresh is off on every widget, so each size
 * change is followed by an explicit RefreshLayout.
 */
using System;
using System.Text;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Widgets.Common;
using Microsoft.Xna.Framework;
using Overburdened.Components;

namespace Overburdened.Widgets
{
	public class HealthBarWidget : ListWidget
	{
		/// <summary>
		/// Duration of the damage and heal bar animation; Update uses the timer's Completion as the
		/// ease position.
		/// </summary>
		static readonly TimeSpan healthChangeInterval = TimeSpan.FromSeconds(1.0);

		public const string DefaultName = "HealthBarWidget";

		public const int HealthBarFrameWidth = 24;

		public const int HealthBarFrameHeight = 72;

		/// <summary>
		/// Height in pixels of a bar at 1 health; bar heights scale from this up to
		/// HealthBarFrameHeight at full health.
		/// </summary>
		public const int BarMinimumHeight = 19;

		/// <summary>
		/// Keeps the current health text just below and the max health text just above the centred
		/// slash in the 72-pixel text box.
		/// </summary>
		const int HealthTextPadding = 40;

		/// <summary>
		/// Replaced in the constructor by a timer that calls OnHealthChangeFinished.
		/// </summary>
		readonly TimerComponent healthChangeTimer = new TimerComponent();

		public HealthBarWidget(AssetProvider assets, HealthComponent health)
		{
			Name = DefaultName;
			AutoRefreshLayout = false; //done manually
			Alignment = Alignment.TopLeft;
			MeasureTypes = MeasureTypes.WrapContent;
			Orientation = ListWidgetOrientation.Horizontal;

			// Health is assigned before the child widgets are built because
			// InitializeHealthTextWidget calls UpdateText, which reads Health.Health and
			// Health.MaxHealth.
			Throw.ArgumentNull.IsNull(health, "health");
			Health = health;

			// Sprites must be loaded before the bar and icon widgets below are created, since they
			// take their sprites from it.
			Sprites = assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml);

			Add(InitializeHealthBarFrameWidget(assets));
			Add(InitializeIsAliveWidget());

			// Both events lead into the same four-argument HealthChanged; for MaxHealthChanged the
			// old and new values are maximum health values.
			Health.HealthChanged += HealthChanged;
			Health.MaxHealthChanged += MaxHealthChanged;

			healthChangeTimer = new TimerComponent(healthChangeInterval, false, OnHealthChangeFinished, TimerComponent.AutoComplete.Stop);
		}

		Widget InitializeHealthBarFrameWidget(AssetProvider assets)
		{
			var listWidget = new ListWidget
			{
				AutoRefreshLayout = false, //done manually
				Alignment = Alignment.TopLeft,
				MeasureTypes = new MeasureTypes(MeasureType.Absolute, MeasureType.WrapContent),
				AbsoluteSize = new Size(IconWidget.FixedSize.Width, 0),
				Orientation = ListWidgetOrientation.Vertical
			};

			listWidget.Add(InitializeHealthBarWidget());
			listWidget.Add(InitializeHealthTextWidget(assets));

			return listWidget;
		}

		Widget InitializeHealthTextWidget(AssetProvider assets)
		{
			var textureAsset = assets.Load<SpriteFont>(AssetPaths.Fonts.FontTinyXml);
			var compositeWidget = new CompositeWidget
			{
				AutoRefreshLayout = false, //done manually
				MeasureTypes = MeasureTypes.Absolute,
				AbsoluteSize = new Size(HealthBarFrameWidth, HealthBarFrameHeight),
				Alignment = Alignment.TopLeft
			};

			Color maxHealthColor = OverburdenedGame.Colors.Value["TextDim"];

			// The slash stays centred between the two numbers; only TextHealth and TextMaxHealth
			// are kept, so UpdateText can rewrite them later.
			compositeWidget.Add(TextHealth = InitializeTextWidget(textureAsset, "", Color.White));
			compositeWidget.Add(InitializeTextWidget(textureAsset, "/", maxHealthColor));
			compositeWidget.Add(TextMaxHealth = InitializeTextWidget(textureAsset, "", maxHealthColor));

			TextHealth.Alignment = Alignment.BottomCenter;
			TextHealth.Padding = Padding.ForBottom(HealthTextPadding + 1);
			TextMaxHealth.Alignment = Alignment.TopCenter;
			TextMaxHealth.Padding = Padding.ForTop(HealthTextPadding);

			// Fills both numbers from the component without starting their change animations.
			UpdateText(healthChanged: false, maxHealthChanged: false);

			return compositeWidget;
		}

		ValueTextWidget InitializeTextWidget(Asset<SpriteFont> font, string text, Color color)
		{
			var textWidget = new ValueTextWidget(font)
			{
				AutoRefreshLayout = false, //done manually
				Alignment = Alignment.Center
			};

			textWidget.GraphicSprite.Instance.Color = color;

			var stringProxy = textWidget.Text;
			stringProxy.ValueBuilder.Clear();
			textWidget.Text.ValueBuilder.Append(text);

			return textWidget;
		}

		Widget InitializeHealthBarWidget()
		{
			var compositeWidget = new CompositeWidget
			{
				AutoRefreshLayout = false, //done manually
				Alignment = Alignment.TopLeft,
				MeasureTypes = MeasureTypes.Absolute,
				AbsoluteSize = new Size(HealthBarFrameWidth, HealthBarFrameHeight)
			};

			compositeWidget.Add(InitializeBarWidget());
			compositeWidget.Add(InitializeHealthChangingWidget());
			compositeWidget.Add(InitializeHealthPointsWidget());

			return compositeWidget;
		}

		Widget InitializeBarWidget()
		{
			return new Widget
			{
				AutoRefreshLayout = false, //done manually
				Alignment = Alignment.TopLeft,
				MeasureTypes = MeasureTypes.FillParent,
				Graphic = new NinePatchSpriteComponent(Sprites, "HealthBarBackground")
			};
		}

		Widget InitializeHealthChangingWidget()
		{
			// Kept in a property so HealthChanged can put it back after a health of 0 has replaced
			// it with NullScreenSpaceDrawable.
			HealthChanging = new NinePatchSpriteComponent(Sprites, "HealthBarChanging");

			HealthChangingWidget = new Widget()
			{
				AutoRefreshLayout = false, //done manually
				Alignment = Alignment.BottomLeft,
				MeasureTypes = MeasureTypes.Absolute,
				AbsoluteSize = new Size(HealthBarFrameWidth, HealthBarFrameHeight),
				Graphic = HealthChanging
			};

			return HealthChangingWidget;
		}

		Widget InitializeHealthPointsWidget()
		{
			HealthPoints = new NinePatchSpriteComponent(Sprites, "HealthBarForeground");

			HealthPointsWidget = new Widget()
			{
				AutoRefreshLayout = false, //done manually
				Alignment = Alignment.BottomLeft,
				MeasureTypes = MeasureTypes.Absolute,
				AbsoluteSize = new Size(HealthBarFrameWidth, HealthBarFrameHeight),
				Graphic = HealthPoints
			};

			return HealthPointsWidget;
		}

		Widget InitializeIsAliveWidget()
		{
			var compositeWidget = new CompositeWidget
			{
				AutoRefreshLayout = false, //done manually
				Alignment = Alignment.TopLeft,
				MeasureTypes = MeasureTypes.WrapContent,
				Padding = Padding.ForTop(-2)
			};

			var instance = new Instance
			{
				Color = Color.White.MakeTransparent(0)
			};

			// SetupHealthGraphics later replaces this colour with one eased from the fraction of
			// health that is missing.
			IsAlive = new SpriteComponent(Sprites, "IconDeath", instance);

			// Both icons sit top-left in the same composite, so the death icon overlays the health
			// icon.
			compositeWidget.Add(new SpriteWidget(new SpriteComponent(Sprites, "IconHealth"))
			{
				AutoRefreshLayout = false, //done manually
				Alignment = Alignment.TopLeft
			});

			compositeWidget.Add(new SpriteWidget(IsAlive)
			{
				AutoRefreshLayout = false, //done manually
				Alignment = Alignment.TopLeft
			});

			return compositeWidget;
		}

		void HealthChanged(int oldHealth, int newHealth, int difference)
		{
			HealthChanged(oldHealth, newHealth, difference, false);
		}

		void MaxHealthChanged(int oldHealth, int newHealth, int difference)
		{
			HealthChanged(oldHealth, newHealth, difference, true);
		}

		/// <summary>
		/// At positive health this recomputes bar heights and passes the missing fraction to the
		/// death icon; for example, 3 of 10 health gives 0.7. At 0 or below, both bars are swapped
		/// for NullScreenSpaceDrawable, which leaves only the background, and the icon gets 1.0.
		/// </summary>
		void HealthChanged(int oldHealth, int newHealth, int difference, bool maxHealthChanged)
		{
			UpdateText(newHealth != oldHealth, maxHealthChanged);

			if (newHealth > 0)
			{
				CalculateTargetHeights(oldHealth, newHealth);
				SetupHealthGraphics(HealthChanging, HealthPoints, 1.0f -(float) Math.Max(newHealth, 0) / Health.MaxHealth);
			}
			else
			{
				SetupHealthGraphics(NullScreenSpaceDrawable.Instance, NullScreenSpaceDrawable.Instance, 1.0f);
			}

			RefreshLayout(); //ListWidget
		}

		void SetupHealthGraphics(IScreenSpaceDrawable graphicChanging, IScreenSpaceDrawable graphicPoints, float isAlive)
		{
			HealthChangingWidget.Graphic = graphicChanging;
			HealthPointsWidget.Graphic = graphicPoints;
			IsAlive.Instance.Color = Color.White.MakeTransparent(Ease.CubicIn(isAlive, 0.0f, 1.0f));
		}

		/// <summary>
		/// Heights use max health minus 1 as the denominator, so 1 health maps to BarMinimumHeight
		/// and full health maps to the frame height. With a max health of 1 or less, both heights
		/// stay at the minimum, which avoids a division by zero.
		/// </summary>
		void CalculateTargetHeights(int oldHealth, int newHealth)
		{
			var remainingHealth = Health.MaxHealth - 1; //topmost bar segment only belongs to current health, no damage/heal effect
			var newHealthBarHeight = BarMinimumHeight;
			var oldHealthBarHeight = BarMinimumHeight;
			if (remainingHealth > 0)
			{
				newHealthBarHeight = CalculateBarHeight(newHealth, remainingHealth);
				// Old health is clamped to 1 so a bar rising from 0 starts at the minimum height
				// instead of below it.
				oldHealthBarHeight = CalculateBarHeight(Math.Max(oldHealth, 1), remainingHealth);
			}

			HealthOldHeight = oldHealthBarHeight; //used for ease function if running

			// A target of -1 means that bar is not animated. On a heal, the changing bar jumps to
			// the new height and the health points bar grows from the old height. On damage, the
			// health points bar drops at once and the changing bar shrinks from the old height,
			// showing the lost part for the timer's duration.
			if (newHealth > oldHealth)
			{
				StartHealthChanging(-1, newHealthBarHeight, newHealthBarHeight, oldHealthBarHeight);
			}
			else if (newHealth < oldHealth && (newHealth < Health.MaxHealth))
			{
				StartHealthChanging(newHealthBarHeight, oldHealthBarHeight, -1, newHealthBarHeight);
			}
			else //no difference in health
			{
				SetupHealthChanging(-1, newHealthBarHeight, -1, newHealthBarHeight);
				healthChangeTimer.Stop(); //just in case running - rapid changes
			}
		}

		void StartHealthChanging(int changingTarget, int changingHeight, int healthTarget, int healthHeight)
		{
			SetupHealthChanging(changingTarget, changingHeight, healthTarget, healthHeight);
			// Restarting in the middle of an animation begins a fresh second from HealthOldHeight,
			// which has just been set to the bar height for the old health.
			healthChangeTimer.Restart();
		}

		void SetupHealthChanging(int changingTarget, int changingHeight, int healthTarget, int healthHeight)
		{
			HealthChangingTargetHeight = changingTarget;
			HealthChangingWidget.AbsoluteSize = CalculateBarSize(changingHeight);
			HealthPointsTargetHeight = healthTarget;
			HealthPointsWidget.AbsoluteSize = CalculateBarSize(healthHeight);
		}

		/// <summary>
		/// Example: health 5 with a maxHealth argument of 9 (max health 10) gives the fraction 4/9
		/// between 19 and 72; interpolated, that is about 42.6, which rounds to 43.
		/// </summary>
		static int CalculateBarHeight(int health, int maxHealth)
		{
			var linear = Ease.Linear(((float) (health - 1)/maxHealth), BarMinimumHeight, HealthBarFrameHeight);
			return (int) Math.Round(linear);
		}

		static Size CalculateBarSize(int height)
		{
			return new Size(HealthBarFrameWidth, height);
		}

		void UpdateText(bool healthChanged = false, bool maxHealthChanged = false)
		{
			UpdateText(TextHealth, Health.Health, healthChanged);
			UpdateText(TextMaxHealth, Health.MaxHealth, maxHealthChanged);
		}

		/// <summary>
		/// Rewrites the widget's existing StringBuilder in place instead of assigning a new string;
		/// the value-change animation plays only when requested.
		/// </summary>
		void UpdateText(ValueTextWidget textWidget, int value, bool changedAnimation)
		{
            StringBuilder valueBuilder = textWidget.Text.ValueBuilder;
			//update current health text
			valueBuilder.Clear();
			valueBuilder.Append(value);

			if (changedAnimation)
			{
				textWidget.StartValueChangeAnimation();
			}
		}

		/// <summary>
		/// Checks the targets in the same order as Update, so it snaps whichever bar was being
		/// eased.
		/// </summary>
		void OnHealthChangeFinished(TimerComponent obj)
		{
			if (HealthChangingTargetHeight != -1)
			{
				//reaching the end of the animation is not perfectly accurate
				HealthChangingWidget.AbsoluteSize = CalculateBarSize(HealthChangingTargetHeight);
				HealthChangingWidget.RefreshLayout(); //this needs to be refreshed if it is directly calling the method - auto refresh is disabled
			}
			else if (HealthPointsTargetHeight != -1)
			{
				//reaching the end of the animation is not perfectly accurate
				HealthPointsWidget.AbsoluteSize = CalculateBarSize(HealthPointsTargetHeight);
				HealthPointsWidget.RefreshLayout(); //this needs to be refreshed if it is directly calling the method - auto refresh is disabled
			}
		}

		/// <summary>
		/// Only one bar is eased at a time, because CalculateTargetHeights sets at most one target
		/// other than -1; the changing bar is checked first.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			healthChangeTimer.Update(gameTime);

			if (healthChangeTimer.IsStarted)
			{
				if (HealthChangingTargetHeight != -1)
				{
					UpdateHealthBarHeight(HealthChangingWidget, HealthChangingTargetHeight);
				}
				else if (HealthPointsTargetHeight != -1)
				{
					UpdateHealthBarHeight(HealthPointsWidget, HealthPointsTargetHeight);
				}
			}

			TextHealth.Update(gameTime);
			TextMaxHealth.Update(gameTime);
			//only manually updating widgets that need it - to avoid unnecessary calls
		}

		void UpdateHealthBarHeight(Widget barWidget, int target)
		{
			// Eases from HealthOldHeight toward the target, using the timer's completion as the
			// position and rounding to whole pixels, so the bar moves fast at first and slows near
			// the end.
			var ease = (int) Math.Round(Ease.ExponentialOut(healthChangeTimer.Completion, HealthOldHeight, target));
			barWidget.AbsoluteSize = CalculateBarSize(ease);
			barWidget.RefreshLayout();
		}

		public HealthComponent Health { get; private set; }

		public Asset<SpriteSheet> Sprites { get; private set; }

		public NinePatchSpriteComponent HealthChanging { get; private set; }

		/// <summary>
		/// Bar height for the old health at the start of the latest change; this is where the ease
		/// starts.
		/// </summary>
		int HealthOldHeight { get; set; }
		
		public Widget HealthChangingWidget { get; private set; }
		
		/// <summary>
		/// -1 while the changing bar is not animating.
		/// </summary>
		int HealthChangingTargetHeight { get; set; }

		public NinePatchSpriteComponent HealthPoints { get; private set; }
		
		public Widget HealthPointsWidget { get; private set; }
		
		/// <summary>
		/// -1 while the health points bar is not animating.
		/// </summary>
		int HealthPointsTargetHeight { get; set; }

		public ValueTextWidget TextHealth { get; private set; }
		
		public ValueTextWidget TextMaxHealth { get; private set; }

		public SpriteComponent IsAlive { get; private set; }
	}
}
