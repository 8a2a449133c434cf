/*
 * Reads a comma-separated table of dungeon profiles into a DungeonProfile array. The first line is
 * a header, and ReadHeader records which columns carry chest, pickup or monster weights. Every
 * later line goes through ReadProfile, which takes ten fixed columns by position and then fills
 * three weighted lists from the recorded columns. An empty stream yields an empty array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SolvaRel.Assets;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;

namespace Overburdened.Components.Loaders
{
    [AssetLoader("csv",
        Allowed = new Type[] { typeof(DungeonProfile[]) }
    )]
    public class CSVDungeonProfilesAssetLoader : AssetLoader
    {
        // Member order is the column order: each member's integer value indexes the split row, so
        // DungeonSet is cell 0 and Trophy is cell 9. Reordering the members shifts every fixed
        // column.
        private enum Column
        {
            DungeonSet,
            LevelType,
            Music,
            Ambiance,
            Dust,
            Move,
            TimedEffects,
            NameId,
            NameIndex,
            Trophy
        }

        private static readonly char[] csvSeparator = new char[] { ',' };
        private static readonly char[] headerSeparator = new char[] { ':' };

        protected override object Load<T>(ref Context<T> context)
        {
            using (StreamReader reader = new StreamReader(context.Stream, Encoding.UTF8))
            {
                List<Pair<string, int>> chestKeys = null;
                List<Pair<string, int>> pickupKeys = null;
                List<Pair<string, int>> monsterKeys = null;
                if (this.ReadHeader(reader, out chestKeys, out pickupKeys, out monsterKeys))
                {
                    List<DungeonProfile> profileList = new List<DungeonProfile>();
                    string line = null;
                    // Every remaining line becomes one profile. A line with fewer cells than a
                    // used column index makes the array lookup throw IndexOutOfRangeException.
                    while ((line = reader.ReadLine()) != null)
                    {
                        profileList.Add(this.ReadProfile(line.Split(csvSeparator), chestKeys, pickupKeys, monsterKeys));
                    }

                    return profileList.ToArray();
                }

                return ArrayExtension<DungeonProfile>.Empty;
            }
        }

        // Header cells of the form key:Kind, where Kind is Chest, Pickup or Monster, are recorded
        // as (key, column index). Cells without exactly one colon, or with another kind, are
        // ignored. Example: header cell 11 holding Goblin:Monster adds (Goblin, 11) to
        // monsterKeys. The method returns false, with all three lists null, only when the stream
        // has no line at all.
        private bool ReadHeader(StreamReader reader, out List<Pair<string, int>> chestKeys, out List<Pair<string, int>> pickupKeys, out List<Pair<string, int>> monsterKeys)
        {
            string header = reader.ReadLine();
            if (header != null)
            {
                chestKeys = new List<Pair<string, int>>();
                pickupKeys = new List<Pair<string, int>>();
                monsterKeys = new List<Pair<string, int>>();
                string[] cells = header.Split(csvSeparator);
                for (int i = 0; i < cells.Length; i++)
                {
                    string[] values = cells[i].Split(headerSeparator);
                    if (values.Length == 2)
                    {
                        switch (values[1])
                        {
                            case "Chest":
                                chestKeys.Add(new Pair<string, int>(values[0], i));
                                break;
                            case "Pickup":
                                pickupKeys.Add(new Pair<string, int>(values[0], i));
                                break;
                            case "Monster":
                                monsterKeys.Add(new Pair<string, int>(values[0], i));
                                break;
                        }
                    }
                }

                return true;
            }

            chestKeys = pickupKeys = monsterKeys = null;
            return false;
        }

        private DungeonProfile ReadProfile(string[] lineData, List<Pair<string, int>> chestKeys, List<Pair<string, int>> pickupKeys, List<Pair<string, int>> monsterKeys)
        {
            DungeonProfile profile = new DungeonProfile()
            {
                ChestProbabilities = new ProbabilitySumList<string>(),
                PickupProbabilities = new ProbabilitySumList<string>(),
                MonsterProbabilities = new ProbabilitySumList<string>()
            };

            profile.DungeonSetAssetName = lineData[(int)Column.DungeonSet];
            profile.LevelType = this.ReadDungeonType(lineData[(int)Column.LevelType]);
            profile.Music = lineData[(int)Column.Music];
            profile.Ambiance = lineData[(int)Column.Ambiance];
            profile.DustEffect = lineData[(int)Column.Dust];
            profile.MoveSound = lineData[(int)Column.Move];
            profile.TimedEffects = lineData[(int)Column.TimedEffects];
            profile.NameId = lineData[(int)Column.NameId];
            profile.NameIndex = this.ReadNameIndex(lineData[(int)Column.NameIndex]);
            profile.Trophy = lineData[(int)Column.Trophy];
            this.ReadProbabilities(profile.ChestProbabilities, lineData, chestKeys);
            this.ReadProbabilities(profile.PickupProbabilities, lineData, pickupKeys);
            this.ReadProbabilities(profile.MonsterProbabilities, lineData, monsterKeys);
            return profile;
        }

        // A numeric cell is cast straight to DungeonType; any other text is parsed as a member
        // name.
        private DungeonType ReadDungeonType(string lineData)
        {
            int i;
            if (int.TryParse(lineData, out i))
            {
                return (DungeonType)i;
            }

            return Enum<DungeonType>.ParseName(lineData);
        }

        // A blank or whitespace-only cell gives -1; any other text must parse as an integer or
        // Int32.Parse throws.
        private int ReadNameIndex(string lineData)
        {
            return !String.IsNullOrWhiteSpace(lineData) ? Int32.Parse(lineData) : -1;
        }

        // Zero weights are left out of the list, and an empty, negative or non-numeric cell makes
        // UInt32.Parse throw. Example: with monsterKeys [(Goblin, 10), (Rat, 11)] and cells 3 and
        // 0, only Goblin is added, with weight 3.
        private void ReadProbabilities(ProbabilitySumList<string> probabilities, string[] lineData, List<Pair<string, int>> probabilityKeys)
        {
            foreach (Pair<string, int> key in probabilityKeys)
            {
                uint probability = UInt32.Parse(lineData[key.Item2]);
                if (probability > 0)
                {
                    probabilities.Add(key.Item1, probability);
                }
            }
        }
    }
}
