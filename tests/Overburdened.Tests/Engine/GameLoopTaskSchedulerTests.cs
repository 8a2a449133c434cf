/*
 * Checks that the scheduler runs each task only in the phases its GameLoopTask attribute names,
 * highest priority first, that a per-phase priority overrides the general one, and that a task
 * without the attribute joins every phase.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SolvaRel.Tasking;
using Xunit;

namespace Overburdened.Tests.Engine
{
	public class GameLoopTaskSchedulerTests
	{
		/// <summary>
		/// Writes its name to the shared log in each of the three phases it overrides, so the log's
		/// order is the order in which the scheduler calls the tasks.
		/// </summary>
		private class LoggingTask : GameLoopTask
		{
			private readonly List<string> log;
			private readonly string name;

			public LoggingTask (List<string> log, string name)
			{
				this.log = log;
				this.name = name;
			}

			public override void BeginUpdate (GameTime gameTime) { log.Add(name); }
			public override void EndUpdate (GameTime gameTime) { log.Add(name); }
			public override void EndDraw (GameTime gameTime) { log.Add(name); }
		}

		[GameLoopTask(GameLoopTaskTypeFlag.BeginUpdate, 5)]
		private class Low : LoggingTask
		{
			public Low (List<string> log) : base(log, "low") { }
		}

		/// <summary>
		/// Priority 10 for BeginUpdate but -1 for EndDraw, so it runs first in the one phase and
		/// after Plain's 0 in the other.
		/// </summary>
		[GameLoopTask(GameLoopTaskTypeFlag.BeginUpdate | GameLoopTaskTypeFlag.EndDraw, 10, PriorityEndDraw = -1)]
		private class High : LoggingTask
		{
			public High (List<string> log) : base(log, "high") { }
		}

		/// <summary>Without the attribute a task takes part in every phase at priority 0.</summary>
		private class Plain : LoggingTask
		{
			public Plain (List<string> log) : base(log, "plain") { }
		}

		[Fact]
		public void EachPhaseRunsOnlyItsTasksHighestPriorityFirst ()
		{
			var log = new List<string>();
			var scheduler = new GameLoopTaskScheduler();
			scheduler.Add(new Low(log));
			scheduler.Add(new Plain(log));
			scheduler.Add(new High(log));
			var gameTime = new GameTime();

			scheduler.BeginUpdate(gameTime);
			Assert.Equal(new[] { "high", "low", "plain" }, log);

			log.Clear();
			scheduler.EndUpdate(gameTime);
			Assert.Equal(new[] { "plain" }, log);

			log.Clear();
			scheduler.EndDraw(gameTime);
			Assert.Equal(new[] { "plain", "high" }, log);
		}
	}
}
