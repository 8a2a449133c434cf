/*
 * Builds a scrolling grid of item slots for one item level: four columns, with five rows visible
 * at a time. Every item at the level is placed in row-major order, followed by one more slot for
 * the level's random descriptor; any remaining cells stay null. Up, down, left and right move
 * focus through the grid. Left and right wrap to the neighbouring row, and the view scrolls to
 * keep the focused row in the window. When a slot gains focus, the widget raises
 * SelectedDescriptorChanged with that slot's descriptor, and when a slot is selected it raises
 * FocusedDescriptorSelected. FocusedCoordinate tracks the focused cell and is (-1, -1) while focus
 * is elsewhere.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Widgets;

using Overburdened.Components;
using Overburdened.Components.Items;

namespace Overburdened.Widgets
{
	public class TreasuryMenuWidget : CompositeWidget<ItemWidget, List<ItemWidget>>
	{
		public new const string DefaultName = "TreasuryMenuWidget";

		private const int GridWidth = 4;
		public const int VisibleGridHeight = 5;
		private const int SlotWidth = 20;
		private const int SlotHeight = 20;

		public int ItemLevel { get; private set; }

		public int FirstVisibleRowIndex { get; private set; }

		private Grid2<ItemWidget> gridLayout;
		public Point FocusedCoordinate { get; private set; }
		private Point lastCoordinate;

		public int GridHeight
		{
			get
			{
				return gridLayout.Height;
			}
		}

		public event Action<ItemDescriptor> SelectedDescriptorChanged;
		public event Action<ItemDescriptor> FocusedDescriptorSelected;

		public TreasuryMenuWidget(WidgetStyle style, AssetProvider assets, int itemLevel) : base(style)
		{
			Name = DefaultName;
			AutoRefreshLayout = false;

			MeasureTypes = MeasureTypes.Absolute;
			AbsoluteSize = new Size(SlotWidth * GridWidth, SlotHeight * VisibleGridHeight);
			Alignment = Alignment.Center;
			Padding = Padding.ForTop(4);

			ItemLevel = itemLevel;

			InitializeUnlockSlotChildWidgets(assets);
			// Cell (0, 0) always exists, because the random slot alone fills at least one cell.
			PrepareVisibleItemSlotWidgets(gridLayout[0, 0]);
		}

		private void InitializeUnlockSlotChildWidgets(AssetProvider assets)
		{
			assets.Load<SpriteSheet>(AssetPaths.Graphics.ItemsXml);
			assets.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(AssetPaths.Graphics.ItemsBordersPng);
			Asset<SpriteSheet> widgets = assets.Load<SpriteSheet>(AssetPaths.Graphics.WidgetsXml);
			SpriteComponent iconSlotSprite = new SpriteComponent(widgets, "IconSlot");

			ItemDatabase idb = OverburdenedGame.ItemDatabase;
			var all = idb.IndexingByLevel[ItemLevel];
			var descriptors = idb.Descriptors.Value;

			// Add one more item, which is the '?' symbols for RANDOM items
			int size = all.Count + 1;
			// This rounds the row count up. For example, 9 items plus the random slot give 10
			// cells, 10 / 4 = 2, and 8 < 10, so there are 3 rows.
			int height = size / GridWidth;
			if (height * GridWidth < size)
			{
				height += 1;
			}
			gridLayout = new Grid2<ItemWidget>(GridWidth, height);
			FirstVisibleRowIndex = 0;

			// Add all actual items
			Point nextCoordinate = Point.Zero;
			foreach (var descriptor in all)
			{
				lastCoordinate = nextCoordinate;
				gridLayout[nextCoordinate] = InitializeSlotWidget(assets, descriptor, iconSlotSprite);
				MoveToNextCoordinate(ref nextCoordinate);
			}

			// Add the '?' symbol for randoms
			lastCoordinate = nextCoordinate;
			// lastCoordinate ends on the random slot; with 9 items that is (1, 2).
			// SetLastWidgetFocused relies on this value.
			gridLayout[nextCoordinate] = InitializeSlotWidget(assets, TreasuryComponent.DescriptorRandom[ItemLevel], iconSlotSprite);
		}

		private ItemWidget InitializeSlotWidget(AssetProvider assets, ItemDescriptor descriptor, SpriteComponent iconSlotSprite)
		{
			ItemWidget item = new ItemWidget(assets, descriptor) { AutoRefreshLayout = false, Name = string.Format("TreasurySlot_{0}_Widget", descriptor.Name), Style = Style, Alignment = Alignment.TopLeft, Graphic = iconSlotSprite };
			// Each slot captures its own descriptor, so focus and selection report that item
			// without any further lookup.
			item.FocusReceived = () => OnSelectedDescriptorChanged(descriptor);
			item.Select = () => OnFocusedDescriptorSelected(descriptor);
			return item;

		}

		private void MoveToNextCoordinate(ref Point nextCoordinate)
		{
			nextCoordinate.X++;
			// Reaching the grid width wraps to column 0 of the next row.
			if (nextCoordinate.X == gridLayout.Width)
			{
				nextCoordinate.X = 0;
				nextCoordinate.Y++;
			}
		}

		public override bool HandleInput(GameTime gameTime)
		{
			if (IsFocused)
			{
				WidgetEffects fx = Style.Effects;
				WidgetControls ctr = Style.Controls;
				
				if (ctr.Up.IsPressed())
				{
					return TryHandoverFocus(new Point(0, -1), fx.Up);
				}
				if (ctr.Down.IsPressed())
				{
					return TryHandoverFocus(new Point(0, 1), fx.Down);
				}

				// Test for horizontal movement, use the vertical FX because the cursor actually moves vertically,
				// which should stress what direction was actually pressed
				if (ctr.Left.IsPressed())
				{
					// If the step sideways leaves the grid, the fallback wraps across rows
					// instead. Left from (0, 2) tries (-1, 2), then (3, 1). Right from (3, 1)
					// falls back to (0, 2).
					return TryHandoverFocus(new Point(-1, 0), fx.Up, new Point(GridWidth - 1, -1));
				}
				if (ctr.Right.IsPressed())
				{
					return TryHandoverFocus(new Point(1, 0), fx.Down, new Point(-GridWidth + 1, 1));
				}
			}

			return base.HandleInput(gameTime);
		}

		private bool TryHandoverFocus(Point direction, ITriggerable handler, Point? cyclic = null)
		{
			Point targetFocusedCoordinate = FocusedCoordinate.Add(direction);

			if (TryHandoverFocusToTarget(targetFocusedCoordinate, handler))
			{
				return true;
			}

			if (cyclic.HasValue)
			{
				targetFocusedCoordinate = FocusedCoordinate.Add(cyclic.Value);
				if (TryHandoverFocusToTarget(targetFocusedCoordinate, handler))
				{
					return true;
				}
			}

			// This point is reached when neither the target nor its fallback is a filled cell, for
			// example moving down onto an empty cell past the random slot.
			Style.Effects.HandoverFailed.Trigger();
			return false;
		}

		private bool TryHandoverFocusToTarget(Point targetFocusedCoordinate, ITriggerable handler)
		{
			if (gridLayout.IsValidIndex(targetFocusedCoordinate))
			{
				ItemWidget targetFocusedWidget = gridLayout[targetFocusedCoordinate];

				if (targetFocusedWidget != null)
				{
					// The window scrolls the least it can. A target above the window becomes the
					// top row, and one below becomes the bottom row. With the first visible row at
					// 0, moving to row 5 sets it to 5 - 5 + 1 = 1, so rows 1 to 5 are shown.
					if (targetFocusedCoordinate.Y < FirstVisibleRowIndex)
					{
						FirstVisibleRowIndex = targetFocusedCoordinate.Y;
						PrepareVisibleItemSlotWidgets(targetFocusedWidget);
					}
					else if (targetFocusedCoordinate.Y >= FirstVisibleRowIndex + VisibleGridHeight)
					{
						FirstVisibleRowIndex = targetFocusedCoordinate.Y - VisibleGridHeight + 1;
						PrepareVisibleItemSlotWidgets(targetFocusedWidget);
					}

					FocusedCoordinate = targetFocusedCoordinate;
					HandoverFocus(targetFocusedWidget, handler);

					return true;
				}
			}

			return false;
		}

		private void PrepareVisibleItemSlotWidgets(ItemWidget targetFocusedWidget)
		{
			Clear();
			// Focus is dropped while the children are rebuilt and restored afterwards. If the
			// widget was focused, the target slot then asks for focus itself.
			bool isFocused = IsFocused;
			IsFocused = false;

			// A grid shorter than five rows shows only the rows it has.
			int visibleHeight = Math.Min(GridHeight, VisibleGridHeight);
			for (int x = 0; x < GridWidth; x++)
			{
				for (int y = 0; y < visibleHeight; y++)
				{
					int internalY = FirstVisibleRowIndex + y;
					ItemWidget itemWidget = gridLayout[x, internalY];
					if (itemWidget != null)
					{
						// Each slot is placed by its on-screen position rather than its grid row.
						// The cell at column 2, row 7, with first visible row 4, gets top 60 and
						// left 40.
						itemWidget.Padding = Padding.ForTopLeft(y * SlotHeight, x * SlotWidth);
						Add(itemWidget);
					}
				}
			}

			IsFocused = isFocused;
			if (isFocused)
			{
				targetFocusedWidget.RequestFocus();
			}

			RefreshLayout();
		}

		protected override void OnFocusLost()
		{
			// (-1, -1) marks that no cell is focused.
			FocusedCoordinate = new Point(-1, -1);
			base.OnFocusLost();
		}

		protected override void SetFirstWidgetFocused()
		{
			FocusedCoordinate = Point.Zero;
			ItemWidget targetFocusedWidget = gridLayout[FocusedCoordinate];
			if (FirstVisibleRowIndex != 0)
			{
				FirstVisibleRowIndex = 0;
				PrepareVisibleItemSlotWidgets(targetFocusedWidget);
			}
			SetWidgetFocused(targetFocusedWidget);
		}

		protected override void SetLastWidgetFocused()
		{
			// Entering from below focuses the random slot, scrolling its row into view.
			FocusedCoordinate = lastCoordinate;
			ItemWidget targetFocusedWidget = gridLayout[FocusedCoordinate];
			if (lastCoordinate.Y >= FirstVisibleRowIndex + VisibleGridHeight)
			{
				FirstVisibleRowIndex = lastCoordinate.Y - VisibleGridHeight + 1;
				PrepareVisibleItemSlotWidgets(targetFocusedWidget);
			}
			SetWidgetFocused(targetFocusedWidget);
		}

		private void OnSelectedDescriptorChanged(ItemDescriptor descriptor)
		{
			if (SelectedDescriptorChanged != null)
			{
				SelectedDescriptorChanged(descriptor);
			}
		}

		private bool OnFocusedDescriptorSelected(ItemDescriptor descriptor)
		{
			if (FocusedDescriptorSelected != null)
			{
				FocusedDescriptorSelected(descriptor);
			}
			// Selection reports itself as handled whether or not anyone subscribes to the event.
			return true;
		}
	}
}
