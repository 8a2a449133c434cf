using Microsoft.Xna.Framework;
using SolvaRel.Framework;
using SolvaRel.Utility;
using System;
using System.Xml.Serialization;


namespace SolvaRel.Utility
{
    /// <summary>
    /// Represents a timer that can be started and restarted or reset periodically. A specific action can be assigned as a result of a measurement cycle. The timer can be retriggered to restart the measurement cycle.
    /// </summary>
    public class TimerComponent : UpdateableComponent, ITriggerable
    {
        /// <summary>
        /// Default name of TimerComponent.
        /// </summary>
        public const string DefaultName = "Timer";


        #region Fields

        /// <summary>
        /// Field for Interval.
        /// </summary>
        private TimeSpan interval;

        /// <summary>
        /// Field for Elapsed.
        /// </summary>
        private TimeSpan elapsed;

        /// <summary>
        /// Field for IsStarted.
        /// </summary>
        private bool isStarted;

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of TimerComponent.
        /// </summary>
        public TimerComponent()
            : this(interval: TimeSpan.MaxValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of TimerComponent.
        /// </summary>
        /// <param name="interval">The initial interval.</param>
        /// <param name="isStarted">The initial IsStarted value.</param>
        /// <param name="onFinish">The initial OnFinish method.</param>
        /// <param name="onComplete">The initial OnComplete behavior.</param>
        public TimerComponent(TimeSpan interval, bool isStarted = false, Action<TimerComponent> onFinish = null, AutoComplete onComplete = AutoComplete.Continue)
        {
            // Interval is set through the property so the MinInterval check applies. The
            // parameterless constructor passes TimeSpan.MaxValue, so that timer never finishes in
            // practice.
            this.Interval = interval;
            this.isStarted = isStarted;
            this.OnFinish = onFinish;
            this.OnComplete = onComplete;
            // By default, Trigger restarts from zero instead of resuming.
            this.RestartOnTrigger = true;

            this.Name = DefaultName;
        }

        #endregion


        #region Update

        /// <summary>
        /// Analogous to GameComponent.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Time only advances while started; a paused or stopped timer keeps its Elapsed value
            // unchanged between frames.
            if (this.IsStarted)
            {
                // Elapsed is captured before adding the frame time so the finish can be detected
                // as a crossing of Interval rather than a state.
                TimeSpan pastElapsed = this.Elapsed;

                this.elapsed += gameTime.ElapsedGameTime;

                // OnFinish fires only on the frame where Elapsed crosses Interval. With OnComplete
                // Continue, Elapsed keeps growing past Interval and the callback is not repeated
                // on later frames.
                if (this.IsFinished && pastElapsed < this.Interval)
                {
                    this.FinishMeasurement();
                }
            }
        }

        /// <summary>
        /// Finishes the current measurement.
        /// </summary>
        public void Finish()
        {
            if (!this.IsFinished)
            {
                // Elapsed is set to exactly Interval, so Overtime is zero and Completion is 1 when
                // OnFinish runs.
                this.elapsed = this.Interval;

                this.FinishMeasurement();
            }
        }

        /// <summary>
        /// Behavior for finished measurements.
        /// </summary>
        private void FinishMeasurement()
        {
            // OnFinish runs before the OnComplete action, so the callback still sees Elapsed and
            // Overtime before any Reset, Pause or Stop changes them.
            if (this.OnFinish != null)
            {
                this.OnFinish(this);
            }

            // Continue has no case here, so the timer keeps running and Elapsed keeps growing past
            // Interval.
            switch (this.OnComplete)
            {
                case AutoComplete.Pause:
                    this.Pause();
                    break;

                case AutoComplete.Reset:
                    this.Reset();
                    break;

                case AutoComplete.Stop:
                    this.Stop();
                    break;
            }
        }

        #endregion


        #region Utility

        /// <summary>
        /// Minimum of Interval.
        /// </summary>
        public static readonly TimeSpan MinInterval = new TimeSpan(1L);


        /// <summary>
        /// Analogous to ITriggerable.
        /// </summary>
        public void Trigger()
        {
            // With RestartOnTrigger true, Elapsed returns to zero. Otherwise Start resumes from
            // the current Elapsed value, which may already be past Interval.
            if (this.RestartOnTrigger)
            {
                this.Restart();
            }
            else
            {
                this.Start();
            }
        }

        #endregion


        #region Controls

        /// <summary>
        /// Starts the measurement cycle.
        /// </summary>
        public void Start()
        {
            this.isStarted = true;
        }

        /// <summary>
        /// Pauses the measurement cycle.
        /// </summary>
        public void Pause()
        {
            this.isStarted = false;
        }

