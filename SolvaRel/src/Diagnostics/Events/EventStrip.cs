using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SolvaRel.Diagnostics.Events
{
    /// <summary>
    /// Replays a list of events, each from its start frame relative to the strip's start frame
    /// until its full duration has passed. The record system records into one.
    /// </summary>
    [Serializable]
    public class EventStrip : DiagnosticEvent
    {
        private readonly List<RelativeEvent> eventsToPlay = new List<RelativeEvent>();

        #region Overridden from DiagnosticEvent
        /// <inheritdoc/>
        public override bool Replay( IReplaySystem replaySystem, int startFrame, int currentFrame )
        {
            bool hasNext = false;
            int stripRelativeFrame = currentFrame - startFrame;

            for(int i = 0; i < eventsToPlay.Count; i++)
            {
                RelativeEvent relativeEvent = eventsToPlay[i];

                // An event still to come keeps the strip going.
                if(stripRelativeFrame < relativeEvent.StartFrame)
                {
                    hasNext = true;
                    continue;
                }

                // An event of full duration 3 starting at 10 plays on frames 10 to 13; later
                // frames pass it over.
                int fullDuration = relativeEvent.DiagnosticEvent.CalculateFullDuration();
                if(fullDuration != IndefiniteDuration && relativeEvent.StartFrame + fullDuration < stripRelativeFrame)
                {
                    continue;
                }

                try
                {
                    hasNext |= relativeEvent.DiagnosticEvent.Replay( replaySystem, startFrame + relativeEvent.StartFrame, currentFrame );
                }
                catch(DiagnosticException ex)
                {
                    ex.PushEventInfo( startFrame, typeof( EventStrip ), string.Format( "event {0}", i ) );
                    throw;
                }
            }

            // The strip's own duration can still cut the events short.
            bool durationContinue = ContinueDurationBasedReplay( startFrame, currentFrame );
            if(hasNext)
            {
                return durationContinue;
            }

            return false;
        }

        /// <summary>
        /// The last frame of the event that ends last, relative to the strip's start frame.
        /// </summary>
        public override int CalculateFullDuration()
        {
            int fullDuration = 0;

            foreach(RelativeEvent relativeEvent in eventsToPlay)
            {
                int eventDuration = relativeEvent.DiagnosticEvent.CalculateFullDuration();
                if(eventDuration == IndefiniteDuration)
                {
                    return LimitFullDuration( IndefiniteDuration );
                }

                fullDuration = Math.Max( fullDuration, relativeEvent.StartFrame + eventDuration );
            }

            return LimitFullDuration( fullDuration );
        }
        #endregion

        public EventStrip()
        {
            // A strip runs until its events end unless a duration is given.
            DurationInFrames = IndefiniteDuration;
        }

        /// <summary>
        /// The events to play, in the order they are replayed within a frame.
        /// </summary>
        [XmlElement( "RelativeEvent" )]
        public List<RelativeEvent> EventsToPlay
        {
            get
            {
                return eventsToPlay;
            }
        }
    }
}
