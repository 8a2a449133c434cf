using System;
using Microsoft.Xna.Framework.Audio;
using NVorbis;
using SolvaRel.Utility;

namespace SolvaRel.Sound
{
    /// <summary>
    /// Plays a Vorbis stream through a <c>DynamicSoundEffectInstance</c>, decoding it a piece at
    /// a time in <c>Update</c> instead of all at once.
    /// </summary>
    public class VorbisStream : DisposableResource
    {
        /// <summary>
        /// Length of sound decoded into one buffer.
        /// </summary>
        public static readonly TimeSpan DefaultSampleSize = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Number of buffers kept queued, so a frame's delay does not run the sound dry.
        /// </summary>
        public const int QueuedBufferCount = 3;

        private readonly VorbisReader reader;
        private readonly float[] samples;
        private readonly byte[] buffer;
        private bool ended;

        /// <summary>
        /// The stream disposes the reader. The first buffers are queued at once, so the instance
        /// can be played straight away.
        /// </summary>
        public VorbisStream(VorbisReader reader, TimeSpan sampleSize)
        {
            this.reader = reader;

            var channels = (AudioChannels)reader.Channels;
            buffer = new byte[SoundEffect.GetSampleSizeInBytes(sampleSize, reader.SampleRate, channels)];
            samples = new float[buffer.Length / sizeof(short)];

            Instance = new DynamicSoundEffectInstance(reader.SampleRate, channels);

            Update();
        }

        public DynamicSoundEffectInstance Instance { get; private set; }

        /// <summary>
        /// A looped stream goes on from its start when the end is decoded.
        /// </summary>
        public bool IsLooped { get; set; }

        /// <summary>
        /// Keeps <see cref="QueuedBufferCount"/> buffers queued. A stopped instance with nothing
        /// queued is rewound, so it plays from the start again; once a stream that is not looped
        /// has played its last buffer the instance is stopped, as a SoundEffectInstance stops by
        /// itself.
        /// </summary>
        public void Update()
        {
            // Only a stream that has been read is rewound; NVorbis can't seek before its first
            // read.
            if (Instance.State == SoundState.Stopped && Instance.PendingBufferCount == 0 && reader.SamplePosition > 0)
            {
                reader.SamplePosition = 0;
                ended = false;
            }

            while (!ended && Instance.PendingBufferCount < QueuedBufferCount)
            {
                SubmitBuffer();
            }

            if (ended && Instance.PendingBufferCount == 0 && Instance.State == SoundState.Playing)
            {
                Instance.Stop();
            }
        }

        private void SubmitBuffer()
        {
            int read = reader.ReadSamples(samples, 0, samples.Length);

            if (read < samples.Length && IsLooped)
            {
                reader.SamplePosition = 0;
                read += reader.ReadSamples(samples, read, samples.Length - read);
            }

            // A short read means the end was reached; a looped stream reads on from the start.
            if (read < samples.Length && !IsLooped || read == 0)
            {
                ended = true;
            }

            if (read > 0)
            {
                VorbisExtension.VorbisToPCM(read, samples, buffer);
                Instance.SubmitBuffer(buffer, 0, read * sizeof(short));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Instance.Dispose();
                reader.Dispose();
            }
        }
    }
}
