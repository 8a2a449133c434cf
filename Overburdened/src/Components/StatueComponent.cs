/*
 * Builds the statue entity and handles pushing into it. CreateEntity wires one StatueComponent
 * into a new Entity as its Interaction, together with a point and a bordered sprite. Whether hard
 * mode can be chosen comes from the HardMode unlock, read through InitializeUnlockState. Once it
 * is unlocked, each push flips HardMode with a sound, a sprite swap and, when turning it on, a
 * screen shake, while a locked statue only fires PlayerAfraidOfStatue. The statue always answers
 * HitWall, so the player never steps onto its tile, and Mode maps the flag to a DungeonMode.
 */
using System;
using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Services;
using SolvaRel.Sound;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Overburdened.Components
{
    public class StatueComponent : InteractionComponent
    {
        private bool isHardModeUnlocked = false;

        private StatueComponent() : base()
        {
            // Only the movement handler is set, so pushing into the tile is what triggers the
            // statue.
            MovementHandler = MovementInteractionInternal;
        }

        public static StatueComponent CreateEntity(AssetProvider assets, Point coordinate)
        {
            var sheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.InnXml);
            var borders = assets.Load<Texture2D>(AssetPaths.Graphics.InnBordersPng);
            var point = new PointComponent()
            {
                Point = coordinate
            };
            var result = new StatueComponent()
            {
                SoundHardMode = assets.Load<SoundWave>(AssetPaths.Sound.EffectFearWav),
                SoundNormalMode = assets.Load<SoundWave>(AssetPaths.Sound.PlayerHitWallWav),
                Point = point,
                Sprite = new BorderedSpriteComponent(sheet, borders, "Statue")
                {
                    Instance = new Instance(point.Position)
                }
            };

            var entity = new Entity();
            entity.AddComponent("Interaction", result, true);
            entity.AddComponent("Point", result.Point, true);
            entity.AddComponent("Sprite", result.Sprite, false);

            return result;
        }

        public bool InitializeUnlockState()
        {
            // Once unlocked, the flag is not checked again; its private setter is only used here.
            if (!IsHardModeUnlocked)
            {
                IsHardModeUnlocked = IsUnlocked();
            }
            return IsHardModeUnlocked;
        }

        public static bool IsUnlocked()
        {
            var achievements = OverburdenedGame.CommonUnlocks;
            var reference = Enum<Unlocks>.GetName(Unlocks.HardMode);
            // Only the first achievement whose ExternalReference matches the enum name counts.
            // With no match, hard mode stays locked.
            foreach (var achievement in achievements)
            {
                if (achievement.Descriptor.ExternalReference == reference)
                {
                    return achievement.Status.IsUnlocked;
                }
            }
            return false;
        }

        private InteractionResult MovementInteractionInternal(PlayerComponent player)
        {
            // Each push toggles the mode, so two pushes return to normal mode.
            if (IsHardModeUnlocked)
            {
                HardMode = !HardMode;
                if (HardMode)
                {
                    OverburdenedGame.StartScreenShake(OverburdenedGame.ShakeDeath);
                    PlaySound(SoundHardMode);
                    SwapSprite("StatueTriggered");
                }
                else
                {
                    PlaySound(SoundNormalMode);
                    SwapSprite("Statue");
                }
            }
            else if (PlayerAfraidOfStatue != null)
            {
                PlayerAfraidOfStatue();
            }
            // HitWall makes PlayerIdle play a silent bump instead of moving, for both locked and
            // unlocked statues.
            return InteractionResult.HitWall;
        }

        private void SwapSprite(string name)
        {
            Sprite.Source = new SpriteSheetSource(Sprite.Source.SpriteSheet, name);
        }

        private void PlaySound(Asset<SoundWave> sound)
        {
            // Skipping a sound that is still playing keeps quick repeated pushes from stacking the
            // same clip.
            if (!AudioSystem.IsPlaying(sound))
            {
                AudioSystem.Play(sound, OverburdenedGame.CategorySound);
            }
        }

        public void SetHardMode(bool value)
        {
            if (IsHardModeUnlocked)
            {
                // This is an assignment, not a comparison: HardMode takes value and the branch
                // follows the new value. Unlike a push, no sound or shake is played, and a locked
                // statue ignores the call.
                if (HardMode = value)
                {
                    SwapSprite("StatueTriggered");
                }
                else
                {
                    SwapSprite("Statue");
                }
            }
        }

        public bool IsHardModeUnlocked
        {
            get { return isHardModeUnlocked; }
            private set
            {
                // Stores the value and forwards it to Entity.ConfigureComponent for the Sprite
                // component in one step, so the sprite's setup follows the unlock state.
                Entity.ConfigureComponent("Sprite", false, isHardModeUnlocked = value);
            }
        }

        public bool HardMode { get; private set; } = false;

        public DungeonMode Mode => HardMode ? DungeonMode.Nightmare : DungeonMode.Normal;
        private PointComponent Point { get; set; }
        private Asset<SoundWave> SoundHardMode { get; set; }
        private Asset<SoundWave> SoundNormalMode { get; set; }
        private BorderedSpriteComponent Sprite { get; set; }

        public Action PlayerAfraidOfStatue { get; set; } = null;
    }
}
