using System;
using System.Collections.Generic;
using System.Linq;
using SolvaRel.Collections;
using SolvaRel.Utility;
using Microsoft.Xna.Framework.Audio;
using SolvaRel.Tasking;
using Microsoft.Xna.Framework;

namespace SolvaRel.Sound
{
    /// <summary>
    ///   Includes playback, caching and emitter <c>SoundWave</c>s logic.
    /// </summary>
    public static class AudioSystem
    {
        /// <summary>
        ///   <c>GameLoopTask</c> enabling the <c>AudioSystem</c> - i.e. its update.
        /// </summary>
        [GameLoopTask(GameLoopTaskTypeFlag.EndUpdate, AudioSystemLoopTask.Priority)]
        public class AudioSystemLoopTask : GameLoopTask
        {
            /// <summary>
            ///   Priority of the loop task the <c>AudioSystem</c> registers to.
            /// </summary>
            public const int Priority = -0x1000000; // -16777216

            /// <summary>
            ///   Prefetched instance of the <c>AudioSystemLoopTask</c>.
            /// </summary>
            public static readonly AudioSystemLoopTask Instance = new AudioSystemLoopTask();

            /// <summary>
            ///   Called on <c>GameLoopTaskType.EndUpdate</c>.
            /// </summary>
            public override void EndUpdate(GameTime gameTime)
            {
                // Runs during EndUpdate, so cues see every change made earlier in the same update.
                Update();
            }
        }

        /// <summary>
        ///   Root-<c>AudioCategory</c> of the <c>AudioSystem</c>.
        /// </summary>
        public static readonly AudioCategory RootCategory;

        /// <summary>
        ///   Untracked <c>SoundCue</c>s held by the <c>AudioSystem</c>.
        /// </summary>
        static readonly Pool<SoundCue> soundCues;

        /// <summary>
        ///   Supervised <c>SoundCue</c>s managed by the <c>AudioSystem</c>.
        /// </summary>
        static readonly QuickList<SoundCue> supervisedSoundCues;

        /// <summary>
        ///   <c>Predicate</c> reusing <c>SoundCue</c>s due to stopped or disposed state.
        /// </summary>
        static readonly Predicate<SoundCue> reuseSoundCueIfStopped;

        /// <summary>
        ///   The <c>SoundWave</c>s already updated on a frame.
        /// </summary>
        static readonly HashSet<SoundWave> wavesUpdated;

        /// <summary>
        ///   Static type initializer.
        /// </summary>
        static AudioSystem()
        {
            RootCategory = new AudioCategory();
            // Pooled cues are reused after they stop, so no reference to a cue is valid once it
            // has been recycled.
            soundCues = new Pool<SoundCue>(8, () => new SoundCue(), true);
            supervisedSoundCues = new QuickList<SoundCue>();
            // This predicate has a side effect: a cue whose instance is disposed, or that has
            // stopped, is recycled here. Returning true then drops it from the supervised list.
            reuseSoundCueIfStopped = cue =>
            {
                if (cue.SoundWaveInstance.IsDisposed || cue.IsStopped)
                {
                    ReuseStoppedSoundCue(cue);
                    return true;
                }
                return false;
            };
            wavesUpdated = new HashSet<SoundWave>();
        }

        /// <summary>
        ///   Executes the manual update logic of the <c>AudioSystem</c>.
        /// </summary>
        internal static void Update()
        {
            // A cue whose wave is disposed is skipped entirely. A disposed instance still lets its
            // wave update, but the cue itself is not updated.
            foreach (var soundCue in soundCues.Active)
            {
                if (!soundCue.SoundWave.IsDisposed)
                {
                    UpdateSoundWave(soundCue.SoundWave);
                    if (!soundCue.SoundWaveInstance.IsDisposed)
                        soundCue.Update();
                }
            }
            // Cleared after the loop, so each wave updates once per frame even when several cues
            // share it, and updates again next frame.
            wavesUpdated.Clear();
            // Recycling happens after the update loop, so the active set is not changed while it
            // is being enumerated.
            supervisedSoundCues.RemoveAll(reuseSoundCueIfStopped);
        }

        /// <summary>
        ///   Updates the given <c>SoundWave</c> if not already done so on this frame.
        /// </summary>
        static void UpdateSoundWave(SoundWave soundWave)
        {
            // Guards against a second update of a wave that is shared by several active cues.
            if (!wavesUpdated.Contains(soundWave))
            {
                wavesUpdated.Add(soundWave);
                soundWave.Update();
            }
        }

        /// <summary>
        ///   Returns whether or not the sound wave is playing.
        /// </summary>
        public static bool IsPlaying(SoundWave soundWave)
        {
            // Linear scan over all active cues. Only a cue with this exact wave that reports
            // IsPlaying counts.
            foreach (var soundCue in soundCues.Active)
                if (soundCue.SoundWave == soundWave && soundCue.IsPlaying)
                    return true;
            return false;
        }

