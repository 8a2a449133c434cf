using SolvaRel;
using SolvaRel.Assets;

namespace Overburdened.Components
{
  
  /// <summary>
  ///   A database indexing several common <see cref="Overburdened.Components.PickupDescriptor">PickupDescriptors</see>
  ///   by name.
  /// </summary>
  public class PickupDatabase : DescriptorDatabase<PickupDescriptor>
  {
    /// <summary>
    ///   Creates a new <c>PickupDatabase</c> instance.
    /// </summary>
    /// <param name="assets">
    ///   The instance that provides access to external assets like the database file.
    /// </param>
    public PickupDatabase(AssetProvider assets)
      : base(assets, AssetPaths.Entities.PickupTypesXml)
    {
    }
  }

}
