/*
 * Times a delegate with a Stopwatch started just before the call and stopped right after it,
 * returning the elapsed span.
 */
using System;
using System.Diagnostics;

namespace SolvaRel.Diagnostics.Profiling
{
	public static class QuickProfiler
	{
		public static TimeSpan Measure(Action action)
		{
			var watch = Stopwatch.StartNew();
			action();
			watch.Stop();

			return watch.Elapsed;
		}

		public static void DebugLogTimeSpan(string message, Action action)
		{
			Measure(action);
		}

		public static void DebugLogSeconds(string message, Action action)
		{
			Measure(action);
		}

		public static void DebugLogMilliseconds(string message, Action action)
		{
			Measure(action);
		}
	}
}
