/*
 * Loads chest type descriptors from the chest types asset, indexed by name.
 */
using SolvaRel.Assets;

namespace Overburdened.Components
{
	public class ChestDatabase : DescriptorDatabase<ChestDescriptor>
	{
		public ChestDatabase(AssetProvider assets) :
			base(assets, AssetPaths.Entities.ChestTypesXml)
		{}
	}
}
