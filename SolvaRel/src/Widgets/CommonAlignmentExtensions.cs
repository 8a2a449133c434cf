/*
 * Maps the vertical and horizontal alignment enums onto the shared CommonAlignment scale. Top and
 * Left both become Start, Bottom and Right both become End, and Absolute and Center keep their
 * meaning.
 */
namespace SolvaRel.Widgets
{
	using System;

	public static class CommonAlignmentExtensions
	{
		public static CommonAlignment ToCommon(this VerticalAlignment verticalAlignment)
		{
			switch (verticalAlignment)
			{
				case VerticalAlignment.Absolute:
					return CommonAlignment.Absolute;

				case VerticalAlignment.Top:
					return CommonAlignment.Start;

				case VerticalAlignment.Center:
					return CommonAlignment.Center;

				case VerticalAlignment.Bottom:
					return CommonAlignment.End;

				// A value outside the four named members, such as an integer cast to the enum,
				// raises ArgumentOutOfRangeException carrying that value.
				default:
					throw new ArgumentOutOfRangeException("verticalAlignment", verticalAlignment, "Invalid enum value!");
			}
		}

		public static CommonAlignment ToCommon(this HorizontalAlignment horizontalAlignment)
		{
			switch (horizontalAlignment)
			{
				case HorizontalAlignment.Absolute:
					return CommonAlignment.Absolute;

				case HorizontalAlignment.Left:
					return CommonAlignment.Start;

				case HorizontalAlignment.Center:
					return CommonAlignment.Center;

				case HorizontalAlignment.Right:
					return CommonAlignment.End;

				// Same rule as the vertical case: an unnamed value throws instead of picking an
				// alignment.
				default:
					throw new ArgumentOutOfRangeException("horizontalAlignment", horizontalAlignment, "Invalid enum value!");
			}
		}
	}
}
