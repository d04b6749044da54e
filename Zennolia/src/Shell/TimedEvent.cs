/*
 * Timer-driven events for the daily, leaderboard and dogfight crystal resets and for crystal
 * analysis.
 */
namespace Shell
{
	public enum TimedEvent
	{
		NewDayReset,
		LeaderboardReset,
		DogfightCrystalReset,
		CrystalAnalyzed,
	}
}
