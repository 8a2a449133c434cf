/*
 * Settings record for one named visual effect; the constructor sets MaxTransparency to 1 and
 * AllowFlip to true, and every other property starts at its type default.
 */
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;

namespace Overburdened.Components {
    public class EffectDescriptor : Descriptor {
        public EffectDescriptor() {
            MaxTransparency = 1f;
            AllowFlip = true;
        }

        public float EaseInSeconds { get; set; }
        public float EaseOutSeconds { get; set; }
        private string sprite;
        public string Sprite {
            get { return sprite; }
            set { NonNullable.Set(ref sprite, value, "Sprite", ""); }
        }
        public float MaxTransparency { get; set; }
        public bool AllowFlip { get; set; }
        /// <summary>
        /// Name of a follow-up effect that EffectsSystem.CreateEffect spawns along with this one;
        /// null ends the chain.
        /// </summary>
        public string Chained { get; set; }
    }
}
