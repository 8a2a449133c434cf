/*
 * Describes one monster type: its sprite, colour, attributes, items, gold range, resurrect time,
 * effects and sound paths. Assigning Name also derives the keys used elsewhere. For example,
 * "Slime" gives CounterKey "MonsterSlime", UnlockKillEvent "Slime_Killed", NameKey "SlimeName" and
 * DescriptionKey "SlimeDescription". Until Name is assigned, these keys are null.
 */
namespace Overburdened.Components
{
    using Microsoft.Xna.Framework;

    using SolvaRel.Utility;
    using SolvaRel.Utility.Maths;
    using SolvaRel.Utility.Xml;

    using Overburdened.Components.Items;

    public class MonsterDescriptor : Descriptor
    {
        public const float DefaultResurrectTimeInSeconds = 0.6f;

        private string counterKey;

        private Overburdened.Components.Tags tags = Tags.None;

        private int unlockKillCount = 1;

        private string unlockKillEvent;

        private string nameKey;

        private string descriptionKey;

        public MonsterDescriptor()
        {
            // ResurrectTimeInSeconds is set to 0.6 seconds. BorderColor reads the game's colour
            // table, so that table must be loaded before any descriptor is constructed.
            this.ResurrectTimeInSeconds = DefaultResurrectTimeInSeconds;
            this.BorderColor = DefaultBorderColor;
            this.CriticalStrikeEffect = "CriticalStrike";
        }

        public string CounterKey => this.counterKey;

        public string Sprite
        { get; set; }

        public Color BorderColor
        { get; set; }

        public string SpriteCorpse
        { get; set; }

        public AttributesComponent Attributes
        { get; set; }

        public ItemLayoutList ItemLayouts
        { get; set; }

        /// <summary>
        /// The range that MonsterComponent passes to the luck trial when the player loots gold.
        /// </summary>
        public Range<int> GoldBonus
        { get; set; }

        public float ResurrectTimeInSeconds
        { get; set; }

        public string HitEffect
        { get; set; }

        public string CriticalStrikeEffect
        { get; set; }

        /// <summary>
        /// A null sound path here means MonsterComponent uses its fallbacks: the shared hurt sound
        /// for hurt and death, and the death sound for resurrection.
        /// </summary>
        public string SoundAttack
        { get; set; }

        public string SoundHurt
        { get; set; }

        public string SoundDeath
        { get; set; }

        public string SoundResurrect
        { get; set; }

        public override string Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                base.Name = value;
                this.counterKey = "Monster" + value;
                this.unlockKillEvent = value + "_Killed";
                this.nameKey = value + "Name";
                this.descriptionKey = value + "Description";
            }
        }

        /// <summary>
        /// Looked up in the colour table on every access, not cached, so it reflects the table's
        /// current "BorderMonster" entry.
        /// </summary>
        public static Color DefaultBorderColor => OverburdenedGame.Colors.Value["BorderMonster"];

        public Overburdened.Components.Tags Tags
        {
            get
            {
                return this.tags;
            }

            set
            {
                NonNullable.Set(ref this.tags, value, nameof(value));
            }
        }

        public int UnlockKillCount
        {
            get
            {
                return this.unlockKillCount;
            }

            set
            {
                // Values below 1 throw ArgumentOutOfRangeException, so an unlock needs at least
                // one kill. The default is 1.
                Throw.ArgumentOutOfRange.If(value < 1, nameof(this.UnlockKillCount), value, "UnlockKillCount must be positive!");

                this.unlockKillCount = value;
            }
        }

        public string UnlockKillEvent => this.unlockKillEvent;

        public string NameKey => this.nameKey;

        public string DescriptionKey => this.descriptionKey;
    }
}
