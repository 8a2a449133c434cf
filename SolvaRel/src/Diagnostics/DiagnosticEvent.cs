using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SolvaRel.Utility;
using SolvaRel.Utility.Reflection;

namespace SolvaRel.Diagnostics
{
    /// <summary>
    /// Base class for an event that can be used in the diagnostic state machine.
    /// </summary>
    [Serializable]
    public abstract class DiagnosticEvent
    {
        #region Constants
        public const int IndefiniteDuration = -1;
        #endregion

        #region Methods
        /// <summary>
        /// Actually replay the event's behaviour.
        /// </summary>
        /// <param name="replaySystem">An interface with accessible resources used for
        /// replaying events.</param>
        /// <returns>True if the diagnostic state machine should continue to replay the
        /// event. False if the event has completed and the system should be advanced.</returns>
        public abstract bool Replay( IReplaySystem replaySystem, int startFrame, int currentFrame );

        #region Utility methods (for helping with implementing the diagnostic events)
        /// <summary>
        /// Utility method for diagnostic events that are duration-based.
        /// </summary>
        protected bool ContinueDurationBasedReplay( int startFrame, int currentFrame )
        {
            // An indefinite event keeps replaying until something else ends it.
            if(DurationInFrames == IndefiniteDuration)
            {
                return true;
            }

            // With start 10 and duration 3, frames 10, 11 and 12 continue and frame 13 ends it; a
            // duration of 0 ends on the start frame.
            return (currentFrame - startFrame) < DurationInFrames;
        }

        /// <summary>
        /// Calculates the full duration in frames for the replay of this event.
        /// </summary>
        /// <returns>>The full duration in frames for the replay of this event,
        /// or IndefiniteDuration if the replay cannot be determined.</returns>
        public virtual int CalculateFullDuration()
        {
            return DurationInFrames;
        }

        /// <summary>
        /// Caps a computed duration by this event's own DurationInFrames, with IndefiniteDuration
        /// meaning no cap on either side; e.g. own 5 and computed 8 give 5.
        /// </summary>
        protected int LimitFullDuration( int fullDuration )
        {
            if(DurationInFrames == IndefiniteDuration)
            {
                return fullDuration;
            }

            if(fullDuration == IndefiniteDuration)
            {
                return DurationInFrames;
            }

            return Math.Min( DurationInFrames, fullDuration );
        }
        #endregion

        /// <summary>
        /// Determines whether a durationInFrames attribute shall be serialized.
        /// </summary>
        public virtual bool ShouldSerializeDurationInFrames()
        {
            // A zero duration is the default and is left out of the XML.
            return DurationInFrames != 0;
        }
        #endregion

        #region Reflection utility methods
        public static readonly List<string> FallbackNamespaces = new List<string>(
            new[] { "SolvaRel.Diagnostics.Events" } );

        /// <summary>
        /// Finds a sub type with the given name.
        /// </summary>
        /// <param name="name">Name of the sub type.</param>
        /// <param name="allowNamespaceFallback">Determines whether a fallback on the namespaces should be allowed.</param>
        /// <returns>The type; or null if the type couldn't be found.</returns>
        public static Type FindSubType( string name, bool allowNamespaceFallback = true )
        {
            // An exact full name is tried first; the fallback namespaces are tried only when that
            // fails, in list order, first match wins.
            Type result = FindSubTypeFullName( name );

            if(allowNamespaceFallback && result == null)
            {
                foreach(string ns in FallbackNamespaces)
                {
                    result = FindSubTypeFullName( string.Format( "{0}.{1}", ns, name ) );
                    if(result != null)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        private static Type FindSubTypeFullName( string name )
        {
            // Only DiagnosticEvent subclasses are considered, so other types with the same name
            // are never returned.
            foreach(Type type in TypeList.SubClassOf<DiagnosticEvent>.Types.Readonly)
            {
                if(type.FullName == name)
                {
                    return type;
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// The number of frames this event shall be replayed.
        /// </summary>
        [XmlAttribute( "durationInFrames" )]
        public int DurationInFrames
        {
            get
            {
                return _durationInFrames;
            }

            set
            {
                // Allowed values are IndefiniteDuration (-1), 0 and positive numbers.
                Throw.ArgumentOutOfRange.If<int>(
                    value < IndefiniteDuration, "DurationInFrames", value,
                    "Duration in frames must be either IndefiniteDuration, 0 or positive!" );

                _durationInFrames = value;
            }
        }
        private int _durationInFrames;
    }
}
