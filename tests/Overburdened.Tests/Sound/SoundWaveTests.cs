using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using SoundEffect = Microsoft.Xna.Framework.Audio.SoundEffect;
using SolvaRel.Assets;
using SolvaRel.Sound;
using Xunit;

namespace Overburdened.Tests.Sound
{
	/// <summary>
	/// Plays the silent files of Data/ through OpenAL (run with ALSOFT_DRIVERS=null where there is
	/// no sound device).
	/// </summary>
	public sealed class SoundWaveTests : IDisposable
	{
		private readonly AssetRepository assets = new AssetRepository(GameSession.DataFolder());
		private readonly AudioCategory master = new AudioCategory();
		private readonly AudioCategory category = new AudioCategory { ParentVolumeUsage = VolumeUsage.Multiplier };

		public SoundWaveTests ()
		{
			GameSession.ResetSound();

			master.SubCategories.Add("Sound", category);
		}

		public void Dispose ()
		{
			category.Clear();
			assets.Dispose();
		}

		[Theory]
		[InlineData("Silence.wav")]
		[InlineData("Silence.ogg")]
		public void WavePlaysThroughCueWithItsCategoryVolumeAndMute (string name)
		{
			SoundWave wave = assets.Load<SoundWave>(name).Value;
			SoundCue cue = AudioSystem.CreateSoundCue(wave, category);
			var instance = cue.SoundWaveInstance.SoundEffectInstance;

			cue.Play();
			Assert.True(cue.IsPlaying);

			// The cue's category is a sub-category, so the changes of its parent reach it too.
			category.Volume = 0.5f;
			master.Volume = 0.5f;
			Assert.Equal(0.25f, instance.Volume);
			master.Mute();
			Assert.Equal(0f, instance.Volume);
			master.UnMute();
			Assert.Equal(0.25f, instance.Volume);

			// The cue stops by itself at the end of the sound; a stream is fed on each update.
			var clock = Stopwatch.StartNew();
			while (!cue.IsStopped && clock.Elapsed < TimeSpan.FromSeconds(10))
			{
				wave.Update();
				FrameworkDispatcher.Update();
				Thread.Sleep(10);
			}
			Assert.True(cue.IsStopped);
		}
	}
}
