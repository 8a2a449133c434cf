/*
 * Manages a dungeon pickup entity from creation to collection. CreateEntity loads the sprite,
 * border, item and sound assets, builds the pickup with its point, sprite, interaction and cost
 * components, and registers them on an Entity. Activate applies a PickupDescriptor and a map
 * coordinate, and ActivateShopPickup can then put a price on it. When the interaction calls
 * TryPickup, the code charges any cost, grants an effect chosen by the descriptor's type, counts
 * the pickup and removes it from the dungeon. The grant methods share one attribute context and
 * one bonus context, and they reset the attribute context after each luck trial so no event
 * modifier carries over to the next roll.
 */
using System;
using System.Collections.ObjectModel;
using SolvaRel;
using SolvaRel.Assets;
using SolvaRel.Collections;
using SolvaRel.Graphics;
using SolvaRel.Framework;
using SolvaRel.Sound;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using ItemEvent = Overburdened.Components.Items.ItemEvent;
using ItemDescriptor = Overburdened.Components.Items.ItemDescriptor;
using ItemEventContext = Overburdened.Components.Items.ItemEventContext;
using ItemDatabase = Overburdened.Components.Items.ItemDatabase;
using ItemType = Overburdened.Components.Items.ItemType;
using AttributeBonusEventContext = Overburdened.Components.Items.Skills.AttributeBonusEventContext;
using BonusEventContext = Overburdened.Components.Items.Skills.BonusEventContext;


namespace Overburdened.Components
{

  public class PickupComponent : Component
  {
    public const string DefaultName         = "Pickup";
    public const string EntityKey           = "Pickup";
    public const string EntityName          = "PickupEntity";
    public const string CounterKeyShopping  = "Shopping";

    /// <summary>
    /// One instance shared by every pickup. It replaces a dusty item's descriptor once the item is
    /// revealed but not taken. Its Item type sends the next attempt through GrantItemBonus, and its
    /// Name gives the counter key "Pickup Dusty Item Revealed".
    /// </summary>
    private static readonly PickupDescriptor dustyItemRevealedDescriptor = new PickupDescriptor
    {
      Name = "Dusty Item Revealed",
      Type = PickupType.Item
    };

    public PointComponent Point
    {
      get;
      private set;
    }

    public AssetProvider Assets
    {
      get;
      private set;
    }

    public Asset<SpriteSheet> SpriteSheet
    {
      get;
      private set;
    }
    public Asset<Texture2D> SpriteBorders
    {
      get;
      private set;
    }
    public BorderedSpriteComponent Sprite
    {
      get;
      private set;
    }

    public Asset<SerializableDictionary<string, AssetSource<SoundWave>>> SoundEffects
    {
      get;
      private set;
    }
    public Asset<SoundWave> Sound
    {
      get;
      private set;
    }

    public PickupDescriptor Descriptor
    {
      get;
      private set;
    }

    public DungeonComponent Dungeon
    {
      get;
      private set;
    }

    public ItemDescriptor ItemDescriptor
    {
      get
      {
        return itemDescriptor;
      }
      // Reads Sprite and the item assets, so it can only run on instances built by CreateEntity. A
      // non-null item shows its sprite from the item sheet, with its level colour as the border.
      // Null clears the sprite. In treasury mode, null also removes an Item-type pickup from the
      // dungeon. Deactivate sets Descriptor to null first, so that removal does not happen during
      // deactivation.
      set
      {
        if ((itemDescriptor = value) != null) {
          Sprite.Source       = new SpriteSheetSource(ItemSpriteSheet, ItemDescriptor.Sprite);
          Sprite.BordersTexture = ItemBorders;
          Sprite.BorderColor  = itemDescriptor.LevelColor;
        }
        else {
          Sprite.Sprite       = SolvaRel.Graphics.Sprite.Empty;
          Sprite.BordersTexture = Pixel.Instance.Value.Texture;
          Sprite.BorderColor  = Color.White;
          if (Dungeon != null && Dungeon.Mode.IsTreasury && Descriptor != null) {
            if (Descriptor.Type == PickupType.Item) {
              Dungeon.RemovePickup(this);
            }
          }
        }
      }
    }
    public Asset<SpriteSheet> ItemSpriteSheet
    {
      get;
      private set;
    }
    public Asset<Texture2D> ItemBorders
    {
      get;
      private set;
    }
    public CostComponent Cost
    {
      get;
      private set;
    }

