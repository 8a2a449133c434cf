using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using SolvaRel.Utility;

namespace SolvaRel.World
{
    /// <summary>
    /// An animation consisting of 16-bit appearance indexes (<see cref="short"/>).
    /// An example: 34 5424 990 1341  <see cref="SequenceString"/>
    /// </summary>
    public class TileAnimation
    {
        /// <summary>
        /// No <see cref="TileId"/>.
        /// </summary>
        public const int NoTileId = -1;

        /// <summary>
        /// Defaults to an <see cref="short"/> item of -1 = No appearance.
        /// </summary>
        public static readonly List<short> EmptySequence = new List<short>(new short[] {-1});

        /// <summary>
        /// Current frame. Starting with the first item, index 0.
        /// </summary>
        private int frame;

        /// <summary>
        /// Gets or sets the id of the <see cref="Tile"/> to animate.  <see cref="NoTileId"/>
        /// Defaults to <see cref="NoTileId"/>.
        /// </summary>
        public int TileId { get; set; }

        /// <summary>
        /// Loop defaults to true here. The FrameTime and Sequence setters validate their values, so
        /// a non-positive frame time or an empty or null sequence throws.
        /// </summary>
        public TileAnimation(int tileId, TimeSpan frameTime, List<short> sequence)
        {
            TileId    = tileId;
            FrameTime = frameTime;
            Sequence  = sequence;

            // Assigned after Sequence, so it is unaffected by the property setters.
            Loop = true;
        }

        // Default constructor for serialization.
        public TileAnimation() : this(NoTileId, TimeSpan.MaxValue, new List<short>(EmptySequence)) {}

        /// <summary>
        /// Starts with an interval of TimeSpan.MaxValue; the FrameTime setter in the constructor
        /// replaces it.
        /// </summary>
        private readonly TimerComponent timer = new TimerComponent(TimeSpan.MaxValue, true, null, TimerComponent.AutoComplete.Continue);

        public void Update(GameTime gameTime)
        {
            // The timer must update before Reset is read, or the intervals from this tick would be
            // lost.
            timer.Update(gameTime);

            // Update frame (Animate by setting tile appearance).
            frame += timer.Reset(); // Count intervals exceeded.

            // This animation does not Loop? Then set frame to last frame.
            if (!Loop && frame >= Sequence.Count)
            {
                // Reset frame to last frame.
                frame = Sequence.Count - 1;
            }
        }

        /// <summary>
        /// Starts and/or resumes the timer.
        /// </summary>
        public void Start()
        {
            timer.Start();
        }

        /// <summary>
        /// Pauses the timer.
        /// </summary>
        public void Pause()
        {
            timer.Pause();
        }

        /// <summary>
        /// Resets both frame and timer.
        /// </summary>
        public void Reset()
        {
            // Only the elapsed completion and the frame are cleared; the timer's running or paused
            // state is left as it was.
            timer.Completion = 0;
            frame = 0;
        }

        /// <summary>
        /// Stop and reset both frame and timer.
        /// </summary>
        public void Stop()
        {
            timer.Stop();
            frame = 0;
        }

        /// <summary>
        /// Stops, resets and then starts the timer again.
        /// </summary>
        public void Restart()
        {
            timer.Restart();
            frame = 0;
        }

        /// <summary>
        /// <see cref="FrameTime"/> is never serialized.
        /// </summary>
        public bool ShouldSerializeFrameTime()
        {
            // FrameTime is never written to XML, so a deserialized animation keeps the
            // TimeSpan.MaxValue default.
            return false;
        }

        /// <summary>
        /// <see cref="Loop"/> is only serialized when it is not set.
        /// </summary>
        public bool ShouldSerializeLoop()
        {
            // Only false is written, because the constructor already defaults Loop to true.
            return !Loop;
        }

        /// <summary>
        /// Gets the <see cref="short"/> used to define appearance for the current frame.
        /// </summary>
        public short Appearance { get { return Sequence[frame % Sequence.Count]; } }

        /// <summary>
        /// Current frame index of the <see cref="Sequence"/>.
        /// </summary>
        public int Frame { get { return frame; } }

        /// <summary>
        /// The duration before a frame is displayed.
        /// Default value is: <code>TimeSpan.MaxValue</code>
        /// </summary>
        public TimeSpan FrameTime
        {
            get { return timer.Interval; }
            set
            {
                // Zero or negative intervals are rejected, so FramesPerSec never divides by zero.
                Throw.ArgumentOutOfRange.If(value <= TimeSpan.Zero, "value", value, "FrameTime must be positive!");
                timer.Interval = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of frames to flip per second (FPS).
        /// </summary>
        public float FramesPerSec
        {
            // For example, a FrameTime of 0.25 s gives 4 FPS.
            get { return 1 / (float)FrameTime.TotalSeconds; }
            // A value of 0 or less produces an infinite or negative TimeSpan; these reach the
            // FrameTime setter or make TimeSpan.FromSeconds throw.
            set { FrameTime = TimeSpan.FromSeconds(1 / value); }
        }

        /// <summary>
        /// If true, will keep looping indefinitely if <see cref="FrameTime"/> >= <see cref="TimeSpan.Zero"/>.
        /// <para>Else, the animation stops at the final frame.</para>
        /// </summary>
        public bool Loop { get; set; }

        /// <summary>
        /// Gets a value indicating whether the timer is started.
        /// </summary>
        public bool IsStarted { get { return timer.IsStarted; } }

        /// <summary>
        /// Gets or sets the ordered appearances of the animation.
        /// Only use this when modifying each item, not when assigning a whole new value
        /// - in that case, use the public property that has a getter and setter: <see cref="SequenceString"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException">The value is null.</exception>
        /// <exception cref="ArgumentException">The value must contain at least one item.</exception>
        [XmlIgnore]
        public List<short> Sequence
        {
            get { return sequence; }
            set
            {
                Throw.ArgumentNull.IsNull(value, "Sequence");
                // Appearance takes the frame modulo Count, so an empty list would divide by zero.
                Throw.Argument.If(value.Count < 1, "A sequence must contain at least one appearance!");
                sequence = value;
            }
        }
        private List<short> sequence;

        /// <summary>
        /// Gets or sets a serializable string ordering <see cref="Appearance"/>s
        /// with a space between appearance items.
        /// <para>Note: Modify this value by setting a new string value, do not modify the returned string
        /// as it does not alter the content of a <see cref="TileAnimation"/>.</para>
        /// </summary>
        /// <exception cref="ArgumentException">Wrong format, must contain valid 16-bit integers.</exception>
        /// <exception cref="OverflowException">Value too large for 16-bit.</exception>
        /// <exception cref="FormatException">Wrong format, must contain valid 16-bit integers.</exception>
        public string SequenceString
        {
            // The numbers are joined by single spaces, for example "34 5424 990".
            get { return String.Join(" ", sequence); }
            // Any run of whitespace separates two items, so a double or trailing space is skipped.
            set { Sequence = new List<short>(Array.ConvertAll((value).Split(null as char[], StringSplitOptions.RemoveEmptyEntries),  short.Parse)); }
        }
    }
}
