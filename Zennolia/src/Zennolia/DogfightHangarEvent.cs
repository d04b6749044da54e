/*
 * Hangar notifications for loading and for ranking and opponent refreshes.
 */
namespace Zennolia
{
	public enum DogfightHangarEvent
	{
		LoadingDone,
		RankingRefreshDone,
		OpponentRefreshDone
	}
}
