using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using SolvaRel.Utility;

namespace SolvaRel.Sound
{
    /// <summary>
    /// A sound to play, either a whole decoded <c>SoundEffect</c> or a Vorbis stream decoded
    /// while it plays.
    /// </summary>
    public class SoundWave : DisposableResource
    {
        private readonly SoundEffect soundEffect;
        private readonly VorbisStreamBuilder streamBuilder;

        /// <summary>
        /// The streams of the instances made so far; those disposed are dropped on Update.
        /// </summary>
        private readonly List<VorbisStream> streams = new List<VorbisStream>();

        /// <summary>
        /// A wave that is not streamed; all its instances play the same decoded sound.
        /// </summary>
        public SoundWave(SoundEffect soundEffect)
        {
            Throw.ArgumentNull.IsNull(soundEffect, "soundEffect");

            this.soundEffect = soundEffect;
        }

        /// <summary>
        /// A streamed wave; each instance decodes a stream of its own.
        /// </summary>
        public SoundWave(VorbisStreamBuilder streamBuilder)
        {
            Throw.ArgumentNull.IsNull(streamBuilder, "streamBuilder");

            this.streamBuilder = streamBuilder;
        }

        public bool IsStreamed
        {
            get { return streamBuilder != null; }
        }

        public SoundWaveInstance CreateInstance()
        {
            ThrowOnDisposed("The sound wave is disposed!");

            if (!IsStreamed)
            {
                return new SoundWaveInstance(soundEffect.CreateInstance());
            }

            var stream = streamBuilder.Build();
            streams.Add(stream);
            return new SoundWaveInstance(stream);
        }

        /// <summary>
        /// Feeds the streams of the instances; a wave that is not streamed has nothing to do.
        /// </summary>
        public void Update()
        {
            streams.RemoveAll(DisposableResource.IsDisposedPredicate);

            foreach (var stream in streams)
            {
                stream.Update();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var stream in streams)
                {
                    stream.Dispose();
                }
                streams.Clear();

                if (IsStreamed)
                {
                    streamBuilder.Dispose();
                }
                else
                {
                    soundEffect.Dispose();
                }
            }
        }
    }
}