        /// <summary>
        ///   Plays the given <c>SoundWave</c> by creating a supervised <c>SoundCue</c>.
        /// </summary>
        public static bool Play(SoundWave soundWave, float volume = 1f, float pan = 0f, float pitch = 0f)
        {
            return Play(soundWave, RootCategory, volume, pan, pitch);
        }

        public static bool Play(SoundWave soundWave, AudioCategory audioCategory, float volume = 1f, float pan = 0f,
            float pitch = 0f)
        {
            // Only InstancePlayLimitException is turned into a false result; any other exception
            // propagates to the caller.
            try
            {
                var cue = CreateSoundCue(soundWave, audioCategory);
                cue.Volume = volume;
                cue.Pan = pan;
                cue.SoundWaveInstance.SoundEffectInstance.Pitch = pitch;
                cue.Play();
                // Supervised cues are recycled by Update once they stop, so callers get no
                // reference back.
                supervisedSoundCues.Add(cue);
            }
            catch (InstancePlayLimitException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        ///   Creates a <c>SoundCue</c> belonging to the root-category.
        /// </summary>
        public static SoundCue CreateSoundCue(SoundWave soundWave)
        {
            return CreateSoundCue(soundWave, RootCategory);
        }

        /// <summary>
        ///   Creates a <c>SoundCue</c> belonging to the given <c>AudioCategory</c>.
        /// </summary>
        public static SoundCue CreateSoundCue(SoundWave soundWave, AudioCategory audioCategory)
        {
            // The instance is created before a cue is taken from the pool, so a throw here leaves
            // the pool untouched.
            var soundWaveInstance = soundWave.CreateInstance();
            var soundCue = soundCues.Activate();
            soundCue.SoundWave = soundWave;
            soundCue.SoundWaveInstance = soundWaveInstance;
            audioCategory.AddSoundCue(soundCue);
            // The returned cue is not supervised. The caller keeps it until it passes it to
            // Supervise or ReuseSoundCue.
            return soundCue;
        }

        /// <summary>
        ///   Supervises the given <c>SoundCue</c> causing it to be recycled when stopped.
        /// </summary>
        /// <remarks>
        ///   If <c>immediate</c> the cue is instantly recycled.
        /// </remarks>
        public static void Supervise(SoundCue cue, bool immediate = false)
        {
            // This also throws for a cue that is no longer active in the pool, that is, one
            // already recycled.
            Throw.InvalidOperation.If(IsSupervised(cue), "Trying to supervise a cue, already under supervision!");
            if (immediate)
                ReuseStoppedSoundCue(cue);
            else switch (cue.SoundWaveInstance.SoundEffectInstance.State)
            {
                case SoundState.Playing:
                case SoundState.Paused:
                    // A looped cue never stops on its own, so Update would never recycle it.
                    Throw.InvalidOperation.If(
                        cue.SoundWaveInstance.IsLooped, "Trying to supervise a looped cue!");
                    supervisedSoundCues.Add(cue);
                    break;
                // A stopped cue has nothing left to play and is recycled at once.
                default:
                    ReuseStoppedSoundCue(cue);
                    break;
            }
        }

        /// <summary>
        ///   Returns whether or not the given sound cue is supervised.
        /// </summary>
        public static bool IsSupervised(SoundCue cue)
        {
            // True when the cue is in the supervised list, and also when the pool no longer holds
            // it as active.
            return supervisedSoundCues.Contains(cue) || !soundCues.IsActive(cue);
        }

        /// <summary>
        ///   Reuses the given cue.
        /// </summary>
        internal static void ReuseSoundCue(SoundCue cue)
        {
            // Dropped from the supervised list first, so Update cannot recycle the same cue a
            // second time.
            supervisedSoundCues.Remove(cue);
            cue.Stop(true);
            RecycleSoundCue(cue);
        }

        /// <summary>
        ///   Reuses a stopped <c>SoundCue</c> recycling it to the pool.
        /// </summary>
        static void ReuseStoppedSoundCue(SoundCue cue)
        {
            cue.AudioCategory.RemoveSoundCue(cue);
            RecycleSoundCue(cue);
        }

        /// <summary>
        ///   Recycles the SoundCue to the belonging pool.
        /// </summary>
        static void RecycleSoundCue(SoundCue cue)
        {
            // The instance is disposed and all references cleared. Initialize then resets the cue,
            // so Activate hands out a clean cue.
            cue.SoundWave = null;
            cue.SoundWaveInstance.Dispose();
            cue.SoundWaveInstance = null;
            cue.Initialize();
            soundCues.Recycle(cue);
        }
    }
}
