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
                        // Copies from wherever the stream position was left after the failed read.
                        context.Stream.CopyTo(memoryStream);

                        soundEffect = new SoundEffect(memoryStream.ToArray(), FallbackSampleRate, FallbackChannels);
                    }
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
