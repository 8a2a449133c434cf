/*
 * Game-loop task that times Update and Draw each frame into the FrameTime profile, counts drawn
 * frames per second into FramesPerSec, and adds the profile of a GCProfilerTask, all kept in
 * Profiles. Its hooks run at the begin and end of both phases with priorities near the two ends of
 * the int range. BeginUpdate pads zero Draw entries when the previous frame had no draw, advances
 * GC profiling and the frame timer, then starts Update timing; EndDraw stops Draw timing before
 * drawing ProfilerRenderComponent. Start and Stop let other code time any profile, group or
 * measurement by name.
 */
using System;
using SolvaRel.Tasking;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using SolvaRel.Diagnostics.Profiling;
using Action = System.Action;

namespace SolvaRel.Diagnostics.Profiling
{
	[GameLoopTask(GameLoopTaskTypeFlag.BeginUpdate | GameLoopTaskTypeFlag.EndUpdate |
		 GameLoopTaskTypeFlag.BeginDraw | GameLoopTaskTypeFlag.EndDraw,
		PriorityBeginUpdate = ProfilerTask.BeginPriority, PriorityEndUpdate = ProfilerTask.EndPriority,
		PriorityBeginDraw = ProfilerTask.BeginPriority, PriorityEndDraw = ProfilerTask.EndPriority)]
	public class ProfilerTask : GameLoopTask
	{
		//-----------------------------------------------------------------------------
		// Fields
		//-----------------------------------------------------------------------------
		public const int BeginPriority = int.MaxValue - 3;
		public const int EndPriority = int.MinValue + 3;
		public const int DefaultFrameTimeMaxEntries = 60;
		public const int DefaultFramesPerSecMaxEntries = 15;

		public readonly List<Profile> Profiles = new List<Profile>();

		/// <summary>
		/// Starts true so the very first BeginUpdate adds no zero Draw entry.
		/// </summary>
		bool drawCalled = true;
		public readonly Profile FrameTime;
		public readonly Profile.Group FrameTimeGroupUpdate;
		public readonly Profile.Group FrameTimeGroupDraw;
		public readonly Profile FramesPerSec;
		public readonly Profile.Group FramesPerSecGroup;
		long frameCounter;
		TimerComponent frameTimer;

		//-----------------------------------------------------------------------------
		// Properties
		//-----------------------------------------------------------------------------
		public GCProfilerTask GCProfilerTask { get; set; }

		public ProfilerRenderComponent ProfilerRenderComponent { get; set; }
		//-----------------------------------------------------------------------------
		/* ### Constructors ### */
		//-----------------------------------------------------------------------------
		public ProfilerTask()
		{
			this.Profiles.Add(this.FrameTime = new Profile("FrameTime"));
			this.FrameTime.MaxEntries = DefaultFrameTimeMaxEntries;
			this.FrameTime.Groups.Add(this.FrameTimeGroupUpdate = new Profile.Group("Update"));
			this.FrameTime.Groups.Add(this.FrameTimeGroupDraw = new Profile.Group("Draw"));

			this.Profiles.Add(this.FramesPerSec = new Profile("FramesPerSec"));
			this.FramesPerSec.MaxEntries = DefaultFramesPerSecMaxEntries;
			this.FramesPerSec.Groups.Add(this.FramesPerSecGroup = new Profile.Group(null));

			this.GCProfilerTask = new GCProfilerTask();
			this.Profiles.Add(this.GCProfilerTask.Profile);

			// Calls ResetFrameCounter when the one-second span elapses; it is advanced only from
			// BeginUpdate.
			this.frameTimer = new TimerComponent(TimeSpan.FromSeconds(1),
				true, this.ResetFrameCounter, TimerComponent.AutoComplete.Reset);
		}
		//-----------------------------------------------------------------------------
		/* ### Operations ### */
		//-----------------------------------------------------------------------------
		private void ResetFrameCounter(TimerComponent t)
		{
			var frames = this.frameCounter;
			this.frameCounter = 0;
			// The frame count is stored as milliseconds to fit the time-based profile: 60 frames
			// become a 60 ms entry, which the default label prints as 60.
			this.FramesPerSecGroup.Default.AddEntry(this.FramesPerSec,
				TimeSpan.FromMilliseconds(frames));
		}
		//-----------------------------------------------------------------------------
		public override void BeginUpdate(GameTime gameTime)
		{
			// An update with no draw since the previous one gets zero Draw entries, for the
			// default and every measurement, so Draw queues gain one entry per update just like
			// Update.
			if(!this.drawCalled)
			{
				this.FrameTimeGroupDraw.Default.AddEntry(this.FrameTime, TimeSpan.Zero);
				foreach(var measurement in this.FrameTimeGroupDraw.Measurements)
				{
					measurement.AddEntry(this.FrameTime, TimeSpan.Zero);
				}
			}
			this.drawCalled = false;

			if(this.GCProfilerTask != null)
			{
				this.GCProfilerTask.BeginUpdate(gameTime);
			}
			this.frameTimer.Update(gameTime);

			// Started last so GC profiling and the timer are not counted in Update time.
			this.FrameTimeGroupUpdate.Start();
		}

		public override void EndUpdate(GameTime gameTime)
		{
			this.FrameTimeGroupUpdate.Stop(this.FrameTime);
		}
		//-----------------------------------------------------------------------------
		public override void BeginDraw(GameTime gameTime)
		{
			this.drawCalled = true;

			this.FrameTimeGroupDraw.Start();
		}

		public override void EndDraw(GameTime gameTime)
		{
			this.FrameTimeGroupDraw.Stop(this.FrameTime);

			// Counted per drawn frame, so FramesPerSec reports draws, not updates.
			this.frameCounter++;

			if(this.ProfilerRenderComponent != null)
			{
				// Drawn after Draw timing stops, so rendering the graphs is not part of the
				// measured Draw time.
				this.ProfilerRenderComponent.Draw(gameTime);
			}
		}
		//-----------------------------------------------------------------------------
		public void Start(string profileName, string groupName = null, string measurementName = null)
		{
			// When no measurement is found the group is started, when no group is found the whole
			// profile; with no matching profile nothing happens.
			var profile = this.FindProfile(profileName);
			if(profile != null)
			{
				var group = profile.FindGroup(groupName);
				if(group != null)
				{
					var measurement = group.FindMeasurement(measurementName);
					if(measurement != null)
					{
						measurement.Start();
					}
					else
					{
						group.Start();
					}
				}
				else
				{
					profile.Start();
				}
			}
		}

		/// <summary>
		/// Mirrors Start's fallback and returns the measured time, or TimeSpan.Zero when no profile
		/// matches.
		/// </summary>
		public TimeSpan Stop(string profileName, string groupName = null, string measurementName = null)
		{
			var profile = this.FindProfile(profileName);
			if(profile != null)
			{
				var group = profile.FindGroup(groupName);
				if(group != null)
				{
					var measurement = group.FindMeasurement(measurementName);
					if(measurement != null)
					{
						return measurement.Stop(profile);
					}
					return group.Stop(profile);
				}
				return profile.Stop();
			}
			
			return TimeSpan.Zero;
		}
		//-----------------------------------------------------------------------------
		public Profile FindProfile(string name)
		{
			foreach(var profile in this.Profiles)
			{
				// Ordinal string equality; with duplicate names the first one added wins.
				if(profile.Name == name)
				{
					return profile;
				}
			}

			return null;
		}
		//-----------------------------------------------------------------------------
	}
}
