/*
 * Runs pooled timers for the game. StartTimer takes a TimerComponent from the pool, configures it
 * and restarts it. Update advances every active timer, gathers those that finished or are no
 * longer started into recycle, and returns them to the pool only after the sweep. Timers requested
 * through QueueTimer start at the end of Update, so code running during the sweep, such as an
 * OnFinish callback, can ask for a timer without touching the pool mid-iteration.
 */
using System;
using System.Collections.Generic;
using SolvaRel.Framework;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;

namespace Overburdened.Components
{
    public class TimerSystem : UpdateableComponent
    {
        public const string DefaultName = "TimerSystem";

        private readonly Pool<TimerComponent> timers;
        private readonly List<TimerComponent> recycle = new List<TimerComponent>();

        private readonly List<QueuedTimer> queuedTimers = new List<QueuedTimer>();

        public TimerSystem()
        {
            Name = DefaultName;
            timers = Pool.CreateWithDefaultFactory<TimerComponent>(8);
        }

        public TimerComponent StartTimer(TimeSpan interval, Action<TimerComponent> onFinish, TimerComponent.AutoComplete onComplete = TimerComponent.AutoComplete.Continue)
        {
            // The returned timer is the handle for CancelTimer. Once it is recycled, the pool may
            // hand the same object out again.
            var timer = timers.Activate();
            timer.Interval = interval;
            timer.OnFinish = onFinish;
            timer.OnComplete = onComplete;
            timer.Restart();
            return timer;
        }

        public void QueueTimer(TimeSpan interval, Action<TimerComponent> onFinish, TimerComponent.AutoComplete onComplete = TimerComponent.AutoComplete.Continue)
        {
            queuedTimers.Add(new QueuedTimer() { Interval = interval, OnFinish = onFinish, OnComplete = onComplete });
        }

        public void CancelTimer(TimerComponent timer)
        {
            // A timer that is not active, for example one already recycled, is ignored.
            if (timers.IsActive(timer))
            {
                Recycle(timer);
            }
        }

        public void CancelAllTimers()
        {
            foreach (var timer in timers)
            {
                recycle.Add(timer);
            }
            RecycleTimers();
            queuedTimers.Clear();
        }

        public override void Update(GameTime gameTime)
        {
            foreach (var timer in timers)
            {
                timer.Update(gameTime);
                if (timer.IsFinished || !timer.IsStarted)
                {
                    recycle.Add(timer);
                }
            }
            RecycleTimers();

            foreach (var queued in queuedTimers)
            {
                // Queued timers start after recycling, so they can reuse pool entries that were
                // just freed. They are first advanced on the next Update.
                StartTimer(queued.Interval, queued.OnFinish, queued.OnComplete);
            }
            queuedTimers.Clear();
        }

        private void RecycleTimers()
        {
            foreach (var timer in recycle)
            {
                Recycle(timer);
            }
            recycle.Clear();
        }

        private void Recycle(TimerComponent timer)
        {
            Deactivate(timer);
            timers.Recycle(timer);
        }

        private void Deactivate(TimerComponent timer)
        {
            timer.Stop();
            // Clearing OnFinish drops the callback, so a reused timer can't call its old owner.
            timer.OnFinish = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Active timers are stopped before disposal; recycled ones were already
                // deactivated by Recycle.
                foreach (var timer in timers.Active)
                {
                    Deactivate(timer);
                    timer.Dispose();
                }

                foreach (var timer in timers.Recycled)
                {
                    timer.Dispose();
                }
                timers.ReleaseAll();
            }
        }

        private struct QueuedTimer
        {
            public TimeSpan Interval;
            public Action<TimerComponent> OnFinish;
            public TimerComponent.AutoComplete OnComplete;
        }
    }
}
