/*
 * Rectangle helpers that return the size as a Point, return a Size with negative width or height
 * clamped to zero, and return the four corners. Right and Bottom are X + Width and Y + Height, so
 * the right and bottom corners lie one unit past the last covered cell.
 */
#region Using Directives

using Microsoft.Xna.Framework;

#endregion

namespace SolvaRel.Utility {
	public static class RectangleExtension {
		public static Point CalculateSizeAsPoint(this Rectangle rectangle) {
			return new Point(rectangle.Width, rectangle.Height);
		}

		public static Size CalculateSizeClamped(this Rectangle rectangle) {
			// Clamping turns a negative width such as -3 into 0, while non-negative values pass
			// unchanged.
			return new Size(rectangle.Width.Clamp(0, int.MaxValue), rectangle.Height.Clamp(0, int.MaxValue));
		}

		public static Point TopLeft(this Rectangle rectangle) {
			return rectangle.Location;
		}

		public static Point TopRight(this Rectangle rectangle) {
			return new Point(rectangle.Right, rectangle.Top);
		}

		public static Point BottomLeft(this Rectangle rectangle) {
			return new Point(rectangle.Left, rectangle.Bottom);
		}

		public static Point BottomRight(this Rectangle rectangle) {
			return new Point(rectangle.Right, rectangle.Bottom);
		}
	}
}
