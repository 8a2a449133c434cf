/*
 * Shows the achievements from OverburdenedGame.TrophyUnlocks as a grid of trophy widgets, three
 * columns wide with four rows visible at a time. The constructor fills a Grid2 in row-major order,
 * remembers the last filled cell, then attaches the visible window. Directional input moves
 * FocusedCoordinate through the grid; when the target row leaves the window, FirstVisibleRowIndex
 * shifts and PrepareVisibleTrophyWidgets reattaches only the rows in the window. Left and right
 * wrap onto the previous or next row.
 */
using System;
using System.Collections.Generic;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Services;
using SolvaRel.Utility;
using SolvaRel.Widgets;
using Microsoft.Xna.Framework;

namespace Overburdened.Widgets
{
	public class TrophiesMenuWidget : CompositeWidget<TrophyWidget, List<TrophyWidget>>
	{
		public const string DefaultName = "TrophiesMenuWidget";
		private const int GridWidth= 3;
		public const int VisibleGridHeight = 4;
		private const int SlotWidth = 26;
		private const int SlotHeight = 26;

		private Grid2<TrophyWidget> gridLayout;
		private Point lastCoordinate;

		public TrophiesMenuWidget(WidgetStyle style, AssetProvider assets)
			: base( style )
		{
			Name = DefaultName;
			AutoRefreshLayout = false;

			MeasureTypes = MeasureTypes.Absolute;
			// The size is fixed to the visible window, 3 × 26 = 78 wide and 4 × 26 = 104 high,
			// however many trophies there are.
			AbsoluteSize = new Size( GridWidth * SlotWidth, VisibleGridHeight * SlotHeight );
			Alignment = Alignment.Center;

			Padding = Padding.ForTop( 4 );

			InitializeTrophyChildWidgets( assets );

			// An empty system leaves cell (0, 0) null, and no trophy is shown.
			PrepareVisibleTrophyWidgets( gridLayout[0, 0] );
		}

		private void InitializeTrophyChildWidgets(AssetProvider assets)
		{
			// Get the assets that we need. The assets could be Content or from various input streams, it makes no difference.
			assets.Load<SpriteSheet>( AssetPaths.Graphics.ItemsXml );
			assets.Load<Microsoft.Xna.Framework.Graphics.Texture2D>( AssetPaths.Graphics.ItemsBordersPng );
			var widgetSpriteSheetAsset = assets.Load<SpriteSheet>( AssetPaths.Graphics.WidgetsXml );

			new SpriteComponent( widgetSpriteSheetAsset, "IconSlot" );

			AchievementSystem achievementSystem = OverburdenedGame.TrophyUnlocks;
			// Rows are rounded up: 10 achievements give 10 / 3 = 3, then 3 * 3 < 10 adds a fourth
			// row, leaving two cells of that row null.
			int gridHeight = achievementSystem.Count / GridWidth;
			if (gridHeight * GridWidth < achievementSystem.Count)
				gridHeight++;

			gridLayout = new Grid2<TrophyWidget>( GridWidth, gridHeight );
			FirstVisibleRowIndex = 0;

			Point coordinate = Point.Zero;
			foreach (Achievement achievement in achievementSystem)
			{
				// Recorded before advancing, so after the loop it holds the cell of the final
				// achievement, which SetLastWidgetFocused uses.
				lastCoordinate = coordinate;
				gridLayout[coordinate] = new TrophyWidget( assets, achievement ) { AutoRefreshLayout = false, Style = Style };
				MoveToNextCoordinate( ref coordinate );
			}
		}
		/// <summary>
		/// Advances one cell in row-major order, resetting X to 0 and moving down a row on reaching
		/// the grid width.
		/// </summary>
		private void MoveToNextCoordinate(ref Point nextCoordinate)
		{
			nextCoordinate.X++;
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
				WidgetEffects effects = Style.Effects;
				WidgetControls controls = Style.Controls;

				if (controls.Up.IsPressed())
					return TryHandoverFocus( new Point( 0, -1), effects.Up );
				if (controls.Down.IsPressed())
					return TryHandoverFocus( new Point( 0, 1), effects.Down );
				// When the plain step fails, left tries the offset (2, -1), the last column of the
				// row above, and right tries (-2, 1), the first column of the row below.
				if (controls.Left.IsPressed())
					return TryHandoverFocus( new Point(-1, 0), effects.Up, new Point( GridWidth - 1, -1 ) );
				if (controls.Right.IsPressed())
					return TryHandoverFocus( new Point( 1, 0), effects.Down, new Point( 1 - GridWidth, 1 ) );
			}
			return false;
		}

