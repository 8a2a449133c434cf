/*
 * Derives typed random values from an IRandomNumberGenerator, whose Next returns a signed int.
 * Most typed families chain the same way: the Between form adds minValue to a Below-style
 * reduction of the span, and the Below form reduces one base sample. The base samples are Next,
 * NextUInt, NextLong and NextFloat or NextDouble. Every helper advances the shared generator once
 * per int it consumes, so the number and order of calls decide the sequence a seeded generator
 * replays. The nested Enumerator steps the generator a bounded number of times and reads its State
 * after each step.
 */
#region Using Directives

using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

#endregion

namespace SolvaRel.Utility.Maths {
	public static class RandomNumberGeneratorExtension {
		/// <summary>
		/// Returns a new enumerator that advances this generator at most generations times,
		/// starting its own count at zero.
		/// </summary>
		public static Enumerator EnumerateNextNumbers(this IRandomNumberGenerator generator, ulong generations = ulong.MaxValue - 1) {
			return new Enumerator(generator, generations);
		}

		public static Enumerator GetEnumerator(this IRandomNumberGenerator generator) {
			return new Enumerator(generator, ulong.MaxValue - 1);
		}

		#region Int
		/// <summary>
		/// Reduces one raw sample with the Modulo extension; maxValue is the exclusive bound passed
		/// to it.
		/// </summary>
		public static int NextBelow(this IRandomNumberGenerator generator, int maxValue) {
			return generator.Next().Modulo(maxValue);
		}

		public static int NextBetween(this IRandomNumberGenerator generator, int minValue, int maxValue) {
			return minValue + generator.Next().Modulo(maxValue - minValue);
		}
		#endregion

		#region UInt
		/// <summary>
		/// Mirrors negative samples onto non-negative values without overflow: -1 becomes 0, -5
		/// becomes 4, and int.MinValue becomes int.MaxValue, so the result never exceeds
		/// int.MaxValue.
		/// </summary>
		public static uint NextUInt(this IRandomNumberGenerator generator) {
			var next = generator.Next();
			return (uint)(next >= 0 ? next : (-1 - next));
		}

		/// <summary>
		/// A maxValue of 0 makes the uint remainder throw DivideByZeroException.
		/// </summary>
		public static uint NextUIntBelow(this IRandomNumberGenerator generator, uint maxValue) {
			return generator.NextUInt() % maxValue;
		}

		/// <summary>
		/// Expects minValue &lt; maxValue; with equal bounds the remainder divides by zero.
		/// </summary>
		public static uint NextUIntBetween(this IRandomNumberGenerator generator, uint minValue, uint maxValue) {
			return minValue + (generator.NextUInt() % (maxValue - minValue));
		}
		#endregion

		#region Long (as 2 subsequent ints)
		/// <summary>
		/// Adds two samples rather than joining their bits, so the result lies between 2 *
		/// int.MinValue and 2 * int.MaxValue and consumes two generator steps.
		/// </summary>
		public static long NextLong(this IRandomNumberGenerator generator) {
			return generator.Next() + (long)generator.Next();
		}

		public static long NextLongBelow(this IRandomNumberGenerator generator, long maxValue) {
			return generator.NextLong().Modulo(maxValue);
		}

		public static long NextLongBetween(this IRandomNumberGenerator generator, long minValue, long maxValue) {
			return minValue + generator.NextLong().Modulo(maxValue - minValue);
		}
		#endregion

		#region ULong (as 2 subsequent ints)
		/// <summary>
		/// Uses the same mirroring as NextUInt on the summed value, so the result lies from 0 to
		/// 4294967295.
		/// </summary>
		public static ulong NextULong(this IRandomNumberGenerator generator) {
			var next = generator.NextLong();
			return (ulong)(next >= 0 ? next : (-1 - next));
		}

		public static ulong NextULongBelow(this IRandomNumberGenerator generator, ulong maxValue) {
			return generator.NextULong() % maxValue;
		}

		public static ulong NextULongBetween(this IRandomNumberGenerator generator, ulong minValue, ulong maxValue) {
			return minValue + (generator.NextULong() % (maxValue - minValue));
		}
		#endregion

