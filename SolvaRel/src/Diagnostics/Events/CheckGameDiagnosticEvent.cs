/*
 * Replays a check step: each property check in the list is evaluated in order against the running
 * game instance, and then the event keeps running for its configured duration. A null check list
 * just waits out the duration.
 */
using System;
using System.Collections.Generic;

namespace SolvaRel.Diagnostics.Events
{
    [Serializable]
    public class CheckGameDiagnosticEvent : DiagnosticEvent
    {
        #region Overridden from DiagnosticEvent
        /// <inheritdoc/>
        public override bool Replay( IReplaySystem replaySystem, int startFrame, int currentFrame )
        {
            if(PropertyChecks != null)
            {
                Game game = Game.Instance;
                try
                {
                    foreach(PropertyCheck propertyCheck in PropertyChecks)
                    {
                        propertyCheck.Evaluate( game );
                    }
                }
                catch(DiagnosticException ex)
                {
                    // A failing check's DiagnosticException is tagged with this event's start
                    // frame and type before it is rethrown, so the report shows which replayed
                    // event failed; any later checks in the list are not run.
                    ex.PushEventInfo( startFrame, typeof( CheckGameDiagnosticEvent ), null );
                    throw;
                }
            }

            return ContinueDurationBasedReplay( startFrame, currentFrame );
        }
        #endregion

        /// <summary>
        /// The list of property checks.
        /// </summary>
        public List<PropertyCheck> PropertyChecks { get; set; }
    }
}
