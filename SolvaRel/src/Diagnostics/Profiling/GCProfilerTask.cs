/*
 * On each BeginUpdate the timer advances, and once a second it records how many garbage
 * collections each generation below GC.MaxGeneration had since the last tick. The counts go into a
 * "GC" profile with one group per generation, keeping the last 15 values. They are stored as
 * millisecond TimeSpans so that the profile's time-based entry queues can hold them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using SolvaRel.Tasking;
using SolvaRel.Utility;

namespace SolvaRel.Diagnostics.Profiling
{
    [GameLoopTask( GameLoopTaskTypeFlag.BeginUpdate, GCProfilerTask.Priority )]
    public class GCProfilerTask : GameLoopTask
    {
        #region Constants
        public const int Priority = 2147483645;
        public const int DefaultProfileMaxEntries = 15;

        public static readonly Color[] GenerationColors = new[] { Color.YellowGreen, Color.OliveDrab, Color.DarkOliveGreen };
        #endregion

        #region Instantiation
        public GCProfilerTask()
        {
            for(int generation = 0; generation < GC.MaxGeneration; generation++)
            {
                Profile.Groups.Add( new Profile.Group( generation.ToString() ) );
            }

            Groups = new ReadOnlyCollection<Profile.Group>( new List<Profile.Group>( Profile.Groups ) );

            timer = new TimerComponent( TimeSpan.FromSeconds( 1 ), true, CountCollections, TimerComponent.AutoComplete.Reset );
        }
        #endregion

        #region Members and work-methods
        private void CountCollections( TimerComponent t )
        {
            for(int generation = 0; generation < GC.MaxGeneration; generation++)
            {
                currentCount[generation] = GC.CollectionCount( generation );

                // The difference from the previous tick's count is stored as milliseconds; on the
                // first tick the previous count is 0, so that entry holds the full count up to
                // then.
                Groups[generation].Default.AddEntry( Profile, TimeSpan.FromMilliseconds( (currentCount[generation] - previousCount[generation]) ) );

                previousCount[generation] = 0;
            }

            // The swap makes this tick's counts the baseline for the next tick without allocating;
            // the other array was zeroed above and is overwritten on the next tick.
            int[] swap = previousCount;
            previousCount = currentCount;
            currentCount = swap;
        }

        /// <inheritdoc/>
        public override void BeginUpdate( GameTime gameTime )
        {
            timer.Update( gameTime );
        }

        public static Color GetGenerationColor( int index )
        {
            // The index wraps around the three colors, so any non-negative index maps to a color.
            return GenerationColors[index % GenerationColors.Length];
        }
        #endregion

        private readonly TimerComponent timer;

        private int[] previousCount = new int[GC.MaxGeneration];
        private int[] currentCount = new int[GC.MaxGeneration];

        public readonly Profile Profile = new Profile( "GC" ) { MaxEntries = DefaultProfileMaxEntries };
        public readonly ReadOnlyCollection<Profile.Group> Groups;
    }
}
