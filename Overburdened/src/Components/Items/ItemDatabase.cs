/*
 * Loads item descriptors through the base descriptor database and builds two extra indexes over
 * them: one list per ItemType sorted by level, and one list per power level sorted by type. The
 * constructors read the level index to produce the sorted ItemLevels, so IndexingByLevel must be
 * filled before either constructor body runs. SelectClosestPowerLevelItem searches one type's
 * level-sorted list for the nearest level and picks randomly among items of that level.
 * CreateUnlockDescriptors walks the levels in ascending order to build one achievement per item.
 * ItemDescriptor holds one item's loaded data and derives its text keys, unlock event and sound
 * path from Name and Sound.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SolvaRel.Assets;
using SolvaRel.Collections;
using SolvaRel.Graphics;
using SolvaRel.Services;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;

namespace Overburdened.Components.Items
{

    #region ItemDatabase

    /// <summary>
    /// Represents a collection of <see cref="ItemDescriptor"/>s.
    /// </summary>
    /// <remarks>
    /// Is immutable, i.e. key-value pairs cannot be added and/or removed after the instance has been created.
    /// </remarks>
    /// <requirements>
    /// true (all values are non-null, no duplication of descriptor names)
    /// </requirements>
    /// <seealso cref="DescriptorDatabase{TDescriptor}"/>
    public class ItemDatabase : DescriptorDatabase<ItemDescriptor>
    {
        #region Fields and Properties

        /// <summary>
        /// The ordered list of all power levels.
        /// </summary>
        public readonly ReadOnlyCollection<int> ItemLevels;

        /// <summary>
        /// The list of <see cref="ItemDescriptor"/>s, indexed for easy access to an ordered list of all items of a specific <see cref="ItemType"/>.
        /// </summary>
        public ReadOnlyCollection<ReadOnlyCollection<ItemDescriptor>> IndexingByType { get; private set; }

        /// <summary>
        /// The dictionary of <see cref="ItemDescriptor"/>s, indexed for easy access to an ordered list of all items of a specific power level.
        /// </summary>
        public SolvaRel.Collections.ReadOnlyDictionary<int, ReadOnlyCollection<ItemDescriptor>> IndexingByLevel { get; private set; }

        #endregion

        /// <summary>
        /// Sort comparisons used by the index builders: the level comparison orders each per-type
        /// list by ascending Level, and the type comparison orders each per-level list by the
        /// enum's integer value.
        /// </summary>
        public static readonly Comparison<ItemDescriptor> CompareItemsByLevel = CompareItemDescriptorsBasedOnLevel;
        public static readonly Comparison<ItemDescriptor> CompareItemsByType  = CompareItemDescriptorsBasedOnType;

        /// <summary>
        /// Counter targets for unlock achievements, indexed by item level. A level-0 item gets a
        /// counter of 3 and a level-1 item a counter of 2. Any other level, including a negative
        /// one, gets no counter in CreateUnlockDescriptors.
        /// </summary>
        public static readonly int[] ItemLevelUnlockCounter = new[]
        {
            3,
            2,
        };

        /// <summary>
        /// <see cref="DescriptorDatabase{TDescriptor}.DescriptorDatabase(AssetProvider,String)"/>
        /// </summary>
        public ItemDatabase(AssetProvider assets, string name)
            : base(assets, name)
        {
            // IndexingByLevel is read here but is not built in this constructor, so it must
            // already be filled during base construction. Its keys are only the levels that occur,
            // so items at levels 2, 0, 2 and 5 give ItemLevels 0, 2, 5.
            var sortedPowerLevels = new List<int>(IndexingByLevel.Keys);
            sortedPowerLevels.Sort();
            ItemLevels = sortedPowerLevels.AsReadOnly();
        }

        /// <summary>
        /// <see cref="DescriptorDatabase{TDescriptor}.DescriptorDatabase(AssetProvider,String)"/>
        /// </summary>
        public ItemDatabase(AssetProvider assets)
            : base(assets, AssetPaths.Entities.ItemTypesXml)
        {
            // Builds the same sorted level list as the other constructor; only the asset name
            // passed to the base differs.
            var sortedPowerLevels = new List<int>(IndexingByLevel.Keys);
            sortedPowerLevels.Sort();
            ItemLevels = sortedPowerLevels.AsReadOnly();
        }

        /// <summary>
        /// Extends the base indexing with the type index and the level index. Both builders read
        /// Descriptors.Value and neither depends on the other's result.
        /// </summary>
        protected override void InitializeIndexing()
        {
            base.InitializeIndexing();
            IndexingByType = InitializeIndexingByType();
            IndexingByLevel = InitializeIndexingByLevel();
        }

        private ReadOnlyCollection<ReadOnlyCollection<ItemDescriptor>> InitializeIndexingByType()
        {
            // There is one slot per enum value, addressed by the value's integer, so this assumes
            // ItemType values run from 0 to Count - 1. Every type gets a list, so a type with no
            // items yields an empty list rather than null.
            var indexingLists = new List<ItemDescriptor>[Enum<ItemType>.Count];
            foreach (ItemType type in Enum<ItemType>.GetValues())
            {
                indexingLists[(int)type] = new List<ItemDescriptor>();
            }

            foreach (ItemDescriptor item in Descriptors.Value)
            {
                indexingLists[(int)item.Type].Add(item);
            }

            var indexing = new List<ReadOnlyCollection<ItemDescriptor>>();
            foreach (List<ItemDescriptor> itemList in indexingLists)
            {
                // Sorting by level keeps items of equal level next to each other, which
                // GetClosestPowerLevelItemIndex and GetLastPowerLevelItemIndex both rely on.
                itemList.Sort(CompareItemsByLevel);
                indexing.Add(itemList.AsReadOnly());
            }

            return indexing.AsReadOnly();
        }

        private SolvaRel.Collections.ReadOnlyDictionary<int, ReadOnlyCollection<ItemDescriptor>> InitializeIndexingByLevel()
        {
            // Groups items by Level. Only levels that occur become keys, so no list in the result
            // is empty.
            var lists = new Dictionary<int, List<ItemDescriptor>>();
            foreach (ItemDescriptor item in Descriptors.Value)
            {

                List<ItemDescriptor> allItems;
                // The first item of a level creates that level's list; later items of the same
                // level are appended to it.
                if (!lists.TryGetValue(item.Level, out allItems))
                {
                    lists.Add(item.Level, allItems = new List<ItemDescriptor>());
                }

                allItems.Add(item);
            }

            var indexing = new Dictionary<int, ReadOnlyCollection<ItemDescriptor>>();
            foreach (KeyValuePair<int, List<ItemDescriptor>> allItems in lists)
            {
                allItems.Value.Sort(CompareItemsByType);
                indexing.Add(allItems.Key, allItems.Value.AsReadOnly()); 
            }

            return ReadOnlyDictionary.AsReadOnly<int, ReadOnlyCollection<ItemDescriptor>>(indexing);
        }

        public ReadOnlyCollection<ItemDescriptor> GetItemListIndexedByType(ItemType itemType)
        {
            // Casts the enum to its slot index; an index outside the collection makes the
            // ReadOnlyCollection indexer throw ArgumentOutOfRangeException.
            return IndexingByType[(int)itemType];
        }

        /// <summary>
        /// Picks a random item of the given type whose level is the best match for the requested
        /// one. An exact level is preferred, then the highest lower level, then the lowest higher
        /// level. Returns null only when the type has no items.
        /// </summary>
        public ItemDescriptor SelectClosestPowerLevelItem(ItemType itemType, int level, IRandomNumberGenerator rng)
        {
            ReadOnlyCollection<ItemDescriptor> itemList = GetItemListIndexedByType(itemType);
            int closestIndex = GetClosestPowerLevelItemIndex(itemList, level);
            if (closestIndex > -1)
            {
                ItemDescriptor item = itemList[closestIndex];
                // Items sharing the chosen level run from closestIndex to lastItemIndex, and the
                // upper bound is passed as one past the last index. Example: with levels 0,0,1,1,3
                // and level 2 requested, closestIndex is 2 and lastItemIndex is 3, so one of the
                // two level-1 items is chosen.
                int lastItemIndex = GetLastPowerLevelItemIndex(itemList, item.Level, closestIndex);
                return itemList[rng.NextBetween(closestIndex, lastItemIndex + 1)];
            }

            return null;
        }

        /// <summary>
        /// Scans the ascending level list once. A lower level replaces the candidate only when it
        /// is strictly higher, so the first item of the best lower level is kept. An exact level
        /// wins at once. A higher level ends the scan if a lower candidate exists and otherwise
        /// becomes the answer. An empty list gives -1. With levels 0,0,1,1,3 the result is index 2
        /// for level 2, index 4 for level 4 and index 0 for level -1.
        /// </summary>
        private static int GetClosestPowerLevelItemIndex(ReadOnlyCollection<ItemDescriptor> itemList, int level)
        {
            int index = -1;
            int closest = Int32.MinValue;
            for (int i = 0; i < itemList.Count; i++)
            {
                ItemDescriptor item = itemList[i];
                if (item.Level < level)
                {
                    if (closest < item.Level)
                    {
                        closest = item.Level;
                        index = i;
                    }
                }
                else if (item.Level == level)
                {
                    index = i;
                    break;
                }
                else if (index != -1)
                {
                    break;
                }
                else
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// Walks forward from start while the level stays the same and returns the last matching
        /// index. This relies on equal levels being contiguous. It returns start itself when the
        /// next item differs or start is the last index.
        /// </summary>
        private static int GetLastPowerLevelItemIndex(ReadOnlyCollection<ItemDescriptor> itemList, int level, int start)
        {
            int lastIndex = start;
            for (int i = start + 1; i < itemList.Count; i++)
            {
                if (itemList[i].Level != level)
                {
                    break;
                }

                lastIndex = i;
            }

            return lastIndex;
        }

        /// <summary>
        /// Level difference: negative, zero or positive as x's level is below, equal to or above
        /// y's.
        /// </summary>
        private static int CompareItemDescriptorsBasedOnLevel(ItemDescriptor x, ItemDescriptor y)
        {
            return x.Level - y.Level;
        }

        private static int CompareItemDescriptorsBasedOnType(ItemDescriptor x, ItemDescriptor y)
        {
            return (int)x.Type - (int)y.Type;
        }

        /// <summary>
        /// Builds one achievement per item, ordered by ascending level and then by type within each
        /// level. Every item sits in exactly one level list, so the array sized to the item count
        /// is filled exactly.
        /// </summary>
        public AchievementDescriptor[] CreateUnlockDescriptors()
        {
            var itemCount = Descriptors.Value.Length;
            var unlockDescs = new AchievementDescriptor[itemCount];
            int i = 0;
            foreach (int level in ItemLevels)
            {
                var itemLevelList = IndexingByLevel[level];
                foreach (ItemDescriptor item in itemLevelList)
                {
                    AchievementDescriptor.Counter achCounter = null;
                    // Levels outside the counter table, including negative levels, get a null
                    // counter.
                    if (level >= 0 && level < ItemLevelUnlockCounter.Length)
                    {
                        achCounter = new AchievementDescriptor.Counter(ItemLevelUnlockCounter[level]);
                    }

                    // Each achievement is keyed by the item's name and is tied to the item's own
                    // unlock event.
                    unlockDescs[i++] = new AchievementDescriptor(item.Name, achCounter, false, new[] { item.UnlockEvent });
                }
            }

            return unlockDescs;
        }
    }

    #endregion

    #region ItemDescriptor

    /// <summary>
    /// Represents a item without any variation base on context or counter-circumstances.
    /// </summary>
    /// <seealso cref="Descriptor"/>
    /// <requirements>
    /// <see cref="Name"/> is valid after initialization.
    /// <see cref="Type"/> is valid after initialization.
    /// <see cref="Sprite"/> is valid after initialization.
    /// </requirements>
    public class ItemDescriptor : Descriptor
    {
        /// <summary>
        /// Backing fields. The three text keys and the unlock event are written only by the Name
        /// setter, and the sound path only by the Sound setter.
        /// </summary>
        private ItemType type;
        private string sprite;
        private string nameDescription;
        private string shortDescription;
        private string longDescription;
        private string sound;
        private string soundPath;
        private string unlockEvent;

        #region Load

        public override string ToString()
        {
            return string.Format("{{Type:{0}, Name:{1}, Level:{2}, Sprite:{3}}}", Type, Name, Level, Sprite);
        }

        public override string Name
        {
            get { return base.Name; }
            // Setting Name also derives the text keys and unlock event by adding suffixes. For a
            // name Sword they become SwordDesc, SwordShort, SwordLong and Sword_Unlock. None of
            // these keys has a setter, so Name is their only source.
            set
            {
                base.Name = value;
                nameDescription = value + "Desc";
                shortDescription = value + "Short";
                longDescription = value + "Long";
                unlockEvent = value + "_Unlock";
            }
        }

        #endregion

        /// <summary>
        /// This property is read-only, so XmlSerializer does not write it; its value always comes
        /// from the Name setter.
        /// </summary>
        public string NameDescription
        {
            get { return nameDescription; }
        }

        public string ShortDescription
        {
            get { return shortDescription; }
        }

        public string LongDescription
        {
            get { return longDescription; }
        }

        public ItemType Type
        {
            get { return type; }
            set { Enum<ItemType>.SetDefinedValue(ref type, value, "Type"); }
        }

        public string Sprite
        {
            get { return sprite; }
            set { NonNullable.Set(ref sprite, value, "Sprite"); }
        }

        public string Sound
        {
            get { return sound; }
            // After storing the name, builds a relative path under Sound and Items with a .wav
            // extension, using Path.Combine and the platform's separator; for Hit the last part is
            // Hit.wav.
            set
            {
                NonNullable.Set(ref sound, value);
                soundPath = System.IO.Path.Combine("Sound", "Items", value + ".wav");
            }
        }

        /// <summary>
        /// Excluded from XML because it is derived from Sound and has no setter.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string SoundName
        {
            get { return soundPath; }
        }

        public int Level { get; set; }

        /// <summary>
        /// Computed from Level on every read and never stored, so it is excluded from XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Microsoft.Xna.Framework.Color LevelColor
        {
            get { return OverburdenedGame.GetItemPowerLevelColor(Level); }
        }

        public bool ChargeBased { get; set; }

        public int ChargesMax { get; set; }

        public string ChargeCounter { get; set; }

        /// <summary>
        /// Defaults to the shared empty attributes, so an item loaded without attributes still has
        /// a non-null value.
        /// </summary>
        private ItemAttributes attributes = ItemAttributes.Empty;

        public ItemAttributes Attributes
        {
            get { return attributes; }
            set { NonNullable.Set(ref attributes, value); }
        }

        /// <summary>
        /// Defaults to an empty array. Each entry is written as a Skill element through
        /// XmlItemEventSkill, which resolves the concrete skill type.
        /// </summary>
        private XmlItemEventSkill[] skills = ArrayExtension<XmlItemEventSkill>.Empty;

        [System.Xml.Serialization.XmlArrayItem("Skill")]
        public XmlItemEventSkill[] Skills
        {
            get { return skills; }
            set { NonNullable.Set(ref skills, value); }
        }

        public string UnlockEvent
        {
            get { return unlockEvent; }
        }
    }

    #endregion

}
