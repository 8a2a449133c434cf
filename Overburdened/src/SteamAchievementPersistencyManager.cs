/*
 * Mirrors achievement events into Steam user stats and achievements, and does nothing while the
 * Steam service is not initialized. Progress pushes the counter's current value and a counter
 * reset pushes its best value, both to a stat named from the achievement's external reference.
 * Stopping the session stores the stats.
 */
using System;
using SolvaRel.Services;
using Steamworks;

namespace Overburdened
{
	public class SteamAchievementPersistencyManager : AchievementPersistencyManager
	{
		public override void AchievementCounterReset (string timeFrame, Achievement achievement)
		{
			if (SteamService.Instance.IsInitialized)
			{
				SetStatToCounterValue(achievement, achievement.Status.ProgressCounter.BestValue);
			}
		}

		public override void AchievementProgressed (string eventName, Achievement achievement)
		{
			if (SteamService.Instance.IsInitialized)
			{
				SetStatToCounterValue(achievement, achievement.Status.ProgressCounter.Value);
			}
		}

		private static void SetStatToCounterValue (Achievement achievement, int stat)
		{
			string statName = GetStatFromDescriptor(achievement.Descriptor);
			SteamUserStats.SetStat(statName, stat);
		}

		/// <summary>
		/// Replaces every ACHIEVEMENT_ with STAT_, so ACHIEVEMENT_X maps to STAT_X.
		/// </summary>
		public static string GetStatFromDescriptor (AchievementDescriptor descriptor)
		{
			return descriptor.ExternalReference.Replace("ACHIEVEMENT_", "STAT_");
		}

		public override void AchievementUnlocked (string eventName, Achievement achievement)
		{
			if (SteamService.Instance.IsInitialized)
			{
				SteamUserStats.SetAchievement(achievement.Descriptor.ExternalReference);
			}
		}

		public override void AchievementsReset ()
		{
			if (SteamService.Instance.IsInitialized)
			{
				// Passing true resets achievements as well as stats.
				SteamUserStats.ResetAllStats(true);
			}
		}

		protected override void OnStopSession ()
		{
			base.OnStopSession();
			if (SteamService.Instance.IsInitialized)
			{
				SteamUserStats.StoreStats();
			}
		}
	}
}
