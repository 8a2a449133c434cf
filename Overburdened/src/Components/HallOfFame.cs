/*
 * Keeps up to SlotCount (5) ranked player statistics, persisted as XML through PersistentData with
 * fallback paths; a factory supplies an empty list for a fresh store. Statistics stays null until
 * Load runs, so Load must come before Save or any read of a slot.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SolvaRel.Assets;
using SolvaRel.Input;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;

namespace Overburdened.Components {
    public class HallOfFame {
        public HallOfFame() {
            PersistedStatistics = PersistentData.CreateWithFallbackPaths(OverburdenedGame.CreatePersistentDataFallbackPaths(FileName),
                new XmlFormatter(), () => new List<PlayerStatistics>(SlotCount), null);
        }

        private PersistentData<List<PlayerStatistics>> PersistedStatistics { get; set; }
        public PlayerStatistics[] Statistics { get; private set; }

        public const string FileName = "HallOfFame.xml";
        public const int SlotCount = 5;
        public const int MaxNameLength = 8;
        public static readonly HallOfFame Instance = new HallOfFame();

        public void Load() {
            PersistedStatistics.Load();
            Statistics = new PlayerStatistics[SlotCount];
            var stats = PersistedStatistics.Value;
            // Entries are sorted by descending Index, and each one goes into the slot its Index
            // names. Out-of-range indices are dropped, and at most SlotCount entries are examined.
            // With duplicate indices, the entry processed last wins.
            stats.Sort((a, b) => b.Index - a.Index);
            var index = 0;
            foreach(var stat in stats) {
                if(index >= SlotCount) {
                    break;
                }
                if(stat.Index >= 0 && stat.Index < SlotCount) {
                    Statistics[stat.Index] = stat;
                }
                index++;
            }
        }
        public void Save() {
            var stats = PersistedStatistics.Value;
            stats.Clear();
            for(var index = 0; index < SlotCount; index++) {
                var stat = Statistics[index];
                if(stat != null) {
                    // Index is rewritten to match the slot so that Load restores the same order;
                    // empty slots are not saved.
                    stat.Index = index;
                    stats.Add(stat);
                }
            }
            PersistedStatistics.Save();
        }
    }
}
