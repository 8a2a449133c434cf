using Microsoft.Xna.Framework.Audio;
using SolvaRel.Utility;

namespace SolvaRel.Sound
{
    /// <summary>
    /// One playback of a <see cref="SoundWave"/>.
    /// </summary>
    public class SoundWaveInstance : DisposableResource
    {
        /// <summary>
        /// Only set for an instance of a streamed wave.
        /// </summary>
        private readonly VorbisStream stream;

        internal SoundWaveInstance(SoundEffectInstance soundEffectInstance)
        {
            SoundEffectInstance = soundEffectInstance;
        }

        internal SoundWaveInstance(VorbisStream stream)
        {
            this.stream = stream;
            SoundEffectInstance = stream.Instance;
        }

        /// <summary>
        /// Played, paused and stopped directly; for a streamed wave it is a
        /// <c>DynamicSoundEffectInstance</c>.
        /// </summary>
        public SoundEffectInstance SoundEffectInstance { get; private set; }

        /// <summary>
        /// A dynamic instance can't loop by itself, so a streamed wave loops in its stream.
        /// </summary>
        public bool IsLooped
        {
            get { return (stream != null) ? stream.IsLooped : SoundEffectInstance.IsLooped; }
            set
            {
                if (stream != null)
                {
                    stream.IsLooped = value;
                }
                else
                {
                    SoundEffectInstance.IsLooped = value;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
                else
                {
                    SoundEffectInstance.Dispose();
                }
            }
        }
    }
}
