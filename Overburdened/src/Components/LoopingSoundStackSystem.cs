/*
 * Keeps at most one looping cue as current and cross-fades whenever the requested loop changes.
 * The new cue is faded in by one shared ease-in tween. Each replaced cue gets its own ease-out
 * tween taken from a pool, so several old loops can fade out at once. When an ease-out finishes,
 * its cue is handed to AudioSystem supervision and the tween is marked free by clearing its Cue.
 * Update must be called every frame both to advance the tweens and to return the freed ones to the
 * pool.
 */
namespace Overburdened.Components
{
    using System;
    using System.Collections.Generic;

    using SolvaRel;
    using SolvaRel.Assets;
    using SolvaRel.Framework;
    using SolvaRel.Sound;
    using SolvaRel.Utility;

    using Microsoft.Xna.Framework;

    /// <summary>
    /// System to handle the stacking of multiple looping sound-cues:
    /// Starting a new looping sound-cue
    /// - Eases in the new sound
    /// - Eases out the last one played
    /// </summary>
    /// <seealso cref="SolvaRel.Framework.UpdateableComponent" />
    public class LoopingSoundStackSystem : UpdateableComponent
    {
        private readonly AssetProvider assets;
        private readonly AudioCategory category;

        /// <summary>
        /// Shared by every new loop, so starting another loop before a fade-in ends takes over this
        /// tween. Its OnFinish only detaches the cue.
        /// </summary>
        private readonly SoundCueVolumeTweenComponent easeIn;

        private readonly Pool<SoundCueVolumeTweenComponent> easeOutPool;

        /// <summary>
        /// Scratch list that Update refills and clears each frame, so no new list is allocated per
        /// frame.
        /// </summary>
        private readonly List<SoundCueVolumeTweenComponent> easeOutFinished;

        public LoopingSoundStackSystem(
            AssetProvider assets,
            AudioCategory category,
            TimeSpan easeInTime,
            TimeSpan easeOutTime)
        {
            NonNullable.Set(ref this.assets, assets, nameof(assets));
            NonNullable.Set(ref this.category, category, nameof(category));

            this.easeIn = new SoundCueVolumeTweenComponent(easeInTime)
            {
                OnFinish = this.DeactivateEase
            };
            this.easeOutPool = new Pool<SoundCueVolumeTweenComponent>(8, null, false);
            // Each pooled tween fades from 1 down to 0 over easeOutTime and reports to
            // EaseOutFinish when done.
            this.easeOutPool.FactoryMethod =
                () => new SoundCueVolumeTweenComponent(easeOutTime)
                {
                    VolumeStart = 1f,
                    VolumeEnd = 0f,
                    OnFinish = this.EaseOutFinish
                };
            this.easeOutFinished = new List<SoundCueVolumeTweenComponent>();
        }

        /// <summary>
        /// Null when no loop is playing. EaseOutCurrentLoop and ClearCues reset it to null.
        /// </summary>
        private SoundCue CurrentLoop
        { get; set; }

        /// <summary>
        /// Asking for the wave that is already current keeps the cue and replays it without a
        /// restart. This covers a cue whose volume has fallen, without starting it again from the
        /// beginning. Any other wave fades out the current cue and starts a new one.
        /// </summary>
        public void StartOrContinueLoop(string name)
        {
            Asset<SoundWave> soundWave = this.assets.Load<SoundWave>(name);
            if (this.CurrentLoop != null)
            {
                if (this.CurrentLoop.SoundWave == soundWave.Value)
                {
                    // Same sound-wave, but might have fade to low volume
                    this.CurrentLoop.Play(restart: false, looped: true);
                    return;
                }

                this.EaseOutCurrentLoop();
            }

            this.StartLoop(soundWave);
        }

        private void StartLoop(Asset<SoundWave> soundWave)
        {
            this.CurrentLoop = AudioSystem.CreateSoundCue(soundWave, this.category);
            // Started looping, then faded in by the single ease-in tween. Starting a new loop
            // during a fade-in takes that tween over.
            this.CurrentLoop.Play(restart: true, looped: true);

            this.easeIn.Cue = this.CurrentLoop;
            this.easeIn.Restart();
        }

        private void EaseOutCurrentLoop()
        {
            // CurrentLoop is cleared before the fade starts, so a later StartOrContinueLoop or
            // StopCurrentLoop no longer sees the fading cue. The old cue is replayed with looped
            // set to false and no restart.
            SoundCue oldLoop = this.CurrentLoop;
            this.CurrentLoop = null;
            oldLoop.Play(restart: false, looped: false);

            SoundCueVolumeTweenComponent ease = this.easeOutPool.Activate();
            ease.Cue = oldLoop;
            ease.Restart();
        }

        private void EaseOutFinish(SoundCueVolumeTweenComponent ease)
        {
            // The cue is checked for null because ClearCues may already have detached it and
            // handed it to supervision.
            if (ease.Cue != null)
            {
                this.SuperviseLoop(ease.Cue);
            }

            this.DeactivateEase(ease);
        }

        private void DeactivateEase(SoundCueVolumeTweenComponent ease)
        {
            ease.Cue = null;
            // Passing finish false leaves the cue itself running; only the tween stops.
            ease.Stop(finish: false);
        }

        private void SuperviseLoop(SoundCue cue)
        {
            // Checked first so that a cue already under supervision is not handed over a second
            // time.
            if (!AudioSystem.IsSupervised(cue))
            {
                AudioSystem.Supervise(cue, true);
            }
        }

        public void StopCurrentLoop()
        {
            if (this.CurrentLoop != null)
            {
                this.EaseOutCurrentLoop();
            }
        }

        public override void Update(GameTime gameTime)
        {
            this.easeIn.Update(gameTime);

            // A tween whose OnFinish ran during this Update now has a null Cue. It is collected
            // and recycled after the loop, so Active is not changed while it is being enumerated.
            foreach (var ease in this.easeOutPool.Active)
            {
                ease.Update(gameTime);
                if (ease.Cue == null)
                {
                    this.easeOutFinished.Add(ease);
                }
            }

            foreach (var ease in this.easeOutFinished)
            {
                this.easeOutPool.Recycle(ease);
            }

            this.easeOutFinished.Clear();
        }

        /// <summary>
        /// Drops every cue without stopping it. The current loop and any cue still fading out go to
        /// AudioSystem supervision, and all tweens are detached and recycled. A cue that was fading
        /// in keeps the volume it had reached.
        /// </summary>
        public void ClearCues()
        {
            if (this.CurrentLoop != null)
            {
                this.SuperviseLoop(this.CurrentLoop);
                this.CurrentLoop = null;
            }

            this.DeactivateEase(this.easeIn);
            foreach (var ease in this.easeOutPool)
            {
                if (ease.Cue != null)
                {
                    this.SuperviseLoop(ease.Cue);
                    this.DeactivateEase(ease);
                }
            }

            this.easeOutPool.RecycleAll();
        }
    }
}
