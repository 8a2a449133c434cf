/*
 * Puts a shopkeeper entity in the world. Each bump from the player plays a sound, stretches the
 * sprite along the player's last facing, counts the bump and returns HitWall. The count and a
 * first-bump check drive angry speech, which is raised through the Angry event. CreateEntity wires
 * the parts: the sprite gets a fresh scale wrapper that a scale combiner fills each update from
 * the flip and stretch components, and the entity's point component is kept so Activate can move
 * the shopkeeper and reset its count.
 */
using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Physics;
using SolvaRel.Sound;
using SolvaRel.Utility.Maths;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;

namespace Overburdened.Components
{
	public class ShopKeeperComponent : Component
	{
		public const string Key = "ShopKeeper";

		private static readonly string[] AngrySpeechIds = {
			"ShopAngry1",
			"ShopAngry2",
			"ShopAngry3",
			"ShopAngry4"
		};

		/// <summary>
		/// Static, so the first-bump check happens once per process across every shopkeeper, and
		/// Activate never resets it.
		/// </summary>
		private static bool firstInteraction = true;

		private readonly MonsterDescriptor descriptor;

		public ShopKeeperComponent(AssetProvider assets)
		{
			Name = Key;
			Flip = new SpriteFlipComponent();
			Stretch = new SpriteStretchComponent();

			InteractSound = assets.Load<SoundWave>(AssetPaths.Sound.Monsters.DeathTenguWav, forceReload: false);
			descriptor = OverburdenedGame.MonsterDatabase.IndexingByName[Key];
		}

		public static ShopKeeperComponent CreateEntity(AssetProvider assets)
		{
			var spritesheetAsset = assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml, forceReload: false);
			var bordersTextureAsset = assets.Load<Texture2D>(AssetPaths.Graphics.SpritesBordersPng, forceReload: false);

			var interactable = new ShopKeeperComponent(assets);
			var shopKeeper = InteractionComponent.CreateWorldEntity(Key, interactable.Interact, null, new Point(0, 0), spritesheetAsset, bordersTextureAsset, Key);
			shopKeeper.AddComponent(Key, interactable);
			interactable.Point = shopKeeper.GetComponent<PointComponent>("Point");

			var sprite = shopKeeper.GetComponent<SpriteComponent>("Sprite");
			// From here on, the sprite's scale is written only by the combiner, from flip plus
			// stretch.
			sprite.Instance.Scale = new SolvaRel.Utility.Wrapper<Vector2>();

			shopKeeper.AddComponent(SpriteStretchComponent.EntityKey, interactable.Stretch);
			interactable.ScaleCombiner = new ScaleCombinerComponent(sprite.Instance.Scale, interactable.Flip, interactable.Stretch);
			shopKeeper.AddComponent(ScaleCombinerComponent.EntityKey, interactable.ScaleCombiner);

			return interactable;
		}

		public event Action<string> Angry;

		private InteractionResult Interact(PlayerComponent player)
		{
			PlaySound();

			Direction? lastDirection = player.Creature.Flip.LastDirection;
			// If the player has no recorded facing yet, the stretch is skipped.
			if (lastDirection != null)
			{
				HealthComponent.ApplyDamageStretchEffect(Stretch, lastDirection.Value);
			}

			InteractCount++;
			OverburdenedGame.TryUnlockMonster(descriptor.UnlockKillEvent);

			if (firstInteraction)
			{
				firstInteraction = false;
				if (!IsUnlocked())
				{
					OnAngry(AngrySpeechIds[1]);
				}
			}

			// InteractCount restarts at zero on each Activate, so bumps 14, 28 and so on each
			// raise a random line.
			if (InteractCount % 14 == 0)
			{
				OnAngry(OverburdenedGame.AppearanceRng.NextItem(AngrySpeechIds));
			}

			return InteractionResult.HitWall;
		}

		/// <summary>
		/// Searches the unlock list for the entry whose external reference equals this monster's
		/// name; if nothing matches, the monster counts as locked.
		/// </summary>
		private bool IsUnlocked()
		{
			var achievements = OverburdenedGame.MonsterUnlocks;
			foreach (var achievement in achievements)
			{
				if (achievement.Descriptor.ExternalReference == descriptor.Name)
				{
					return achievement.Status.IsUnlocked;
				}
			}

			return false;
		}

		private void OnAngry(string speechId)
		{
			if (Angry != null)
			{
				Angry(speechId);
			}
		}

		public void Activate(Point point)
		{
			Point.Point = point;
			InteractCount = 0;
		}

		public void PlaySound()
		{
			// A bump while the sound is still playing adds no second copy.
			if (!AudioSystem.IsPlaying(InteractSound))
			{
				const float Volume = 1.0f;
				const float Pitch = 0.0f;
				const float Pan = 0.0f;

				AudioSystem.Play(InteractSound, OverburdenedGame.CategorySound, Volume, Pitch, Pan);
			}
		}

		public PointComponent Point { get; private set; }
		private SpriteFlipComponent Flip { get; set; }
		private SpriteStretchComponent Stretch { get; set; }
		private ScaleCombinerComponent ScaleCombiner { get; set; }
		private int InteractCount { get; set; }

		private Asset<SoundWave> InteractSound { get; set; }
	}
}
