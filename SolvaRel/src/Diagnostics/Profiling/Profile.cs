/*
 * Keeps rolling histories of timings. A Profile holds groups; each group has a Default measurement
 * plus named measurements; each measurement wraps a stopwatch and a queue of recent values. Start
 * restarts only the Default stopwatches, while Stop stops each group, records the elapsed times as
 * entries and returns a total. Entry queues are trimmed to the MaxEntries of the profile passed to
 * Stop or AddEntry, so callers should pass the profile the measurement belongs to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SolvaRel.Utility;

namespace SolvaRel.Diagnostics.Profiling
{
    public class Profile
    {
        #region Constants
        public const int DefaultMaxEntries = 60;
        #endregion

        public Profile( string name = null )
        {
            Name = name;
        }

        public Group FindGroup( string name )
        {
            foreach(Group group in Groups)
            {
                if(group.Name == name)
                {
                    return group;
                }
            }

            return null;
        }

        public void Start()
        {
            foreach(Group group in Groups)
            {
                group.Start();
            }
        }

        public TimeSpan Stop()
        {
            TimeSpan result = TimeSpan.Zero;
            foreach(Group group in Groups)
            {
                // The total adds up each group's Stop result, and each of those results is the
                // largest stopped measurement in that group, not their sum.
                result += Stop( group );
            }
            return result;
        }

        public TimeSpan Stop( Group group )
        {
            return group.Stop( this );
        }

        public TimeSpan Stop( Group.Measurement measurement )
        {
            return measurement.Stop( this );
        }

        /// <summary>
        /// Sums the newest Default entry of each group by walking its queue to the last item; a
        /// group with no entries adds zero.
        /// </summary>
        public TimeSpan CalculateCurrentEntryTime()
        {
            TimeSpan result = TimeSpan.Zero;

            TimeSpan measurementEntry;
            foreach(Group group in Groups)
            {
                measurementEntry = TimeSpan.Zero;
                foreach(TimeSpan entry in group.Default.Entries)
                {
                    measurementEntry = entry;
                }
                result += measurementEntry;
            }

            return result;
        }

        public int MaxEntries
        {
            get
            {
                return maxEntries;
            }

            set
            {
                // Values below 1 throw. A lower limit takes effect only when an entry is next
                // added, so existing queues keep their length until then.
                Throw.ArgumentOutOfRange.If<string>(
                    value < 1, "MaxEntries", "MaxEntries must be at least 1!", "" );

                maxEntries = value;
            }
        }
        private int maxEntries = DefaultMaxEntries;

        public readonly string Name;
        public readonly List<Group> Groups = new List<Group>();

        public class Group
        {
            public Group( string name = null )
            {
                Name = name;
                AutoStopMeasurements = true;
            }

            public Measurement FindMeasurement( string name )
            {
                // A null name selects the Default measurement instead of searching the list.
                if(name == null)
                {
                    return Default;
                }

                foreach(Measurement measurement in Measurements)
                {
                    if(measurement.Name == name)
                    {
                        return measurement;
                    }
                }

                return null;
            }

            public void Start()
            {
                // Only Default is restarted here; named measurements need their own Start call.
                Default.Start();
            }

            public TimeSpan Stop( Profile profile )
            {
                TimeSpan result = Default.Stop( profile );

                // With AutoStopMeasurements, which the constructor turns on, running named
                // measurements are stopped as well and the group reports the longest elapsed time:
                // Default at 4 ms and a named measurement at 7 ms give 7 ms.
                if(AutoStopMeasurements)
                {
                    TimeSpan stopped;
                    foreach(Measurement measurement in Measurements)
                    {
                        stopped = measurement.Stop( profile );
                        if(result < stopped)
                        {
                            result = stopped;
                        }
                    }
                }

                return result;
            }

            public bool AutoStopMeasurements { get; set; }

            public readonly string Name;
            public readonly Measurement Default = new Measurement();
            public readonly List<Measurement> Measurements = new List<Measurement>();

            public class Measurement
            {
                public Measurement( string name = null )
                {
                    Name = name;
                }

                public void Start()
                {
                    stopwatch.Restart();
                }

                public TimeSpan Stop( Profile profile )
                {
                    // Elapsed is read before the stopwatch is stopped. A stopwatch that is not
                    // running adds no entry and returns zero, so stopping twice records only once.
                    TimeSpan elapsed = stopwatch.Elapsed;

                    if(stopwatch.IsRunning)
                    {
                        stopwatch.Stop();
                        AddEntry( profile, elapsed );
                        return elapsed;
                    }

                    return TimeSpan.Zero;
                }

                public void AddEntry( Profile profile, TimeSpan elapsed )
                {
                    // New entries go to the back and the oldest are dropped from the front until
                    // the count fits MaxEntries; with the default 60, a 61st entry drops the
                    // first.
                    Entries.Enqueue( elapsed );
                    while(Entries.Count > profile.MaxEntries)
                    {
                        Entries.Dequeue();
                    }
                }

                private readonly Stopwatch stopwatch = new Stopwatch();

                public readonly string Name;
                public readonly Queue<TimeSpan> Entries = new Queue<TimeSpan>();
            }
        }
    }
}