    private ItemDescriptor itemDescriptor;

    private readonly InteractionComponent interaction;
    private readonly IRandomNumberGenerator rng;
    private readonly AttributeBonusEventContext attributeContext;
    private readonly BonusEventContext bonusContext;

    /// <summary>
    /// Gets the random generator from the running game's services, so a pickup can only be built
    /// while the game instance exists. The interaction is wired to TryPickup.
    /// </summary>
    public PickupComponent()
    {
      Name                = DefaultName;
      interaction         = new InteractionComponent(null, TryPickup);
      rng                 = ((Microsoft.Xna.Framework.Game) SolvaRel.Game.Instance).Services.GetService<IRandomNumberService>();

      attributeContext    = new AttributeBonusEventContext { AttributeType = AttributeType.Luck };
      bonusContext        = new BonusEventContext();
    }

    public static PickupComponent CreateEntity(AssetProvider assets, DungeonComponent dungeon)
    {
      PointComponent                  point         = new PointComponent();
      Asset<SpriteSheet>              spriteSheet   = assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml);
      Asset<Texture2D>                spriteBorders = assets.Load<Texture2D>(AssetPaths.Graphics.SpritesBordersPng);
      BorderedSpriteComponent         sprite        = new BorderedSpriteComponent(spriteSheet.Value.Texture, spriteBorders, SolvaRel.Graphics.Sprite.Empty, new Instance(point.Position));
      Asset<SerializableDictionary<string, AssetSource<SoundWave>>> 
                                      soundEffects  = assets.Load<SerializableDictionary<string, AssetSource<SoundWave>>>(AssetPaths.Sound.PickupEffectsXml);
      Asset<SpriteSheet>              itemSpriteSheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.ItemsXml);
      Asset<Texture2D>                itemBorders     = assets.Load<Texture2D>(AssetPaths.Graphics.ItemsBordersPng);
      CostComponent                   cost          = new CostComponent(assets);

