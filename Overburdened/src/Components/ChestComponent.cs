/*
 * Implements a dungeon chest that costs gold to open and may hold an item. CreateEntity loads
 * sprites and sounds, builds the point, bordered sprite, shake, cost and item-sprite components,
 * and registers them on a new entity. Activate places and resets the chest for a descriptor, and
 * Deactivate clears it. Player interaction runs through TryOpening: a closed chest is paid for,
 * opened and given an item by luck trials, while an opened chest offers its held item for pickup.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Collections;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Physics;
using SolvaRel.Sound;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using Overburdened.Components.Items;
using Overburdened.Components.Items.Skills;

namespace Overburdened.Components
{
	public class ChestComponent : Component
	{
		public const string DefaultName = "Chest";
		
		public const string EntityKey  = "Chest";
		public const string EntityName = "ChestEntity";
		
		
		
		private readonly IRandomNumberGenerator     rng;
		/// <summary>
		/// One context serves every opening: GrantItem sets its Creature, and Reset clears it once
		/// the trials finish.
		/// </summary>
		private readonly AttributeBonusEventContext luckContext;
		private readonly InteractionComponent       interaction;
		
		private ItemDescriptor itemDescriptor;
		/// <summary>
		/// Set on the field directly, not through the setter, because the setter uses Cost, which
		/// is still null during construction.
		/// </summary>
		private bool           isClosed = true;
		
		
		
		public ChestComponent()
		{
			Name        = DefaultName;
			
			rng         = SolvaRel.Game.Instance.Services.GetService<IRandomNumberService>();
			
			luckContext = new AttributeBonusEventContext() {AttributeType = AttributeType.Luck};
			
			interaction = new InteractionComponent(InteractWith);
		}
		
		public static ChestComponent CreateEntity(AssetProvider assets, ItemDatabase itemDatabase, DungeonComponent dungeon)
		{
			#region Point
			
			PointComponent point = new PointComponent();
			
			#endregion
			
			#region Sprite
			
			Asset<SpriteSheet> spriteSheetAsset  = assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml);
			Asset<Texture2D>   borderTextureAsset = assets.Load<Texture2D>(AssetPaths.Graphics.SpritesBordersPng);
			
			BorderedSpriteComponent sprite = new BorderedSpriteComponent(spriteSheetAsset.Value.Texture, borderTextureAsset, new Instance(point.Position));
			sprite.BorderColor = BorderColor;
			
			#endregion
			
			#region Movement
			
			SpriteShakeComponent shake = new SpriteShakeComponent(point.Position, PlayerComponent.MovementTime)
			{
				Distance = new Range<float>(1.0f, 2.0f)
			};
			
			#endregion
			
			#region Cost
			
			CostComponent cost = new CostComponent(assets);
			
			#endregion
			
			
			
			#region Item
			
			// The item sprite starts with the Pixel texture for both layers and its own position
			// wrapper, separate from the chest's point; the ItemDescriptor setter later swaps in
			// the items sheet and the item borders.
			OptionalComponent<BorderedSpriteComponent> itemSprite = OptionalComponent.Create<BorderedSpriteComponent>(new BorderedSpriteComponent(
				Pixel.Instance.Value.Texture, Pixel.Instance.Value.Texture,
				new Instance(Wrapper.Wrap(Vector2.Zero))), false);
			
			#endregion
			
			
			
			#region Sound
			
			Asset<SoundWave> openSound = assets.Load<SoundWave>(AssetPaths.Sound.OpenChestWav);
			Asset<SoundWave> cantOpenSound = assets.Load<SoundWave>(AssetPaths.Sound.OpenChestFailWav);
			Asset<SoundWave> emptySound = assets.Load<SoundWave>(AssetPaths.Sound.OpenChestEmptyWav);
			
			#endregion
			
			
			
			ChestComponent chest = new ChestComponent()
			{
				Point    = point,
				Sprite   = sprite,
				Shake    = shake,
				Dungeon  = dungeon,
				Cost     = cost,
				
				ItemSprite    = itemSprite,
				ItemDatabase  = itemDatabase,
				
				Assets        = assets,
				
				SoundOpen     = openSound,
				SoundCantOpen = cantOpenSound,
				SoundEmpty    = emptySound
			};
			
			chest.PrepareEntity();
			
			return chest;
		}
		
		private void PrepareEntity()
		{
			Entity e = new Entity();
			e.Name = EntityName;
			
			// TrySetItemDescriptor finds this component on an entity through the EntityKey
			// registration.
			e.AddComponent(EntityKey, this);
			e.AddComponent("Interaction", interaction);
			e.AddComponent("Point", Point);
			e.AddComponent("Sprite", Sprite, false);
			e.ConfigureComponent("Sprite", false, true);
			e.AddComponent("SpriteShake", Shake);
			e.AddComponent("Cost", Cost);
			e.AddComponent("ItemSprite", ItemSprite);
		}
		
		
		
		/// <summary>
		/// Throws when descriptor is null. The cost is calculated before IsClosed is set, because
		/// the IsClosed setter shows the cost only when Cost.HasCost is true.
		/// </summary>
		public void Activate(Point coordinate, ChestDescriptor descriptor, int costReduced, int costReducedPercentage)
		{
			Throw.ArgumentNull.IsNull(descriptor, "descriptor", "");
			
			Descriptor = descriptor;
			
			Point.Point = coordinate;
			
			CalculateCostToOpen(costReduced, costReducedPercentage);
			
			IsClosed = true;
			
			SelectSprite(Descriptor.SpriteClosed);
			ItemSprite.IsVisible       = false;
			// The item position is copied once with a (1, -4) offset: a chest at (32, 48) shows
			// its item at (33, 44).
			ItemSprite.Component.Instance.Position.Value = Point.Position.Value + new Vector2(1, -4);
		}
		
		/// <summary>
		/// Reduces the descriptor's CostToOpen by the flat and percentage reductions, then
		/// reactivates the cost display at the chest's position for the dungeon's player.
		/// </summary>
		public void CalculateCostToOpen(int costReduced, int costReducedPercentage)
		{
			Cost.Activate(CostComponent.CalculateReducedCost(Descriptor.CostToOpen, costReduced, costReducedPercentage),
			              Point.Position, Dungeon.Player, 3);
		}
		
		public void Deactivate()
		{
			// IsClosed is cleared first, so the setter hides the cost, and so the ItemDescriptor
			// setter below, which acts only on an open chest, hides the item sprite.
			IsClosed       = false;
			
			Descriptor     = null;
			
			Cost.Deactivate();
			
			Sprite.Sprite  = SolvaRel.Graphics.Sprite.Empty;
			
			ItemDescriptor = null;
			ItemSprite.IsVisible = false;
		}
		
		
		
		private InteractionResult InteractWith(PlayerComponent player)
		{
			TryOpening(player);
			
			return InteractionResult.HitWall;
		}
		
		public void TryOpening(PlayerComponent player)
		{
			if(IsClosed)
			{
				// Opening needs gold at least equal to the cost: with 10 gold and a cost of 10,
				// the chest opens and leaves 0.
				if(player.Gold >= Cost.Cost)
				{
					player.Gold -= Cost.Cost;
					
					// This must happen before GrantItem, because the ItemDescriptor setter ignores
					// values while the chest is closed.
					IsClosed = false;
					
					SelectSprite(Descriptor.SpriteOpened);
					
					AudioSystem.Play(SoundOpen, OverburdenedGame.CategorySound);
					
					CreatureComponent.CreatureCounters counters = player.Creature.Counters;
					
					string openedKey;
					// Increments the player's counter for this chest type, keyed by the
					// descriptor's CounterKey ("Chest" plus its name).
					counters[openedKey = Descriptor.CounterKey]++;
					
					GrantItem(player);
				}
				else
				{
					Shake.Activate(DirectionFromPlayer(player));
					
					AudioSystem.Play(SoundCantOpen, OverburdenedGame.CategorySound, 1.0f, 0.0f, OverburdenedGame.AppearanceRng.NextFloatBetween(-0.1f, 0.1f));
				}
			}
			else
			{
				TryPickupItem(player);
			}
		}
		
		/// <summary>
		/// Gives the four-way direction from the player to the chest, or Direction.None when they
		/// are not orthogonally adjacent.
		/// </summary>
		private Direction DirectionFromPlayer(PlayerComponent player)
		{
			// Chest minus player: a chest at (5, 3) with the player at (4, 3) gives (1, 0), which
			// maps to the DistinctFourWay entry at its CoordinatesFourWay index; diagonal or
			// distant offsets give None.
			Point direction = Point.Point.Sub(player.Creature.Point.Point);
			
			int index = DirectionExtension.CoordinatesFourWay.IndexOf(direction);
			
			return index >= 0 ? DirectionExtension.DistinctFourWay[index] : Direction.None;
		}
		
		private void GrantItem(PlayerComponent player)
		{
			#region Level Up Bonus
			
			// The OpenChest event and every later luck trial in this grant read this same context.
			CreatureComponent attribFromCreature = luckContext.Creature = player.Creature;
			
			attribFromCreature.Inventory.FireEvent(ItemEvent.OpenChest, luckContext);
			
			#endregion
			
			
			
			#region Fortune
			
			ItemFortune fortune = ItemFortune.DoLuckTrialForFortune(Descriptor.ItemFortunes, player, rng, luckContext);
			
			// A null fortune, or one without an item, grants nothing, and the chest stays open and
			// empty.
			if((fortune != null) && fortune.HasItem)
			{
				if(Dungeon.Mode.IsTreasury)
				{
					GrantItemTreasury(player, fortune);
				}
				else
				{
					GrantItemNormal(player, fortune);
				}
			}
			
			#endregion
			
			
			
			luckContext.Reset();
		}
		
		private void GrantItemNormal(PlayerComponent player, ItemFortune fortune)
		{
			#region Type
			
			CreatureComponent attribFromCreature = player.Creature;
			
			// The luck trials run in order: item type, then item level, then the item closest to
			// that level within the type.
			ItemType type = Attribute.DoLuckTrialForItemType(attribFromCreature, rng, luckContext);
			
			ItemDatabase.GetItemListIndexedByType(type);
			
			#endregion
			
			#region Level
			
			int level = fortune.DoLuckTrialForItemLevel(player, rng, luckContext);
			
			#endregion
			
			#region Item
			
			ItemDescriptor descriptor = ItemDatabase.SelectClosestPowerLevelItem(type, level, rng);
			
			// When the inventory refuses the item, it stays in the chest through ItemDescriptor,
			// which shows its sprite for a later TryPickupItem.
			if((descriptor != null) && !attribFromCreature.Inventory.Pickup(descriptor, Entity))
			{
				ItemDescriptor = descriptor;
			}
			
			#endregion
		}
		
		private void GrantItemTreasury(PlayerComponent player, ItemFortune fortune)
		{
			int level = fortune.DoLuckTrialForItemLevel(player, rng, luckContext);
			
			// The selection descriptor for the rolled level is stored, so TryPickupItem recognises
			// it and calls HandleItemSelection again on the next interaction.
			ItemDescriptor = TreasuryComponent.DescriptorSelect[level];
			
			player.HandleItemSelection(level, Entity);
		}
		
		private void TryPickupItem(PlayerComponent player)
		{
			bool success = false;
			
			// The chest is emptied only when a pickup succeeds; otherwise, including when nothing
			// is held, it shakes and plays the empty sound.
			if(ItemDescriptor != null)
			{
				if(TreasuryComponent.IsSelectionDescriptor(ItemDescriptor))
				{
					success = player.HandleItemSelection(ItemDescriptor.Level, Entity);
				}
				else
				{
					success = player.Creature.Inventory.Pickup(ItemDescriptor, Entity);
				}
				
				if(success)
				{
					ItemDescriptor       = null;
					ItemSprite.IsVisible = false;
				}
			}
			
			if(!success)
			{
				Shake.Activate(DirectionFromPlayer(player));
				
				AudioSystem.Play(SoundEmpty, OverburdenedGame.CategorySound, 1.0f, 0.0f, OverburdenedGame.AppearanceRng.NextFloatBetween(-0.1f, 0.1f));
			}
		}
		
		private void SelectSprite(string key)
		{
			Asset<SpriteSheet> spriteSheetAsset = Assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml);
			
			Sprite.Source = new SpriteSheetSource(spriteSheetAsset, key);
		}
		
		public static bool TrySetItemDescriptor(EntityBase entity, ItemDescriptor descriptor)
		{
			// The return value only reports that a chest component was found; the ItemDescriptor
			// setter still ignores the value while that chest is closed.
			ChestComponent chest = entity.GetComponent(EntityKey) as ChestComponent;
			
			if(chest != null)
			{
				chest.ItemDescriptor = descriptor;
				
				return true;
			}
			
			return false;
		}
		
		
		
		public PointComponent Point { get; private set; }
		
		public BorderedSpriteComponent Sprite { get; private set; }
		
		private SpriteShakeComponent Shake { get; set; }
		
		public OptionalComponent<BorderedSpriteComponent> ItemSprite { get; private set; }
		
		
		
		public ChestDescriptor Descriptor { get; private set; }
		
		public DungeonComponent Dungeon { get; private set; }
		
		public CostComponent Cost { get; private set; }
		
		public ItemDescriptor ItemDescriptor
		{
			get { return itemDescriptor; }
			// While the chest is closed, assignments are dropped and the field keeps its value.
			// When it is open, a non-null descriptor shows the item sprite with its items-sheet
			// entry, item borders and level colour, and null hides it.
			set
			{
				if(!IsClosed)
				{
					if((itemDescriptor = value) != null)
					{
						ItemSprite.IsVisible = true;
						
						BorderedSpriteComponent itemSprite = ItemSprite.Component;
						
						itemSprite.Source        = new SpriteSheetSource(Assets.Load<SpriteSheet>(AssetPaths.Graphics.ItemsXml), ItemDescriptor.Sprite);
						itemSprite.BordersTexture = Assets.Load<Texture2D>(AssetPaths.Graphics.ItemsBordersPng);
						itemSprite.BorderColor    = itemDescriptor.LevelColor;
					}
					else
					{
						ItemSprite.IsVisible = false;
					}
				}
			}
		}
		
		public bool IsClosed
		{
			get { return isClosed; }
			
			// A closed chest shows its cost only if it has one; an open chest always hides it.
			private set
			{
				isClosed = value;
				
				if(isClosed)
				{
					Cost.SetVisibility(Cost.HasCost);
				}
				else
				{
					Cost.SetVisibility(false);
				}
			}
		}
		
		public ItemDatabase ItemDatabase { get; private set; }
		
		public AssetProvider Assets { get; private set; }
		
		
		
		public Asset<SoundWave> SoundOpen { get; private set; }
		
		public Asset<SoundWave> SoundCantOpen { get; private set; }
		
		public Asset<SoundWave> SoundEmpty { get; private set; }
		
		
		
		public static Color BorderColor
		{
			get { return OverburdenedGame.Colors.Value["BorderChest"]; }
		}
	}
}
