using System.IO;
using Microsoft.Xna.Framework.Audio;
using SolvaRel.Assets;

namespace SolvaRel.Sound.Loaders
{
    /// <summary>
    /// .wav 확장자를 가진 에셋에 대한 로더입니다.
    /// </summary>
    [AssetLoader("wav", Allowed = new[] { typeof(SoundWave), typeof(SoundEffect) })]
    public class SoundWaveAssetLoader : AssetLoader
    {
        // When on, a stream SoundEffect.FromStream rejects is read as raw PCM with the fallback
        // rate and channels.
        public bool AllowFallback = true;
        public int FallbackSampleRate = 48000;
        public AudioChannels FallbackChannels = AudioChannels.Mono;

        protected override object Load<T>(ref Context<T> context)
        {
            SoundEffect soundEffect = null;
            long startPosition = context.Stream.CanSeek ? context.Stream.Position : 0;

            // Load SoundEffect.
            try
            {
                soundEffect = SoundEffect.FromStream(context.Stream);
            }
            catch (System.InvalidOperationException)
            {
                if (AllowFallback)
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // Copies from where the stream began, rewinding after the failed read when seekable.
                        if (context.Stream.CanSeek)
                            context.Stream.Position = startPosition;
                        context.Stream.CopyTo(memoryStream);

                        soundEffect = new SoundEffect(memoryStream.ToArray(), FallbackSampleRate, FallbackChannels);
                    }
                }
                else
                {
                    throw;
                }
            }

            // Requested SoundEffect?
            if (typeof(T) == typeof(SoundEffect))
                return soundEffect;

            // Construct a SoundWave with a not-stream and single instance SoundEffect.
            return new SoundWave(soundEffect);
        }
    }
}
