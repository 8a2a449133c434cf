/*
 * Shows a monster sprite in a dungeon cell that vanishes when the player walks into it, playing a
 * fear sound and calling Hallucinating on the player. CreateEntity builds the entity from point,
 * interaction and bordered-sprite components and routes movement interaction to Interact. Activate
 * places and re-skins a hallucination. Dissolve plays a sound and an effect, then removes it from
 * the dungeon when a one-second timer ends.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Graphics;
using SolvaRel.Framework;
using SolvaRel.Sound;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;

namespace Overburdened.Components {
    public class HallucinationComponent : UpdateableComponent {
        public const string DefaultName = "Hallucination";
        public const string EntityKey = "Hallucination";
        public const string EntityName = "HallucinationEntity";

        /// <summary>
        /// Private, so instances come only from CreateEntity, which attaches the Point, Sprite and
        /// sound members the rest of the class relies on.
        /// </summary>
        private HallucinationComponent(DungeonComponent dungeon) {
            Name = DefaultName;
            NonNullable.Set(ref this.dungeon, dungeon, "dungeon", "");
            dissolveTimer = new TimerComponent(TimeSpan.FromSeconds(1), false, OnDissolveFinished, TimerComponent.AutoComplete.Stop);
        }

        public static HallucinationComponent CreateEntity(AssetProvider assets, DungeonComponent dungeon) {
            var point = new PointComponent();
            var spriteSheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml, false);
            var borders = assets.Load<Texture2D>(AssetPaths.Graphics.SpritesBordersPng, false);
            // Starts with the "Player" sprite key; Activate swaps in another key while keeping the
            // same sprite sheet.
            var sprite = new BorderedSpriteComponent(spriteSheet, borders, "Player", new SolvaRel.Graphics.Instance(point.Position));
            sprite.BorderColor = OverburdenedGame.Colors.Value["BorderMonster"];
            var soundInteract = assets.Load<SoundWave>(AssetPaths.Sound.EffectFearWav, false);
            var soundDissolve = assets.Load<SoundWave>(AssetPaths.Sound.EffectDissolveWav, false);
            var value = new HallucinationComponent(dungeon) {
                SoundInteract = soundInteract,
                SoundDissolve = soundDissolve,
                Point = point,
                Sprite = sprite,
            };
            var interaction = new InteractionComponent(null, null);
            interaction.MovementHandler = value.Interact;
            var entity = new Entity(0, 0, 0) { Name = EntityName };
            entity.AddComponent(EntityKey, value, true);
            entity.AddComponent("Point", point, true);
            entity.AddComponent("Interaction", interaction, true);
            entity.AddComponent("Sprite", sprite, true);
            return value;
        }

        private readonly DungeonComponent dungeon;
        public PointComponent Point { get; private set; }
        private Asset<SoundWave> SoundInteract { get; set; }
        private Asset<SoundWave> SoundDissolve { get; set; }
        private BorderedSpriteComponent Sprite { get; set; }
        private readonly TimerComponent dissolveTimer;

        private InteractionResult Interact(PlayerComponent player) {
            // A dissolving hallucination ignores contact, so the removal, fear sound and
            // Hallucinating call fire only once; the sound is not restarted while it is already
            // playing.
            if(IsDissolving == false) {
                dungeon.RemoveHallucination(this);
                if(AudioSystem.IsPlaying(SoundInteract) == false) {
                    AudioSystem.Play(SoundInteract, OverburdenedGame.CategorySound, 1f);
                }
                player.Hallucinating();
            }
            return InteractionResult.MoveTowards;
        }
        public void Activate(Point coordinate, IRandomNumberGenerator rng, string spriteKey = null, Flip? flip = null) {
            Point.Point = coordinate;
            if(spriteKey == null) {
                // Without an explicit key, a monster name is chosen using the current profile's
                // monster probabilities, and that monster's sprite is used.
                var monsterName = rng.NextProbableItem(dungeon.CurrentProfile.MonsterProbabilities);
                var descriptor = dungeon.MonsterDatabase.IndexingByName[monsterName];
                spriteKey = descriptor.Sprite;
            }
            if(flip == null) {
                // Without an explicit flip, the sprite faces either way with equal chance.
                flip = rng.NextBool(0.5) ? Flip.None : Flip.Horizontal;
            }
            Sprite.Source = new SpriteSheetSource(Sprite.Source.SpriteSheet, spriteKey);
            Sprite.Instance.Flip = flip.Value;
        }

        public void Dissolve() {
            dissolveTimer.Restart();
            if(AudioSystem.IsPlaying(SoundDissolve) == false) {
                AudioSystem.Play(SoundDissolve, OverburdenedGame.CategorySound, 1f);
            }
            // Spawns the Dissolve effect, and any effects it chains, on the same cell with the
            // same facing.
            dungeon.Effects.CreateEffect(Point.Point, "Dissolve", Sprite.Instance.Flip);
        }

        public override void Update(GameTime gameTime) {
            dissolveTimer.Update(gameTime);
        }
        /// <summary>
        /// Runs one second after Dissolve restarts the timer.
        /// </summary>
        private void OnDissolveFinished(TimerComponent timer) {
            dungeon.RemoveHallucination(this);
        }

        private bool IsDissolving { get { return dissolveTimer.IsStarted; } }
    }
}