		#region Double (as ints devided by Int.MaxValue)
		public static double NextDouble(this IRandomNumberGenerator generator) {
			// int.MinValue is treated like int.MaxValue. The result lies in 0 to 1 inclusive, so
			// 1.0 is possible.
			return System.Math.Min(System.Math.Abs((long)generator.Next()), int.MaxValue) / (double)int.MaxValue;
		}

		/// <summary>
		/// Since NextDouble can return 1.0, maxValue itself is a possible result.
		/// </summary>
		public static double NextDoubleBelow(this IRandomNumberGenerator generator, double maxValue) {
			return generator.NextDouble() * maxValue;
		}

		/// <summary>
		/// Linear interpolation: a draw of 0.5 between 2 and 6 gives 2 + 0.5 * 4 = 4, and both
		/// bounds are reachable.
		/// </summary>
		public static double NextDoubleBetween(this IRandomNumberGenerator generator, double minValue, double maxValue) {
			return minValue + (generator.NextDouble() * (maxValue - minValue));
		}
		#endregion

		#region Float (as ints devided by Int.MaxValue)
		public static float NextFloat(this IRandomNumberGenerator generator) {
			// Same range and int.MinValue handling as NextDouble, computed in float precision.
			return System.Math.Min(System.Math.Abs((long)generator.Next()), int.MaxValue) / (float)int.MaxValue;
		}

		public static float NextFloatBelow(this IRandomNumberGenerator generator, float maxValue) {
			return generator.NextFloat() * maxValue;
		}

		public static float NextFloatBetween(this IRandomNumberGenerator generator, float minValue, float maxValue) {
			return minValue + (generator.NextFloat() * (maxValue - minValue));
		}
		#endregion

		#region Indexing & Selection
		/// <summary>
		/// Draws through NextBetween(0, Count), so Count is the exclusive bound.
		/// </summary>
		public static int NextIndex<T>(this IRandomNumberGenerator generator, ICollection<T> collection) {
			return generator.NextBetween(0, collection.Count);
		}

		public static T NextItem<T>(this IRandomNumberGenerator generator, IList<T> list) {
			return list[generator.NextIndex(list)];
		}

		public static T NextItem<T>(this IRandomNumberGenerator generator, IList<T> list, out int index) {
			return list[index = generator.NextIndex(list)];
		}

		/// <summary>
		/// Fisher–Yates shuffle run forward: position i swaps with a random position from i up to
		/// the end. The final element is skipped because it could only swap with itself. Lists of
		/// zero or one element are left untouched.
		/// </summary>
		public static void Shuffle<T>(this IRandomNumberGenerator generator, IList<T> list) {
			int  count = list.Count;
			int last = count - 1;
			for (var i = 0; i < last; ++i) {
				var i2 = generator.NextBetween(i, count);
				var element = list[i];
				list[i] = list[i2];
				list[i2] = element;
			}
		}
		#endregion

		#region Boolean
		public static bool NextBool(this IRandomNumberGenerator generator, double chance = 0.5) {
			// chance is checked against 0 to 1 inclusive before any draw. The comparison is
			// strict, so chance 0 yields false every time, and chance 1.0 yields true except when
			// NextDouble returns exactly 1.0.
			Throw.ArgumentOutOfRange.Inclusive(chance, 0.0, 1.0, "chance");
			return generator.NextDouble() < chance;
		}
		#endregion

		#region Byte[]
		public static void NextBytes(this IRandomNumberGenerator generator, byte[] bytes) {
			for (var i = 0; i < bytes.Length; ++i) {
				// Keeps only the low eight bits of each sample, one generator step per byte.
				bytes[i] = (byte)(generator.Next() & byte.MaxValue);
			}
		}
		#endregion

		#region ProbabilitySumList
		public static T NextProbableItem<T>(this IRandomNumberGenerator generator, ProbabilitySumList<T> probabilitySumList, out int index) {
			// Draws a point in the cumulative weight range [0, ProbabilitySum) and lets the list
			// map it to an item and its index.
			return probabilitySumList.SelectProbableItem((uint)generator.NextBetween(0, (int)probabilitySumList.ProbabilitySum), out index);
		}

		/// <summary>
		/// Convenience overload that discards the selected index.
		/// </summary>
		public static T NextProbableItem<T>(this IRandomNumberGenerator generator, ProbabilitySumList<T> probabilitySumList) {
			int index;
			return generator.NextProbableItem(probabilitySumList, out index);
		}

