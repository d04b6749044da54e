/*
 * Service contract for setting a keyed achievement stat to a value.
 */
namespace Shell
{
	public interface IAchievementDataService : IService
	{
		void SetAchievementStat(string statKey, long value);
	}
}
