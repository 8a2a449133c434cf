using System;
using System.Collections.Generic;
using System.Text;

namespace SolvaRel.Diagnostics
{
    /// <summary>
    /// Raised when a replayed diagnostic event fails. The events it passes through on its way up
    /// push their info, so the message names the frame and the trail of events, innermost first.
    /// </summary>
    [Serializable]
    public class DiagnosticException : Exception
    {
        /// <summary>
        /// Frame counter value of an exception raised outside the replay, or before the replay
        /// has set it.
        /// </summary>
        public const int UnknownFrame = -1;

        private readonly List<string> eventTrail = new List<string>();

        public DiagnosticException(string message)
            : this(message, null)
        {
        }

        public DiagnosticException(string message, Exception innerException)
            : this(message, innerException, UnknownFrame)
        {
        }

        public DiagnosticException(string message, Exception innerException, int frameCounter)
            : base(message, innerException)
        {
            FrameCounter = frameCounter;
        }

        /// <summary>
        /// Adds the event the exception has just passed through to the trail.
        /// </summary>
        /// <param name="startFrame">The frame the event started at.</param>
        /// <param name="eventType">The type of the event.</param>
        /// <param name="info">Further info on the event, or null.</param>
        public void PushEventInfo(int startFrame, Type eventType, object info)
        {
            eventTrail.Add(info == null
                ? string.Format("{0} started at frame {1}", eventType.Name, startFrame)
                : string.Format("{0} started at frame {1} ({2})", eventType.Name, startFrame, info));
        }

        public override string Message
        {
            get
            {
                StringBuilder message = new StringBuilder(base.Message);
                if (FrameCounter != UnknownFrame) message.AppendFormat(" At frame {0}.", FrameCounter);
                foreach (string eventInfo in eventTrail)
                {
                    message.AppendLine();
                    message.Append("  in ").Append(eventInfo);
                }
                return message.ToString();
            }
        }

        /// <summary>
        /// The replay frame the exception was raised at, or UnknownFrame.
        /// </summary>
        public int FrameCounter { get; set; }
    }
}
