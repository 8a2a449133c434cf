/*
 * Loads .ogg assets in one of two ways. A SoundWave can be streamed through a VorbisStreamBuilder,
 * or the whole file can be decoded into a SoundEffect, which is then either returned directly or
 * wrapped in a SoundWave.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using SolvaRel.Assets;
using NVorbis;
using At = SolvaRel.Assets.AssetLoaderAttribute;

namespace SolvaRel.Sound.Loaders
{
    /// <summary>
    /// .ogg 확장자를 가진 에셋에 대한 로더입니다.
    /// </summary>
    [At("ogg", Allowed = new[] { typeof(SoundWave), typeof(SoundEffect) })]
    public class VorbisWaveAssetLoader : AssetLoader
    {
        // True by default: the asset stream is closed once the loader returns, so the streaming
        // builder keeps a memory copy to read from.
        public bool CopyStreamToMemory = true;
        public bool StreamSoundWave = true;
        public TimeSpan StreamSampleSize = VorbisStream.DefaultSampleSize;

        protected override object Load<T>(ref Context<T> context)
        {
            // A SoundWave request streams unless StreamSoundWave is off. Any other requested type
            // gets a fully decoded SoundEffect.
            if (typeof(T) == typeof(SoundWave))
            {
                if (StreamSoundWave)
                {
                    return new SoundWave(new VorbisStreamBuilder(context.Stream, CopyStreamToMemory)
                    {
                        StreamSampleSize = StreamSampleSize
                    });
                }

                return new SoundWave(LoadSoundEffect(context.Stream));
            }

            return LoadSoundEffect(context.Stream);
        }

        private SoundEffect LoadSoundEffect(Stream stream)
        {
            // The false argument tells NVorbis not to close the asset stream when the reader is
            // disposed.
            using (var vorbis = new VorbisReader(stream, false))
            {
                var sampleRate = vorbis.SampleRate;
                var channels = (AudioChannels)vorbis.Channels;

                // The buffer is sized as 16-bit PCM for the whole duration. For example, one
                // second of 44100 Hz stereo is 176400 bytes, which gives 88200 floats below, one
                // per 16-bit sample.
                var buffer = new byte[SoundEffect.GetSampleSizeInBytes(vorbis.TotalTime, sampleRate, channels)];
                var floatArray = new float[buffer.Length / sizeof(short)];

                var samples = vorbis.ReadSamples(floatArray, 0, floatArray.Length);
                VorbisExtension.VorbisToPCM(samples, floatArray, buffer);

                return new SoundEffect(buffer, sampleRate, channels);
            }
        }
    }
}
