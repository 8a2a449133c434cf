/*
 * Bundles the parts of a creature: a bordered sprite with flip, stretch and combined scaling, base
 * attributes, inventory, health, attack and named counters. The constructor builds every part
 * around one point and sprite sheet. PrepareEntity registers them on an entity under fixed keys
 * and RemoveComponents removes the same keys, so the two lists must be changed together. Attribute
 * reads add the inventory's item bonuses to the base values. Death and counter changes are
 * reported to inventory items through reused event contexts.
 */
using System.Collections.Generic;
using SolvaRel.Assets;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Overburdened.Components.Items;
using Overburdened.Components.Items.Skills;

namespace Overburdened.Components
{
  public class CreatureComponent : Component
  {
    public const string DefaultName = "Creature";
    public const string EntityKey = "Creature";

    public DungeonComponent Dungeon { get; private set; }

    public PointComponent Point { get; private set; }

    public Asset<SpriteSheet> SpriteSheet { get; private set; }

    public BorderedSpriteComponent Sprite { get; private set; }

    public SpriteFlipComponent Flip { get; private set; }

    public SpriteStretchComponent Stretch { get; private set; }

    public ScaleCombinerComponent ScaleCombiner { get; private set; }

    public AttributesComponent Attributes { get; private set; }

    public InventoryComponent Inventory { get; private set; }

    public HealthComponent Health { get; private set; }

    public int ResurrectHealth { get; set; }

    public AttackComponent Attack { get; private set; }

    private Tags tags = Tags.None;

    public Tags Tags
    {
      get { return tags; }
      set { NonNullable.Set(ref tags, value); }
    }

    public CreatureCounters Counters { get; private set; }

    public bool Resurrected { get; private set; }

    private readonly ItemEventContext contextDeath = new ItemEventContext();

    /// <summary>
    /// Takes the item database from the dungeon; the other constructor lets a caller pass a
    /// different one.
    /// </summary>
    public CreatureComponent(AssetProvider assets, DungeonComponent dungeon, PointComponent point)
      : this(assets, dungeon, dungeon.ItemDatabase, point)
    { }

    public CreatureComponent(AssetProvider assets, DungeonComponent dungeon, ItemDatabase itemDatabase, PointComponent point)
    {
      Name = DefaultName;
      Dungeon = dungeon;
      Point = point;
      SpriteSheet = assets.Load<SpriteSheet>(AssetPaths.Graphics.SpritesXml);
      // The sprite is positioned from Point.Position, and its scale object is handed to the
      // ScaleCombiner below together with Flip and Stretch.
      Sprite = new BorderedSpriteComponent(SpriteSheet.Value.Texture, assets.Load<Texture2D>(AssetPaths.Graphics.SpritesBordersPng), SolvaRel.Graphics.Sprite.Empty, new Instance(Point.Position) { Scale = Vector2.One.Wrap() });
      Flip = new SpriteFlipComponent { Instance = Sprite.Instance };
      Stretch = new SpriteStretchComponent();
      ScaleCombiner = new ScaleCombinerComponent(Sprite.Instance.Scale, Flip, Stretch);
      Attributes = new AttributesComponent();
      Inventory = new InventoryComponent(itemDatabase);
      // Health is created with int.MaxValue as its starting limit.
      Health = new HealthComponent(this, int.MaxValue);
      Attack = new AttackComponent(this);
      Counters = new CreatureCounters(this);
    }

    public void PrepareEntity(Entity entity)
    {
      entity.AddComponent(DefaultName, this);
      entity.AddComponent("Sprite", Sprite);
      entity.AddComponent("Point", Point, false);
      entity.AddComponent("SpriteFlip", Flip);
      entity.AddComponent("SpriteStretch", Stretch);
      entity.AddComponent("ScaleCombiner", ScaleCombiner);
      entity.AddComponent("Attributes", Attributes);
      entity.AddComponent("Health", Health);
      entity.AddComponent("Inventory", Inventory);

      // The inventory's item bonuses get their own entity key in addition to the inventory.
      entity.AddComponent("AttributeBonuses", Inventory.ItemAttributeBonuses);

      entity.AddComponent("Attack", Attack);
    }

