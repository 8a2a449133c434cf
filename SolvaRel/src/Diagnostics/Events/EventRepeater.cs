/*
 * Replays one relative event a set number of times, back to back. Each repetition spans the inner
 * event's start offset plus its full duration plus one frame. Replay finds the repetition that the
 * current frame falls in and passes the inner event a start frame shifted to that repetition. When
 * the inner duration is indefinite, the inner event is replayed once without repeating. The
 * repeater's own DurationInFrames, indefinite by default, can cut the whole run short in both
 * Replay and CalculateFullDuration.
 */
using System;
using System.Xml.Serialization;
using SolvaRel.Utility;

namespace SolvaRel.Diagnostics.Events
{
    [Serializable]
    public class EventRepeater : DiagnosticEvent
    {
        #region Constants
        public const int MinimumRepetitionTimes = 1;
        #endregion

        #region Overriden from DiagnosticEvent
        /// <inheritdoc/>
        public override bool Replay( IReplaySystem replaySystem, int startFrame, int currentFrame )
        {
            bool repeat = false;
            int repeaterRelativeFrame = currentFrame - startFrame;

            int repetitionDuration = EventToRepeat.DiagnosticEvent.CalculateFullDuration();
            if(repetitionDuration == IndefiniteDuration)
            {
                repeat = ReplayCurrentRepetition( repeaterRelativeFrame, replaySystem, startFrame, currentFrame );
            }
            else
            {
                // Example: StartFrame 2 and an inner full duration of 3 give an interval of 6
                // frames, so repeater-relative frame 13 is in repetition 2, which starts at frame
                // 12, and is frame 1 of that repetition.
                int repetitionInterval = EventToRepeat.StartFrame + (repetitionDuration + 1);
                int repetitionNumber = repeaterRelativeFrame / repetitionInterval;

                if(repetitionNumber < RepetitionTimes)
                {
                    int repetitionStartFrame = repetitionNumber * repetitionInterval;
                    int currentRepetitionFrame = repeaterRelativeFrame - repetitionStartFrame;

                    repeat = ReplayCurrentRepetition( currentRepetitionFrame, replaySystem, startFrame + repetitionStartFrame, currentFrame );
                    // Even if the inner event finished in this repetition, the repeater keeps
                    // running while another repetition remains after this one.
                    repeat |= repetitionNumber < RepetitionTimes - 1; // if there's a new repetition, we want to continue (new one has start frame 0)
                }
            }

            bool durationContinue = ContinueDurationBasedReplay( startFrame, currentFrame );
            // The repeater stops once its repetitions are done; otherwise it runs only as long as
            // its own duration allows.
            if(repeat)
            {
                return durationContinue;
            }

            return false;
        }

        private bool ReplayCurrentRepetition( int repetitionRelativeFrame, IReplaySystem replaySystem, int startFrame, int currentFrame )
        {
            try
            {
                // Before the inner event's start offset within the repetition, nothing is replayed
                // and the repetition reports that it is still running.
                if(EventToRepeat.StartFrame <= repetitionRelativeFrame)
                {
                    int relativeStartFrame = startFrame + EventToRepeat.StartFrame;

                    return EventToRepeat.DiagnosticEvent.Replay( replaySystem, relativeStartFrame, currentFrame );
                }

                return true;
            }
            catch(DiagnosticException ex)
            {
                ex.PushEventInfo( startFrame, typeof( EventRepeater ), null );
                throw;
            }
        }

        public override int CalculateFullDuration()
        {
            int fullDuration = IndefiniteDuration;

            int repetitionDuration = EventToRepeat.DiagnosticEvent.CalculateFullDuration();
            if(repetitionDuration != IndefiniteDuration)
            {
                // With the same numbers (offset 2, duration 3) and 3 repetitions this gives 6 * 3
                // - 1 = 17; Math.Max keeps the result at 0 or above.
                fullDuration = Math.Max( ((EventToRepeat.StartFrame + (repetitionDuration + 1)) * RepetitionTimes) - 1, 0 );
            }

            return LimitFullDuration( fullDuration );
        }
        #endregion

        public EventRepeater()
        {
            // Indefinite by default, so unless a duration is set, only the repetition count ends
            // the replay.
            DurationInFrames = IndefiniteDuration;
        }

        #region Properties
        /// <summary>
        /// The number of repetitions of the event to repeat.
        /// </summary>
        [XmlAttribute( "repetitionTimes" )]
        public int RepetitionTimes
        {
            get
            {
                return _repetitionTimes;
            }

            set
            {
                Throw.ArgumentOutOfRange.If<int>(
                    value < MinimumRepetitionTimes, "RepetitionTimes", value, "RepetitionTimes must be positive!" );

                _repetitionTimes = value;
            }
        }
        private int _repetitionTimes = MinimumRepetitionTimes;

        /// <summary>
        /// The relative event to repeat.
        /// </summary>
        [XmlElement( "RelativeEvent" )]
        public RelativeEvent EventToRepeat { get; set; }
        #endregion
    }
}
