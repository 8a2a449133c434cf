/*
 * Enumerates unlock events: finishing the game in normal or nightmare form, ten cave achievements
 * for each of the two forms, and item, boss, monster, gold and treasury events. The cave entries
 * are declared in sequence, so their underlying integer values run consecutively within each group
 * of ten.
 */
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Services;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Overburdened
{
	public enum UnlockEvent
	{
		GameComplete,
		GameCompleteNightmare,
		
		AchievementCave1,
		AchievementCave2,
		AchievementCave3,
		AchievementCave4,
		AchievementCave5,
		AchievementCave6,
		AchievementCave7,
		AchievementCave8,
		AchievementCave9,
		AchievementCave10,
		
		AchievementCaveNightmare1,
		AchievementCaveNightmare2,
		AchievementCaveNightmare3,
		AchievementCaveNightmare4,
		AchievementCaveNightmare5,
		AchievementCaveNightmare6,
		AchievementCaveNightmare7,
		AchievementCaveNightmare8,
		AchievementCaveNightmare9,
		AchievementCaveNightmare10,

		ItemUnlocked,
		BossUnlocked,
		MonsterUnlocked,
		GoldCollected,
		TreasuryRandom,
	}
}