        /// <summary>
        /// Stops the measurement and resets Elapsed to default.
        /// </summary>
        public void Stop()
        {
            this.isStarted = false;
            this.elapsed = TimeSpan.Zero;
        }

        /// <summary>
        /// Stops the measurement and starts it again.
        /// </summary>
        public void Restart()
        {
            // Elapsed is cleared before starting, so the next Update measures a full Interval from
            // zero.
            this.elapsed = TimeSpan.Zero;
            this.Start();
        }

        /// <summary>
        /// Resets the measurement cycle until IsFinished is true. Returns the count of the occured cycles.
        /// </summary>
        public int Reset()
        {
            // This removes whole intervals and keeps the remainder. For example, an Interval of 2s
            // and Elapsed of 5s takes two passes, leaving Elapsed at 1s, and returns 2. It returns
            // 0 when the timer is not finished.
            int cycleCount = 0;

            while (this.IsFinished)
            {
                // This loop ends because Interval is at least MinInterval, which is one tick, so
                // every pass lowers Elapsed by at least one tick.
                this.elapsed -= this.Interval;
                ++cycleCount;
            }

            return cycleCount;
        }

        #endregion


        #region Properties

        /// <summary>
        /// Gets or sets the interval.
        /// </summary>
        public TimeSpan Interval
        {
            get
            {
                return this.interval;
            }
            set
            {
                // The one-tick minimum keeps Reset from looping forever and keeps the Completion
                // division from dividing by zero.
                Throw.ArgumentOutOfRange.If(value < MinInterval, "value", value, "Interval can not be smaller than MinInterval!");

                this.interval = value;
                // Changing Interval discards progress, so Elapsed is never carried over against
                // the old Interval.
                this.elapsed = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Gets the elapsed time.
        /// </summary>
        public TimeSpan Elapsed
        {
            get
            {
                return this.elapsed;
            }
        }

        /// <summary>
        /// Gets the behavior when the measurement has been finished.
        /// </summary>
        public enum AutoComplete
        {
            /// <summary>
            /// Continue the measurement.
            /// </summary>
            Continue,

            /// <summary>
            /// Reset the measurement.
            /// </summary>
            Reset,

            /// <summary>
            /// Pause the measurement.
            /// </summary>
            Pause,

            /// <summary>
            /// Stop the measurement.
            /// </summary>
            Stop,
        }

        /// <summary>
        /// Gets if the measurement has been started.
        /// </summary>
        public bool IsStarted
        {
            get
            {
                return this.isStarted;
            }
        }

        /// <summary>
        /// Gets if the measurement has been finished at least once.
        /// </summary>
        public bool IsFinished
        {
            get
            {
                // This is true from the moment Elapsed reaches Interval and stays true until
                // Elapsed is lowered by Reset, Stop, Restart or the setters.
                return this.Elapsed >= this.Interval;
            }
        }

        /// <summary>
        /// Gets or sets the method that is called when a measurement has finished.
        /// </summary>
        [XmlIgnore]
        public Action<TimerComponent> OnFinish
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the behavior for the finished measurement.
        /// </summary>
        public AutoComplete OnComplete
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the completion of the current measurement in percent.
        /// </summary>
        public float Completion
        {
            get
            {
                // The result is clamped because Elapsed may exceed Interval when OnComplete is
                // Continue. For example, 3s elapsed over a 2s Interval reads as 1.
                return MathHelper.Clamp((float)this.Elapsed.Ticks / this.interval.Ticks, 0.0f, 1.0f);
            }
            set
            {
                Throw.ArgumentOutOfRange.Inclusive(value, 0.0f, 1.0f);

                // Only values from 0 to 1 are accepted. For example, a 4s Interval with value 0.25
                // sets Elapsed to 1s. Passing through seconds may round away sub-tick precision.
                this.elapsed = TimeSpan.FromSeconds(this.Interval.TotalSeconds * value);
            }
        }

        /// <summary>
        /// Gets the inverse completion of the current measurement in percent.
        /// </summary>
        public float CompletionInverse
        {
            get
            {
                return 1.0f - this.Completion;
            }
        }

        /// <summary>
        /// Gets the overtime of the measurement.
        /// </summary>
        public TimeSpan Overtime
        {
            get
            {
                // This is negative while the measurement is still running and positive once
                // Elapsed has passed Interval.
                return this.Elapsed - this.Interval;
            }
        }

        /// <summary>
        /// Gets or sets if the timer is restarted or started on Trigger.
        /// </summary>
        public bool RestartOnTrigger
        {
            get;
            set;
        }
        #endregion
    }
}
