/*
 * Names the unlockable game modes and the single unlock time frame.
 */
using SolvaRel.Services;
using Overburdened.Screens;

using AchievementSystem = SolvaRel.Services.AchievementSystem;

namespace Overburdened
{
	public enum Unlocks
	{
		HardMode,
		TreasuryMode
	}

	public enum UnlockTimeFrames
	{
		UnlocksAllowed,
	}
}
