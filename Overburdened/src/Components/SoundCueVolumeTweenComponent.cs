/*
 * Fades a sound cue's volume from VolumeStart to VolumeEnd over a timer interval, shaped by an
 * easing function. At the end it sets the end volume and raises OnFinish. With no cue set, the
 * timer still runs and OnFinish still fires, but no volume changes. Start resets the volume only
 * when the fade isn't already running, while Restart always resets it. Stop can jump straight to
 * the finished state.
 */
using SolvaRel.Framework;
using SolvaRel.Sound;
using SolvaRel.Utility;

using Microsoft.Xna.Framework;

using System;

namespace Overburdened.Components
{
	public class SoundCueVolumeTweenComponent : UpdateableComponent
	{
		public SoundCueVolumeTweenComponent(TimeSpan interval)
		{
			timer.Interval = interval;
			timer.OnComplete = TimerComponent.AutoComplete.Stop;
			timer.OnFinish = OnTimerFinish;
		}

		public void Start()
		{
			bool wasStarted = timer.IsStarted;
			timer.Start();

			if (!wasStarted)
			{
				UpdateVolume(VolumeStart);
			}
		}

		public void Restart()
		{
			timer.Restart();
			UpdateVolume(VolumeStart);
		}

		public void Stop(bool finish = false)
		{
			timer.Stop();

			if (finish)
			{
				// Null is passed because the handler ignores its timer argument.
				OnTimerFinish(null);
			}
		}

		private void OnTimerFinish(TimerComponent timer)
		{
			UpdateVolume(VolumeEnd);

			if (OnFinish != null)
			{
				OnFinish(this);
			}
		}

		public override void Update(GameTime gameTime)
		{
			timer.Update(gameTime);

			if (timer.IsStarted)
			{
				// With linear easing from 0 to 1, completion 0.5 gives volume 0.5.
				var volume = EasingFunction(timer.Completion, VolumeStart, VolumeEnd);
				UpdateVolume(volume);
			}
		}

		private void UpdateVolume(float volume)
		{
			if (Cue != null)
			{
				Cue.Volume = volume;
			}
		}

		public EasingFunction EasingFunction
		{
			get { return easingFunction; }
			set { NonNullable.Set(ref easingFunction, value); }
		}

		public TimeSpan Interval
		{
			get { return timer.Interval; }
			set
			{
				timer.Interval = value;

				// Changing the length of a running fade starts it over.
				if (timer.IsStarted)
				{
					Restart();
				}
			}
		}

		public float VolumeStart
		{
			get { return volumeStart; }
			set
			{
				Throw.ArgumentOutOfRange.Inclusive(value, 0, 1);
				volumeStart = value;
			}
		}

		public float VolumeEnd
		{
			get { return volumeEnd; }
			set
			{
				Throw.ArgumentOutOfRange.Inclusive(value, 0, 1);
				volumeEnd = value;
			}
		}

		public SoundCue Cue { get; set; }
		public Action<SoundCueVolumeTweenComponent> OnFinish { get; set; }


		/// <summary>
		/// The start defaults to zero and the end to one, so an unconfigured tween fades in.
		/// </summary>
		private float volumeStart;
		private readonly TimerComponent timer = new TimerComponent();
		private EasingFunction easingFunction = Ease.Linear;

		private float volumeEnd = 1;

	}
}