    public void RemoveComponents(Entity entity)
    {
      entity.RemoveComponent(DefaultName);
      entity.RemoveComponent("Sprite");
      entity.RemoveComponent("Point");
      entity.RemoveComponent("SpriteFlip");
      entity.RemoveComponent("SpriteStretch");
      entity.RemoveComponent("ScaleCombiner");
      entity.RemoveComponent("Attributes");
      entity.RemoveComponent("Health");
      entity.RemoveComponent("Inventory");

      entity.RemoveComponent("AttributeBonuses");

      entity.RemoveComponent("Attack");
    }

    public void Activate()
    {
      // Clearing the flag allows one more resurrection after each activation.
      Resurrected = false;
    }

    public void Deactivate()
    {
      // Counters are emptied directly, so no CounterChanged events fire for the removed values.
      Counters.Clear();
    }

    public int GetAttributeValue(AttributeType attributeType)
    {
      int ignoredBonus;
      return GetAttributeValue(attributeType, out ignoredBonus);
    }

    /// <summary>
    /// For example, a base value of 5 and an item bonus of 2 return 7 and set bonus to 2.
    /// </summary>
    public int GetAttributeValue(AttributeType attributeType, out int bonus)
    {
      bonus = Inventory.ItemAttributeBonuses.GetAttributeValue(attributeType);
      return Attributes.GetAttributeValue(attributeType) + bonus;
    }

    public void HandleDeath()
    {
      // The single death context is reused: it is filled with this creature and the current attack
      // target just before the event, then reset right after.
      contextDeath.SetUp(this, Attack.Target);
      Inventory.FireEvent(ItemEvent.Death, contextDeath);
      contextDeath.Reset();
    }

    public bool Resurrect()
    {
      // Grants at most one resurrection per activation, and only while dead. The first call
      // returns true; later calls return false until Activate runs. Health is not changed here.
      if (!Health.IsAlive && !Resurrected)
      {
        Resurrected = true;
        return true;
      }
      return false;
    }

    /// <summary>
    /// The caller passes the value of Resurrected from before an action; this is true only when the
    /// flag went from false to true.
    /// </summary>
    public bool JustResurrected(bool resurrectedBefore)
    {
      return !resurrectedBefore && Resurrected;
    }

    /// <summary>
    /// Named integer counters that read as 0 when missing; changes made through the indexer or
    /// InitNonExistentCounter notify inventory items.
    /// </summary>
    public class CreatureCounters
    {
      public readonly CreatureComponent Creature;

      public Dictionary<string, int>.Enumerator Values
      {
        get { return values.GetEnumerator(); }
      }

      private readonly Dictionary<string, int> values = new Dictionary<string, int>();
      private readonly CounterChangedEventContext counterContext = new CounterChangedEventContext();

      public CreatureCounters(CreatureComponent creature)
      {
        Throw.ArgumentNull.IsNull(creature, "creature");
        Creature = creature;
      }

      /// <summary>
      /// Only a missing key is created, and it fires an event with old value 0. An existing value
      /// is left untouched and fires nothing.
      /// </summary>
      public void InitNonExistentCounter(string key, int value)
      {
        if (!values.ContainsKey(key))
        {
          OnCounterChanged(key, value);
        }
      }

      public void Clear()
      {
        values.Clear();
      }

      private void OnCounterChanged(string key, int value, int oldValue = 0)
      {
        // The value is stored before the event fires, so handlers that read the counter see the
        // new value.
        values[key] = value;
        counterContext.SetUp(Creature, key, oldValue, value);
        Creature.Inventory.FireEvent(ItemEvent.CounterChanged, counterContext);
        counterContext.Reset();
      }

      public int this[string index]
      {
        get
        {
          int value = 0;
          if (!values.TryGetValue(index, out value))
          {
            // Reading a missing key stores 0 as a side effect but fires no event.
            values[index] = value = 0;
          }
          return value;
        }

        set
        {
          // Reading first inserts a missing key as 0, so setting a new key to 0 fires nothing. For
          // example, changing 3 to 5 fires CounterChanged with old 3 and new 5.
          int oldValue = this[index];

          if (oldValue != value)
          {
            OnCounterChanged(index, value, oldValue);
          }
        }
      }
    }
  }
}
