using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Utility;

namespace SolvaRel.Sound
{
    /// <summary>
    /// 사운드 웨이브를 재생하는 컴포넌트!
    /// </summary>
    public class SoundEffectComponent : Component, ITriggerable
    {
        /// <summary>
        /// Name given to every new instance by the constructor.
        /// </summary>
        public const string DefaultName = "SoundEffect";

        private Asset<SoundWave> soundWave;
        private AudioCategory category;

        private float volume;
        private float pan;
        private float pitch;
        
        /// <param name="soundWave">사운드 웨이브에 에셋에 대한 참조!</param>
        /// <param name="volume">재생할 볼륨!</param>
        /// <param name="pan">스테레오의 밸렌스 조정!</param>
        /// <param name="pitch">재생할 피치!</param>
        public SoundEffectComponent(Asset<SoundWave> soundWave, float volume = 1, float pan = 0, float pitch = 0)
            : this(soundWave, AudioSystem.RootCategory, volume, pan, pitch)
        {
            
        }

        /// <param name="soundWave">사운드 웨이브에 에셋에 대한 참조!</param>
        /// <param name="category">재생할 카테고리!</param>
        /// <param name="volume">재생할 볼륨!</param>
        /// <param name="pan">스테레오의 밸렌스 조정!</param>
        /// <param name="pitch">재생할 피치!</param>
        public SoundEffectComponent(
            Asset<SoundWave> soundWave, AudioCategory category,
            float volume = 1, float pan = 0, float pitch = 0)
        {
            SoundWave = soundWave;
            Category = category;
            Volume = volume;
            Pan = pan;
            Pitch = pitch;

            Name = DefaultName;
        }
        
        /// <summary>
        /// 인스턴스 생성!
        /// </summary>
        /// <remarks>
        /// 사운드가 원샷 사운드가 아닐 경우 사용하지 않음을 권장합니다.
        /// </remarks>
        public void Trigger()
        {
            // Each call starts a new playback, so repeated triggers overlap.
            AudioSystem.Play(SoundWave.Value, Category, Volume, Pan, Pitch);
        }

        public Asset<SoundWave> SoundWave
        {
            get { return soundWave; }
            set
            {
                Throw.ArgumentNull.If(Asset.Null(value), "SoundWave");

                soundWave = value;
            }
        }

        public AudioCategory Category
        {
            get { return category; }
            set
            {
                Throw.ArgumentNull.IsNull(value, "Category");

                category = value;
            }
        }

        public float Volume
        {
            get { return volume; }
            set
            {
                // Volume must be in 0..1 inclusive.
                Throw.ArgumentOutOfRange.Inclusive(value, 0F, 1F, "Volume");

                volume = value;
            }
        }

        public float Pan
        {
            get { return pan; }
            set
            {
                Throw.ArgumentOutOfRange.Inclusive(value, -1F, 1F, "Pan");

                pan = value;
            }
        }

        public float Pitch
        {
            get { return pitch; }
            set
            {
                // Pitch must be in -1..1 inclusive, with 0 as the default.
                Throw.ArgumentOutOfRange.Inclusive(value, -1F, 1F, "Pitch");

                pitch = value;
            }
        }
    }
}
