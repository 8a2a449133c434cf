using SolvaRel;
using SolvaRel.Utility.Maths;


namespace Overburdened.Components
{
  /// <summary>
  /// Definition of one pickup kind, loaded from the pickup database. Some fields only apply to shop
  /// pickups or poison pickups.
  /// </summary>
  public class PickupDescriptor : Descriptor
  {
    private string counterKey;

    /// <summary>
    ///   Generates a random bonus value which is typically used
    ///   by the <see cref="PickupComponent"/> to apply the correct
    ///   effects.
    /// </summary>
    /// <param name="rng">
    ///   The number generator.
    /// </param>
    /// <returns>
    ///   The generated bonus value.
    /// </returns>
    public int GenerateRandomBonusValue(IRandomNumberGenerator rng)
    {
      // A roll inside BonusRange. Item pickups read it as an item level or a treasury index. Other
      // pickups read it as an amount.
      return BonusRange.Random(rng);
    }

    public override string Name
    {
      get
      {
        return base.Name;
      }
      set
      {
        base.Name = value;
        // The counter key follows the name, so any two descriptors that share a name also share a
        // pickup counter.
        counterKey = "Pickup " + value;
      }
    }

    public string CounterKey
    {
      get
      {
        return counterKey;
      }
    }
    public PickupType Type
    {
      get;
      set;
    }

    public string Sprite
    {
      get;
      set;
    }
    public string Sound
    {
      get;
      set;
    }

    public AttributeType? AttributeType
    {
      get;
      set;
    }
    public Range<int> BonusRange
    {
      get;
      set;
    }

    // defined for shop pickups

    public int ShopCost
    {
      get;
      set;
    }

    // defined for poison pickups

    /// <summary>
    ///   The probability of causing some (typically bad) effect.
    /// </summary>
    public int Misfortune
    {
      get;
      set;
    }

    /// <summary>
    ///   The overriding sound that should be played instead of
    ///   <see cref="Overburdened.Components.PickupDescriptor.Sound">Sound</see>
    ///   with as the pickup has a misfortune effect.
    /// </summary>
    public string MisfortuneSound
    {
      get;
      set;
    }

    /// <summary>
    ///   The probability of activating toxicity if a misfortune
    ///   effect happens. If not triggerd hallucination kicks in.
    /// </summary>
    public int MisfortuneHallucination
    {
      get;
      set;
    }
    /// <summary>
    /// Weighted pickup names, chosen from when misfortune does not happen. Each name must exist in
    /// the pickup database.
    /// </summary>
    public ProbabilitySumList<string> TypeSwap
    {
      get;
      set;
    }

    public string TypeSwapSound
    {
      get;
      set;
    }

    public PickupDescriptor()
    {
    }
  }
}