		/// <summary>
		/// Convenience overload that returns only the index and discards the item.
		/// </summary>
		public static int NextProbableIndex<T>(this IRandomNumberGenerator generator, ProbabilitySumList<T> probabilitySumList) {
			int index;
			generator.NextProbableItem(probabilitySumList, out index);
			return index;
		}
		#endregion

		#region Point
		public static Point NextPoint(this IRandomNumberGenerator generator) {
			return new Point(generator.Next(), generator.Next());
		}

		public static Point NextPointBelow(this IRandomNumberGenerator generator, Point maxValue) {
			return new Point(generator.NextBelow(maxValue.X), generator.NextBelow(maxValue.Y));
		}

		public static Point NextPointBetween(this IRandomNumberGenerator generator, Point minValue, Point maxValue) {
			return new Point(generator.NextBetween(minValue.X, maxValue.X), generator.NextBetween(minValue.Y, maxValue.Y));
		}

		public static Point NextPointWithin(this IRandomNumberGenerator generator, Rectangle boundaries) {
			// NextBetween excludes its upper bound, so one is added to reach Right and Bottom. For
			// X = 2 and Width = 3, Right is 5 and the bound passed is 6.
			return new Point(generator.NextBetween(boundaries.Left, boundaries.Right + 1), generator.NextBetween(boundaries.Top, boundaries.Bottom + 1));
		}
		#endregion

		#region Vector2
		public static Vector2 NextVector2(this IRandomNumberGenerator generator) {
			return new Vector2(generator.NextFloat(), generator.NextFloat());
		}

		public static Vector2 NextVector2Below(this IRandomNumberGenerator generator, Vector2 maxValue) {
			return new Vector2(generator.NextFloatBelow(maxValue.X), generator.NextFloatBelow(maxValue.Y));
		}

		public static Vector2 NextVector2Between(this IRandomNumberGenerator generator, Vector2 minValue, Vector2 maxValue) {
			return new Vector2(generator.NextFloatBetween(minValue.X, maxValue.X), generator.NextFloatBetween(minValue.Y, maxValue.Y));
		}

		public static Vector2 NextVector2Within(this IRandomNumberGenerator generator, Rectangle boundaries) {
			// Float interpolation makes Right and Bottom themselves reachable, so no +1 is needed
			// here.
			return new Vector2(generator.NextFloatBetween(boundaries.Left, boundaries.Right), generator.NextFloatBetween(boundaries.Top, boundaries.Bottom));
		}
		#endregion

		/// <summary>
		/// Value type, so each GetEnumerator returns a copy with its own step count. The generator
		/// reference is shared, so every copy advances the same underlying sequence.
		/// </summary>
		public struct Enumerator : IEnumerator<int>, IEnumerable<int> {
			public Enumerator(IRandomNumberGenerator randomNumberGenerator, ulong generations = ulong.MaxValue - 1) {
				this.randomNumberGenerator = randomNumberGenerator;
				this.generations = generations;
				generation = 0;
			}

			public Enumerator GetEnumerator() {
				return this;
			}

			/// <summary>
			/// Advances the generator before returning true, so Current reflects the new step.
			/// Returns false once generations steps have been taken by this copy.
			/// </summary>
			public bool MoveNext() {
				if (generation < this.generations) {
					this.generation++;
					randomNumberGenerator.Next();
					return true;
				}
				return false;
			}

			public void Reset() {
				// Rewinds by subtracting this copy's step count from the generator's Generation,
				// which relies on that setter repositioning the sequence.
				this.randomNumberGenerator.Generation -= this.generation;
				this.generation = 0;
			}

			public void Dispose() {}


			public int Current
			{
				get
				{
					// Reads the generator's live State on each access rather than caching a value,
					// so another consumer advancing the generator changes what this returns.
					return this.randomNumberGenerator.State;
				}
			}

			object IEnumerator.Current
			{
				get
				{
					return this.Current;
				}
			}

			IEnumerator<int> IEnumerable<int>.GetEnumerator() {
				return this;
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return this;
			}

			private IRandomNumberGenerator randomNumberGenerator;
			private ulong generation;
			private ulong generations;
		}
	}
}
