/*
 * Loads effect descriptors from the effect types XML through the shared descriptor database base.
 */
using SolvaRel.Assets;

namespace Overburdened.Components
{
    public class EffectDatabase : DescriptorDatabase<EffectDescriptor>
    {
        public EffectDatabase(AssetProvider assets) : base(assets, AssetPaths.Entities.EffectTypesXml) { }
    }
}
