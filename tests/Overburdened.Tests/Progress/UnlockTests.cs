/*
 * Tests unlocks: a store trophy set on entering the first cave, gold trophy progress that lasts
 * only for an unlock time frame, and item unlocks whose run count falls with the item's level and
 * is saved to ItemUnlocks.xml. Store tests start with StartWithTheStoreClient and end with
 * StopTheStoreClient in a finally block, so the static SteamAPI flags and the store service are
 * reset even when an assertion fails. SavedStatus reads what the game wrote back from the saved
 * XML.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Overburdened.Components.Items;
using SolvaRel.Services;
using Steamworks;
using Xunit;

namespace Overburdened.Tests.Progress
{
	public class UnlockTests
	{
		/// <summary>The status the game saved for an unlock in one of its unlock files.</summary>
		internal static XElement SavedStatus (string file, string externalReference)
		{
			// Single throws when no status or more than one carries the reference, so the file
			// must hold exactly one entry per unlock.
			return XDocument.Load(GameSession.DataFile(file)).Descendants("AchievementStatus")
				.Single(status => (string)status.Element("ExternalReference") == externalReference);
		}

		/// <summary>
		/// Starts the game as Program.Main does when the store launched it and its client runs:
		/// the store check passes and the store service starts before the game.
		/// </summary>
		internal static GameSession StartWithTheStoreClient ()
		{
			SteamAPI.LaunchedByStore = true;
			SteamAPI.ClientRunning = true;
			// Stats and achievements are reset before the service starts, so earlier tests leave
			// no unlocked trophy or stat behind.
			SteamUserStats.ResetAllStats(true);
			Assert.True(SteamService.Instance.Initialize(Program.AppId));
			return new GameSession();
		}

		internal static void StopTheStoreClient ()
		{
			SteamService.Instance.Shutdown();
			SteamAPI.LaunchedByStore = false;
			SteamAPI.ClientRunning = false;
		}

		private static Achievement Trophy (string externalReference)
		{
			return OverburdenedGame.TrophyUnlocks.Single(a => a.Descriptor.ExternalReference == externalReference);
		}

		[Fact]
		public void EnteringTheFirstCaveSetsItsTrophyInTheStoresStats ()
		{
			try
			{
				using (GameSession session = StartWithTheStoreClient())
				{
					// The count taken before entering shows that at least one store call happened
					// during the entry.
					int stored = SteamUserStats.StoreCount;
					session.EnterTheDungeon();

					Assert.True(Trophy("ACHIEVEMENT_CAVE_1").Status.IsUnlocked);
					Assert.Contains("ACHIEVEMENT_CAVE_1", SteamUserStats.Achievements);
					Assert.True(SteamUserStats.StoreCount > stored);
				}
			}
			finally
			{
				StopTheStoreClient();
			}
		}

		[Fact]
		public void TheGoldTrophyCountsOneRunWhileTheStoreKeepsTheBestCount ()
		{
			try
			{
				using (GameSession session = StartWithTheStoreClient())
				{
					AchievementSystem trophies = OverburdenedGame.TrophyUnlocks;
					trophies.StartTimeFrame(UnlockTimeFrames.UnlocksAllowed);
					trophies.FireEvent(UnlockEvent.GoldCollected, 300);
					Assert.Equal(300, SteamUserStats.Stats["STAT_GOLD"]);

					// Stopping the time frame zeroes the trophy's own counter while STAT_GOLD
					// keeps 300, so 300 gold must be gathered within one run.
					trophies.StopTimeFrame(UnlockTimeFrames.UnlocksAllowed);

					Assert.Equal(0, Trophy("ACHIEVEMENT_GOLD").Status.ProgressCounter.Value);
					Assert.Equal(300, SteamUserStats.Stats["STAT_GOLD"]);
					Assert.False(Trophy("ACHIEVEMENT_GOLD").Status.IsUnlocked);
				}
			}
			finally
			{
				StopTheStoreClient();
			}
		}

		[Fact]
		public void ItemsUnlockAfterThreeTwoOrOneRunsByLevelAndTheCountIsSaved ()
		{
			// With no saved file every item starts locked with a count of zero.
			File.Delete(GameSession.DataFile("ItemUnlocks.xml"));
			using (GameSession session = new GameSession())
			{
				ItemDatabase items = OverburdenedGame.ItemDatabase;
				for (int level = 0; level <= 2; level++)
				{
					ItemDescriptor item = items.IndexingByLevel[level][0];
					Achievement unlock = OverburdenedGame.ItemUnlocks.Single(a => a.Descriptor.ExternalReference == item.Name);
					int runs = 0;
					// The cap of 5 runs makes an item that never unlocks fail the count check
					// rather than loop forever.
					while (!unlock.Status.IsUnlocked && runs < 5)
					{
						OverburdenedGame.TryUnlockItem(item.UnlockEvent);
						runs++;
					}
					// Level 0 takes 3 runs, level 1 takes 2 and level 2 takes 1.
					Assert.Equal(3 - level, runs);
					// The status is saved as soon as the item unlocks, while the session is still
					// open.
					Assert.Equal("true", (string)SavedStatus("ItemUnlocks.xml", item.Name).Element("IsUnlocked"));
				}
			}
		}
	}
}