      PickupComponent pickup        = new PickupComponent
      {
        Point               = point,
        Assets              = assets,
        SpriteSheet         = spriteSheet,
        SpriteBorders       = spriteBorders,
        Sprite              = sprite,
        SoundEffects        = soundEffects,
        Dungeon             = dungeon,
        ItemSpriteSheet     = itemSpriteSheet,
        ItemBorders         = itemBorders,
        Cost                = cost
      };
      // Registers the components under fixed keys. TrySetItemDescriptor later finds the pickup
      // through EntityKey.
      pickup.PrepareEntity();
      return pickup;
    }

    private void PrepareEntity()
    {
      Entity entity = new Entity();
      entity.Name = EntityName;
      entity.AddComponent(EntityKey,    this);
      entity.AddComponent("Point",       Point);
      entity.AddComponent("Sprite",      Sprite);
      entity.AddComponent("Interaction", interaction);
      entity.AddComponent("Cost",        Cost);
    }

    /// <summary>
    /// Item-type properties are set before the descriptor's own sprite is applied. A descriptor
    /// that names a sprite therefore overrides the item sprite that the ItemDescriptor setter
    /// chose. The cost always starts at zero, so a pickup is free unless ActivateShopPickup runs
    /// afterwards.
    /// </summary>
    public void Activate(Point coordinate, PickupDescriptor descriptor)
    {
      Throw.ArgumentNull.IsNull(descriptor, "descriptor");
      Descriptor = descriptor;
      Point.Point = coordinate;

      ActivateTypeBasedProperties();

      // sprite

      if (Descriptor.Sprite != null) {
        Sprite.Source = new SpriteSheetSource(SpriteSheet, Descriptor.Sprite);
        Sprite.BordersTexture = SpriteBorders;
      }

      // sound effects

      Sound = Descriptor.Sound != null ? SoundEffects.Value[Descriptor.Sound] : null;

      Cost.Activate(0, Vector2.Zero, Dungeon.Player, 3);
    }
    /// <summary>
    /// Must follow Activate, because it reads Descriptor.ShopCost. The reduced cost is attached at
    /// the pickup's position, and TryPickup charges it.
    /// </summary>
    public void ActivateShopPickup(int costReduced, int costReducedPercentage)
    {
      var fpCost = CostComponent.CalculateReducedCost(Descriptor.ShopCost, costReduced, costReducedPercentage);
      Cost.Activate(fpCost, Point.Position, Dungeon.Player, 7);
    }

    private void ActivateTypeBasedProperties()
    {
      PickupType type = Descriptor.Type;
      if (type == PickupType.Item) {
        ActivateItemTypeProperties();
      }
      else {
        return;
      }
    }

    /// <summary>
    /// Treasury mode clamps the random bonus value to an index into DescriptorSelect. For example,
    /// a roll of 7 with 5 entries becomes index 4. Otherwise the value is treated as an item level:
    /// a random item of that level is chosen when the level exists, else the closest power-level
    /// item of a random item type.
    /// </summary>
    public void ActivateItemTypeProperties()
    {
      int bonusValue   = Descriptor.GenerateRandomBonusValue(rng);

      // treasury pickups

      if (Dungeon.Mode.IsTreasury) {
        bonusValue = bonusValue.Clamp(0, TreasuryComponent.DescriptorSelect.Length - 1);
        ItemDescriptor = TreasuryComponent.DescriptorSelect[bonusValue];
      }

      // normal pickup

      else {
        ReadOnlyCollection<ItemDescriptor> itemDescriptorsOfLevel = null;
        SolvaRel.Collections.ReadOnlyDictionary<int, ReadOnlyCollection<ItemDescriptor>> indexingByLevel = Dungeon.ItemDatabase.IndexingByLevel;
        if (indexingByLevel.TryGetValue(bonusValue, out itemDescriptorsOfLevel)) {
          ItemDescriptor = rng.NextItem(itemDescriptorsOfLevel);
        }
        else {
          ItemType itemType = rng.NextItem(Enum<ItemType>.GetValues());
          ItemDescriptor = Dungeon.ItemDatabase.SelectClosestPowerLevelItem(itemType, bonusValue, rng);
        }
      }
    }

    /// <summary>
    /// Cost and sprite are cleared, and the item is cleared after Descriptor is nulled, so the
    /// treasury removal in the ItemDescriptor setter is skipped.
    /// </summary>
    public void Deactivate()
    {
      Descriptor            = null;
      Cost.Deactivate();
      Sprite.Sprite         = SolvaRel.Graphics.Sprite.Empty;
      ItemDescriptor        = null;
      Sound                 = null;
    }

    /// <summary>
    /// For a priced pickup, nothing happens when gold is short, and no sound plays. For example,
    /// with 50 gold and a cost of 30, gold drops to 20 and the Shopping counter rises by 30. The
    /// cost is then reset to zero and the dungeon is asked to remove shop pickups before the effect
    /// is granted.
    /// </summary>
    public void TryPickup(PlayerComponent player)
    {
      Asset<SoundWave> sound = null;
      if (Cost.HasCost) {
        int cost = Cost.Cost;
        if (player.Gold >= cost) {
          player.Gold -= cost;
          var counters = player.Creature.Counters;
          counters[CounterKeyShopping] += cost;
          Cost.Activate(0, Vector2.Zero, Dungeon.Player, 3);
          Dungeon.RemoveShopPickups(this);
          TryPickupInternal(player, ref sound);
        }
      }
      else {
        TryPickupInternal(player, ref sound);
      }
      if (sound != null) {
        AudioSystem.Play(sound, OverburdenedGame.CategorySound);
      }
    }
    /// <summary>
    /// The sound starts as the descriptor's sound, and grant methods may replace it. The counter is
    /// incremented and the pickup removed only when the grant reports success; otherwise the pickup
    /// stays on the map.
    /// </summary>
    private void TryPickupInternal(PlayerComponent player, ref Asset<SoundWave> sound)
    {
      sound = Sound;
      if (GrantBonus(player, ref sound)) {
        var counters = player.Creature.Counters;
        counters[Descriptor.CounterKey] += 1;
        Dungeon.RemovePickup(this);
      }
    }

    /// <summary>
    /// Only Item and DustyItem can report failure. Every other type, including one that no case
    /// matches, counts as consumed.
    /// </summary>
    private bool GrantBonus(PlayerComponent player, ref Asset<SoundWave> sound)
    {
      switch (Descriptor.Type) {
        case PickupType.Item:     { return GrantItemBonus(player, ref sound); }
        case PickupType.DustyItem: { return GrantDustyItemBonus(player, ref sound); }
        case PickupType.Gold:     { GrantGoldBonus(player);     break; }
        case PickupType.Attribute:        { GrantAttributeBonus(this, Descriptor, player, rng); break; }
        case PickupType.Health:           { GrantHealthBonus(this, Descriptor, player, rng); break; }
        case PickupType.Poison:            GrantPoisonBonus(player, ref sound);  break;
      }
      return true;
    }
    /// <summary>
    /// A treasury selection item opens the player's selection for its level and keeps the pickup in
    /// place. Otherwise success depends on whether the inventory accepts the item.
    /// </summary>
    private bool GrantItemBonus(PlayerComponent player, ref Asset<SoundWave> sound)
    {
      if (TreasuryComponent.IsSelectionDescriptor(ItemDescriptor)) {
        player.HandleItemSelection(ItemDescriptor.Level, Entity);
        return false;
      }
      return player.Creature.Inventory.Pickup(ItemDescriptor, Entity);
    }
    private bool GrantDustyItemBonus(PlayerComponent player, ref Asset<SoundWave> sound)
    {
      CreatureComponent creature = player.Creature;
      if (Dungeon.Mode.IsTreasury) {
        return GrantDustyItemTreasuryBonus(player, creature);
      }
      return GrantDustyItemNormalBonus(player, creature);
    }

    /// <summary>
    /// The ItemPickup event lets inventory items adjust the luck context before the type and bonus
    /// trials. If no item matches, the pickup is still consumed with nothing granted. If the
    /// inventory refuses the item, the pickup turns into a revealed item showing it and stays for a
    /// later attempt.
    /// </summary>
    private bool GrantDustyItemNormalBonus(PlayerComponent player, CreatureComponent creature)
    {
      attributeContext.AttributeType = AttributeType.Luck;
      creature.Inventory.FireEvent(ItemEvent.ItemPickup, attributeContext);

      ItemDatabase database = Dungeon.ItemDatabase;
      ItemType itemType = Attribute.DoLuckTrialForItemType(player.Creature, rng, attributeContext);
      var items = database.GetItemListIndexedByType(itemType);
      int bonusValue = Attribute.DoLuckTrialForBonusValue(creature, rng, Descriptor.BonusRange, attributeContext);
      attributeContext.Reset();

      ItemDescriptor itemDescriptor = database.SelectClosestPowerLevelItem(itemType, bonusValue, rng);
      if (itemDescriptor != null) {
        if (!player.Creature.Inventory.Pickup(itemDescriptor, Entity)) {
          Descriptor = dustyItemRevealedDescriptor;
          ItemDescriptor = itemDescriptor;
          return false;
        }
        // actually granted
      }
      return true;
    }
    /// <summary>
    /// Always returns false, so the pickup stays. It becomes a revealed item holding the clamped
    /// selection descriptor, and the player's selection opens with the clamped value.
    /// </summary>
    private bool GrantDustyItemTreasuryBonus(PlayerComponent player, CreatureComponent creature)
    {
      attributeContext.AttributeType = AttributeType.Luck;
      creature.Inventory.FireEvent(ItemEvent.ItemPickup, attributeContext);
      int bonusValue = Attribute.DoLuckTrialForBonusValue(creature, rng, Descriptor.BonusRange, attributeContext);
      attributeContext.Reset();

      Descriptor = dustyItemRevealedDescriptor;
      bonusValue = bonusValue.Clamp(0, TreasuryComponent.DescriptorSelect.Length - 1);
      ItemDescriptor = TreasuryComponent.DescriptorSelect[bonusValue];
      player.HandleItemSelection(bonusValue, Entity);

      return false;
    }
    /// <summary>
    /// The luck trial gives the base amount, and the gold bonus event can then modify it before it
    /// is added and shown.
    /// </summary>
    private void GrantGoldBonus(PlayerComponent player)
    {
      int gold = DoLuckTrialEventForBonusValue(player, ItemEvent.GoldPickup);
      gold     = DoBonusEvent(player, ItemEvent.GoldPickup, gold);
      player.Gold += gold;
      StartNotification(player.Creature, "NotificationGold", gold);
    }
    /// <summary>
    /// Static so that type swaps can apply another descriptor's range while using this pickup's
    /// context. The bonus is rolled first; the AttributePickup event then lets inventory items
    /// adjust it through ApplyBonus. The notification sprite is found by the attribute type's
    /// numeric value.
    /// </summary>
    private static void GrantAttributeBonus(PickupComponent pickup, PickupDescriptor descriptor, PlayerComponent player, IRandomNumberGenerator rng)
    {
      AttributeBonusEventContext context = pickup.attributeContext;
      CreatureComponent creature  = context.Creature = player.Creature;
      AttributesComponent attr    = creature.Attributes;
      AttributeType type          = descriptor.AttributeType.Value;
      int           value         = attr.GetAttributeValue(type);
      int           bonusValue    = Attribute.DoLuckTrialForBonusValue(creature, rng, descriptor.BonusRange);

      context.AttributeType = type;
      creature.Inventory.FireEvent(ItemEvent.AttributePickup, context);
      bonusValue = context.ApplyBonus(bonusValue);

      value += bonusValue;
      context.Reset();
      attr.SetAttributeValue(type, value);
      StartNotification(player.Creature, Attribute.NotificationMapping[(int) type], bonusValue);
    }
    /// <summary>
    /// The amount comes from a luck trial tied to the HealthPickup event, then from the health
    /// bonus event, and is added to the creature's health.
    /// </summary>
    private static void GrantHealthBonus(PickupComponent pickup, PickupDescriptor descriptor, PlayerComponent player, IRandomNumberGenerator rng)
    {
      CreatureComponent creature = player.Creature;

      int bonusValue = Attribute.DoLuckTrialEventForBonusValue(creature, ItemEvent.HealthPickup, rng, descriptor.BonusRange, pickup.attributeContext);
      bonusValue     = pickup.DoBonusEvent(player, ItemEvent.HealthPickup, bonusValue);

      creature.Health.Health += bonusValue;
      StartNotification(creature, "NotificationHealth", bonusValue);      
    }

    /// <summary>
    /// A luck roll at or below Misfortune triggers misfortune. For example, with Misfortune 30, a
    /// roll of 25 triggers it. A higher roll swaps the pickup's type when TypeSwap has entries;
    /// otherwise only the default sound results.
    /// </summary>
    private void GrantPoisonBonus(PlayerComponent player, ref Asset<SoundWave> sound)
    {
      CreatureComponent creature = attributeContext.Creature = player.Creature;
      attributeContext.AttributeType = AttributeType.Luck;
      creature.Inventory.FireEvent(ItemEvent.PoisonPickup, attributeContext);

      int bonusValue = Attribute.DoLuckTrial(player.Creature, rng, attributeContext);
      attributeContext.Reset();

      // misfortune applies

      if (bonusValue <= Descriptor.Misfortune) {
        GrantMisfortune(player, ref sound);
      }

      // type
      else if (Descriptor.TypeSwap.Count > 0) {
        GrantTypeSwapBonus(player, ref sound);
      }
    }
    /// <summary>
    /// Uses a second, independent luck roll. A roll at or below MisfortuneHallucination leads to
    /// toxicity damage; a higher roll leads to hallucination.
    /// </summary>
    private void GrantMisfortune(PlayerComponent player, ref Asset<SoundWave> sound)
    {
      CreatureComponent creature = attributeContext.Creature = player.Creature;
      attributeContext.AttributeType = AttributeType.Luck;
      creature.Inventory.FireEvent(ItemEvent.PoisonPickup, attributeContext);

      int bonusValue = Attribute.DoLuckTrial(player.Creature, rng, attributeContext);
      attributeContext.Reset();

      // toxicity

      if (bonusValue <= Descriptor.MisfortuneHallucination) {
        GrantToxicityDamage(player, ref sound);
      }

      // hallucination
      else {
        GrantHallucinations(player, ref sound);
      }
    }
    private void GrantHallucinations(PlayerComponent player, ref Asset<SoundWave> sound)
    {
      // The fear sound marks a hallucination that took effect; otherwise the health sound plays.
      if (player.TryHallucinate() == true) {
        sound = SoundEffects.Value["Fear"];
      }
      else {
        sound = SoundEffects.Value["Health"];
      }
    }
    /// <summary>
    /// The damage is clamped at zero after the bonus event, so a modifier can lower the damage but
    /// never turn it into healing. If the player stays dead, the pickup's name is recorded as the
    /// cause.
    /// </summary>
    private void GrantToxicityDamage(PlayerComponent player, ref Asset<SoundWave> sound)
    {
      Range<int> range = Descriptor.BonusRange;
      int damage = DoBonusEvent(player, ItemEvent.PoisonPickup, range.Random(rng));
      damage = Math.Max(damage, 0);
      player.Creature.Health.Health -= damage;
      sound = SoundEffects.Value[Descriptor.MisfortuneSound];
      StartNotification(player.Creature, "NotificationPoison", damage);

      // pickups might kill the player

      if (player.IsStayingDead) {
        player.KilledByPickup = Descriptor.Name;
      }
    }
    /// <summary>
    /// Picks a pickup name by weighted probability and applies that descriptor's effect. Only
    /// Attribute and Health targets are allowed; any other type throws. TypeSwapSound, when set,
    /// overrides the target's sound.
    /// </summary>
    private void GrantTypeSwapBonus(PlayerComponent player, ref Asset<SoundWave> sound)
    {
      string          pickupName  = rng.NextProbableItem(Descriptor.TypeSwap);
      PickupDescriptor descriptor = Dungeon.PickupDatabase.IndexingByName[pickupName];
      switch (descriptor.Type) {
        case PickupType.Attribute:  GrantAttributeBonus(this, descriptor, player, rng); break;
        case PickupType.Health:     GrantHealthBonus(this, descriptor, player, rng); break;
        default:
          throw new InvalidOperationException("Poison pickup can not swap its type into: " + descriptor.Type);
      }
      sound = SoundEffects.Value[Descriptor.TypeSwapSound ?? descriptor.Sound];
    }

    private int DoLuckTrialEventForBonusValue(PlayerComponent player, ItemEvent itemEvent)
    {
      return Attribute.DoLuckTrialEventForBonusValue(player.Creature, itemEvent, rng, Descriptor.BonusRange, attributeContext);
    }
    private int DoBonusEvent(PlayerComponent player, ItemEvent itemEvent, int amount)
    {
      return Bonus.DoBonusEvent(player.Creature, itemEvent, amount, bonusContext);
    }
    /// <summary>
    /// Shows the amount at the creature's current map point.
    /// </summary>
    private static void StartNotification(CreatureComponent creature, string sprite, int amount)
    {
      creature.Dungeon.Notifications.StartNotification(creature.Point.Point, sprite, amount, true);
    }

    /// <summary>
    /// Returns false when the entity has no component under EntityKey or that component is not a
    /// PickupComponent.
    /// </summary>
    public static bool TrySetItemDescriptor(EntityBase entity, ItemDescriptor descriptor)
    {
      PickupComponent pickup = entity.GetComponent(EntityKey) as PickupComponent;
      if (pickup != null) {
        pickup.ItemDescriptor = descriptor;
        return true;
      }
      return false;
    }
  }
  
}
