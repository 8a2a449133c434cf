/*
 * Loads all monster descriptors from the monster types XML through the base database, and
 * separately loads the item database that monsters draw their items from. CreateUnlockDescriptors
 * builds one achievement per monster in descriptor order, named after the monster. Each one counts
 * up to UnlockKillCount and is driven by the monster's UnlockKillEvent, the name followed by
 * "_Killed".
 */
namespace Overburdened.Components
{
    using SolvaRel.Assets;
    using SolvaRel.Utility;
    using SolvaRel.Utility.Xml;

    using Overburdened.Components.Items;

    public class MonsterDatabase : DescriptorDatabase<MonsterDescriptor>
    {
        public MonsterDatabase(AssetProvider assets)
            : base(assets, AssetPaths.Entities.MonsterTypesXml)
        {
            this.MonsterItems = new ItemDatabase(assets, AssetPaths.Entities.MonsterItemTypesXml);
        }

        public SolvaRel.Services.AchievementDescriptor[] CreateUnlockDescriptors()
        {
            int length = this.Descriptors.Value.Length;
            var result = new SolvaRel.Services.AchievementDescriptor[length];
            for (int i = 0; i < length; i++)
            {
                var m = this.Descriptors.Value[i];
                result[i] = new SolvaRel.Services.AchievementDescriptor(
                    m.Name,
                    new SolvaRel.Services.AchievementDescriptor.Counter(m.UnlockKillCount),
                    false,
                    new string[] { m.UnlockKillEvent });
            }

            return result;
        }

        public ItemDatabase MonsterItems
        { get; private set; }
    }
}
