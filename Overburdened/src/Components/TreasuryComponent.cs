/*
 * Builds the treasury entity and reacts when the player arrives on its tile. Two static sets of
 * four item descriptors, TreasurySelect_0 to 3 and TreasuryRandom_0 to 3, are created once and
 * recognised by the static checks. CreateEntity wires a TreasuryComponent into a new Entity as its
 * Interaction, together with a point and a bordered sprite. The unlock state comes from the
 * TreasuryMode unlock via InitializeUnlockState. On arrival, the component fires PlayerReached
 * when unlocked and PlayerReachedNotUnlocked otherwise.
 */
using System;
using Overburdened.Components.Items;
using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Sound;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Overburdened.Components
{
    public class TreasuryComponent : InteractionComponent
    {
        private bool isTreasuryModeUnlocked = false;

        public static readonly ItemDescriptor[] DescriptorSelect;
        public static readonly ItemDescriptor[] DescriptorRandom;

        static TreasuryComponent()
        {
            DescriptorSelect = new ItemDescriptor[4];
            for (int i = 0; i < DescriptorSelect.Length; i++)
            {
                // Each entry is named sprite_level; for example, index 2 gives Name
                // TreasurySelect_2 with Sprite TreasurySelect and Level 2.
                DescriptorSelect[i] = InitializeItemDescriptor("TreasurySelect", i);
            }

            DescriptorRandom = new ItemDescriptor[4];
            for (int i = 0; i < DescriptorRandom.Length; i++)
            {
                DescriptorRandom[i] = InitializeItemDescriptor("TreasuryRandom", i);
            }
        }

        private static ItemDescriptor InitializeItemDescriptor(string sprite, int level)
        {
            return new ItemDescriptor()
            {
                Name = $"{sprite}_{level}",
                Sprite = sprite,
                Level = level,
            };
        }

        private TreasuryComponent() : base()
        {
            // Registers ReachedInteractionInternal as ReachedHandler. PlayerMove calls
            // ReachedInteraction on the entity at a tile when a move onto it ends.
            ReachedHandler = ReachedInteractionInternal;
        }

        public static TreasuryComponent CreateEntity(AssetProvider assets, Point coordinate)
        {
            var sheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.InnXml);
            var borders = assets.Load<Texture2D>(AssetPaths.Graphics.InnBordersPng);
            var point = new PointComponent()
            {
                Point = coordinate
            };
            var result = new TreasuryComponent()
            {
                Point = point,
                Sprite = new BorderedSpriteComponent(sheet, borders, "Treasury")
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
            if (!IsTreasuryModeUnlocked)
            {
                IsTreasuryModeUnlocked = IsUnlocked();
            }
            return IsTreasuryModeUnlocked;
        }

        public static bool IsUnlocked()
        {
            var achievements = OverburdenedGame.CommonUnlocks;
            var reference = Enum<Unlocks>.GetName(Unlocks.TreasuryMode);
            foreach (var achievement in achievements)
            {
                // The first achievement whose ExternalReference matches the enum name decides. No
                // match means locked.
                if (achievement.Descriptor.ExternalReference == reference)
                {
                    return achievement.Status.IsUnlocked;
                }
            }
            return false;
        }

        private void ReachedInteractionInternal(PlayerComponent player)
        {
            // Both callbacks are optional, and ?.Invoke skips a null one.
            if (IsTreasuryModeUnlocked)
            {
                PlayerReached?.Invoke();
            }
            else
            {
                PlayerReachedNotUnlocked?.Invoke();
            }
        }

        public static bool IsSelectionDescriptor(ItemDescriptor descriptor)
        {
            // Array.IndexOf matches by Equals against the four static descriptors. A descriptor
            // built elsewhere with the same fields only matches if ItemDescriptor's Equals says
            // so.
            return Array.IndexOf(DescriptorSelect, descriptor) > -1;
        }

        public static bool IsRandomizeDescriptor(ItemDescriptor descriptor)
        {
            return Array.IndexOf(DescriptorRandom, descriptor) > -1;
        }

        public bool IsTreasuryModeUnlocked
        {
            get { return isTreasuryModeUnlocked; }
            private set
            {
                // Stores the value and forwards it to Entity.ConfigureComponent for the Sprite
                // component.
                Entity.ConfigureComponent("Sprite", false, isTreasuryModeUnlocked = value);
            }
        }

        private PointComponent Point { get; set; }
        private BorderedSpriteComponent Sprite { get; set; }

        public Action PlayerReached { get; set; } = null;
        public Action PlayerReachedNotUnlocked { get; set; } = null;
    }
}
