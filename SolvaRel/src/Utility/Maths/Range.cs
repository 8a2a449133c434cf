/*
 * Non-generic entry points that forward to the static members of Range<T>, letting callers omit
 * the type argument because it is inferred from min, max, a Pair, a Tuple or two ranges. The
 * constants hold the element names "Min", "Max" and "Scalar".
 */
#region Using Directives

using System;

#endregion

namespace SolvaRel.Utility.Maths {
	public static class Range {
		#region Constants
		public const string ElementMin = "Min";
		public const string ElementMax = "Max";
		public const string ElementScalar = "Scalar";
		#endregion

		public static Range<T>.Enumerator Enumerate<T>(T min, T max) where T : IComparable<T>, IEquatable<T> {
			return new Range<T>.Enumerator(new Range<T>(min, max));
		}

		public static bool IsValid<T>(Pair<T, T> pair) where T : IComparable<T>, IEquatable<T> {
			return Range<T>.IsValid(pair);
		}

		public static bool IsValid<T>(Tuple<T, T> tuple) where T : IComparable<T>, IEquatable<T> {
			return Range<T>.IsValid(tuple);
		}

		public static bool IsValid<T>(T min, T max) where T : IComparable<T>, IEquatable<T> {
			return Range<T>.IsValid(min, max);
		}

		public static Range<T> Merge<T>(Range<T> a, Range<T> b) where T : IComparable<T>, IEquatable<T> {
			return Range<T>.Merge(a, b);
		}
	}
}
