/*
 * Places one slot per monster unlock on a fixed 4×5 grid, skipping two reserved bottom-corner
 * cells, and moves focus between the slots with directional input. Unlocked slots show the
 * monster's bordered sprite and raise SelectedUnlockSlotChanged with its descriptor when focused.
 * Locked slots raise the same event with null. gridLayout maps each cell to its slot widget and
 * also sets the widget's overall size. FocusedCoordinate tracks which cell holds focus and is
 * reset to (-1,-1) when focus leaves.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Overburdened.Components;
using SolvaRel.Assets;
using SolvaRel.Input;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using SolvaRel.Services;
using SolvaRel.Widgets.Common;

namespace Overburdened.Widgets
{
	public class MonsterLogWidget : CompositeWidget
	{
		/// <summary>
		/// Subscribers receive null when a locked slot gains focus.
		/// </summary>
		public event Action<MonsterDescriptor> SelectedUnlockSlotChanged;

		public Point FocusedCoordinate { get; private set; }

#region Creation

		public const string DefaultName = "MonsterLogWidget";
		/// <summary>
		/// Slot size in pixels. The grid's 4 columns by 5 rows make the widget 92 × 110.
		/// </summary>
		private const Int32 SlotWidth = 23;
		private const Int32 SlotHeight = 22;

		public MonsterLogWidget(WidgetStyle style, AssetProvider assets) : base(style)
		{
            Name = MonsterLogWidget.DefaultName;
			AutoRefreshLayout = false;
			MeasureTypes = MeasureTypes.Absolute;
			// gridLayout is a field initializer, so it already exists when this constructor body
			// reads its dimensions.
			AbsoluteSize = new Size(gridLayout.Width * MonsterLogWidget.SlotWidth, gridLayout.Height * MonsterLogWidget.SlotHeight);
			Alignment = Alignment.Center;
			Padding = Padding.ForTop(4);

			this.InitializeUnlockSlotChildWidgets(assets);
		}

		private void InitializeUnlockSlotChildWidgets(AssetProvider assets)
		{
			Asset<SpriteSheet> spritesSpriteSheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml, throwIfNotFound: false);
			Asset<Texture2D> bordersTexture = assets.Load<Texture2D>(AssetPaths.Graphics.SpritesBordersPng, throwIfNotFound: false);
			Asset<SpriteSheet> widgetsSpriteSheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml, throwIfNotFound: false);

			var iconSlot = new SpriteComponent(widgetsSpriteSheet, "IconSlot");

			AchievementSystem unlocks = OverburdenedGame.MonsterUnlocks;
			MonsterDatabase monsterDatabase = OverburdenedGame.MonsterDatabase;

			Point nextCoordinate = Point.Zero;

			// Slots are placed row-major in the order the unlock system enumerates, so that order
			// fixes each monster's cell.
			foreach (var achievement in unlocks)
			{
				SpriteWidget slotWidget = new SpriteWidget(Style)
				{
					Name = String.Format("UnlockSlot_{0}_Widget", monsterDatabase.IndexingByName[achievement.Descriptor.ExternalReference].Name),
					AutoRefreshLayout = false,
					Alignment = Alignment.TopLeft,
					Graphic = iconSlot,
				};

				if (achievement.Status.IsUnlocked)
				{
					var descriptor = monsterDatabase.IndexingByName[achievement.Descriptor.ExternalReference];

					slotWidget.GraphicSprite = new BorderedSpriteComponent(spritesSpriteSheet, bordersTexture, descriptor.Sprite)
					{
						BorderColor = descriptor.BorderColor,
					};

					// descriptor is declared inside the loop body, so each lambda captures its own
					// monster rather than the last one.
					slotWidget.FocusReceived = () =>
					{
						this.OnSelectedDescriptorChanged(descriptor);
					};
				}

				else
				{
					slotWidget.FocusReceived = this.OnSelectedDescriptorChangedNotUnlocked;
				}

				this.InitializeUnlockSlotWidget(ref nextCoordinate, slotWidget);
			}
		}

		/// <summary>
		/// Attaches the slot and moves the cursor past any reserved cell. It then records the slot
		/// in the grid, offsets it by padding to its cell, and advances the cursor. For example,
		/// cell (2,1) gets top padding 22 and left padding 46.
		/// </summary>
		private void InitializeUnlockSlotWidget(ref Point nextCoordinate, SpriteWidget slotWidget)
		{
			this.Add(slotWidget);

			while (MonsterLogWidget.InvalidCoordinates.Find(nextCoordinate))
			{
				this.MoveToNextCoordinate(ref nextCoordinate);
			}

			this.gridLayout[nextCoordinate] = slotWidget;
			slotWidget.Padding = Padding.ForTopLeft(nextCoordinate.Y * MonsterLogWidget.SlotHeight, nextCoordinate.X * MonsterLogWidget.SlotWidth);

			this.MoveToNextCoordinate(ref nextCoordinate);
		}

		/// <summary>
		/// Advances in row-major order, wrapping at the grid width. For example, (3,0) becomes
		/// (0,1).
		/// </summary>
		private void MoveToNextCoordinate(ref Point nextCoordinate)
		{
			nextCoordinate.X += 1;

			if (nextCoordinate.X == this.gridLayout.Width)
			{
				nextCoordinate.X = 0;
				nextCoordinate.Y += 1;
			}
		}

#endregion

#region Update
		/// <summary>
		/// Acts only while focused. Directions are checked in the order up, down, left, right, and
		/// the first pressed one decides. The method returns true only if focus actually moved.
		/// </summary>
		public override Boolean HandleInput(GameTime gameTime)
		{
			if (this.IsFocused)
			{
				WidgetEffects effects = Style.Effects;
				WidgetControls controls = Style.Controls;

				if (controls.Up.IsPressed())
				{
					return this.TryHandoverFocus(direction: new Point(0, -1), handler: effects.Up);
				}
				if (controls.Down.IsPressed())
				{
					return this.TryHandoverFocus(direction: new Point(0, 1), handler: effects.Down);
				}
				if (controls.Left.IsPressed())
				{
					// If the cell to the left is off-grid or empty, focus wraps to the last column
					// of the row above, then one column further in. For example, from (1,4) the
					// cell (0,4) is empty, (4,3) is off-grid, so focus lands on (3,3).
					return this.TryHandoverFocus(direction: new Point(-1, 0), handler: effects.Up,
						cyclic1: new Point(3, -1), cyclic2: new Point(2, -1));
				}
				if (controls.Right.IsPressed())
				{
					// Mirrors the left case. From (3,3), (4,3) is off-grid and (0,4) is reserved
					// and empty, so focus lands on (1,4).
					return this.TryHandoverFocus(direction: new Point(1, 0), handler: effects.Down,
						cyclic1: new Point(-3, 1), cyclic2: new Point(-2, 1));
				}
			}

			return false;
		}

		/// <summary>
		/// Tries the direct neighbour first, then each optional wrap offset in turn. If none holds
		/// a slot, it plays the failure effect and reports false.
		/// </summary>
		private Boolean TryHandoverFocus(Point direction, ITriggerable handler, Nullable<Point> cyclic1 = null, Nullable<Point> cyclic2 = null)
		{
			Point targetFocusedCoordinate = FocusedCoordinate.Add(direction);

			if (this.TryHandoverFocusTarget(targetFocusedCoordinate, handler))
			{
				return true;
			}

			if (this.TryHandoverFocusTargetCyclic(cyclic1, handler))
			{
				return true;
			}

			if (this.TryHandoverFocusTargetCyclic(cyclic2, handler))
			{
				return true;
			}

			Style.Effects.HandoverFailed.Trigger();
			return false;
		}

		/// <summary>
		/// A target counts only if it is inside the grid and holds a widget. FocusedCoordinate is
		/// updated before the handover call.
		/// </summary>
		private Boolean TryHandoverFocusTarget(Point targetFocusedCoordinate, ITriggerable handler)
		{
			if (this.gridLayout.IsValidIndex(targetFocusedCoordinate))
			{
				Widget nextFocusedWidget = this.gridLayout[targetFocusedCoordinate];

				if (nextFocusedWidget != null)
				{
					this.FocusedCoordinate = targetFocusedCoordinate;
					this.HandoverFocus(nextFocusedWidget, handler);

					return true;
				}
			}

			return false;
		}

		private Boolean TryHandoverFocusTargetCyclic(Nullable<Point> cyclic, ITriggerable handler)
		{
			if (cyclic != null)
			{
				Point targetFocusedCoordinate = FocusedCoordinate.Add(cyclic.Value);

				if (this.TryHandoverFocusTarget(targetFocusedCoordinate, handler))
				{
					return true;
				}
			}

			return false;
		}
#endregion

#region Focus

		protected override void OnFocusLost()
		{
			// (-1,-1) marks that no cell is focused.
			this.FocusedCoordinate = new Point(-1, -1);
			base.OnFocusLost();
		}

		protected override void SetFirstWidgetFocused()
		{
			this.FocusedCoordinate = Point.Zero;
			Widget nextFocusedWidget = gridLayout[this.FocusedCoordinate];
			this.SetWidgetFocused(nextFocusedWidget);
		}

		protected override void SetLastWidgetFocused()
		{
			// Targets the first cell of the bottom row that is not reserved.
			this.FocusedCoordinate = new Point(1, 4);
			Widget nextFocusedWidget = gridLayout[this.FocusedCoordinate];
			this.SetWidgetFocused(nextFocusedWidget);
		}

		private void OnSelectedDescriptorChangedNotUnlocked()
		{
			this.OnSelectedDescriptorChanged(null);
		}

		private void OnSelectedDescriptorChanged(MonsterDescriptor descriptor)
		{
			if (this.SelectedUnlockSlotChanged != null)
			{
				this.SelectedUnlockSlotChanged(descriptor);
			}
		}
#endregion

		/// <summary>
		/// These bottom corners are never assigned a slot. Their cells stay null, so navigation
		/// treats them as empty.
		/// </summary>
		private static readonly Point[] InvalidCoordinates = { new Point(0, 4), new Point(3, 4) };
		/// <summary>
		/// Width 4 and height 5. The wrap offsets of ±3 and ±2 in HandleInput depend on this width.
		/// </summary>
		private readonly Grid2<Widget> gridLayout = new Grid2<Widget>(4, 5);
	}
}