		/// <summary>
		/// Tries the direct neighbour first, then the optional wrap-around offset from the current
		/// cell; if neither holds a trophy it plays the handover-failed effect and returns false.
		/// </summary>
		private bool TryHandoverFocus(Point direction, ITriggerable handler, Point? cyclic = null)
		{
			Point targetCoordinate = FocusedCoordinate.Add( direction );
			if (TryHandoverFocusToTarget( targetCoordinate, handler ))
				return true;

			if (cyclic.HasValue && TryHandoverFocusToTarget( targetCoordinate = FocusedCoordinate.Add( cyclic.Value ), handler))
				return true;

			Style.Effects.HandoverFailed.Trigger();
			return false;
		}

		private bool TryHandoverFocusToTarget(Point targetFocusedCoordinate, ITriggerable handler)
		{
			// Cells off the grid and the null cells of a partly filled last row are both rejected.
			if (gridLayout.IsValidIndex( targetFocusedCoordinate ))
			{
				TrophyWidget focusedWidget = gridLayout[targetFocusedCoordinate];
				if (focusedWidget != null)
				{
					// If the focused widget is not visible, move the start of the focused range to that row
					// and refresh the visible child widgets
					if (targetFocusedCoordinate.Y < FirstVisibleRowIndex)
					{
						FirstVisibleRowIndex = targetFocusedCoordinate.Y;
						PrepareVisibleTrophyWidgets( focusedWidget );
					}
					else if (targetFocusedCoordinate.Y >= (FirstVisibleRowIndex + VisibleGridHeight))
					{
						// Scrolls so the target becomes the bottom visible row: moving down to row
						// 5 with four visible rows sets the first visible row to 2.
						FirstVisibleRowIndex = (targetFocusedCoordinate.Y - VisibleGridHeight) + 1;
						PrepareVisibleTrophyWidgets( focusedWidget );
					}

					FocusedCoordinate = targetFocusedCoordinate;

					HandoverFocus( focusedWidget, handler );

					return true;
				}
			}
			return false;
		}

		private void PrepareVisibleTrophyWidgets(TrophyWidget targetFocusedWidget)
		{
			// Detaches all children and rebuilds them from the current window, with focus cleared
			// during the rebuild and given back to the target widget afterwards.
			Clear();

			bool isFocused = IsFocused;
			IsFocused = false;

			// If less rows are visible than the grid height, display those
			int visibleGridHeight = Math.Min( GridHeight, VisibleGridHeight );
			for (int column = 0; column < GridWidth; column++)
			{
				for (int row = 0; row < visibleGridHeight; row++)
				{
					int targetRow = FirstVisibleRowIndex + row;
					TrophyWidget trophyWidget = gridLayout[column, targetRow];
					if (trophyWidget != null)
					{
						// Each child is placed by top-left padding at its slot offset, so column 2
						// in window row 1 sits 26 down and 52 across.
						trophyWidget.Padding = Padding.ForTopLeft( row * SlotHeight, column * SlotWidth );

						Add( trophyWidget );
					}
				}
			}

			IsFocused = isFocused;
			if (isFocused)
				targetFocusedWidget.RequestFocus();

			RefreshLayout();
		}

		protected override void OnFocusLost()
		{
			FocusedCoordinate = new Point( -1, -1 );

			base.OnFocusLost();
		}

		/// <summary>
		/// Focuses cell (0, 0), rebuilding the window first only if it had scrolled away from the
		/// top.
		/// </summary>
		protected override void SetFirstWidgetFocused()
		{
			FocusedCoordinate = Point.Zero;
			TrophyWidget trophyWidget = gridLayout[FocusedCoordinate];
			if (FirstVisibleRowIndex != 0)
			{
				FirstVisibleRowIndex = 0;
				PrepareVisibleTrophyWidgets( trophyWidget );
			}
			SetWidgetFocused( trophyWidget );
		}

		/// <summary>
		/// Focuses the last achievement's cell, scrolling only when that row lies below the window;
		/// it never scrolls up here.
		/// </summary>
		protected override void SetLastWidgetFocused()
		{
			FocusedCoordinate = lastCoordinate;
			TrophyWidget trophyWidget = gridLayout[FocusedCoordinate];
			if (lastCoordinate.Y >= (FirstVisibleRowIndex + VisibleGridHeight))
			{
				FirstVisibleRowIndex = (lastCoordinate.Y - VisibleGridHeight) + 1;
				PrepareVisibleTrophyWidgets( trophyWidget );
			}
			SetWidgetFocused( trophyWidget );
		}

		/// <summary>
		/// Grid row shown at the top of the visible window.
		/// </summary>
		public int FirstVisibleRowIndex { get; private set; }
		public Point FocusedCoordinate { get; private set; }

		/// <summary>
		/// Total grid rows, which can exceed the four visible ones.
		/// </summary>
		public int GridHeight
		{
			get { return gridLayout.Height; }
		}
	}
}
